/*
 * Each xUnit test rebuilds the example scene through Game.Load, which releases input, resets the
 * time scale and the grapple-aim flag, and reseeds Random. It then drives play by handing
 * input-script lines to Game.Play, each a frame count followed by the buttons and axis values held
 * for those frames. Assertions read the player through P, the scene's named transforms on
 * ExampleScene, and records the stub classes keep, such as Animator parameters and triggers,
 * AudioSource oneShots and ParticleSystem plays. Much of this state is static, so the tests depend
 * on Load's reset and on the switch in Game.cs that stops tests from running in parallel.
 */
using System.Linq;
using SpaceNavigatorDriver;
using UnityEngine;
using Xunit;

/// <summary> One test a job, run through the example's scene and input script. </summary>
public class JobTests
{
    /// <summary>
    /// Read through Game.Player on every use, so after a Restart it names the new player rather
    /// than the destroyed one.
    /// </summary>
    static CharacterSimple P => Game.Player;

    [Fact]
    public void RunMovesAlongTheCameraHeadingAndTurnsTheFacing()
    {
        Game.Load();
        // The camera is turned first so that the heading differs from the starting axis, and the
        // run must then follow the camera rather than a fixed world direction.
        Game.Play("20 Mouse_X=0.3");
        // Projecting out the up component and normalizing lets the dot products below read as
        // cosines, so a threshold of 0.95 allows about 18 degrees of spread.
        Vector3 heading = Vector3.ProjectOnPlane(Camera.main.transform.forward, Vector3.up).normalized;
        Vector3 start = P.rb.position;
        Game.Play("40 Vertical=1");
        Vector3 moved = Vector3.ProjectOnPlane(P.rb.position - start, Vector3.up);
        Assert.True(moved.magnitude > 4f);
        Assert.True(Vector3.Dot(moved.normalized, heading) > 0.95f);
        Assert.True(Vector3.Dot(P.transform.forward, heading) > 0.95f);
        Assert.True(Vector3.Dot(P.rb.velocity.normalized, heading) > 0.95f);
    }

    /// <summary>
    /// Each call loads a fresh seeded scene so that peaks can be compared. It holds Jump for
    /// heldFrames, then samples 90 single frames and keeps the highest y. The peak starts at the
    /// standing height, so a jump that never rises returns that height.
    /// </summary>
    static float JumpPeak(int heldFrames, bool withGrapple = true)
    {
        Game.Load();
        // Removing the grapple lets the grapple test compare the same jump with and without it.
        if (!withGrapple) P.grapple = null;
        float peak = P.rb.position.y;
        Game.Play(heldFrames + " Jump");
        for (int i = 0; i < 90; i++)
        {
            Game.Play("1");
            peak = Mathf.Max(peak, P.rb.position.y);
        }
        return peak;
    }

    [Fact]
    public void AHeldJumpClimbsHigherThanATapAndLands()
    {
        // A 2-frame tap is set against a 30-frame hold, and the hold must peak at least half a
        // unit higher.
        float tapped = JumpPeak(2), held = JumpPeak(30);
        Assert.True(held > tapped + 0.5f, $"held {held} tapped {tapped}");

        Game.Load();
        int landings = 0;
        // Counts LandEvent calls so that one jump can be required to produce exactly one landing.
        P.LandEvent.AddListener((speed, diving) => landings++);
        Game.Play("10 Jump");
        Assert.False(P.grounded);
        Game.Play("120");
        Assert.True(P.grounded);
        Assert.Equal(1, landings);
    }

    [Fact]
    public void WallRunSlowsTheFallAndAWallJumpPushesAway()
    {
        Game.Load();
        // Placed 2.5 up beside the wall on the +x side, so Horizontal=1 presses the player into
        // it, and the first check needs wall contact without ground contact.
        Game.Put(new Vector3(3.8f, 2.5f, 0));
        Game.Play("10 Horizontal=1");
        Assert.True(P.wallGrounded && !P.grounded);
        Game.Play("20 Horizontal=1");
        Assert.True(P.wallGrounded);
        Assert.True(P.rb.velocity.y > -3f, "wall run falls slowly: " + P.rb.velocity.y);
        Game.Play("3 Jump Horizontal=1");
        // The wall jump must send the player toward -x, away from the wall it was pressing, and
        // upward.
        Assert.True(P.rb.velocity.x < -2f, "pushed off the wall: " + P.rb.velocity);
        Assert.True(P.rb.velocity.y > 0f);
    }

