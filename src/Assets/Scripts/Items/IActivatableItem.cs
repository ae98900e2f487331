using System.IO;
using UnityEngine;
using JalleNor.PixCraft.World;
namespace JalleNor.PixCraft.Items
{
    /// <summary>
    /// Describes and activatable item. IWorldObjects that are also activatable
    /// should derive from this interface
    /// </summary>
    public interface IActivatableItem
    {
        string Name { get; set; }
        string ActivateButtonText { get; }
        string SecondaryButtonText { get; }
        bool CanRecallItem { get; }

        ChunkKey ParentChunkKey { get; set; }
        Vector3 PositionInChunk { get; set; }

        /// <summary>
        /// Positions here are in world space, unlike PositionInChunk.
        /// </summary>
        void OnPlace(Vector3 worldPos);
        void OnRecall(Vector3 worldPos);
        void Activate();
        void ActivateSecondary(); // Where there is a primary and secondary action assigned to a button
        void SaveData(BinaryWriter writer);
        /// <summary>
        /// Implementations must keep SaveData output and SetLoadedData input in the same field
        /// order, since loading gets plain doubles.
        /// </summary>
        void SetLoadedData(double[] data);
    }
}
