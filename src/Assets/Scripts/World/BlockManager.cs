using JalleNor.PixCraft.BlockPack;
using JalleNor.PixCraft.World.TypesOfBlocks;
using JalleNor.PixCraft.World.TerrainItems;
using System.Collections.Generic;
using System.Linq;

namespace JalleNor.PixCraft.World
{
    /// <summary>
    /// Manages block information and storage.
    /// </summary>
    public class BlockManager
    {
        #region Data definition

        /// <summary>
        /// Defines the empty block index
        /// </summary>
        public const int EmptyBlockIndex = 0;

        /// <summary>
        /// Defines the unknown block index
        /// </summary>
        public const int UnknownBlockIndex = 0;

        /// <summary>
        /// Defines the ground block index
        /// </summary>
        public const int GroundBlockIndex = 0;

        /// <summary>
        /// Defines the mining material block index
        /// </summary>
        public const int MiningMaterialBlockIndex = 0;

        /// <summary>
        /// Defines a list of blocks in use
        /// </summary>
        private List<Block> _blocks = new List<Block>();
        #endregion

        #region Properties

        /// <summary>
        /// A list of blocks
        /// </summary>
        public List<Block> Blocks
        {
            get
            {
                return _blocks;
            }
        }
        #endregion

        /// <summary>
        /// Load block information into memory
        /// </summary>
        public void Load()
        {
            // Add the default blocks
            Blocks.Add(Block.Empty);
            // Load appends, so these three land at indexes 0, 1 and 2 only if the list is empty
            // when it runs.
            Blocks.Add(Block.Unknown);
            Blocks.Add(Block.Ground);
        }

        /// <summary>
        /// Get or build a block index from bricks and blocks
        /// </summary>
        /// <param name="type"></param>
        /// <param name="key"></param>
        /// <param name="shape"> </param>
        /// <param name="rotationState"> </param>
        /// <param name="terrainItemType"></param>
        /// <returns></returns>
        public int GetIndex(BlockTypes type, int key, BlockShapes shape, BlockRotationStates rotationState, TerrainItemTypes terrainItemType)
        {            
            // Indexes are list positions, which stay valid because the list is only ever appended
            // to. The match ignores moisture, light and decal data, so it can return an entry that
            // another method added with those set.
            int occurrence = 0;

            // Check for a block in the cache and return it if found
            foreach (var block in Blocks)
            {
                if (block.BlockType == type && block.BlockKey == key && block.BlockShape == shape &&
                    block.RotationState == rotationState && block.TerrainItemType == terrainItemType)
                {
                    return occurrence;
                }
               
                occurrence++;
            }

            // Create and add the block and return it's index
            var newBlock = Block.CreateBlock(type, key, RotatedCubeFaceSelector.Get(rotationState), shape);

            // Set after CreateBlock, which always starts the terrain item type at None.
            newBlock.TerrainItemType = terrainItemType;

            this.Blocks.Add(newBlock);

            return Blocks.Count - 1;
        }

        /// <summary>
        /// Get or build a block index from bricks and blocks
        /// </summary>
        /// <param name="type"></param>
        /// <param name="key"></param>
        /// <param name="shape"> </param>
        /// <param name="rotationState"> </param>
        /// <param name="maximumMoistureLevel"> </param>
        /// <param name="moistureLevel"></param>
        /// <param name="terrainItemType"></param>
        /// <returns></returns>
        public int GetIndex(BlockTypes type, int key, BlockShapes shape, BlockRotationStates rotationState, byte maximumMoistureLevel, byte moistureLevel, TerrainItemTypes terrainItemType = TerrainItemTypes.None)
        {
            // Same search as the overload above, but moisture must also match; light and decal
            // data are still ignored.
            int occurrence = 0;

            // Check for a block in the cache and return it if found
            foreach (var block in Blocks)
            {
                if (block.BlockType == type && block.BlockKey == key && block.BlockShape == shape &&
                    block.RotationState == rotationState && 
                    block.MaximumMoistureLevel == maximumMoistureLevel && block.MoistureLevel == moistureLevel && block.TerrainItemType == terrainItemType)
                {
                    return occurrence;
                }

                occurrence++;
            }

            // Create and add the block and return it's index
            var newBlock = Block.CreateBlock(type, key, RotatedCubeFaceSelector.Get(rotationState), shape);

            newBlock.MaximumMoistureLevel = maximumMoistureLevel;

            newBlock.MoistureLevel = moistureLevel;

            newBlock.TerrainItemType = terrainItemType;

            this.Blocks.Add(newBlock);

            return Blocks.Count - 1;
        }

