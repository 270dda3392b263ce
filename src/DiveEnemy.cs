/*
 * Drives an enemy that waits on the ground, rises into the air and then dives at the player, on
 * top of the base physics step that calls GroundCheck, Rotate and Move in that order. Move runs
 * three phases: grounded idle time builds up until diveInterval, then rising lifts it with gravity
 * and drag off until riseDuration, then diving pushes it along the player direction taken at the
 * switch until diveDuration runs out or it touches ground. Rotate eases a visual child toward an
 * orientation picked by the same phase. The spawn and despawn overrides snap it to the ground,
 * split its mass across parts, and hold back despawning until it is grounded.
 */
using System.Collections;
using UnityEngine;

public class DiveEnemy : Enemy
{

    [Header("Dive Enemy")]
    public Transform visualHolder;
    /// <summary>
    /// Orientation the visual holder eases toward; it is kept between steps so the grounded case
    /// can tilt the previous heading onto a new ground normal.
    /// </summary>
    private Quaternion targetRot = Quaternion.identity;
    public float rotationRate = 1f;

    /// <summary>
    /// Its radius sets the spawn height above the ground and the size of the ground sphere cast.
    /// </summary>
    private SphereCollider col;
    public Collider spaceCol;
    public EnemyPart[] parts;

    /// <summary>
    /// Rising and diving are never both true; when both are false the enemy is in the grounded idle
    /// phase.
    /// </summary>
    private bool rising = false;
    public float riseSpeed = 1f;
    public float riseAccel = 1f;
    public float riseDuration = 1f;
    private float riseTime = 0f;
    private bool diving = false;
    public float diveSpeed = 1f;
    public float diveAccel = 1f;
    private Vector3 diveDir = Vector3.zero;
    public float diveDuration = 1f;
    private float diveTime = 0f;
    public float diveInterval = 1f;
    /// <summary>
    /// Grounded idle seconds; a rise begins once this exceeds diveInterval.
    /// </summary>
    private float notDivingTime = 0f;
    public float drag = 1f;

    /// <summary>
    /// The ground sphere cast runs once every castInterval + 1 physics steps; for example 2 casts
    /// on every third step, and 0 casts on every step.
    /// </summary>
    public int castInterval = 0;
    int castTickCount = 0;

    public ConditionalParticle flyParticles;
    public ConditionalSound riseSnd;
    public ConditionalSound diveSnd;

    protected override void Awake()
    {
        base.Awake();
        col = GetComponent<SphereCollider>();
        // Particles play while rising or diving, and each sound plays during its own phase; all
        // are off while dead, spawning or despawning.
        flyParticles.condition = () => (!dead && !spawning && !despawning && (rising || diving));
        riseSnd.condition = () => (!dead && !spawning && !despawning && rising);
        diveSnd.condition = () => (!dead && !spawning && !despawning && diving);
    }

    protected override void SpawnStart()
    {
        if (!spawning)
        {
            // A random starting count spreads the throttled ground casts of enemies that spawn
            // together across different steps.
            castTickCount = Random.Range(0, castInterval);
            // Untagged and kinematic while spawning; SpawnEnd restores the damage tag and physics.
            gameObject.tag = LayerInfo.noTag;
            rb.isKinematic = true;
            if (visualHolder != null)
            {
                tr.rotation = Quaternion.identity;
                visualHolder.localPosition = Vector3.zero;
                visualHolder.localRotation = Quaternion.identity;
            }
            // Looks up to 10 units down; on a hit the center is placed one radius along the
            // normal, so the sphere rests on the surface. On a miss the position is kept, and the
            // event gets the point of the empty hit.
            RaycastHit hit = new RaycastHit();
            if (Physics.Raycast(tr.position, Vector3.down, out hit, 10f, groundSpawnMask, QueryTriggerInteraction.Ignore))
            {
                tr.position = hit.point + hit.normal * col.radius;
            }
            // Splits the body mass evenly, so mass 3 with 3 parts gives each part 1; with no parts
            // the loop is skipped and nothing is divided.
            for (int i = 0; i < parts.Length; i++)
            {
                parts[i].Initialize(this);
                parts[i].mass = rb.mass / parts.Length;
            }
            spawnEvent.Invoke(hit.point);
        }
        base.SpawnStart();
    }

    protected override void SpawnEnd()
    {
        base.SpawnEnd();
        rb.isKinematic = false;
        gameObject.tag = LayerInfo.damageTag;
        // Starts the idle timer at a random value in [0, diveInterval], so an interval of 2 and a
        // random value of 0.25 start it at 1.5 and the first rise comes after 0.5 grounded
        // seconds.
        notDivingTime = diveInterval - Random.value * diveInterval;
    }