    [Fact]
    public void CrouchSwapsTheColliderAndLowersTheTopSpeed()
    {
        Game.Load();
        Game.Play("60 Crouch Vertical=1");
        // GetComponent returns the first Collider in the player's component list, which the test
        // takes to be the standing collider.
        Collider stand = P.GetComponent<Collider>();
        Assert.True(P.crouching);
        Assert.True(P.crouchCol.enabled);
        Assert.False(stand.enabled);
        float crouchSpeed = P.flatVel.magnitude;
        Game.Play("60 Vertical=1");
        Assert.False(P.crouching);
        Assert.True(stand.enabled && !P.crouchCol.enabled);
        // The crouched speed must stay under 6 while the standing run passes 9, so releasing
        // Crouch undoes both the collider swap and the lower speed cap.
        Assert.True(crouchSpeed < 6f && P.flatVel.magnitude > 9f, $"crouch {crouchSpeed} run {P.flatVel.magnitude}");
    }

    [Fact]
    public void DashGainsSpeedWithTheDashColliderAndOnceInTheAir()
    {
        Game.Load();
        Game.Play("40 Vertical=1");
        float before = P.flatVel.magnitude;
        Game.Play("6 Dash Vertical=1");
        Assert.True(P.dashTime > 0f);
        Assert.True(P.dashCol.enabled);
        // The dash must add more than 1 to the running speed measured just before it.
        Assert.True(P.flatVel.magnitude > before + 1f, $"{before} -> {P.flatVel.magnitude}");
        Game.Play("60");
        Assert.False(P.dashCol.enabled);

        // Dash is pressed 4 frames into a jump while Jump is still held, because one dash in the
        // air is allowed.
        Game.Play("4 Jump");
        Game.Play("2 Jump Dash");
        Assert.True(P.dashTime > 0f);
        // The player is still airborne after 40 more Jump frames, so a second dash in the same
        // airtime must leave dashTime at exactly 0.
        Game.Play("40 Jump");
        Game.Play("2 Dash");
        Assert.False(P.grounded);
        Assert.Equal(0f, P.dashTime);
    }

    [Fact]
    public void DiveFallsFasterAndLandsIntoADash()
    {
        Game.Load();
        Game.Play("20 Jump");
        // Crouch pressed while airborne starts the dive.
        Game.Play("2 Crouch");
        Assert.True(P.diving);
        Game.Play("30");
        Assert.True(P.rb.velocity.y < -8f, "dive speed " + P.rb.velocity.y);
        float dashed = 0f;
        // Steps one frame at a time, for at most 60 frames, until dashTime turns non-zero, so the
        // landing frame itself is caught. The dive must be over once the dash begins.
        for (int i = 0; i < 60 && dashed == 0f; i++)
        {
            Game.Play("1");
            dashed = P.dashTime;
        }
        Assert.True(dashed > 0f);
        Assert.False(P.diving);
    }

    [Fact]
    public void GrappleCatchesTheWallReelsInAndCancels()
    {
        Game.Load();
        // Eight frames of Horizontal=1 move the player toward the wall on the +x side before
        // Grapple is pressed.
        Game.Play("8 Horizontal=1");
        Game.Play("2 Grapple");
        // grappling is expected right after the press and grappled 20 frames later, once the hook
        // has caught.
        Assert.True(P.grappling);
        Game.Play("20");
        Assert.True(P.grappled);
        float x = P.rb.position.x;
        Game.Play("10");
        // Ten hooked frames must pull the player at least 0.5 along +x.
        Assert.True(P.rb.position.x > x + 0.5f, "pulled toward the hook");
        Game.Play("2 Grapple");
        Assert.False(P.grappled);

        Game.Load();
        Game.Play("8 Horizontal=1");
        Game.Play("2 Grapple");
        Game.Play("20");
        Assert.True(P.grappled);
        // A fresh hook, released this time by jumping rather than by a second Grapple press.
        Game.Play("2 Jump");
        Assert.False(P.grappled);

        // Compared to 2 decimal places, having the grapple must not change the height of a plain
        // 30-frame jump.
        Assert.Equal(JumpPeak(30), JumpPeak(30, withGrapple: false), 2);
    }

