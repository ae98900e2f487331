using JalleNor.PixCraft.BlockPack;
using JalleNor.PixCraft.World.TerrainItems;
using JalleNor.PixCraft.World.TypesOfBlocks;
using System.Linq;
using UnityEngine;

namespace JalleNor.PixCraft.World
{
    /// <summary>
    /// Defines a block
    /// </summary>
    public struct Block
    {
        #region Data definition

        /// <summary>
        /// The empty block key
        /// </summary>
        public const byte EmptyKey = 255;

        /// <summary>
        /// The pattern block key
        /// </summary>
        public const byte PatternKey = 254;

        /// <summary>
        /// The mining material placeholder block key
        /// </summary>
        public const byte MiningMaterialKey = 253;

        /// <summary>
        /// The block type
        /// </summary>
        public BlockTypes _type;

        /// <summary>
        /// The block key
        /// </summary>
        public int BlockKey;

        /// <summary>
        /// The shape
        /// </summary>
        public BlockShapes BlockShape;

        /// <summary>
        /// The terrain item key is a specific type definition that
        /// describes a block that is used by a terrain item
        /// </summary>
        public TerrainItemTypes TerrainItemType;

        /// <summary>
        /// Block orientation
        /// </summary>
        public BlockRotationStates RotationState;
        
        /// <summary>
        /// Defines if a block is solid
        /// </summary>
        private bool _isBlockSolid;

        /// <summary>
        /// Defines if a block is empty
        /// </summary>
        public bool _isBlockEmpty;

        /// <summary>
        /// Defines if a block is transparent
        /// </summary>
        private bool _isBlockTransparent;

        /// <summary>
        /// Moisture level
        /// </summary>
        public byte MoistureLevel;

        /// <summary>
        /// Maximum moisture level
        /// </summary>
        public byte MaximumMoistureLevel;

        /// <summary>
        /// This defines light level information for the block
        /// </summary>
        public BlockLightData BlockLightData;

        /// <summary>
        /// This defines decal level information for the block
        /// </summary>
        public BlockDecalData BlockDecalData;
        #endregion

        #region Properties

