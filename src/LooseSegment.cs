/*
 * One link of a trailing chain that follows its original parent in world space and turns toward
 * its motion. Initialize records the link's local offset and unparents it, so UpdateMotion must
 * place it each physics step. Each step computes velocity and acceleration from positions, pushes
 * the link away from the character horizontally, and eases the rotation toward a target built from
 * motion and the character's facing. It must be called from FixedUpdate, since all rates use
 * fixedDeltaTime.
 */
using UnityEngine;

[System.Serializable]
public class LooseSegment
{
    public Transform transform;

    protected float normalizedIndex = 1;

    protected bool isBase = false;

    protected Vector3 localStart = Vector3.zero;

    protected Transform parent;

    protected Vector3 velocity = Vector3.zero;

    protected Vector3 velPrev = Vector3.zero;

    protected Vector3 accel = Vector3.zero;

    protected Quaternion rotVel = Quaternion.identity;

    protected Vector3 prevPos = Vector3.zero;

    protected Transform character;

    protected Quaternion targetRot = Quaternion.identity;

    protected Vector3 angularVel = Vector3.zero;

    public float rotationDirRate = 1;

    public float angularVelSmoothing = 1;

    public float rotationRate = 1;

    public float velocityFactor = 0.1f;

    public float downLookAmount = 1;

    public float backLookAmount = 1;

    public float stretch = 0;

    /// <summary>
    /// Starts at infinity, which takes the snap branch in UpdateMotion; the eased follow runs only
    /// once this is set below 1/fixedDeltaTime.
    /// </summary>
    protected float lerpSpeed = Mathf.Infinity;

    public float charCollideRadius = 0;

    public float collideAvoidForce = 0;

    public virtual void Initialize(bool first, float index, Transform root)
    {
        isBase = first;

        normalizedIndex = index;

        character = root;

        parent = transform.parent;
        localStart = transform.localPosition;
        // Unparented so the link is no longer moved by its parent's transform; parent and
        // localStart are used to place it by hand.
        transform.parent = null;
    }

    public virtual void UpdateMotion()
    {
        // Target point is the link's original offset from its parent, pushed along the parent's
        // local left by stretch.
        Vector3 targetPos = parent.TransformPoint(localStart + Vector3.left * stretch);

        if (lerpSpeed < 1 / Time.fixedDeltaTime && !isBase)
        {
            transform.position = Vector3.Lerp(transform.position, targetPos, Mathf.Max(50, lerpSpeed) * Time.fixedDeltaTime);
            lerpSpeed += 2;
        }
        else
        {
            transform.position = targetPos;
        }

        velPrev = velocity;
        // Velocity and acceleration come from finite differences over one physics step.
        velocity = (transform.position - prevPos) / Time.fixedDeltaTime;
        accel = (velocity - velPrev) / Time.fixedDeltaTime;
        prevPos = transform.position;

        //character collide avoidance
        Vector3 avoid = Vector3.zero;
        Vector3 noY = new Vector3(transform.position.x, 0, transform.position.z);
        Vector3 charNoY = new Vector3(character.position.x, 0, character.position.z);
        float distToChar = Vector3.Distance(noY, charNoY);
        if (distToChar < charCollideRadius)
        {
            // Push grows linearly toward the center; at half of charCollideRadius it is half of
            // collideAvoidForce times the horizontal offset.
            avoid = (noY - charNoY) * collideAvoidForce * (1 - distToChar / charCollideRadius);
        }

        Vector3 dir = Vector3.Lerp(velocity.normalized, accel.normalized, 0.5f) * velocity.magnitude - avoid;

        Vector3 fwd = -character.forward;
        Vector3 up = Vector3.up;

        Vector3 upDir, fwdDir;

        Vector3 dirNoY = new Vector3(dir.x, 0, dir.z);
        // Squared horizontal speed blends the up axis from behind the character to world up; at
        // speed 1 or more it is fully up.
        dirNoY = Vector3.Lerp(fwd, up, dirNoY.sqrMagnitude);

        upDir = dirNoY.normalized;
        fwdDir = Vector3.Lerp(-character.forward * backLookAmount, Vector3.down, downLookAmount);
        targetRot = Quaternion.Lerp(targetRot, HairControl.HairLook(Quaternion.LookRotation(Vector3.Lerp(fwdDir, -dir.normalized, dir.magnitude * velocityFactor), upDir), isBase), rotationDirRate * Time.fixedDeltaTime);
        rotVel = Quaternion.Inverse(transform.rotation) * targetRot;
        // Turns the rotation still needed into a per-step rate and smooths it, then Rotate applies
        // it as Euler angles in local space.
        angularVel = Vector3.Lerp(angularVel, new Vector3(rotVel.x, rotVel.y, rotVel.z) * rotVel.w / Time.fixedDeltaTime, angularVelSmoothing * Time.fixedDeltaTime);
        transform.Rotate(angularVel * rotationRate);
    }
}