    [Fact]
    public void SpinFloatsAndItsColliderKnocksAnEnemyBack()
    {
        Game.Load();
        Game.Play("15 Jump");
        // Waits, for at most 120 frames, until the fall passes 1 unit per second, so that the spin
        // starts during a descent.
        for (int i = 0; i < 120 && P.rb.velocity.y > -1f; i++) Game.Play("1");
        Assert.False(P.grounded);
        Game.Play("4 Spin");
        Assert.True(P.spinning);
        Assert.True(P.spinCol.enabled);
        Game.Play("26");
        Assert.True(P.rb.velocity.y > 0.5f, "the spin turns the fall into a rise " + P.rb.velocity.y);

        Game.Load();
        Enemy enemy = Game.SpawnWave().First();
        Vector3 at = enemy.transform.position;
        // The player is placed 1.2 units on the -z side of the enemy and 0.3 above it, so a knock
        // away from the player moves the enemy toward +z.
        Game.Put(at + new Vector3(0, 0.3f, -1.2f));
        Game.Play("1 Spin");
        Game.Play("3");
        Assert.True(P.comboValue > 0f);
        Assert.True(Vector3.ProjectOnPlane(enemy.transform.position - at, Vector3.up).z > 0.05f, "knocked away from the player");
        // Full health on the upgraded props: normalizedHealth 1 times maxHealth 4 gives 4, so the
        // contact cost nothing.
        Assert.Equal(4f, P.normalizedHealth * P.props.maxHealth);
    }

    [Fact]
    public void AHitCostsHealthFreezesTimeThenGivesInvincibility()
    {
        Game.Load();
        // Backs away from the start one frame at a time, for up to 40 frames, until something
        // costs health. Losing one point out of 4 leaves 3/4.
        for (int i = 0; i < 40 && P.normalizedHealth == 1f; i++) Game.Play("1 Vertical=-1");
        Assert.Equal(3f / 4f, P.normalizedHealth);
        Assert.True(P.invincible);
        int frozen = 0;
        // Counts the frames spent at timeScale 0 over the next 20. The hit freeze must last 4 to 8
        // of them, and timeScale must end back at 1.
        for (int i = 0; i < 20; i++)
        {
            Game.Play("1");
            frozen += Time.timeScale == 0f ? 1 : 0;
        }
        Assert.InRange(frozen, 4, 8);
        Assert.Equal(1f, Time.timeScale);
        // Walking back into the same place for 40 frames costs nothing while the player is
        // invincible.
        Game.Play("40 Vertical=-1");
        Assert.Equal(3f / 4f, P.normalizedHealth);
        // Each direct Damage call follows a wait of 60 or 70 frames so that the invincibility from
        // the previous hit can lapse. From 3 of 4 points, three hits reach 0 and death.
        Game.Play("60");
        P.Damage(Vector3.up);
        Game.Play("70");
        P.Damage(Vector3.up);
        Game.Play("70");
        P.Damage(Vector3.up);
        Assert.True(P.dead);
        Assert.Equal(0f, P.normalizedHealth);
    }

    [Fact]
    public void RespawnAtTheStartWithFullHealth()
    {
        Game.Load();
        Vector3 start = P.transform.position;
        Game.Play("40 Vertical=1");
        P.Die();
        Game.Play("30");
        Assert.True(P.dead);
        // The player is still dead 30 frames after Die, then up to 40 single frames are allowed
        // for the respawn.
        for (int i = 0; i < 40 && P.dead; i++) Game.Play("1");
        Assert.False(P.dead);
        Assert.Equal(1f, P.normalizedHealth);
        // The player must be back within 1 unit of the start after 40 frames of running had moved
        // it away.
        Assert.True(Vector3.Distance(P.rb.position, start) < 1f);
    }

    [Fact]
    public void UpgradesChangeACopyOfTheProps()
    {
        Game.Load();
        Assert.NotSame(ExampleScene.sharedProps, P.props);
        Assert.Equal(10f, ExampleScene.sharedProps.maxSpeed);
        Assert.Equal(3, ExampleScene.sharedProps.maxHealth);
        // The shared asset keeps 3 health while the player's copy holds 4, so the upgrade changed
        // the copy only.
        Assert.Equal(4, P.props.maxHealth);
        Assert.Equal(1f, P.normalizedHealth);
        Game.Play("60 Vertical=1");
        // A run faster than 11 beats the shared maxSpeed of 10, so the copy's top speed was raised
        // as well.
        Assert.True(P.flatVel.magnitude > 11f, "upgraded top speed " + P.flatVel.magnitude);
    }

