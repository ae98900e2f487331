 /*
  * Carries a light's packed position, level and color; Empty is a zero-level, black-colored value
  * built once by CreateEmpty.
  */
 using UnityEngine;

namespace JalleNor.PixCraft.World.Lighting
{
    public struct LightBlockData
    {
        public int PackedLightPos;
        public byte LightLevel;
        public Color LightColor;

        private static LightBlockData CreateEmpty()
        {
            return new LightBlockData()
            {
                PackedLightPos = 0,
                LightLevel = 0,
                LightColor = Color.black
            };
        }

        public static readonly LightBlockData Empty = CreateEmpty();
    }
}
