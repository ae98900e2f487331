using JalleNor.PixCraft.NPCs.Animals;
using JalleNor.PixCraft.NPCs.Animals.Implementations;
using UnityEngine;

namespace PixCraft.Host
{
    /// <summary>
    /// The level's animals: a sheep near the player's start, with its capsule collider and the layers it walks on and stops at.
    /// </summary>
    public static class Animals
    {
        /// <summary>
        /// Layer index shared by the name registered below and the sheep object.
        /// </summary>
        public const int AnimalLayer = 13;

        public static SheepController Build()
        {
            // Names layer 13 so that lookups of the "Animal" layer resolve to it.
            LayerMask.Names[AnimalLayer] = "Animal";
            var sheep = new GameObject("Sheep", typeof(MeshFilter), typeof(MeshRenderer), typeof(Animator), typeof(AudioSource)) { layer = AnimalLayer };
            sheep.transform.position = new Vector3(14, 40, 14);
            sheep.AddComponent<AnimalController>().Type = AnimalTypes.Sheep1;
            var capsule = sheep.AddComponent<CapsuleCollider>();
            capsule.center = new Vector3(0, 0.6f, 0);
            capsule.radius = 0.4f;
            capsule.height = 1.2f;
            var controller = sheep.AddComponent<SheepController>();
            controller.CapsuleCollider = capsule;
            // Chunk camera colliders and items both block the sheep; only the chunk layer counts
            // as ground.
            controller.ColliderLayer = (1 << MainScene.ChunkCameraLayer) | (1 << MainScene.ItemLayer);
            controller.GroundColliderLayer = 1 << MainScene.ChunkCameraLayer;
            // Starts disabled; Gravity enables it once the sheep first lands, so it does not act
            // before its ground has streamed in.
            controller.enabled = false;
            sheep.AddComponent<Gravity>().GroundLayer = controller.GroundColliderLayer;
            return controller;
        }
    }

    /// <summary>
    /// Stands in for a Rigidbody's gravity: keeps the object on the ground below it. Its other scripts start once it first
    /// stands on the ground (the ground streams in after the level starts).
    /// </summary>
    public class Gravity : MonoBehaviour
    {
        public LayerMask GroundLayer;

        private bool _landed;

        private void Update()
        {
            // The ray starts one unit above, so an object at or just below the surface still finds
            // it; ground more than 199 units below is missed.
            if (Physics.Raycast(new Ray(transform.position + Vector3.up, Vector3.down), out RaycastHit hit, 200, GroundLayer))
            {
                transform.position = new Vector3(transform.position.x, hit.point.y, transform.position.z);
                // Enables every script only on the first landing, so a script disabled later stays
                // disabled.
                if (!_landed)
                {
                    foreach (var b in GetComponents<MonoBehaviour>())
                    {
                        b.enabled = true;
                    }
                }
                _landed = true;
            }
        }
    }
}
