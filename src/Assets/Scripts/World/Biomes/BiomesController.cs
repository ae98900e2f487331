/*
 * Tracks the live biome objects, each covering BiomeWidth by BiomeHeight chunks, and picks a type
 * for each biome cell. AddBiomeFromChunk creates and starts a BiomeController from the prefab when
 * a cell gets its first chunk. RemoveBiomeFromChunk tears that controller down once its last chunk
 * leaves. Awake publishes Current and an empty distribution table. Load may then fill the table
 * from disk, and a non-empty table switches GetBiomeTypeFromPoint from noise thresholds to a
 * seeded weighted draw. Shutdown and OnHourEvent fan out to every registered biome.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;

namespace JalleNor.PixCraft.World.Biomes
{
    public class BiomesController : MonoBehaviour
    {
        public static BiomesController Current = null;

        #region Fields

        /// <summary>
        /// Live biomes keyed by the cell coordinates from GetBiomeId. RemoveBiomeFromChunk drops an
        /// entry once its ChunkKeys are empty.
        /// </summary>
        public Dictionary<Vector2, BiomeController> Biomes = new Dictionary<Vector2, BiomeController>();

        public BiomeController BiomeControllerPrefab;

        #endregion

        #region Properties

        /// <summary>
        /// Percentage per biome type, inserted in ascending order of value by LoadBiomeDetails.
        /// When it is empty, the legacy noise picker is used.
        /// </summary>
        private Dictionary<BiomeTypes, int> BiomeDistributions { get; set; }

        #endregion

        #region Biomes

        /// <summary>
        /// A plain cast truncates toward zero, so negative coordinates are floored instead. With
        /// BiomeWidth 4, chunk X -1 gives floor(-0.25) = -1 rather than 0, so chunks -4..-1 form
        /// cell -1 apart from cell 0.
        /// </summary>
        public static Vector2 GetBiomeId(ChunkKey key)
        {
            int biomeX = key.X < 0 ?
                (int)Math.Floor(key.X/(double)WorldController.Current.BiomeWidth) :
                (int)(key.X/WorldController.Current.BiomeWidth);
            
            int biomeZ = key.Z < 0 ?
                (int)Math.Floor(key.Z/(double)WorldController.Current.BiomeHeight) :
                (int)(key.Z/WorldController.Current.BiomeHeight);
            
            return new Vector2(biomeX, biomeZ);
        }

        public BiomeController GetBiomeFromChunk(ChunkKey key)
        {
            Vector2 biomeId = GetBiomeId(key);
            if (Biomes.ContainsKey(biomeId))
                return Biomes[biomeId];
            
            return null;
        }

        public BiomeController AddBiomeFromChunk(ChunkKey key)
        {
            Vector2 biomeId = GetBiomeId(key);
            // World-space centre of the cell in blocks: the cell start plus half the cell size.
            // With BiomeWidth 4 and ChunkSizeX 16, cell x 1 starts at block 64, so its centre x is
            // 64 + 32 = 96.
            Vector3 v3Offset = new Vector3(biomeId.x * WorldController.Current.BiomeWidth * Chunk.ChunkSizeX + WorldController.Current.BiomeWidth * Chunk.ChunkSizeX / 2.0f,
                                             0,
                                            biomeId.y * WorldController.Current.BiomeHeight * Chunk.ChunkSizeZ + WorldController.Current.BiomeHeight * Chunk.ChunkSizeZ / 2.0f);
                    
            // Only the first chunk to reach a cell creates its controller, and the whole cell
            // adopts that chunk's BiomeType.
            if (!Biomes.ContainsKey(biomeId))
            {
                BiomeController controller = Instantiate(BiomeControllerPrefab, v3Offset, Quaternion.identity);
                if (controller == null)
                {
                    Debug.LogErrorFormat("Failed to create BiomeController with id: '{0}'.", biomeId);
                    return null;
                }
                
                controller.BiomeType = WorldController.Current.GetChunkSafe(key).BiomeType;
                controller.BiomeId = biomeId;
                
                Biomes.Add(biomeId, controller);
                controller.gameObject.transform.SetParent(gameObject.transform);
                controller.Startup();
            }

            // Runs for new and existing biomes alike, so every call records the chunk with its
            // biome.
            Biomes[biomeId].AddChunk(key);
            return Biomes[biomeId];            
        }

        /// <summary>
        /// The chunk's controller must already reference a biome. Only when the last chunk leaves
        /// is the biome unregistered, its weather child prepared for destruction, and the biome
        /// shut down and destroyed. Only then is the chunk's reference cleared.
        /// </summary>
        public void RemoveBiomeFromChunk(ChunkKey key)
        {
            Chunk chunk = WorldController.Current.GetChunkSafe(key);
            BiomeController controller = chunk.Controller.BiomeController;
            
            if (controller.ChunkKeys.Contains(key))
                controller.ChunkKeys.Remove(key);

            // A biome that is no longer registered is not torn down a second time.
            if ((controller.ChunkKeys.Count <= 0) && (Biomes.ContainsKey(controller.BiomeId)))
            {
                Biomes.Remove(controller.BiomeId);

                Weather.WeatherController weather =  controller.gameObject.GetComponentInChildren<Weather.WeatherController>();
                if (weather != null)
                {
                    weather.PrepareForDestroy();
                }
                
                controller.Shutdown(); 
                DestroyObject(controller.gameObject);

                chunk.Controller.BiomeController = null;
            }


        }

        public void Load()
        {
            #region Biome Distribution

            LoadBiomeDetails();            
            
            #endregion
        }

        /// <summary>
        /// Unity objects destroyed elsewhere compare equal to null and are skipped. The dictionary
        /// is cleared after the loop, because changing it inside foreach would throw.
        /// </summary>
        public void Shutdown()
        {
            foreach(BiomeController biome in Biomes.Values)
            {
                if (biome == null)
                    continue;
                
                biome.Shutdown();
                Destroy(biome.gameObject);
            }
            
            Biomes.Clear();
        }

        public void OnHourEvent(DateTime dateTime)
        {
            foreach(BiomeController biome in Biomes.Values)
            {
                biome.OnHourEvent(dateTime);
            }
        }

        /// <summary>
        /// The random generator is seeded from the cell coordinates and the world seed, so the same
        /// cell gets the same type on every call.
        /// </summary>
        public BiomeTypes GetBiomeTypeFromPoint(int biomeX, int biomeZ)
        {
            BiomeTypes type = BiomeTypes.GrassLand;
            
            #region Biome Distribution
            
            if (BiomeDistributions.Count <= 0)
            {
                #region Legacy
                
                type = GetBiomeTypeFromPointLegacy(biomeX, biomeZ);
                                                
                #endregion
            }
            else
            {
                #region Load Scripted Biomes
                
                // Zero becomes 1 so that the product is not zero for every cell on an axis, which
                // would give all those cells one seed.
                int sX = (biomeX == 0)?1:biomeX;
                int sZ = (biomeZ == 0)?1:biomeZ;
                
                System.Random rand = new System.Random(sX*sZ+WorldController.RandomSeed);
                // The upper bound is exclusive, so the draw is 1..99.
                int randValue = rand.Next(1, 100);
                
                int count = 0;
                // Adds each positive percentage to a running total in the dictionary's order until
                // the total reaches the draw. Example: with Desert 20, Forest 30, GrassLand 50 and
                // a draw of 35, 20 < 35 but 50 >= 35, so the result is Forest. If all the values
                // sum below the draw, the GrassLand default stands.
                foreach(KeyValuePair<BiomeTypes, int> entry in BiomeDistributions)
                {
                    if (entry.Value <= 0)
                        continue;
                    
                    count += entry.Value;
                    
                    if (count >= randValue)
                    {
                        type = entry.Key;
                        break;
                    }
                }
                
                #endregion
            }
            
            #endregion
            
            return type;
        }

        #endregion
        
        #region Biome Details

        /// <summary>
        /// Layout is an Int32 count followed by one Int32 type and one Int32 value per entry;
        /// LoadBiomeDetails reads the same layout. FileMode.Create overwrites any existing file.
        /// </summary>
        public static void SaveBiomeDetails(Dictionary<BiomeTypes, int> distributions)
        {
            string filename = GetBiomeDetailsFileName();
            using (FileStream fs = File.Open(filename, FileMode.Create))
            {
                using(BinaryWriter w = new BinaryWriter(fs))
                {
                    w.Write(distributions.Count);
                    foreach (KeyValuePair<BiomeTypes, int> entry in distributions)
                    {
                        w.Write((int)entry.Key);
                        w.Write(entry.Value);
                    }
                }
            }
        }
        
        public static string GetBiomeDetailsFileName()
        {
            return Path.Combine( NewWorldManager.WorldDataPath, "biomedetails.dat");
        }

        /// <summary>
        /// A missing file leaves the table empty, which selects the legacy picker. If a type
        /// repeats in the file, the last value read is kept.
        /// </summary>
        private void LoadBiomeDetails()
        {
            #region Biome Distribution

            string filename = GetBiomeDetailsFileName();
            Dictionary<BiomeTypes, int> distributions = new Dictionary<BiomeTypes, int>();
            if (File.Exists(filename))
            {
                using (FileStream fs = File.Open(filename, FileMode.Open))
                {
                    using(BinaryReader r = new BinaryReader(fs))
                    {
                        int count = r.ReadInt32();
                        for(int index = 0; index < count; index ++)
                        {
                            BiomeTypes type = (BiomeTypes)r.ReadInt32();
                            int percentValue = r.ReadInt32();
                            
                            if (!distributions.ContainsKey(type))
                                distributions.Add(type, 0);
                            
                            distributions[type] = percentValue;
                        }
                    }
                }
            }
            
            BiomeDistributions = new Dictionary<BiomeTypes, int>();
            // Reinserted in ascending percentage, the order the cumulative walk in
            // GetBiomeTypeFromPoint relies on.
            foreach(KeyValuePair<BiomeTypes, int> entry in distributions.OrderBy((KeyValuePair<BiomeTypes, int> d) => { return d.Value; }))
            {
                BiomeDistributions.Add(entry.Key, entry.Value);
            }
            
            #endregion
        }

        #endregion

        #region Private

        /// <summary>
        /// Samples one noise value at the cell coordinates into a 1 by 1 buffer, then takes the
        /// first threshold it falls below. For example, -0.3 is not below -0.35 but is below -0.25,
        /// so the result is Forest. Any value of 0.98 or more is Volcanic.
        /// </summary>
        private BiomeTypes GetBiomeTypeFromPointLegacy(int biomeX, int biomeZ)
        {
            float[][] biomeMap = new float[1][];
            for (var x = 0; x < 1; x++)
            {
                biomeMap[x] = new float[1];
            }

            WorldController.Current.PerlinNoiseBiome.Generate(biomeMap, 1, 1, biomeX, biomeZ, 16, 1.25f, 2f);
            float biome = biomeMap[0][0];

            BiomeTypes type = BiomeTypes.GrassLand;
            if (biome < -0.7f)
            {
                type = BiomeTypes.Islands;
            }
            else if (biome < -0.55f)
            {
                type = BiomeTypes.Desert;
            }
            else if (biome < -0.45f)
            {
                type = BiomeTypes.Meadow;
            }
            else if (biome < -0.35f)
            {
                type = BiomeTypes.Swamp;
            }
            else if (biome < -0.25f)
            {
                type = BiomeTypes.Forest;
            }
            else if (biome < -0.1f)
            {
                type = BiomeTypes.SnowField;
            }
            else if (biome < 0.05f)
            {
                type = BiomeTypes.GrassLand;
            }
            else if (biome < 0.2f)
            {
                type = BiomeTypes.Hills;
            }
            else if (biome < 0.4f)
            {
                type = BiomeTypes.HillsForest;
            }
            else if (biome < 0.6f)
            {
                type = BiomeTypes.HillsSnowField;
            }
            else if (biome < 0.85f)
            {
                type = BiomeTypes.MountainousSnowField;
            }
            else if (biome < 0.98f)
            {
                type = BiomeTypes.Mountainous;
            }
            else
            {
                type = BiomeTypes.Volcanic;
            }
            
            return type;
        }
        
        #endregion
        
        /// <summary>
        /// The empty table makes any pick requested before Load fall back to noise.
        /// </summary>
        private void Awake()
        {
            Current = this;
            
            BiomeDistributions = new Dictionary<BiomeTypes, int>();
        }
    }
}
