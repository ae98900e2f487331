/*
 * Builds every asset list and prefab the game's scripts read, with generated names and blank art.
 * That covers block details laid out on the pack's tile grid, one terrain item per enum value,
 * mining materials, three grass plants, each biome's default plant, six items and their shop
 * entries, avatars, NPC classes, and the chunk, cube and highlighter prefabs. Build fills the
 * fields in one pass and hands the result to PrefabsNPCs.Build; EnvironmentScene.Build later adds
 * the seeds and the crossed-quad models. Item and NPC prefabs get their public Animator and
 * AudioSource fields set by reflection to the components on the same object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalleNor.PixCraft.BlockPack;
using JalleNor.PixCraft.Farming;
using JalleNor.PixCraft.Inventory;
using JalleNor.PixCraft.Items;
using JalleNor.PixCraft.Items.Doors;
using JalleNor.PixCraft.Items.TreasureChests;
using JalleNor.PixCraft.Mapping;
using JalleNor.PixCraft.NPCs;
using JalleNor.PixCraft.NPCs.States.PixBot;
using JalleNor.PixCraft.Shop;
using JalleNor.PixCraft.World;
using JalleNor.PixCraft.World.Biomes;
using JalleNor.PixCraft.Items.Destruction;
using JalleNor.PixCraft.Items.Mapping;
using JalleNor.PixCraft.Items.StandardItems;
using JalleNor.PixCraft.Effects;
using JalleNor.PixCraft.NPCs.States;
using JalleNor.PixCraft.World.Mining;
using JalleNor.PixCraft.World.TerrainItems;
using JalleNor.PixCraft.World.Weather;
using UnityEngine;
using Avatar = JalleNor.PixCraft.NPCs.Avatar;

namespace PixCraft.Host
{
    /// <summary>
    /// The project's assets: prefabs and data lists, in their plainest working form; art is a blank placeholder.
    /// </summary>
    public class Prefabs
    {
        public BlockPack BlockPack;
        public List<TerrainItem> TerrainItems;
        public List<MiningMaterial> MiningMaterials;
        public List<TerrainItemTypeMiningMaterial> TerrainItemMiningMaterials;
        public List<Plant> Plants;
        /// <summary>
        /// Starts empty in Build; EnvironmentScene.Build adds one seed per plant.
        /// </summary>
        public List<Seed> Seeds;
        public List<DefaultPlantsForBiome> DefaultPlantsForBiomes;
        public List<Item> Items;
        public List<Avatar> Avatars;
        public List<NPCClass> NPCClasses;
        public List<PurchasableItem> PurchasableItems;
        /// <summary>
        /// Plain GameObjects created by the helpers below; the other lists hold data whose prefabs
        /// these helpers make.
        /// </summary>
        public GameObject Cube, Chunk, ChunkWater, ChunkFlower, PixBotHighlighter;
        public BiomeController BiomeController;

        public static Prefabs Build()
        {
            // There is one collection per block family, and the family index is the tile column.
            // Each family has 20 blocks on tile rows 0–19; e.g. the third family's fifth block
            // uses tile (2,4). The pack is 16 by 20 tiles.
            var p = new Prefabs
            {
                BlockPack = new BlockPack
                {
                    Name = "Default",
                    WidthInTiles = 16,
                    HeightInTiles = 20,
                    MaterialLowGraphicsMode = Inspector.SetName(new Material(), "BlocksLow"),
                    MaterialHighGraphicsMode = Inspector.SetName(new Material(), "BlocksHigh"),
                    Collections = MainScene.BlockFamilies.Select((family, c) => new BlockCollection
                    {
                        Name = family,
                        Details = Enumerable.Range(1, 20).Select(i => Block(family + " " + i, c, i - 1)).ToList(),
                    }).ToList(),
                },
            };
            // Every TerrainItemTypes value except None gets an item, in enum order.
            p.TerrainItems = Enum.GetValues(typeof(TerrainItemTypes)).Cast<TerrainItemTypes>().Where(t => t != TerrainItemTypes.None)
                .Select(TerrainItem).ToList();
            // Undamaged faces use tile column 15 and damaged ones column 14, with the row set by
            // enum position; e.g. the third material uses row 2. Each starts with 3 HP.
            p.MiningMaterials = Enum.GetValues(typeof(MiningMaterialTypes)).Cast<MiningMaterialTypes>().Select((t, i) => new MiningMaterial
            {
                Name = t.ToString(),
                Type = t,
                UndamagedDetail = Block(t + " Undamaged", 15, i),
                DamagedDetail = Block(t + " Damaged", 14, i),
                StartingHP = 3,
            }).ToList();
            // Only the tree category is mapped to a mining material, wood.
            p.TerrainItemMiningMaterials = new List<TerrainItemTypeMiningMaterial>
            {
                new TerrainItemTypeMiningMaterial { Name = "Tree wood", MiningMaterialType = MiningMaterialTypes.Wood, TerrainItemCategory = TerrainItemCategories.Tree },
            };
            // Each plant's levels are its terrain item stages in the order given, so Grass 1 has
            // two levels.
            p.Plants = new List<Plant>
            {
                Plant("Grass 1", PlantTypes.Grass1, TerrainItemTypes.Vegitation_Grass1_Stage1, TerrainItemTypes.Vegitation_Grass1_Stage2),
                Plant("Grass 2", PlantTypes.Grass2, TerrainItemTypes.Vegitation_Grass2_Stage1, TerrainItemTypes.Vegitation_Grass2_Stage2),
                Plant("Grass 3", PlantTypes.Grass3, TerrainItemTypes.Vegitation_Grass3_Stage1, TerrainItemTypes.Vegitation_Grass3_Stage2),
            };
            p.Seeds = new List<Seed>();
            // Every biome gets the same single entry: Grass1 at probability 0.02.
            p.DefaultPlantsForBiomes = Enum.GetValues(typeof(BiomeTypes)).Cast<BiomeTypes>().Select(b => new DefaultPlantsForBiome
            {
                Name = b.ToString(),
                BiomeType = b,
                PlantTypes = new List<PlantTypeProbability> { new PlantTypeProbability { Name = "Grass", PlantType = PlantTypes.Grass1, Probability = 0.02f } },
            }).ToList();

            p.Items = new List<Item>
            {
                Item("Map Paper", ItemTypes.StandardItem, ItemRarityTypes.Common, typeof(StandardItem)),
                Item("Door", ItemTypes.StandardDoor, ItemRarityTypes.Common, typeof(StandardDoor)),
                Item("Dynamite", ItemTypes.Dynomite, ItemRarityTypes.Uncommon, typeof(Dynomite)),
                Item("Map Marker", ItemTypes.MapMarker, ItemRarityTypes.Common, typeof(MapMarker)).WithMapMarkerParts(),
                Item("Lamp", ItemTypes.AnimationOnOff, ItemRarityTypes.Rare, typeof(AnimationOnOff)),
                Item("Treasure Chest - Common", ItemTypes.TreasureChest, ItemRarityTypes.System, typeof(TreasureChest)),
            };
            // Items of System rarity, here the treasure chest, are not sold. Every other item gets
            // a shop entry with the same numbers, 10 and 5, and its own thumbnail.
            p.PurchasableItems = p.Items.Where(i => i.RarityType != ItemRarityTypes.System)
                .Select(i => new PurchasableItem(i.Name, 10, 5, i.Thumbnail, InventoryItemTypes.Item)).ToList();

            // One avatar per AvatarTypes value, with a model and a face sprite named after it.
            p.Avatars = Enum.GetValues(typeof(AvatarTypes)).Cast<AvatarTypes>()
                .Select(a => new Avatar { Name = a.ToString(), AvatarType = a, Model = Model("Avatar " + a), ImageOfFace = Inspector.Sprite("Face " + a) }).ToList();
            // The PixBot class gets a PixBotController prefab; every other class gets a
            // StandardPersonController prefab named "Person" plus the class.
            p.NPCClasses = Enum.GetValues(typeof(NPCClassTypes)).Cast<NPCClassTypes>().Select(c => new NPCClass
            {
                Name = c.ToString(),
                NPCClassType = c,
                Prefab = c == NPCClassTypes.PixBot ? NPC<PixBotController>("PixBot") : NPC<StandardPersonController>("Person " + c),
            }).ToList();
            // This runs once Avatars and NPCClasses are filled, since it receives the whole
            // object.
            PrefabsNPCs.Build(p);

            p.Cube = Model("Cube");
            p.Cube.AddComponent<BoxCollider>();
            // Only Chunk is built as ground; ChunkWater and ChunkFlower get just their camera
            // collider.
            p.Chunk = ChunkPrefab("Chunk", true);
            p.ChunkWater = ChunkPrefab("ChunkWater", false);
            p.ChunkFlower = ChunkPrefab("ChunkFlower", false);
            p.PixBotHighlighter = Model("PixBotRegenerateCubeHighlighter");
            // InnerObject is a separate blank model, not a child of the highlighter.
            Inspector.Fill(p.PixBotHighlighter.AddComponent<PixBotRegenerateCubeHighlighterController>()).InnerObject = Model("Inner");

            var biome = new GameObject("BiomeController");
            p.BiomeController = biome.AddComponent<BiomeController>();
            var trigger = biome.AddComponent<BoxCollider>();
            // The biome object's box collider is a trigger, tagged "Biome" on the detector layer.
            trigger.isTrigger = true;
            biome.tag = "Biome";
            biome.layer = MainScene.DetectorLayer;
            Inspector.Add<WeatherController>(biome.transform, "WeatherController", "CloudController", "BiomeController");
            return p;
        }

        /// <summary>A block: each face from one tile of the pack's texture.</summary>
        private static BlockDetail Block(string name, int tileX, int tileY) => new BlockDetail
        {
            Name = name,
            Thumbnail = Inspector.Sprite(name),
            AllSidesTileIndexX = tileX,
            AllSidesTileIndexY = tileY,
            UVs = Enumerable.Range(0, 6).Select(_ => new BlockDetailUV()).ToList(),
        };

        /// <summary>A terrain item: a one-block pattern; trees a trunk and a crown; a few light emitters.</summary>
        private static TerrainItem TerrainItem(TerrainItemTypes type)
        {
            // The category is chosen from the name, with "Tree" checked first, then a "Vegitation"
            // prefix, then "Flower"; any other name is a block.
            string name = type.ToString();
            bool tree = name.Contains("Tree");
            var item = new TerrainItem
            {
                Name = name,
                TerrainItemType = type,
                Thumbnail = Inspector.Sprite(name),
                TerrainItemCategory = tree ? TerrainItemCategories.Tree : name.StartsWith("Vegitation") ? TerrainItemCategories.Plant
                    : name.Contains("Flower") ? TerrainItemCategories.Flower : TerrainItemCategories.Block,
                IsLightEmitting = name.Contains("Torch") || name.Contains("Lamp") || name.Contains("Lantern"),
                Pattern = new TerrainItemPattern(),
            };
            if (tree)
            {
                // Trees get three trunk pattern entries at Y offsets 1, 2 and 3, each with six
                // blank face UVs. Other items keep an empty pattern.
                for (int y = 1; y < 4; y++)
                {
                    item.Pattern.Items.Add(new TerrainItemPatternItem { Name = name + " trunk", YOffset = y, UVs = Enumerable.Range(0, 6).Select(_ => new BlockDetailUV()).ToList() });
                }
            }
            return item;
        }

        /// <summary>
        /// Each level is named after the plant and its stage index, e.g. "Grass 1 0" and "Grass 1
        /// 1", and every level has the same moisture numbers.
        /// </summary>
        private static Plant Plant(string name, PlantTypes type, params TerrainItemTypes[] levels) => new Plant
        {
            Name = name,
            Type = type,
            Levels = levels.Select((t, i) => new PlantLevel { Name = name + " " + i, MoisturePerDay = 1, RequiredMoistureToNextLevel = 2, TerrainItemType = t }).ToList(),
        };

        /// <summary>A blank model: a mesh filter and renderer.</summary>
        public static GameObject Model(string name) => new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer));

        /// <summary>An item prefab: its ItemController, its item script, an Animator, sound and a collider tagged "Item".</summary>
        private static Item Item(string name, ItemTypes type, ItemRarityTypes rarity, Type script)
        {
            var prefab = new GameObject(name, typeof(Animator), typeof(AudioSource));
            // The "Item" tag and ItemLayer put item prefabs in the layer mask that Animals gives
            // the sheep's colliders.
            prefab.tag = "Item";
            prefab.layer = MainScene.ItemLayer;
            prefab.AddComponent<ItemController>().Type = type;
            // The box collider sits half a unit up, so the object's base is at its pivot.
            prefab.AddComponent<BoxCollider>().center = new Vector3(0, 0.5f, 0);
            var component = (MonoBehaviour)prefab.AddComponent(script);
            // Inspector.Fill runs before the reflection loop, so that loop's Animator and
            // AudioSource values are the ones kept.
            Inspector.Fill(component);
            // GetFields returns only public fields, so non-public Animator or AudioSource fields
            // are left alone.
            foreach (var f in script.GetFields().Where(f => f.FieldType == typeof(Animator) || f.FieldType == typeof(AudioSource)))
            {
                f.SetValue(component, prefab.GetComponent(f.FieldType));
            }
            return new Item { Name = name, Thumbnail = Inspector.Sprite(name), Prefab = prefab, RarityType = rarity };
        }

        /// <summary>An NPC prefab: the class's script, an Animator, sound and a collider tagged "NPC".</summary>
        private static T NPC<T>(string name) where T : NPC
        {
            var prefab = new GameObject(name, typeof(Animator), typeof(AudioSource));
            prefab.tag = "NPC";
            prefab.layer = MainScene.NPCLayer;
            // NPC colliders are one by two by one units, centred on the pivot.
            prefab.AddComponent<BoxCollider>().size = new Vector3(1, 2, 1);
            var npc = prefab.AddComponent<T>();
            Inspector.Fill(npc);
            foreach (var f in typeof(T).GetFields().Where(f => f.FieldType == typeof(Animator) || f.FieldType == typeof(AudioSource)))
            {
                f.SetValue(npc, prefab.GetComponent(f.FieldType));
            }
            return npc;
        }

        /// <summary>A chunk mesh prefab; the ground one with its ray and camera colliders, farming, weather and its "ChunkCollider" trigger.</summary>
        private static GameObject ChunkPrefab(string name, bool ground)
        {
            var chunk = Model(name);
            var controller = chunk.AddComponent<ChunkMeshController>();
            // Non-ground chunks keep this empty array, so they have no ray colliders.
            controller.RayCollider = new MeshCollider[0];
            if (!ground)
            {
                // A non-ground chunk's camera collider keeps the default layer and tag.
                controller.CameraCollider = Inspector.Child(chunk.transform, "CameraCollider", typeof(MeshCollider)).GetComponent<MeshCollider>();
                return chunk;
            }
            // The ground chunk gets four ray collider children on ChunkLayer, tagged "Chunk".
            controller.RayCollider = Enumerable.Range(0, 4).Select(i =>
            {
                var g = Inspector.Child(chunk.transform, "RayCollider" + i, typeof(MeshCollider));
                g.layer = MainScene.ChunkLayer;
                g.tag = "Chunk";
                return g.GetComponent<MeshCollider>();
            }).ToArray();
            var camera = Inspector.Child(chunk.transform, "CameraCollider", typeof(MeshCollider));
            // ChunkCameraLayer is the layer that Show's ground ray and the sheep's Gravity raycast
            // hit.
            camera.layer = MainScene.ChunkCameraLayer;
            camera.tag = "Chunk";
            controller.CameraCollider = camera.GetComponent<MeshCollider>();
            chunk.AddComponent<FarmingController>().ChunkMeshController = controller;
            controller.ChunkWeatherController = Inspector.Fill(chunk.AddComponent<ChunkWeatherController>());
            // The "ChunkCollider" child is a trigger on the detector layer, the same layer as the
            // biome trigger.
            var trigger = Inspector.Child(chunk.transform, "ChunkCollider", typeof(BoxCollider));
            trigger.tag = "ChunkCollider";
            trigger.layer = MainScene.DetectorLayer;
            trigger.GetComponent<BoxCollider>().isTrigger = true;
            return chunk;
        }
    }
}
