/*
 * Unity component on a chunk's mesh object that records the chunk's identity from a ChunkKey and
 * switches its ray and camera colliders on or off together.
 */
using JalleNor.PixCraft.World.Biomes;
using JalleNor.PixCraft.World.Weather;
using UnityEngine;

namespace JalleNor.PixCraft.World
{
    public class ChunkMeshController : MonoBehaviour
    {
        private Vector3 _id;
        private string _key;
        
        public MeshCollider[] RayCollider;
        public MeshCollider CameraCollider;
        
        public BiomeController BiomeController;
        public ChunkWeatherController ChunkWeatherController;

        public Vector3 Id
        {
            get => _id;

            private set => _id = value;
        }
        
        public string Key
        {
            get => _key;
            private set => _key = value;
        }

        /// <summary>
        /// Toggles the colliders' GameObjects, not the collider components; the RayCollider array,
        /// each entry and CameraCollider must be assigned or this throws.
        /// </summary>
        public void SetEnableColliders(bool enable)
        {
            foreach (MeshCollider rayCollider in RayCollider)
            {
                rayCollider.gameObject.SetActive(enable);
            }
            CameraCollider.gameObject.SetActive(enable);
        }

        /// <summary>
        /// The only way to set Id and Key, since their setters are private.
        /// </summary>
        public  void SetKey(ChunkKey key)
        {
            Id = key.Id;
            Key = key.Key;
        }
    }
}
