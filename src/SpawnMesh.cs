/*
 * Chooses spread-out spawn points on an attached mesh and tracks the enemies spawned for it.
 * CalculatePoints picks random mesh vertices that keep a minimum spacing, drops any that could
 * not, converts the rest to world space and sets center to their average. Its MeshFilter is read
 * in Awake, and without one CalculatePoints does nothing and spawnPoints stays null.
 * EnemiesDefeated reports whether any tracked enemy is still active, and the containment flags are
 * written by the spawning code each frame.
 */
using UnityEngine;

public class SpawnMesh: MonoBehaviour
{
    MeshFilter mf;

    public float pointRadius = 0.5f;

    public int pointCount = 1;

    [System.NonSerialized]
    public Vector3[] spawnPoints;

    [System.NonSerialized]
    public Vector3 center = Vector3.zero;

    public Enemy.EnemyType[] enemies;

    public int maxActiveEnemies = 1;

    public System.Collections.Generic.List<GameObject> spawnedEnemies = new System.Collections.Generic.List<GameObject>();

    public float playerDetectRadius = 10;

    [System.NonSerialized]
    public bool containsPlayer = false;

    [System.NonSerialized]
    public bool didContainPlayer = false;

    void Awake()
    {
        mf = GetComponent<MeshFilter>();
        // Placeholder center until CalculatePoints replaces it with the mean of the spawn points.
        center = transform.position;
    }

    public void CalculatePoints()
    {
        if (mf != null)
        {
            if (pointCount > 0)
            {
                spawnPoints = new Vector3[pointCount];
                Vector3[] vertices = mf.sharedMesh.vertices;

                // The first point is always accepted, so at least one point is kept.
                spawnPoints[0] = vertices[Random.Range(0, vertices.Length)];

                System.Collections.Generic.List<int> badIndices = new System.Collections.Generic.List<int>();

                for (int i = 1; i < pointCount; i++)
                {
                    bool pass = false;

                    int tryCt = 0;

                    while (!pass)
                    {
                        tryCt++;
                        int index = Random.Range(0, vertices.Length);

                        bool outside = true;

                        for (int j = 0; j < i; j++)
                        {
                            // Squared spacing test, so with pointRadius 0.5 any vertex within 1
                            // unit (two radii) of an accepted point is rejected.
                            if ((spawnPoints[j] - vertices[index]).sqrMagnitude <= pointRadius * pointRadius * 4)
                            {
                                outside = false;
                                // Stops the inner loop at the first nearby point.
                                j = i;
                            }
                        }

                        // After as many tries as the mesh has vertices, the last vertex is taken
                        // anyway and its index marked bad, so the loop always ends.
                        if (outside || tryCt >= vertices.Length)
                        {
                            spawnPoints[i] = vertices[index];
                            pass = true;

                            if (tryCt >= vertices.Length)
                            {
                                badIndices.Add(i);
                            }
                        }
                    }
                }

                System.Collections.Generic.List<Vector3> goodPoints = new System.Collections.Generic.List<Vector3>();
                center = Vector3.zero;

                for (int i = 0; i < spawnPoints.Length; i++)
                {
                    if (!badIndices.Contains(i))
                    {
                        // Only well-spaced points are kept, converted from mesh space to world
                        // space.
                        goodPoints.Add(transform.TransformPoint(spawnPoints[i]));
                        center += goodPoints[goodPoints.Count - 1];
                    }
                }

                spawnPoints = goodPoints.ToArray();

                if (spawnPoints.Length != 0)
                {
                    center /= spawnPoints.Length;
                }
            }
        }
    }

    public bool EnemiesDefeated()
    {
        // An empty list counts as defeated, so a mesh that has not yet spawned can spawn.
        if (spawnedEnemies.Count == 0)
        {
            return true;
        }
        else
        {
            for (int i = 0; i < spawnedEnemies.Count; i++)
            {
                // Defeated only when no tracked enemy's pool object is still active.
                if (spawnedEnemies[i].GetComponent<PoolObject>().active)
                {
                    return false;
                }
            }

            return true;
        }
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(center, pointRadius);

        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(center, playerDetectRadius);

        if (spawnPoints != null)
        {
            Gizmos.color = Color.red;
            for (int i = 0; i < spawnPoints.Length; i++)
            {
                Gizmos.DrawWireSphere(spawnPoints[i], pointRadius);
            }
        }
    }
}
