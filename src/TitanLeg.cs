/*
 * One procedural leg driven by Titan. DoCast raycasts from origin along castDir in root space and
 * records the hit, so PositionLeg can place the foot there or at the cast end. The foot traces an
 * ellipse set by stepForwardDir and stepUpDir as stepProgress cycles, and is turned to face
 * rootPoint on the body. While grounded, the leg's own collider ignores the collider it stands on.
 */
using System;
using UnityEngine;

[Serializable]
public class TitanLeg
{
    [NonSerialized]
    public Transform root;

    public Transform tr;

    Collider col;

    public Vector3 origin;

    /// <summary>
    /// Ray direction and length in root space; its magnitude is the cast distance.
    /// </summary>
    public Vector3 castDir;

    /// <summary>
    /// Point on the leg, in its own local space, that lands on the foot target.
    /// </summary>
    public Vector3 localOrigin;

    public Vector3 rootPoint;

    public Vector3 localForward = Vector3.forward;

    public Vector3 localUp = Vector3.up;

    public Vector3 stepForwardDir;

    public Vector3 stepUpDir;

    public float stepOffset;

    float stepProgress = 0;

    [NonSerialized]
    public bool grounded = false;

    [NonSerialized]
    public RaycastHit groundHit = new RaycastHit();

    Collider ignoreCol;

    public void PositionLeg()
    {
        if (root != null && tr != null)
        {
            Vector3 groundPoint = grounded ? groundHit.point : root.TransformPoint(origin + castDir);
            // Lifts the foot 0 to 2 times stepUpDir while swinging it by ±stepForwardDir; at phase
            // 0 the foot is at its highest, at π it touches the ground point.
            Vector3 target = groundPoint + root.TransformDirection(stepForwardDir * Mathf.Sin(stepProgress + stepOffset) + stepUpDir * (1 + Mathf.Cos(stepProgress + stepOffset)));

            // Local offset is scaled by hand because TransformDirection ignores scale.
            Vector3 pos = target - tr.TransformDirection(Vector3.Scale(localOrigin, tr.localScale));
            tr.position = pos;

            Vector3 towardRoot = (root.TransformPoint(rootPoint) - pos).normalized;
            // Faces the foot toward the root attachment point, taking its up from the cross with
            // the body's forward.
            Quaternion footRot = Quaternion.LookRotation(towardRoot, Vector3.Cross(towardRoot, root.forward).normalized);
            // Remaps the leg's own forward and up axes onto that facing.
            tr.rotation = Quaternion.LookRotation(footRot * localForward, footRot * localUp);
        }
    }

    public void IncrementStep(float amount)
    {
        // Wraps the phase into 0 to 2π so it stays bounded.
        stepProgress = Mathf.Repeat(stepProgress + amount, Mathf.PI * 2);
    }

    public void DoCast(LayerMask mask)
    {
        if (root != null)
        {
            // Cleared first so a miss leaves no stale hit data.
            groundHit = new RaycastHit();
            grounded = Physics.Raycast(root.TransformPoint(origin), root.TransformDirection(castDir), out groundHit, castDir.magnitude, mask, QueryTriggerInteraction.Ignore);

            if (grounded)
            {
                IgnoreCollision(groundHit.collider);
            }
            else
            {
                IgnoreCollision(null);
            }
        }
    }

    void IgnoreCollision(Collider newIgnoreCol)
    {
        if (tr != null)
        {
            if (col == null)
            {
                col = tr.GetComponent<Collider>();
            }

            if (col != null)
            {
                if (ignoreCol != null)
                {
                    // Re-enables collision with the previous ground before switching, so only one
                    // collider is ignored at a time; null restores all.
                    Physics.IgnoreCollision(col, ignoreCol, false);
                }

                ignoreCol = newIgnoreCol;

                if (ignoreCol != null)
                {
                    Physics.IgnoreCollision(col, ignoreCol, true);
                }
            }
        }
    }

    public void Draw()
    {
        if (root != null)
        {
            if (tr != null)
            {
                Gizmos.color = Color.green;
                Gizmos.DrawWireSphere(tr.TransformPoint(localOrigin), 0.1f);

                Gizmos.color = Color.magenta;
                Gizmos.DrawWireSphere(root.TransformPoint(rootPoint), 0.1f);
            }

            Gizmos.color = Color.red;
            Vector3 end = root.TransformPoint(origin + castDir);
            Gizmos.DrawLine(root.TransformPoint(origin), end);

            Gizmos.color = Color.yellow;
            float resolution = 0.2f;
            // Draws the step path in 0.2 radian chords, about 32 segments per cycle.
            for (float progress = 0; progress < Mathf.PI * 2; progress += resolution)
            {
                Gizmos.DrawLine(end + root.TransformDirection(stepForwardDir * Mathf.Sin(progress) + stepUpDir * (1 + Mathf.Cos(progress))), end + root.TransformDirection(stepForwardDir * Mathf.Sin(progress + resolution) + stepUpDir * (1 + Mathf.Cos(progress + resolution))));
            }
        }
    }
}
