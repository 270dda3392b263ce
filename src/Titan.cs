/*
 * Walks a rigidbody creature on a set of procedural legs. Each physics step, every leg raycasts
 * for ground, advances its step cycle and moves its visual foot. A grounded leg then pushes the
 * body up at the leg's cast origin with a spring force that is stronger the closer the ground is,
 * damped by that point's vertical speed.
 */
using UnityEngine;

public class Titan: MonoBehaviour
{
    Transform tr;

    Rigidbody rb;

    public float stepSpeed = 1;

    public TitanLeg[] legs;

    public LayerMask groundMask;

    public float legForce = 1;

    public float legForceDampening;

    void Awake()
    {
        tr = transform;

        rb = GetComponent<Rigidbody>();

        if (legs.Length > 0)
        {
            for (int t = 0; t < legs.Length; t++)
            {
                // Legs are plain serialized objects, so each is given the body transform to work
                // in.
                legs[t].root = tr;
            }
        }
    }

    void FixedUpdate()
    {
        if (legs.Length > 0)
        {
            for (int t = 0; t < legs.Length; t++)
            {
                legs[t].DoCast(groundMask);
                legs[t].IncrementStep(stepSpeed * Time.fixedDeltaTime);
                legs[t].PositionLeg();

                if (legs[t].grounded)
                {
                    Vector3 worldPos = tr.TransformPoint(legs[t].origin);
                    float footVel = tr.InverseTransformDirection(rb.GetPointVelocity(worldPos)).y;
                    // 1 when the ground is at the ray start and 0 at full cast length; a hit a
                    // quarter of the way gives 0.75.
                    float upright = 1 - legs[t].groundHit.distance / legs[t].castDir.magnitude;
                    // Acceleration mode ignores mass; the damping term subtracts local vertical
                    // point velocity so the body does not bounce.
                    rb.AddForceAtPosition(tr.up * (legForce * upright - footVel * legForceDampening), tr.TransformPoint(legs[t].origin), ForceMode.Acceleration);
                }
            }
        }
    }

    /// <summary>
    /// Refreshes every leg's ground hit without stepping or applying force.
    /// </summary>
    void GroundCheck()
    {
        if (legs.Length > 0)
        {
            for (int t = 0; t < legs.Length; t++)
            {
                legs[t].DoCast(groundMask);
            }
        }
    }

    void OnDrawGizmos()
    {
        if (legs.Length > 0)
        {
            for (int t = 0; t < legs.Length; t++)
            {
                if (legs[t].root == null)
                {
                    // Awake does not run in edit mode, so the root is set here to draw gizmos.
                    legs[t].root = transform;
                }

                legs[t].Draw();
            }
        }
    }
}
