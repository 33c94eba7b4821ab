// Stand-in for PoolManager (Path-o-logical Games): named pools of instances. Spawn reuses a despawned
// instance of the same prefab (or Instantiates one) and activates it; Despawn deactivates it, at once or
// after a delay, and keeps it for the next Spawn.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
    public static class PoolManager
    {
        public static readonly SpawnPoolsDict Pools = new SpawnPoolsDict();
    }

    public class SpawnPoolsDict : Dictionary<string, SpawnPool>
    {
        /// <summary>A new pool with its own group object, named poolName + "Pool".</summary>
        public SpawnPool Create(string poolName)
        {
            var pool = new GameObject(poolName + "Pool").AddComponent<SpawnPool>();
            pool.poolName = poolName;
            this[poolName] = pool;
            return pool;
        }
    }

    public class SpawnPool : MonoBehaviour
    {
        public string poolName;
        readonly List<Transform> _spawned = new List<Transform>();
        readonly Dictionary<Transform, List<Transform>> _despawned = new Dictionary<Transform, List<Transform>>();
        readonly Dictionary<Transform, Transform> _prefabOf = new Dictionary<Transform, Transform>();

        public Transform Spawn(Transform prefab)
        {
            return Spawn(prefab, prefab.position, prefab.rotation);
        }

        public Transform Spawn(Transform prefab, Vector3 position, Quaternion rotation)
        {
            List<Transform> free;
            Transform instance = null;
            if (_despawned.TryGetValue(prefab, out free))
            {
                free.RemoveAll(t => t == null);
                if (free.Count > 0)
                {
                    instance = free[free.Count - 1];
                    free.RemoveAt(free.Count - 1);
                }
            }
            if (instance == null)
            {
                instance = ((GameObject)Instantiate(prefab.gameObject)).transform;
                instance.name = prefab.name;
                _prefabOf[instance] = prefab;
            }
            instance.parent = transform;
            instance.position = position;
            instance.rotation = rotation;
            _spawned.Add(instance);
            instance.gameObject.SetActive(true);
            return instance;
        }

        public bool IsSpawned(Transform instance)
        {
            return _spawned.Contains(instance);
        }

        public void Despawn(Transform instance)
        {
            // An instance this pool did not spawn, or one already despawned, is ignored silently
            // in this stub, whereas PoolManager itself logs a message for it.
            if (!_spawned.Remove(instance)) return;
            instance.gameObject.SetActive(false);
            instance.parent = transform;
            List<Transform> free;
            var prefab = _prefabOf[instance];
            if (!_despawned.TryGetValue(prefab, out free)) _despawned[prefab] = free = new List<Transform>();
            free.Add(instance);
        }

        public void Despawn(Transform instance, float seconds)
        {
            StartCoroutine(despawnLater(instance, seconds));
        }

        IEnumerator despawnLater(Transform instance, float seconds)
        {
            yield return new WaitForSeconds(seconds);
            if (instance != null) Despawn(instance);
        }

        void OnDestroy()
        {
            SpawnPool pool;
            if (poolName != null && PoolManager.Pools.TryGetValue(poolName, out pool) && pool == this) PoolManager.Pools.Remove(poolName);
        }
    }
}
