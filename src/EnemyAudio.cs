/*
 * Plays enemy sounds: a spawn sound switched each frame by the enemy's spawning state, and
 * one-shot clips through a shared AudioSource, picked by index, by clip, or at random from the
 * break clips.
 */
using UnityEngine;

public class EnemyAudio : MonoBehaviour
{

    Enemy e;

    public AudioClip[] oneShotClips;
    public AudioSource oneShotSource;
    public AudioClip[] breakClips;

    public ConditionalSound spawnSnd;


    void Awake()
    {
        e = GetComponent<Enemy>();
        spawnSnd.condition = () => e.isSpawning;
        // Starts at a random point in the clip.
        spawnSnd.snd.time = Random.Range(0f, spawnSnd.snd.clip.length);
    }

    void Update()
    {
        spawnSnd.Update();
    }

    public void PlayOneShotSound(int index)
    {
        // Indexes outside the array are ignored.
        if (index >= 0 && index < oneShotClips.Length)
        {
            PlayOneShotSound(oneShotClips[index], 1f);
        }
    }

    public void PlayOneShotSound(AudioClip clip, float volume)
    {
        PlayOneShotSound(clip, volume, 1f);
    }

    public void PlayOneShotSound(AudioClip clip, float volume, float pitch)
    {
        if (oneShotSource != null)
        {
            // The pitch stays on the shared source for later one-shots.
            oneShotSource.pitch = pitch;
            oneShotSource.PlayOneShot(clip, volume);
        }
    }

    public void PlayBreakSound()
    {
        // Random.Range with integers excludes the upper bound, so any break clip can be picked.
        PlayOneShotSound(breakClips[Random.Range(0, breakClips.Length)], 1f);
    }

}
