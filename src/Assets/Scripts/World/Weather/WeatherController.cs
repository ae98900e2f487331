using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using System.Linq;
using JalleNor.PixCraft.Controllers;
using JalleNor.PixCraft.Player;
using JalleNor.PixCraft.World.Biomes;

namespace JalleNor.PixCraft.World.Weather
{
    /// <summary>
    /// Once per game hour, picks a weather state from the biome's patterns and passes the rain flag
    /// to the clouds, the biome, the sounds and the moisture pass.
    /// </summary>
    public class WeatherController : MonoBehaviour
    {
        ////
        ////  Field(s)
        ////

        /// <summary>
        /// the controller for the clouds
        /// </summary>
        public CloudController CloudController;

        /// <summary>
        /// referenced to allow clouds to know the biome/precipitation state .. reuse IsRaining
        /// </summary>
        public BiomeController BiomeController;

        /// <summary>
        /// State of the weather
        /// </summary>
        public bool IsRaining;

        /// <summary>
        /// List of all weather patterns - provided by the biome
        /// </summary>
        public List<WeatherStateDescriptor> WeatherPatterns = new List<WeatherStateDescriptor>();

        ////
        ////  Public Method(s)
        ////
        public void PrepareForDestroy()
        {
            // Also stops the rain chain while it waits to start its next pass.
            StopAllCoroutines();
        }

        /// <summary>
        /// called 1 x per game time hour - see assigned handle via subscription to global listener
        /// </summary>
        public void OnHourEvent(DateTime currentTime)
        {
            ////
            //// safe guard - no WeatherPatterns, default to "Sunny" no weather
            ////
            if (WeatherPatterns.Count <= 0)
            {
                // With no patterns the current state is kept. IsRaining is not reset.
                return;
            }

            ////
            //// find all weather patterns at this current time of day
            ////
            var weatherPatterns = WeatherPatterns.Where(p => currentTime.Hour >= p.StartingHour && (currentTime.Hour <= p.FinishingHour || p.FinishingHour == 0)).ToList();

            // Hour bounds are inclusive, and a FinishingHour of 0 means the pattern runs to the
            // end of the day. For example, 18–0 matches hours 18 to 23, and 6–12 matches 6 to 12.
            // If nothing matches, the weather is unchanged.
            if (weatherPatterns.Count <= 0)
            {
                return;
            }

            ////
            //// calculate the overall randomness
            ////
            var percentage = UnityEngine.Random.value;

            ////
            //// loop through each weather pattern to get occurrence percentage chance
            ////
            foreach (var pattern in weatherPatterns)
            {
                // A single draw in 0..1 is tested against the patterns in list order, and the
                // first one at or above it wins. This makes the percentages act as cumulative
                // thresholds. For example, with 0.3 then 0.8, a draw of 0.5 picks the second
                // pattern and a draw of 0.9 changes nothing.
                if (percentage <= pattern.PercentageOfOccurrence)
                {
                    ////
                    //// apply weather
                    ////
                    ApplyWeatherPattern(pattern);
                    break;
                }
            }
        }

        ////
        ////  Private Method(s)
        ////

        //// Use this for initialization
        private void Start()
        {
            ////
            //// get the weather pattern from the biome its in
            ////
            var biome = BiomeFactory.GetBiome(BiomeController.BiomeType);

            // Without a biome the controller keeps whatever WeatherPatterns it already had.
            if (biome == null)
            {
                Debug.LogErrorFormat("Failed to get Biome of type: '{0}'", BiomeController.BiomeType);
                return;
            }

            ////
            //// if no weather patterns, leave default
            ////
            if (biome.WeatherPatterns.Count <= 0)
            {
                // An empty biome list leaves the existing WeatherPatterns in place.
                return;
            }

            ////
            //// make the biome the desired weather patterns
            ////
            WeatherPatterns = biome.WeatherPatterns;
        }

        private void ApplyWeatherPattern(WeatherStateDescriptor pattern)
        {
            //// render according to state

            switch (pattern.WeatherState)
            {
                case WeatherStates.Sunny:
                    IsRaining = false;
                    break;
                case WeatherStates.Raining:
                    IsRaining = true;
                    break;
                default:
                    // An unknown state returns before anything is notified, so IsRaining keeps its
                    // previous value.
                    Debug.LogErrorFormat("Unknown WeatherStates value: '{0}'", pattern.WeatherState);
                    return;
            }

            //// let the clouds and the biome know the rain state
            CloudController.SetIsRaining(IsRaining);

            BiomeController.SetIsRaining(IsRaining);

            // set audio for rain/no rain
            PlayerScopeSoundController.Current.UpdateBiomeLoopingSounds();

            if (IsRaining)
            {
                //// one rain chain at a time: a pick while raining replaces the running one
                StopCoroutine("RainHandler");
                StartCoroutine("RainHandler");
            }
        }

        /// <summary>
        /// Processes one chunk of the biome per frame. It then waits one game hour and restarts
        /// itself for as long as IsRaining is still true, so each rainy hour adds one moisture
        /// step.
        /// </summary>
        private IEnumerator RainHandler()
        {
            ////
            //// keep production inside the biome alone
            ////
            var chunkKeys = BiomeController.ChunkKeys;

            //// rain every block that has the capacity to hold moisture level
            for (var k = 0; k < chunkKeys.Count; k++)
            {
                var key = chunkKeys[k];

                var chunk = WorldController.Current.GetChunkSafe(key);

                // Chunks that are not loaded are skipped.
                if (chunk == null || chunk.Blocks == null)
                {
                    continue;
                }

                for (var x = 0; x < Chunk.ChunkSizeX; x++)
                {
                    for (var z = 0; z < Chunk.ChunkSizeZ; z++)
                    {
                        // Takes the column top from the chunk's height cache, not from a scan of
                        // the blocks.
                        var y = chunk.HighestColumnPositions[x][z];

                        //// start at the highest block of the column; step below a terrain item

                        var block = chunk.Blocks[x, y, z];

                        if (block.BlockType == BlockTypes.TerrainItem)
                        {
                            // Steps down only one block, so the item is assumed to rest directly
                            // on the block below it.
                            y--;
                            block = chunk.Blocks[x, y, z];
                        }

                        if (block.MaximumMoistureLevel <= 0)
                        {
                            continue;
                        }

                        // Blocks with no light data or a light level of 0 stay dry.
                        if (block.BlockLightData == null || block.BlockLightData.LightLevel <= 0)
                        {
                            continue;
                        }

                        //// this would allow for puddles and ground more for real life effect
                        block.MoistureLevel = (byte)System.Math.Min(block.MoistureLevel + 1, block.MaximumMoistureLevel);
                        // Written back so the raised level is stored in the chunk, even if Block
                        // is a value type. Once the level reaches MaximumMoistureLevel it stays
                        // there.
                        chunk.Blocks[x, y, z] = block;
                    }
                }

                yield return null;
            }

            // Checked after the pass, so a sunny pick ends the chain at this point rather than
            // partway through a pass.
            if (IsRaining)
            {
                yield return new WaitForSeconds(GameTimeController.Current.SecondsInGameHour);

                //// every game hour
                StartCoroutine("RainHandler");
            }
        }
    }
}
