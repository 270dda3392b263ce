/*
 * Shared random helper returning a float from -1 to 1, both ends included.
 */
using UnityEngine;

public class F: MonoBehaviour
{
    public static float randomSignedNormalized
    {
        get
        {
            return Random.Range(-1f, 1f);
        }
    }
}