    [Fact]
    public void PlatformsAndConveyorsCarryThePlayer()
    {
        Game.Load();
        // The player is dropped 2.7 above the platform's origin and given 10 frames to land before
        // the offset is taken. It may then drift at most 0.3 over 40 frames.
        Game.Put(ExampleScene.platform.position + Vector3.up * 2.7f);
        Game.Play("10");
        Assert.True(P.grounded);
        Vector3 offset = P.rb.position - ExampleScene.platform.position;
        Game.Play("40");
        Assert.True(Vector3.Distance(P.rb.position - ExampleScene.platform.position, offset) < 0.3f, "rides the platform");

        // No reload comes between the three rides, and Put zeroes the velocity, so each ride
        // starts from rest.
        Game.Put(ExampleScene.conveyor.position + Vector3.up * 2.7f);
        Game.Play("10");
        float z = P.rb.position.z;
        Game.Play("30");
        Assert.True(P.rb.position.z - z > 0.8f, "the conveyor carries it along +z");

        // Placed 1 unit off the turntable's centre, so turning carries the player around the axis
        // and shows as a change in the direction of the flat offset.
        Game.Put(ExampleScene.turntable.position + new Vector3(1, 2.6f, 0));
        Game.Play("10");
        Vector3 from = P.rb.position - ExampleScene.turntable.position;
        Game.Play("60");
        Vector3 to = P.rb.position - ExampleScene.turntable.position;
        Assert.True(Vector3.Angle(Vector3.ProjectOnPlane(from, Vector3.up), Vector3.ProjectOnPlane(to, Vector3.up)) > 20f, "turned with the turntable");
    }

    [Fact]
    public void WaterZoneSetsInWaterAndOffsetsTheModel()
    {
        Game.Load();
        // The player starts dry, then 18 frames toward -x reach the water and 30 more let the
        // state settle.
        Game.Put(new Vector3(-2, 0.7f, 6));
        Game.Play("10");
        Assert.False(P.inWater);
        Game.Play("18 Horizontal=-1");
        Game.Play("30");
        Assert.True(P.inWater);
        Assert.True(ExampleScene.modelHolder.position.y < P.rb.position.y - 0.3f, "model sinks in water");
        // Thirty frames back toward +x leave the water, and inWater must clear within 5 more
        // frames.
        Game.Play("30 Horizontal=1");
        Game.Play("5");
        Assert.False(P.inWater);

        // A zone built at run time with only a WaterZone and the water layer. The stub physics
        // raises trigger messages only between SphereColliders, so this checks that the zone
        // supplies its own trigger sphere.
        GameObject pond = new GameObject("Pond") { layer = LayerInfo.waterLayer };
        pond.transform.position = new Vector3(4, 0.7f, 6);
        pond.AddComponent<WaterZone>();
        Game.Put(pond.transform.position);
        Game.Play("5");
        Assert.True(P.inWater, "a zone without a collider gets a trigger sphere");
    }

    [Fact]
    public void AHitEnemyRaisesTheComboWhichLapses()
    {
        Game.Load();
        Enemy enemy = Game.SpawnWave().First();
        // Found by name before the hit so that their records can be read after it.
        ParticleSystem burst = Object.FindObjectsOfType<ParticleSystem>().First(p => p.name == "Blade Hit Particles");
        AudioSource hit = Object.FindObjectsOfType<AudioSource>().First(a => a.name == "Grapple Hit");
        Game.Put(enemy.transform.position + new Vector3(0, 0.3f, -1.2f));
        Game.Play("1 Spin");
        Game.Play("3");
        Assert.True(P.comboValue >= P.comboIncreaseRate);
        Assert.True(burst.plays > 0);
        // The pitch follows the combo value from before this hit: Lerp(1, 2, comboValue -
        // comboIncreaseRate). On a first hit, comboValue equals comboIncreaseRate and the pitch is
        // Lerp(1, 2, 0) = 1, compared to 3 decimal places.
        Assert.Equal(Mathf.Lerp(1, 2, P.comboValue - P.comboIncreaseRate), hit.oneShots.Last().pitch, 3);
        Game.Play("70");
        // Seventy idle frames let the combo run out to exactly 0.
        Assert.Equal(0f, P.comboValue);
    }

