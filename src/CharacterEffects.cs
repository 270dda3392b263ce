/*
 * Turns the state of the CharacterSimple component on the same object into visuals: spin and dash
 * blur, an invincibility flash, step dust, a rising figure on death, and hit bursts. Awake caches
 * components, spawns a hidden copy of the angel prefab and builds ConditionalEffect objects whose
 * conditions are lambdas over characterControl flags. The particle wrappers get the same lambdas,
 * so blur and particles switch on together. Each frame Update first advances those effects, then
 * writes their values into shared materials, transforms and particle modules. Other components
 * call the public methods to trigger one-off effects.
 */
using UnityEngine;

public class CharacterEffects : MonoBehaviour
{
    private Transform tr;
    private CharacterSimple characterControl;
    private CharacterAnimation characterAnim;

    private HairControl hairController;

    public SkinnedMeshRenderer[] skinRends;

    public MeshRenderer[] meshRends;

    public GameObject damageMesh;
    public Material damageMat;
    public Color damageColor = Color.red;
    public float maxDamageExpand = 0.5f;
    public int damagePulses = 3;

    public ParticleSystem damageParticles;
    ParticleSystem.MainModule damageParticleMain;
    /// <summary>
    /// Captured once in Awake so that Update scales from this stored base size, not from the start
    /// size it wrote the frame before, which would shrink a little more every frame.
    /// </summary>
    ParticleSystem.MinMaxCurve damageParticleSize;

    /// <summary>
    /// Ramps from 0 to 1 while dead and is reset to 0 by ActivateAngel.
    /// </summary>
    float angelAlpha = 0;

    public GameObject angel;
    GameObject spawnedAngel;

    public Material angelMat;
    public Color angelColor;
    public float angelRimPower = 1f;

    public GameObject shadow;

    public Material[] spinBlurMats;

    public float spinBlurCutoff = 1f;
    public float spinBlurRateStart = 1f;
    public float spinBlurRateEnd = 1f;
    public Transform spinHolder;
    public float spinCrouchScale = 1f;

    ConditionalEffect spinEffect;

    ConditionalEffect spinGrappleEffect;

    ConditionalEffect crouchEffect;

    public ConditionalParticle spinParticles;

    public ConditionalParticle bladeParticles;

    public ParticleSystem stepParticles;
    ParticleSystem.MainModule stepParticleMain;
    ParticleSystem.MinMaxCurve stepParticleSize;
    /// <summary>
    /// Step sets this to 1, and Update lowers it by 10 per second while grounded, so each step
    /// emits for about 0.1 s. Leaving the ground zeroes it at once.
    /// </summary>
    float stepParticleTime = 0f;

    public Material dashMat;
    ConditionalEffect dashEffect;

    public float dashScrollRate = 1f;
    /// <summary>
    /// Both offsets are wrapped into [0, 1) by Mathf.Repeat, so they never grow without bound.
    /// </summary>
    float dashScrollOffsetX = 0;
    float dashScrollOffsetY = 0;

    public ConditionalParticle dashParticles;

    public float dashBlurCutoff = 1f;
    public float dashBlurRateStart = 1f;
    public float dashBlurRateEnd = 1f;
    public Transform dashBlurHolder;
    public float dashScale = 1f;

    public Material diveMat;
    ConditionalEffect diveEffect;

    public float diveBlurRateStart = 1f;
    public float diveBlurRateEnd = 1f;

    public ParticleSystem diveParticles;

    public ConditionalParticle headParticles;

    public ParticleSystem bladeHitParticles;

    /// <summary>
    /// Fully transparent colour written into damageMat on every frame the character is not
    /// invincible.
    /// </summary>
    Color blank = new Color(0, 0, 0, 0);

    /// <summary>
    /// Rise speed starts at 0 and grows by angelFlyAccel per second up to angelFlySpeedMax. With
    /// 0.5 and 0.8 it reaches the cap after 1.6 s.
    /// </summary>
    float angelFlySpeed = 0;
    float angelFlySpeedMax = 0.8f;
    float angelFlyAccel = 0.5f;

