using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JalleNor.PixCraft.Controllers;
using JalleNor.PixCraft.World;
using JalleNor.PixCraft.World.TerrainItems;
using UnityEngine;

namespace JalleNor.PixCraft.Farming
{
    public class FarmingController : MonoBehaviour
    {
        public ChunkMeshController ChunkMeshController;

        /// <summary>
        /// For each column, the top block (one below HighestColumnPositions) gets moisture 10 if it
        /// can hold moisture. A plant may then go in the cell above it.
        /// </summary>
        public static void SetupInitialPlants(Chunk chunk)
        {
            for (var x = 0; x < Chunk.ChunkSizeX; x++)
            {
                for (var z = 0; z < Chunk.ChunkSizeZ; z++)
                {
                    // Set the initial moisture level of each block on the top of the chunk.
                    var block = chunk.Blocks[
                                    x,
                                    chunk.HighestColumnPositions[x][z] - 1,
                                    z];

                    if (block.MaximumMoistureLevel < 1)
                    {
                        continue;       
                    }

                    block.MoistureLevel = 10;
                    chunk.Blocks[
                                    x,
                                    chunk.HighestColumnPositions[x][z] - 1,
                                    z] = block;

                    // Get the plant type for the chunk's biome. If it's set then check to see if 
                    // we should add a plant to it.
                    var yPosition = chunk.HighestColumnPositions[x][z];
                    // Skips columns with no room above the top block, and columns at or below the
                    // water level.
                    if (yPosition >= Chunk.ChunkSizeY -1 || yPosition <= WorldController.Current.WaterLevelYPos)
                    {
                        continue;
                    }

                    var plantType = PlantController.Current.GetDefaultPlantTypeForBiome(chunk.BiomeType);
                    if (plantType != PlantTypes.None)
                    {
                        chunk.AddPlantAt(x, yPosition, z, plantType);
                    }
                }
            }
        }

        public void StartFarmingPoller()
        {
            StopCoroutine("OnDayHandler");
            StartCoroutine("OnDayHandler");
        }

        /// <summary>
        /// Runs once per game day, first as soon as it starts. It restarts itself by name so
        /// StartFarmingPoller's StopCoroutine("OnDayHandler") can still stop it.
        /// </summary>
        private IEnumerator OnDayHandler()
        {
            var chunkKey = new ChunkKey(ChunkMeshController.Id);
            var chunk = WorldController.Current.GetChunkSafe(chunkKey);

            // when a day starts for each block with a plant see how much moisture 
            // is needed and for each block under the plant see if it has enough
            // moisture to meet the needs of the plant.
            GrowPlants(chunk);
            // Runs after GrowPlants, so a seed dropped by a plant that died today gets its first
            // germination step the same day.
            GerminateSeeds(chunk);

            yield return new WaitForSeconds(GameTimeController.Current.SecondsInGameHour * 24);

            StartCoroutine("OnDayHandler");
        }

        private void GerminateSeeds(Chunk chunk)
        {
            var plantedSeeds = new List<Vector3>();

            lock (chunk.PlantAndSeedLock)
            {
                // Get all the seeds and their positions.
                var seeds = chunk.SeedLocations.Keys.ToList();
                var plantedSeedsInfo = chunk.SeedLocations.Values.ToList();

                // Loop through the seeds to check if they are ready to germinate. If they are
                // then add their plant to the chunk.
                for (var i = 0; i < chunk.SeedLocations.Count; i++)
                {
                    var plantedSeed = plantedSeedsInfo[i];
                    plantedSeed.ReduceGerminationTime();

                    // A seed only germinates once its remaining time drops below zero.
                    if (plantedSeed.RequiredGerminationTimeInDays >= 0)
                    {
                        continue;
                    }

                    // Find a random type from the options of the seed.
                    var options = plantedSeed.SeedOptions;
                    var optionIndex = WorldController.RandomNext(0, options.Count);
                    // Keeps the index in range if RandomNext can return the upper bound.
                    if (optionIndex == options.Count)
                    {
                        optionIndex--;
                    }

                    // Add the plant!
                    var plant = PlantController.Current.GetPlant(options[optionIndex].PlantType);
                    var seedPosition = seeds[i];
                    // The plant grows in the cell above the seed.
                    chunk.AddPlantAt(
                        (int) seedPosition.x,
                        (int) seedPosition.y + 1,
                        (int) seedPosition.z,
                        plant);

                    plantedSeeds.Add(seedPosition);
                }

                foreach (var plantedSeed in plantedSeeds)
                {
                    chunk.SeedLocations.Remove(plantedSeed);
                }
            }
        }

