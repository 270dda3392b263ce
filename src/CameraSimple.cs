/*
 * Third-person orbit camera that follows a target transform. Each physics step, FixedUpdate reads
 * zoom and look input and turns it into yaw and pitch angles, or eases those angles back during a
 * reset. It builds a look direction from them and runs CollisionCheck to pull the camera in front
 * of blocking geometry. It then places the camera behind a smoothed follow point and lifts it
 * upward. Update samples mouse look every frame into a field that FixedUpdate consumes, handles
 * restart and reset buttons, and publishes the rotation in camRot. While the target's
 * CharacterSimple reports dead, input is zeroed and the camera transform is left where it is.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class CameraSimple : MonoBehaviour
{
    /// <summary>
    /// Static, so any code can read the camera orientation through the class without a reference;
    /// Update copies tr.rotation into it each frame.
    /// </summary>
    public static Quaternion camRot = Quaternion.identity;

    /// <summary>
    /// Copied from targetControl.dead each FixedUpdate; it stays false when the target has no
    /// CharacterSimple.
    /// </summary>
    private bool targetDead = false;

    private Transform tr;
    public Transform target;
    private CharacterSimple targetControl;
    public LayerMask colMask;
    private SphereCollider tempCol;

    /// <summary>
    /// Written in Update and read in FixedUpdate; only the latest frame's value survives until the
    /// next physics step.
    /// </summary>
    private Vector2 lookInputMouse = Vector2.zero;
    public float mouseSensitivity = 1f;
    public float stickSensitivity = 1f;
    public float zoomSpeedMouse = 1f;
    public float zoomSpeedGamepad = 1f;
    /// <summary>
    /// lookDist is the user-chosen zoom, while finalLookDist is the distance actually used after
    /// collision limiting and smoothing.
    /// </summary>
    public float lookDist = 10f;
    private float startLookDist = 0f;
    public float minLookDist = 1f;
    public float minLookDistInput = 1f;
    public float maxLookDist = 10f;
    private float finalLookDist = 0f;
    public float distSmoothRate = 1f;

    public float lookSpeed = 1f;
    /// <summary>
    /// A 0 to 1 multiplier on gamepad look that ramps up while the stick is held and down when it
    /// is released; mouse input forces it to 1.
    /// </summary>
    private float lookRate = 0f;
    public float lookRateIncrease = 1f;
    public float lookRateDecrease = 1f;
    /// <summary>
    /// Yaw in radians measured as Atan2(x, z), so 0 faces +Z and PI/2 faces +X; a positive upLook
    /// tilts lookDir upward.
    /// </summary>
    private float flatLook = 0f;
    private float upLook = 0f;
    public float upLookStart = 0f;
    public float maxUpLook = 1.5393804f;
    public float maxDownLook = 1.5393804f;

    private Vector3 lookDir = Vector3.forward;

    private Vector3 smoothFollowPoint = Vector3.zero;
    public float smoothFollowRate = 1f;
    private Vector3 posPoint = Vector3.zero;

    private bool colliding = false;
    private bool collidingSoft = false;
    public float colRadius = 1f;
    public float colRadiusSoft = 1f;
    public int circleCasts = 8;
    public int castCircles = 2;

    private RaycastHit colHitSphere = new RaycastHit();
    private Vector3 colPoint = Vector3.zero;
    private Vector3 colNormal = Vector3.zero;

    public float groundHeightOffset = 0f;
    public float groundCheckDistance = 1f;
    public float heightOffsetSmoothRate = 1f;

    /// <summary>
    /// A value of -1 means no reset is running, and 0 to 1 is reset progress; look input is ignored
    /// until it returns to -1.
    /// </summary>
    private float resetProgress = 1f;
    public float resetRate = 1f;
    private float resetAngle = 0f;
    private float flatLookResetStart = 0f;
    private float upLookResetStart = 0f;
    private float lookDistResetStart = 0f;
    public float heightOffset = 0f;
    public float closeHeightOffset = 0f;
    public float closeHeightOffsetDist = 1f;

    /// <summary>
    /// Fixed buffers reused by non-allocating queries; a raycast here reports at most four hits.
    /// </summary>
    private RaycastHit[] castHits = new RaycastHit[4];
    private RaycastHit[] castHitsReverse = new RaycastHit[4];
    private RaycastHit emptyCast = new RaycastHit();
    private Collider[] overlappingCols = new Collider[4];



    void Awake()
    {
        tr = transform;
        flatLook = Mathf.Atan2(tr.forward.x, tr.forward.z);
        upLook = upLookStart;

        startLookDist = lookDist;
        finalLookDist = lookDist;

        // Fixed mode matches the camera being moved in FixedUpdate.
        GetComponent<AudioListener>().velocityUpdateMode = AudioVelocityUpdateMode.Fixed;

        if (target != null)
        {
            targetControl = target.GetComponent<CharacterSimple>();
            smoothFollowPoint = target.position;
            // The camera starts by easing from its own angles to behind the target.
            ResetCam();
        }
        tempCol = new GameObject("Temp Cam Col").AddComponent<SphereCollider>();
        tempCol.radius = colRadius;
    }

    void FixedUpdate()
    {
        if (target == null)
            return;

        if (targetControl != null)
        {
            targetDead = targetControl.dead;
        }


        float mouseZoomInput = (targetDead) ? 0f : InputSimple.GetCameraZoomInputMouse();
        float gamepadZoomInput = (targetDead) ? 0f : InputSimple.GetCameraZoomInputGamepad();

        float zoomInput = 0f;
        // The input source with the larger magnitude wins outright; the two are never summed.
        if (Mathf.Abs(gamepadZoomInput) > Mathf.Abs(mouseZoomInput))
        {
            zoomInput = gamepadZoomInput * zoomSpeedGamepad;
        }
        else
        {
            zoomInput = mouseZoomInput * zoomSpeedMouse;
        }


        // Positive zoom input shortens the distance; for example, input 2 with fixedDeltaTime 0.02
        // removes 0.04.
        lookDist = Mathf.Clamp(lookDist - (zoomInput*Time.fixedDeltaTime),minLookDistInput,maxLookDist);


        Vector2 lookInput = Vector2.zero;

        // Dividing by timeScale offsets the slower rate of physics steps in real time (timeScale
        // 0.5 doubles the input), and the 0.01 floor avoids dividing by zero while paused.
        Vector2 lookInputGamepad = (targetDead) ? Vector2.zero : (InputSimple.GetCameraInputStick()*stickSensitivity)/Mathf.Max(0.01f,Time.timeScale);

        if (lookInputMouse.sqrMagnitude > lookInputGamepad.sqrMagnitude)
        {
            lookInput = lookInputMouse;
            lookRate = 1f;
        }
        else
        {
            lookInput = lookInputGamepad;

            if (lookInput.sqrMagnitude > 0.001f)
            {
                lookRate = Mathf.Min(1f,lookRate + lookRateIncrease*Time.fixedDeltaTime);
            }
            else
            {
                lookRate = Mathf.Max(0f,lookRate - lookRateDecrease*Time.fixedDeltaTime);
            }
        }
        

        
        if (resetProgress >= 0f)
        {
            if (resetProgress >= 1f)
            {
                // On completion, the angles snap to their exact targets and progress becomes -1,
                // so normal look resumes next step.
                resetProgress = -1f;
                flatLook = resetAngle;
                upLook = upLookStart;
                lookDist = startLookDist;
            }
            else
            {
                resetProgress = Mathf.Clamp01(resetProgress + (resetRate*Time.fixedDeltaTime));

                // Quadratic ease-in-out: progress 0.25 gives 0.125, 0.5 gives 0.5, and 0.75 gives
                // 0.875.
                float resetMod = (resetProgress < 0.5f)? 2f*Mathf.Pow(resetProgress,2f) : 1f-(2f*Mathf.Pow(1f-resetProgress,2f));

                flatLook = Mathf.Lerp(flatLookResetStart,resetAngle,resetMod);
                upLook = Mathf.Lerp(upLookResetStart,upLookStart,resetMod);
                lookDist = Mathf.Lerp(lookDistResetStart,startLookDist,resetMod);
            }
        }
        else
        {
            // lookInput is scaled by lookSpeed and lookRate, then converted from degrees to
            // radians per step; Repeat keeps yaw in [0, 2π).
            flatLook = Mathf.Repeat(flatLook + ((lookInput.x*lookSpeed*lookRate)*Mathf.Deg2Rad),2f*Mathf.PI);
            upLook = Mathf.Clamp(upLook + ((lookInput.y*lookSpeed*lookRate)*Mathf.Deg2Rad),-maxDownLook,maxUpLook);
        }

        float cosUpLook = Mathf.Cos(upLook);
        // Spherical to Cartesian: flatLook 0 and upLook 0 give (0, 0, 1), and the result is unit
        // length.
        lookDir.Set(Mathf.Sin(flatLook)*cosUpLook,Mathf.Sin(upLook),Mathf.Cos(flatLook)*cosUpLook);

        if (!targetDead)
            tr.rotation = Quaternion.LookRotation(lookDir);


        // Runs before posPoint is recomputed, so the check uses the camera position from the
        // previous step.
        CollisionCheck();

        
        // The distance to the collision point, capped by the zoom distance; it is only used when
        // colliding.
        float idealDist = Mathf.Min(Vector3.Distance(target.position,colPoint),lookDist);
        if (colliding)
        {
            // Pulling in is applied at once, while moving back out is eased.
            if (idealDist < finalLookDist)
            {
                finalLookDist = Mathf.Clamp(idealDist,minLookDist,maxLookDist);
            }
            else
            {
                // The Lerp approaches exponentially: distSmoothRate 5 with a step of 0.02 closes
                // 10% of the remaining gap each step.
                finalLookDist = Mathf.Lerp(finalLookDist,Mathf.Clamp(idealDist,minLookDist,maxLookDist),distSmoothRate*Time.fixedDeltaTime);
            }
        }
        else
        {
            finalLookDist = Mathf.Lerp(finalLookDist,Mathf.Clamp(lookDist,minLookDist,maxLookDist),distSmoothRate*Time.fixedDeltaTime);
        }


        
        smoothFollowPoint = Vector3.Lerp(smoothFollowPoint,target.position,smoothFollowRate*Time.fixedDeltaTime);

        // Horizontal position tracks the target exactly; only the height lags through
        // smoothFollowPoint.
        posPoint = new Vector3(target.position.x,smoothFollowPoint.y,target.position.z) - (lookDir*finalLookDist);
        

        //Height adjust

        RaycastHit heightHit = new RaycastHit();
        
        Vector3 adjustCastDir = Vector3.up;
        // The lift is the larger of heightOffset and a close-range offset that fades with
        // distance; closeHeightOffset 2, closeHeightOffsetDist 3 and finalLookDist 6 give 2 × 0.5
        // = 1, and any distance of 3 or less gives the full 2.
        float adjustCastDist = Mathf.Max(heightOffset,closeHeightOffset*Mathf.Clamp01(closeHeightOffsetDist/finalLookDist));

        // If something is overhead within the lift, the lift shrinks to stay colRadius below it;
        // this goes negative, lowering the camera, when the hit is closer than colRadius.
        if (Physics.Raycast(posPoint + (lookDir*0.1f),adjustCastDir,out heightHit,adjustCastDist,colMask,QueryTriggerInteraction.Ignore))
        {
            adjustCastDist = heightHit.distance-colRadius;
        }


        Vector3 finalPoint = posPoint + (adjustCastDir*adjustCastDist);

        // While the target is dead, the camera stays frozen in its last pose even though the
        // values keep updating.
        if (!targetDead)
            tr.position = finalPoint;

    }

    void Update()
    {
        // Reloads the active scene by name.
        if (Input.GetButtonDown("Restart"))
        {
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }

        // Dividing by unscaledDeltaTime turns the per-frame mouse delta into a rate that does not
        // depend on frame rate or time scale.
        lookInputMouse = (targetDead)? Vector2.zero : InputSimple.GetCameraInputMouse()*mouseSensitivity/Time.unscaledDeltaTime;


        if (InputSimple.GetCamResetButtonDown() && target != null && !targetDead)
        {
            ResetCam();
        }

        camRot = tr.rotation;
    }

    private void ResetCam()
    {
        resetProgress = 0f;
        // Uses the same Atan2(x, z) convention as flatLook.
        resetAngle = Mathf.Atan2(target.forward.x,target.forward.z);


        // Picks the start angle that goes the short way round: flatLook 6.0 and target 0.2 give
        // start 6.0 − 2π ≈ −0.28, a turn of about 0.48 instead of 5.8; flatLook −3.0 and target
        // 3.0 give start −3.0 + 2π.
        if (Mathf.Abs(flatLook - resetAngle) > Mathf.PI)
        {
            flatLookResetStart = flatLook - Mathf.Sign(flatLook - resetAngle)*(Mathf.PI*2f);
        }
        else
        {
            flatLookResetStart = flatLook;    
        }
        
        // These become the Lerp start points in FixedUpdate.
        upLookResetStart = upLook;
        lookDistResetStart = lookDist;
    }

    /// <summary>
    /// Sphere-casts from the target toward the last camera position. A hit counts as a collision
    /// only when a reverse cast from the camera back to the target finds nothing. Otherwise it
    /// falls back to a raycast and takes the nearest non-convex MeshCollider hit other than the one
    /// the reverse cast struck. When nothing collides, colPoint keeps its previous value.
    /// </summary>
    private void CollisionCheck()
    {
        colHitSphere = new RaycastHit();        
        RaycastHit colHitCast = new RaycastHit();


        colliding = false;
        collidingSoft = false;

        Vector3 dir = (posPoint-target.position).normalized;
        Vector3 center = Vector3.zero; 
        Vector3 hitNormal = Vector3.zero;

        // Clears the buffers so that stale hits from earlier steps are not read.
        for (int i = 0; i < castHits.Length; i++)
        {
            castHits[i] = emptyCast;
        }
        for (int i = 0; i < castHitsReverse.Length; i++)
        {
            castHitsReverse[i] = emptyCast;
        }
        for (int i = 0; i < overlappingCols.Length; i++)
        {
            overlappingCols[i] = null;
        }



        bool castReverse = false;
        if (Physics.SphereCast(target.position,colRadius,dir,out colHitSphere,lookDist,colMask,QueryTriggerInteraction.Ignore))
        {
            // Its length is the camera-to-target span, so it only finds geometry between the two.
            castReverse = Physics.SphereCast(posPoint,colRadius,-dir,out colHitCast,Vector3.Distance(posPoint,target.position),colMask,QueryTriggerInteraction.Ignore);

            Debug.DrawRay(target.position,dir*lookDist,Color.black);
            Debug.DrawRay(target.position + (dir*colHitSphere.distance),-dir*colHitSphere.distance,Color.red);
            Debug.DrawLine(posPoint,colHitCast.point,Color.green);

            if (!castReverse)
            {
                center = colHitSphere.point;
                colNormal = colHitSphere.normal;
                colliding = true;
            }
        }
        
        if (!colliding & castReverse)
        {
            if (Physics.RaycastNonAlloc(target.position,dir,castHits,lookDist,colMask,QueryTriggerInteraction.Ignore) > 0)
            {
                float minDist = Mathf.Infinity;
                // Scans every slot for the smallest distance instead of relying on hit order;
                // cleared slots have a null collider and are skipped.
                for (int i = 0; i < castHits.Length; i++)
                {
                    if (castHits[i].collider != null && castHits[i].distance < minDist)
                    {
                        if (castHits[i].collider is MeshCollider && castHits[i].collider != colHitCast.collider)
                        {
                            MeshCollider hitCollider = (MeshCollider) castHits[i].collider;
                            if (!hitCollider.convex)
                            {
                                minDist = castHits[i].distance;
                                center = castHits[i].point;
                                colNormal = castHits[i].normal;
                                colliding = true;
                            }
                        }
                    }
                }
            }
        }


        if (colliding)
        {
            colPoint = center;

            Debug.DrawLine(posPoint,colPoint,Color.yellow);
        }

    }

    void OnDrawGizmos()
    {
        if (tr == null)
            tr = transform;


        Gizmos.color = new Color(0f,0f,1f,0.5f);
        // Shows the collision sphere at the computed camera position in the editor.
        Gizmos.DrawWireSphere(posPoint,colRadius);
    }
}
