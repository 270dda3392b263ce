/*
 * Holds a mesh reference on an object that must also carry a LightProbeGroup.
 */
using UnityEngine;

[RequireComponent(typeof(LightProbeGroup))]
public class LightProbePlacer: MonoBehaviour
{
    public Mesh mesh;
}
