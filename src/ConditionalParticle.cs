using UnityEngine;

/// <summary>
/// Plays its particle system while the condition holds and stops it when it does not; a missing
/// system is skipped.
/// </summary>
[System.Serializable]
public class ConditionalParticle
{
    public ParticleSystem particles;
    [System.NonSerialized]
    public System.Func<bool> condition;

    public void Update()
    {
        if (particles == null)
        {
            return;
        }
        if (condition())
        {
            if (!particles.isEmitting)
            {
                particles.Play();
            }
        }
        else if (particles.isEmitting)
        {
            particles.Stop();
        }
    }
}
