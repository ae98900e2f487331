using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using JalleNor.PixCraft.Controllers;
using JalleNor.PixCraft.Farming;
using JalleNor.PixCraft.NPCs;
using JalleNor.PixCraft.NPCs.States.PixBot;
using JalleNor.PixCraft.Player;
using JalleNor.PixCraft.World.Villages;
using UnityEngine;

namespace PixCraft.Host
{
    /// <summary>
    /// The Main scene's environment data in its plainest working form: the sun's pivot and the light and cloud colours of
    /// each period, a seed for each plant (what a plant that dies of drought leaves behind; it germinates after a day),
    /// a model of two crossed quads for the terrain items without a pattern (grass, flowers, plants, village items), and
    /// the village PixBot's laser parts.
    /// </summary>
    public static class EnvironmentScene
    {
        public static void Build(Prefabs prefabs, SunlightController sunlight, CloudController cloud)
        {
            sunlight.SunPivot = Inspector.Child(sunlight.transform, "SunPivot");
            sunlight.NPCLightDayTime = cloud.DayTimeColor = cloud.SunRiseColor = Color.white;
            sunlight.NPCLightSunDown = sunlight.NPCLightSunRise = cloud.SunDownColor = new Color(1, 0.6f, 0.4f);
            sunlight.NPCLightNightTime = cloud.NightTimeColor = new Color(0.2f, 0.2f, 0.35f);
            cloud.DayTimeRainingColor = cloud.SunDownRainingColor = cloud.SunRiseRainingColor = Color.gray;
            cloud.NightTimeRainingColor = new Color(0.1f, 0.1f, 0.1f);
            prefabs.Seeds.AddRange(prefabs.Plants.Select(p =>
            {
                // Builds the Seed without running its constructor or field initializers; every
                // field the game reads is set below.
                var seed = (Seed)RuntimeHelpers.GetUninitializedObject(typeof(Seed));
                seed.Name = p.Name + " seed";
                seed.RequiredGerminationTimeInDays = 1;
                // Possibility 1: a seed always grows the plant it came from.
                seed.SeedOptions = new List<SeedOption> { new SeedOption { PlantType = p.Type, Possibility = 1 } };
                return seed;
            }));
            Engine.BuildingAssets = true;
            // Two quads on the diagonals of a unit cell: vertices 0-3 run from (0,0,0) to (1,1,1),
            // and 4-7 from (1,0,0) to (0,1,1).
            var cross = new Mesh
            {
                vertices = new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 1), new Vector3(1, 1, 1), new Vector3(0, 1, 0), new Vector3(1, 0, 0), new Vector3(0, 0, 1), new Vector3(0, 1, 1), new Vector3(1, 1, 0) },
                uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1), new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) },
                triangles = new[] { 0, 1, 2, 0, 2, 3, 4, 5, 6, 4, 6, 7 },
            };
            // Items with a pattern keep it; only the others get the crossed model.
            foreach (var item in prefabs.TerrainItems.Where(t => !t.HasPattern))
            {
                item.Model = Prefabs.Model(item.Name);
                // All these models share the one mesh, so changing it changes every one of them.
                item.Model.GetComponent<MeshFilter>().sharedMesh = cross;
                item.HasModel = true;
            }
            // Prefabs.Build gives the PixBot class a PixBotController, so this cast holds.
            var pixBot = (PixBotController)prefabs.NPCClasses.First(c => c.NPCClassType == NPCClassTypes.PixBot).Prefab;
            pixBot.LaserStartingPoint = Inspector.Child(pixBot.transform, "LaserStartingPoint");
            pixBot.LensFlare = Inspector.Child(pixBot.transform, "LensFlare");
            Engine.BuildingAssets = false;
        }

        /// <summary>The time, the light and the weather where the player stands (the biome's and the clouds'), for "show".</summary>
        public static string Describe()
        {
            var sun = SunlightController.Current;
            var biome = PlayerScopeSoundController.Current.CurrentBiome;
            // The biome is null where the player stands in none, and prints as "-".
            return $"game time: {GameTimeController.Current.CurrentGameTime:HH:mm} {sun.Period}  sunlight: {sun.CurrentSunlightLevel}  biome here: "
                + (biome == null ? "-" : biome.BiomeType + (biome.IsRaining ? " (raining)" : " (dry)")) + $"  clouds: {(Object.FindObjectOfType<CloudController>().IsRaining ? "raining" : "dry")}  villages: {VillageController.Current.Villages.Count}";
        }
    }
}