    [Fact]
    public void CameraLooksZoomsResetsPullsInAndRestarts()
    {
        Game.Load();
        Transform cam = ExampleScene.cameraTr;
        Game.Play("40");
        // The camera's offset from the player once the scene has settled, used as the reference
        // for the turn and the reset.
        Vector3 behind = cam.position - P.rb.position;
        Game.Play("30 Mouse_X=0.5");
        // Half a unit of Mouse_X for 30 frames must swing the camera more than 30 degrees around
        // the player on the ground plane.
        Assert.True(Vector3.Angle(Vector3.ProjectOnPlane(behind, Vector3.up), Vector3.ProjectOnPlane(cam.position - P.rb.position, Vector3.up)) > 30f);
        Game.Play("2 Camera_Reset");
        Game.Play("60");
        Assert.True(Vector3.Distance(cam.position - P.rb.position, behind) < 0.5f, "back behind the player");
        float far = Vector3.Distance(cam.position, P.rb.position);
        Game.Play("30 Mouse_ScrollWheel=5");
        // Five scroll units over 30 frames must bring the camera more than a unit closer.
        Assert.True(Vector3.Distance(cam.position, P.rb.position) < far - 1f, "zoomed in");

        Game.Load();
        Game.Put(new Vector3(2, 0.7f, 0));
        // With the player at x 2 and the camera swung for 30 frames, the camera must end below x
        // 4.5, on the player's side of the wall.
        Game.Play("30 Mouse_X=-0.5");
        Game.Play("60");
        Assert.True(cam.position.x < 4.5f, "pulled in front of the wall: " + cam.position);

        CharacterSimple old = P;
        Game.Play("2 Restart");
        Assert.NotSame(old, P);
        // The old player has been destroyed, and Object's == operator treats a destroyed object as
        // null, so this holds even though the reference is kept.
        Assert.True(old == null);
        // Restart reloads the level, so its clock reads close to 0.
        Assert.True(Time.timeSinceLevelLoad < 0.1f);

        // The player has yaw 170 and the camera clone yaw -170, which is 20 degrees apart the
        // short way and 340 the long way. The player faces about (0.17, 0, -0.98), so a camera
        // behind it sits at larger z. A long sweep would carry the camera past the player's front
        // to smaller z and fail the check on some frame.
        P.transform.rotation = Quaternion.Euler(0, 170, 0);
        Transform second = Object.Instantiate(ExampleScene.cameraTr.gameObject, ExampleScene.cameraTr.position, Quaternion.Euler(0, -170, 0)).transform;
        Game.Play("2");
        for (int i = 0; i < 40; i++)
        {
            Game.Play("1");
            Assert.True(second.position.z > P.rb.position.z, "the reset from -170 to 170 goes the short way: " + second.position);
        }
    }

    /// <summary>
    /// Vertical offset from the player's origin to the hair tip, measured at rest and compared
    /// again after the spin and after the respawn.
    /// </summary>
    static float HairHang() => ExampleScene.hairTip.position.y - P.transform.position.y;

    [Fact]
    public void AnimationParametersAndModelPose()
    {
        Game.Load();
        Animator anim = ExampleScene.modelHolder.GetComponentInChildren<Animator>();
        CharacterAnimation animation = P.GetComponent<CharacterAnimation>();
        // The head's rest pose, used as the reference for the turn limit checked at the end.
        Quaternion headRest = animation.head.localRotation;
        Game.Play("40");
        float hang = HairHang();
        // Cleared so that the trigger checks below see only triggers set from here on.
        anim.triggers.Clear();
        Game.Play("30 Vertical=1");
        Assert.Equal(true, anim.parameters["Grounded"]);
        Assert.Equal(1f, anim.parameters["MoveInput"]);
        Game.Play("10 Jump");
        Assert.Contains("Jump", anim.triggers);
        Assert.Equal(false, anim.parameters["Grounded"]);
        // The model's pose before the spin. The Dot of two unit quaternions is the cosine of half
        // the angle between them, so a value below 0.99 means more than about 16 degrees of turn.
        Quaternion child = ExampleScene.modelHolder.GetChild(0).localRotation;
        Game.Play("2 Spin");
        Game.Play("5");
        Assert.True(Quaternion.Dot(child, ExampleScene.modelHolder.GetChild(0).localRotation) < 0.99f, "the model spins");
        Game.Play("60");
        Assert.InRange(HairHang(), hang - 0.1f, hang + 0.1f);
        P.Damage(Vector3.up);
        Game.Play("1");
        Assert.Contains("Hurt", anim.triggers);
        P.Die();
        Vector3 at = ExampleScene.modelHolder.position;
        Game.Play("40");
        Assert.Equal(true, anim.parameters["Dead"]);
        // Forty frames after Die the model holder must have risen more than a unit, and 90 frames
        // later the player is alive with the hair settled again.
        Assert.True(ExampleScene.modelHolder.position.y > at.y + 1f, "death flight");
        Game.Play("90");
        Assert.False(P.dead);
        Assert.InRange(HairHang(), hang - 0.1f, hang + 0.1f);

        Game.Play("30 Vertical=1");
        for (int i = 0; i < 60; i++)
        {
            Game.Play("1 Horizontal=1");
            // The angle between head poses is 2·acos(|Dot|), where Min keeps acos from a rounding
            // error just above 1. For example, a Dot of 0.966 gives 2 × 15 = 30 degrees, and 0.01
            // is tolerance.
            float turn = 2f * (float)System.Math.Acos(Mathf.Min(1f, Mathf.Abs(Quaternion.Dot(headRest, animation.head.localRotation)))) * Mathf.Rad2Deg;
            Assert.True(turn <= animation.maxHeadTurn + 0.01f, "head turn " + turn);
        }
    }

