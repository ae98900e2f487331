/*
 * Runs the voxel world for one play session as a Unity scene singleton. On start it restores the
 * world seed and the camera and build selection from files, then queues the first square of chunks
 * on background job queues. Coroutines poll those queues and, on the main thread, build meshes and
 * attach biomes. Each frame it raycasts from the screen centre to target NPCs, items or blocks and
 * sets the player state. Block removal and placement edit the targeted chunk and queue an update
 * job, and a polling coroutine rebuilds the mesh when that job completes. The Chunks dictionary is
 * the shared state; a null value marks a key that is reserved but not yet built.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JalleNor.PixCraft.Advertising;
using JalleNor.PixCraft.BlockPack;
using JalleNor.PixCraft.Controllers;
using JalleNor.PixCraft.Farming;
using JalleNor.PixCraft.Inventory;
using JalleNor.PixCraft.Inventory.Types;
using JalleNor.PixCraft.ObjectPooling;
using JalleNor.PixCraft.Player;
using JalleNor.PixCraft.Scripting;
using JalleNor.PixCraft.Scripting.Scripts;
using JalleNor.PixCraft.Threading;
using JalleNor.PixCraft.UI;
using JalleNor.PixCraft.World.Biomes;
using JalleNor.PixCraft.World.Generation;
using JalleNor.PixCraft.World.Mining;
using JalleNor.PixCraft.World.TerrainItems;
using JalleNor.PixCraft.World.TypesOfBlocks;
using JalleNor.PixCraft.World.Villages;
using JalleNor.PixCraft.Items;
using JalleNor.PixCraft.NPCs;
using UnityEngine;

#pragma warning disable IDE0018 // Inline variable declaration

namespace JalleNor.PixCraft.World
{
    public class WorldController : MonoBehaviour
    {
        /// <summary>
        /// Taken by GetChunkSafe, RemoveChunkFromWorld, UpdateChunkGraphicsLevelMaterials and the
        /// return-to-menu teardown while they read or change Chunks.
        /// </summary>
        private object ChunkLock = new object();
        /// <summary>
        /// Static lock shared by the RandomNext overloads, because one System.Random instance is
        /// called from several threads and System.Random does not support concurrent calls.
        /// </summary>
        private static object RandomLock = new object();

        // Static singleton property
        public static WorldController Current;

        /// <summary>
        /// SetupSettings replaces this with an instance seeded from the saved world seed, so values
        /// drawn before LoadWorld come from an unseeded generator.
        /// </summary>
        private static System.Random _random = new System.Random();
        private static System.Random Random { get => _random; set => _random = value; }

        /// <summary>
        /// Bundles two arguments for CheckForAllSavedChunks, because the string form of
        /// StartCoroutine passes only one object argument.
        /// </summary>
        private struct CheckForAllSavedChunksData
        {
            /// <summary>
            /// Keys of the chunks queued by one SaveAllChunks call; progress counting and cleanup
            /// touch only these keys.
            /// </summary>
            public List<string> SavedChunkKeys;
            /// <summary>
            /// When true, finishing the save starts ReturnToMainMenuCoroutine.
            /// </summary>
            public bool ReturnToMainMenu;
        }

        /// <summary>
        /// World seed that SetupSettings reads from or writes to the settings file; it stays 0
        /// until that runs.
        /// </summary>
        public static int RandomSeed { get; private set; }

        /// <summary>
        /// Maps chunk key strings to chunks. A null value means LoadWorld, CreateChunkAt or
        /// GenerateChunkForChunkLocation has reserved the key but the create queue has not yet
        /// returned its chunk.
        /// </summary>
        private Dictionary<string, Chunk> _chunks = new Dictionary<string, Chunk>();
        private PerlinNoiseFBM _perlinNoiseBiome = new PerlinNoiseFBM();
        private PerlinNoiseFBM _perlinNoiseTerrain = new PerlinNoiseFBM();

        // id => Block to destroy
        private Dictionary<string, GameObject> _placedBlocksToDestroy = new Dictionary<string, GameObject>();

        // The number of chunks in height to make.  Each chunk is 16 voxels in height.
        private int _defaultChunksInHeight = 1;

        /// <summary>
        /// Cached lighting preference; null until LightingEnabled is first read from PlayerPrefs.
        /// </summary>
        private bool? _lightingEnabled;

        #region Properties

        public GameObject WorldChunks;
        public Material DefaultCubeMaterial;

        // A mask to determine in which layer we can instantiate a block upon 
        public LayerMask PlaceBlockLayerMask;

        /// <summary>
        /// Visible half extents - The number of chunks to load around the character
        /// </summary>
        public int VisibleRange = 2;

        /// <summary>
        /// Fraction of the chunk height by which every chunk mesh is lowered; see ChunkYPos and
        /// AdjustMeshPosition.
        /// </summary>
        public float ChunkYPosAdjustment = 0.75f;

        /// <summary>
        /// The max distance from the player to build at
        /// </summary>
        public int PlaceBlockDistance = 20;

        /// <summary>
        /// Ray length for targeting NPCs and items in UpdateTargetNonBlock; block targeting uses
        /// PlaceBlockDistance instead.
        /// </summary>
        public int ActivateNPCDistance = 10;

        // The current block we will use for instantiated cube blocks
        public int CurrentBlockToBuildWithKey;
        public BlockDescriptor BlockDescriptor;
        public TerrainItemTypes CurrentTerrainItemToBuildWith = TerrainItemTypes.None;
        public BlockShapes CurrentBlockShapeToBuildWith = BlockShapes.Block;
        public RotatedCubeFaceSelector CurrentBlockRotation = RotatedCubeFaceSelector.Default;
        /// <summary>
        /// -1 means no item is selected. When set, PlaceBlockAtCurrentPosition places this index
        /// from ItemsController.Items before it considers blocks or terrain items.
        /// </summary>
        public int CurrentItemToBuildWithIndex = -1;

        public int WaterLevelYPos = 50;

        /// <summary>
        /// Extra downward offset passed to AdjustMeshPosition for water meshes only, so water sits
        /// this far below the other chunk meshes.
        /// </summary>
        public float WaterLevelBelowSurface = 0.2f;

        public GameObject BlockHighlighter;
        public GameObject PixBotRegenerateCubeHighlighterPrefab;

        public int DefaultChunksInHeight
        {
            get { return _defaultChunksInHeight; }
            set { _defaultChunksInHeight = value; }
        }

        public LayerMask NPCColliderMask;

        public Dictionary<string, Chunk> Chunks { get => _chunks; set => _chunks = value; }
        public PerlinNoiseFBM PerlinNoiseBiome { get => _perlinNoiseBiome; set => _perlinNoiseBiome = value; }
        public PerlinNoiseFBM PerlinNoiseTerrain { get => _perlinNoiseTerrain; set => _perlinNoiseTerrain = value; }
        private Dictionary<string, GameObject> PlacedBlocksToDestroy { get => _placedBlocksToDestroy; set => _placedBlocksToDestroy = value; }

        /// <summary>
        /// Derived as ChunkSizeY times ChunkYPosAdjustment; AdjustMeshPosition truncates it to an
        /// int before subtracting it.
        /// </summary>
        public float ChunkYPos
        {
            get { return Chunk.ChunkSizeY * ChunkYPosAdjustment; }
        }

        private GameObject _pixBotRegenerateCubeHighlighter;

        public GameObject PixBotRegenerateCubeHighlighter
        {
            get { return _pixBotRegenerateCubeHighlighter; }
            private set { _pixBotRegenerateCubeHighlighter = value; }
        }


        public ParticleSystem BlockHitParticleEffect;

        /// <summary>
        /// Reads PlayerPrefs "LightingEnabled" once, where the default 1 means on, and caches it.
        /// The private setter writes the preference and the cache together, and EnableLighting is
        /// its only caller here.
        /// </summary>
        public bool LightingEnabled
        {
            get
            {
                if (this._lightingEnabled == null)
                    this._lightingEnabled = PlayerPrefs.GetInt("LightingEnabled", 1) == 0 ? false : true;

                return this._lightingEnabled.GetValueOrDefault();
            }
            private set
            {
                PlayerPrefs.SetInt("LightingEnabled", value ? 1 : 0);
                this._lightingEnabled = value;
            }
        }

        public byte MinLightLevel = 1;
        public byte MaxLightLevel = 10;
        public byte SaturatedLightLevel = 11;
        public byte LightDistance = 5;
        public Color AmbientLightColor = Color.white;

        public int BiomeWidth = 15;
        public int BiomeHeight = 15;

        private NPC _currentlyTargetedNPC = null;
        private ItemController _currentlyTargetedItem = null;
        private Dictionary<string, Texture2D> _blockDestroyTextures = new Dictionary<string, Texture2D>();
        private PlayerStates _currentPlayerState;

        public NPC CurrentlyTargetedNPC { get => _currentlyTargetedNPC; set => _currentlyTargetedNPC = value; }
        public ItemController CurrentlyTargetedItem { get => _currentlyTargetedItem; set => _currentlyTargetedItem = value; }
        public PlayerStates CurrentPlayerState { get => _currentPlayerState; set => _currentPlayerState = value; }
        public Dictionary<string, Texture2D> BlockDestroyTextures { get => _blockDestroyTextures; set => _blockDestroyTextures = value; }
        /// <summary>
        /// Counts chunks that CheckForGeneratedChunk has finished. LoadWorld resets it to 0, and
        /// removing a chunk does not decrease it.
        /// </summary>
        private int _numberOfLoadedChunks;

        private int NumberOfLoadedChunks { get => _numberOfLoadedChunks; set => _numberOfLoadedChunks = value; }

        /// <summary>
        /// True once as many chunks have loaded as LoadWorld's starting square holds: with
        /// VisibleRange 2 that is 2 × 2 = 4 chunks at height 0. The counter keeps growing as later
        /// chunks load, so this stays true after the first load.
        /// </summary>
        public bool HasInitialWorldLoaded
        {
            get
            {
                return NumberOfLoadedChunks >= Current.VisibleRange * Current.VisibleRange;
            }
        }

        /// <summary>
        /// Also reports loading while any create, save or update job is still queued, so it becomes
        /// true again whenever background chunk work is pending.
        /// </summary>
        public bool IsLoading
        {
            get
            {
                return !HasInitialWorldLoaded
                    || !CreateChunkJobQueueController.Current.IsQueueEmpty()
                    || !SaveChunkJobQueueController.Current.IsQueueEmpty()
                    || !UpdateChunkJobQueueController.Current.IsQueueEmpty();
            }
        }

        // Thread-safe helper for random values.
        public static int RandomNext()
        {
            lock (RandomLock)
                return Random.Next();
        }

        // Thread-safe helper for random values.
        public static int RandomNext(int minValue, int maxValue)
        {
            // Returns a value in [minValue, maxValue); as with System.Random.Next, the upper bound
            // is exclusive.
            lock (RandomLock)
                return Random.Next(minValue, maxValue);
        }

        // Thread-safe helper for random values.
        public static int RandomNext(int maxValue)
        {
            // Returns a value in [0, maxValue).
            lock (RandomLock)
                return Random.Next(maxValue);
        }

        #endregion

        /// <summary>
        /// The float position is truncated toward zero before delegating, so (1.9, 0, -0.5) becomes
        /// chunk (1, 0, 0).
        /// </summary>
        public static void AdjustMeshPosition(Vector3 pos, GameObject mesh, float yPosAdjustment = 0f)
        {
            AdjustMeshPosition((int)pos.x, (int)pos.y, (int)pos.z, mesh, yPosAdjustment);
        }

        /// <summary>
        /// Places a chunk mesh in world space from chunk coordinates. x and z are shifted back by
        /// ChunkSize × VisibleRange / 2, and y is lowered by the truncated ChunkYPos plus
        /// yPosAdjustment. Example with VisibleRange 2: chunk cx 1 lands at x = ChunkSizeX −
        /// ChunkSizeX = 0. A null mesh is ignored.
        /// </summary>
        public static void AdjustMeshPosition(int cx, int cy, int cz, GameObject mesh, float yPosAdjustment = 0f)
        {
            if (mesh == null)
                return;

            var position = new Vector3(
                cx * Chunk.ChunkSizeX - Chunk.ChunkSizeX * Current.VisibleRange / 2,
                cy * Chunk.ChunkSizeY - ((int)Current.ChunkYPos + yPosAdjustment),
                cz * Chunk.ChunkSizeZ - Chunk.ChunkSizeZ * Current.VisibleRange / 2);
            mesh.transform.position = position;
        }

        #region Mono Methods
        /// <summary>
        /// Publishes the singleton during Awake, so other components' Start methods can already
        /// reach WorldController.Current.
        /// </summary>
        private void Awake()
        {
            WorldController.Current = this;
        }

        /// <summary>
        /// Order matters here. LoadPlayerDetails restores the camera position before LoadWorld
        /// reads it to choose the first chunks, and biomes are loaded before generated chunks are
        /// attached to them.
        /// </summary>
        private void Start()
        {
            if (this.LightingEnabled)
            {
            }

            // The tool bag, block rotation and game menu toggles also write
            // GameController.GameMode; the last call, ShowGameMenu(false, false), leaves the mode
            // at InGame.
            this.SetShowToolBag(false);
            this.SetShowShop(false);
            this.SetShowLibrary(false);
            this.SetShowBlockRotation(false);
            this.ShowGameMenu(false, false);

            this.LoadPlayerDetails();

            BiomesController.Current.Load();
            LoadWorld();

            WelcomePlayerToNewVersion();


            SetupBiomeSounds();
        }

        private void SetupBiomeSounds()
        {
            // Started by name so the coroutine can restart itself by the same name after each
            // wait.
            StartCoroutine("PlayRandomBiomeSound");
        }

        /// <summary>
        /// Plays one biome sound and waits 8 to 14 whole seconds, because the integer Range upper
        /// bound is exclusive. It then starts a fresh copy of itself, so the loop runs until this
        /// behaviour's coroutines are stopped.
        /// </summary>
        private IEnumerator PlayRandomBiomeSound()
        {
            var seconds = UnityEngine.Random.Range(8, 15);

            PlayerScopeSoundController.Current.PlayRandomBiomeSound();

            // Yield the next update
            yield return new WaitForSeconds(seconds);

            StartCoroutine("PlayRandomBiomeSound");
        }

        /// <summary>
        /// Runs the welcome script once per installed version. The stored version is compared with
        /// Application.version and overwritten after the script starts, so the next launch returns
        /// early.
        /// </summary>
        private void WelcomePlayerToNewVersion()
        {
            var installedGameVersion = PlayerController.Current.PersistentPlayerProperties.InstalledGameVersion;
            if (installedGameVersion == Application.version)
                return;

            // User has a new version installed.
            var welcomeNewPlayerToNewVersionScript = new ScriptWelcomeNewPlayerVersion();
            welcomeNewPlayerToNewVersionScript.Setup();
            ScriptingController.Current.RunScript(welcomeNewPlayerToNewVersionScript);

            PlayerController.Current.PersistentPlayerProperties.InstalledGameVersion = Application.version;
        }

        /// <summary>
        /// Reads the world seed from pixcraft.set as one 32-bit int. On the first run it instead
        /// takes the current tick count truncated to an int and writes it there. Either way the
        /// shared Random is reseeded, so a world keeps the same seed across sessions.
        /// </summary>
        private void SetupSettings()
        {
            var seed = (int)DateTime.Now.Ticks;
            var fileName = this.GetSettingsFileName();

            if (File.Exists(fileName))
            {
                using (FileStream fs = File.Open(fileName, FileMode.Open))
                {
                    using (BinaryReader b = new BinaryReader(fs))
                    {
                        seed = b.ReadInt32();
                    }
                }
            }
            else
            {
                using (FileStream fs = File.Open(fileName, FileMode.Create))
                {
                    using (BinaryWriter b = new BinaryWriter(fs))
                    {
                        b.Write(seed);
                    }
                }
            }

            RandomSeed = seed;
            // From this point RandomNext results on every thread follow the world seed.
            Random = new System.Random(RandomSeed);
        }

        /// <summary>
        /// Binary layout: the camera position as 3 doubles, the camera rotation as 4 doubles (x, y,
        /// z, w), then block shape, rotation state, block key and terrain item type as 4 ints.
        /// LoadPlayerDetails reads the same order, so the two must change together.
        /// </summary>
        private void SavePlayerDetails()
        {
            var fileName = this.GetPlayerDetailsFileName();

            using (FileStream fs = File.Open(fileName, FileMode.Create))
            {
                using (BinaryWriter b = new BinaryWriter(fs))
                {
                    var position = CameraController.Current.transform.position;
                    b.Write((double)position.x);
                    b.Write((double)position.y);
                    b.Write((double)position.z);

                    var rotation = CameraController.Current.transform.rotation;
                    b.Write((double)rotation.x);
                    b.Write((double)rotation.y);
                    b.Write((double)rotation.z);
                    b.Write((double)rotation.w);

                    b.Write((int)CurrentBlockShapeToBuildWith);
                    b.Write((int)CurrentBlockRotation.State);
                    b.Write(CurrentBlockToBuildWithKey);
                    b.Write((int)CurrentTerrainItemToBuildWith);
                }
            }
        }

        /// <summary>
        /// With no file, falls back to the plain block shape, UpUp rotation and the block pack's
        /// default block. With a file, the stored terrain item type decides what is restored: None
        /// restores the block key, and any other value restores that terrain item.
        /// </summary>
        private void LoadPlayerDetails()
        {
            var fileName = this.GetPlayerDetailsFileName();

            if (File.Exists(fileName))
            {
                using (FileStream fs = File.Open(fileName, FileMode.Open))
                {
                    using (BinaryReader b = new BinaryReader(fs))
                    {
                        var position = new Vector3();
                        position.x = (float)b.ReadDouble();
                        position.y = (float)b.ReadDouble();
                        position.z = (float)b.ReadDouble();

                        var rotation = new Quaternion();
                        rotation.x = (float)b.ReadDouble();
                        rotation.y = (float)b.ReadDouble();
                        rotation.z = (float)b.ReadDouble();
                        rotation.w = (float)b.ReadDouble();

                        // Each value passes through byte on the way to its enum, so only the low 8
                        // bits of the stored int are kept.
                        var shape = (BlockShapes)(byte)b.ReadInt32();
                        var state = (BlockRotationStates)(byte)b.ReadInt32();
                        var blockKey = b.ReadInt32();
                        var terrainItemType = (TerrainItemTypes)(byte)b.ReadInt32();

                        CameraController.Current.transform.position = position;
                        CameraController.Current.transform.rotation = rotation;

                        this.SetCurrentBlockShapeToBuildWith(shape);
                        this.SetCurrentBlockRotation(state);
                        if (terrainItemType == TerrainItemTypes.None)
                            this.SetBlockToUse(blockKey);
                        else
                            this.SetCurrentTerrainItemToBuildWith(terrainItemType);
                    }
                }
            }
            else
            {
                this.SetCurrentBlockShapeToBuildWith(BlockShapes.Block);
                this.SetCurrentBlockRotation(BlockRotationStates.UpUp);
                this.SetDefaultBlockToUse();
            }
        }

        private string GetSettingsFileName()
        {
            return Path.Combine(NewWorldManager.WorldDataPath, "pixcraft.set");
        }

        private string GetPlayerDetailsFileName()
        {
            return Path.Combine(NewWorldManager.WorldDataPath, "playerdetails.set");
        }

        /// <summary>
        /// In build mode, NPC and item targets take priority. Block targeting runs only when
        /// neither is hit, and the player becomes Idle when nothing is hit. Spectator mode forces
        /// Idle and hides the outline every frame.
        /// </summary>
        private void Update()
        {
            if (GameController.Current.ParticipationMode == GameController.ParticipationModes.Build)
            {
                if (!UpdateTargetNonBlock())
                {
                    if (!UpdateTargetBlock())
                    {
                        this.SetPlayerState(PlayerStates.Idle);
                    }
                }
            }
            else if (GameController.Current.ParticipationMode == GameController.ParticipationModes.Spectator)
            {
                this.SetPlayerState(PlayerStates.Idle);
                this.BlockHighlighter.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Casts from the screen centre up to ActivateNPCDistance against NPCColliderMask. A
        /// non-game mode, a miss, or a collider tagged other than Item or NPC clears both targets
        /// and returns false, so block targeting can run instead.
        /// </summary>
        private bool UpdateTargetNonBlock()
        {
            if (GameController.Current.GameMode != GameController.GameModes.InGame)
            {
                this.SetNoTargetNPC();
                this.SetNoTargetItem();
                return false;
            }

            Ray ray = Camera.main.ScreenPointToRay(new Vector3(Camera.main.pixelWidth * 0.5f, Camera.main.pixelHeight * 0.5f));

            if (!Physics.Raycast(ray, out RaycastHit hit, ActivateNPCDistance, NPCColliderMask))
            {
                this.SetNoTargetNPC();
                this.SetNoTargetItem();
                return false;
            }

            var goTag = hit.collider.gameObject.tag;

            if (goTag == "Item")
            {
                return UpdateTargetItem(hit);
            }
            if (goTag == "NPC")
            {
                return UpdateTargetNPC(hit);
            }

            this.SetNoTargetNPC();
            this.SetNoTargetItem();
            return false;
        }

        /// <summary>
        /// Snaps the outline to the targeted item's cell. It returns true once an ItemController is
        /// found, even when the item is not activatable; in that case the player state is left
        /// unchanged.
        /// </summary>
        private bool UpdateTargetItem(RaycastHit hit)
        {
            var normal = GetNormal(hit.normal);
            Vector3 pointInside = GetCenteredBlockPositionFromRayHit(ref hit);
            this.UpdateBlockHighlighterPosition(pointInside, normal);

            var item = hit.collider.GetComponentInParent<ItemController>();
            if (item == null)
            {
                Debug.LogErrorFormat("Failed to get item controller.");
                return false;
            }

            CurrentlyTargetedItem = item;

            var activatableItem = ItemsController.Current.GetActivatableObject(item);
            if (activatableItem != null)
            {
                this.SetPlayerState(PlayerStates.UsingItem);
            }

            return true;
        }

        /// <summary>
        /// OnTargetLost on the previous NPC and OnTargetAcquired on the new one fire only when the
        /// target changes. OnTargetFrame runs every frame the NPC stays targeted.
        /// </summary>
        private bool UpdateTargetNPC(RaycastHit hit)
        {
            BlockHighlighter.gameObject.SetActive(false);

            var npc = hit.collider.GetComponentInParent<NPC>();
            if (npc == null)
            {
                Debug.LogErrorFormat("Failed to get NPC component.");
                this.SetNoTargetNPC();
                return false;
            }

            if (npc != CurrentlyTargetedNPC)
            {
                if (CurrentlyTargetedNPC != null)
                    CurrentlyTargetedNPC.OnTargetLost();
                CurrentlyTargetedNPC = npc;
                CurrentlyTargetedNPC.OnTargetAcquired();
            }

            npc.OnTargetFrame();
            this.SetPlayerState(PlayerStates.InteractingWithNPC);

            return true;
        }

        private void SetNoTargetItem()
        {
            CurrentlyTargetedItem = null;
        }

        /// <summary>
        /// OnTargetLost runs before the reference is cleared; with no current target, nothing is
        /// called.
        /// </summary>
        private void SetNoTargetNPC()
        {
            if (CurrentlyTargetedNPC != null)
                CurrentlyTargetedNPC.OnTargetLost();
            CurrentlyTargetedNPC = null;
        }

        /// <summary>
        /// Updates the block targeting outline.
        /// </summary>
        /// <returns>True if the user is hitting a non empty block.</returns>
        private bool UpdateTargetBlock()
        {
            // Returns true whenever the ray hits a chunk or flowers collider, even if the chunk
            // key is unknown or the block is empty. Only a non-game mode or a miss returns false.
            if (GameController.Current.GameMode != GameController.GameModes.InGame)
                return false;

            var hitInfo = new RaycastHit();
            Transform hitTransform = null;
            var newPos = new Vector3();
            if (!this.GetRayHitDetails(ref newPos, ref hitTransform, out hitInfo))
            {
                this.BlockHighlighter.gameObject.SetActive(false);
                return false;
            }

            var normal = GetNormal(hitInfo.normal);
            this.UpdateBlockHighlighterPosition(newPos, normal);

            // Steps half a block against the face normal, moving from the face centre into the hit
            // block. Example: a top face hit at y 5.0 gives normal (0, 1, 0) and y 4.5, inside the
            // block below the face.
            newPos.x -= ClampFromZero(normal.x, -0.5f, 0.5f);
            newPos.y -= ClampFromZero(normal.y, -0.5f, 0.5f);
            newPos.z -= ClampFromZero(normal.z, -0.5f, 0.5f);

            // The chunk key comes from the ChunkMeshController on the collider's parents; an
            // unknown key is only logged.
            var key = hitInfo.collider.gameObject.GetComponentInParent<ChunkMeshController>().Key;
            if (this.Chunks.ContainsKey(key))
            {
                var c = this.Chunks[key];
                var p = hitTransform.InverseTransformPoint(newPos);
                // The local point is clamped into [0, ChunkSize − 1] on each axis, so rounding at
                // a chunk border cannot index outside the chunk.
                if (p.x >= Chunk.ChunkSizeX)
                    p.x = Chunk.ChunkSizeX - 1;
                else if (p.x < 0)
                    p.x = 0;

                if (p.y >= Chunk.ChunkSizeY)
                    p.y = Chunk.ChunkSizeY - 1;
                else if (p.y < 0)
                    p.y = 0;

                if (p.z >= Chunk.ChunkSizeZ)
                    p.z = Chunk.ChunkSizeZ - 1;
                else if (p.z < 0)
                    p.z = 0;

                var block = c.GetBlockAt(p);
                // Mining materials put the player in Mining. Other non-empty blocks put it in
                // Building, with decal controls enabled only for Ground blocks. An empty block
                // leaves the state unchanged.
                if (MiningController.Current.DoesBlockCountAsMiningMaterial(block))
                {
                    this.SetPlayerState(PlayerStates.Mining);
                }
                else if (block.BlockType != BlockTypes.Empty)
                {
                    this.SetPlayerState(PlayerStates.Building);
                    LevelCanvasController.Current.UpdateIsTargetedBlockDecalable(block.BlockType == BlockTypes.Ground);
                }
            }
            else
            {
                Debug.LogFormat("The chunk key is not in this.Chunks: '{0}'", key);
            }

            return true;
        }

        /// <summary>
        /// Updates the block targeting outline to the new position at the correct normal.
        /// </summary>
        private void UpdateBlockHighlighterPosition(Vector3 newPos, Vector3 normal)
        {
            var highlighterEulerAngles = new Vector3();
            var highlighterPositionAdjustment = new Vector3();
            // The outline is turned to face along the normal and pushed 0.001 off the face. The
            // checks run x, then z, then y, so a zero normal keeps zero rotation and no offset.
            var adjustment = .001f;
            if (normal.x < 0)
            {
                highlighterEulerAngles.y = 90;
                highlighterPositionAdjustment.x = -adjustment;
            }
            else if (normal.x > 0)
            {
                highlighterEulerAngles.y = 270;
                highlighterPositionAdjustment.x = adjustment;
            }
            else if (normal.z > 0)
            {
                highlighterEulerAngles.y = 180;
                highlighterPositionAdjustment.z = adjustment;
            }
            else if (normal.z < 0)
            {
                highlighterEulerAngles.y = 0;
                highlighterPositionAdjustment.z = -adjustment;
            }
            else if (normal.y > 0)
            {
                highlighterEulerAngles.x = 90;
                highlighterPositionAdjustment.y = adjustment;
            }
            else if (normal.y < 0)
            {
                highlighterEulerAngles.x = 270;
                highlighterPositionAdjustment.y = -adjustment;
            }

            this.BlockHighlighter.gameObject.SetActive(true);
            this.BlockHighlighter.transform.position = newPos + highlighterPositionAdjustment;
            this.BlockHighlighter.transform.localEulerAngles = highlighterEulerAngles;
            // The first child moves to newPos minus half the normal, which is the centre of the
            // block behind the hit face.
            this.BlockHighlighter.transform.GetChild(0).position = newPos - (normal / 2);
        }

        /// <summary>
        /// Repeated states are ignored, so PlayerController and the building controls are notified
        /// only on a change.
        /// </summary>
        private void SetPlayerState(PlayerStates state)
        {
            if (state == this.CurrentPlayerState)
                return;

            PlayerController.Current.SetState(state);
            LevelCanvasController.Current.SetBuildingControlsByPlayerState(state);
            this.CurrentPlayerState = state;
        }

        private void SetDefaultBlockToUse()
        {
            var key = BlockPackController.Current.DefaultBlockKey;
            this.SetBlockToUse(key);
        }

        /// <summary>
        /// Flattens the inventory's per-type collections and activates the first Block item whose
        /// BlockKey matches. If none matches, it logs an error and leaves the selection unchanged.
        /// </summary>
        private void SetBlockToUse(int key)
        {
            var invItem = Inventory.Inventory.Current.Items.SelectMany(i => i.Value, (i, v) => new { i, v })
                .Where(a => a.i.Key == InventoryItemTypes.Block && ((InventoryItemTypeBlock)a.v).BlockKey == key)
                .Select(a => a.v)
                .FirstOrDefault();

            if (invItem == null)
            {
                Debug.LogError("No default block found.");
                return;
            }

            invItem.Activate();
        }

        #endregion

        /// <summary>
        /// Resets sunlight and loads the seed, then reserves keys and queues generation for a
        /// VisibleRange × VisibleRange square of chunks starting at the camera's chunk. The square
        /// runs from cx to cx + VisibleRange − 1 and from cz to cz + VisibleRange − 1, so it is not
        /// centred on the camera.
        /// </summary>
        private void LoadWorld()
        {
            SunlightController.Current.Reset();

            // Loads the saved random seed or creates a new one
            SetupSettings();

            // Initial Chunk creation
            Vector3 playerPosition = CameraController.Current.transform.position; // Scene settings load
            // Integer division truncates toward zero, so any camera x strictly between −ChunkSizeX
            // and ChunkSizeX gives cx 0.
            int cx = (int)playerPosition.x / Chunk.ChunkSizeX;
            int cz = (int)playerPosition.z / Chunk.ChunkSizeZ;

            // First create a clean chunk list.  Then we will fill it with Chunks.
            for (int x = cx; x < cx + Current.VisibleRange; x++)
            {
                for (int y = 0; y < DefaultChunksInHeight; y++)
                {
                    for (int z = cz; z < cz + Current.VisibleRange; z++)
                    {
                        var key = ChunkKey.GetChunkKey(x, y, z);
                        // Reserves a null slot for each chunk of the square at every height,
                        // although generation below covers only height 0.
                        if (!this.Chunks.ContainsKey(key))
                            this.Chunks.Add(key, null);
                    }
                }
            }

            PerlinNoiseBiome.Init();
            PerlinNoiseTerrain.Init();

            // Reset before queuing, so HasInitialWorldLoaded counts only chunks from this load.
            this.NumberOfLoadedChunks = 0;
            for (int x = cx; x < cx + Current.VisibleRange; x++)
            {
                for (int z = cz; z < cz + Current.VisibleRange; z++)
                {
                    // Each call queues one create job and one polling coroutine.
                    GenerateChunkForChunkLocation(x, 0, z);
                }
            }

            PlayerScopeSoundController.Current.PlayGameStartedSound();
        }

        /// <summary>
        /// Used by EnableNeighborChunks. Chunks above height 0 first wait one frame. If the chunk
        /// at this key is still saving, the coroutine waits 10 ms and reruns itself, continuing
        /// only after that nested run ends. A chunk is generated only when its key is absent, and
        /// always at height 0.
        /// </summary>
        private IEnumerator CreateChunkAt(Vector3 id)
        {
            string key = ChunkKey.GetChunkKey(id);
            if (id.y > 0)
            {
                yield return null; // wait next frame
            }
            if (this.Chunks.ContainsKey(key) && this.Chunks[key] != null && this.Chunks[key].IsSaving)
            {
                yield return new WaitForSeconds(0.01f); // Loop back and wait if it thinks the chunk is saving
                // The nested run repeats this check, so the wait lasts until the save flag clears.
                yield return StartCoroutine("CreateChunkAt", id);
            }

            if (!this.Chunks.ContainsKey(key))
            {
                this.Chunks.Add(key, null);
                GenerateChunkForChunkLocation((int)id.x, 0, (int)id.z);
            }
        }

        /// <summary>
        /// Builds meshes from the chunk data, tags each submesh's ChunkMeshController with the
        /// chunk key and moves each mesh into place. The chunk's Controller ends up as the
        /// controller of the last non-null submesh visited. The flowers mesh also gets the key, but
        /// its controller is not stored on the chunk. Unloaded items load last, after the meshes
        /// exist.
        /// </summary>
        private void GenerateChunkMeshForChunkLocation(ChunkKey key)
        {
            var cx = key.X;
            var cy = key.Y;
            var cz = key.Z;

            if (!this.Chunks.ContainsKey(key.Key))
            {
                Debug.LogFormat("The chunk key is not in this.Chunks: '{0}'", key);
                return;
            }

            // The mesh origin is chunk coordinates times chunk size on x and z, with y fixed at 0.
            this.Chunks[key.Key].GenerateMesh(cx * Chunk.ChunkSizeX, 0, cz * Chunk.ChunkSizeZ);

            ChunkMeshController controller = null;

            foreach (var chunkMesh in this.Chunks[key.Key].ChunkMeshes.Values)
            {
                if (chunkMesh == null)
                    continue;
                if (chunkMesh.Mesh == null)
                    continue;

                controller = chunkMesh.Mesh.GetComponent<ChunkMeshController>();

                var cKey = new ChunkKey(cx, cy, cz);
                controller.SetKey(cKey);

                // Modifies the position of the mesh
                AdjustMeshPosition(cx, cy, cz, chunkMesh.Mesh);
            }

            this.Chunks[key.Key].Controller = controller;

            if (this.Chunks[key.Key].WaterMesh != null && this.Chunks[key.Key].WaterMesh.Mesh != null)
            {
                // Water is lowered further than the other meshes by WaterLevelBelowSurface.
                AdjustMeshPosition(cx, cy, cz, this.Chunks[key.Key].WaterMesh.Mesh, this.WaterLevelBelowSurface);
            }

            if (this.Chunks[key.Key].FlowersMesh != null && this.Chunks[key.Key].FlowersMesh.Mesh != null)
            {
                AdjustMeshPosition(cx, cy, cz, this.Chunks[key.Key].FlowersMesh.Mesh);

                controller = this.Chunks[key.Key].FlowersMesh.Mesh.GetComponent<ChunkMeshController>();

                var cKey = new ChunkKey(cx, cy, cz);
                controller.SetKey(cKey);
            }

            this.Chunks[key.Key].LoadUnloadedItems();
        }

        /// <summary>
        /// Reserves the key, queues the chunk data build on the create job queue, and starts a
        /// polling coroutine that finishes the chunk on the main thread.
        /// </summary>
        private void GenerateChunkForChunkLocation(int cx, int cy, int cz)
        {
            var key = ChunkKey.GetChunkKey(cx, cy, cz);

            if (!this.Chunks.ContainsKey(key))
                this.Chunks.Add(key, null);

            // Create the data on a thread
            var threadInData = new CreateChunkJobQueueController.CreateChunkInData(cx, cy, cz, DefaultCubeMaterial.name, NewWorldManager.WorldDataPath);
            CreateChunkJobQueueController.Current.QueueData(threadInData);

            // Now check completion
            StartCoroutine("CheckForGeneratedChunk", ChunkKey.GetChunkKey(cx, cy, cz));
        }

        /// <summary>
        /// Coroutine to check for a generated chunk.
        /// </summary>
        private IEnumerator CheckForGeneratedChunk(string key)
        {
            // Polls every 0.1 s. The finished entry is taken and removed under the queue's lock.
            // If that chunk is not yet generated, it is kept in this local and rechecked each
            // cycle rather than looked up again.
            Chunk chunk = null;
            while (true)
            {
                lock (CreateChunkJobQueueController.Current.FinishedChunkLocker)
                {
                    if (CreateChunkJobQueueController.Current.FinishedChunks.ContainsKey(key))
                    {
                        chunk = CreateChunkJobQueueController.Current.FinishedChunks[key];
                        // Removing the entry here keeps any other poller from taking the same
                        // result.
                        CreateChunkJobQueueController.Current.FinishedChunks.Remove(key);
                    }
                }

                if (chunk == null || !chunk.IsGenerated)
                {
                    yield return new WaitForSeconds(0.1f);
                    continue;
                }

                // Break out of the loop as the chunk is now done generating
                break;
            }

            // Replaces the null placeholder; from here on GetChunkSafe returns the chunk.
            this.Chunks[key] = chunk;

            var chunkKey = new ChunkKey(key);
            this.GenerateChunkMeshForChunkLocation(chunkKey);
            // Mesh generation comes first because SetupChunkProperties reads the Controller that
            // GenerateChunkMeshForChunkLocation assigns.
            this.SetupChunkProperties(chunkKey);

            NumberOfLoadedChunks++;
        }

        /// <summary>
        /// Registers the biome for the chunk or reuses an existing one. Farming polling and weather
        /// are set up only when the chunk received a mesh controller; a chunk with no non-null
        /// submesh skips them.
        /// </summary>
        private void SetupChunkProperties(ChunkKey chunkKey)
        {
            // Setup the biome or get it if it exists.
            var biome = BiomesController.Current.AddBiomeFromChunk(chunkKey);

            if (this.Chunks[chunkKey.Key].Controller != null)
            {
                var fc = this.Chunks[chunkKey.Key].Controller.GetComponent<FarmingController>();
                fc.StartFarmingPoller();

                this.Chunks[chunkKey.Key].Controller.BiomeController = biome;
                this.Chunks[chunkKey.Key].Controller.ChunkWeatherController.SetIsRaining(biome.IsRaining, biome.BiomeType);
            }
        }

        /// <summary>
        /// Coroutine to check for a saved chunk.
        /// </summary>
        private IEnumerator CheckForSavedChunk(ChunkKey key)
        {
            // Uses the same polling as CheckForGeneratedChunk, but against the save queue. The
            // chunk leaves the world only after its save result appears.
            Chunk chunk = null;
            while (true)
            {
                lock (SaveChunkJobQueueController.Current.FinishedChunkLocker)
                {
                    if (SaveChunkJobQueueController.Current.FinishedChunks.ContainsKey(key.Key))
                    {
                        chunk = SaveChunkJobQueueController.Current.FinishedChunks[key.Key];
                        SaveChunkJobQueueController.Current.FinishedChunks.Remove(key.Key);
                    }
                }

                if (chunk == null || !chunk.IsGenerated)
                {
                    yield return new WaitForSeconds(0.1f);
                    continue;
                }

                // Break out of the loop as the chunk is now done saving and removing
                break;
            }

            this.RemoveChunkFromWorld(key); 
        }

        /// <summary>
        /// Under ChunkLock, disables the chunk's meshes, detaches its biome and deletes the entry,
        /// so later lookups treat the chunk as unloaded. Unknown keys are ignored.
        /// </summary>
        private void RemoveChunkFromWorld(ChunkKey key)
        {
            lock (ChunkLock)
            {
                if (this.Chunks.ContainsKey(key.Key))
                {
                    var chunk = this.Chunks[key.Key];
                    if (chunk != null)
                        chunk.DisableChunkMesh();
                    BiomesController.Current.RemoveBiomeFromChunk(key);
                    // destroy chunk here
                    this.Chunks[key.Key] = null;
                    this.Chunks.Remove(key.Key);
                }
            }
        }

        /// <summary>
        /// 0 stays 0, negatives give lessThanZero and positives give greaterThanZero. Exact
        /// comparison with 0 works here because GetNormal produces only −1, 0 or 1.
        /// </summary>
        private float ClampFromZero(float v, float lessThanZero, float greaterThanZero)
        {
            if (v == 0)
                return 0;
            if (v < 0)
                return lessThanZero;

            return greaterThanZero;
        }

        /// <summary>
        /// Shows a preparing indicator and polls every 0.1 s until every entry in Chunks is
        /// non-null and generated, so no placeholder or half-built chunk is skipped. Each chunk is
        /// then queued for saving with its matching village data, and a second coroutine tracks
        /// completion.
        /// </summary>
        private IEnumerator SaveAllChunks(bool returnToMainMenu)
        {
            LevelCanvasController.Current.SetPreparingToSave(true);
            while (true)
            {
                var haveAllChunksGenerated = true;
                foreach (var chunkKey in this.Chunks.Keys)
                {
                    if (this.Chunks[chunkKey] == null || !this.Chunks[chunkKey].IsGenerated)
                    {
                        haveAllChunksGenerated = false;
                        break;
                    }
                }

                if (haveAllChunksGenerated)
                    break;

                // Yield the next update
                yield return new WaitForSeconds(0.1f);
            }

            LevelCanvasController.Current.SetPreparingToSave(false);

            var savedChunkKeys = new List<string>();
            foreach (var key in this.Chunks.Keys)
            {
                if (this.Chunks[key] == null || !this.Chunks[key].IsGenerated)
                    continue;

                var villages = VillageController.Current.GetSaveData();
                // SingleOrDefault returns the default when no village matches this chunk and
                // throws if more than one matches.
                var village = villages.Where(v => v.Key.Key == key).SingleOrDefault();
    
                var threadInData = new SaveChunkJobQueueController.SaveChunkInData(NewWorldManager.WorldDataPath, new ChunkKey(key), this.Chunks[key], village);
                SaveChunkJobQueueController.Current.QueueData(threadInData);
                savedChunkKeys.Add(key);
            }

            var data = new CheckForAllSavedChunksData { SavedChunkKeys = savedChunkKeys, ReturnToMainMenu = returnToMainMenu };

            StartCoroutine("CheckForAllSavedChunks", data);
        }

        /// <summary>
        /// Counts how many of this save's keys appear in the save queue's finished results and
        /// updates the progress display. When all have arrived, it removes exactly those entries
        /// and stops polling. It then plays the saved sound and, if requested, returns to the main
        /// menu.
        /// </summary>
        private IEnumerator CheckForAllSavedChunks(CheckForAllSavedChunksData data)
        {
            while (true)
            {
                lock (SaveChunkJobQueueController.Current.FinishedChunkLocker)
                {
                    // Only this save's chunks: chunks disabled by movement wait for their own entries (CheckForSavedChunk)
                    var finishedChunkCount = data.SavedChunkKeys.Count(SaveChunkJobQueueController.Current.FinishedChunks.ContainsKey);
                    // Progress is shown as chunks queued by this save against chunks finished.
                    LevelCanvasController.Current.SetShowSavingGame(true, data.SavedChunkKeys.Count, finishedChunkCount);
                    if (finishedChunkCount >= data.SavedChunkKeys.Count)
                    {
                        LevelCanvasController.Current.SetShowSavingGame(false);
                        data.SavedChunkKeys.ForEach(key => SaveChunkJobQueueController.Current.FinishedChunks.Remove(key));
                        break;
                    }
                }

                // Yield the next update
                yield return new WaitForSeconds(0.1f);
            }

            PlayerScopeSoundController.Current.PlayGameSavedSound();

            if (data.ReturnToMainMenu)
            {
                GC.Collect();
                StartCoroutine("ReturnToMainMenuCoroutine");
            }
        }

        /// <summary>
        /// Clears all three job queues. Under ChunkLock it then disables every loaded chunk's
        /// meshes and empties Chunks, skipping null placeholders. Finally it loads the LoadMainMenu
        /// scene.
        /// </summary>
        private IEnumerator ReturnToMainMenuCoroutine()
        {
            LevelCanvasController.Current.SetShowLoading(true);
            CreateChunkJobQueueController.Current.ClearQueue();
            UpdateChunkJobQueueController.Current.ClearQueue();
            SaveChunkJobQueueController.Current.ClearQueue();

            lock (ChunkLock)
            {
                foreach (var chunkKey in this.Chunks.Keys)
                {
                    if (this.Chunks[chunkKey] == null)
                        continue;

                    // A chunk still generating causes one 0.1 s wait before its mesh is disabled.
                    lock (this.Chunks[chunkKey].IsGeneratedLocker)
                        if (!this.Chunks[chunkKey].IsGenerated)
                            yield return new WaitForSeconds(0.1f);

                    this.Chunks[chunkKey].DisableChunkMesh();
                }

                this.Chunks.Clear();
            }

            System.GC.Collect();

            UnityEngine.SceneManagement.SceneManager.LoadScene("LoadMainMenu");
        }

        /// <summary>
        /// Treats the menu as opened from within a running game.
        /// </summary>
        public void ShowGameMenu(bool show)
        {
            ShowGameMenu(show, true);
        }

        /// <summary>
        /// Opening the menu sets GameMode to MenuOpen, which stops targeting and block editing
        /// until it is closed. inGame is only passed on to the canvas.
        /// </summary>
        public void ShowGameMenu(bool show, bool inGame)
        {
            GameController.Current.GameMode = show ? GameController.GameModes.MenuOpen : GameController.GameModes.InGame;
            LevelCanvasController.Current.SetShowMenu(show, inGame);
        }

        public void ShowMap(bool show)
        {
            LevelCanvasController.Current.SetShowMap(show);
        }

        /// <summary>
        /// Player details are written synchronously; chunks are saved afterwards by background
        /// jobs.
        /// </summary>
        public void SaveGame()
        {
            SavePlayerDetails();
            StartCoroutine(SaveAllChunks(false));
        }

        public void SaveGameAndReturnToMainMenu()
        {
            SavePlayerDetails();
            StartCoroutine(SaveAllChunks(true));
        }

        /// <summary>
        /// Skips all saving, so chunk edits not yet saved are lost when the scene changes.
        /// </summary>
        public void DoNOTSaveGameAndReturnToMainMenu()
        {
            GC.Collect();
            StartCoroutine("ReturnToMainMenuCoroutine");
        }

        /// <summary>
        /// Finds the block behind the targeted face and plays hit effects. It then either damages a
        /// mining material or removes an ordinary block, queues an update of the chunk and
        /// refreshes neighbours. Nothing happens outside game mode, on a miss, for an unknown
        /// chunk, or for a chunk still generating.
        /// </summary>
        public void RemoveBlockAtCurrentPosition()
        {
            if (GameController.Current.GameMode != GameController.GameModes.InGame)
                return;

            var blockKey = ChunkKey.Empty;

            var hitInfo = new RaycastHit();
            Transform hitTransform = null;
            var newPos = new Vector3();
            if (!this.GetRayHitDetails(ref newPos, ref hitTransform, out hitInfo))
                return;

            var normal = this.GetNormal(hitInfo.normal);

            newPos.x -= ClampFromZero(normal.x, -0.5f, 0.5f);
            newPos.y -= ClampFromZero(normal.y, -0.5f, 0.5f);
            newPos.z -= ClampFromZero(normal.z, -0.5f, 0.5f);
            blockKey = new ChunkKey(newPos);

            var id = hitInfo.collider.gameObject.GetComponentInParent<ChunkMeshController>().Id;
            var chunkKey = new ChunkKey(id);
            if (!this.Chunks.ContainsKey(chunkKey.Key))
            {
                Debug.LogFormat("The chunk key is not in this.Chunks: '{0}'", chunkKey);
                return;
            }

            var c = this.Chunks[chunkKey.Key];

            var isGenerated = false;
            // Edits are refused while the chunk is still generating; the flag is read under the
            // chunk's own lock.
            lock (c.IsGeneratedLocker)
            {
                isGenerated = c.IsGenerated;
            }

            if (!isGenerated)
                return;

            var pointToRemoveNewBlockAt = hitTransform.InverseTransformPoint(newPos);

            // The tool animation and hit effect run on every hit, including hits that do not break
            // a mining block.
            PlayerController.Current.UseTool();

            PlayBlockHitParticleEffect(hitInfo.point, pointToRemoveNewBlockAt, c);

            Chunk left, right, near, far, farLeft, farRight, nearLeft, nearRight;
            this.GetSurroundingChunks(c, out left, out right, out near, out far, out farLeft, out farRight, out nearLeft, out nearRight);

            var shouldRebuildChunk = false;

            // Mining materials take damage instead of vanishing. HandleMinedMaterialAttacked deals
            // 2 damage, and only a hit that destroys the block removes it and credits the
            // material. A hit that does not destroy it plays the mining sound and returns before
            // any chunk update.
            if (c.IsBlockMinedMaterial((int)pointToRemoveNewBlockAt.x, (int)pointToRemoveNewBlockAt.y, (int)pointToRemoveNewBlockAt.z))
            {
                var shouldRemoveBlock = false;
                var shouldUpdateChunk = false;
                this.HandleMinedMaterialAttacked(c, (int)pointToRemoveNewBlockAt.x, (int)pointToRemoveNewBlockAt.y, (int)pointToRemoveNewBlockAt.z, ref shouldRemoveBlock, ref shouldUpdateChunk);
                if (shouldRemoveBlock)
                {
                    shouldRebuildChunk = c.RemoveNewBlockAt((int)pointToRemoveNewBlockAt.x, (int)pointToRemoveNewBlockAt.y, (int)pointToRemoveNewBlockAt.z,
                        left, right, near, far, farLeft, farRight, nearLeft, nearRight, false);
                    var blockData = c.GetBlockData((int)pointToRemoveNewBlockAt.x, (int)pointToRemoveNewBlockAt.y, (int)pointToRemoveNewBlockAt.z) as IAttackableBlockType;
                    if (blockData == null)
                    {
                        Debug.LogErrorFormat("{0} is not a BlockTypeMiningMaterial.", pointToRemoveNewBlockAt);
                        return;
                    }

                    LevelCanvasController.Current.ShowMaterialCollected(blockData.Material.Type);
                    GameController.Current.AmountOfWoodMined++;
                }

                PlayerScopeSoundController.Current.PlayMineWoodSound();

                if (!shouldUpdateChunk)
                    return;
            }
            else
            {
                shouldRebuildChunk = c.RemoveNewBlockAt((int)pointToRemoveNewBlockAt.x, (int)pointToRemoveNewBlockAt.y, (int)pointToRemoveNewBlockAt.z,
                    left, right, near, far, farLeft, farRight, nearLeft, nearRight, false);

                PlayerScopeSoundController.Current.PlayDestroyBlockSound();
                GameController.Current.NumberOfBlocksDestroyed++;
            }

            c.CleanupMeshData();

            // Queued as a removal (isAddBlock false) at the local block coordinates.
            this.UpdateChunk(blockKey, chunkKey, (int)pointToRemoveNewBlockAt.x, (int)pointToRemoveNewBlockAt.y, (int)pointToRemoveNewBlockAt.z, false);    

            // When RemoveNewBlockAt reports a rebuild, lighting is refreshed in all eight
            // surrounding chunks, and only while lighting is on; each chunk is requeued only if
            // dirty. Otherwise only edge neighbours that share a face with the removed block are
            // updated.
            if (shouldRebuildChunk)
            {
                if (this.LightingEnabled)
                {
                    UpdateChunkLighting(new Vector3(id.x - 1, id.y, id.z), left);
                    UpdateChunkLighting(new Vector3(id.x + 1, id.y, id.z), right);
                    UpdateChunkLighting(new Vector3(id.x, id.y, id.z - 1), near);
                    UpdateChunkLighting(new Vector3(id.x, id.y, id.z + 1), far);
                    UpdateChunkLighting(new Vector3(id.x - 1, id.y, id.z + 1), farLeft);
                    UpdateChunkLighting(new Vector3(id.x + 1, id.y, id.z + 1), farRight);
                    UpdateChunkLighting(new Vector3(id.x - 1, id.y, id.z - 1), nearLeft);
                    UpdateChunkLighting(new Vector3(id.x + 1, id.y, id.z - 1), nearRight);
                }
            }
            else
            {
                this.RebuildNeighborChunks(id, pointToRemoveNewBlockAt, left, right, near, far);
            }
        }

        /// <summary>
        /// Moves and clears the particle system only when the block position changes, so repeated
        /// hits on one block keep adding to the running effect.
        /// </summary>
        private void PlayBlockHitParticleEffect(Vector3 point, Vector3 pointToRemoveNewBlockAt, Chunk chunk)
        {
            var pos = chunk.LocalPositionToWorldPosition(pointToRemoveNewBlockAt);

            if (this.BlockHitParticleEffect.transform.position != pos)
            {
                this.BlockHitParticleEffect.transform.position = pos;
                this.BlockHitParticleEffect.Clear();
            }

            this.BlockHitParticleEffect.Play();
        }

        /// <summary>
        /// HandleAttack(2) reports whether the block is destroyed; on destruction one unit of its
        /// material goes into the inventory. Both ref outputs receive the same result. They keep
        /// their incoming values when the block is not attackable.
        /// </summary>
        private void HandleMinedMaterialAttacked(Chunk chunk, int x, int y, int z, ref bool shouldRemoveBlock, ref bool shouldRebuildChunk)
        {
            var attackableBlockType = chunk.GetBlockData(x, y, z) as IAttackableBlockType;
            if (attackableBlockType == null)
            {
                Debug.LogErrorFormat("{0}:{1}:{2} is not if type IAttackableBlockType.", x, y, z);
                return;
            }

            var shouldRemove = attackableBlockType.HandleAttack(2);
            if (shouldRemove)
            {
                Inventory.Inventory.Current.IncreaseItemAmount(InventoryItemTypes.MiningMaterial, attackableBlockType.Material.Name, 1);
            }

            shouldRemoveBlock = shouldRemove;
            shouldRebuildChunk = shouldRemove;
        }

        /// <summary>
        /// Refreshes only neighbours across a shared face. A block at local x 0 updates the left
        /// chunk at x ChunkSizeX − 1, and a block at x ChunkSizeX − 1 updates the right chunk at x
        /// 0; near and far work the same way on z. Interior blocks pass a null chunk, which
        /// UpdateNeighborChunk ignores. Diagonal chunks are never touched.
        /// </summary>
        private void RebuildNeighborChunks(Vector3 id, Vector3 pointToRemoveNewBlockAt, Chunk left, Chunk right, Chunk near, Chunk far)
        {
            Chunk neighborChunk = null;
            Vector3 neighborChunkId = new Vector3();
            Vector3 neighborBlockPos = pointToRemoveNewBlockAt;
            if ((int)pointToRemoveNewBlockAt.x == 0)
            {
                neighborChunk = left; neighborChunkId = new Vector3(id.x - 1, id.y, id.z);
                neighborBlockPos.x = Chunk.ChunkSizeX - 1;
            }
            else if ((int)pointToRemoveNewBlockAt.x == Chunk.ChunkSizeX - 1)
            {
                neighborChunk = right; neighborChunkId = new Vector3(id.x + 1, id.y, id.z);
                neighborBlockPos.x = 0;
            }
            this.UpdateNeighborChunk(neighborChunk, neighborChunkId, (int)neighborBlockPos.x, (int)neighborBlockPos.y, (int)neighborBlockPos.z);

            neighborChunk = null;
            neighborChunkId = new Vector3();
            neighborBlockPos = pointToRemoveNewBlockAt;
            if ((int)pointToRemoveNewBlockAt.z == 0)
            {
                neighborChunk = near; neighborChunkId = new Vector3(id.x, id.y, id.z - 1);
                neighborBlockPos.z = Chunk.ChunkSizeZ - 1;
            }
            else if ((int)pointToRemoveNewBlockAt.z == Chunk.ChunkSizeZ - 1)
            {
                neighborChunk = far; neighborChunkId = new Vector3(id.x, id.y, id.z + 1);
                neighborBlockPos.z = 0;
            }
            this.UpdateNeighborChunk(neighborChunk, neighborChunkId, (int)neighborBlockPos.x, (int)neighborBlockPos.y, (int)neighborBlockPos.z);
        }

        /// <summary>
        /// Steps half a block out along the face normal, into the empty cell in front of the hit
        /// face. With placeBlock false, a decal is applied to the hit block instead. Selection
        /// priority: an item index first, then a block when no terrain item is set, otherwise the
        /// terrain item.
        /// </summary>
        public void PlaceBlockAtCurrentPosition(bool placeBlock)
        {
            if (GameController.Current.GameMode != GameController.GameModes.InGame)
                return;

            var blockKey = ChunkKey.Empty;

            var hitInfo = new RaycastHit();
            Transform hitTransform = null;
            var newPos = new Vector3();
            if (!this.GetRayHitDetails(ref newPos, ref hitTransform, out hitInfo))
                return;

            var normal = this.GetNormal(hitInfo.normal);

            newPos.x += ClampFromZero(normal.x, -0.5f, 0.5f);
            newPos.y += ClampFromZero(normal.y, -0.5f, 0.5f);
            newPos.z += ClampFromZero(normal.z, -0.5f, 0.5f);
            blockKey = new ChunkKey(newPos);

            // A pooled cube already registered at this world position means an earlier placement
            // there is still waiting for its chunk update, so this placement is ignored.
            if (this.PlacedBlocksToDestroy.ContainsKey(blockKey.Key))
                return;

            // The chunk id of the hit mesh; it shifts by one below when the new cell lies across a
            // chunk border.
            var id = hitInfo.collider.gameObject.GetComponentInParent<ChunkMeshController>().Id;

            var pointToPlaceNewBlockAt = hitTransform.InverseTransformPoint(newPos);
            // When the target cell falls outside the hit chunk, it wraps into the neighbour on one
            // axis only. Example: local x −1 becomes ChunkSizeX − 1 in the chunk at id.x − 1. The
            // checks are exclusive, so only the first out-of-range axis, in order x then z, is
            // wrapped.
            if (pointToPlaceNewBlockAt.x < 0)
            {
                pointToPlaceNewBlockAt.x = Chunk.ChunkSizeX - 1;
                id.x--;
            }
            else if (pointToPlaceNewBlockAt.x >= Chunk.ChunkSizeX)
            {
                pointToPlaceNewBlockAt.x = 0;
                id.x++;
            }
            else if (pointToPlaceNewBlockAt.z < 0)
            {
                pointToPlaceNewBlockAt.z = Chunk.ChunkSizeZ - 1;
                id.z--;
            }
            else if (pointToPlaceNewBlockAt.z >= Chunk.ChunkSizeZ)
            {
                pointToPlaceNewBlockAt.z = 0;
                id.z++;
            }

            var chunkKey = new ChunkKey(id);
            // If the target chunk is not loaded or not finished, placement is cancelled before any
            // placeholder is made.
            var c = this.GetChunkSafe(chunkKey);
            if (c == null)
                return;

            var isGenerated = false;
            lock (c.IsGeneratedLocker)
            {
                isGenerated = c.IsGenerated;
            }

            if (!isGenerated)
                return;

            // A pooled cube is shown at the target and recorded by key; CheckForUpdatedChunk
            // returns it to the pool after the rebuilt mesh is generated.
            var go = ObjectPoolerController.Current.GetObjectOfType("cube");
            go.transform.position = newPos;

            PlacedBlocksToDestroy.Add(blockKey.Key, go);

            Chunk left, right, near, far, farLeft, farRight, nearLeft, nearRight;
            this.GetSurroundingChunks(c, out left, out right, out near, out far, out farLeft, out farRight, out nearLeft, out nearRight);

            var shouldRebuildTheChunk = false;
            if (this.CurrentItemToBuildWithIndex != -1)
            {
                var item = ItemsController.Current.Items[this.CurrentItemToBuildWithIndex];
                // Placing an item needs at least one in the inventory, and the count drops by one.
                // With none, nothing is placed, but the chunk update below still runs.
                if (Inventory.Inventory.Current.CanUseItem(InventoryItemTypes.Item, item.Name, 1))
                {
                    c.AddActivatableObjectAt(item, pointToPlaceNewBlockAt, null);
                    Inventory.Inventory.Current.IncreaseItemAmount(InventoryItemTypes.Item, item.Name, -1);
                    LevelCanvasController.Current.RefreshCurrentInventoryItemToUse();
                    PlayerScopeSoundController.Current.PlayPlaceItemSound();

                    GameController.Current.NumberOfItemsPlaced++;
                    AnalyticsController.Current.ItemPlaced(item);
                }
            }
            else if(this.CurrentTerrainItemToBuildWith == TerrainItemTypes.None)
            {
                if (placeBlock)
                {
                    c.AddNewBlockAt((int)pointToPlaceNewBlockAt.x, (int)pointToPlaceNewBlockAt.y, (int)pointToPlaceNewBlockAt.z, this.CurrentBlockToBuildWithKey,
                        this.CurrentBlockShapeToBuildWith, this.CurrentBlockRotation, left, right, near, far, farLeft, farRight, nearLeft, nearRight);
                    PlayerScopeSoundController.Current.PlayPlaceBlockSound();

                    GameController.Current.NumberOfBlocksBuilt++;
                    AnalyticsController.Current.BlockBuilt(this.CurrentBlockToBuildWithKey);
                }
                else
                {
                    // The decal side follows the face normal, and nx, ny, nz step back by one
                    // against the normal from the empty cell to the hit block. Example: a top face
                    // hit has normal y 1, so ny is −1 and the decal goes on the block below the
                    // placement cell.
                    var cubeSide = this.GetCubeSideFromHitNormal(normal);
                    var nx = normal.x < 0 ? 1 : normal.x > 0 ? -1 : 0;
                    var ny = normal.y < 0 ? 1 : normal.y > 0 ? -1 : 0;
                    var nz = normal.z < 0 ? 1 : normal.z > 0 ? -1 : 0;
                    c.SetBlockDecal((int)pointToPlaceNewBlockAt.x + nx, (int)pointToPlaceNewBlockAt.y + ny, (int)pointToPlaceNewBlockAt.z + nz, cubeSide, this.CurrentBlockToBuildWithKey);
                    PlayerScopeSoundController.Current.PlayPlaceBlockSound();

                    GameController.Current.NumberOfDecalsPlaced++;
                    AnalyticsController.Current.DecalPlaced(this.CurrentBlockToBuildWithKey);

                    shouldRebuildTheChunk = true;
                }
            }
            else
            {
                c.AddTerrainItemAt((int)pointToPlaceNewBlockAt.x, (int)pointToPlaceNewBlockAt.y, (int)pointToPlaceNewBlockAt.z, this.CurrentTerrainItemToBuildWith,
                    this.CurrentBlockShapeToBuildWith, this.CurrentBlockRotation, left, right, near, far, farLeft, farRight, nearLeft, nearRight, false, true);
                PlayerScopeSoundController.Current.PlayPlaceBlockSound();

                GameController.Current.NumberOfTerrainItemsPlaced++;
                AnalyticsController.Current.TerrainItemPlaced(this.CurrentTerrainItemToBuildWith);
            }

            // Cached mesh data is cleared only when lighting is on or a decal was applied.
            if (this.LightingEnabled || shouldRebuildTheChunk)
            {
                c.CleanupMeshData();
            }

            // Relight the chunk mesh.
            this.UpdateChunk(blockKey, chunkKey, (int)pointToPlaceNewBlockAt.x, (int)pointToPlaceNewBlockAt.y, (int)pointToPlaceNewBlockAt.z, true);

            // Each of the eight neighbours is requeued only if it is dirty; see
            // UpdateChunkLighting.
            if (this.LightingEnabled)
            {
                this.UpdateChunkLighting(new Vector3(id.x - 1, id.y, id.z), left);
                this.UpdateChunkLighting(new Vector3(id.x + 1, id.y, id.z), right);
                this.UpdateChunkLighting(new Vector3(id.x, id.y, id.z - 1), near);
                this.UpdateChunkLighting(new Vector3(id.x, id.y, id.z + 1), far);
                this.UpdateChunkLighting(new Vector3(id.x - 1, id.y, id.z + 1), farLeft);
                this.UpdateChunkLighting(new Vector3(id.x + 1, id.y, id.z + 1), farRight);
                this.UpdateChunkLighting(new Vector3(id.x - 1, id.y, id.z - 1), nearLeft);
                this.UpdateChunkLighting(new Vector3(id.x + 1, id.y, id.z - 1), nearRight);
            }

            PlayerController.Current.UseTool();
        }

        /// <summary>
        /// Disables a chunk.  If it is dirty or it doesn't file on disk, then it wall save to disk then remove from the world.
        /// Otherwise it will immediately remove from the world.
        /// </summary>
        public void DisableChunk(ChunkKey key)
        {
            // Village data is looked up first, so the chunk's village goes into the same save job.
            var villages = VillageController.Current.GetSaveData();
            var village = villages.Where(v => v.Key == key).SingleOrDefault();

            var fileName = ChunkSerializer.GetChunkSaveFileName(NewWorldManager.WorldDataPath, key.Key);
            if (this.Chunks[key.Key].IsDirty || !File.Exists(fileName))
            {
                var data = new SaveChunkJobQueueController.SaveChunkInData(NewWorldManager.WorldDataPath, key, this.Chunks[key.Key], village);
                SaveChunkJobQueueController.Current.QueueData(data);
                // The chunk stays in Chunks until its save result arrives; CheckForSavedChunk then
                // removes it.
                StartCoroutine("CheckForSavedChunk", key);
            }
            else
            {
                this.RemoveChunkFromWorld(key);
            }

            // The village is disabled immediately, whether or not the chunk is still being saved.
            VillageController.Current.DisableVillage(key);
        }

        /// <summary>
        /// Starts CreateChunkAt for the given chunk and, at each height below
        /// DefaultChunksInHeight, for its four side and four corner neighbours. CreateChunkAt
        /// ignores keys already present, so repeated calls add only missing chunks.
        /// </summary>
        public void EnableNeighborChunks(Vector3 id)
        {
            int cx = (int)id.x;
            int cy = (int)id.y;
            int cz = (int)id.z;

            StartCoroutine("CreateChunkAt", id);
            for (cy = 0; cy < DefaultChunksInHeight; cy++)
            {
                // The Neighbor Chunks
                StartCoroutine("CreateChunkAt", new Vector3(cx + 1, cy, cz));
                StartCoroutine("CreateChunkAt", new Vector3(cx - 1, cy, cz));
                StartCoroutine("CreateChunkAt", new Vector3(cx, cy, cz + 1));
                StartCoroutine("CreateChunkAt", new Vector3(cx, cy, cz - 1));

                // The corner Chunks
                StartCoroutine("CreateChunkAt", new Vector3(cx + 1, cy, cz + 1));
                StartCoroutine("CreateChunkAt", new Vector3(cx - 1, cy, cz + 1));
                StartCoroutine("CreateChunkAt", new Vector3(cx + 1, cy, cz - 1));
                StartCoroutine("CreateChunkAt", new Vector3(cx - 1, cy, cz - 1));
            }
        }

        public void ActivateCurrentNPC()
        {
            if (this.CurrentlyTargetedNPC == null)
                return;

            this.CurrentlyTargetedNPC.OnActivate();
        }

        /// <summary>
        /// Opening the tool bag sets GameMode to MenuOpen and closing it restores InGame, as
        /// ShowGameMenu does; the shop and library toggles leave the mode alone.
        /// </summary>
        public void SetShowToolBag(bool show)
        {
            GameController.Current.GameMode = show ? GameController.GameModes.MenuOpen : GameController.GameModes.InGame;
            LevelCanvasController.Current.SetShowToolBag(show);
        }

        public void SetShowShop(bool show)
        {
            LevelCanvasController.Current.SetShowShop(show);
        }

        public void SetShowLibrary(bool show)
        {
            LevelCanvasController.Current.SetShowLibrary(show);
        }

        public void SetShowBlockRotation(bool show)
        {
            GameController.Current.GameMode = show ? GameController.GameModes.MenuOpen : GameController.GameModes.InGame;
            LevelCanvasController.Current.SetShowBlockRotation(show);
        }

        /// <summary>
        /// These three setters keep one selection active at a time: a block key, a terrain item or
        /// an item index. Each clears the other two to 0, None and −1.
        /// </summary>
        public void SetCurrentBlockToBuildWithKey(int blockKey)
        {
            this.CurrentBlockToBuildWithKey = blockKey;
            this.CurrentTerrainItemToBuildWith = TerrainItemTypes.None;
            this.CurrentItemToBuildWithIndex = -1;
        }

        public void SetCurrentTerrainItemToBuildWith(TerrainItemTypes terrainItemType)
        {
            this.CurrentBlockToBuildWithKey = 0;
            this.CurrentTerrainItemToBuildWith = terrainItemType;
            this.CurrentItemToBuildWithIndex = -1;
        }

        public void SetCurrentItemToBuildWith(int index)
        {
            this.CurrentBlockToBuildWithKey = 0;
            this.CurrentTerrainItemToBuildWith = TerrainItemTypes.None;
            this.CurrentItemToBuildWithIndex = index;
        }

        /// <summary>
        /// Integer overloads convert through byte, keeping only the low 8 bits before the enum
        /// cast.
        /// </summary>
        public void SetCurrentBlockShapeToBuildWith(int shape)
        {
            this.SetCurrentBlockShapeToBuildWith((BlockShapes)(byte)shape);
        }

        /// <summary>
        /// Also updates the canvas and records an analytics menu event, including when
        /// LoadPlayerDetails calls it.
        /// </summary>
        public void SetCurrentBlockShapeToBuildWith(BlockShapes shape)
        {
            this.CurrentBlockShapeToBuildWith = shape;
            LevelCanvasController.Current.SetBlockShape(shape);
            AnalyticsController.Current.MenuButtonClicked(string.Format("Block Shape - {0}", shape));
        }

        public void SetCurrentBlockRotation(int state)
        {
            this.SetCurrentBlockRotation((BlockRotationStates)(byte)state);
        }

        public void SetCurrentBlockRotation(BlockRotationStates state)
        {
            this.CurrentBlockRotation = RotatedCubeFaceSelector.Get(state);
            LevelCanvasController.Current.SetBlockRotation(state);
            AnalyticsController.Current.MenuButtonClicked(string.Format("Block Rotation - {0}", state));
        }

        /// <summary>
        /// Neighbours are looked up from the chunk's own neighbour keys; any neighbour not loaded,
        /// or still a null placeholder, comes back null.
        /// </summary>
        public void GetSurroundingChunks(Chunk chunk, out Chunk left, out Chunk right, out Chunk near, out Chunk far, out Chunk farLeft, out Chunk farRight, out Chunk nearLeft, out Chunk nearRight)
        {
            this.GetSurroundingChunks(chunk, out left, out right, out near, out far);
            farLeft = this.GetChunkSafe(chunk.FarLeftKey);
            farRight = this.GetChunkSafe(chunk.FarRightKey);
            nearLeft = this.GetChunkSafe(chunk.NearLeftKey);
            nearRight = this.GetChunkSafe(chunk.NearRightKey);
        }

        public void GetSurroundingChunks(ChunkKey chunkKey, out Chunk left, out Chunk right, out Chunk near, out Chunk far)
        {
            var c = this.GetChunkSafe(chunkKey);
            this.GetSurroundingChunks(c, out left, out right, out near, out far);
        }

        public void GetSurroundingChunks(Chunk chunk, out Chunk left, out Chunk right, out Chunk near, out Chunk far)
        {
            left = this.GetChunkSafe(chunk.LeftKey);
            right = this.GetChunkSafe(chunk.RightKey);
            near = this.GetChunkSafe(chunk.NearKey);
            far = this.GetChunkSafe(chunk.FarKey);
        }

        /// <summary>
        /// Runs under ChunkLock and skips placeholders.
        /// </summary>
        public void UpdateChunkGraphicsLevelMaterials()
        {
            lock (ChunkLock)
            {
                // Setup chunk materials
                foreach (KeyValuePair<string, Chunk> chunk in this.Chunks)
                {
                    if (chunk.Value == null)
                        continue;

                    chunk.Value.UpdateGraphicsLevelMaterials();
                }
            }
        }

        /// <summary>
        /// When the player is aiming at a chunk, that chunk is relit first, followed by all others.
        /// If the aimed-at chunk is not in Chunks, nothing is relit. With no aim, every chunk is
        /// relit. Each chunk is marked dirty so UpdateChunkLighting will queue its update.
        /// </summary>
        public void RecalculateLighting(bool fromGUI = false)
        {
            List<Chunk> chunks = new List<Chunk>();

            // First determine what chunks need to be updated.
            var hitInfo = new RaycastHit();
            Transform hitTransform = null;
            var newPos = new Vector3();
            if (this.GetRayHitDetails(ref newPos, ref hitTransform, out hitInfo))
            {
                var normal = this.GetNormal(hitInfo.normal);

                newPos.x -= ClampFromZero(normal.x, -0.5f, 0.5f);
                newPos.y -= ClampFromZero(normal.y, -0.5f, 0.5f);
                newPos.z -= ClampFromZero(normal.z, -0.5f, 0.5f);

                var id = hitInfo.collider.gameObject.GetComponentInParent<ChunkMeshController>().Id;

                var chunkKey = new ChunkKey(id);

                if (this.Chunks.ContainsKey(chunkKey.Key))
                {
                    chunks.Add(this.Chunks[chunkKey.Key]);
                    // Null placeholders pass through this filter and are skipped in the loop
                    // below.
                    chunks.AddRange(this.Chunks.Where(k => k.Key != chunkKey.Key).Select(k => k.Value));
                }
            }
            else
            {
                chunks.AddRange(this.Chunks.Values);
            }

            foreach (var c in chunks)
            {
                if (c == null)
                    continue;

                c.MarkAsDirty();
                this.RebuildChunkLighting(c);
            }

            if (fromGUI)
                PlayerScopeSoundController.Current.PlayUIRecalculateLightingSound();
        }

        /// <summary>
        /// Persists the choice. Turning lighting on relights every chunk; turning it off triggers
        /// no rebuild.
        /// </summary>
        public void EnableLighting(bool enabled)
        {
            this.LightingEnabled = enabled;
            if (enabled)
            {
                this.RecalculateLighting();
            }
        }

        /// <summary>
        /// Ignored for null or clean chunks. Queues a whole-chunk update with block coordinates −1
        /// and an empty block key. It then updates any edge neighbour that shares a face with
        /// updatedBlockPos.
        /// </summary>
        public void UpdateChunk(Chunk chunk, Vector3 updatedBlockPos)
        {
            if (chunk == null)
                return;

            // If the chunk is not dirty then it was an update with no reason to perform
            if (!chunk.IsDirty)
                return;

            this.UpdateChunk(ChunkKey.Empty, chunk.Key, -1, -1, -1, false);

            Chunk left, right, near, far;
            GetSurroundingChunks(chunk, out left, out right, out near, out far);
            RebuildNeighborChunks(chunk.Key.Id, updatedBlockPos, left, right, near, far);
        }

        /// <summary>
        /// Queues the update job and a coroutine that waits for it. newBlockKey is ChunkKey.Empty
        /// when no placeholder cube needs releasing.
        /// </summary>
        public void UpdateChunk(ChunkKey newBlockKey, ChunkKey chunkKey, int blockAddedX, int blockAddedY, int blockAddedZ, bool isAddBlock)
        {
            var threadInData = new UpdateChunkJobQueueController.UpdateChunkInData(DefaultCubeMaterial.name, chunkKey, blockAddedX, blockAddedY, blockAddedZ, isAddBlock);
            UpdateChunkJobQueueController.Current.QueueData(threadInData);

            StartCoroutine("CheckForUpdatedChunk", new ChunkKey[] { chunkKey, newBlockKey });
        }

        /// <summary>
        /// Returns null both for keys missing from Chunks and for reserved keys whose chunk is not
        /// finished.
        /// </summary>
        public Chunk GetChunkSafe(ChunkKey key)
        {
            lock (ChunkLock)
            {
                if (!this.Chunks.ContainsKey(key.Key))
                    return null;

                return this.Chunks[key.Key];
            }
        }

        /// <summary>
        /// Adds half a block to the given position to centre the highlighter. Any earlier
        /// highlighter is destroyed first, so at most one exists.
        /// </summary>
        public void PlacePixBotRegenerateCubeHighlighter(Vector3 worldPos)
        {
            this.DisablePixBotRegenerateCubeHighlighter();

            worldPos += new UnityEngine.Vector3(0.5f, 0.5f, 0.5f);
            this.PixBotRegenerateCubeHighlighter = Instantiate(PixBotRegenerateCubeHighlighterPrefab, worldPos, Quaternion.identity);
            this.PixBotRegenerateCubeHighlighter.SetActive(true);
        }

        public void DisablePixBotRegenerateCubeHighlighter()
        {
            if (this.PixBotRegenerateCubeHighlighter != null)
            {
                this.PixBotRegenerateCubeHighlighter.SetActive(false);
                Destroy(this.PixBotRegenerateCubeHighlighter.gameObject);
                this.PixBotRegenerateCubeHighlighter = null;
            }
        }

        /// <summary>
        /// The secondary button calls ActivateSecondary and the primary button calls Activate; the
        /// building controls are then refreshed for the current state.
        /// </summary>
        public void UseCurrentlyTargetedItem(bool isSecondaryButton)
        {
            if (this.CurrentlyTargetedItem == null)
                return;

            var activatableItem = ItemsController.Current.GetActivatableObject(this.CurrentlyTargetedItem);
            if (activatableItem != null)
            {
                if (isSecondaryButton)
                    activatableItem.ActivateSecondary();
                else
                    activatableItem.Activate();
                LevelCanvasController.Current.SetBuildingControlsByPlayerState(this.CurrentPlayerState);
            }
        }

        /// <summary>
        /// Returns one unit to the inventory, removes the item from its parent chunk and sets the
        /// player to Idle.
        /// </summary>
        public void RecallCurrentlyTargetedItem()
        {
            if (this.CurrentlyTargetedItem == null)
                return;

            var activatableItem = ItemsController.Current.GetActivatableObject(this.CurrentlyTargetedItem);
            if (activatableItem == null)
                return;

            Inventory.Inventory.Current.IncreaseItemAmount(InventoryItemTypes.Item, activatableItem.Name, 1);

            var chunk = this.GetChunkSafe(activatableItem.ParentChunkKey);
            chunk.RemoveActivatableObjectAt(this.CurrentlyTargetedItem);
            this.RemoveCurrentlyTargetedItem();
            PlayerScopeSoundController.Current.PlayRecallItemSound();

            GameController.Current.NumberOfItemsRecalled++;
        }

        public void RemoveCurrentlyTargetedItem()
        {
            this.CurrentlyTargetedItem = null;
            this.SetPlayerState(PlayerStates.Idle);
        }

        /// <summary>
        /// Checks x, then z, then y. A zero normal logs an error and falls back to Top.
        /// </summary>
        private CubeFaces GetCubeSideFromHitNormal(Vector3 normal)
        {
            if (normal.x < 0)
            {
                return CubeFaces.Left;
            }
            else if (normal.x > 0)
            {
                return CubeFaces.Right;
            }
            else if (normal.z > 0)
            {
                return CubeFaces.Far;
            }
            else if (normal.z < 0)
            {
                return CubeFaces.Near;
            }
            else if (normal.y > 0)
            {
                return CubeFaces.Top;
            }
            else if (normal.y < 0)
            {
                return CubeFaces.Bottom;
            }

            Debug.LogErrorFormat("Failed to find valid cube side with normal: '{0}'", normal);
            return CubeFaces.Top;
        }

        /// <summary>
        /// Rebuilds the chunk's light model with all eight neighbours, then queues a mesh update if
        /// that left the chunk dirty.
        /// </summary>
        private void RebuildChunkLighting(Chunk chunk)
        {
            Chunk left, right, near, far, farLeft, farRight, nearLeft, nearRight;
            this.GetSurroundingChunks(chunk, out left, out right, out near, out far, out farLeft, out farRight, out nearLeft, out nearRight);
            chunk.RebuildLightModel(left, right, near, far, farLeft, farRight, nearLeft, nearRight, true);

            this.UpdateChunkLighting(new Vector3(chunk.Key.X, chunk.Key.Y, chunk.Key.Z), chunk);
        }

        /// <summary>
        /// Null and clean chunks are skipped. Dirty chunks have their old mesh data cleared before
        /// the update is queued at block coordinates 0, 0, 0.
        /// </summary>
        private void UpdateChunkLighting(Vector3 id, Chunk chunk)
        {
            if (chunk != null)
            {
                if (chunk.IsDirty)
                {
                    // The mesh data may be old so call this to cleanup the data
                    chunk.CleanupMeshData();

                    this.UpdateChunk(ChunkKey.Empty, chunk.Key, 0, 0, 0, false);
                }
            }
        }

        /// <summary>
        /// Queues the neighbour as an add-block update at the mirrored edge position; a null
        /// neighbour means nothing lies across that edge to update.
        /// </summary>
        private void UpdateNeighborChunk(Chunk neighborChunkToUpdate, Vector3 neighborChunkIdToUpdate, int blockAddedX, int blockAddedY, int blockAddedZ)
        {
            if (neighborChunkToUpdate == null)
                return;

            var updateChunkKey = new ChunkKey(neighborChunkIdToUpdate);

            this.UpdateChunk(ChunkKey.Empty, updateChunkKey, blockAddedX, blockAddedY, blockAddedZ, true);
        }

        /// <summary>
        /// Casts from the screen centre up to PlaceBlockDistance on PlaceBlockLayerMask and accepts
        /// only Chunk or Flowers tags. On success, newPos is the point on the hit face, centred in
        /// its cell along the other two axes.
        /// </summary>
        private bool GetRayHitDetails(ref Vector3 newPos, ref Transform hitTransform, out RaycastHit hit)
        {
            Ray ray = Camera.main.ScreenPointToRay(new Vector3(Camera.main.pixelWidth * 0.5f, Camera.main.pixelHeight * 0.5f));

            if (!Physics.Raycast(ray, out hit, PlaceBlockDistance, PlaceBlockLayerMask))
                return false;

            var tag = hit.collider.gameObject.tag;
            if (tag != "Chunk" && tag != "Flowers")
                return false;

            hitTransform = hit.collider.transform;

            newPos = GetCenteredBlockPositionFromRayHit(ref hit);

            return true;
        }

        /// <summary>
        /// Keeps the coordinate along the normal and moves the other two to the cell centre. For
        /// example, 3.7 becomes 3.5 and −2.3 becomes −2.5, because the int cast truncates toward
        /// zero.
        /// </summary>
        private Vector3 GetCenteredBlockPositionFromRayHit(ref RaycastHit hit)
        {
            var normal = GetNormal(hit.normal);
            return new Vector3(normal.x != 0 ? hit.point.x : hit.point.x < 0 ? (int)hit.point.x - 0.5f : (int)hit.point.x + 0.5f,
                normal.y != 0 ? hit.point.y : hit.point.y < 0 ? (int)hit.point.y - 0.5f : (int)hit.point.y + 0.5f,
                normal.z != 0 ? hit.point.z : hit.point.z < 0 ? (int)hit.point.z - 0.5f : (int)hit.point.z + 0.5f);
        }

        /// <summary>
        /// Normalizes the normal, then zeroes any component that is not exactly −1, 0 or 1, so only
        /// axis-aligned faces keep a direction. A sloped normal such as (0.6, 0.8, 0) becomes (0,
        /// 0, 0), which callers handle as a face with no offset.
        /// </summary>
        private Vector3 GetNormal(Vector3 normal)
        {
            var modifyNormal = normal.normalized;
            if (modifyNormal.x != -1
                && modifyNormal.x != 0
                && modifyNormal.x != 1)
                modifyNormal.x = 0;
            if (modifyNormal.y != -1
                && modifyNormal.y != 0
                && modifyNormal.y != 1)
                modifyNormal.y = 0;
            if (modifyNormal.z != -1
                && modifyNormal.z != 0
                && modifyNormal.z != 1)
                modifyNormal.z = 0;

            return modifyNormal;
        }

        /// <summary>
        /// Polls every 0.1 s for the chunk key in the update queue's finished set and takes the
        /// chunk from Chunks. Once the chunk is generated, it rebuilds the meshes and releases any
        /// placeholder cube registered for newBlockKey. Exceptions in that step are logged rather
        /// than escaping the coroutine.
        /// </summary>
        private IEnumerator CheckForUpdatedChunk(ChunkKey[] keys)
        {
            ChunkKey chunkKey = keys[0];
            ChunkKey newBlockKey = keys[1];
            Chunk chunk = null;
            while (true)
            {
                lock (UpdateChunkJobQueueController.Current.FinishedChunkLocker)
                {
                    if (UpdateChunkJobQueueController.Current.FinishedChunks.Contains(chunkKey.Key))
                    {
                        chunk = this.GetChunkSafe(chunkKey);
                        UpdateChunkJobQueueController.Current.FinishedChunks.Remove(chunkKey.Key);
                    }
                }

                if (chunk == null || !chunk.IsGenerated)
                {
                    yield return new WaitForSeconds(0.1f);
                    continue;
                }

                // Break out of the loop as the chunk is now done updating
                break;
            }

            try
            {
                this.GenerateChunkMeshForChunkLocation(chunkKey);

                if (!string.IsNullOrEmpty(newBlockKey.Key) && this.PlacedBlocksToDestroy.ContainsKey(newBlockKey.Key))
                {
                    ObjectPoolerController.Current.RemoveFromPoolForType("cube", this.PlacedBlocksToDestroy[newBlockKey.Key]);
                    this.PlacedBlocksToDestroy.Remove(newBlockKey.Key);
                }
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
        }
    }
}
