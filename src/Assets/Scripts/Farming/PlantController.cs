/*
 * Holds the plant, seed and per-biome default-plant tables and answers lookups over them through
 * the static Current, which is set in Awake. All random choices go through
 * WorldController.RandomNext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalleNor.PixCraft.World;
using JalleNor.PixCraft.World.Biomes;
using UnityEngine;

namespace JalleNor.PixCraft.Farming
{
    public class PlantController : MonoBehaviour
    {
        public static PlantController Current;
        public List<DefaultPlantsForBiome> DefaultPlantsForBiomes;
        public List<Plant> Plants = new List<Plant>();
        public List<Seed> Seeds = new List<Seed>();


        public Plant GetPlant(PlantTypes type)
        {
            // Plant is a struct, so an unknown type returns a default Plant whose Name and Levels
            // are null.
            return Plants.Where(p => p.Type == type).FirstOrDefault();
        }

        public Seed GetRandomSeedForPlant(Plant plant)
        {
            // Pairs each seed with each of its options and keeps the seed once for every option
            // that matches the plant type, so a seed with two matching options is twice as likely
            // to be picked.
            var result = from a in Seeds.SelectMany(s => s.SeedOptions, Tuple.Create)
                            .Where(a => a.Item2.PlantType == plant.Type)
                            .Select(a => a.Item1)
                            .ToList()
                            select a;
            var filteredSeeds = result.ToList(); 
            if (filteredSeeds.Count == 0)
            {
                return null;
            }

            var index = WorldController.RandomNext(0, filteredSeeds.Count);
            // Keeps the index inside the list even if RandomNext can return its upper bound.
            if (index == filteredSeeds.Count)
            {
                index--;
            }

            return filteredSeeds[index];
        }

        /// <summary>
        /// Looks only at the first table entry for the biome. It picks one listed plant type at
        /// random, then rolls a value in hundredths; for example, a Probability of 0.3 succeeds
        /// only when the roll is below 0.3, and otherwise the method returns None.
        /// </summary>
        public PlantTypes GetDefaultPlantTypeForBiome(BiomeTypes biomeType)
        {
            var defaultPlants = DefaultPlantsForBiomes.Where(d => d.BiomeType == biomeType);
            if (defaultPlants.Count() <= 0)
            {
                return PlantTypes.None;
            }

            var plantsFromBiome = defaultPlants.First();
            var index = WorldController.RandomNext(0, plantsFromBiome.PlantTypes.Count);
            var plantType = plantsFromBiome.PlantTypes[index];

            var roll = WorldController.RandomNext(100)/100f;
            if (plantType.Probability > roll)
            {
                return plantType.PlantType;
            }

            return PlantTypes.None;
        }

        private void Awake()
        {
            Current = this;
        }


    }
}