    protected override void SpawnCycle()
    {
        for (int i = 0; i < parts.Length; i++)
        {
            // spawnProgress is advanced from 0 toward 1 by the base Spawn coroutine.
            parts[i].Lerp(spawnProgress);
        }
    }

    public override void DespawnStart()
    {
        // Unlike the base version, this waits in DespawnWait before the sinking despawn starts.
        if (!despawning && gameObject.activeInHierarchy)
        {
            despawning = true;
            StartCoroutine(DespawnWait());
        }
    }

    IEnumerator DespawnWait()
    {
        // Checked once per physics step. Since despawning is already true, Move sends each step to
        // NoPlayer once knockback has decayed, which clears rising and diving, so the wait mostly
        // lasts until the ground cast hits.
        while (spawning || !grounded || rising || diving)
        {
            yield return new WaitForFixedUpdate();
        }
        gameObject.tag = LayerInfo.noTag;
        rb.isKinematic = true;
        StartCoroutine(Despawn());
    }

    protected override void DespawnCycle()
    {
        if (visualHolder != null)
        {
            // Sinks the visual below the body by spawnDepth times progress; a depth of 2 at
            // progress 0.5 puts it 1 unit down.
            visualHolder.position = tr.position + Vector3.down * spawnDepth * despawnProgress;
        }
    }

    protected override void Rotate()
    {
        if (spawning)
        {
            if (player != null)
            {
                // While spawning it faces the player along the full 3D direction.
                targetRot = Quaternion.LookRotation(dirToPlayer, Vector3.up);
            }
        }
        else if (dirToPlayer.sqrMagnitude > 0f)
        {
            if (!diving)
            {
                if (grounded)
                {
                    // moveRot is only updated outside a dive, so the dive's sideways braking uses
                    // the axis from the last step before the dive.
                    moveRot = Quaternion.LookRotation(Vector3.ProjectOnPlane(dirToPlayer, groundHit.normal).normalized, groundHit.normal);
                }
                else
                {
                    moveRot = Quaternion.LookRotation(dirToPlayer, Vector3.up);
                }
                if (rising)
                {
                    // While rising it turns only around the vertical axis, toward the player's
                    // horizontal direction.
                    targetRot = Quaternion.LookRotation(new Vector3(dirToPlayer.x, 0f, dirToPlayer.z).normalized, Vector3.up);
                }
                else if (grounded)
                {
                    // Grounded idle keeps the current heading but tilts it to match the ground
                    // normal.
                    targetRot = Quaternion.LookRotation(Vector3.ProjectOnPlane(targetRot * Vector3.forward, groundHit.normal).normalized, groundHit.normal);
                }
            }
            else
            {
                targetRot = Quaternion.LookRotation(diveDir, Vector3.up);
            }
        }
        // The Lerp fraction is rotationRate times the step time; a rate of 5 at 0.02 s closes 10%
        // of the remaining angle each step.
        visualHolder.rotation = Quaternion.Lerp(visualHolder.rotation, targetRot, rotationRate * Time.fixedDeltaTime);
    }

    protected override void Move()
    {
        base.Move();
        // The phase logic runs only once base.Move has decayed knockback to zero, so a hit pauses
        // the phase timers.
        if (knockbackForce <= 0f)
        {
            if (player != null && !spawning && !despawning)
            {
                if (!player.dead)
                {
                    float currentSpeed = rb.velocity.magnitude;
                    if (rising)
                    {
                        notDivingTime = 0f;
                        diveTime = 0f;
                        rb.useGravity = false;
                        rb.drag = 0f;
                        riseTime += Time.fixedDeltaTime;
                        // Cancels horizontal drift during the rise, scaled by sideVelDampening.
                        rb.AddForce(new Vector3(-rb.velocity.x, 0f, -rb.velocity.z) * sideVelDampening, ForceMode.Acceleration);
                        // Upward push shrinks as vertical speed nears riseSpeed; with riseAccel 20
                        // and riseSpeed 5, a vertical speed of 2.5 gives 10, and 5 or more gives
                        // 0.
                        rb.AddForce(Vector3.up * riseAccel * (1f - Mathf.Clamp01(rb.velocity.y / riseSpeed)), ForceMode.Acceleration);
                        if (riseTime > riseDuration)
                        {
                            rising = false;
                            diving = true;
                            // The dive starts from rest along the player direction at this moment,
                            // and diveDir is not updated again during the dive.
                            rb.velocity = Vector3.zero;
                            diveDir = dirToPlayer;
                        }
                    }
                    else if (diving)
                    {
                        notDivingTime = 0f;
                        riseTime = 0f;
                        diveTime += Time.fixedDeltaTime;
                        rb.useGravity = false;
                        rb.drag = 0f;
                        // The same taper works on total speed, so with diveSpeed 10 a speed of 10
                        // or more gets no further push.
                        rb.AddForce(diveDir * diveAccel * (1f - Mathf.Clamp01(currentSpeed / diveSpeed)), ForceMode.Acceleration);
                        // Removes the velocity component along moveRot's right axis, scaled by
                        // sideVelDampening.
                        Vector3 brakes = moveRot * Vector3.right * -Vector3.Dot(moveRot * Vector3.right, rb.velocity) * sideVelDampening;
                        rb.AddForce(brakes, ForceMode.Acceleration);
                        if (diveTime > diveDuration || grounded)
                        {
                            // On the next step the idle branch turns gravity and drag back on.
                            diving = false;
                        }
                    }
                    else
                    {
                        riseTime = 0f;
                        diveTime = 0f;
                        rb.useGravity = true;
                        rb.drag = drag;
                        if (grounded)
                        {
                            // Idle time only builds up while grounded, so a rise cannot start in
                            // the air.
                            notDivingTime += Time.fixedDeltaTime;
                            if (notDivingTime > diveInterval)
                            {
                                rising = true;
                            }
                        }
                    }
                }
                else
                {
                    NoPlayer();
                }
            }
            else
            {
                NoPlayer();
            }
        }
    }