    [Fact]
    public void AudioLoopsAndOneShotsFollowTheState()
    {
        Game.Load();
        AudioSource spin = Object.FindObjectsOfType<AudioSource>().First(a => a.name == "Spin Loop");
        AudioSource oneShots = Object.FindObjectsOfType<AudioSource>().First(a => a.name == "One Shots");
        Game.Play("2 Spin");
        Assert.True(spin.isPlaying);
        Game.Play("60");
        Assert.False(spin.isPlaying);
        // Cleared so that Single below fails unless the dash plays exactly one one-shot, named
        // dash.
        oneShots.oneShots.Clear();
        Game.Play("2 Dash");
        Assert.Equal("dash", oneShots.oneShots.Single().clip.name);
        Assert.True(Object.FindObjectsOfType<AudioSource>().First(a => a.name == "Dash Loop").isPlaying);
    }

    [Fact]
    public void EffectsFollowTheState()
    {
        Game.Load();
        Material dash = ExampleScene.materials.First(m => m.name == "dash blur");
        Transform spinHolder = P.GetComponentsInChildren<Transform>().First(t => t.name == "Spin Holder");
        Game.Play("10 Dash Vertical=1");
        // The dash lowers the blur material's _Cutoff below 1. The values entries are objects,
        // which is why a cast is needed.
        Assert.True((float)dash.values["_Cutoff"] < 1f);
        Game.Play("30 Crouch");
        Assert.True(spinHolder.localScale.z < 0.6f, "crouch squash");
        Game.Play("30");
        P.Damage(Vector3.up);
        Game.Play("5");
        Assert.True(P.GetComponentsInChildren<Transform>().First(t => t.name == "Damage Mesh").gameObject.activeSelf);
        Game.Play("60");
        P.Die();
        Game.Play("30");
        // The ghost is found among the Animators by its clone name 30 frames after Die, and it
        // must be above the player.
        GameObject ghost = Object.FindObjectsOfType<Animator>().First(a => a.name == "Ghost(Clone)").gameObject;
        Assert.True(ghost.transform.position.y > P.transform.position.y);
    }

    [Fact]
    public void HairTrailsTheMotion()
    {
        Game.Load();
        Game.Play("40");
        // The tip's position in the player's local frame, so that running forward shows as a drop
        // in local z of at least 0.2.
        Vector3 rest = P.transform.InverseTransformPoint(ExampleScene.hairTip.position);
        Game.Play("40 Vertical=1");
        Vector3 local = P.transform.InverseTransformPoint(ExampleScene.hairTip.position);
        Assert.True(local.z < rest.z - 0.2f, $"the tip trails behind: {rest} -> {local}");
        Quaternion before = ExampleScene.hairTip.rotation;
        Game.Play("20 Horizontal=1");
        // Turning must change the tip's world rotation by more than about 16 degrees, which is a
        // Dot below 0.99.
        Assert.True(Quaternion.Dot(before, ExampleScene.hairTip.rotation) < 0.99f);
    }

    [Fact]
    public void HealthBarCursorAndGrappleAim()
    {
        Game.Load();
        Assert.Equal(1f, ExampleScene.healthBar.fillAmount, 2);
        Game.Play("20 Vertical=-1");
        Game.Play("30");
        // Backing away from the start costs one of 4 points, as in the hit test, so the bar must
        // read 0.75 with alpha 0.8 after 30 more frames.
        Assert.Equal(0.75f, ExampleScene.healthBar.fillAmount, 2);
        Assert.Equal(0.8f, ExampleScene.healthBar.color.a, 2);
        // ui.cursorLock and ui.grappleAim are set from the script line, and Escape must then
        // unlock the cursor and show it again.
        Game.Play("1 ui.cursorLock=1 ui.grappleAim=1");
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.True(InputSimple.camForwardGrapple);
        Game.Play("1 Escape");
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.True(Cursor.visible);
    }

