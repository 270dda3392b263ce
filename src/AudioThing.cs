/*
 * Starts the attached AudioSource's clip playback from a random point within its length.
 */
using UnityEngine;

public class AudioThing : MonoBehaviour
{
    void Awake()
    {
        GetComponent<AudioSource>().time = Random.Range(0f, GetComponent<AudioSource>().clip.length);
    }
}