    void Awake()
    {
        tr = transform;
        characterControl = GetComponent<CharacterSimple>();
        characterAnim = GetComponent<CharacterAnimation>();
        hairController = GetComponent<HairControl>();

        if(angel != null)
        {
            // One instance is created per character and kept inactive until ActivateAngel places
            // and shows it.
            spawnedAngel = Instantiate(angel);
            Animator angelAnim = spawnedAngel.GetComponentInChildren<Animator>();
            spawnedAngel.SetActive(false);
        }

        // Spin blur

        spinEffect = new ConditionalEffect(1, spinBlurCutoff, spinBlurRateStart, spinBlurRateEnd);
        // The condition is a lambda, so it reads characterControl.spinning live on each
        // ConditionalEffect update instead of a value fixed here.
        spinEffect.condition = () => characterControl.spinning;

        // Sharing the same delegate keeps the spin particles switching on exactly the same frames
        // as the spin blur.
        spinParticles.condition = spinEffect.condition;

        spinGrappleEffect = new ConditionalEffect(0, 1, spinBlurRateStart, spinBlurRateEnd);
        // True for spinning or grappling. It drives the blade particles, so they also show while
        // grappling.
        spinGrappleEffect.condition = () => characterControl.spinning || characterControl.grappling;

        bladeParticles.condition = spinGrappleEffect.condition; 

        // Unparenting makes the hit burst a root object, so a burst placed at a hit point stays in
        // place while the character moves on.
        bladeHitParticles.transform.parent = null;

        // Its value scales the spin holder's Z axis in Update when the character crouches.
        crouchEffect = new ConditionalEffect(0, 1, 10, 10);
        crouchEffect.condition = () => characterControl.crouching;

        // Dash blur

        dashEffect = new ConditionalEffect(1, dashBlurCutoff, dashBlurRateStart, dashBlurRateEnd);
        // Dash blur shows while the dash timer is positive, while grappled, or during a true dive.
        dashEffect.condition = () => characterControl.dashTime > 0 || characterControl.grappled || characterControl.trueDiving;
        
        dashParticles.condition = dashEffect.condition;

        // Update writes _Cutoff only while dashEffect.value is below 1, so this sets the value the
        // material keeps whenever that branch is skipped.
        dashMat.SetFloat("_Cutoff", 1);

        // Head particles show while a dash is unavailable, and not after death.
        headParticles.condition = () => !characterControl.canDash && !characterControl.dead;

        // Detached from the character. Update copies the character's position into it each frame
        // but sets its rotation itself, so it does not inherit the character's rotation.
        dashBlurHolder.parent = null;

        if(stepParticles != null)
        {
            stepParticleMain = stepParticles.main;
            // The base step-dust size is cached here, because Update rescales start size by speed
            // every frame.
            stepParticleSize = stepParticleMain.startSize;
        }

        if(damageParticles != null)
        {
            damageParticleMain = damageParticles.main;
            damageParticleSize = damageParticleMain.startSize;
        }
    }

    /// <summary>
    /// Appends mat as one extra slot on each renderer by copying sharedMaterials into an array one
    /// longer and assigning it back. A renderer only sees the new list once it is assigned. Each
    /// call adds another slot, so calling twice with the same material lists it twice.
    /// </summary>
    void AddMaterialToRenderers(MeshRenderer[] mr, Material mat)
    {
        for(int i = 0; i < mr.Length; i++)
        {
            Material[] materials = mr[i].sharedMaterials;
            Material[] newMaterials = new Material[materials.Length + 1];

            for(int m = 0; m < materials.Length; m++)
            {
                newMaterials[m] = materials[m];
            }

            newMaterials[newMaterials.Length-1] = mat;
            mr[i].sharedMaterials = newMaterials;
        }
    }

