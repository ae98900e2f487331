/*
 * When a chunk collider leaves this object's trigger, builds a ChunkKey from its parent
 * ChunkMeshController's Id and has WorldController disable that chunk; other colliders are
 * ignored.
 */
using JalleNor.PixCraft.World;
using UnityEngine;

namespace JalleNor.PixCraft.Controllers
{
    public class ChunkDetectorController : MonoBehaviour 
    {
        public void OnTriggerExit(Collider collider)
        {
            if (collider.tag != "ChunkCollider")
            {
                return;
            }

            ChunkMeshController controller = collider.GetComponentInParent<ChunkMeshController>();
            if (controller == null)
            {
                Debug.LogErrorFormat("Failed to get ChunkMeshController for chunk: '{0}'", collider);
                return;
            }

            ChunkKey key = new ChunkKey(controller.Id);
            WorldController.Current.DisableChunk(key);
        }
    }
}
