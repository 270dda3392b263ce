/*
 * Preallocates a fixed number of prefab instances and hands out the first inactive one on request.
 * Initialize must run before either Spawn, and each instance needs a PoolObject component. Spawn
 * returns null when every instance is active, and a size of zero gives a pool that never spawns.
 */
using UnityEngine;

public class ObjectPool : MonoBehaviour
{
	public int size = 0;
	PoolObject[] pool;
	public GameObject prefab;
	PoolInfo info;

    public void Initialize(PoolInfo pi)
    {
        info = pi;
        pool = new PoolObject[size];
        for (int i = 0; i < pool.Length; i++)
        {
            pool[i] = Instantiate(prefab, Vector3.zero, Quaternion.identity).GetComponent<PoolObject>();
            pool[i].Initialize(info);
        }
    }
	public GameObject Spawn(Vector3 pos)
	{
        for (int i = 0; i < pool.Length; i++)
        {
            if (pool[i].active == false)
            {
                pool[i].Activate(pos);
                return pool[i].gameObject;
            }
        }
        return null;
    }
	public GameObject Spawn(Vector3 pos, SpawnMesh sm)
	{
		for (int i = 0; i < pool.Length; i++) 
		{
			if (pool [i].active == false) 
			{
				pool [i].Activate (pos, sm);
				return pool[i].gameObject;
			}
		}
		return null;
	}
}

public class PoolInfo
{

}
