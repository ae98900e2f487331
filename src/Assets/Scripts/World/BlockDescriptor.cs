using System;
using System.Collections.Generic;
using System.Linq;

namespace JalleNor.PixCraft.World
{
    /// <summary>
    ///     Defines a type of describing a block.
    /// </summary>
    [Serializable]
    public struct BlockDescriptor
    {
        #region Data definition

        /// <summary>
        ///     Defines the default index for the world block pack.
        /// </summary>
        public int DefaultWorldBlockPackIndex;

        /// <summary>
        /// These collection indexes point into the default pack. Rock and sand also fix the detail,
        /// while ground takes its detail index from the height map entry for the y position.
        /// </summary>
        public int DefaultGroundCollectionIndex;
        public int DefaultRockCollectionIndex;
        public int DefaultRockDetailsIndex;

        public int DefaultSandCollectionIndex;
        public int DefaultSandDetailsIndex;

        /// <summary>
        ///     The block decision making buffer.
        /// </summary>
        public List<BlockDescriptorHeightMap> BlockDescriptorHeightMap;
        #endregion

        /// <summary>
        ///     Get the descriptor for the y position.
        /// </summary>
        public BlockDescriptorHeightMap GetHeightMapDescriptorFromYPos(int y)
        {
            // Picks the entry with the highest MinimumY not above y; for example, entries at 0, 10
            // and 40 give the 10 entry for y 25. First throws when no entry qualifies or the list
            // is empty.
            return BlockDescriptorHeightMap
                .Where(b => b.MinimumY <= y)
                .OrderByDescending(o => o.MinimumY)
                .First();
        }
    }
}
