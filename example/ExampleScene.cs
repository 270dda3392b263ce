/*
 * Builds the example world entirely in code, then exposes the pieces through static fields for the
 * host to inspect. Load declares the three project layers, registers Build under the scene name
 * and loads that name. Build resets the material list, makes the time manager, ground, wall and
 * hazard, then calls BuildPlayer, BuildCamera, BuildEnemies and BuildMovers in that order.
 * BuildCamera reads player.transform, so it must run after BuildPlayer. Each build overwrites the
 * static references, so readers always see the latest build.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The one scene, built in code as the engine would load it from a scene file: objects created,
/// fields set as in the editor, UnityEvent listeners added as the editor wires them; Awake follows
/// once it is all built. Meshes, clips and materials are blank placeholders.
/// </summary>
public static class ExampleScene
{
    /// <summary>
    /// The same string is the key Build is registered under and the name LoadScene is asked for, so
    /// the two can never disagree.
    /// </summary>
    public const string Name = "Example";
    /// <summary>
    /// Layers 8 to 10 are declared by Load. They also feed masks, for example 1 &lt;&lt; EnemyLayer
    /// = 512 for grapple targeting. Program.Screen finds broken enemy parts by LoosePartLayer.
    /// </summary>
    public const int PlayerLayer = 8, EnemyLayer = 9, LoosePartLayer = 10;

    // What the screen and the tests look at, filled on each build.
    public static CharacterSimple player;
    /// <summary>
    /// The one CharacterProps instance made in BuildPlayer and assigned to player.props, kept here
    /// so readers reach it without going through the player.
    /// </summary>
    public static CharacterProps sharedProps;
    /// <summary>
    /// titanFoot is leg 0's foot and hairTip is the last of the three hair segments. The others are
    /// the roots of the objects with the same names.
    /// </summary>
    public static Transform cameraTr, modelHolder, platform, turntable, conveyor, variedConveyor, titanBody, titanFoot, torus, torusController, peg, flyer, follower, hairTip, hazard, water, wall, spawnArea;
    public static EnemyManager enemyManager;
    public static PrototypeUI ui;
    public static Image healthBar;
    public static AudioSource ambience;
    /// <summary>
    /// Every Mat call appends here. Build swaps in a fresh list first, so only the current build's
    /// materials are listed.
    /// </summary>
    public static List<Material> materials = new List<Material>();

    /// <summary> Declares the project's layers, registers the scene and loads it. </summary>
    public static void Load()
    {
        Engine.DeclareLayer(PlayerLayer, "Player");
        Engine.DeclareLayer(EnemyLayer, "Enemies");
        Engine.DeclareLayer(LoosePartLayer, "Loose Parts");
        Engine.RegisterScene(Name, Build);
        UnityEngine.SceneManagement.SceneManager.LoadScene(Name);
    }

    /// <summary>
    /// The parent is set before the position, and the position is assigned in world space, so pos
    /// is the world position whether or not a parent is given.
    /// </summary>
    static GameObject Make(string name, Vector3 pos, Transform parent = null, string tag = "Untagged", int layer = 0)
    {
        GameObject g = new GameObject(name) { tag = tag, layer = layer };
        g.transform.parent = parent;
        g.transform.position = pos;
        return g;
    }

    /// <summary>
    /// Trigger spheres are used for the hazard, the dash and spin hit areas, water and the enemy
    /// space area. The rest are solid.
    /// </summary>
    static SphereCollider Sphere(GameObject g, float radius, bool trigger = false)
    {
        SphereCollider c = g.AddComponent<SphereCollider>();
        c.radius = radius;
        c.isTrigger = trigger;
        return c;
    }

    /// <summary>
    /// A blank mono clip at 44100 Hz whose sample count is seconds × 44100, truncated. For example,
    /// 2 s gives 88200 samples.
    /// </summary>
    static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);

    /// <summary>
    /// The source sits on a new child at the parent's position and layer. With no clip given, it
    /// gets a 1 s blank clip named after the source.
    /// </summary>
    static AudioSource Source(string name, Transform parent, AudioClip clip = null)
    {
        AudioSource s = Make(name, parent.position, parent, "Untagged", parent.gameObject.layer).AddComponent<AudioSource>();
        s.clip = clip ?? Clip(name, 1f);
        return s;
    }

    /// <summary>
    /// With burst set, the system does not loop and acts as a single 0.3 s play. Otherwise it loops
    /// with the same 0.3 s duration.
    /// </summary>
    static ParticleSystem Particles(string name, Transform parent, bool burst = false)
    {
        ParticleSystem ps = Make(name, parent.position, parent, "Untagged", parent.gameObject.layer).AddComponent<ParticleSystem>();
        ParticleSystem.MainModule main = ps.main;
        main.loop = !burst;
        main.duration = 0.3f;
        return ps;
    }

    /// <summary>
    /// Registering each material lets Program.Screen print the values the effect components set on
    /// it.
    /// </summary>
    static Material Mat(string name)
    {
        Material m = new Material { name = name };
        materials.Add(m);
        return m;
    }

    /// <summary>
    /// The list is replaced rather than cleared, so a list taken from an earlier build keeps its
    /// own entries.
    /// </summary>
    static void Build()
    {
        materials = new List<Material>();
        Make("Time Manager", Vector3.zero).AddComponent<TimeManager>();

        // The ground is a sphere of radius 5000 centred 5000 below the origin, so its top touches
        // y = 0. Near the origin it acts as flat floor tagged "Floor".
        GameObject ground = Make("Ground", new Vector3(0, -5000, 0), null, "Floor");
        Sphere(ground, 5000);
        // Radius 20 at x = 25 puts the wall's nearest surface at x = 5.
        wall = Make("Wall", new Vector3(25, 1, 0)).transform;
        Sphere(wall.gameObject, 20);
        // The hazard is a 0.6 radius trigger tagged with LayerInfo.damageTag. Its centre is at (0,
        // 0.8, -4), so it reaches down to y = 0.2.
        hazard = Make("Spikes", new Vector3(0, 0.8f, -4), null, LayerInfo.damageTag).transform;
        Sphere(hazard.gameObject, 0.6f, true);

        BuildPlayer();
        BuildCamera();
        BuildEnemies();
        BuildMovers();
    }

    static void BuildPlayer()
    {
        // The 0.5 radius body centred at y = 0.7 starts with its bottom 0.2 above the ground top
        // at y = 0.
        GameObject p = Make("Player", new Vector3(0, 0.7f, 0), null, "Player", PlayerLayer);
        Rigidbody rb = p.AddComponent<Rigidbody>();
        // Continuous collision detection keeps the fast dash and dive speeds set below from
        // passing through thin colliders between physics steps.
        rb.collisionDetectionMode = CollisionDetectionMode.Continuous;
        Sphere(p, 0.5f);
        player = p.AddComponent<CharacterSimple>();

        // This is the single shared props instance. Every tuning value set below lands on it.
        sharedProps = ScriptableObject.CreateInstance<CharacterProps>();
        CharacterProps props = sharedProps;
        props.maxSpeed = 10; props.accel = 10; props.decel = 5;
        props.jumpDuration = 0.5f; props.jumpForce = 15; props.jumpStartSpeed = 6; props.maxJumpStartSpeed = 4;
        props.fallSpeed = 15; props.crouchSpeed = 4;
        // A mask of 1 selects only layer 0, where Make puts the ground, wall and movers by
        // default. The player's own layer 8 is left out.
        props.groundCheckMask = 1; props.wallCheckMask = 1; props.grappleCheckMask = 1;
        props.grappleEnemyMask = 1 << EnemyLayer;
        props.wallCheckDistance = 1; props.wallRunFloatForce = 0.7f; props.wallJumpStartForce = 8;
        props.dashForce = 40; props.dashSpeed = 20; props.dashDuration = 0.3f; props.dashDelay = 0.3f; props.dashEndDelay = 0.1f;
        props.grappleSpeed = 30; props.grappleReelSpeed = 15; props.grappleDistance = 12; props.grappleForce = 5; props.grappleEnemyRadius = 0.5f;
        props.spinDuration = 0.6f; props.spinDelay = 0.2f; props.spinFloatForce = 15; props.spinFloatSpeedLimit = 3; props.spinEndDelay = 0.1f;
        props.diveStartDelay = 0.1f; props.diveSpeed = 25; props.diveForce = 40;
        props.maxHealth = 3; props.hurtInvincibleTime = 1; props.damageFreezeTime = 0.1f;
        player.props = props;
        // Only speed (2) and health (1) are set, so every other upgrade amount stays 0.
        CharacterUpgrade upgrade = ScriptableObject.CreateInstance<CharacterUpgrade>();
        upgrade.speed = 2;
        upgrade.health = 1;
        player.upgrades.Add(upgrade);

        // The crouch sphere is smaller and 0.15 lower. Its bottom sits at -0.15 - 0.35 = -0.5, the
        // same as the main collider's, so crouching does not lift the player off the ground.
        player.crouchCol = Sphere(Make("Crouch Collider", p.transform.position + Vector3.down * 0.15f, p.transform, "Untagged", PlayerLayer), 0.35f);
        player.crouchCol.enabled = false;
        // The dash and spin hit areas are tagged triggers, which other objects can tell apart by
        // tag. Both start disabled, like the crouch collider.
        player.dashCol = Sphere(Make("Dash Collider", p.transform.position, p.transform, LayerInfo.playerDashTag, PlayerLayer), 0.9f, true);
        player.dashCol.enabled = false;
        player.spinCol = Sphere(Make("Spin Collider", p.transform.position, p.transform, LayerInfo.playerSpinTag, PlayerLayer), 1.2f, true);
        player.spinCol.enabled = false;
        player.grapple = Make("Grapple", p.transform.position, p.transform).transform;

        // Model holder, its first child carrying the Animator
        modelHolder = Make("Model Holder", p.transform.position).transform;
        Transform model = Make("Model", p.transform.position, modelHolder).transform;
        // At rest the model's back is its -up, the pose CharacterAnimation returns it to after a spin
        model.localRotation = Quaternion.LookRotation(Vector3.up, Vector3.forward);
        model.gameObject.AddComponent<Animator>();
        CharacterAnimation anim = p.AddComponent<CharacterAnimation>();
        anim.characterHolder = modelHolder;
        // The head hangs from the model, 0.5 above the player's centre. The hair chain below
        // starts from it.
        anim.head = Make("Head", p.transform.position + Vector3.up * 0.5f, model).transform;
        anim.idleClipCount = 2;

        // Audio
        CharacterAudio audio = p.AddComponent<CharacterAudio>();
        // The clip order matters. Index 0 (jump) and index 1 (dash) are the numbers passed to
        // PlayOneShotSound in the wiring below.
        audio.oneShotSource = Source("One Shots", p.transform);
        audio.oneShotClips = new[] { Clip("jump", 0.3f), Clip("dash", 0.4f), Clip("land", 0.2f) };
        audio.stepClip = Clip("step", 0.1f);
        // Each looping sound gets its own child source with the default 1 s blank clip.
        audio.spinSnd.snd = Source("Spin Loop", p.transform);
        audio.dashSnd.snd = Source("Dash Loop", p.transform);
        audio.skidSnd.snd = Source("Skid Loop", p.transform);
        audio.grappleThrowSnd.snd = Source("Grapple Throw Loop", p.transform);
        audio.grappleSnd = Source("Grapple Hit", p.transform);
        audio.damageSnd = Source("Damage", p.transform);
        audio.damageClips = new[] { Clip("hurt", 0.5f) };
        audio.comboPitchMin = 1; audio.comboPitchMax = 2;

        // Effects
        CharacterEffects fx = p.AddComponent<CharacterEffects>();
        // The damage mesh starts inactive.
        fx.damageMesh = Make("Damage Mesh", p.transform.position, p.transform);
        fx.damageMesh.SetActive(false);
        fx.damageMat = Mat("damage");
        fx.damageParticles = Particles("Damage Particles", p.transform);
        fx.shadow = Make("Shadow", p.transform.position + Vector3.down * 0.7f, p.transform);
        fx.spinBlurMats = new[] { Mat("spin blur") };
        fx.spinBlurCutoff = 0.2f; fx.spinBlurRateStart = 8; fx.spinBlurRateEnd = 4;
        fx.spinHolder = Make("Spin Holder", p.transform.position, p.transform).transform;
        fx.spinCrouchScale = 0.5f;
        fx.spinParticles.particles = Particles("Spin Particles", p.transform);
        fx.bladeParticles.particles = Particles("Blade Particles", p.transform);
        fx.stepParticles = Particles("Step Particles", p.transform);
        fx.dashMat = Mat("dash blur");
        fx.dashBlurCutoff = 0.3f; fx.dashBlurRateStart = 10; fx.dashBlurRateEnd = 5;
        fx.dashParticles.particles = Particles("Dash Particles", p.transform);
        fx.dashBlurHolder = Make("Dash Blur Holder", p.transform.position, p.transform).transform;
        fx.diveMat = Mat("dive");
        fx.diveParticles = Particles("Dive Particles", p.transform);
        fx.headParticles.particles = Particles("Head Particles", p.transform);
        fx.bladeHitParticles = Particles("Blade Hit Particles", p.transform, true);
        fx.angelMat = Mat("ghost");
        fx.angelColor = Color.white;
        // The ghost is a separate root object with its own Animator. It is handed to
        // Engine.MakeAsset before being stored as fx.angel.
        GameObject ghost = Make("Ghost", Vector3.zero);
        ghost.AddComponent<Animator>();
        Engine.MakeAsset(ghost);
        fx.angel = ghost;

        p.AddComponent<HairControl>();
        // Three segments form a chain: each is a child of the one before, starting from the head,
        // and each is 0.15 further along world z.
        LoostSegmentControl hair = p.AddComponent<LoostSegmentControl>();
        hair.segments = new LooseSegment[3];
        Transform hairParent = anim.head;
        for (int i = 0; i < hair.segments.Length; i++)
        {
            // Each segment hangs along its parent's forward axis, which the segments turn downward
            hairParent = Make("Hair " + i, hairParent.position + new Vector3(0, 0, 0.15f), hairParent).transform;
            // Every segment gets the same rotation and smoothing rates.
            hair.segments[i] = new LooseSegment { transform = hairParent, rotationDirRate = 5, angularVelSmoothing = 10, rotationRate = 1 };
        }
        // After the loop, hairParent is the third and last segment.
        hairTip = hairParent;

        // The editor's wiring
        player.jumpEvent.AddListener(anim.TriggerJump);
        player.jumpEvent.AddListener(() => audio.PlayOneShotSound(0));
        player.LandEvent.AddListener(anim.TriggerLand);
        player.dashEvent.AddListener(anim.StartDash);
        // This listener is on the audio component's own dashEvent, not the player's, so the dash
        // one-shot fires when CharacterAudio raises it.
        audio.dashEvent.AddListener(() => audio.PlayOneShotSound(1));
        player.spinEvent.AddListener(anim.StartSpin);
        player.grappleLaunchEvent.AddListener(anim.StartGrapple);
        player.grappleHitEvent.AddListener(fx.DoGrappleHit);
        player.grappleHitEvent.AddListener(audio.PlayGrappleSound);
        player.impactEvent.AddListener(fx.BladeHitFromImpact);
        player.impactEvent.AddListener(audio.PlayBladeHitSound);
        player.damageEvent.AddListener(anim.GetHurt);
        // Index 0 is the only entry in damageClips.
        player.damageEvent.AddListener(() => audio.PlayDamageSound(0));
        player.dieEvent.AddListener(anim.StartDying);
        player.dieEvent.AddListener(fx.ActivateAngel);
        player.respawnEvent.AddListener(anim.Reset);
        player.respawnEvent.AddListener(fx.DeactivateAngel);
        anim.SlideEvent.AddListener(audio.PlaySkidSound);
    }

    static void BuildCamera()
    {
        // The camera starts 8 behind and 3 above the origin, matching lookDist 8.
        GameObject cam = Make("Main Camera", new Vector3(0, 3, -8), null, "MainCamera");
        cameraTr = cam.transform;
        cam.AddComponent<Camera>();
        cam.AddComponent<AudioListener>();
        CameraSimple cs = cam.AddComponent<CameraSimple>();
        cs.target = player.transform;
        // The camera's collision mask is layer 0 only, the same as the player's ground mask.
        cs.colMask = 1;
        cs.mouseSensitivity = 0.1f; cs.stickSensitivity = 2; cs.zoomSpeedMouse = 20; cs.zoomSpeedGamepad = 10;
        // The starting lookDist of 8 lies inside the 1 to 12 range allowed by minLookDist and
        // maxLookDist.
        cs.lookDist = 8; cs.minLookDist = 1; cs.minLookDistInput = 3; cs.maxLookDist = 12; cs.distSmoothRate = 5;
        cs.lookRateIncrease = 5; cs.lookRateDecrease = 5; cs.upLookStart = -0.3f;
        cs.smoothFollowRate = 10; cs.colRadius = 0.3f; cs.resetRate = 2;
        cs.heightOffset = 1; cs.closeHeightOffset = 2;

        GameObject manager = Make("Player Manager", Vector3.zero);
        // The player manager is created next to the camera. Its respawn delay is 1.
        manager.AddComponent<PlayerManager>().respawnDuration = 1;

        GameObject canvas = Make("Canvas", Vector3.zero);
        // The bar is an Image under the canvas. PrototypeUI on the canvas receives it and a
        // gradient running from red at 0 to green at 1.
        healthBar = Make("Health", Vector3.zero, canvas.transform).AddComponent<Image>();
        ui = canvas.AddComponent<PrototypeUI>();
        ui.health = healthBar;
        ui.healthColors.colorKeys = new[] { new GradientColorKey(Color.red, 0), new GradientColorKey(Color.green, 1) };
    }

    /// <summary>
    /// Shared enemy setup: an object on EnemyLayer with a rigidbody, a 0.5 sphere, the component T
    /// and the common tuning values, passed to Engine.MakeAsset before it is returned.
    /// Type-specific setup happens afterwards on the returned object.
    /// </summary>
    static GameObject EnemyPrefab<T>(string name) where T : Enemy
    {
        GameObject e = Make(name, Vector3.zero, null, "Untagged", EnemyLayer);
        e.AddComponent<Rigidbody>();
        Sphere(e, 0.5f);
        T enemy = e.AddComponent<T>();
        enemy.groundCheckDistance = 1; enemy.groundCheckMask = 1; enemy.groundSpawnMask = 1;
        enemy.spawnRate = 2; enemy.spawnDepth = 1; enemy.despawnDist = 40;
        enemy.knockbackAmount = 10; enemy.knockbackDecayRate = 20; enemy.spaceForce = 5; enemy.minFallHeight = -50;
        Engine.MakeAsset(e);
        return e;
    }

    static void BuildEnemies()
    {
        // Only the dive enemy gets type-specific parts, sounds and effects. The ball and blade
        // enemies keep the shared setup alone.
        GameObject dive = EnemyPrefab<DiveEnemy>("Dive Enemy");
        DiveEnemy de = dive.GetComponent<DiveEnemy>();
        de.maxMoveSpeed = 5; de.sideVelDampening = 5; de.rotationRate = 10;
        de.riseSpeed = 4; de.riseAccel = 20; de.riseDuration = 0.8f; de.diveSpeed = 15; de.diveAccel = 40; de.diveDuration = 1; de.diveInterval = 2; de.drag = 1;
        de.visualHolder = Make("Visual", Vector3.zero, dive.transform, "Untagged", EnemyLayer).transform;
        de.parts = new EnemyPart[3];
        // All three parts share one single-vertex mesh and one material. Registering that material
        // through Mat lets its values be printed.
        Mesh partMesh = new Mesh { name = "part", vertices = new[] { Vector3.zero } };
        Material partMat = Mat("enemy");
        for (int i = 0; i < de.parts.Length; i++)
        {
            // The parts stack at local heights 0.2·i − 0.2, which gives -0.2, 0 and 0.2.
            GameObject part = Make("Part " + i, new Vector3(0, 0.2f * i - 0.2f, 0), de.visualHolder, "Untagged", EnemyLayer);
            part.AddComponent<MeshFilter>().sharedMesh = partMesh;
            part.AddComponent<MeshRenderer>().sharedMaterial = partMat;
            Sphere(part, 0.2f);
            de.parts[i] = part.AddComponent<EnemyPart>();
            de.parts[i].breakUpwardSpeed = 4; de.parts[i].breakVelMin = 0.5f; de.parts[i].breakVelMax = 1; de.parts[i].breakVelSpread = 1; de.parts[i].lifeTime = 2;
        }
        // The space trigger (radius 1.5) is larger than the enemy's own sphere (radius 0.5) and
        // tagged LayerInfo.enemySpaceTag.
        de.spaceCol = Sphere(Make("Space", Vector3.zero, dive.transform, LayerInfo.enemySpaceTag, EnemyLayer), 1.5f, true);
        de.flyParticles.particles = Particles("Fly Particles", dive.transform);
        de.riseSnd.snd = Source("Rise Loop", dive.transform);
        de.diveSnd.snd = Source("Dive Loop", dive.transform);
        EnemyAudio ea = dive.AddComponent<EnemyAudio>();
        ea.oneShotSource = Source("Enemy One Shots", dive.transform);
        ea.oneShotClips = new[] { Clip("enemy hit", 0.2f) };
        ea.breakClips = new[] { Clip("break", 0.5f) };
        // The spawn loop gets an explicit 2 s clip instead of the 1 s default.
        ea.spawnSnd.snd = Source("Spawn Loop", dive.transform, Clip("spawn loop", 2f));
        EnemyEffects ef = dive.AddComponent<EnemyEffects>();
        ef.spawnParticles.particles = Particles("Spawn Particles", dive.transform);
        ef.hitParticles = Particles("Hit Particles", dive.transform, true);
        ef.landParticles = Particles("Land Particles", dive.transform, true);
        de.spawnEvent.AddListener(ef.PlaceSpawnParticle);
        de.landEvent.AddListener(ef.PlayLandParticle);
        de.sendEnemyImpactEvent.AddListener(ef.PlayHitParticle);
        de.dieEvent.AddListener(ea.PlayBreakSound);
        // The dive object goes through Engine.MakeAsset again, now that its dive-specific children
        // and components are in place.
        Engine.MakeAsset(dive);

        // The area wakes before the manager that reads its mesh; its mesh is laid out in world
        // space around its object at the origin.
        spawnArea = Make("Spawn Area", Vector3.zero).transform;
        // The points form a 5 × 5 grid, 25 vertices in all, at y = 0.5. x runs from -3 to 3 and z
        // from 19 to 25, in steps of 1.5.
        List<Vector3> vertices = new List<Vector3>();
        for (int x = -2; x <= 2; x++)
        {
            for (int z = -2; z <= 2; z++) vertices.Add(new Vector3(x * 1.5f, 0.5f, 22 + z * 1.5f));
        }
        spawnArea.gameObject.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = "spawn area", vertices = vertices.ToArray() };
        SpawnMesh sm = spawnArea.gameObject.AddComponent<SpawnMesh>();
        // At most 3 enemies are active at once, and the only type it spawns is Dive.
        sm.pointRadius = 1; sm.pointCount = 4; sm.maxActiveEnemies = 3; sm.playerDetectRadius = 7;
        sm.enemies = new[] { Enemy.EnemyType.Dive };

        // One ObjectPool is added per prefab, in prefab order. With sizes 0, 4 and 0, only the
        // dive pool holds objects.
        GameObject managerObject = Make("Enemy Manager", Vector3.zero);
        GameObject[] prefabs = { EnemyPrefab<BallEnemy>("Ball Enemy"), dive, EnemyPrefab<BladeEnemy>("Blade Enemy") };
        int[] sizes = { 0, 4, 0 };
        for (int i = 0; i < prefabs.Length; i++)
        {
            ObjectPool pool = managerObject.AddComponent<ObjectPool>();
            pool.prefab = prefabs[i];
            pool.size = sizes[i];
        }
        enemyManager = managerObject.AddComponent<EnemyManager>();
        // The manager gets the same array as the pools, so index i refers to the same prefab in
        // both.
        enemyManager.enemyPrefabs = prefabs;

    }

    static void BuildMovers()
    {
        // Each mover is a radius-2 sphere centred at y = -1.7, so its top stands 0.3 above the
        // floor.
        platform = Make("Moving Platform", new Vector3(-5, -1.7f, 0)).transform;
        Sphere(platform.gameObject, 2);
        // movePath (0, 0, 3) is a path along z.
        platform.gameObject.AddComponent<SimpleMove>().movePath = new Vector3(0, 0, 3);

        turntable = Make("Turntable", new Vector3(-5, -1.7f, -6)).transform;
        Sphere(turntable.gameObject, 2);
        turntable.gameObject.AddComponent<SimpleRotate>().speed = 45;

        conveyor = Make("Conveyor", new Vector3(-10, -1.7f, 0)).transform;
        Sphere(conveyor.gameObject, 2);
        // The conveyor does not move itself. It only carries a fixed movement vector of 2 along z.
        conveyor.gameObject.AddComponent<FakeMovingPlatformSimple>().movement = new Vector3(0, 0, 2);

        variedConveyor = Make("Varied Conveyor", new Vector3(-10, -1.7f, -6)).transform;
        Sphere(variedConveyor.gameObject, 2);
        // Both velocity points are tagged children of the varied conveyor. Point A faces +x with z
        // scale 2, and point B keeps the default rotation and scale. The component is added after
        // both points exist.
        Transform pointA = Make("Velocity Point A", new Vector3(-10, 0, -7.5f), variedConveyor, LayerInfo.velPointTag).transform;
        pointA.rotation = Quaternion.LookRotation(Vector3.right);
        pointA.localScale = new Vector3(1, 1, 2);
        Make("Velocity Point B", new Vector3(-10, 0, -4.5f), variedConveyor, LayerInfo.velPointTag).transform.localScale = new Vector3(1, 1, 1);
        variedConveyor.gameObject.AddComponent<FakeMovingPlatformVaried>();

        // Water is a radius-2 trigger on LayerInfo.waterLayer, carrying the WaterZone component.
        water = Make("Water", new Vector3(-5, 0, 6), null, "Untagged", LayerInfo.waterLayer).transform;
        Sphere(water.gameObject, 2, true);
        water.gameObject.AddComponent<WaterZone>();

        // Titan: a body on four legs
        titanBody = Make("Titan", new Vector3(8, 3.5f, -14)).transform;
        // The titan body has mass 5 and angular drag 5.
        Rigidbody trb = titanBody.gameObject.AddComponent<Rigidbody>();
        trb.mass = 5; trb.angularDrag = 5;
        Titan titan = titanBody.gameObject.AddComponent<Titan>();
        titan.groundMask = 1; titan.legForce = 10; titan.legForceDampening = 2; titan.stepSpeed = 3;
        titan.legs = new TitanLeg[4];
        // Hips sit at (±1, 0, ±1): i = 0 gives (-1, 0, -1), 1 gives (1, 0, -1), 2 gives (-1, 0, 1)
        // and 3 gives (1, 0, 1). stepOffset is i·π/2, so the legs are a quarter cycle apart.
        for (int i = 0; i < 4; i++)
        {
            Vector3 hip = new Vector3(i % 2 == 0 ? -1 : 1, 0, i < 2 ? -1 : 1);
            // Feet stay out of the legs' ground casts
            GameObject foot = Make("Titan Foot " + i, titanBody.position + hip + Vector3.down * 3, null, "Untagged", 2);
            Sphere(foot, 0.3f);
            titan.legs[i] = new TitanLeg { tr = foot.transform, origin = hip, castDir = new Vector3(0, -5, 0), rootPoint = hip, stepForwardDir = new Vector3(0, 0, 0.5f), stepUpDir = new Vector3(0, 0.25f, 0), stepOffset = i * Mathf.PI / 2 };
        }
        // Leg 0's foot stands in for all four feet in the screen output.
        titanFoot = titan.legs[0].tr;

        // Torus toss
        torusController = Make("Torus Controller", new Vector3(-12, 1, -18), null, "Torus controller").transform;
        torusController.gameObject.AddComponent<Rigidbody>().isKinematic = true;
        peg = Make("Peg", new Vector3(-12, 1, -14)).transform;
        Sphere(peg.gameObject, 0.3f);
        torus = Make("Torus", new Vector3(-12, 4, -14)).transform;
        torus.gameObject.AddComponent<Rigidbody>();
        Sphere(torus.gameObject, 0.5f);
        torus.gameObject.AddComponent<AudioSource>().clip = Clip("torus hit", 0.3f);
        torus.gameObject.AddComponent<Torus>();

        // 3D mouse fly-around and its follower
        flyer = Make("Flyer", new Vector3(0, 10, -20)).transform;
        flyer.gameObject.AddComponent<FlyAround>();
        // The follower starts 3 above and 3 behind the flyer and is given the flyer as its target.
        follower = Make("Follower", new Vector3(0, 13, -23)).transform;
        follower.gameObject.AddComponent<SmoothFollow2>().target = flyer;

        GameObject amb = Make("Ambience", Vector3.zero);
        ambience = amb.AddComponent<AudioSource>();
        // A 30 s blank clip, with AudioThing on the same object. Program.Screen reports the
        // source's playback time.
        ambience.clip = Clip("ambience", 30);
        amb.AddComponent<AudioThing>();

        // The light probe placer receives an empty mesh.
        Make("Light Probes", Vector3.zero).AddComponent<LightProbePlacer>().mesh = new Mesh { name = "probes" };
    }
}
