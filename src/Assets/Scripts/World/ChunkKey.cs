using System;
using System.Globalization;
using UnityEngine;

namespace JalleNor.PixCraft.World
{
    /// <summary>
    /// Names a chunk (or a block position in the world) by its whole x, y and z; Key is "X:Y:Z".
    /// Two keys are equal when their Key text is equal, so a default ChunkKey (no Key) equals no chunk.
    /// </summary>
    public struct ChunkKey : IEquatable<ChunkKey>
    {
        /// <summary>
        /// Name the chunk by its whole x, y and z. Key is the "X:Y:Z" text that equality and
        /// hashing use.
        /// </summary>
        private readonly int _x;
        private readonly int _y;
        private readonly int _z;
        private readonly string _key;

        /// <summary>
        /// The key of no chunk; its Key is empty
        /// </summary>
        public static readonly ChunkKey Empty = new ChunkKey(0, 0, 0, string.Empty);

        public ChunkKey(int x, int y, int z)
            : this(x, y, z, GetChunkKey(x, y, z))
        {
        }

        /// <summary>
        /// Each axis is floored, so a chunk id keeps its numbers and a block centre (n + 0.5) becomes n
        /// </summary>
        public ChunkKey(Vector3 id)
            : this(Mathf.FloorToInt(id.x), Mathf.FloorToInt(id.y), Mathf.FloorToInt(id.z))
        {
        }

        /// <summary>
        /// Parses a Key of the form "X:Y:Z"
        /// </summary>
        public ChunkKey(string key)
            : this(ParsePart(key, 0), ParsePart(key, 1), ParsePart(key, 2))
        {
        }

        private ChunkKey(int x, int y, int z, string key)
        {
            _x = x;
            _y = y;
            _z = z;
            _key = key;
        }

        public int X
        {
            get { return _x; }
        }

        public int Y
        {
            get { return _y; }
        }

        public int Z
        {
            get { return _z; }
        }

        public Vector3 Id
        {
            get { return new Vector3(_x, _y, _z); }
        }

        public string Key
        {
            get { return _key; }
        }

        public static string GetChunkKey(int x, int y, int z)
        {
            // Invariant formatting keeps the minus sign and digits independent of culture,
            // matching the invariant parse in ParsePart. For example (-3, 0, 12) gives "-3:0:12".
            return FormattableString.Invariant($"{x}:{y}:{z}");
        }

        public static string GetChunkKey(Vector3 id)
        {
            return GetChunkKey(Mathf.FloorToInt(id.x), Mathf.FloorToInt(id.y), Mathf.FloorToInt(id.z));
        }

        /// <summary>
        /// Packs a local block position of a chunk (x, z below 256) into one int
        /// </summary>
        public static int GetPackedKey(int x, int y, int z)
        {
            // x and z keep only their low 8 bits and y is shifted unmasked. So (3, 70, 5) packs to
            // 4588803, and x = 256 packs the same as x = 0.
            return (y << 16) | ((z & 0xFF) << 8) | (x & 0xFF);
        }

        public static int GetPackedKey(Vector3 pos)
        {
            // The int casts truncate toward zero, unlike the flooring constructor, so -0.5 packs
            // as 0 here.
            return GetPackedKey((int)pos.x, (int)pos.y, (int)pos.z);
        }

        public static void UnpackKey(int key, ref int x, ref int y, ref int z)
        {
            x = key & 0xFF;
            z = (key >> 8) & 0xFF;
            // The arithmetic shift keeps the sign of y, so a negative y round-trips, while x and z
            // always come back as 0 to 255.
            y = key >> 16;
        }

        public bool Equals(ChunkKey other)
        {
            // Only Key is compared, so Empty (Key "") is not equal to default(ChunkKey), whose Key
            // is null.
            return string.Equals(_key, other._key);
        }

        public override bool Equals(object obj)
        {
            return obj is ChunkKey && Equals((ChunkKey)obj);
        }

        public override int GetHashCode()
        {
            return _key == null ? 0 : _key.GetHashCode();
        }

        public override string ToString()
        {
            return _key;
        }

        public static bool operator ==(ChunkKey a, ChunkKey b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(ChunkKey a, ChunkKey b)
        {
            return !a.Equals(b);
        }

        private static int ParsePart(string key, int index)
        {
            // Splitting on ':' leaves a leading minus with its number. Fewer than three parts
            // throws, and "1:2:3:4" parses as 1, 2, 3 with Key "1:2:3".
            return int.Parse(key.Split(':')[index], CultureInfo.InvariantCulture);
        }
    }
}
