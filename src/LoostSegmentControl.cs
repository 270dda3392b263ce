/*
 * Initializes each serialized loose segment with its position along the chain and the root
 * transform, then advances all of them every physics step.
 */
using UnityEngine;

public class LoostSegmentControl : MonoBehaviour
{
    Transform tr;

    public LooseSegment[] segments;

    void Awake()
    {
        tr = transform;

        for (int i = 0; i < segments.Length; i++)
        {
            // Only the first segment is the base; indices run evenly from 0 to 1, so 5 segments
            // get 0, 0.25, 0.5, 0.75 and 1.
            segments[i].Initialize(i == 0, i * 1f / ((segments.Length - 1) * 1f), tr.root);
        }
    }

    void FixedUpdate()
    {
        for (int i = 0; i < segments.Length; i++)
        {
            // Segments update in array order each physics step.
            segments[i].UpdateMotion();
        }
    }
}