    [Fact]
    public void EnteringTheAreaSpawnsAWaveOnSpreadPointsAndEnemiesTurnOff()
    {
        Game.Load();
        Assert.Empty(Game.Enemies);
        Enemy[] wave = Game.SpawnWave();
        Assert.Equal(3, wave.Length);
        // Each pair is checked once because j starts after i, so 3 enemies give 3 pairs, each more
        // than 1.5 apart.
        for (int i = 0; i < wave.Length; i++)
        {
            for (int j = i + 1; j < wave.Length; j++) Assert.True(Vector3.Distance(wave[i].transform.position, wave[j].transform.position) > 1.5f);
        }
        // With ui.enemies set to 0, 240 frames must clear every enemy.
        Game.Play("1 ui.enemies=0");
        Game.Play("240");
        Assert.Empty(Game.Enemies);

        SpawnMesh area = ExampleScene.spawnArea.GetComponent<SpawnMesh>();
        // The points are computed again, as for a second wave, and center must match their mean
        // within 0.01.
        area.CalculatePoints();
        Vector3 mean = area.spawnPoints.Aggregate(Vector3.zero, (sum, p) => sum + p) / area.spawnPoints.Length;
        Assert.True(Vector3.Distance(area.center, mean) < 0.01f, "center of a second wave's points: " + area.center);
    }

    [Fact]
    public void DiveEnemyRisesThenDivesAtThePlayer()
    {
        Game.Load();
        Enemy enemy = Game.SpawnWave().First();
        // Moved back to z 12 after the wave has spawned, so the enemy must travel to reach the
        // player over the 300 frames.
        Game.Put(new Vector3(0, 0.7f, 12));
        float peak = 0f;
        float closest = float.MaxValue;
        for (int i = 0; i < 300; i++)
        {
            Game.Play("1");
            peak = Mathf.Max(peak, enemy.transform.position.y);
            closest = Mathf.Min(closest, Vector3.Distance(enemy.transform.position, P.rb.position));
        }
        Assert.True(peak > 2f, "rose to " + peak);
        Assert.True(closest < 8f, "dove toward the player: " + closest);
    }

    [Fact]
    public void EnemiesBreakIntoPartsAfterHits()
    {
        Game.Load();
        Enemy enemy = Game.SpawnWave().First();
        // A copy of the first part is placed at the origin with yaw 90, so its rest forward is +x,
        // since Euler(0, 90, 0) turns (0, 0, 1) into (1, 0, 0). One dent may tilt it from there by
        // at most damageRotationAmount.
        EnemyPart tilted = Object.Instantiate(((DiveEnemy)enemy).parts[0].gameObject, Vector3.zero, Quaternion.Euler(0, 90, 0)).GetComponent<EnemyPart>();
        tilted.Damage(1f);
        Assert.True(Vector3.Angle(tilted.transform.forward, Vector3.right) <= tilted.damageRotationAmount + 0.1f, "a dent tilts from the rest pose");
        // Three spin hits from the same spot, 40 frames apart, break the enemy.
        for (int hit = 0; hit < 3; hit++)
        {
            Game.Put(enemy.transform.position + new Vector3(0, 0.3f, -1.2f));
            Game.Play("1 Spin");
            Game.Play("40");
        }
        Rigidbody[] parts = Object.FindObjectsOfType<Rigidbody>().Where(r => r.gameObject.layer == ExampleScene.LoosePartLayer).ToArray();
        // Exactly 3 loose parts appear on LoosePartLayer, and all are gone 200 frames later along
        // with the enemy.
        Assert.Equal(3, parts.Length);
        Game.Play("200");
        Assert.DoesNotContain(Object.FindObjectsOfType<Rigidbody>(), r => r.gameObject.layer == ExampleScene.LoosePartLayer);
        Assert.DoesNotContain(enemy, Game.Enemies);
    }

