using System;
using System.Collections.Generic;
using JalleNor.PixCraft.World.Weather;
using UnityEngine;

namespace JalleNor.PixCraft.World.Biomes
{
    /// <summary>
    /// One biome region of the world: its chunks and its weather. BiomesController makes one per region.
    /// </summary>
    public class BiomeController : MonoBehaviour
    {
        private BiomeTypes _biomeType;
        private Vector2 _biomeId;
        private List<ChunkKey> _chunkKeys = new List<ChunkKey>();
        private bool _isRaining;
        private WeatherController _weatherController;

        public BiomeTypes BiomeType
        {
            get { return _biomeType; }
            set { _biomeType = value; }
        }

        public Vector2 BiomeId
        {
            get { return _biomeId; }
            set { _biomeId = value; }
        }

        /// <summary>
        /// The list itself is returned, and BiomesController removes keys from it directly.
        /// </summary>
        public List<ChunkKey> ChunkKeys
        {
            get { return _chunkKeys; }
        }

        public bool IsRaining
        {
            get { return _isRaining; }
            private set { _isRaining = value; }
        }

        /// <summary>
        /// Links the region's weather (a child WeatherController) to this biome
        /// </summary>
        public void Startup()
        {
            // Without a child WeatherController, OnHourEvent does nothing and this region's
            // weather never changes.
            _weatherController = GetComponentInChildren<WeatherController>();
            if (_weatherController != null)
            {
                _weatherController.BiomeController = this;
            }
        }

        public void AddChunk(ChunkKey key)
        {
            // Each key is kept once, so adding the same chunk twice does no harm.
            if (!ChunkKeys.Contains(key))
            {
                ChunkKeys.Add(key);
            }
        }

        public void Shutdown()
        {
            // This only forgets the chunks. Destroying the GameObject is left to BiomesController.
            ChunkKeys.Clear();
        }

        /// <summary>
        /// Called once per game hour; the weather may change
        /// </summary>
        public void OnHourEvent(DateTime dateTime)
        {
            if (_weatherController != null)
            {
                _weatherController.OnHourEvent(dateTime);
            }
        }

        /// <summary>
        /// Sets the rain state and shows it on each loaded chunk of the region
        /// </summary>
        public void SetIsRaining(bool isRaining)
        {
            // The state is kept even when no chunk is loaded.
            IsRaining = isRaining;

            // A chunk that is null or has no controller is skipped and does not get this rain
            // state.
            foreach (ChunkKey key in ChunkKeys)
            {
                Chunk chunk = WorldController.Current.GetChunkSafe(key);
                if (chunk != null && chunk.Controller != null)
                {
                    chunk.Controller.ChunkWeatherController.SetIsRaining(isRaining, BiomeType);
                }
            }
        }
    }
}
