/*
 * Builds the Main scene in code. It names the layers and quality levels, builds the prefabs, then
 * makes one child of "Controllers" per controller type. Each controller is filled by Inspector and
 * then given the prefabs and settings the fill cannot make. The cloud controller, environment,
 * world, player camera, UI and animals follow in that order. BuildPlayer finds the cloud
 * controller by name, so the cloud controller must already exist when BuildPlayer runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalleNor.PixCraft.Advertising;

using JalleNor.PixCraft.BlockPack;
using JalleNor.PixCraft.Controllers;
using JalleNor.PixCraft.Farming;
using JalleNor.PixCraft.Inventory;
using JalleNor.PixCraft.Items;
using JalleNor.PixCraft.Library;
using JalleNor.PixCraft.Localization;
using JalleNor.PixCraft.Mapping;
using JalleNor.PixCraft.NPCs;
using JalleNor.PixCraft.ObjectPooling;
using JalleNor.PixCraft.Player;
using JalleNor.PixCraft.Scripting;
using JalleNor.PixCraft.Shop;
using JalleNor.PixCraft.Threading;
using JalleNor.PixCraft.UI;
using JalleNor.PixCraft.World;
using JalleNor.PixCraft.World.Biomes;
using JalleNor.PixCraft.World.Mining;
using JalleNor.PixCraft.World.TerrainItems;
using JalleNor.PixCraft.World.Villages;
using JalleNor.PixCraft.World.Weather;
using JalleNor.PixCraft.Tools;
using UnityEngine;
using UnityEngine.UI;

namespace PixCraft.Host
{
    /// <summary>
    /// The "Main" scene: the level's controllers, the player's camera, the UI and the prefabs, with their inspector data.
    /// </summary>
    public static class MainScene
    {
        /// <summary>
        /// Layer numbers serve both for names and for bit masks: a layer's bit is 1 &lt;&lt; layer,
        /// so ItemLayer 10 gives 1024.
        /// </summary>
        public const int ChunkLayer = 8, ChunkCameraLayer = 9, ItemLayer = 10, NPCLayer = 11, DetectorLayer = 12;

        /// <summary>The block families the biomes, villages and mining ask for, each "Name 1" to "Name 20".</summary>
        public static readonly string[] BlockFamilies = { "Grass", "Sand", "Rock", "Snow", "Wood", "Marble", "Bricks", "Wall", "Lava", "Ice", "Dirt", "Metal" };

        public static void Build()
        {
            LayerMask.Names[ChunkLayer] = "Chunk";
            LayerMask.Names[ChunkCameraLayer] = "ChunkCamera";
            LayerMask.Names[ItemLayer] = "Item";
            LayerMask.Names[NPCLayer] = "NPC";
            LayerMask.Names[DetectorLayer] = "ChunkDetector";
            QualitySettings.names = new[] { "Low", "Medium", "High" };

            // Prefabs.Build runs with Engine.BuildingAssets set, and the flag is cleared before
            // any scene object is created.
            Engine.BuildingAssets = true;
            var prefabs = Prefabs.Build();
            Engine.BuildingAssets = false;

            var controllers = new GameObject("Controllers");
            // Each controller becomes a child of "Controllers" named after its type. The names
            // passed in are fields kept out of Fill because they are set below.
            T Controller<T>(params string[] skip) where T : Component => Inspector.Add<T>(controllers.transform, typeof(T).Name, skip);

            Controller<GameController>();
            Controller<AnalyticsController>();
            Controller<AdvertisingController>();
            Controller<DebugController>();
            Controller<GameTimeController>().SecondsInGameHour = 60;
            Controller<ScriptingController>();
            Controller<LocalizationController>();
            Controller<Inventory>();
            // Tool is set at the end of Build from BuildPlayer's result.
            var playerController = Controller<PlayerController>("Tool");
            Controller<BlockMemoryPoolerController>();
            Controller<ListPoolerController>();
            Controller<CreateChunkJobQueueController>();
            Controller<UpdateChunkJobQueueController>();
            Controller<SaveChunkJobQueueController>();
            Controller<MapController>();
            Controller<VillageController>();

            var blockPacks = Controller<BlockPackController>();
            // The single pack sits at index 0, which is the DefaultWorldBlockPackIndex given
            // below.
            blockPacks.Packs = new List<BlockPack> { prefabs.BlockPack };

            var terrainItems = Controller<TerrainItemController>();
            terrainItems.TextureWidthInTiles = terrainItems.TextureHeightInTiles = 16;
            // TerrainItems is not public, so it is set by reflection. If that field did not exist,
            // GetField would return null and the SetValue call would throw.
            typeof(TerrainItemController).GetField("TerrainItems", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(terrainItems, prefabs.TerrainItems);

            var mining = Controller<MiningController>();
            mining.Materials = prefabs.MiningMaterials;
            mining.TerrainItemMiningMaterials = prefabs.TerrainItemMiningMaterials;

            var plants = Controller<PlantController>();
            plants.Plants = prefabs.Plants;
            plants.Seeds = prefabs.Seeds;
            plants.DefaultPlantsForBiomes = prefabs.DefaultPlantsForBiomes;

            Controller<ItemsController>().Items = prefabs.Items;

            var npcs = Controller<NPCController>("NPCPrefab");
            // Takes the first NPC class's prefab, so NPCClasses must not be empty or the index
            // throws.
            npcs.NPCPrefab = prefabs.NPCClasses[0].Prefab;
            npcs.Avatars = prefabs.Avatars;
            npcs.NPCClasses = prefabs.NPCClasses;

            Controller<CommerceController>().PurchasableItems = prefabs.PurchasableItems;

            var pooler = Controller<ObjectPoolerController>();
            pooler.CubePrefab = prefabs.Cube;
            pooler.ChunkPrefab = prefabs.Chunk;
            pooler.ChunkWaterPrefab = prefabs.ChunkWater;
            // Deep water, lava and swamp chunks all use the one water prefab.
            pooler.ChunkDeepWaterPrefab = prefabs.ChunkWater;
            pooler.ChunkLavaPrefab = prefabs.ChunkWater;
            pooler.ChunkSwampPrefab = prefabs.ChunkWater;
            pooler.ChunkFlowerPrefab = prefabs.ChunkFlower;
            pooler.DefaultPoolSize = 4;

            var sunlight = Controller<SunlightController>();
            // Made at the scene root rather than under Controllers, and named "CloudController" so
            // BuildPlayer can find it with GameObject.Find. CloudMesh is skipped and set on the
            // next line.
            var cloud = Inspector.Add<CloudController>(null, "CloudController", "CloudMesh");
            cloud.CloudMesh = Inspector.Child(cloud.transform, "CloudMesh", typeof(MeshFilter), typeof(MeshRenderer));
            cloud.Width = cloud.Height = 32;
            cloud.Speed = 10;
            EnvironmentScene.Build(prefabs, sunlight, cloud);

            var biomes = Controller<BiomesController>("BiomeControllerPrefab");
            biomes.BiomeControllerPrefab = prefabs.BiomeController;
            // The biome controller prefab's WeatherController, found even on an inactive child,
            // gets the scene's cloud controller.
            prefabs.BiomeController.GetComponentInChildren<WeatherController>(true).CloudController = cloud;

            var sounds = Controller<PlayerScopeSoundController>("CurrentBiome");

            var chunks = new GameObject("WorldChunks");
            var highlighter = new GameObject("BlockHighlighter");
            // The highlighter starts hidden, with one inner child.
            highlighter.SetActive(false);
            Inspector.Child(highlighter.transform, "BlockHighlighterInner");
            // The execution order is registered before WorldController is added.
            Engine.ExecutionOrder[typeof(WorldController)] = 100;
            var world = Controller<WorldController>("BlockDescriptor", "CurrentBlockRotation");
            world.WorldChunks = chunks;
            world.BlockHighlighter = highlighter;
            world.PixBotRegenerateCubeHighlighterPrefab = prefabs.PixBotHighlighter;
            world.DefaultCubeMaterial = Inspector.SetName(new Material(), "DefaultCubeMaterial");
            // Chunk, chunk camera and item layers give 256 + 512 + 1024 = 1792; the NPC mask adds
            // 2048 for 3840.
            world.PlaceBlockLayerMask = (1 << ChunkLayer) | (1 << ChunkCameraLayer) | (1 << ItemLayer);
            world.NPCColliderMask = (1 << ChunkLayer) | (1 << ChunkCameraLayer) | (1 << ItemLayer) | (1 << NPCLayer);
            // The default collections resolve to Grass 0, Rock 2 and Sand 1. The height map lists
            // rising MinimumY thresholds 0, 60 and 80 with details indices 0, 1 and 2.
            world.BlockDescriptor = new BlockDescriptor
            {
                DefaultWorldBlockPackIndex = 0,
                DefaultGroundCollectionIndex = Array.IndexOf(BlockFamilies, "Grass"),
                DefaultRockCollectionIndex = Array.IndexOf(BlockFamilies, "Rock"),
                DefaultRockDetailsIndex = 0,
                DefaultSandCollectionIndex = Array.IndexOf(BlockFamilies, "Sand"),
                DefaultSandDetailsIndex = 0,
                BlockDescriptorHeightMap = new List<BlockDescriptorHeightMap>
                {
                    new BlockDescriptorHeightMap { MinimumY = 0, BlockDetailsIndex = 0 },
                    new BlockDescriptorHeightMap { MinimumY = 60, BlockDetailsIndex = 1 },
                    new BlockDescriptorHeightMap { MinimumY = 80, BlockDetailsIndex = 2 },
                },
            };

            // The player's tool can be set only once BuildPlayer has made it; the UI and animals
            // are built last.
            playerController.Tool = BuildPlayer();
            UIScene.Build(prefabs);
            Animals.Build();
        }

        /// <summary>The player: the main camera with its chunk detector and creator triggers and the tool in hand.</summary>
        private static ToolController BuildPlayer()
        {
            // Tagged MainCamera, it starts at (8, 40, 8) and gets a 0.5 by 1.5 by 0.5 box
            // collider.
            var player = new GameObject("Main Camera") { tag = "MainCamera" };
            player.transform.position = new Vector3(8, 40, 8);
            player.AddComponent<Camera>();
            player.AddComponent<BoxCollider>().size = new Vector3(0.5f, 1.5f, 0.5f);
            // The four skipped fields are set below; the cloud container is found by the name
            // Build gave it before calling this method.
            var camera = Inspector.Fill(player.AddComponent<CameraController>(), "ChunkDetector", "ChunkCreator", "CloudContainer", "MinimapCamera");
            camera.CloudContainer = GameObject.Find("CloudController");
            camera.WaterEffect = Inspector.Child(player.transform, "WaterEffect");
            camera.WaterEffectLava = Inspector.Child(player.transform, "WaterEffectLava");
            camera.WaterEffectSwamp = Inspector.Child(player.transform, "WaterEffectSwamp");
            // Walking collides only with the chunk camera layer, bit 512.
            camera.WalkingColliderMask = 1 << ChunkCameraLayer;
            // The detector box is five chunks wide and the creator box two, both 256 high, as
            // Trigger sizes them.
            camera.ChunkDetector = Trigger(player.transform, "ChunkDetector", typeof(ChunkDetectorController), Chunk.ChunkSizeX * 5);
            camera.ChunkCreator = Trigger(player.transform, "ChunkCreator", typeof(ChunkCreatorController), Chunk.ChunkSizeX * 2);
            var tool = Inspector.Add<ToolController>(player.transform, "Tool", "ToolPrefab", "ToolAnchor");
            tool.ToolAnchor = Inspector.Child(tool.transform, "ToolAnchor");
            // One tool for each PlayerStates value, named after the value, with the model "Tool "
            // plus the value's name.
            tool.Tools = Enum.GetValues(typeof(PlayerStates)).Cast<PlayerStates>()
                .Select(s => new Tool { Name = s.ToString(), PlayerState = s, Prefab = Prefabs.Model("Tool " + s) }).ToList();
            return tool;
        }

        private static GameObject Trigger(Transform parent, string name, Type component, float size)
        {
            // The child gets the given component and a trigger BoxCollider of size × 256 × size on
            // the detector layer.
            var g = Inspector.Child(parent, name, component, typeof(BoxCollider));
            var box = g.GetComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = new Vector3(size, 256, size);
            g.layer = DetectorLayer;
            return g;
        }
    }
}
