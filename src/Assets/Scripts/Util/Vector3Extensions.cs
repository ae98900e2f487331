using UnityEngine;

namespace JalleNor.PixCraft.Util
{
    /// <summary>
    /// Extensions of Vector3
    /// </summary>
    public static class Vector3Extensions
    {
        /// <summary>
        /// Packs a whole position (x and z from -512 to 511, y from -1024 to 1023) into one int.
        /// Never 0 for such a position, as 0 marks an empty slot: y is offset by 1025, so its part is never 0.
        /// </summary>
        public static int ToPackedInt(this Vector3 v)
        {
            // The (int) cast truncates toward zero. Example: (0,0,0) gives 1025<<20 | 512<<10 |
            // 512 = 1075315200.
            return (((int)v.y + 1025) << 20) | (((int)v.z + 512) << 10) | ((int)v.x + 512);
        }
    }
}