    /// <summary>
    /// Same append for skinned renderers. For example, a renderer with materials [A, B] ends up
    /// with [A, B, addMat].
    /// </summary>
    void AddMaterialToRenderers(SkinnedMeshRenderer[] mr, Material addMat)
    {
        for(int i = 0; i < mr.Length; i++)
        {
            Material[] materials = mr[i].sharedMaterials;
            Material[] newMaterials = new Material[materials.Length + 1];

            for(int m = 0; m < materials.Length; m++)
            {
                newMaterials[m] = materials[m];
            }

            newMaterials[newMaterials.Length-1] = addMat;
            mr[i].sharedMaterials = newMaterials;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // The effects are advanced before any of their values are read below, so every visual this
        // frame uses this frame's state.
        spinEffect.Update();
        spinGrappleEffect.Update();
        crouchEffect.Update();
        dashEffect.Update();

        // Invincibility flash

        if(characterControl.invincible)
        {

            if(!damageMesh.activeSelf)
            {
                damageMesh.SetActive(true);
            }

            // The phase runs through 0 to π/2 damagePulses times as normalizedInvincibleTime spans
            // 0 to 1, giving repeated ramps of alpha from 0 to 1. With 3 pulses and t = 0.5, the
            // phase is 0.75π, which wraps to π/4, so alpha is about 0.707.
            float damageAlpha = Mathf.Sin(Mathf.Repeat(characterControl.normalizedInvincibleTime * Mathf.PI * 0.5f * damagePulses, Mathf.PI/2));

            damageColor = new Color(damageColor.r, damageColor.g, damageColor.b, damageAlpha);

            damageMat.SetColor("_Color", damageColor);
            // The expansion is multiplied by both alpha and the normalized time, so it is 0
            // wherever either of them is 0.
            damageMat.SetFloat("_Expand", maxDamageExpand * damageAlpha * characterControl.normalizedInvincibleTime);

            if(damageParticles != null)
            {   
                if(!damageParticles.isEmitting)
                {
                    damageParticles.Play();
                }

                // Rescales from the cached base constant, so at normalized time 0.5 the particles
                // start at half the authored size.
                damageParticleMain.startSize = new ParticleSystem.MinMaxCurve(damageParticleSize.constant * characterControl.normalizedInvincibleTime);
            }

        }
        else
        {
            if(damageMesh.activeSelf)
            {
                damageMesh.SetActive(false);
            }

            damageMat.SetColor("_Color", blank);

            if(damageParticles != null)
            {   
                if(damageParticles.isEmitting)
                {
                    damageParticles.Stop();
                }
            }
        }

        // Angel

        if(characterControl.dead)
        {
            if(spawnedAngel != null)
            {
                // The angel is moved with the current speed before the speed is raised, so on the
                // first dead frame after ActivateAngel it does not move.
                spawnedAngel.transform.Translate(Vector3.up * angelFlySpeed * Time.deltaTime, Space.World);
                angelFlySpeed = Mathf.Min(angelFlySpeed + angelFlyAccel * Time.deltaTime, angelFlySpeedMax);

                // Alpha rises by Time.deltaTime, so it reaches full opacity one second after
                // ActivateAngel.
                angelAlpha = Mathf.Clamp01(angelAlpha + Time.deltaTime);
                Color col = new Color(angelColor.r, angelColor.g, angelColor.b, angelAlpha);
                angelMat.SetColor("_Color", col);
                // Rim power goes from 10 at alpha 0 to angelRimPower at alpha 1.
                angelMat.SetFloat("_RimPower", Mathf.Lerp(10f, angelRimPower, angelAlpha));
            }
        }

        // Spin blur
        if(spinBlurMats.Length > 0)
        {
            for(int i = 0; i < spinBlurMats.Length; i++)
            {
                spinBlurMats[i].SetFloat("_Cutoff", spinEffect.value);
            }
        }

        if(spinHolder != null)
        {
            // Only Z is scaled, to 1 - (1 - spinCrouchScale) * crouch value. With spinCrouchScale
            // 0.5, a crouch value of 1 gives Z = 0.5 and a value of 0 gives 1.
            spinHolder.localScale = Vector3.one - Vector3.forward * (1f - spinCrouchScale) * crouchEffect.value;
        }

        spinParticles.Update();
        bladeParticles.Update();

        // Step particles

        if(stepParticles != null)
        {
            if(characterControl.grounded || characterControl.wallGrounded)
            {
                stepParticleTime = Mathf.Max(0, stepParticleTime - Time.deltaTime * 10f);
            }
            else
            {
                stepParticleTime = 0f;
            }

            if(stepParticleTime > 0)
            {
                if(!stepParticles.isEmitting)
                {
                    stepParticles.Play();
                }
            }
            else
            {
                if(stepParticles.isEmitting)
                {
                    stepParticles.Stop();
                }
            }
            

            // The start size range is scaled by normalizedSpeed. For example, a cached range of
            // 0.2–0.4 at half speed becomes 0.1–0.2.
            stepParticleMain.startSize = new ParticleSystem.MinMaxCurve(stepParticleSize.constantMin * characterControl.normalizedSpeed,
                                                                        stepParticleSize.constantMax * characterControl.normalizedSpeed);
        }

        // Dash blur

        dashScrollOffsetX = Mathf.Repeat(dashScrollOffsetX + dashScrollRate * Time.deltaTime, 1);
        // The Y offset scrolls at 0.8 times the X rate and is applied negated below, so the
        // texture drifts diagonally.
        dashScrollOffsetY = Mathf.Repeat(dashScrollOffsetY + dashScrollRate * 0.8f * Time.deltaTime, 1);

        if(dashMat != null)
        {
            // Offset and cutoff are written only while dash blur is partly on, that is while its
            // value is below 1.
            if(dashEffect.value < 1)
            {
                dashMat.SetTextureOffset("_MainTex", new Vector2(dashScrollOffsetX, -dashScrollOffsetY));
                dashMat.SetFloat("_Cutoff", dashEffect.value);
            }
        }

        dashParticles.Update();
        
        if(dashBlurHolder != null)
        {
            // Velocities with squared magnitude at or below 0.01 (speed 0.1) fall back to the
            // character's forward, because their direction is unreliable.
            Vector3 fwd = characterControl.rb.velocity.sqrMagnitude > 0.01f ? characterControl.rb.velocity.normalized : tr.forward;
            // When there is no flat velocity, the motion is near vertical, so the forward axis is
            // used as up to avoid LookRotation getting an up vector parallel to the view
            // direction.
            Vector3 up =  characterControl.flatVel.sqrMagnitude > 0.01f ? Vector3.up : tr.forward;

            Quaternion newRot = Quaternion.LookRotation(fwd, up);

            // Swaps axes so the holder's local Y points along the motion, and eases toward that
            // rotation by 20 × deltaTime per frame (about 0.33 at 60 fps).
            dashBlurHolder.rotation = Quaternion.Lerp(dashBlurHolder.rotation, 
                Quaternion.LookRotation(newRot * Vector3.up, newRot * Vector3.forward), 20f * Time.deltaTime);

            // X and Z wobble by ±10% at 20 rad/s. The Y length shrinks to 0 as
            // dashEffect.normalizedValue reaches 1.
            dashBlurHolder.localScale = new Vector3(1f + Mathf.Sin(Time.time * 20f) * 0.1f,
                dashScale * (1f - dashEffect.normalizedValue),
                1f + Mathf.Cos(Time.time * 20f) * 0.1f);
            
            // The holder is detached in Awake, so it has to be put on the character by hand every
            // frame.
            dashBlurHolder.position = tr.position;
        }

        headParticles.Update();
    }

    /// <summary>
    /// Hides the shadow, resets the rise state that Update animates while dead, and places the
    /// angel at the character facing the camera's backward axis. Only animator layer 3 is left with
    /// any weight.
    /// </summary>
    public void ActivateAngel()
    {
        if(shadow != null) shadow.SetActive(false);

        if(spawnedAngel != null)
        {
            angelAlpha = 0;
            angelFlySpeed = 0;

            spawnedAngel.SetActive(true);
            spawnedAngel.transform.position = tr.position;
            spawnedAngel.transform.rotation = Quaternion.LookRotation(CameraSimple.camRot * Vector3.back, Vector3.up);

            Animator angelAnim = spawnedAngel.GetComponentInChildren<Animator>();
            angelAnim.SetBool("Dead", true);
            angelAnim.SetLayerWeight(0, 0);
            angelAnim.SetLayerWeight(1, 0);
            angelAnim.SetLayerWeight(2, 0);
            angelAnim.SetLayerWeight(3, 1);
        }
    }

    /// <summary>
    /// Undoes ActivateAngel's visibility changes. It does not reset the angel's position or fade,
    /// since ActivateAngel does that.
    /// </summary>
    public void DeactivateAngel()
    {
        if(shadow != null) shadow.SetActive(true);
        
        if(spawnedAngel != null) spawnedAngel.SetActive(false);
    }

    /// <summary>
    /// Restarts the step-dust window that Update counts down.
    /// </summary>
    public void Step()
    {
        stepParticleTime = 1f;
    }

    public void DoBladeHit(Vector3 pos, Vector3 dir)
    {
        if(bladeHitParticles != null)
        {
            bladeHitParticles.transform.position = pos;
            bladeHitParticles.transform.rotation = Quaternion.LookRotation(dir);
            bladeHitParticles.Play(true);
        }
    }

    /// <summary>
    /// The burst is placed halfway along from - to, measured from the character's own position. For
    /// example, from (2,0,0) and to (0,0,0) put it at the character's position + (1,0,0), facing
    /// +X.
    /// </summary>
    public void BladeHitFromImpact(Vector3 from, Vector3 to)
    {
        Vector3 dir = from - to;
        DoBladeHit(tr.position + dir * 0.5f, dir.normalized);
    }

    /// <summary>
    /// Uses the same particle system as DoBladeHit, so a new blade or grapple hit moves and
    /// restarts it. Here it faces along the surface normal.
    /// </summary>
    public void DoGrappleHit(Vector3 pos, Vector3 normal)
    {
        if(bladeHitParticles != null)
        {
            bladeHitParticles.transform.position = pos;
            bladeHitParticles.transform.rotation = Quaternion.LookRotation(normal);
            bladeHitParticles.Play(true);
        }
    }
}