        /// <summary>
        /// The block type
        /// </summary>
        public BlockTypes BlockType
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
                // The three flags are only ever set here, from this type's row in BooleanData,
                // whose column order must match BooleanDataIndex. A BlockTypes value of 5 or more
                // has no row and throws IndexOutOfRangeException. default(Block) never runs this
                // setter and keeps all three flags false.
                IsBlockSolid = BooleanData[(byte)_type][(byte)BooleanDataIndex.IsBlockSolidIndex];
                IsBlockEmpty = BooleanData[(byte)_type][(byte)BooleanDataIndex.IsBlockEmptyIndex];
                IsBlockTransparent = BooleanData[(byte)_type][(byte)BooleanDataIndex.IsBlockTransparentIndex];
            }
        }

        /// <summary>
        /// Orientation of the block
        /// </summary>
        public RotatedCubeFaceSelector Rotation
        {
            get
            {
                // Rebuilt from RotationState on every read; only the state is stored in the block.
                return RotatedCubeFaceSelector.Get(RotationState);
            }
        }

        /// <summary>
        /// True if a block is solid, i.e. it can collide with bots etc
        /// </summary>
        public bool IsBlockSolid
        {
            get
            {
                return _isBlockSolid;
            }
            // Private so the flags cannot drift away from BlockType.
            private set
            {
                _isBlockSolid = value;
            }
        }

        /// <summary>
        /// True if a block is empty
        /// </summary>
        public bool IsBlockEmpty
        {
            get
            {
                return _isBlockEmpty;
            }
            private set
            {
                _isBlockEmpty = value;
            }
        }

        /// <summary>
        /// True if the block is transparent, defines if this block has lighting applied to it. If set to true, the block won't have lighting
        /// </summary>
        public bool IsBlockTransparent
        {
            get
            {
                return _isBlockTransparent;
            }
            private set
            {
                _isBlockTransparent = value;
            }
        }        

        /// <summary>
        /// True if the block can hold additional decode information such as orientation etc
        /// </summary>
        public bool MayHaveBlockData
        {
            get
            {
                return BlockType == BlockTypes.TerrainItem || BlockType == BlockTypes.MinedMaterial;
            }
        }
        #endregion

        #region BlockDescriptors

        /// <summary>
        /// Solid, empty and transparent flags for each block type
        /// </summary>
        private static readonly bool[][] BooleanData =
        {
            new bool[] { false, true, true },
            new bool[] { false, true, true },
            new bool[] { true, false, false},
            new bool[] { false, false, true},
            new bool[] { true, false, false},
        };

        /// <summary>
        /// Empty block singleton
        /// </summary>
        public static readonly Block Empty = CreateEmpty();

        /// <summary>
        /// Unknown block singleton
        /// </summary>
        public static readonly Block Unknown = CreateUnknown();

        /// <summary>
        /// Ground block singleton
        /// </summary>
        public static readonly Block Ground = CreateGround();

        /// <summary>
        /// Generates all block keys
        /// </summary>
        public static int[] BlockKeys = CreateAllBlockKeys();

        /// <summary>
        /// Generates all block keys for subterranean climates i.e. for a cave
        /// </summary>
        public static int[] SubterraneanBlockKeys = CreateAllSubterraneanBlockKeys();
        #endregion

        #region Public methods 

        /// <summary>
        /// Creates an empty block
        /// </summary>
        /// <returns></returns>
        private static Block CreateEmpty()
        {
            // Runs during static initialisation. CreateBlock reads BooleanData, which works only
            // because BooleanData is declared above Empty and static field initialisers run in
            // text order.
            return CreateBlock(BlockTypes.Empty, EmptyKey, RotatedCubeFaceSelector.Default, BlockShapes.Block);
        }

        /// <summary>
        /// Creates an unknown block
        /// </summary>
        /// <returns></returns>
        private static Block CreateUnknown()
        {
            // Unknown and Ground also carry EmptyKey as their block key, so only BlockType tells
            // the three defaults apart.
            return CreateBlock(BlockTypes.Unknown, EmptyKey, RotatedCubeFaceSelector.Default, BlockShapes.Block);
        }

        /// <summary>
        /// Creates a ground block
        /// </summary>
        /// <returns></returns>
        private static Block CreateGround()
        {
            var ground = CreateBlock(BlockTypes.Ground, EmptyKey, RotatedCubeFaceSelector.Default, BlockShapes.Block);

            ground.TerrainItemType = TerrainItemTypes.None;

            ground.MoistureLevel = 0;

            return ground;
        }

        /// <summary>
        /// Create all subterranean block keys
        /// </summary>
        /// <returns></returns>
        private static int[] CreateAllSubterraneanBlockKeys()
        {
            // Runs in a static initialiser, so WorldController.Current and
            // BlockPackController.Current, with their descriptor and packs, must be ready before
            // any static member of Block is first used. An exception here leaves Block failing
            // with TypeInitializationException. The array holds one key per y from 0 to ChunkSizeY
            // - 1.
            int[] results = new int[Chunk.ChunkSizeY];

            for (int i = 0; i < Chunk.ChunkSizeY; i++)
            {
                results[i] = GetBlockKey(i, true);
            }

            return results;
        }

        /// <summary>
        /// Create all block keys
        /// </summary>
        /// <returns></returns>
        private static int[] CreateAllBlockKeys()
        {
            int[] results = new int[Chunk.ChunkSizeY];

            for (int i = 0; i < Chunk.ChunkSizeY; i++)
            {
                results[i] = GetBlockKey(i, false);
            }

            return results;
        }
        #endregion

        #region Factories 

        /// <summary>
        /// Create a block
        /// </summary>
        /// <param name="type">The block type</param>
        /// <param name="blockKey">The block key from the pack</param>
        /// <param name="rotation">Orientation of the block</param>
        /// <param name="shape">The block shape</param>
        /// <returns></returns>
        public static Block CreateBlock(BlockTypes type, int blockKey, RotatedCubeFaceSelector rotation, BlockShapes shape = BlockShapes.Block)
        {
            // Assigning BlockType through its setter fills the three flags. Fields not named here
            // keep their defaults: moisture levels of 0 and null light and decal data, which
            // BlockManager tests for.
            return new Block()
            {
                BlockType = type,
                BlockKey = blockKey,
                RotationState = rotation.State,
                BlockShape = shape,
                TerrainItemType = TerrainItemTypes.None
            };
        }

        /// <summary>
        /// Get the block key
        /// </summary>
        /// <param name="yPos">The y position</param>
        /// <param name="subterranean">True for an underground block</param>
        /// <returns></returns>
        public static int GetBlockKey(int yPos, bool subterranean)
        {
            // Throws if no height map entry has a MinimumY at or below yPos.
            var heightMapDescriptor = WorldController.Current.BlockDescriptor.GetHeightMapDescriptorFromYPos(yPos);

            var defaultPack = BlockPackController.Current.Packs[WorldController.Current.BlockDescriptor.DefaultWorldBlockPackIndex];

            int blockGroupIndex = WorldController.Current.BlockDescriptor.DefaultGroundCollectionIndex;
            int blockDetailsIndex = heightMapDescriptor.BlockDetailsIndex;

            // The water test wins over subterranean, so anything strictly below the water level
            // gets sand, cave or not. At the water level itself the ground or rock choice applies.
            if (yPos < WorldController.Current.WaterLevelYPos)
            {
                blockGroupIndex = WorldController.Current.BlockDescriptor.DefaultSandCollectionIndex;
                blockDetailsIndex = WorldController.Current.BlockDescriptor.DefaultSandDetailsIndex;
            }
            else if (subterranean)
            {
                blockGroupIndex = WorldController.Current.BlockDescriptor.DefaultRockCollectionIndex;
                blockDetailsIndex = WorldController.Current.BlockDescriptor.DefaultRockDetailsIndex;
            }

            var blockCollection = defaultPack.Collections[blockGroupIndex];

            var blockDetail = blockCollection.Details[blockDetailsIndex];

            // Quality control on debugging
            if (blockDetail.UVs.Count != 6)
            {
                // Six UV sets are expected, one per cube face. A wrong count is only logged and
                // the key is still returned.
                UnityEngine.Debug.LogErrorFormat("The are not 6 sets of UVs for pack: {0} - collection: {1} - details: {2}",
                    defaultPack.Name, blockCollection.Name, blockDetail.Name);
            }

            // The key encodes the pack, collection and detail indexes, so it points at the detail
            // chosen above.
            return BlockPackController.Current.CreateBlockKey(WorldController.Current.BlockDescriptor.DefaultWorldBlockPackIndex, blockGroupIndex,
                blockDetailsIndex);
        }
        #endregion

    }
}
