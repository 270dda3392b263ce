/*
 * Drives a detached visual model (characterHolder) and its Animator from the physics body and the
 * movement state read off the sibling CharacterSimple component. Awake unparents the holder. Each
 * FixedUpdate then rebuilds its position from the body, adds foot/hand contact and water offsets,
 * and rotates it by smoothing heading and pitch toward a target direction chosen by the movement
 * state. The same step eases blend values and writes them to Animator parameters and layer weights
 * (1 hunch, 2 grapple reach, 3 idle or death). Public Trigger/Start methods fire one-off
 * animations or arm timers that FixedUpdate decays. While dying, the DieAnim coroutine moves the
 * holder along an arc and FixedUpdate only spins and sinks it until Reset.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static Events;


public class CharacterAnimation : MonoBehaviour
{
    private Transform tr;
    private Rigidbody rb;
    private CharacterSimple characterControl;

		public float headTurnAmount = 100;
		public float maxHeadTurn = 30;

    /// <summary>
    /// Holder rotation at the start of each step, compared with the new rotation to measure how
    /// fast the model is turning.
    /// </summary>
    private Quaternion rotPrev = Quaternion.identity;
    private Vector3 targetForward = Vector3.forward;

    /// <summary>
    /// Heading in radians, measured like Atan2(x, z) so 0 faces +Z; unwrapping below can push it
    /// outside -PI..PI.
    /// </summary>
    private float forwardAngle = 0;
		/// <summary>
		/// Not an angle: the smoothed y component of the target direction, used directly as the y
		/// of the look vector.
		/// </summary>
		private float upAngle = 0;
    public float smoothRotateRate = 1;

    private Vector3 tiltDir = Vector3.up;
    public float tiltAngle = 30;
    public float tiltAmount = 0.1f;
    public float tiltSmoothness = 1;
    /// <summary>
    /// Signed, smoothed turn rate scaled by tiltAmount; drives body lean, head turn and the RunTurn
    /// event.
    /// </summary>
    private float rotSpeed = 0;

    private float moveBlend = 0;
    public float moveBlendRate = 1;
    public float maxWalkAnimSpeed = 1;

    private float slopeBlend = 0;
    public float slopeBlendRate = 1;

    private float crouchBlend = 0;
    public float crouchBlendRate = 1;

    private float slideBlend = 0;
    public float slideBlendRate = 1;
    public float slideSpeedMin = 10;
    public float slideSpeedMax = 20;
    /// <summary>
    /// True only once slideBlend has passed 0.3 while still crouching.
    /// </summary>
    public bool sliding {get {return slideBlend > 0.3f && characterControl.crouching;}}
    public SingleFloat SlideEvent;

    public float fallBlendOffset = 0.5f;
    public float fallBlendFactor = 0.1f;

    /// <summary>
    /// Counts down from hunchStart; layer 1 weight follows sin(hunchTime), so with hunchStart = PI
    /// the weight rises from 0, peaks at PI/2 and returns to 0.
    /// </summary>
    private float hunchTime = 0;
    public float hunchRate = 1;
    public float hunchStart = Mathf.PI;
    private float hunchAmount = 1;
    public float hunchSpeedLimit = 10;

    public float wallRunSpeedFactor = 0.1f;

    //Spinning
    public int spinRotations = 3;
    public Transform characterHolder;
    private Transform holderChild;
    private float spinRadians = 0;
    private float spinTime = 0;
    public Vector3 holderChildBack { get { return holderChild != null ? -holderChild.up : -transform.forward; } }
    public float spinDecayPower = 1;
    public float spinEndLag = 0.1f;
    public float spinTilt = 0;
    /// <summary>
    /// 0 when a spin starts (spinRadians at the full turn count) and 1 when it has unwound. E.g. 3
    /// rotations is 6*PI in total, so spinRadians = 3*PI gives 0.5.
    /// </summary>
    public float spinProgress { get { return 1 - spinRadians / (spinRotations * Mathf.PI * 2); } }

    //Grapple
    private float grappleReach = 0;

    //Idle
    public float idleBreatheAmount = 1;
    public float breatheIncreaseRate = 1;
    public float breatheDecreaseRate = 1;
    private float breatheAmount = 0;
    private bool idling = false;
    private float idleBlend = 0;
    public float minIdleTime = 1;
    public float maxIdleTime = 2;
    private float idleTime = 0;
    /// <summary>
    /// -1 means no interval is chosen, so idleTime &gt; -1 lets an idle clip start on the first
    /// idle step; StopIdle and IdleAnimationEnd pick a value in minIdleTime..maxIdleTime.
    /// </summary>
    private float chosenIdleInterval = -1;
    private System.Func<bool> idleCondition = () => {return false;};
    public int idleClipCount = 0;

    //Ground offset
    public float groundDotOffset = 0;
    public float groundDotOffsetSlide = 0;
    public Transform[] footAnchors;
    public Transform[] handAnchors;
    public float shoeHeight;
    /// <summary>
    /// Smoothed shift that moves the model so its lowest foot (or a hand on a wall) meets the
    /// contact surface.
    /// </summary>
    private Vector3 anchorOffset = Vector3.zero;
    public float anchorOffsetSmoothing = 1;

    //Water
    private Vector3 waterOffset = Vector3.zero;
    public float waterGroundOffset = 1;
    public float waterWallOffset = 1;
    public float waterOffsetRate = 1;
    private float waterBobAmount = 0;
    public float maxWaterBobAmount = 1;
    public float waterBobRate = 1;
    public float waterBobDecayRate = 1;
    private float waterBobProgress = 0;
    public float waterBobStart = 0;

    //Dying
    private bool dying = false;
    /// <summary>
    /// Starts below zero so the first 0.2 of progress holds still before the arc and spin; at rate
    /// 0.5 per second that is 0.4 s.
    /// </summary>
    private float dieProgress = -0.2f;
    private float dieAnimRate = 0.5f;
    private float dieSpinRate = 20;
    private Vector3 dieStartPos = Vector3.zero;
    private float dieFlyHeight = 7;
    private Vector3 dieFlyDir = Vector3.zero;
    private float dieBlend = 0;

    //EventChannel
    public SingleFloat RunTurn;

    private Animator animControl;

    void Awake()
    {
        tr = transform;
        rb = GetComponent<Rigidbody>();
        characterControl = GetComponent<CharacterSimple>();

        // Heading starts from the body's facing so the first step does not swing the model around.
        targetForward = tr.forward;
        forwardAngle = Mathf.Atan2(targetForward.x, targetForward.z);

        // The holder is unparented so FixedUpdate can set its world pose each step without the
        // body's rotation carrying it. The holder must have at least one child for GetChild(0).
        if(characterHolder != null){
            rotPrev = characterHolder.rotation;
            characterHolder.parent = null;
            animControl = characterHolder.GetComponentInChildren<Animator>();
            holderChild = characterHolder.GetChild(0);
        }

        //Define the idle condition
        idleCondition = () => {
            // Idle only when nearly still (speed at most 1), grounded, and not crouching, spinning
            // or grappling.
            return rb.velocity.sqrMagnitude <= 1 && 
            !characterControl.crouching &&
            !characterControl.spinning &&
            !characterControl.grappling &&
            characterControl.grounded;
        };
    }

    void FixedUpdate () 
    {
        if(characterHolder == null || animControl == null) return;

        //Dying
        if(dying){
            // A spin armed while dying is discarded rather than resumed later.
            spinTime = 0;
            if(dying && dieProgress >= 0){
                // Spins about the camera's back axis, so the model turns in the screen plane;
                // StartDying randomizes the sign.
                characterHolder.Rotate(CameraSimple.camRot * Vector3.back, dieSpinRate * 10 * Time.fixedDeltaTime);
                // After the arc ends the model sinks along its own down axis (Translate defaults
                // to local space), and the sink rate grows by 1 per second up to 2.
                if(dieProgress >= 1){
                    characterHolder.Translate(Vector3.down * dieAnimRate * 20 * Time.fixedDeltaTime);
                    dieAnimRate = Mathf.Min(dieAnimRate + Time.fixedDeltaTime, 2);
                }
            }
            // Layer 3 is shared by idle and death; the larger weight wins.
            animControl.SetLayerWeight(3, Mathf.Max(dieBlend, idleBlend));
        }
        //Running
        else{
                
            //SLOPE (BALANCE ANIMATIONS)
            float rbSpeed = characterControl.flatVel.magnitude;
            // Target is (speed / initialMaxSpeed)^5, so it matters only near top speed: half speed
            // gives about 0.03, full speed gives 1. With no input the rate is quadrupled so the
            // blend falls back faster.
            slopeBlend = Mathf.Lerp(slopeBlend, Mathf.Pow(rbSpeed / characterControl.initialMaxSpeed, 5), 
            (characterControl.moveInputFinal.sqrMagnitude > 0.001f ? slopeBlendRate : slopeBlendRate * 4) * Time.fixedDeltaTime);

            //TARGET ROTATION VECTOR
            characterHolder.position = tr.position + rb.velocity * Time.fixedDeltaTime;
            rotPrev = characterHolder.rotation;
            if(!characterControl.spinning){
                
                //Grappled: Look at grapple point
                if(characterControl.grappled){
                    targetForward = (characterControl.finalGrapplePoint - tr.position).normalized;
                }

                //In air
                else if(characterControl.wallGrounded && !characterControl.grounded){
                    // On a wall, forward is projected onto the plane of the wall's horizontal
                    // normal so the model faces along the wall. Facing straight into the wall
                    // makes the projection zero, so the fallback crosses the normal with the
                    // holder's up.
                    targetForward = Vector3.ProjectOnPlane(tr.forward, Vector3.ProjectOnPlane(characterControl.wallNormal, Vector3.up)).normalized;
                    if(targetForward.sqrMagnitude == 0){
                        targetForward = Vector3.Cross(characterControl.wallNormal, characterHolder.up).normalized;
                    }
                }
                else if(characterControl.grounded){
                    // Pitches the facing along the slope: y = -cos(angle between ground normal and
                    // forward). Flat ground gives 90° and y = 0; downhill gives an angle under 90°
                    // and a negative y. slopeBlend weights it, so this appears only near top
                    // speed.
                    targetForward = Vector3.Slerp(tr.forward, new Vector3(tr.forward.x, -Mathf.Cos(Vector3.Angle(characterControl.groundNormal, tr.forward) * Mathf.Deg2Rad), tr.forward.z).normalized, slopeBlend);
                }
                else{
                    targetForward = tr.forward;
                }

            }else{
                // While spinning, the horizontal part of the last target is kept and pitched about
                // the body's right axis by speed × spinTilt degrees.
                targetForward = Quaternion.AngleAxis(rbSpeed * spinTilt, tr.right) * new Vector3(targetForward.x, 0, targetForward.z).normalized;
            }

            //GROUND SINK
            if(characterControl.grounded){
                float shoeOffset = 0;
                // For each foot, the shoe-bottom depth along the ground normal is compared with
                // the ground point's depth. The largest positive excess lifts the model: body 1.0
                // above ground and sole 1.2 below the body gives 0.2. Starting at 0 means raised
                // feet never pull it down.
                for (int i = 0; i < footAnchors.Length; i++)
                {
                    float thisOffset = Vector3.Distance(Vector3.Project(tr.position, characterControl.groundNormal), Vector3.Project(footAnchors[i].position + (Vector3.down * shoeHeight), characterControl.groundNormal)) - Vector3.Distance(Vector3.Project(tr.position, characterControl.groundNormal), Vector3.Project(characterControl.groundPoint, characterControl.groundNormal));
                    if(thisOffset > shoeOffset)
                        shoeOffset = thisOffset;
                }
                // Steeper ground sinks the model by (1 - dot(normal, up)) × an offset that blends
                // toward the slide value as slideBlend rises; a 60° slope gives half the offset.
                anchorOffset = Vector3.Lerp(anchorOffset, Vector3.up * (shoeOffset - (1 - Vector3.Dot(characterControl.groundNormal, Vector3.up)) * Mathf.Lerp(groundDotOffset, groundDotOffsetSlide, slideBlend)), anchorOffsetSmoothing * Time.fixedDeltaTime);
            }
            else if(characterControl.wallGrounded && !characterControl.grounded){
                // On a wall the model's up eases toward world up projected onto the wall plane.
                tiltDir = Vector3.Slerp(tiltDir, Vector3.ProjectOnPlane(Vector3.up, characterControl.wallNormal).normalized, tiltSmoothness * Time.fixedDeltaTime);
                //Offset model from wall
                float offset = 0;
                for (int i = 0; i < footAnchors.Length; i++)
                {
                    float thisOffset = Vector3.Distance(Vector3.Project(tr.position, characterControl.wallNormal), Vector3.Project(footAnchors[i].position - (characterControl.wallNormal * shoeHeight), characterControl.wallNormal)) - Vector3.Distance(Vector3.Project(tr.position, characterControl.wallNormal), Vector3.Project(characterControl.wallPoint, characterControl.wallNormal));
                    if(thisOffset > offset)
                        offset = thisOffset;
                }
                // Only hands lying between the body and the wall are counted, since the direction
                // from hand to body must point along the wall normal.
                for (int i = 0; i < handAnchors.Length; i++)
                {
                    //Ignore anchors that point away from normal
                    if(Vector3.Dot((tr.position - handAnchors[i].position).normalized, characterControl.wallNormal) > 0){
                        float thisOffset = Vector3.Distance(Vector3.Project(tr.position, characterControl.wallNormal), Vector3.Project(handAnchors[i].position, characterControl.wallNormal)) - Vector3.Distance(Vector3.Project(tr.position, characterControl.wallNormal), Vector3.Project(characterControl.wallPoint, characterControl.wallNormal));
                        if(thisOffset > offset)
                            offset = thisOffset;
                    }
                }
                // Pushes the model out from the wall by the deepest foot or hand penetration.
                anchorOffset = Vector3.Lerp(anchorOffset, characterControl.wallNormal * offset, anchorOffsetSmoothing * Time.fixedDeltaTime);
            }
            else{
                anchorOffset = Vector3.Lerp(anchorOffset, Vector3.zero, anchorOffsetSmoothing * Time.fixedDeltaTime);
            }


            //WATER HEIGHT OFFSET            
            if(characterControl.inWater){
                // In water the model sinks down on ground and into the wall on a wall; airborne or
                // out of water, the offset eases back to zero.
                if(characterControl.grounded){
                    waterOffset = Vector3.Lerp(waterOffset, Vector3.down * waterGroundOffset, waterOffsetRate * Time.fixedDeltaTime);
                }
                else if(characterControl.wallGrounded && !characterControl.grounded){
                    waterOffset = Vector3.Lerp(waterOffset, characterControl.wallNormal * -waterWallOffset, waterOffsetRate * Time.fixedDeltaTime);
                }
                else{
                    waterOffset = Vector3.Lerp(waterOffset, Vector3.zero, waterOffsetRate * Time.fixedDeltaTime);
                }
            }
            else{
                waterOffset = Vector3.Lerp(waterOffset, Vector3.zero, waterOffsetRate * Time.fixedDeltaTime);
            }
            // The bob phase always advances, but only a nonzero waterOffset shows it. An amount of
            // 0.5 makes the offset swing between 0.5× and 1.5×, and the amount decays linearly to
            // 0.
            waterBobProgress += waterBobRate * Time.fixedDeltaTime;
            characterHolder.position += anchorOffset + waterOffset * (1 + waterBobAmount * Mathf.Sin(waterBobProgress));
            waterBobAmount = Mathf.Max(0, waterBobAmount - waterBobDecayRate * Time.fixedDeltaTime);


            //ROTATION Y
            float targetAngle = Mathf.Atan2(targetForward.x, targetForward.z);
            // Unwraps so the lerp takes the short way. From forwardAngle 3.0 to target -3.0 the
            // gap is 6.0 > PI, so forwardAngle becomes -3.283 and only 0.283 rad is crossed.
            if(forwardAngle - targetAngle > Mathf.PI)
                forwardAngle -= Mathf.PI * 2;
            else if(targetAngle - forwardAngle > Mathf.PI){
                forwardAngle += Mathf.PI * 2;
            }
            forwardAngle = Mathf.Lerp(forwardAngle, targetAngle, smoothRotateRate * Time.fixedDeltaTime);
						
            //ROTATION X
			upAngle = Mathf.Lerp(upAngle, targetForward.y, smoothRotateRate * Time.fixedDeltaTime);

            //Convert angle to vector
            Vector3 finalForward = new Vector3(Mathf.Sin(forwardAngle), upAngle, Mathf.Cos(forwardAngle)).normalized;
            // Uses tiltDir from the previous step; the new lean is computed below, after this
            // rotation is known.
            characterHolder.rotation = Quaternion.LookRotation(finalForward, tiltDir);
            
            //Tilt
            rotSpeed = Mathf.Lerp(rotSpeed, Vector3.Angle(characterHolder.forward, rotPrev * Vector3.forward) * -Mathf.Sign(Vector3.Cross(characterHolder.forward, rotPrev * Vector3.forward).y) * tiltAmount * (characterControl.grounded ? 1 : 0), tiltSmoothness * Time.fixedDeltaTime);
            
            // Lean grows with both turn rate and speed: tiltAngle 30, rotSpeed 0.5 and
            // normalizedSpeed 1 give about 0.26 rad (15°).
            float zAngle = tiltAngle * Mathf.Deg2Rad * rotSpeed * characterControl.normalizedSpeed;
            // The heading with world up, so the sideways lean is applied in the model's own frame.
            var yRot = Quaternion.LookRotation(characterHolder.forward, Vector3.up);
            if(characterControl.grounded)
                tiltDir = yRot * new Vector3(Mathf.Sin(zAngle), Mathf.Cos(zAngle), 0);
            else if(!characterControl.wallGrounded){
                tiltDir = Vector3.Slerp(tiltDir, Vector3.up, tiltSmoothness * Time.fixedDeltaTime);
            }
            

            //STATES
            crouchBlend = Mathf.Lerp(crouchBlend, characterControl.crouching ? 1 : 0, crouchBlendRate * Time.fixedDeltaTime);
            animControl.SetFloat("CrouchBlend", crouchBlend);

            //State stuff
            animControl.SetBool("Grounded", characterControl.grounded);
            animControl.SetFloat("MoveInput", characterControl.moveInputFinal.magnitude);
            animControl.SetBool("Crouching", characterControl.crouching);

            //MOVEMENT BLEND
            moveBlend = Mathf.Lerp(moveBlend, characterControl.moveInputFinal.magnitude, moveBlendRate * Time.fixedDeltaTime);
            animControl.SetFloat("MoveBlend", moveBlend);

            //SLIDE             
            if(sliding || characterControl.dashTime > 0){
                // Fires with the blend value from before this step's update.
                SlideEvent.Invoke(slideBlend);
            }
            if(characterControl.dashTime > 0){
                slideBlend = Mathf.Lerp(slideBlend, 1 , slideBlendRate * Time.fixedDeltaTime);
            }else{
                // Target is the clamped speed fraction between slideSpeedMin and slideSpeedMax
                // raised to the 10th power. With 10..20, speed 15 gives about 0.001 and speed 19
                // about 0.35.
                slideBlend = Mathf.Lerp(slideBlend, Mathf.Pow(Mathf.Clamp01((rbSpeed - slideSpeedMin) / (slideSpeedMax - slideSpeedMin)), 10) , slideBlendRate * Time.fixedDeltaTime);
            }
            animControl.SetFloat("SlideBlend", slideBlend);

            // Walk animation never plays slower than normal speed; above that it follows the speed
            // ratio up to maxWalkAnimSpeed.
            animControl.SetFloat("WalkAnimSpeed", Mathf.Clamp(rbSpeed / characterControl.initialMaxSpeed, 1, maxWalkAnimSpeed));
            animControl.SetFloat("CrouchWalkSpeed", characterControl.moveInputFinal.magnitude);
            
            //Fall
            animControl.SetFloat("FallBlend", Mathf.Clamp01(fallBlendOffset - rb.velocity.y * fallBlendFactor));

            //Wallrun
            animControl.SetBool("WallGrounded", characterControl.wallGrounded && !characterControl.grounded);

            // Centred at 0.5 and pushed toward 0 or 1 by which side the wall is on, more strongly
            // at speed. A wall fully to one side at speed 10 with factor 0.1 gives 0.5 ± 1.1,
            // which clamps to 0 or 1.
            float wallRunBlend = 0.5f + Vector3.Dot(characterHolder.right, characterControl.wallNormal) * (0.1f + rbSpeed * wallRunSpeedFactor);
            animControl.SetFloat("WallRunBlend", Mathf.Clamp01(wallRunBlend));

            //Dive/dash/spin
            animControl.SetBool("Diving", characterControl.diving);
            animControl.SetBool("Dashing", characterControl.dashTime > 0 );

            //Spin
            animControl.SetBool("Spinning", characterControl.spinning);
            if(holderChild != null){
                if(spinTime > 0){
                    spinTime = Mathf.Max(0, spinTime - Time.fixedDeltaTime);
                    // The child winds from the full turn count back to 0 as spinTime runs down;
                    // with decay power 1, halfway through the time half the turns remain. The
                    // child looks along local up with its up hint circling the horizontal plane.
                    spinRadians = Mathf.Lerp(0, spinRotations * Mathf.PI * 2, Mathf.Pow(spinTime / (characterControl.props.spinDuration + spinEndLag), spinDecayPower));
                    holderChild.localRotation = Quaternion.LookRotation(Vector3.up, new Vector3(Mathf.Sin(-spinRadians), 0, Mathf.Cos(-spinRadians)));
                }
            }

            //Hunch
            hunchTime = Mathf.Max(0, hunchTime - hunchRate * Time.fixedDeltaTime);
            // A hunchStart past PI makes sin negative, which the clamp turns into weight 0.
            animControl.SetLayerWeight(1, Mathf.Clamp01(Mathf.Sin(hunchTime) * hunchAmount));
            
            //Grapple
            animControl.SetBool("Grappled", characterControl.grappled);
            if(characterControl.grappling){
                // Reach rises to full in 0.02 s and falls in 0.1 s.
                grappleReach = Mathf.Clamp01(grappleReach + 50 * Time.fixedDeltaTime);
            }else{
                grappleReach = Mathf.Clamp01(grappleReach - 10 * Time.fixedDeltaTime);
            }
            animControl.SetLayerWeight(2, grappleReach);

            //Breathe
            if(characterControl.moveInputFinal.sqrMagnitude > 0.001f || !characterControl.grounded || characterControl.spinning){
                float newAmount = characterControl.grounded && !characterControl.spinning ? characterControl.moveInputFinal.magnitude : 1;
                float topAmount = Mathf.Max(breatheAmount, idleBreatheAmount + newAmount);
                breatheAmount = Mathf.Min(1, topAmount, breatheAmount + breatheIncreaseRate * 2 * Time.fixedDeltaTime);
            }else{
                breatheAmount = Mathf.Max(idleBreatheAmount , breatheAmount - breatheDecreaseRate * Time.fixedDeltaTime);
            }
            animControl.SetFloat("BreatheBlend", breatheAmount);

            //Idle
            if(idleCondition()){
                if(!idling)
                    idleTime += Time.fixedDeltaTime;
            }else{
                idleTime = 0;
                if(idling)
                    StopIdle();
            }
            if(!idling && idleCondition() && idleTime > chosenIdleInterval)
                StartIdle(Random.Range(0, idleClipCount));
            // Weight ramps at 10 per second, reaching full in 0.1 s.
            idleBlend = idling ? Mathf.Min(idleBlend + Time.fixedDeltaTime * 10, 1) : Mathf.Max(idleBlend - Time.fixedDeltaTime * 10, 0);
            animControl.SetLayerWeight(3, Mathf.Max(dieBlend, idleBlend));
        }
    }

    /// <summary>
    /// LateUpdate runs after the Animator has posed the skeleton, so the head turn is multiplied on
    /// top of this frame's pose. Example: headTurnAmount 100 × rotSpeed 0.2 = 20°, limited to
    /// ±maxHeadTurn.
    /// </summary>
    void LateUpdate(){
        if(!dying){
            //HEAD TURN
            head.localRotation *= Quaternion.AngleAxis(Mathf.Clamp(headTurnAmount * rotSpeed, -maxHeadTurn, maxHeadTurn), Vector3.left);

            //EventChannel
            RunTurn.Invoke(rotSpeed);
        }
    }

    public Transform head;
    public void TriggerJump(){
        animControl.SetTrigger("Jump");
    }
    /// <summary>
    /// landVel is negative when falling. A new hunch starts only when the previous one is nearly
    /// over. Its strength is -landVel / hunchSpeedLimit, so landing at -5 with limit 10 gives 0.5.
    /// The diving override sits inside that check, so it reaches the water bob only when a new
    /// hunch starts.
    /// </summary>
    public void TriggerLand(float landVel, bool diving){
        if(hunchTime < 0.1f){
            hunchTime = hunchStart;
            if(diving)
                landVel = -hunchSpeedLimit;
            hunchAmount = Mathf.Clamp01(-landVel / hunchSpeedLimit);
        }
        StartWaterBob(Mathf.Clamp01(-landVel / hunchSpeedLimit));
    }
    public void StartDash(){
        if(!characterControl.crouching){
            animControl.SetTrigger("DashStart");
        }
    }
    public void StartSpin(){
        // Arms the countdown that FixedUpdate uses to unwind the spin child.
        spinTime = characterControl.props.spinDuration + spinEndLag;
    }
    public void StartGrapple(Vector3 dir){
        // Converts the launch direction to holder space; local x (sideways) and z (forward) feed
        // the two parameters and vertical is dropped.
        var dirL = characterHolder.InverseTransformDirection(dir);
        animControl.SetFloat("GrappleLaunchDirX", dirL.x);
        animControl.SetFloat("GrappleLaunchDirY", dirL.z);
        animControl.SetTrigger("GrappleLaunch");
    }
    public void StartDying(){
        dieProgress = -0.2f;
        dieAnimRate = 0.5f;
        dieBlend = 0;
        // Random sideways drift along the camera's right of up to 6 units, plus 5 down.
        dieFlyDir = CameraSimple.camRot * Vector3.right * Random.Range(-6f, 6f) + (Vector3.down * 5);
        dying = true;
        dieStartPos = characterHolder.position;
        // The sign flip persists across deaths because dieSpinRate is not reset.
        if(Random.value > 0.5f) dieSpinRate *= -1;
        animControl.SetBool("Dead", true);
        StartCoroutine(DieAnim());
    }
    /// <summary>
    /// Turns the model to face the camera, then steps once per fixed update. The position follows
    /// start + flyDir × progress + up × dieFlyHeight × sin(progress × PI), peaking 7 up at progress
    /// 0.5. Progress runs from 0 to 1 in 2 s at rate 0.5, and dieBlend ramps in during the delay.
    /// </summary>
    IEnumerator DieAnim(){
        characterHolder.rotation = Quaternion.LookRotation(CameraSimple.camRot * Vector3.back, CameraSimple.camRot * Vector3.up);
        if(holderChild != null) holderChild.localRotation = Quaternion.LookRotation(Vector3.up, Vector3.forward);
        while(dieProgress < 1){
            dieBlend = Mathf.Min(dieBlend + Time.fixedDeltaTime * 10, 1);
            if(dieProgress >= 0){
                characterHolder.position = dieStartPos + dieFlyDir * dieProgress + Vector3.up * dieFlyHeight * Mathf.Sin(dieProgress * Mathf.PI);
            }
            dieProgress += Time.fixedDeltaTime * dieAnimRate;
            yield return new WaitForFixedUpdate();
        }
    }
    public void GetHurt(){
        animControl.SetTrigger("Hurt");
    }
    void StartIdle(int index){
        idling = true;
        // Cleared so the next stop chooses a fresh wait before another clip.
        chosenIdleInterval = -1;
        animControl.SetInteger("IdleIndex", index);
        animControl.SetTrigger("StartIdle");
        
    }
    void StopIdle(){
        idling = false;
        if(chosenIdleInterval < 0)
            chosenIdleInterval = minIdleTime + (maxIdleTime - minIdleTime) * Random.value;
        
        animControl.SetTrigger("StopIdle");
        
    }
    /// <summary>
    /// Ends idling and resets the timer without firing the StopIdle trigger.
    /// </summary>
    public void IdleAnimationEnd(){
        idling = false;
        idleTime = 0;
        if(chosenIdleInterval < 0)
            chosenIdleInterval = minIdleTime + (maxIdleTime - minIdleTime) * Random.value;
    }

    /// <summary>
    /// Stops DieAnim and clears death and idle blends; dieProgress is reset only by StartDying, and
    /// FixedUpdate rewrites the holder rotation on its next step.
    /// </summary>
    public void Reset(){
        StopAllCoroutines();
        dying = false;
        animControl.SetBool("Dead", false);
        dieBlend = 0;
        idleBlend = 0;
        characterHolder.rotation = Quaternion.identity;
    }

    void StartWaterBob(float amount){
        // amount is in 0..1 and scales maxWaterBobAmount; the phase restarts at waterBobStart.
        waterBobAmount = maxWaterBobAmount * amount;
        waterBobProgress = waterBobStart;

    }
    void OnDrawGizmos(){
        if(characterHolder != null){
            DrawChildren(characterHolder);
        }
    }
    /// <summary>
    /// Recursively draws every transform under the holder: a yellow sphere, plus 0.1-long red,
    /// green and blue rays for right, up and forward.
    /// </summary>
    void DrawChildren(Transform t){
        Gizmos.color = new Color(1,1,0,.5f);
        Gizmos.DrawWireSphere(t.position, 0.02f);
        Gizmos.color = new Color(1,0,0,.5f);
        Gizmos.DrawRay(t.position, t.right * 0.1f);
        Gizmos.color = new Color(0,1,0,.5f);
        Gizmos.DrawRay(t.position, t.up * 0.1f);
        Gizmos.color = new Color(0,0,1,.5f);
        Gizmos.DrawRay(t.position, t.forward * 0.1f);
        if(t.childCount > 0){
            for (int i = 0; i < t.childCount; i++)
            {
                DrawChildren(t.GetChild(i));
            }
        }
    }
}
