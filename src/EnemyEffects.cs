/*
 * Drives enemy particles: the spawn effect follows the enemy's spawning state each frame, and the
 * hit and landing systems are moved to a given world point and then played.
 */
using UnityEngine;

public class EnemyEffects : MonoBehaviour
{

    Enemy e;

    public ConditionalParticle spawnParticles;
    public ParticleSystem hitParticles;
    public ParticleSystem landParticles;

    void Awake()
    {
        e = GetComponent<Enemy>();
        spawnParticles.condition = () => e.isSpawning;
    }

    void Update()
    {
        spawnParticles.Update();
    }

    public void PlaceSpawnParticle(Vector3 pos)
    {
        // Only moves the spawn system; starting and stopping it follow the condition.
        if (spawnParticles.particles != null)
        {
            spawnParticles.particles.transform.position = pos;
        }
    }

    public void PlayHitParticle(Vector3 pos)
    {
        if (hitParticles != null)
        {
            hitParticles.transform.position = pos;
            hitParticles.Play(true);
        }
    }

    public void PlayLandParticle(Vector3 pos)
    {
        if (landParticles != null)
        {
            landParticles.transform.position = pos;
            // Resets the world rotation, so landing particles stay upright whatever the enemy's
            // tilt.
            landParticles.transform.rotation = Quaternion.identity;
            landParticles.Play();
        }
    }

}
