using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reuses objects made from Resources prefabs. GetObjectFromResource hands out a pooled copy of
/// the prefab when one is free and makes a new one otherwise; PoolObject hides an object until it
/// is handed out again. The pool makes its own object, kept across scene loads, to run delayed
/// pooling.
/// </summary>
public class ObjectPool : MonoBehaviour
{
    private static ObjectPool _instance;

    /// <summary>
    /// Hidden objects ready for reuse, by the path of the prefab they were made from.
    /// </summary>
    private static Dictionary<string, List<GameObject>> pooledObjects = new Dictionary<string, List<GameObject>>();
    private static Dictionary<GameObject, string> resourcePaths = new Dictionary<GameObject, string>();

    private static ObjectPool instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject poolObject = new GameObject("ObjectPool");
                DontDestroyOnLoad(poolObject);
                _instance = poolObject.AddComponent<ObjectPool>();
            }
            return _instance;
        }
    }

    #region Getting Objects

    /// <summary>
    /// An active copy of the prefab at path, placed at position. A reused copy has ResetObject
    /// called on its IPoolable components before it is shown. Unless currentScene is set the
    /// object is kept across scene loads, so the pool can go on handing it out; a currentScene
    /// object goes with the scene. Null when no prefab is at path.
    /// </summary>
    public static GameObject GetObjectFromResource(string path, Vector3 position = default(Vector3), bool currentScene = false)
    {
        GameObject obj = TakeFromPool(path);
        if (obj != null)
        {
            obj.transform.position = position;
            foreach (IPoolable poolable in obj.GetComponentsInChildren<IPoolable>(true))
            {
                poolable.ResetObject();
            }
            obj.SetActive(true);
        }
        else
        {
            GameObject prefab = Resources.Load(path) as GameObject;
            if (prefab == null)
            {
                Debug.LogError("ObjectPool: no prefab at Resources/" + path);
                return null;
            }
            obj = Instantiate(prefab, position, prefab.transform.rotation);
            obj.name = prefab.name;
            resourcePaths[obj] = path;
        }

        if (!currentScene)
        {
            DontDestroyOnLoad(obj);
        }
        return obj;
    }

    public static T GetObjectFromResource<T>(string path, Vector3 position = default(Vector3), bool currentScene = false) where T : Component
    {
        GameObject obj = GetObjectFromResource(path, position, currentScene);
        return (obj != null) ? obj.GetComponent<T>() : null;
    }

    /// <summary>
    /// A hidden copy of the prefab, or null. Copies destroyed with their scene, or switched on
    /// again by their owner while pooled, are dropped from the pool.
    /// </summary>
    private static GameObject TakeFromPool(string path)
    {
        List<GameObject> pooled;
        if (!pooledObjects.TryGetValue(path, out pooled))
        {
            return null;
        }

        while (pooled.Count > 0)
        {
            GameObject obj = pooled[pooled.Count - 1];
            pooled.RemoveAt(pooled.Count - 1);
            if (obj != null && !obj.activeSelf)
            {
                return obj;
            }
        }
        return null;
    }

    #endregion

    #region Pooling Objects

    /// <summary>
    /// Hides the object until it is handed out again. With resetParent it is first taken off
    /// whatever it was attached to, so it does not follow or die with its last owner. An object
    /// the pool did not make is only hidden.
    /// </summary>
    public static void PoolObject(GameObject obj, bool resetParent = true)
    {
        if (obj == null)
        {
            return;
        }

        if (resetParent)
        {
            obj.transform.parent = null;
        }
        obj.SetActive(false);

        string path;
        if (!resourcePaths.TryGetValue(obj, out path))
        {
            return;
        }

        List<GameObject> pooled;
        if (!pooledObjects.TryGetValue(path, out pooled))
        {
            pooled = new List<GameObject>();
            pooledObjects[path] = pooled;
        }
        if (!pooled.Contains(obj))
        {
            pooled.Add(obj);
        }
    }

    /// <summary>
    /// Pools the object after delay seconds, e.g. once its outro has played.
    /// </summary>
    public static void PoolObject(GameObject obj, float delay)
    {
        instance.StartCoroutine(PoolAfterDelay(obj, delay));
    }

    private static IEnumerator PoolAfterDelay(GameObject obj, float delay)
    {
        yield return new WaitForSeconds(delay);
        PoolObject(obj);
    }

    #endregion
}