    [Fact]
    public void EnemyFeedbackParticlesAndSounds()
    {
        Game.Load();
        // The spawn area is entered directly rather than through SpawnWave, and only 5 frames are
        // played, so the spawn particles and loop are caught while they are still running.
        Game.Put(new Vector3(0, 0.7f, 16));
        Game.Play("5");
        Enemy enemy = Game.Enemies.First();
        ParticleSystem spawn = enemy.GetComponentsInChildren<ParticleSystem>().First(p => p.name == "Spawn Particles");
        Assert.True(spawn.isEmitting);
        Assert.True(enemy.GetComponentsInChildren<AudioSource>().First(a => a.name == "Spawn Loop").isPlaying);
        Game.Play("40");
        Assert.False(spawn.isEmitting);
        AudioSource oneShots = enemy.GetComponentsInChildren<AudioSource>().First(a => a.name == "Enemy One Shots");
        for (int hit = 0; hit < 3; hit++)
        {
            Game.Put(enemy.transform.position + new Vector3(0, 0.3f, -1.2f));
            Game.Play("1 Spin");
            Game.Play("40");
        }
        Assert.Contains(oneShots.oneShots, o => o.clip.name == "break");
    }

    [Fact]
    public void TitanBodyHeldAboveTheGroundWhileFeetStep()
    {
        Game.Load();
        Vector3 foot = ExampleScene.titanFoot.position;
        // Sixty checks, 30 frames apart, keep the body between 3 and 4.5 high throughout. By the
        // end the foot must have stepped more than 0.1.
        for (int i = 0; i < 60; i++)
        {
            Game.Play("30");
            Assert.InRange(ExampleScene.titanBody.position.y, 3f, 4.5f);
        }
        Assert.True(Vector3.Distance(foot, ExampleScene.titanFoot.position) > 0.1f);
        Assert.InRange(ExampleScene.titanFoot.position.y, -0.5f, 1.5f);
    }

    [Fact]
    public void TorusSnapsOntoThePegAndResetsOnTheFloor()
    {
        Game.Load();
        bool snapped = false;
        // Plays single frames, at most 60, until the controller sits exactly on the peg.
        for (int i = 0; i < 60 && !snapped; i++)
        {
            Game.Play("1");
            snapped = ExampleScene.torusController.position == ExampleScene.peg.position;
        }
        Assert.True(snapped);
        bool reset = false;
        // Then allows at most 15 frames for the reset, with the controller back on the torus and
        // the torus above 3.9.
        for (int i = 0; i < 15 && !reset; i++)
        {
            Game.Play("1");
            reset = ExampleScene.torusController.position == ExampleScene.torus.position && ExampleScene.torus.position.y > 3.9f;
        }
        Assert.True(reset, "the floor hit sends it back to the start");
    }

    [Fact]
    public void FlyerFollowsTheDeviceAndTheFollowerTrailsIt()
    {
        Game.Load();
        Vector3 flyer = ExampleScene.flyer.position, follower = ExampleScene.follower.position;
        // Six device values are held for 60 frames. The flyer must move more than 3 and turn its
        // forward 100 to 140 degrees from +z, and the follower must move more than 1.
        Game.Play("60 nav=0,0,0.1,2,0,0");
        Assert.True(Vector3.Distance(flyer, ExampleScene.flyer.position) > 3f);
        Assert.InRange(Vector3.Angle(Vector3.forward, ExampleScene.flyer.forward), 100f, 140f);
        Assert.True(Vector3.Distance(follower, ExampleScene.follower.position) > 1f);
        FlyAround fly = ExampleScene.flyer.GetComponent<FlyAround>();
        // With the horizon lock off, a 30-frame input must tilt the flyer's up axis past 30
        // degrees.
        fly.HorizonLock = false;
        Game.Play("30 nav=0,0,0,0,0,2");
        Assert.True(Vector3.Angle(Vector3.up, ExampleScene.flyer.up) > 30f, "rolls without the horizon lock");
    }

    [Fact]
    public void LocksAreWrittenAndReadBack()
    {
        // X and Z are written, and the reader starts with only Y set, so after Read every flag
        // must match the stored one: X and Z on, Y and All off.
        Locks written = new Locks("Translation") { X = true, Z = true };
        written.Write();
        Locks read = new Locks("Translation") { Y = true };
        read.Read();
        Assert.True(read.X && !read.Y && read.Z && !read.All);
    }

    [Fact]
    public void AmbientLoopStartsAtARandomOffset()
    {
        Game.Load();
        // The ambient loop's offset right after load must lie within the clip, and after Restart
        // it must differ.
        float first = ExampleScene.ambience.time;
        Assert.InRange(first, 0f, ExampleScene.ambience.clip.length);
        Game.Play("1 Restart");
        Assert.NotEqual(first, ExampleScene.ambience.time);
    }
}
