/*
 * Keeps one shared instance per biome type for the current world seed, made and initialised on
 * first request under a single lock. GetBiome empties the cache whenever
 * WorldController.RandomSeed differs from the seed it last saw. On a miss it creates the biome
 * through CreateBiome, runs Init and caches it. A type with no case gives null and isn't cached.
 */
using System.Collections.Generic;
using JalleNor.PixCraft.World.Biomes.Implementations;

namespace JalleNor.PixCraft.World.Biomes
{
    /// <summary>
    /// Gives the one initialised biome of each type; safe to call from the chunk worker threads
    /// </summary>
    public static class BiomeFactory
    {
        private static readonly object BiomesLock = new object();
        private static readonly Dictionary<BiomeTypes, IBiome> Biomes = new Dictionary<BiomeTypes, IBiome>();
        private static int _seed;

        /// <summary>
        /// The biome of the type, made and initialised on first use in a world (its seed); null for an unknown type
        /// </summary>
        public static IBiome GetBiome(BiomeTypes type)
        {
            lock (BiomesLock)
            {
                // Checking against the last seen seed means a newly loaded world with another seed
                // rebuilds each biome on its next use, instead of reusing one initialised for the
                // previous world.
                if (_seed != WorldController.RandomSeed)
                {
                    Biomes.Clear();
                    _seed = WorldController.RandomSeed;
                }

                IBiome biome;
                if (!Biomes.TryGetValue(type, out biome))
                {
                    biome = CreateBiome(type);
                    if (biome != null)
                    {
                        // Init runs inside the lock and before the biome is added, so no other
                        // thread can receive a biome that isn't initialised yet. It also means a
                        // slow Init holds up every other lookup.
                        biome.Init();
                        Biomes.Add(type, biome);
                    }
                }

                return biome;
            }
        }

        private static IBiome CreateBiome(BiomeTypes type)
        {
            switch (type)
            {
                case BiomeTypes.DeepOcean: return new BiomeDeepOcean();
                case BiomeTypes.Ocean: return new BiomeOcean();
                case BiomeTypes.Islands: return new BiomeIslands();
                case BiomeTypes.GrassLand: return new BiomeGrassLand();
                case BiomeTypes.Meadow: return new BiomeMeadow();
                case BiomeTypes.Swamp: return new BiomeSwamp();
                case BiomeTypes.Desert: return new BiomeDesert();
                case BiomeTypes.SnowField: return new BiomeSnowField();
                case BiomeTypes.Forest: return new BiomeForest();
                case BiomeTypes.Hills: return new BiomeHills();
                case BiomeTypes.HillsForest: return new BiomeHillsForest();
                case BiomeTypes.HillsSnowField: return new BiomeHillsSnowField();
                case BiomeTypes.Mountainous: return new BiomeMountainous();
                case BiomeTypes.MountainousSnowField: return new BiomeMountainousSnowField();
                case BiomeTypes.Volcanic: return new BiomeVolcanic();
                default: return null;
            }
        }
    }
}