    void NoPlayer()
    {
        // Drops any phase and restarts the idle timer from zero.
        rb.useGravity = true;
        rising = false;
        diving = false;
        notDivingTime = 0f;
        riseTime = 0f;
        diveTime = 0f;
    }

    protected override void GroundCheck()
    {
        if (castTickCount >= castInterval)
        {
            castTickCount = 0;
            Vector3 dir = Vector3.down;
            if (grounded)
            {
                // When grounded, casts halfway between straight down and into the surface, so
                // sloped ground stays in reach.
                dir = Vector3.Slerp(Vector3.down, -groundHit.normal, 0.5f);
                groundVel = Vector3.zero;
                groundAngVel = Vector3.zero;
                // Reads the previous cast's hit before base.GroundCheck clears it; the platform
                // velocity is sampled at the ground point under the body.
                MovingPlatform p = groundHit.collider.GetComponent<MovingPlatform>();
                if (p != null)
                {
                    groundVel = p.GetPointVelocity(new Vector3(rb.position.x, groundHit.point.y, rb.position.z));
                    if (p.projectOntoNormal)
                    {
                        groundVel = Vector3.ProjectOnPlane(groundVel, groundHit.normal);
                    }
                    groundAngVel = p.angularVelocity;
                }
            }
            base.GroundCheck();
            // The old state is saved before the new cast, so base.Move can spot landing and
            // takeoff.
            wasGrounded = grounded;
            // A sphere of 90% of the collider radius is swept groundCheckDistance minus that
            // radius.
            grounded = Physics.SphereCast(rb.position, col.radius * 0.9f, dir, out groundHit, groundCheckDistance - col.radius, groundCheckMask, QueryTriggerInteraction.Ignore);
        }
        else
        {
            castTickCount++;
        }
    }

    /// <summary>
    /// Reached from the base collision code only while knockback is active; it ends any dive.
    /// </summary>
    protected override void PlayerCollision()
    {
        diving = false;
    }

    protected override void ReceiveImpact(Impact i, Vector3 velMatch)
    {
        base.ReceiveImpact(i, velMatch);
        // Any impact cancels both air phases; the base call also completes spawning.
        diving = false;
        rising = false;
    }

    /// <summary>
    /// Breaks every part using the last impact, then freezes the body and turns off its colliders;
    /// the base DeathCheck deactivates it after a second.
    /// </summary>
    protected override void Die()
    {
        base.Die();
        for (int i = 0; i < parts.Length; i++)
        {
            parts[i].Break(lastImpact);
        }
        rb.isKinematic = true;
        col.enabled = false;
        if (spaceCol != null)
        {
            spaceCol.enabled = false;
        }
    }

    protected override void Damage(float amount)
    {
        base.Damage(amount);
        for (int i = 0; i < parts.Length; i++)
        {
            parts[i].Damage(amount);
        }
    }

    /// <summary>
    /// Colliders and parts are restored before base.Activate, which runs SpawnStart and gives the
    /// parts their mass again.
    /// </summary>
    public override void Activate(Vector3 pos)
    {
        if (!active)
        {
            col.enabled = true;
            if (spaceCol != null)
            {
                spaceCol.enabled = true;
            }
            for (int i = 0; i < parts.Length; i++)
            {
                parts[i].Reset();
            }
        }
        base.Activate(pos);
    }

    void Update()
    {
        // Polls each condition once per frame.
        flyParticles.Update();
        riseSnd.Update();
        diveSnd.Update();
    }

}
