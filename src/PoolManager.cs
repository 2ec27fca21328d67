using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reuses pooled objects by pool name. Prefabs sit under an inactive holder and never wake; spawned
/// objects are clones, and despawned ones wait inactive under this transform for the next Spawn.
/// This transform sits at the origin with no rotation or scale, so the local position of an object
/// spawned by position is its world position.
/// </summary>
public class PoolManager : MonoBehaviour
{
    public static PoolManager Instance;

    [System.Serializable]
    public class Pool
    {
        public string poolName;
        public GameObject prefab;
    }

    public Pool[] pools;

    private Dictionary<string, List<GameObject>> despawnedObjects = new Dictionary<string, List<GameObject>>();

    private void Awake()
    {
        Instance = this;
    }

    public GameObject Spawn(string poolName, Transform parent)
    {
        GameObject obj = TakeDespawnedObject(poolName);
        if (obj == null)
        {
            // The clone takes the prefab's local values under the parent, placed before it wakes.
            obj = Instantiate(GetPrefab(poolName), parent);
        }
        else
        {
            obj.transform.SetParent(parent, false);
        }

        obj.SetActive(true);
        return obj;
    }

    public GameObject Spawn(string poolName, Vector3 position, Quaternion rotation)
    {
        GameObject obj = TakeDespawnedObject(poolName);
        if (obj == null)
        {
            obj = Instantiate(GetPrefab(poolName), position, rotation, transform);
        }
        else
        {
            obj.transform.position = position;
            obj.transform.rotation = rotation;
        }

        obj.SetActive(true);
        return obj;
    }

    public void Despawn(string poolName, GameObject obj)
    {
        List<GameObject> despawnedList = GetDespawnedList(poolName);
        // Some callers despawn the same object more than once; it is kept only once.
        if (despawnedList.Contains(obj))
        {
            return;
        }

        obj.SetActive(false);
        obj.transform.SetParent(transform, false);
        despawnedList.Add(obj);
    }

    private GameObject TakeDespawnedObject(string poolName)
    {
        List<GameObject> despawnedList = GetDespawnedList(poolName);
        while (despawnedList.Count > 0)
        {
            GameObject obj = despawnedList[despawnedList.Count - 1];
            despawnedList.RemoveAt(despawnedList.Count - 1);
            if (obj != null)
            {
                return obj;
            }
        }

        return null;
    }

    private List<GameObject> GetDespawnedList(string poolName)
    {
        List<GameObject> despawnedList;
        if (!despawnedObjects.TryGetValue(poolName, out despawnedList))
        {
            despawnedList = new List<GameObject>();
            despawnedObjects.Add(poolName, despawnedList);
        }

        return despawnedList;
    }

    private GameObject GetPrefab(string poolName)
    {
        for (int i = 0; i < pools.Length; i++)
        {
            if (pools[i].poolName == poolName)
            {
                return pools[i].prefab;
            }
        }

        Debug.LogError(string.Format("PoolManager: no pool named {0} in the scene.", poolName));
        return null;
    }
}
