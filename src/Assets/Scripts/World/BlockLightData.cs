using System.Linq;
using UnityEngine;

namespace JalleNor.PixCraft.World
{
    /// <summary>
    /// Block light data
    /// </summary>
    public class BlockLightData
    {
        #region Data definition

        /// <summary>
        /// Defines the default light color array
        /// </summary>
        public static Color DefaultLightColor = Color.black;

        /// <summary>
        /// The light level from light calculations
        /// </summary>
        public byte LightLevelFromLight;

        /// <summary>
        /// The global block light level
        /// </summary>
        public byte LightLevel = WorldController.Current.SaturatedLightLevel;

        /// <summary>
        /// The light color level
        /// </summary>
        public Color LightColor = DefaultLightColor;
        #endregion

        /// <summary>
        /// Copies the three values into a new instance, because copies of a Block share one
        /// BlockLightData reference. Building the instance also reads WorldController.Current for
        /// the default LightLevel before it is overwritten.
        /// </summary>
        public BlockLightData CreateCopy()
        {
            return new BlockLightData()
            {
                LightLevelFromLight = this.LightLevelFromLight,
                LightLevel = this.LightLevel,
                LightColor = this.LightColor
            };
        }
    }
}
