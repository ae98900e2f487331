using JalleNor.PixCraft.Controllers;
using JalleNor.PixCraft.Items;
using UnityEngine;

namespace JalleNor.PixCraft.World.Villages
{
    /// <summary>
    /// this data structure should only be used for storing and 
    /// creating villages onto a chunk.
    /// </summary>
    public struct VillageSaveData
    {
        /// <summary>
        /// As a struct this is copied on assignment, so changing fields on a copy leaves the stored
        /// value untouched.
        /// </summary>
        public ChunkKey Key;
        public int DescriptorId;
        public int PatternStartingPointOnChunk;

        public VillageSaveData(ChunkKey key, int descriptorId, int patternStartingPointOnChunk)
        {
            Key = key;
            DescriptorId = descriptorId;
            PatternStartingPointOnChunk = patternStartingPointOnChunk;
        }
    }
}