        /// <summary>
        /// Add block decal face detail
        /// </summary>
        public int AddDecalToBlock(int currentIndex, CubeFaces cubeFace, int currentBlockToBuildWithKey)
        {
            // Blocks[currentIndex] yields a copy of the struct, but BlockDecalData is a shared
            // reference. It must therefore be replaced before it is changed.
            var currentBlock = Blocks[currentIndex];

            // Add decal to the block if it's not already there
            if (currentBlock.BlockDecalData == null)
            {
                currentBlock.BlockDecalData = new BlockDecalData();
            }
            else
            {
                // A copy for the new block, so the block in the list keeps its decals
                var decalData = new BlockDecalData();

                foreach (var faceOverrideDetail in currentBlock.BlockDecalData.FaceOverrideDetails)
                {
                    decalData.FaceOverrideDetails.Add(faceOverrideDetail.Key, faceOverrideDetail.Value.CreateCopy());
                }

                currentBlock.BlockDecalData = decalData;
            }

            // UVs is indexed by face number, so the block looked up needs a UV entry for every
            // face.
            var block = BlockPackController.Current.GetBlockByKey(currentBlockToBuildWithKey);

            // After the copy above, an existing entry for this face can be overwritten without
            // touching the source block.
            if (!currentBlock.BlockDecalData.FaceOverrideDetails.ContainsKey(cubeFace))
            {
                currentBlock.BlockDecalData.FaceOverrideDetails.Add(cubeFace, new BlockDetailUV());
            }

            // Update the block decal details if it's empty
            currentBlock.BlockDecalData.FaceOverrideDetails[cubeFace].TileIndexX = block.UVs[(byte)cubeFace].TileIndexX;
            currentBlock.BlockDecalData.FaceOverrideDetails[cubeFace].TileIndexY = block.UVs[(byte)cubeFace].TileIndexY;

            // Always appends a new entry, even when an identical one exists. The entry at
            // currentIndex stays as it was.
            this.Blocks.Add(currentBlock);

            return this.Blocks.Count - 1;
        }

        /// <summary>
        /// Add light level to block
        /// </summary>
        /// <param name="currentIndex">The current index</param>
        /// <param name="newLightLevel">The new light level</param>
        public int SetBlockLightLevel(int currentIndex, byte newLightLevel)
        {
            // Returns the same index when the level is already set. A block with no light data
            // never takes this path, even if newLightLevel equals the default.
            var currentBlock = Blocks[currentIndex];

            // Why rebuild when it's already set?
            if (currentBlock.BlockLightData != null && currentBlock.BlockLightData.LightLevel == newLightLevel)
            {
                return currentIndex;
            }

            int occurrence = 0;

            // Look for a duplicate
            foreach (var block in Blocks)
            {
                // A match needs light data on both sides, so an unlit block is never matched here.
                // Decal data is not compared, so the index returned may carry other decals.
                if (block.BlockType == currentBlock.BlockType &&
                              block.BlockKey == currentBlock.BlockKey &&
                              block.BlockShape == currentBlock.BlockShape &&
                              block.RotationState == currentBlock.RotationState &&
                              block.MaximumMoistureLevel == currentBlock.MaximumMoistureLevel &&
                              block.MoistureLevel == currentBlock.MoistureLevel &&
                              block.TerrainItemType == currentBlock.TerrainItemType &&
                              block.BlockLightData != null && currentBlock.BlockLightData != null &&
                              block.BlockLightData.LightLevel == newLightLevel &&
                              block.BlockLightData.LightLevelFromLight ==
                              currentBlock.BlockLightData.LightLevelFromLight)
                {
                    return occurrence;
                }

                occurrence++;
            }

            // Initialize the light data
            if (currentBlock.BlockLightData == null)
            {
                // A fresh instance starts at SaturatedLightLevel, black colour and zero light from
                // lights; only LightLevel is overwritten below.
                currentBlock.BlockLightData = new BlockLightData();
            }
            else
            {
                // A copy for the new block, so the block in the list keeps its light
                currentBlock.BlockLightData = currentBlock.BlockLightData.CreateCopy();
            }

            currentBlock.BlockLightData.LightLevel = newLightLevel;

            // Appended as a new entry. The old index keeps its old light, so callers must store
            // the returned index.
            this.Blocks.Add(currentBlock);

            return this.Blocks.Count - 1;
        }

        /// <summary>
        /// Add light level from light to block
        /// </summary>
        /// <param name="currentIndex">The current index</param>
        /// <param name="newLightLevel">The new light level</param>
        public int SetBlockLightLevelFromLight(int currentIndex, byte newLightLevel)
        {
            // Returns the same index when the level from lights already matches. Unlit blocks
            // always go on to the search.
            var currentBlock = Blocks[currentIndex];

            // Why rebuild when it's already set?
            if (currentBlock.BlockLightData != null && currentBlock.BlockLightData.LightLevelFromLight == newLightLevel)
            {
                return currentIndex;
            }

            int occurrence = 0;

            // Look for a duplicate
            foreach (var block in Blocks)
            {
                // Matches every stored field, plus this light level and the current LightLevel.
                // Decal data is not compared.
                if (block.BlockType == currentBlock.BlockType &&
                              block.BlockKey == currentBlock.BlockKey &&
                              block.BlockShape == currentBlock.BlockShape &&
                              block.RotationState == currentBlock.RotationState &&
                              block.MaximumMoistureLevel == currentBlock.MaximumMoistureLevel &&
                              block.MoistureLevel == currentBlock.MoistureLevel &&
                              block.TerrainItemType == currentBlock.TerrainItemType &&
                              block.BlockLightData != null && currentBlock.BlockLightData != null &&
                              block.BlockLightData.LightLevelFromLight == newLightLevel &&
                              block.BlockLightData.LightLevel ==
                              currentBlock.BlockLightData.LightLevel)
                {
                    return occurrence;
                }

                occurrence++;
            }

            // Initialize the light data
            if (currentBlock.BlockLightData == null)
            {
                // A fresh instance keeps LightLevel at SaturatedLightLevel, so a block lit only
                // through this path reports the saturated global level.
                currentBlock.BlockLightData = new BlockLightData();
            }
            else
            {
                // A copy for the new block, so the block in the list keeps its light
                currentBlock.BlockLightData = currentBlock.BlockLightData.CreateCopy();
            }

            currentBlock.BlockLightData.LightLevelFromLight = newLightLevel;

            // Appended; the caller should use the returned index in place of currentIndex.
            this.Blocks.Add(currentBlock);

            return this.Blocks.Count - 1;
        }
    }
}
