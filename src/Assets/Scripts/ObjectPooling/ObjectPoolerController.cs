/*
 * Unity component that owns one ObjectPool per prefab kind, a cube and six chunk variants, each
 * keyed by one of the string constants. Awake publishes the instance through the static Current.
 * Whichever comes first, Start or the first GetObjectOfType call, builds all pools once, guarded
 * by IsLoaded. Callers fetch an instance by key and hand it back under the same key; an unknown
 * key logs an error and returns null or does nothing. Each ObjectPool reads DefaultPoolSize when
 * it is built and DefaultGrowPools on every fetch from an empty pool.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JalleNor.PixCraft.ObjectPooling
{
    public class ObjectPoolerController : MonoBehaviour
    {
        /// <summary>
        /// An object must be returned under the same key it was fetched with, because the key picks
        /// the pool it goes back to.
        /// </summary>
        public const string CubePoolName = "cube";
        public const string ChunkPoolName = "chunk";
        public const string ChunkWaterPoolName = "chunkwater";
        public const string ChunkDeepWaterPoolName = "chunkdeepwater";
        public const string ChunkLavaPoolName = "chunklava";
        public const string ChunkSwampPoolName = "chunkswamp";
        public const string ChunkFlowerPoolName = "chunkflower";

        public static ObjectPoolerController Current;

        private bool _isLoaded;

        public GameObject CubePrefab;
        public GameObject ChunkPrefab;
        public GameObject ChunkWaterPrefab;
        public GameObject ChunkDeepWaterPrefab;
        public GameObject ChunkLavaPrefab;
        public GameObject ChunkSwampPrefab;
        public GameObject ChunkFlowerPrefab;

        public int DefaultPoolSize = 10;
        public bool DefaultGrowPools = true;

        private Dictionary<string, ObjectPool> _objectPools = new Dictionary<string, ObjectPool>();

        public Dictionary<string, ObjectPool> ObjectPools
        {
            get { return _objectPools; }
            private set { _objectPools = value; }
        }

        private bool IsLoaded
        {
            get { return _isLoaded; }
            set { _isLoaded = value; }
        }

        public void Awake()
        {
            Current = this;
        }

        public void Start()
        {
            Load();
        }

        public GameObject GetObjectOfType(string type)
        {
            // Loading on demand lets other components fetch objects in their own Start before this
            // component's Start has run.
            if (!IsLoaded)
                Load();

            if (!ObjectPools.ContainsKey(type))
            {
                Debug.LogErrorFormat("Failed to find object pool for type: '{0}'", type);
                return null;
            }

            return ObjectPools[type].GetObject();
        }

        public void RemoveFromPoolForType(string type, GameObject obj)
        {
            // There is no load check here, so before loading the dictionary is empty and every key
            // logs this error.
            if (!ObjectPools.ContainsKey(type))
            {
                Debug.LogErrorFormat("Failed to find object pool for type: '{0}'", type);
                return;
            }

            ObjectPools[type].RemoveFromPool(obj);
        }

        private void Load()
        {
            if (IsLoaded)
                return;

            // Each pool instantiates its copies immediately; with DefaultPoolSize at 10, these
            // seven pools create 70 objects in this call.
            ObjectPools.Add(CubePoolName, new ObjectPool(CubePoolName, CubePrefab, this));
            ObjectPools.Add(ChunkPoolName, new ObjectPool(ChunkPoolName, ChunkPrefab, this));
            ObjectPools.Add(ChunkWaterPoolName, new ObjectPool(ChunkWaterPoolName, ChunkWaterPrefab, this));
            ObjectPools.Add(ChunkDeepWaterPoolName, new ObjectPool(ChunkDeepWaterPoolName, ChunkDeepWaterPrefab, this));
            ObjectPools.Add(ChunkLavaPoolName, new ObjectPool(ChunkLavaPoolName, ChunkLavaPrefab, this));
            ObjectPools.Add(ChunkSwampPoolName, new ObjectPool(ChunkSwampPoolName, ChunkSwampPrefab, this));
            ObjectPools.Add(ChunkFlowerPoolName, new ObjectPool(ChunkFlowerPoolName, ChunkFlowerPrefab, this));

            // The flag is set only after every Add has succeeded, and the early return keeps
            // Dictionary.Add from seeing the same key twice.
            IsLoaded = true;
        }
    }
}
