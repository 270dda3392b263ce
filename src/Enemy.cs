/*
 * Base for pooled enemies: each physics step refreshes the distance and direction to the player,
 * starts a despawn past despawnDist, then calls GroundCheck, Rotate, Move and DeathCheck in that
 * order for subclasses to override. Activate resets health and state and starts the Spawn
 * coroutine; Despawn, DeathCheck and falling past minFallHeight end in Deactivate. Player spin and
 * dash triggers, and contact with knocked-back enemies, become Impact values that deal damage and
 * knockback, with a short cooldown between them. Move carries the body along with moving platforms
 * and applies knockback that decays over time.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Events;

public class Enemy : PoolObject
{

    public EnemyType enemyType;
    /// <summary>
    /// ComponentToType maps each subclass to one of these values.
    /// </summary>
    public enum EnemyType
    {
        Ball,
        Dive,
        Blade
    }

    protected Transform tr;
    protected Rigidbody rb;
    /// <summary>
    /// Filled in from EnemyPoolInfo in Initialize.
    /// </summary>
    [System.NonSerialized]
    public CharacterSimple player;

    protected Quaternion moveRot = Quaternion.identity;
    public float maxMoveSpeed = 1f;
    public float accel = 1f;
    public float sideVelDampening = 0f;
    public float oppositeAccelFactor = 1f;

    /// <summary>
    /// Both are zero when there is no player; otherwise the direction has unit length.
    /// </summary>
    protected float distToPlayerSqr = 0f;
    protected Vector3 dirToPlayer = Vector3.zero;

    protected bool grounded = false;
    protected bool wasGrounded = false;
    public float groundCheckDistance;
    public LayerMask groundCheckMask;
    protected RaycastHit groundHit = new RaycastHit();
    /// <summary>
    /// Platform motion: while grounded the body is moved by it directly, on landing it is
    /// subtracted from the rigidbody velocity, and on takeoff it is added back.
    /// </summary>
    protected Vector3 groundVel = Vector3.zero;
    protected Vector3 groundAngVel = Vector3.zero;
    /// <summary>
    /// Seconds since last grounded; landEvent fires only after more than 0.2 s in the air.
    /// </summary>
    float airTime = 0f;

    /// <summary>
    /// Kept in [0, 1]; death happens on reaching 0.
    /// </summary>
    protected float health = 1f;
    protected bool dead = false;
    /// <summary>
    /// After one second of being dead the object is deactivated, unless DelayDeactivation restarts
    /// the count.
    /// </summary>
    float deadTime = 0f;

    protected bool spawning = false;
    protected bool despawning = false;
    protected float spawnProgress = 0f;
    protected float despawnProgress = 0f;
    public float spawnRate = 1f;
    public float spawnDepth = 1f;
    public float despawnDist = 50f;

    public float knockbackAmount = 1f;
    /// <summary>
    /// Falls by knockbackDecayRate per second, so a force of 10 at a rate of 20 lasts 0.5 s; while
    /// above zero it gates enemy contact impacts and turns off the space push.
    /// </summary>
    protected float knockbackForce = 0f;
    protected Vector3 knockbackDir = Vector3.zero;
    public float knockbackDecayRate = 1f;
    public float velocityMatchAmount = 1f;
    /// <summary>
    /// Impacts are ignored until this cooldown returns to zero.
    /// </summary>
    float impactTime = 0f;
    public float impactDuration = 0.1f;
    /// <summary>
    /// Cooldown for sendEnemyImpactEvent.
    /// </summary>
    float sendImpactTime = 0f;
    public float spaceForce = 1f;

    public float minFallHeight = -100f;

    public bool isSpawning { get { return spawning; } }

    public Events.SingleVector3 landEvent;
    public LayerMask groundSpawnMask;
    public UnityEvent dieEvent;
    public Events.SingleVector3 spawnEvent;
    protected Impact lastImpact;

    public Events.SingleVector3 sendEnemyImpactEvent;

    protected override void Awake()
    {
        base.Awake();
        tr = transform;
        rb = GetComponent<Rigidbody>();
    }

    IEnumerator Spawn()
    {
        // Grows by spawnRate per second, so a rate of 2 spawns in 0.5 s; stops early if spawning
        // is cleared or the enemy dies, and SpawnEnd always runs afterwards.
        while (spawning && spawnProgress < 1f && !dead)
        {
            spawnProgress += spawnRate * Time.fixedDeltaTime;
            SpawnCycle();
            yield return new WaitForFixedUpdate();
        }
        SpawnEnd();
    }

    protected virtual void SpawnStart()
    {
        if (!spawning)
        {
            spawning = true;
            StartCoroutine(Spawn());
        }
    }

    protected virtual void SpawnCycle()
    {

    }

    protected virtual void SpawnEnd()
    {
        spawning = false;
    }

    protected IEnumerator Despawn()
    {
        // Same pattern as Spawn, driven by the same spawnRate.
        while (despawning && despawnProgress < 1f && !dead)
        {
            despawnProgress += spawnRate * Time.fixedDeltaTime;
            DespawnCycle();
            yield return new WaitForFixedUpdate();
        }
        DespawnEnd();
    }

    public virtual void DespawnStart()
    {
        if (!despawning && active)
        {
            despawning = true;
            StartCoroutine(Despawn());
        }
    }

    protected virtual void DespawnCycle()
    {
    }

    protected virtual void DespawnEnd()
    {
        despawning = false;
        // Dead enemies are left to DeathCheck's timed deactivation.
        if (!dead)
        {
            Deactivate();
        }
    }

    void FixedUpdate()
    {
        // Clamped at zero so the equality checks against 0 in the impact code work.
        impactTime = Mathf.Max(0f, impactTime - Time.fixedDeltaTime);
        sendImpactTime = Mathf.Max(0f, sendImpactTime - Time.fixedDeltaTime);
        if (player != null)
        {
            distToPlayerSqr = (player.transform.position - tr.position).sqrMagnitude;
            dirToPlayer = (player.transform.position - tr.position).normalized;
        }
        else
        {
            distToPlayerSqr = 0f;
            dirToPlayer = Vector3.zero;
        }
        // With no player the distance is 0, so no distance despawn happens.
        if (distToPlayerSqr > despawnDist * despawnDist)
        {
            DespawnStart();
        }
        // Ground state is refreshed first, so Rotate and Move use this step's result.
        GroundCheck();
        Rotate();
        Move();
        DeathCheck();
    }

    protected virtual void Rotate()
    {
    }

    protected virtual void Move()
    {
        if (grounded)
        {
            if (!wasGrounded)
            {
                // On landing, platform velocity is removed from the body, because from here on the
                // Translate below supplies it.
                rb.velocity -= groundVel;
                if (airTime  > 0.2f)
                {
                    landEvent.Invoke(groundHit.point);
                }
            }
            // Applies groundAngVel as Euler angles in degrees each step.
            tr.Translate(Time.fixedDeltaTime * groundVel, Space.World);
            tr.Rotate(groundAngVel, Space.World);
            airTime = 0f;
        }
        else
        {
            if (wasGrounded)
            {
                // On takeoff the platform velocity is added back, so the body keeps the platform's
                // motion.
                rb.velocity += groundVel;
            }
            groundVel = Vector3.zero;
            groundAngVel = Vector3.zero;
            airTime += Time.fixedDeltaTime;
        }
        if (knockbackForce > 0f)
        {
            Vector3 impulse = knockbackDir * knockbackForce;
            if (grounded)
            {
                // On the ground the push is flattened onto the surface plane and keeps its full
                // strength.
                impulse = Vector3.ProjectOnPlane(impulse, groundHit.normal).normalized * knockbackForce;
            }
            rb.AddForce(impulse, ForceMode.Acceleration);
            Debug.DrawRay(rb.position, impulse, Color.blue);
        }
        knockbackForce = Mathf.Max(0f, knockbackForce - knockbackDecayRate * Time.fixedDeltaTime);
        if (rb.position.y < minFallHeight)
        {
            // Falling below the limit deactivates without a death.
            Deactivate();
        }
    }

    protected virtual void GroundCheck()
    {
        // Clears the hit, so subclasses cast into a fresh result.
        groundHit = new RaycastHit();
    }

    protected virtual void Damage(float amount)
    {
        health = Mathf.Clamp01(health - amount);
        if (health <= 0f && !dead)
        {
            Die();
        }
    }

    /// <summary>
    /// The direction is always replaced, but the force only grows to the larger value.
    /// </summary>
    protected virtual void KnockBack(Vector3 dir, float force, Vector3 velocityMatch)
    {
        knockbackDir = dir;
        if (force > knockbackForce)
        {
            knockbackForce = force;
        }
        // Sets velocity directly: dir times force plus the matched velocity, weighted by its
        // alignment with dir (clamped to 0 to 1) times velocityMatchAmount. For dir (1,0,0), force
        // 10, match (4,0,0) and amount 0.5 the result is (12,0,0); an opposite match adds nothing.
        rb.velocity = dir * force + velocityMatch *  Mathf.Clamp01(Vector3.Dot(knockbackDir, velocityMatch.normalized)) * velocityMatchAmount;
    }

    /// <summary>
    /// The public overload uses no velocity match and leaves spawn progress alone.
    /// </summary>
    public virtual void ReceiveImpact(Impact i)
    {
        if (impactTime == 0f)
        {
            lastImpact = i;
            Damage(lastImpact.damageAmount);
            KnockBack(i.knockbackDir, i.knockbackForce, Vector3.zero);
            impactTime = impactDuration;
        }
    }

    protected virtual void ReceiveImpact(Impact i, Vector3 velMatch)
    {
        if (spawnProgress < 1f)
        {
            // A hit while spawning jumps progress to 1, so the Spawn loop ends and SpawnEnd runs
            // on its next check.
            spawnProgress = 1f;
        }
        if (impactTime == 0f)
        {
            lastImpact = i;
            Damage(lastImpact.damageAmount);
            KnockBack(lastImpact.knockbackDir, lastImpact.knockbackForce, velMatch);
            impactTime = impactDuration;
        }
    }

    protected virtual void SendImpact(Vector3 senderPos, GameObject other)
    {
        // Passes this enemy's position and transform to an ImpactReceiver on the other object, if
        // one exists.
        ImpactReceiver ir = other.GetComponent<ImpactReceiver>();
        if (ir != null)
        {
            ir.ReceiveSentImpact(senderPos, tr);
        }
    }
    
    protected virtual void Die()
    {
        // dieEvent fires only once per life.
        if (!dead)
        {
            dead = true;
            dieEvent.Invoke();
        }
    }

    protected virtual void DeathCheck()
    {
        if (dead)
        {
            deadTime += Time.fixedDeltaTime;
            if (deadTime > 1f)
            {
                Deactivate();
            }
        }
    }

    public void DelayDeactivation()
    {
        deadTime = 0f;
    }

    void OnTriggerEnter(Collider other)
    {
        if (!dead)
        {
            Vector3 otherVel = Vector3.zero;
            if (other.attachedRigidbody != null)
            {
                otherVel = other.attachedRigidbody.velocity;
            }
            if (other.CompareTag(LayerInfo.playerSpinTag))
            {
                // Spin hit: 0.4 damage, pushing away from the trigger, matched to the trigger
                // body's velocity.
                ReceiveImpact(new Impact(0.4f, (rb.position - other.transform.position).normalized, knockbackAmount, tr), otherVel);
                SendImpact(tr.position, other.transform.root.gameObject);
            }
            else if (other.CompareTag(LayerInfo.playerDashTag))
            {
                // Dash hit: the direction is bent by the dasher's velocity, and twice that
                // velocity is matched.
                ReceiveImpact(new Impact(0.4f, (rb.position - other.transform.position + otherVel).normalized, knockbackAmount, tr), otherVel * 2f);
                SendImpact(tr.position, other.transform.root.gameObject);
            }
        }
    }

    void OnTriggerStay(Collider other)
    {
        if (!dead)
        {
            // Other enemies' space triggers push this one away at spaceForce, but not while
            // knockback is active.
            if (other.CompareTag(LayerInfo.enemySpaceTag) && knockbackForce == 0f)
            {
                float diveMultiplier = 1f;
                rb.AddForce((rb.position - other.transform.position).normalized * spaceForce * diveMultiplier, ForceMode.Acceleration);
            }
        }
    }

    void EvaluateCollision(Collision collision)
    {
        if (!dead)
        {
            // Only a knocked-back enemy passes impacts on: each enemy it touches gets the last
            // damage, a direction away from here biased by the last knockback, the current force
            // and this body's velocity.
            if (knockbackForce > 0f)
            {
                for (int i = 0; i < collision.contacts.Length; i++)
                {
                    if (collision.contacts[i].otherCollider.gameObject.layer == LayerInfo.enemyLayer)
                    {
                        Enemy other = collision.contacts[i].otherCollider.transform.root.GetComponent<Enemy>();
                        if (other != null)
                        {
                            other.ReceiveImpact(new Impact(lastImpact.damageAmount, (other.transform.position - rb.position + lastImpact.knockbackDir).normalized, knockbackForce, tr), rb.velocity);
                            bool betweenVictims = true;
                            // Skips the event when the contact is the enemy that hit this one
                            // within the cooldown.
                            if (impactTime > 0f && lastImpact.sender == other.tr)
                            {
                                betweenVictims = false;
                            }
                            // The event is throttled by its own cooldown; the receiver's impact
                            // cooldown limits repeated damage.
                            if (sendImpactTime == 0f && betweenVictims)
                            {
                                sendEnemyImpactEvent.Invoke(collision.contacts[i].point);
                                sendImpactTime = impactDuration;
                            }
                        }
                    }
                    else if (collision.contacts[i].otherCollider.gameObject.layer == LayerInfo.playerLayer)
                    {
                        PlayerCollision();
                    }
                }
            }
        }
    }

    protected virtual void PlayerCollision()
    {

    }

    void OnCollisionEnter(Collision collision)
    {
        EvaluateCollision(collision);
    }

    void OnCollisionStay(Collision collision)
    {
        // Sustained contact keeps being checked each physics step.
        EvaluateCollision(collision);
    }

    protected virtual void OnDrawGizmos()
    {
        if (tr == null)
        {
            tr = transform;
        }
        Gizmos.color = Color.red;
        // Matches the grounded cast direction used by DiveEnemy: halfway between down and into the
        // surface.
        Gizmos.DrawLine(tr.position, tr.position + (grounded ? Vector3.Slerp(Vector3.down, -groundHit.normal, 0.5f) : Vector3.down) * groundCheckDistance);
    }

    EnemyPoolInfo epi;
    public override void Initialize(PoolInfo pi)
    {
        base.Initialize(pi);
        if (info is EnemyPoolInfo)
        {
            // Only EnemyPoolInfo supplies a player.
            epi = (EnemyPoolInfo)info;
            player = epi.player;
        }
    }

    public override void Activate(Vector3 pos)
    {
        if (!active)
        {
            // State is reset only when not already active, and SpawnStart runs after the reset.
            transform.position = pos;
            go.SetActive(true);
            spawning = false;
            despawning = false;
            spawnProgress = 0f;
            despawnProgress = 0f;
            health = 1f;
            dead = false;
            impactTime = 0f;
            deadTime = 0f;
            knockbackForce = 0f;
            airTime = 0f;
            SpawnStart();
        }
        base.Activate(pos);
    }

    public override void Deactivate()
    {
        if (active)
        {
            base.Deactivate();
            go.SetActive(false);
        }
    }

    public static EnemyType ComponentToType(Enemy e)
    {
        if (e is BallEnemy)
        {
            return EnemyType.Ball;
        }
        else if (e is DiveEnemy)
        {
            return EnemyType.Dive;
        }
        else if (e is BladeEnemy)
        {
            return EnemyType.Blade;
        } 
        else
        {
            // Subclasses not listed map to Ball.
            return EnemyType.Ball;
        }
    }
}

public struct Impact
{
    public float damageAmount;
    public Vector3 knockbackDir;
    public float knockbackForce;
    public Transform sender;

    public Impact(float damage, Vector3 dir, float force, Transform send)
    {
        damageAmount = damage;
        knockbackDir = dir;
        knockbackForce = force;
        sender = send;
    }

    /// <summary>
    /// Only the knockback force is scaled; damage, direction and sender are kept.
    /// </summary>
    public Impact Scaled(float factor)
    {
        return new Impact(damageAmount, knockbackDir, knockbackForce * factor, sender);
    }

}
