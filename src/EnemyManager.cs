/*
 * Spawns pooled enemies at spawn meshes when the player enters their detection radius. Awake
 * prepares every pool with shared player info, records which enemy type each pool produces, and
 * has each mesh build its spawn points. Update compares each mesh's current and previous
 * containment flags so spawning happens once per entry, and only if that mesh's earlier wave is no
 * longer active. SetEnemyState switches spawning on or off, and turning it off despawns every
 * Enemy in the scene. Pool order matters: a type's integer value is used directly as an index into
 * the pool array.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class EnemyManager : MonoBehaviour
{
    CharacterSimple player;

    List<Enemy> enemies = new List<Enemy>();

    public GameObject[] enemyPrefabs;

    /// <summary>
    /// Every ObjectPool component on this object; index i here lines up with poolTypes[i].
    /// </summary>
    ObjectPool[] enemyPools;

    /// <summary>
    /// The enemy type each pool produces, read from the Enemy component on that pool's prefab.
    /// </summary>
    Enemy.EnemyType[] poolTypes;

    List<Enemy.EnemyType> currentSpawnTypes = new List<Enemy.EnemyType>();

    SpawnMesh[] meshes;

    bool enemiesOn = false;

    void Awake()
    {
        enemyPools = GetComponents<ObjectPool>();
        poolTypes = new Enemy.EnemyType[enemyPools.Length];
        
        meshes = FindObjectsOfType<SpawnMesh>();

		player = FindObjectOfType<CharacterSimple> ();

		if (player != null && enemyPools != null)
		{
			EnemyPoolInfo enemyInfo = new EnemyPoolInfo (player);

			for (int i = 0; i < enemyPools.Length; i++)
			{
				enemyPools[i].Initialize(enemyInfo);
                // Derives the pool's type from its prefab, so one mesh's type list can be matched
                // against the pools in Update.
                poolTypes[i] = Enemy.ComponentToType(enemyPools[i].prefab.GetComponent<Enemy>());
            }
		}

        if (meshes != null)
        {
            for (int i = 0; i < meshes.Length; i++)
            {
                meshes[i].CalculatePoints();
            }
        }

        // enemiesOn starts false, so this records the state as on without calling
        // DeactivateEnemies.
        SetEnemyState(true);
    }

    void Update()
    {
        if (enemiesOn && player != null && meshes != null && enemyPools != null)
        {
            if (meshes.Length > 0 && enemyPools.Length > 0)
            {
                for (int m = 0; m < meshes.Length; m++)
                {
                    SpawnMesh mesh = meshes[m];

                    // Keeps last frame's value so the entry test below fires only on the frame the
                    // player crosses into the radius.
                    mesh.didContainPlayer = mesh.containsPlayer;

                    // Compares squared distances to skip a square root; with playerDetectRadius 10
                    // the player counts as inside below 100 squared units from the mesh center.
                    if ((player.rb.position - mesh.center).sqrMagnitude < mesh.playerDetectRadius * mesh.playerDetectRadius)
                    {
                        mesh.containsPlayer = true;

                        if (mesh.containsPlayer && !mesh.didContainPlayer)
                        {
                            if (mesh.EnemiesDefeated())
                            {
                                // Rebuilt on each entry, holding only the types that both the mesh
                                // lists and some pool provides.
                                currentSpawnTypes.Clear();
                                mesh.spawnedEnemies.Clear();

                                for (int p = 0; p < poolTypes.Length; p++)
                                {
                                    if (mesh.enemies.Contains(poolTypes[p]))
                                    {
                                        currentSpawnTypes.Add(poolTypes[p]);
                                    }
                                }

                                // Copied to a list so a used point can be removed, which keeps two
                                // enemies of one wave off the same point.
                                List<Vector3> spawnPoints = mesh.spawnPoints.ToList();

                                for (int s = 0; s < mesh.maxActiveEnemies; s++)
                                {
                                    if (spawnPoints.Count > 0)
                                    {
                                        int pointIndex = Random.Range(0, spawnPoints.Count);
                                        // Picks a random allowed type, takes its pool by the
                                        // type's integer value, and spawns at a random remaining
                                        // point tied to this mesh.
                                        enemyPools[(int)currentSpawnTypes[Random.Range(0, currentSpawnTypes.Count)]].Spawn(spawnPoints[pointIndex], mesh);
                                        spawnPoints.RemoveAt(pointIndex);
                                    }
                                    else
                                    {
                                        // Ends the loop early once the points run out, so a wave
                                        // never exceeds the mesh's point count; with 3 points and
                                        // maxActiveEnemies 5, only 3 spawn.
                                        s = mesh.maxActiveEnemies;
                                    }
                                }
                            }
                        }
                    }
					else
                    {
                        mesh.containsPlayer = false;
					}
				}
			}
        }
    }

    public void SetEnemyState(bool isOn)
    {
        // Despawning runs only on a change from on to off, not on a repeated off.
        bool stateChanged = enemiesOn != isOn;

        enemiesOn = isOn;

        if (stateChanged && !enemiesOn)
        {
            DeactivateEnemies();
        }
    }

    public void DeactivateEnemies()
    {
        // Searches the scene for every active Enemy, not only those spawned by this manager.
        enemies = FindObjectsOfType<Enemy>().ToList();
        for (int i = 0; i < enemies.Count; i++)
        {
            enemies[i].DespawnStart();
        }
    }
}
