/*
 * Per-instance state for objects handed out by ObjectPool. Initialize deactivates the GameObject,
 * while Activate only sets the active flag. The SpawnMesh overload also records the object in that
 * mesh's spawned list. Deactivate removes it from that list and clears the flag.
 */
using UnityEngine;

public class PoolObject : MonoBehaviour
{
	[System.NonSerialized]
	public bool active = false;
	[System.NonSerialized]
	public ObjectPool pool;

	protected GameObject go;
	protected PoolInfo info;

	SpawnMesh spawnMesh;

	protected virtual void Awake()
	{
		go = gameObject;
	}

	public virtual void Initialize(PoolInfo pi)
	{
		// Fills go in case Awake has not run yet.
		if(go == null)
			go = gameObject;
        go.SetActive(false);
        info = pi;
    }
	public virtual void Activate(Vector3 pos)
	{
		if (!active)
        {
            active = true;
        }
	}
	public virtual void Activate(Vector3 pos, SpawnMesh sm)
	{
		if (!active) 
		{
			spawnMesh = sm;
			if (!spawnMesh.spawnedEnemies.Contains (go)) 
			{
				spawnMesh.spawnedEnemies.Add (go);
			}
			Activate (pos);
		}
	}
	public virtual void Deactivate()
	{
		if (active)
		{
			if(spawnMesh != null)
			{
				if (spawnMesh.spawnedEnemies.Contains (go))
                {
					spawnMesh.spawnedEnemies.Remove(go);
                }
			}
			active = false;
        }
	}
}
