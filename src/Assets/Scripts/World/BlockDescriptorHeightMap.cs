using System;
namespace JalleNor.PixCraft.World
{
    /// <summary>
    /// For a certain Y position, this maps the index of the required BlockDetail
    /// When building the width width and height of maps, the appropriate BlockDetails indexes are assigned
    /// </summary>
    [Serializable]
    public struct BlockDescriptorHeightMap
    {
        /// <summary>
        /// The lowest Y at which BlockDetailsIndex applies.
        /// </summary>
        public int MinimumY;
        public int BlockDetailsIndex;
    }
}
