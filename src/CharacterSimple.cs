/*
 * Drives a physics-based player character: Update reads button presses each frame to start jumps,
 * dives, dashes, grapple launches and spins, while FixedUpdate runs continuous physics through a
 * fixed chain of helpers. Each physics step probes ground and walls with raycasts and applies
 * landing, hover-spring and platform-carry logic. It then builds a camera-relative move direction,
 * which grapple, wall contact, wall jumps and dashes may override, and turns it into forward and
 * sideways acceleration. That force passes through the grapple-and-move step, followed by jump,
 * spin, invincibility, collider and combo updates. Both loops share state through fields such as
 * grounded, wallGrounded, groundVel, jumpStartTime and the action timers, and GroundCheck must run
 * before WallCheck because WallCheck reads grounded and, in midair, overwrites groundVel. Damage
 * comes from collisions, triggers and damaging ground; Die makes the body kinematic and Respawn
 * reverses that.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class CharacterSimple : MonoBehaviour , ImpactReceiver
{
    /// <summary>
    /// Replaced in ApplyUpgrades by an upgraded copy when any upgrades are listed, so the instance
    /// assigned here is not modified by upgrades.
    /// </summary>
    public CharacterProps props;
    /// <summary>
    /// Applied in list order to the props copy during Awake; an empty or null list leaves props as
    /// assigned.
    /// </summary>
    public List<CharacterUpgrade> upgrades;

    // Orientation
    private Transform tr;
    /// <summary>
    /// Facing used for movement, the ground ray ring and the dash direction; FixedUpdate changes it
    /// only when the final move input is non-zero, so the last facing is kept while idle.
    /// </summary>
    private Quaternion moveRot = Quaternion.identity;
    [System.NonSerialized] public Rigidbody rb;
    /// <summary>
    /// Horizontal part of rb.velocity, refreshed at the start of both FixedUpdate and Update so
    /// either loop reads the current flat speed.
    /// </summary>
    [System.NonSerialized] public Vector3 flatVel = Vector3.zero;
    /// <summary>
    /// Despite the name this is a displacement: body plus platform velocity times one physics step.
    /// GroundCheck shifts its rays by it to probe where the body will be next step. Example:
    /// velocity (0,-10,0) with fixedDeltaTime 0.02 gives (0,-0.2,0).
    /// </summary>
    public Vector3 trueVelocity
    {
        get
        {
            if (rb != null)
            {
                return (rb.velocity + groundVel) * Time.fixedDeltaTime;
            }
            else
            {
                return groundVel * Time.fixedDeltaTime;
            }
        }
    }

    /// <summary>
    /// The max speed factoring in groundAngleDotSpeedFactor
    /// </summary>
    private float trueMaxSpeed { get { return (crouching ? props.crouchSpeed : props.maxSpeed) * (1f + Vector3.Dot(groundNormal, tr.forward) * props.groundAngleDotSpeedFactor); } }

    // A bunch of jump logic
    private bool justJumped = false;                    // Has stated jumping in this jump
    /// <summary>
    /// Set when a jump starts and cleared on release; DoJumpLogic adds the sustained jump force
    /// only while it stays true.
    /// </summary>
    private bool jumpButtonHold = false;                // If the player has held down jump in this jump
    /// <summary>
    /// Time.timeSinceLevelLoad at the jump press; compared with chosenJumpDuration in Update,
    /// DoJumpLogic and FixedUpdate's jumpEnded test.
    /// </summary>
    private float jumpStartTime = 0f;                   // When the jump started
    /// <summary>
    /// Reset to zero by ground or wall contact and grows only while neither is touched.
    /// </summary>
    private float airTime = 0f;                         // How long the player has been in the air
    /// <summary>
    /// Coyote window: true while airTime is at most props.airGroundTime, letting Update start a
    /// jump shortly after leaving a surface.
    /// </summary>
    private bool airGrounded = false;
    /// <summary>
    /// Recomputed each physics step by DoCrouchLogic; selects crouch speed, crouch jump duration
    /// and the crouch collider.
    /// </summary>
    [System.NonSerialized] public bool crouching = false;
    /// <summary> Updated to be the same thing as props.maxSpeed at start of level </summary>
    [System.NonSerialized] public float initialMaxSpeed = 20f; // This is for adjusting reset velocity
    /// <summary>
    /// The body's own collider found in Awake; swapped with crouchCol while crouching, and both are
    /// turned off on death.
    /// </summary>
    private Collider standCol;
    public Collider crouchCol;

    // Camera
    private CameraSimple cam;

    // Grounded movement and jumps
    private float momentumFactor = 1f;
    /// <summary>
    /// Scales the sideways boost in the acceleration formula; lowered only while grounded and
    /// facing into a wall.
    /// </summary>
    private float sideBoostLimit = 1f;                  // How much sideways boosting can be done
    /// <summary>
    /// Copied from trueJumpDuration when a jump starts, so toggling crouch mid-jump can't change
    /// the current jump's length.
    /// </summary>
    private float chosenJumpDuration = 0.5f;
    /// <summary>
    /// Flat speed as a 0..1 fraction of props.maxSpeed; anything above max reads as 1.
    /// </summary>
    public float normalizedSpeed => Mathf.Clamp01(flatVel.magnitude / props.maxSpeed);
    private float trueJumpDuration { get { return crouching ? props.crouchJumpDuration : props.jumpDuration; } }
    /// <summary>
    /// The player's raw movement input
    /// </summary>
    private Vector3 moveInput = Vector3.zero;
    /// <summary>
    /// Camera-relative version of moveInput; lastInputTransformed keeps its last non-negligible
    /// value so WallCheck can still rank walls after the stick is released.
    /// </summary>
    private Vector3 moveInputTransformed = Vector3.zero;
    private Vector3 lastInputTransformed = Vector3.zero;
    /// <summary>
    /// Final move direction after all overrides, length at most 1; DoDashLogic replaces it with the
    /// dash direction while a dash runs.
    /// </summary>
    [System.NonSerialized] public Vector3 moveInputFinal = Vector3.zero;                // Always taking last max magnitude is 1
    public UnityEvent jumpEvent;
    /// <summary>
    /// Invoked on landing with the vertical speed at touchdown and whether the landing ended a
    /// dive.
    /// </summary>
    public Events.FloatBool LandEvent;
    /// <summary>
    /// Updated on each wall jump: the current wall shifts into prevWallJumped; both are cleared on
    /// landing.
    /// </summary>
    private Collider prevWallJumped, currentWallJumped;  // The 2 last walls jumped on

    // Falling
    private float maxFallSpeed { get { return diving ? props.diveSpeed : props.fallSpeed; } }

    // Ground check
    [System.NonSerialized] public bool grounded = false;
    /// <summary>
    /// Closest accepted ground hit of the last GroundCheck, or a default hit with no collider when
    /// none was accepted.
    /// </summary>
    private RaycastHit groundHit = new RaycastHit();
    /// <summary>
    /// Velocity of the moving platform under the body, or of a wall platform while airborne on a
    /// wall, otherwise zero. With compensateGroundVel it is added to rb.velocity on leaving a
    /// surface and removed again on reaching one.
    /// </summary>
    [System.NonSerialized] public Vector3 groundVel = Vector3.zero;
    private float groundAngVel = 0f;
    /// <summary>
    /// Copied from the last MovingPlatform touched and kept until another one is touched.
    /// </summary>
    private bool compensateGroundVel = true;

    /// <summary>
    /// The point the ground check ray hit
    /// </summary>
    public Vector3 groundPoint
    {
        get
        {
            if (groundHit.collider != null)
            {
                return groundHit.point;
            }
            else
            {
                // Fallback: the bottom end of the centre ground ray, without the velocity offset
                // the real rays use.
                return rb.position + Vector3.up * props.groundCheckHeightStart + Vector3.down * props.groundCheckDistance;
            }

        }
    }
    /// <summary>
    /// The normal of the ground check ray. If ground check ray doesn't hit then Vector3.up
    /// </summary>
    public Vector3 groundNormal
    {
        get
        {
            if (groundHit.collider != null)
            {
                return groundHit.normal;
            }
            else
            {
                return Vector3.up;
            }

        }
    }

    // Wall check

    [System.NonSerialized] public bool wallGrounded = false;
    /// <summary>
    /// Wall hit chosen by WallCheck from wallHits; a default hit with no collider when no wall
    /// qualifies.
    /// </summary>
    private RaycastHit wallHit = new RaycastHit();
    /// <summary>
    /// Every accepted wall ray hit of the current step, cleared at the start of each WallCheck.
    /// </summary>
    private List<RaycastHit> wallHits = new List<RaycastHit>();
    public Vector3 wallPoint
    {
        get
        {
            if (wallHit.collider != null)
            {
                return wallHit.point;
            }
            else
            {
                // Fallback: a point ahead along the facing at the wall check distance, matching
                // wallNormal's -forward fallback.
                return rb.position + tr.forward * props.wallCheckDistance;
            }

        }
    }
    public Vector3 wallNormal
    {
        get
        {
            if (wallHit.collider != null)
            {
                return wallHit.normal;
            }
            else
            {
                return -tr.forward;
            }

        }
    }
    /// <summary>
    /// Velocity of a moving wall while grounded beside it, used by DoWallGroundLogic to let the
    /// wall push the body.
    /// </summary>
    private Vector3 wallVel = Vector3.zero;
    /// <summary>
    /// Counts only while sliding down a wall; drives the falloff of the wall float force and resets
    /// on landing.
    /// </summary>
    private float wallGroundTime = 0f;                  // Evaluate fall speed while wall grounded
    private Vector3 smoothWallNormal = Vector3.zero;    // Smoothly readjust to wall normal
    /// <summary>
    /// Selects wallJumpForce instead of jumpForce for the sustained jump force; set on wall jumps
    /// and cleared on every new jump.
    /// </summary>
    private bool wallJumped = false;                    // If player just wall jumped and is in contact with wall
    /// <summary>
    /// Horizontal wall normal captured at the wall jump, used to bend air input away from the wall
    /// while wallJumpTime runs down.
    /// </summary>
    private Vector3 wallJumpDir = Vector3.zero;         // The direction the wall jump will work on
    /// <summary>
    /// Counts down from props.wallJumpDuration while airborne and is zeroed on landing; while above
    /// zero it also pauses the wall stick force.
    /// </summary>
    private float wallJumpTime = 0f;

    // Water check
    [System.NonSerialized] public bool inWater = false;
    /// <summary>
    /// Maintained by EnterWaterZone and ExitWaterZone, which ignore duplicates and unknown zones.
    /// </summary>
    private List<WaterZone> waterZones = new List<WaterZone>(); // Updated when colliding with WaterZone triggers
    private Vector3 waterSurfacePoint = Vector3.zero;           // Calculated when inWater is true from all touching water zone surface points

    // Dash
    /// <summary>
    /// Readonly dash time variable
    /// </summary>
    [System.NonSerialized] public float dashTime = 0f;
    /// <summary>
    /// Same gating as the dash press in Update minus its grapple, spin and dive checks: no dash
    /// running, dashDelay elapsed since the last dash ended, and grounded or air dash unused.
    /// </summary>
    public bool canDash
    {
        get
        {
            return dashTime == 0f && dashStoppedTime >= props.dashDelay && (grounded || !usedAirDash);
        }
    }
    /// <summary>
    /// Grows while not dashing and is held at zero during a dash and while grappled; compared with
    /// dashDelay and dashEndDelay.
    /// </summary>
    private float dashStoppedTime = 0f;                 // Time since not dashing
    private Vector3 dashDir = Vector3.zero;             // Current dash direction
    /// <summary>
    /// Direction captured in StartDash; dashDir returns to it whenever the body is not on a wall in
    /// midair.
    /// </summary>
    private Vector3 dashDirStart = Vector3.zero;        // Starting dash direction only if happened in midair
    /// <summary>
    /// Enabled by FixedUpdate during a dash, a full dive or a grapple pull, and for dashEndDelay
    /// afterwards.
    /// </summary>
    public Collider dashCol;                            // Collider active while dashing and for a short while after
    /// <summary>
    /// Set only by an air dash and cleared on landing.
    /// </summary>
    private bool usedAirDash = false;                   // If player already dashed in midair

    // Grapple and stuff
    [System.NonSerialized] public bool grappling = false;
    /// <summary>
    /// True once the launched grapple has attached; grappling is true only during the launch
    /// flight.
    /// </summary>
    [System.NonSerialized] public bool grappled = false;
    private RaycastHit grappleHit = new RaycastHit();
    /// <summary>
    /// Attach point in world space: localGrapplePoint transformed by the hit object's transform, so
    /// a moving target carries the point along; falls back to this object's position when no hit is
    /// stored.
    /// </summary>
    private Vector3 grapplePoint                        // Transformed if grappled to surface
    {
        get
        {
            if (grappleHit.transform != null)
            {
                return grappleHit.transform.TransformPoint(localGrapplePoint);
            }
            else
            {
                return transform.position;
            }
        }
    }
    private Vector3 grappleStart = Vector3.zero;        // Launch point
    private Vector3 grappleDir = Vector3.zero;          // Direction calculated from player when launched, will remain constant
    /// <summary>
    /// Length the grapple has travelled along grappleDir, advanced each fixed step by
    /// GrappleLaunch.
    /// </summary>
    private float grappleProgressDist = 0f;
    /// <summary>
    /// Where the grapple object is drawn: along the launch ray while flying, at the attach point
    /// while grappled, otherwise at the body.
    /// </summary>
    [System.NonSerialized] public Vector3 finalGrapplePoint = Vector3.zero;
    /// <summary>
    /// Set by the first grapple launched in midair and cleared by ground or wall contact; it limits
    /// only the downward-velocity reset to once, not the launch itself.
    /// </summary>
    private bool usedAirGrapple = false;                // If player already grappled but could not reel in yet
    /// <summary>
    /// Grows while not grappled and resets while attached; a new launch needs it above
    /// props.grappleDelay.
    /// </summary>
    private float grappleEndTime = 0f;                  // Time since grappling has ended
    private Vector3 localGrapplePoint = Vector3.zero;   // Calculated when grappleHit
    /// <summary>
    /// Unparented in Awake so it moves freely in world space.
    /// </summary>
    public Transform grapple;                           // The grapple balloon thing
    /// <summary>
    /// Set on each launch step to the hit transform if it is on the enemy layer, else null;
    /// ReceiveSentImpact compares it with the sender.
    /// </summary>
    private Transform grappledEnemy;

    /// <summary>
    /// Distance to the grapple object relative to props.grappleDistance: 0 at the body, 1 at full
    /// range, not clamped.
    /// </summary>
    public float normalizedGrappleDist => Vector3.Distance(rb.position, finalGrapplePoint) / props.grappleDistance;

    // Spin stuff
    [System.NonSerialized] public bool spinning = false;
    /// <summary>
    /// Time.timeSinceLevelLoad at spin start; the spin ends once props.spinDuration has passed.
    /// </summary>
    private float spinStartTime = 0f;                   // When spinning started
    /// <summary>
    /// Grows while not spinning; gates the next spin by spinDelay and keeps spinCol and enemy
    /// invincibility on for spinEndDelay.
    /// </summary>
    private float spinStoppedTime = 0f;                 // How long since spinning has ended since last spin
    private bool usedAirSpin = false;                   // If player already spinned in midair before touching the ground
    /// <summary>
    /// Toggled by DoSpinLogic only when its state has to change.
    /// </summary>
    public Collider spinCol;                            // Collider that will be active while spinning and for a bit after

    // Dive

    [System.NonSerialized] public bool diving = false;
    /// <summary>
    /// Physics time accumulated since the dive started; before props.diveStartDelay the dive holds
    /// vertical speed, after it pushes down.
    /// </summary>
    private float diveStartTime = 0f;
    /// <summary>
    /// If diving and past the dive start delay, where the dive takes full effect
    /// </summary>
    public bool trueDiving { get { return diving && diveStartTime > props.diveStartDelay; } }

    // Health
    private int health = -1;
    /// <summary>
    /// Seconds of hurt invincibility left; parked at -1 once run out so invincible reads false.
    /// </summary>
    private float invincibleTimer = -1f;
    [System.NonSerialized] public bool invincible = false;
    /// <summary>
    /// Broader immunity checked only against enemy-layer damage sources: hurt invincibility, spin,
    /// dash, their end delays, full dive or grapple.
    /// </summary>
    private bool invincibleAgainstEnemies = false;
    public UnityEvent damageEvent;
    public UnityEvent dieEvent, respawnEvent;
    [System.NonSerialized] public bool dead = false;

    /// <summary>
    /// Limiter from TimeManager, enabled by Update while damageFreezeTimer is above zero.
    /// </summary>
    private TimeLimiter damageFreeze;
    /// <summary>
    /// Set to props.damageFreezeTime on each hit and counted down in unscaled time.
    /// </summary>
    private float damageFreezeTimer = 0f;

    // Scored combo
    [System.NonSerialized] public float comboValue = 0f;
    /// <summary>
    /// Added to comboValue per received impact; with 0.1, ten impacts fill the combo to its cap of
    /// 1.
    /// </summary>
    public float comboIncreaseRate = 0.1f;
    public float comboTimeLimit = 1f;
    /// <summary>
    /// Seconds since the last impact; comboValue drops to 0 once this exceeds comboTimeLimit.
    /// </summary>
    private float comboTime = 0f;
    /// <summary>
    /// The 1f factors force float division: health 2 of max 4 gives 0.5.
    /// </summary>
    public float normalizedHealth => Mathf.Clamp01(1f * health / (1f * props.maxHealth));
    /// <summary>
    /// Negative once invincibleTimer has been parked at -1.
    /// </summary>
    public float normalizedInvincibleTime => invincibleTimer / props.hurtInvincibleTime;

    // Events
    public Events.DoubleVector3 impactEvent;
    public Events.SingleVector3 grappleLaunchEvent;
    /// <summary>
    /// Invoked with the attach point and surface normal when the grapple attaches.
    /// </summary>
    public Events.DoubleVector3 grappleHitEvent;
    public UnityEvent dashEvent, spinEvent;

    // Final functions

    void ApplyUpgrades()
    {
        // Without upgrades props is used as is; otherwise a fresh CharacterProps is filled from
        // props by CopyProps and replaces it, so each ApplyUpgrade call below changes only this
        // copy.
        if(upgrades.Count == 0)
        {
            return;
        }

        // Make propCopy
        CharacterProps propCopy = CharacterProps.CreateInstance<CharacterProps>();
        propCopy.CopyProps(props);

        // Get copy
        props = propCopy;

        // Read upgrades
        for(int i = 0; i < upgrades.Count; i++)
        {
            // Applied in list order, so later upgrades act on values already changed by earlier
            // ones.
            props.ApplyUpgrade(upgrades[i]);
        }
    }

    // Monobehaviour functions

    void Awake()
    {
        // Caches components, prepares props and upgrades, applies upgrades and fills health;
        // health is read after ApplyUpgrades so an upgraded maxHealth counts, while
        // initialMaxSpeed is taken before upgrades.
        tr = transform;
        rb = GetComponent<Rigidbody>();
        standCol = GetComponent<Collider>();

        // Go solo
        if (grapple != null)
        {
            // Detached so the grapple object keeps its own world position, which
            // DoGrappleAndMoveLogic sets each step.
            grapple.parent = null;
        }
        if (props == null)
        {
            props = new CharacterProps();
        }
        damageFreeze = TimeManager.CreateLimiter(0f);
        if (upgrades == null)
        {
            upgrades = new List<CharacterUpgrade>();
        }


        // Pre
        initialMaxSpeed = props.maxSpeed;


        // Apply upgrades
        ApplyUpgrades();
        health = props.maxHealth;
    }

    /// <summary>
    /// Runs the physics step in a fixed order: ground and wall checks, airborne handoff, crouch,
    /// input shaping, dash, acceleration, grapple and move force, jump, spin, then timers.
    /// jumpEnded is taken before anything changes: the jump counts as ended after
    /// chosenJumpDuration, or after half of it once the button is released; with 0.5 s that is 0.5
    /// s held or 0.25 s released.
    /// </summary>
    void FixedUpdate()
    {
        // Must have transform and rigidbody
        if (tr == null || rb == null) return;

        // This is because simple character has flat velocity
        flatVel.Set(rb.velocity.x, 0f, rb.velocity.z);

        // Determining uh... jumping
        bool jumpEnded = ((Time.timeSinceLevelLoad - jumpStartTime > chosenJumpDuration) || (!jumpButtonHold && Time.timeSinceLevelLoad - jumpStartTime > chosenJumpDuration * 0.5f));

        // If player has exited a prev ground
        bool wasGrounded = grounded;

        // Grounded?
        GroundCheck();
        // Must follow GroundCheck, which sets grounded, groundHit and groundVel for this step.
        DoGroundLogic(wasGrounded, jumpEnded);

        // This is so ground fall speed is evaluated correctly after
        airGrounded = airTime <= props.airGroundTime;

        // Draw foot ray
        Debug.DrawLine(rb.position, rb.position + Vector3.up * props.footHeight, new Color(1, 0.5f, 0));

        // On wall?
        bool wasWallGrounded = wallGrounded;

        // Touching walls?
        WallCheck();
        // Runs after GroundCheck and after airGrounded is set, since WallCheck reads grounded and,
        // when airborne, overwrites groundVel with the wall platform's velocity.
        DoWallGroundLogic(wasWallGrounded, wasGrounded);

        // Water check
        WaterCheck();

        // If on neither ground then physics
        if (!grounded && !wallGrounded)
        {
            // On the step the body leaves every surface, the platform velocity it was carried with
            // by Translate is added to the rigidbody so motion continues; landing or wall contact
            // subtracts it again.
            if ((compensateGroundVel) && (wasGrounded || wasWallGrounded))
            {
                if (!justJumped || jumpEnded)
                {
                    rb.velocity += groundVel;
                }
                else
                {
                    // Early in a jump only the horizontal and any upward part of the platform
                    // velocity carry over, so a sinking platform can't drag the jump down.
                    rb.velocity += new Vector3(groundVel.x, Mathf.Max(0f, groundVel.y), groundVel.z);
                }
            }
            // Cleared so no platform motion is applied while airborne.
            groundVel = Vector3.zero;
            groundAngVel = 0f;

            // Add air time
            airTime += Time.fixedDeltaTime;
        }

        // Determine crouch
        DoCrouchLogic();

        // Momentum slowly lost
        momentumFactor = (crouching && dashTime == 0f) ? Mathf.Clamp01(momentumFactor - props.momentumDecayRate * Time.fixedDeltaTime) : 1f;

        // Grab player input
        moveInput = dead ? Vector2.zero : InputSimple.GetMoveInput();
        // Stick y becomes world z before the camera transform; a dead body gets zero input.
        moveInputTransformed = InputSimple.CameraTransformInput(new Vector3(moveInput.x, 0, moveInput.y));
        if (moveInputTransformed.sqrMagnitude > 0.001f)
        {
            // The 0.001 threshold on squared length ignores stick noise.
            lastInputTransformed = moveInputTransformed;
        }
        // Keeps direction but caps length at 1: diagonal (1,0,1), about 1.41 long, becomes unit
        // length, while (0.5,0,0) stays 0.5.
        moveInputFinal = moveInputTransformed.normalized * Mathf.Clamp01(moveInputTransformed.magnitude);

        // Further transformation
        if (grappled)
        {
            // While attached, the body steers horizontally toward the attach point at full length,
            // whatever the stick says.
            moveInputFinal = Vector3.ProjectOnPlane(grapplePoint - rb.position, Vector3.up).normalized;
        }
        else
        {
            if (wallGrounded && !grounded)
            {
                // On a wall in midair, input is flattened onto the wall plane and the horizontal
                // plane, then given back its original length, so pushing into the wall becomes
                // movement along it.
                moveInputFinal = Vector3.ProjectOnPlane(Vector3.ProjectOnPlane(moveInputFinal, wallHit.normal), Vector3.up).normalized * moveInputFinal.magnitude;
            }
            else
            {
                if ((wallJumpTime > 0) && !grounded && !wallGrounded)
                {
                    // Bends air input toward wallJumpDir. The weight is the remaining fraction of
                    // wallJumpTime times half of (1 - alignment): right after the jump, input
                    // pushing straight into the wall (dot -1) gets weight 1 and becomes
                    // wallJumpDir, while input already along wallJumpDir is untouched. The target
                    // shrinks by the same fraction.
                    moveInputFinal = Vector3.Lerp(moveInputFinal, wallJumpDir * (wallJumpTime / props.wallJumpDuration), (wallJumpTime / props.wallJumpDuration) * (1 - Vector3.Dot(moveInputFinal.normalized, wallJumpDir)) * 0.5f);
                }
            }
        }

        // Dashing
        DoDashLogic();

        // Diving
        if (diving)
        {
            // Feeds trueDiving and the hold-then-push phases in DoGroundLogic.
            diveStartTime += Time.fixedDeltaTime;
        }

        // Moving
        if (moveInputFinal.sqrMagnitude > 0.001f)
        {
            // Facing follows the final direction, including dash and grapple overrides; the
            // rotation is set directly, not driven by torque.
            moveRot = Quaternion.LookRotation(moveInputFinal.normalized, Vector3.up);
            rb.rotation = moveRot;
        }

        // Some useful vectors
        Vector3 forward = moveRot * Vector3.forward;
        // Basis of the current facing; flat velocity is split into forwardVel along it and
        // rightVel across it.
        Vector3 right = moveRot * Vector3.right;

        // Current target speed
        Vector3 targetVel = moveInputFinal * trueMaxSpeed;

        // How much of velocity is towards forward direction
        float forwardVel = Vector3.Dot(flatVel, forward);

        // How much of velocity is towards right direction
        float rightVel = Vector3.Dot(flatVel, right);

        // Debugging
        Debug.DrawRay(rb.position, forward * forwardVel, Color.blue);
        // Below, sideDecel opposes sideways velocity. decel removes forward speed: with no input
        // all of forwardVel, with input only the speed above target, scaled by how well facing
        // matches velocity and reduced by momentumFactor when velocity points along the input.
        // momentumFactor stays 1 except while crouching without a dash, where it decays toward 0
        // at momentumDecayRate, so a crouch slide keeps overspeed at first and loses it later.
        // Velocity opposing input adds forwardVel again.
        Debug.DrawRay(rb.position, right * rightVel, Color.red);

        // Default side deceleration
        float sideDecel = -rightVel * (grounded ? props.sideVelDecel : props.airSideVelDecel);

        // How much forward deceleration
        float decel = (((moveInputFinal.sqrMagnitude > 0.001f) ? Mathf.Max(0f, forwardVel - targetVel.magnitude) * Mathf.Clamp01(Vector3.Dot(forward, flatVel.normalized)) * (1f - momentumFactor * Mathf.Max(0f, Vector3.Dot(flatVel.normalized, moveInputFinal.normalized))) : forwardVel) 
            + ((Vector3.Dot(flatVel.normalized, moveInputFinal.normalized) < 0f) && (moveInputFinal.sqrMagnitude > 0.001f) ? forwardVel : 0f)) 
            * (grounded ? props.decel : props.airDecel);

        // How much forward acceleration
        float accel = Mathf.Max((1f - moveInputFinal.magnitude) * -trueMaxSpeed, targetVel.magnitude - forwardVel * Mathf.Clamp01(Vector3.Dot(forward, flatVel.normalized)))
            * (1f + Mathf.Abs(rightVel) * (grounded ? props.sideVelBoost : props.airSideVelBoost) * sideBoostLimit) 
            - decel;

        // accel is the larger of the shortfall toward targetVel and a braking floor of -(1 -
        // |input|) * trueMaxSpeed, boosted by sideways speed and reduced by decel. Example: full
        // input, trueMaxSpeed 20 and aligned forwardVel 5 give 15 before boost; no input with
        // aligned velocity gives max(-20, -forwardVel). Both parts are built in the facing frame,
        // then rotated to world space.
        Vector3 addVel = moveRot * new Vector3(sideDecel, 0f, accel);

        // If on a side wall
        if(wallGrounded)
        {
            // Applies only when facing into the wall by more than a slight angle against its
            // horizontal normal.
            if(Vector3.Dot(forward, Vector3.ProjectOnPlane(wallHit.normal, Vector3.up).normalized) < -0.1f)
            {
                // Weakens the push the less directly the body faces the wall and the more the wall
                // leans from vertical: straight into a vertical wall keeps it whole, a wall with
                // normal.y 0.5 halves it.
                addVel *= Mathf.Clamp01(Vector3.Dot(-forward, Vector3.ProjectOnPlane(wallHit.normal, Vector3.up).normalized)) * (1f - Mathf.Abs(Vector3.Dot(wallHit.normal, Vector3.up)));
                if(!grounded)
                {
                    // In the air, the part pushing into the wall is removed so the body slides
                    // along it.
                    addVel = Vector3.ProjectOnPlane(addVel, Vector3.ProjectOnPlane(wallHit.normal, Vector3.up).normalized);
                    sideBoostLimit = 1f;
                }
                else
                {
                    // On the ground beside a wall, sideways boosting weakens as the facing lines
                    // up with the wall normal.
                    sideBoostLimit = 1f - Mathf.Abs(Vector3.Dot(forward, wallHit.normal));
                }
            }
        }
        else
        {
            sideBoostLimit = 1f;
        }

        // Grapple physics and move logic
        DoGrappleAndMoveLogic(addVel, jumpEnded);

        // Jumping
        DoJumpLogic();

        // Spinning
        DoSpinLogic();

        // Taking hits
        if (invincibleTimer >= 0f)
        {
            invincibleTimer -= Time.fixedDeltaTime;
        }
        else
        {
            // Parks the timer at -1 instead of letting it keep falling.
            invincibleTimer = -1f;
        }
        // Recomputed from the timer every step, so the invincible flag set in Damage holds only
        // while invincibleTimer is running.
        invincible = invincibleTimer >= 0;

        // Enemy invincibility
        invincibleAgainstEnemies = invincible ||
                                   spinning ||
                                   (spinStoppedTime < props.spinEndDelay) ||
                                   dashTime > 0 ||
                                   (dashStoppedTime < props.dashEndDelay) ||
                                   trueDiving ||
                                   grappled;

        // Determine dash collider state
        if((dashTime > 0f || trueDiving || grappled) || (dashStoppedTime < props.dashEndDelay))
        {
            // enabled is written only when it must change.
            if(!dashCol.enabled)
            {
                dashCol.enabled = true;
            }
        }
        else
        {
            if(dashCol.enabled)
            {
                dashCol.enabled = false;
            }
        }


        // Acrobatic values logic
        if (comboValue > 0f)
        {
            // comboTime is reset by each received impact; going comboTimeLimit seconds without one
            // loses the combo.
            comboTime += Time.fixedDeltaTime;
            if (comboTime > comboTimeLimit)
            {
                comboValue = 0f;
            }
        }
    }

    // More Single-Task Functions ***********************************************************************

    void DoGroundLogic(bool wasGrounded, bool jumpEnded)
    {
        // Handles one step of ground contact: landing, hover spring, platform carry and resets of
        // once-per-air actions; when airborne it runs the wall jump countdown, dive forces and the
        // fall speed cap.
        if (grounded)
        {
            airTime = 0f;
            Debug.DrawLine(rb.position, groundHit.point, Color.green);

            // DIdn't use to be grounded
            if (!wasGrounded)
            {
                // Fires only on the first grounded step, with the vertical speed before the spring
                // acts.
                LandEvent.Invoke(rb.velocity.y, diving);
                if (compensateGroundVel)
                {
                    // Removes the platform velocity added on leaving a surface, since standing
                    // bodies are carried by Translate instead.
                    rb.velocity -= groundVel;
                }
            }

            // The spring is skipped while attached and during the first part of a jump, so it
            // doesn't cancel the takeoff.
            if (!grappled & jumpEnded)
            {
                // Damping grows with vertical speed; when falling it is weakened on slopes by
                // raising the normal's up component to the power of flat speed clamped to 1..10,
                // so fast movement on steep ground damps less.
                float damp = rb.velocity.y * props.groundForceDampening * (rb.velocity.y < 0 ? Mathf.Pow(Vector3.Dot(groundHit.normal, Vector3.up), Mathf.Clamp(flatVel.magnitude, 1f, 10f)) : 1f);
                // mull lowers the force cap when facing downslope while falling with speed; it is
                // 1 on flat ground or when rising, and is raised to groundDotSlopeSpeedPower.
                float mull = Mathf.Pow(1f - Mathf.Clamp01(Vector3.Dot(groundHit.normal, tr.forward) * Mathf.Max(0f, rb.velocity.y * -props.groundDotSlopeSpeedFactor * Mathf.Clamp01(flatVel.magnitude))), props.groundDotSlopeSpeedPower);
                // Spring toward targetGroundDist along the ray: a hit 0.2 farther than the target
                // gives -0.2 * groundForce, pulling down. The result is capped from above by a
                // limit running from groundForceMin at mull 0 to groundForce at mull 1.
                float force = Mathf.Min((props.targetGroundDist - groundHit.distance) * props.groundForce - damp, props.groundForceMin + (props.groundForce - props.groundForceMin) * mull);
                rb.AddForce(Vector3.up * force, ForceMode.Acceleration);
            }

            // Move with ground's velocity
            tr.Translate(groundVel * Time.fixedDeltaTime, Space.World);
            // Also turns the body about world up by the platform's y angular value each step.
            tr.Rotate(Vector3.up, groundAngVel, Space.World);
            Debug.DrawRay(groundHit.point, groundVel, Color.red);

            // Nice
            wallGroundTime = 0f;
            // Ground contact restores every once-per-air action and clears the wall jump chain.
            wallJumpTime = 0f;
            wallJumpDir = Vector3.zero;
            prevWallJumped = null;
            currentWallJumped = null;
            usedAirSpin = false;
            usedAirDash = false;
            usedAirGrapple = false;

            // Special Landings
            if (diving)
            {
                // Landing from a dive ends it and, unless a grapple launch or spin is running,
                // turns it into a dash.
                diving = false;
                diveStartTime = 0f;

                // If already grappling or spinning then no dash upon landing
                if (!grappling && !spinning)
                {

                    // Continue crouching if crouch button held
                    crouching = InputSimple.GetCrouchButton() && !grappled;

                    // Apply dash when hit ground after diving
                    StartDash();

                }

            }
        }
        else
        {
            // For special jumping behaviours
            if (wallJumpTime > 0f)
            {
                // Counts down only while airborne, ending the input bend and the stick-force
                // pause.
                wallJumpTime = Mathf.Max(0f, wallJumpTime - Time.fixedDeltaTime);
            }

            // Dive increases downward speed
            if (diving)
            {
                if (diveStartTime > props.diveStartDelay)
                {
                    rb.AddForce(Vector3.down * props.diveForce, ForceMode.Acceleration);
                }
                else
                {
                    // Before diveStartDelay the dive cancels Physics.gravity so vertical speed
                    // holds; afterwards it accelerates down by diveForce.
                    rb.AddForce(-Physics.gravity, ForceMode.Acceleration);
                }
            }

            // Eventual physics correcting (Only if not (grounded or wallGrounded))
            if (rb.velocity.y < -maxFallSpeed)
            {
                // Soft cap: beyond -maxFallSpeed an upward acceleration proportional to fall speed
                // is added, so speed settles instead of being clamped; maxFallSpeed is the dive
                // speed while diving.
                rb.AddForce(Vector3.up * -rb.velocity.y * props.fallSpeedDrag, ForceMode.Acceleration);
            }
        }
    }

    /// <summary>
    /// Applies wall contact for this step; ground contact takes priority, leaving only the wall
    /// push below.
    /// </summary>
    void DoWallGroundLogic(bool wasWallGrounded, bool wasGrounded)
    {
        if (wallGrounded)
        {
            // Wall contact also resets airTime, so the coyote window restarts from walls, and
            // frees the air grapple flag.
            airTime = 0f;
            usedAirGrapple = false;

            Debug.DrawLine(rb.position, wallHit.point, Color.yellow);

            if (!grounded) // Ground always takes priority
            {
                // Just reached the wall or just left the ground
                if (!wasWallGrounded || wasGrounded)
                {
                    // On reaching the wall, or on leaving the ground while touching it, the
                    // carried platform velocity is removed and the smoothed normal is seeded.
                    if (compensateGroundVel)
                    {
                        rb.velocity -= groundVel;
                    }
                    smoothWallNormal = wallHit.normal;

                }

                // Move with wall's velocity
                tr.Translate(groundVel * Time.fixedDeltaTime, Space.World);

                if (!grappled && !spinning)
                {
                    // Stop player from "jumping up" when colliding with wall
                    if (!wasWallGrounded)
                    {
                        // First contact removes any downward speed and keeps upward speed.
                        rb.velocity = new Vector3(rb.velocity.x, Mathf.Max(0f, rb.velocity.y), rb.velocity.z);
                    }

                    // If falling evaluate magnet down strength
                    if (rb.velocity.y < 0)
                    {
                        // While sliding down, part of gravity is countered: full wallRunFloatForce
                        // for the first wallRunForceFalloff seconds, then falling off as
                        // falloff/time; with falloff 0.5 it is half strength at 1 second.
                        rb.AddForce(-Physics.gravity * props.wallRunFloatForce * (props.wallRunForceFalloff / Mathf.Max(wallGroundTime, props.wallRunForceFalloff)), ForceMode.Acceleration);
                        wallGroundTime += Time.fixedDeltaTime;
                    }

                    // Magnetize towards wall
                    smoothWallNormal = Vector3.Slerp(smoothWallNormal, wallHit.normal, props.wallNormalSmoothRate * Time.fixedDeltaTime);
                    // The stick force uses the slerped normal so it doesn't jump between rays, and
                    // pauses while a wall jump is running.
                    if (wallJumpTime == 0f)
                    {
                        // When the wall platform moves down, the pull fades on walls facing
                        // upward, reaching zero once normal.y is 0.25.
                        float dotMul = groundVel.y < 0 ? 1f - Mathf.Clamp01(Vector3.Dot(wallHit.normal, Vector3.up) * 4f) : 1f;
                        rb.AddForce(-smoothWallNormal * props.wallStickForce * dotMul, ForceMode.Acceleration);
                    }
                }
            }
            else
            {
                // Transform still, for wall jump precision reasons
                tr.Translate(wallVel * Mathf.Clamp01(Vector3.Dot(wallHit.normal, wallVel.normalized)) * Time.fixedDeltaTime, Space.World);
            }
        }
    }

    /// <summary>
    /// Crouch holds only while grounded, not grappled and alive, overwriting any crouch state set
    /// earlier this step. Colliders are written only on change, and death turns both off.
    /// </summary>
    void DoCrouchLogic()
    {
        crouching = (InputSimple.GetCrouchButton() && grounded && !grappled && !dead);

        // No crouching when dead
        if (!dead)
        {
            if (crouching)
            {
                if (!crouchCol.enabled)
                {
                    crouchCol.enabled = true;
                }
                if (standCol.enabled)
                {
                    standCol.enabled = false;
                }
            }
            else
            {
                if (crouchCol.enabled)
                {
                    crouchCol.enabled = false;
                }
                if (!standCol.enabled)
                {
                    standCol.enabled = true;
                }
            }
        }
        else // Dead
        {
            if (standCol.enabled)
            {
                standCol.enabled = false;
            }
            if (crouchCol.enabled)
            {
                crouchCol.enabled = false;
            }
        }
    }

    /// <summary>
    /// Runs after input shaping so the dash direction overrides moveInputFinal, and with it facing
    /// and acceleration.
    /// </summary>
    void DoDashLogic()
    {
        if (dashTime > 0f)
        {
            // Dash time reduction
            dashTime = Mathf.Max(0f, dashTime - Time.fixedDeltaTime);
            // Held at 0 during the dash; dashDelay and dashEndDelay count from when it ends.
            dashStoppedTime = 0f;

            // Dash direction calculation
            if (wallGrounded && !grounded)
            {
                // On a wall in midair the direction is flattened along the wall each step;
                // otherwise it snaps back to the start direction.
                dashDir = Vector3.ProjectOnPlane(Vector3.ProjectOnPlane(dashDir, wallHit.normal), Vector3.up).normalized;
            }
            else
            {
                dashDir = dashDirStart;
            }
            moveInputFinal = dashDir;

            // Dash adding force to speed up
            if (flatVel.magnitude < props.dashSpeed && !grappled)
            {
                // Extra push only below props.dashSpeed flat speed and not while attached; on the
                // ground it follows the slope.
                Vector3 calcDashDir = dashDir;
                if (grounded)
                {
                    calcDashDir = Vector3.ProjectOnPlane(dashDir, groundHit.normal).normalized;
                }

                rb.AddForce(calcDashDir * props.dashForce, ForceMode.Acceleration);

            }
        }
        else
        {
            dashDir = Vector3.zero;
            dashStoppedTime += Time.fixedDeltaTime;
        }
    }

    /// <summary>
    /// Either pulls the body toward the grapple point, ignoring moveForce, or applies moveForce as
    /// acceleration; then places the grapple object.
    /// </summary>
    void DoGrappleAndMoveLogic(Vector3 moveForce, bool jumpEnded)
    {
        if (grappled)
        {
            grappleEndTime = 0f;
            dashStoppedTime = 0f;

            // Stop reeling in at some distance
            float stopReelDist = Mathf.Lerp(props.groundCheckRadius * 2, props.groundCheckDistance * 2, Mathf.Abs(Vector3.Dot((grapplePoint - rb.position).normalized, Vector3.up)));
            // stopReelDist runs from twice groundCheckRadius for a horizontal pull to twice
            // groundCheckDistance for a vertical one. The target must still have an enabled
            // collider on an active object.
            bool hit = grappleHit.collider != null;
            if (hit)
            {
                hit = grappleHit.collider.enabled && grappleHit.transform.gameObject.activeInHierarchy;
            }

            // Determine tension force
            if (Vector3.Distance(rb.position, grapplePoint) > stopReelDist & hit)
            {
                // Cancels gravity for the pull.
                rb.AddForce(-Physics.gravity, ForceMode.Acceleration);
                // Damps velocity by 1 minus the cosine of its angle to the point: none when
                // heading straight at it, fully when moving sideways.
                rb.AddForce(-rb.velocity * (1 - (Vector3.Dot(rb.velocity.normalized, (grapplePoint - rb.position).normalized))), ForceMode.Acceleration);
                // Pull is grappleForce times the gap between grappleReelSpeed and the speed toward
                // the point, so approach speed settles near the reel speed.
                rb.AddForce(((grapplePoint - rb.position).normalized) * props.grappleForce * (props.grappleReelSpeed - (rb.velocity.magnitude * Vector3.Dot(rb.velocity.normalized, (grapplePoint - rb.position).normalized))), ForceMode.Acceleration);
            }
            else
            {
                // Reaching stopReelDist or losing the target ends the grapple.
                CancelGrapple();
            }
        }
        else
        {
            // Feeds the grappleDelay gate for the next launch.
            grappleEndTime += Time.fixedDeltaTime;

            if (grounded)
            {
                if (jumpEnded)
                {
                    // Grounded movement follows the slope plane with its length kept, except
                    // during the early part of a jump.
                    moveForce = Vector3.ProjectOnPlane(moveForce, groundHit.normal).normalized * moveForce.magnitude;
                    Debug.DrawRay(rb.position, moveForce);
                }

            }

            // Determine wall grounded force mul
            float mul = 1f;
            if (wallGrounded && (moveInputFinal.sqrMagnitude > 0.001f))
            {
                // On a wall with input, air acceleration scales by (flat speed / (trueMaxSpeed *
                // |input|)) ^ wallAccelFactorPower clamped to minWallAccelFactor..1; speed 10, max
                // 20, full input, power 2 gives 0.25 before clamping. trueMaxSpeed is crouch or
                // max speed times 1 + dot(groundNormal, forward) * groundAngleDotSpeedFactor; with
                // no ground hit that dot is 0.
                mul = (Mathf.Clamp(Mathf.Pow(flatVel.magnitude / (trueMaxSpeed * moveInputFinal.magnitude), props.wallAccelFactorPower), props.minWallAccelFactor, 1f));
            }

            rb.AddForce(moveForce * (grounded ? props.accel : (props.airAccel * mul)), ForceMode.Acceleration);

        }

        // Final grapple point
        if (grappling)
        {
            finalGrapplePoint = grappleStart + grappleDir * grappleProgressDist;
        }
        else if (grappled)
        {
            finalGrapplePoint = grapplePoint;
        }
        else
        {
            finalGrapplePoint = rb.position;
        }

        // Position grapple
        if (grapple != null)
            grapple.position = finalGrapplePoint;
        Debug.DrawLine(rb.position, finalGrapplePoint, Color.black);
    }

    /// <summary>
    /// While held after a jump, adds upward acceleration over chosenJumpDuration shaped by sin(PI *
    /// (1 - t/d)^jumpFalloff). With jumpFalloff 1 it is 0 at the start, peaks halfway and returns
    /// to 0 at the end; larger powers move the peak earlier. None while grappled or diving, and on
    /// the ground only during justJumped.
    /// </summary>
    void DoJumpLogic()
    {
        // Jumping force added
        if (jumpButtonHold && (!grounded || justJumped) && !grappled && !diving)
        {
            if (Time.timeSinceLevelLoad - jumpStartTime <= chosenJumpDuration)
            {
                float dampMul = Mathf.Sin(Mathf.PI * Mathf.Pow(1 - ((Time.timeSinceLevelLoad - jumpStartTime) / chosenJumpDuration), props.jumpFalloff));
                rb.AddForce(Vector3.up * (wallJumped ? props.wallJumpForce : props.jumpForce) * dampMul, ForceMode.Acceleration);
            }
        }
    }

    void DoSpinLogic()
    {
        if (spinning)
        {
            // Held at 0 while spinning. In the air, uplift shrinks with upward speed: rising at
            // half of spinFloatSpeedLimit gives half force, at the limit none; falling gets full
            // force.
            spinStoppedTime = 0f;

            // Uplift
            if (!grounded)
            {
                // Less uplift when high above, to prevent incredibly high jumps exploits
                rb.AddForce(Vector3.up * props.spinFloatForce * (1f - Mathf.Clamp01(Mathf.Max(0, rb.velocity.y) / props.spinFloatSpeedLimit)), ForceMode.Acceleration);
            }

            // Spin time
            if (Time.timeSinceLevelLoad - spinStartTime > props.spinDuration)
            {
                spinning = false;
            }
        }
        else
        {
            spinStoppedTime += Time.fixedDeltaTime;
        }

        // Set collider
        if (spinning || spinStoppedTime < props.spinEndDelay)
        {
            if (!spinCol.enabled)
            {
                spinCol.enabled = true;
            }
        }
        else
        {
            if (spinCol.enabled)
            {
                spinCol.enabled = false;
            }
        }
    }

    /// <summary>
    /// Casts props.groundCheckRays rays in a ring of radius groundCheckRadius turned by moveRot,
    /// plus a centre ray, all starting groundCheckHeightStart up and shifted by one step of motion.
    /// The closest hit with normal.y at least minGroundAngleDot wins; with zero rays nothing is
    /// cast and the body is never grounded. Platform velocity and damaging ground are then read
    /// from the chosen hit.
    /// </summary>
    void GroundCheck()
    {
        // Reset
        groundHit = new RaycastHit();

        if (props.groundCheckRays > 0)
        {
            float closestDist = float.PositiveInfinity;
            float angle = 0;
            for (int i = 0; i < props.groundCheckRays; i++)
            {
                Vector3 dir = new Vector3(Mathf.Cos(angle), 0, Mathf.Sin(angle));
                // Ray normalizes its direction, so the reach comes only from the Raycast distance
                // argument.
                Ray ray = new Ray(rb.position + Vector3.up * props.groundCheckHeightStart + moveRot * dir * props.groundCheckRadius + trueVelocity, Vector3.down * props.groundCheckDistance);
                RaycastHit hit = new RaycastHit();
                if (Physics.Raycast(ray, out hit, props.groundCheckDistance, props.groundCheckMask, QueryTriggerInteraction.Ignore))
                {
                    if (hit.distance < closestDist && Vector3.Dot(hit.normal, Vector3.up) >= props.minGroundAngleDot)
                    {
                        closestDist = hit.distance;
                        groundHit = hit;
                    }
                }
                Debug.DrawRay(ray.GetPoint(0), Vector3.down * props.groundCheckDistance, Color.magenta);
                // (360/180)*PI is 2*PI, so rays are spaced evenly; 4 rays sit at 0, 90, 180 and
                // 270 degrees.
                angle += ((360f / 180f) * Mathf.PI) / props.groundCheckRays;
            }
            RaycastHit centerHit = new RaycastHit();
            // The centre ray replaces a ring hit only when strictly closer.
            if (Physics.Raycast(rb.position + Vector3.up * props.groundCheckHeightStart + trueVelocity, Vector3.down, out centerHit, props.groundCheckDistance, props.groundCheckMask, QueryTriggerInteraction.Ignore))
            {
                if (centerHit.distance < closestDist && Vector3.Dot(centerHit.normal, Vector3.up) >= props.minGroundAngleDot)
                {
                    closestDist = centerHit.distance;
                    groundHit = centerHit;
                }
            }
            Debug.DrawRay(rb.position + Vector3.up * props.groundCheckHeightStart + trueVelocity, Vector3.down * props.groundCheckDistance, Color.magenta);
        }

        // Death forces ungrounded whatever the rays found.
        grounded = !(groundHit.collider == null) && !dead;

        if (grounded)
        {
            // Using ground platforms velocity
            groundVel = Vector3.zero;
            groundAngVel = 0f;
            MovingPlatform mp = groundHit.collider.GetComponent<MovingPlatform>();
            if (mp != null)
            {
                compensateGroundVel = mp.compensateVelocity;
                // Platform velocity is sampled at the body's x and z at the contact height;
                // projectOntoNormal removes its part along the surface normal.
                groundVel = mp.GetPointVelocity(new Vector3(rb.position.x, groundHit.point.y, rb.position.z));
                if(mp.projectOntoNormal)
                {
                    groundVel = Vector3.ProjectOnPlane(groundVel, groundHit.normal);
                }
                groundAngVel = mp.angularVelocity.y;
            }

            // Check if damaging ground
            if (groundHit.point.y > rb.position.y + props.footHeight)
            {
                // Damage needs a damage-tagged hit above the foot line at rb.position +
                // footHeight; enemy-layer ground is skipped while invincibleAgainstEnemies, which
                // still holds the previous step's value.
                if (groundHit.collider.CompareTag(LayerInfo.damageTag))
                {
                    if(groundHit.collider.gameObject.layer != LayerInfo.enemyLayer || !invincibleAgainstEnemies) // invincibleAgainstEnemies marks even before disabled
                    {
                        // Knockback is the ground normal scaled by 10, matching the other damage
                        // paths.
                        Damage(groundHit.normal * 10f);
                    }
                }
            }
        }

    }

    /// <summary>
    /// Casts a grid of horizontal rays, wallCheckSections heights by wallCheckRays angles around
    /// the facing. Both counts must exceed 1 because each is divided by count - 1; no rays are cast
    /// while spinning or diving, leaving the body off the wall.
    /// </summary>
    void WallCheck()
    {

        // Reset
        wallHit = new RaycastHit();
        wallHits.Clear();

        // Props and currently not spinning
        if (props.wallCheckSections > 1 && props.wallCheckRays > 1 && !spinning && !diving)
        {
            // Crouching drops the top section.
            for (int i = 0; i < props.wallCheckSections - (crouching ? 1 : 0); i++)
            {
                // Heights run evenly from -wallCheckHeight/2 to +wallCheckHeight/2 before
                // wallCheckHeightStart is added: 3 sections over height 1 give -0.5, 0 and 0.5.
                float height = props.wallCheckHeight * -0.5f + props.wallCheckHeight * (i * 1f / (((props.wallCheckSections - 1) * 1f)));
                for (int j = 0; j < props.wallCheckRays; j++)
                {
                    // Angles span wallCheckRange of a full turn centred on local forward: range
                    // 0.5 with 3 rays gives -90, 0 and 90 degrees, i.e. left, forward and right.
                    float angle = (2 * Mathf.PI) * (props.wallCheckRange * -0.5f + (props.wallCheckRange * (j * 1f / (((props.wallCheckRays - 1) * 1f)))));
                    // Origins are shifted by one step of velocity, including platform velocity
                    // only when airborne.
                    Ray ray = new Ray(rb.position + Vector3.up * (height + props.wallCheckHeightStart) + ((rb.velocity + groundVel * (grounded ? 0f : 1f)) * Time.fixedDeltaTime), tr.TransformDirection(new Vector3(Mathf.Sin(angle), 0f, Mathf.Cos(angle))) * props.wallCheckDistance);
                    RaycastHit hit = new RaycastHit();
                    if (Physics.Raycast(ray, out hit, props.wallCheckDistance, props.wallCheckMask, QueryTriggerInteraction.Ignore))
                    {
                        // Only near-vertical surfaces count, judged by |normal.y| against
                        // maxWallAngleDot.
                        if (Mathf.Abs(Vector3.Dot(hit.normal, Vector3.up)) <= props.maxWallAngleDot) // This is so it won't catch on slopes
                        {
                            wallHits.Add(hit);
                        }
                    }
                    Debug.DrawRay(ray.GetPoint(0), tr.TransformDirection(new Vector3(Mathf.Sin(angle), 0f, Mathf.Cos(angle))) * props.wallCheckDistance, Color.blue);
                }
            }
        }

        // Calculate wall hit based on which most aligns with move input and the lowest ground distance relevant only if move input is 0 (so wall is always valid)
        float closestDot = -1f;
        float closestDist = float.PositiveInfinity;

        // Picks the wall whose normal most opposes the last input; within an approximate tie the
        // nearer hit wins, and the first hit is always taken. With no input ever recorded every
        // dot is 0, so distance alone decides.
        for (int i = 0; i < wallHits.Count; i++)
        {
            float dot = Vector3.Dot(lastInputTransformed.normalized, -wallHits[i].normal);
            if (dot > closestDot || wallHit.collider == null)
            {
                closestDot = dot;
                closestDist = wallHits[i].distance;
                wallHit = wallHits[i];
            }
            else
            {
                if (Mathf.Approximately(dot, closestDot))
                {
                    if (wallHits[i].distance < closestDist)
                    {
                        closestDist = wallHits[i].distance;
                        wallHit = wallHits[i];
                    }
                }
            }
        }

        // A dead body never counts as on a wall.
        wallGrounded = !(wallHit.collider == null) && !dead;

        if (wallGrounded)
        {
            MovingPlatform mp = wallHit.collider.GetComponent<MovingPlatform>();
            // Airborne, the wall becomes the carrying surface: groundVel is reset and, for a
            // MovingPlatform wall, set from its point velocity as in GroundCheck.
            if (!grounded)
            {
                // Using wall platforms velocity
                groundVel = Vector3.zero;
                groundAngVel = 0f;


                if (mp != null)
                {
                    compensateGroundVel = mp.compensateVelocity;
                    groundVel = mp.GetPointVelocity(new Vector3(rb.position.x, wallHit.point.y, rb.position.z));
                    if(mp.projectOntoNormal)
                    {
                        groundVel = Vector3.ProjectOnPlane(groundVel, wallHit.normal);
                    }
                    groundAngVel = mp.angularVelocity.y;
                }

            }
            else
            {
                // Grounded, the wall's motion goes into wallVel so groundVel stays the floor's.
                if (mp != null)
                {
                    compensateGroundVel = mp.compensateVelocity;
                    wallVel = mp.GetPointVelocity(new Vector3(rb.position.x, wallHit.point.y, rb.position.z));
                    if (mp.projectOntoNormal)
                    {
                        wallVel = Vector3.ProjectOnPlane(wallVel, wallHit.normal);
                    }
                }
            }
        }
        else
        {
            wallVel = Vector3.zero;
        }
    }

    void WaterCheck()
    {
        // Reset
        inWater = false;
        // True whenever at least one water zone is registered.
        inWater = waterZones.Count > 0;
    }

    // Update (via input)

    void Update()
    {
        // For readjusting reset velocity
        flatVel.Set(rb.velocity.x, 0f, rb.velocity.z);


        // No actions when dead
        if (!dead)
        {
            // If not diving
            if (!diving)
            {
                // The jump controls
                if (InputSimple.GetJumpButtonDown())
                {
                    // Cancel grapple
                    if (grappled)
                    {
                        // A jump press while attached releases the grapple; in midair vertical
                        // speed is raised to at least jumpStartSpeed, and since grappled is now
                        // false the jump check below can also fire.
                        CancelGrapple();
                        if(!grounded && !wallGrounded)
                        {
                            rb.velocity = new Vector3(flatVel.x, Mathf.Max(rb.velocity.y, props.jumpStartSpeed), flatVel.z);
                        }
                    }

                    // Actual jump
                    if (!jumpButtonHold && !justJumped && (grounded || airGrounded || wallGrounded) && !grappled)
                    {
                        // A new jump needs the previous one released and justJumped cleared, plus
                        // ground, a wall or the coyote window.
                        jumpButtonHold = true;
                        jumpStartTime = Time.timeSinceLevelLoad;
                        justJumped = true;
                        // Vertical speed is clamped to 0..maxJumpStartSpeed before jumpStartSpeed
                        // is added: falling at -3 gives exactly jumpStartSpeed; rising at 10 with
                        // a cap of 5 gives 5 + jumpStartSpeed.
                        rb.velocity = new Vector3(flatVel.x, Mathf.Clamp(rb.velocity.y, 0f, props.maxJumpStartSpeed) + props.jumpStartSpeed, flatVel.z);
                        wallJumped = false;
                        // Fixed now, so jumpEnded and DoJumpLogic use one length for the whole
                        // jump.
                        chosenJumpDuration = trueJumpDuration;
                        jumpEvent.Invoke();

                        // If wall jumping then add wall jump start mumbo jumbo
                        if (wallGrounded && !grounded)
                        {
                            // A wall jump adds an instant horizontal push along the wall normal
                            // and starts wallJumpTime, which bends air input and pauses the wall
                            // stick force.
                            wallJumpDir = Vector3.ProjectOnPlane(wallHit.normal, Vector3.up).normalized;
                            rb.AddForce(wallJumpDir * props.wallJumpStartForce, ForceMode.VelocityChange);
                            wallJumpTime = props.wallJumpDuration;
                            wallJumped = true;
                            prevWallJumped = currentWallJumped;
                            currentWallJumped = wallHit.collider;
                        }
                    }
                }
                else
                {
                    // Release jump button
                    if (!InputSimple.GetJumpButton())
                    {
                        // Release stops the sustained jump force.
                        jumpButtonHold = false;

                        // Determine when justJumped is false
                        if ((grounded || wallGrounded) && Time.timeSinceLevelLoad - jumpStartTime > chosenJumpDuration * 0.5f)
                        {
                            // justJumped clears only on ground or wall contact after half of
                            // chosenJumpDuration, so a new jump needs both a release and that
                            // contact.
                            justJumped = false;
                        }
                    }
                }
            }
            else // Cancel at diving
            {
                // A dive drops any jump state every frame it lasts.
                jumpButtonHold = false;
                justJumped = false;
            }

            // Diving
            if (InputSimple.GetCrouchButtonDown() && !diving && !grounded && !spinning && !grappled)
            {
                // Dive start removes downward speed, cancels a running dash and stops a grapple
                // launch in flight, which ends the GrappleLaunch loop.
                diving = true;
                rb.velocity = new Vector3(flatVel.x, Mathf.Max(0f, rb.velocity.y), flatVel.z);
                diveStartTime = 0f;
                dashTime = 0f;
                if (grappling)
                {
                    grappling = false;
                }
            }

            // Dashing
            if (InputSimple.GetDashButtonDown() && (dashTime == 0f) && dashStoppedTime >= props.dashDelay && (grounded || !usedAirDash) && !grappled && !spinning && !diving)
            {
                // Gated like canDash, and additionally not while attached, spinning or diving.
                StartDash();

                // Once per jump
                if (!grounded)
                {
                    // One air dash until ground contact; it also removes downward speed.
                    usedAirDash = true;
                    rb.velocity = new Vector3(flatVel.x, Mathf.Max(0f, rb.velocity.y), flatVel.z);
                }
            }

            // Grappling
            if (InputSimple.GetGrappleButtonDown() && !grappling && !spinning && !diving)
            {
                // Grapple cancels if already grappled
                if (!grappled && grappleEndTime > props.grappleDelay)
                {
                    // A launch needs grappleDelay since the last grapple ended; otherwise the
                    // press cancels, which releases an attached grapple.
                    StartCoroutine(GrappleLaunch());

                    // Once per jump
                    if (!grounded && !usedAirGrapple)
                    {
                        // The downward-speed reset happens only for the first air launch until
                        // ground or wall contact clears usedAirGrapple; later launches still fire.
                        usedAirGrapple = true;
                        rb.velocity = new Vector3(flatVel.x, Mathf.Max(0f, rb.velocity.y), flatVel.z);
                    }

                    // The event direction is computed separately from the launch, from the same
                    // facing and wall state.
                    grappleLaunchEvent.Invoke(GetGrappleDir());
                }
                else
                {
                    CancelGrapple();
                }
            }

            // Spin. Can only use air spin once per jump while in contact with wall when spin button pressed. Thus can't spin while on wall and grounded
            if (InputSimple.GetSpinButtonDown() && !spinning && spinStoppedTime >= props.spinDelay && !grappling && !grappled && !diving && (grounded || !wallGrounded))
            {
                // (grounded || !wallGrounded) rules out starting a spin while on a wall in midair.
                spinning = true;
                spinStartTime = Time.timeSinceLevelLoad;
                spinEvent.Invoke();

                // Once per jump
                if (!grounded && !usedAirSpin)
                {
                    // Set velocity to adjust for conflicts
                    rb.velocity = new Vector3(flatVel.x, Mathf.Max(rb.velocity.y, 0f), flatVel.z);
                    // The upward-only velocity reset happens once per airborne stretch;
                    // usedAirSpin is cleared by landing, not by walls.
                    usedAirSpin = true;
                }
            }
        }

        // Damage freeze
        damageFreezeTimer = Mathf.Max(0f, damageFreezeTimer - Time.unscaledDeltaTime);
        // Counts down in unscaled time, so it is unaffected by Time.timeScale; the limiter stays
        // enabled until it reaches 0.
        damageFreeze.enabled = damageFreezeTimer > 0f;
    }

    // Other functions

    void StartDash()
    {
        // The dash runs props.dashDuration seconds along moveRot's forward when there is input,
        // else along the transform's forward.
        dashTime = props.dashDuration;
        dashDir = moveInputFinal.sqrMagnitude > 0.001f ? moveRot * Vector3.forward : tr.forward;
        dashDirStart = dashDir;

        dashEvent.Invoke();
    }

    void CancelJump()
    {
        jumpButtonHold = false;
        justJumped = false;
    }

    void CancelDash()
    {
        dashTime = 0f;
    }

    void CancelSpin()
    {
        spinning = false;
        spinStartTime = 0f;
    }

    void CancelDive()
    {
        diving = false;
        diveStartTime = 0f;
    }

    void CancelGrapple()
    {
        grappled = false;
        grappling = false;
        // Clearing the hit makes grapplePoint fall back to this object's position.
        grappleHit = new RaycastHit();
    }

    /// <summary>
    /// Coroutine that extends the grapple one fixed step at a time until it attaches, is cancelled
    /// by grappling going false, or passes props.grappleDistance, then clears grappling.
    /// </summary>
    IEnumerator GrappleLaunch()
    {
        // Set grapple state vars
        grappling = true;
        grappled = false;
        grappleStart = rb.position;
        // Sampled once here; it changes later only when bending along a non-wall surface.
        grappleDir = GetGrappleDir();
        grappleHit = new RaycastHit();
        grappleProgressDist = 0f;

        // Shoot grapple forward
        while (!grappled && grappling && grappleProgressDist <= props.grappleDistance)
        {
            Debug.DrawRay(grappleStart, grappleDir * grappleProgressDist, Color.white);

            // Check hit
            bool hit = Physics.Raycast(grappleStart, grappleDir, out grappleHit, grappleProgressDist + 0.1f, props.grappleCheckMask, QueryTriggerInteraction.Ignore);
            // Each step first tests the level mask along the current length plus 0.1, then falls
            // back to a sphere cast of grappleEnemyRadius on the enemy mask.
            if(!hit)
            {
                hit = Physics.SphereCast(grappleStart, props.grappleEnemyRadius, grappleDir, out grappleHit, grappleProgressDist + 0.1f, props.grappleEnemyMask, QueryTriggerInteraction.Ignore);
            }

            // Find enemy
            grappledEnemy = (hit && grappleHit.transform.gameObject.layer == LayerInfo.enemyLayer) ? grappleHit.transform : null;

            // If hit and wall then start reeling in
            if (hit && ((Mathf.Abs(Vector3.Dot(grappleHit.normal, Vector3.up)) <= props.maxWallAngleDot) || grappledEnemy != null))
            {
                // Attaches to near-vertical surfaces or enemies. The point is stored in the
                // target's local space so it follows the target, and velocity, jump, dash and dive
                // are all stopped.
                grappled = true;
                localGrapplePoint = grappleHit.transform.InverseTransformPoint(grappleHit.point);
                rb.velocity = Vector3.zero;
                jumpButtonHold = false;
                justJumped = false;
                CancelDash();
                if (diving)
                {
                    diving = false;
                    diveStartTime = 0f;
                }

                grappleHitEvent.Invoke(grappleHit.point, grappleHit.normal);
            }
            else
            {
                // Launch
                grappleProgressDist += props.grappleSpeed * Time.fixedDeltaTime;

                // Find new direction
                if (hit)
                {
                    Vector3 nextGrapple = grappleDir * props.grappleSpeed * Time.fixedDeltaTime;
                    // Hitting a floor or slope bends the ray: the new aim is the hit point plus
                    // one step forward, raised by step length times the tangent of the surface
                    // angle, so it climbs along the slope; a 45 degree surface raises it by one
                    // step length.
                    grappleDir = (grappleHit.point + new Vector3(nextGrapple.x, nextGrapple.magnitude * Mathf.Tan(Vector3.Angle(grappleHit.normal, Vector3.up) * Mathf.Deg2Rad), nextGrapple.z) - grappleStart).normalized;
                }
            }

            // One advance per physics step, so reach grows by grappleSpeed per second.
            yield return new WaitForFixedUpdate();
        }

        // Grappling is done
        grappling = false;
    }

    Vector3 GetGrappleDir()
    {
        // Uses camera forward when InputSimple.camForwardGrapple is set, else the body's facing;
        // on a wall in midair the direction is flattened onto the wall plane.
        Vector3 dir = InputSimple.camForwardGrapple ? InputSimple.CameraTransformInput(Vector3.forward) : tr.forward;
        return wallGrounded && !grounded ? Vector3.ProjectOnPlane(dir, wallHit.normal).normalized : dir;
    }

    public void Damage(Vector3 knockback)
    {
        // Each hit removes one health point unless invincible or dead, stops at 0 and starts the
        // damage freeze; reaching 0 calls Die, otherwise hurt invincibility starts.
        if (!invincible && !dead)
        {
            health = Mathf.Max(0, health - 1);
            damageFreezeTimer = props.damageFreezeTime;

            if (health == 0)
            {
                Die();
            }
            else
            {
                invincible = true;
                invincibleTimer = props.hurtInvincibleTime;
                // If moving against the knockback, that opposing component is removed first so
                // current velocity doesn't absorb the knockback.
                if(Vector3.Dot(rb.velocity.normalized, knockback.normalized) < 0f)
                {
                    rb.velocity = Vector3.ProjectOnPlane(rb.velocity, knockback.normalized);
                }
                // Applied as an instant velocity change, ignoring mass.
                rb.AddForce(knockback, ForceMode.VelocityChange);

                damageEvent.Invoke();
            }
        }
    }

    public void Die()
    {
        if (!dead)
        {
            dead = true;
            // Detection switches to speculative before going kinematic, since kinematic bodies
            // support only discrete or speculative modes; Respawn reverses both in the opposite
            // order.
            rb.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
            rb.isKinematic = true;
            invincibleTimer = -1f;
            // Cancels every action so none carries over into the respawn.
            CancelJump();
            CancelDash();
            CancelSpin();
            CancelDive();
            CancelGrapple();
            dieEvent.Invoke();
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        EvaluateCollision(collision);
    }

    void OnCollisionStay(Collision collision)
    {
        EvaluateCollision(collision);
    }

    void EvaluateCollision(Collision collision)
    {
        // Only the first damage-tagged contact is handled per callback; the return also skips
        // later contacts when enemy damage is ignored.
        for (int i = 0; i < collision.contacts.Length; i++)
        {
            if (collision.contacts[i].otherCollider.CompareTag(LayerInfo.damageTag))
            {
                // Enemy-layer contacts don't hurt while invincibleAgainstEnemies; other damaging
                // contacts go on to Damage's own checks.
                if (collision.contacts[i].otherCollider.gameObject.layer != LayerInfo.enemyLayer || !invincibleAgainstEnemies)
                {
                    Damage(collision.contacts[i].normal * 10f);
                }
                return;
            }

        }
    }

    void OnTriggerEnter(Collider other)
    {
        EvaluateTrigger(other);
    }

    void OnTriggerStay(Collider other)
    {
        EvaluateTrigger(other);
    }

    void EvaluateTrigger(Collider other)
    {
        if (other.CompareTag(LayerInfo.damageTag))
        {
            if (other.gameObject.layer != LayerInfo.enemyLayer || !invincibleAgainstEnemies)
            {
                // Knockback points from the trigger's transform to the body, with length 10.
                Damage((rb.position - other.transform.position).normalized * 10f);
            }
        }
    }

    /// <summary>
    /// Raises the combo by comboIncreaseRate, capped at 1, restarts its timeout, and lets go of a
    /// grapple attached to the sender's transform.
    /// </summary>
    public void ReceiveSentImpact(Vector3 senderPos, Transform sender)
    {
        // Impact effects and events
        impactEvent.Invoke(senderPos, tr.position);

        // Add to combo value
        comboValue = Mathf.Clamp01(comboValue + comboIncreaseRate);
        comboTime = 0f;

        // Unhook if hooked
        if(grappled &&  grappledEnemy == sender)
        {
            CancelGrapple();
        }
    }

    public void EnterWaterZone(WaterZone water)
    {
        // Duplicates are ignored, so a single exit removes a zone.
        if (!waterZones.Contains(water))
        {
            waterZones.Add(water);
            Debug.Log("Enter water");
        }
    }

    public void ExitWaterZone(WaterZone water)
    {
        if (waterZones.Contains(water))
        {
            waterZones.Remove(water);
            Debug.Log("Exit water");
        }
    }

    public void Respawn(Vector3 pos, Quaternion rot)
    {
        // Restores full health, makes the body dynamic with continuous detection again, then
        // places it.
        health = props.maxHealth;
        dead = false;
        rb.isKinematic = false;
        rb.collisionDetectionMode = CollisionDetectionMode.Continuous;

        rb.position = pos;
        rb.rotation = rot;

        respawnEvent.Invoke();
    }
}
