/*
 * Shows the precipitation effect for one chunk. SetIsRaining first stops all three particle
 * systems, then plays one only when isRaining is true. The choice is snow for the three snow-field
 * biomes, the volcanic system for Volcanic, and rain for every other listed biome, Desert
 * included. An unlisted biome is logged as an error and leaves all three stopped, just as
 * isRaining false does.
 */
using JalleNor.PixCraft.World.Biomes;
using UnityEngine;

namespace JalleNor.PixCraft.World.Weather
{
    /// <summary>
    /// controls different weather types per chunk
    /// </summary>
    public class ChunkWeatherController : MonoBehaviour
    {
        ////
        ////  Public Field(s)
        ////
        public ParticleSystem RainParticleSystem;
        public ParticleSystem SnowParticleSystem;
        public ParticleSystem VolcanicParticleSystem;

        ////
        ////  Method(s)
        ////
        public void SetIsRaining(bool isRaining, BiomeTypes biomeType)
        {
            ////
            //// first stop all particle systems
            ////
            RainParticleSystem.Stop();
            // Stopping every system before choosing means a change of biome or weather never
            // leaves the previous effect running next to the new one.
            SnowParticleSystem.Stop();
            VolcanicParticleSystem.Stop();

            if (isRaining == false)
            {
                return;
            }

            ////
            //// play the particle system that matches the biome type. 
            //// "raining" is analogus with a precipitation
            ////
            switch (biomeType)
            {
                case BiomeTypes.DeepOcean:
                    RainParticleSystem.Play();
                    break;
                case BiomeTypes.Ocean:
                    RainParticleSystem.Play();
                    break;
                case BiomeTypes.Islands:
                    RainParticleSystem.Play();
                    break;
                case BiomeTypes.GrassLand:
                    RainParticleSystem.Play();
                    break;
                case BiomeTypes.Meadow:
                    RainParticleSystem.Play();
                    break;
                case BiomeTypes.Swamp:
                    RainParticleSystem.Play();
                    break;
                case BiomeTypes.Desert:
                    RainParticleSystem.Play();
                    break;
                case BiomeTypes.SnowField:
                    SnowParticleSystem.Play();
                    break;
                case BiomeTypes.Forest:
                    RainParticleSystem.Play();
                    break;
                case BiomeTypes.Hills:
                    RainParticleSystem.Play();
                    break;
                case BiomeTypes.HillsForest:
                    RainParticleSystem.Play();
                    break;
                case BiomeTypes.HillsSnowField:
                    SnowParticleSystem.Play();
                    break;
                case BiomeTypes.Mountainous:
                    RainParticleSystem.Play();
                    break;
                case BiomeTypes.MountainousSnowField:
                    SnowParticleSystem.Play();
                    break;
                case BiomeTypes.Volcanic:
                    VolcanicParticleSystem.Play();
                    break;
                // Reached for a BiomeTypes value not listed above. Nothing plays, since every
                // system was already stopped.
                default:
                    Debug.LogErrorFormat("Unknown 'BiomeTypes' value: '{0}'", biomeType);
                    break;
            }
        }
    }
}
