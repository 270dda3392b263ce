using UnityEngine;

/// <summary>
/// Marks a character with hair; LooseSegment asks it which rotation a segment turns toward.
/// </summary>
public class HairControl : MonoBehaviour
{
    /// <summary>
    /// The rotation a segment turns toward: the look rotation it was given, for the base and the
    /// other segments alike.
    /// </summary>
    public static Quaternion HairLook(Quaternion look, bool isBase)
    {
        return look;
    }
}
