using UnityEngine;

/// <summary>
/// Keeps its source playing at maxVolume while the condition holds and stops it when it does not.
/// </summary>
[System.Serializable]
public class ConditionalSound
{
    public AudioSource snd;
    public float maxVolume = 1f;
    [System.NonSerialized]
    public System.Func<bool> condition;

    public void Update()
    {
        if (condition())
        {
            snd.volume = maxVolume;
            if (!snd.isPlaying)
            {
                snd.Play();
            }
        }
        else if (snd.isPlaying)
        {
            snd.Stop();
        }
    }
}
