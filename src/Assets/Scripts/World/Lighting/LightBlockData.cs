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
            LightBlockData emptyData = new LightBlockData()
            {
                PackedLightPos = 0,
                LightLevel = 0,
                LightColor = Color.black
            };

            return emptyData;
        }

        public static readonly LightBlockData Empty = CreateEmpty();
    }
}
