using System.Collections.Generic;
using JalleNor.PixCraft.BlockPack;

namespace JalleNor.PixCraft.World
{
    /// <summary>
    /// Block decal data
    /// </summary>
    public class BlockDecalData
    {
        #region Data definition
        /// <summary>
        /// Defines the users block detail description for other faces
        /// </summary>
        public Dictionary<CubeFaces, BlockDetailUV> FaceOverrideDetails = new Dictionary<CubeFaces, BlockDetailUV>();
        #endregion
    }
}
