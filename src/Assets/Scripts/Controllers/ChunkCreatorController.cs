/*
 * Reacts to trigger contacts with chunk colliders: entering one asks WorldController to enable
 * that chunk's neighbors and turns on the chunk's colliders, and leaving it turns them off again.
 * Chunks are found through the ChunkMeshController on the collider or its parents; when none is
 * found the event is logged and ignored.
 */
using JalleNor.PixCraft.World;
using JalleNor.PixCraft.World.Biomes;
using UnityEngine;

namespace JalleNor.PixCraft.Controllers
{
    public class ChunkCreatorController : MonoBehaviour 
    {
        public void OnTriggerEnter(Collider collider)
        {
            if (collider.tag == "ChunkCollider")
            {
                ChunkMeshController controller = collider.GetComponentInParent<ChunkMeshController>();
                if (controller == null)
                {
                    Debug.LogErrorFormat("Failed to get ChunkMeshController for chunk: '{0}'", collider);
                    return;
                }

                WorldController.Current.EnableNeighborChunks(controller.Id);
                controller.SetEnableColliders(true);                
            }
        }

        public void OnTriggerExit(Collider collider)
        {
            if (collider.tag == "ChunkCollider")
            {
                ChunkMeshController chunkController = collider.GetComponentInParent<ChunkMeshController>();
                if (chunkController == null)
                {
                    Debug.LogErrorFormat("Failed to get ChunkMeshController for chunk: '{0}'", collider);
                    return;
                }

                chunkController.SetEnableColliders(false);
            }
            else if (collider.tag == "Biome")
            {
                BiomeController biomeController = collider.GetComponentInParent<BiomeController>();
                if(biomeController == null)
                {
                    Debug.LogErrorFormat("Failed to get BiomeController for biome collider: '{0}'", collider);
                    return;
                }
            }
        }
    }
}