        private void GrowPlants(Chunk chunk)
        {
            // Dead plants are collected here and removed after the loop, so PlantLocations isn't
            // changed while it is enumerated.
            var removeLocations = new List<Vector3>();

            lock (chunk.PlantAndSeedLock)
            {
                // Go through each plant location in the chunk and process the growth of it.
                foreach (var plantLocation in chunk.PlantLocations)
                {
                    var plantBlockData = chunk.GetBlockData(plantLocation) as World.TypesOfBlocks.BlockTypePlant;
                    if (plantBlockData == null)
                    {
                        Debug.LogErrorFormat("Failed to get 'BlockTypePlant' data from block: '{0}'", plantLocation);
                        continue;
                    }

                    var locationUnderPlant = new Vector3(plantLocation.x, plantLocation.y - 1, plantLocation.z);
                    var plantBlock = chunk.GetBlockAt(plantLocation);
                    var blockUnderPlant = chunk.GetBlockAt(locationUnderPlant);

                    var plant = PlantController.Current.GetPlant(plantBlockData.PlantType);

                    // Check to see if there is enough moisture in the block under the plant.
                    var level = plant.Levels[plantBlockData.CurrentLevel];
                    // Too little moisture kills the plant. Its block and data are removed, and a
                    // random seed may be planted in the block below.
                    if (blockUnderPlant.MoistureLevel < level.MoisturePerDay)
                    {
                        // Kill the plant.
                        chunk.RemoveNewBlockAtQuick(plantLocation, false);
                        removeLocations.Add(plantLocation);

                        chunk.SetBlockData(plantLocation, null);

                        var seed = PlantController.Current.GetRandomSeedForPlant(plant);

                        if (seed != null)
                        {
                            chunk.PlantSeed(locationUnderPlant, seed);
                        }
                        continue;
                    }

                    // Reduce the moisture level in the block under the plant.
                    blockUnderPlant.MoistureLevel -= (byte)level.MoisturePerDay;

                    // Apply the moisture to the plant.
                    plantBlockData.CurrentMoistureLevel += level.MoisturePerDay;

                    // Check to see if the plant moisture level has reached the growth threshold.
                    if (plantBlockData.CurrentMoistureLevel >= level.RequiredMoistureToNextLevel)
                    {
                        // At the last level the moisture still resets, but the level stays where
                        // it is.
                        if (plantBlockData.CurrentLevel < plant.Levels.Count - 1) //if we are not at the last level
                        {
                            plantBlockData.CurrentLevel++;

                            var terrainItemType = plant.Levels[plantBlockData.CurrentLevel].TerrainItemType;
                            plantBlock.TerrainItemType = terrainItemType;
                            plantBlockData.TerrainItem =
                                TerrainItemController.Current.GetTerrainItemByType(terrainItemType);

                            chunk.MarkAsDirty();
                        }

                        plantBlockData.CurrentMoistureLevel = 0;
                    }

                    // Both blocks were read out and changed, so they are written back to the
                    // chunk.
                    chunk.SetBlockData(plantLocation, plantBlockData);
                    chunk.Blocks[(int) plantLocation.x, (int) plantLocation.y, (int) plantLocation.z] =
                        plantBlock;
                    chunk.Blocks[(int) plantLocation.x, (int) plantLocation.y - 1, (int) plantLocation.z] =
                        blockUnderPlant;
                }

                foreach (var removeLocation in removeLocations)
                {
                    if (chunk.PlantLocations.Contains(removeLocation))
                    {
                        chunk.PlantLocations.Remove(removeLocation);
                    }
                }
            }
        }
    }
}
