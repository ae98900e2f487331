/*
 * Pools chunk-sized three-dimensional Block arrays so chunk storage is reused instead of
 * reallocated. GetObject moves an array from InactiveObjects to ActiveObjects, and RemoveFromPool
 * moves it back. When no spare remains, GetObject allocates a new array and increments
 * MaxPoolSize, so MaxPoolSize counts the arrays created rather than acting as a cap. A reused
 * array keeps whatever blocks it held before.
 */
using System.Collections.Generic;
using JalleNor.PixCraft.World;

namespace JalleNor.PixCraft.ObjectPooling
{
    public class BlockMemoryPool
    {
        private int _maxPoolSize;
        private LinkedList<Block[, ,]> _inactiveObjects = new LinkedList<Block[, ,]>();
        private LinkedList<Block[, ,]> _activeObjects = new LinkedList<Block[, ,]>();

        public BlockMemoryPool(int poolSize = -1)
        {
            // Passing -1 allocates 25 chunk arrays up front.
            MaxPoolSize = poolSize == -1 ? 25 : poolSize;
            RebuildPool(MaxPoolSize);
        }

        public LinkedList<Block[, ,]> InactiveObjects
        {
            get { return _inactiveObjects; }
            private set { _inactiveObjects = value; }
        }

        public LinkedList<Block[, ,]> ActiveObjects
        {
            get { return _activeObjects; }
            set { _activeObjects = value; }
        }

        public int MaxPoolSize
        {
            get { return _maxPoolSize; }
            set { _maxPoolSize = value; }
        }

        public Block[, ,] GetObject()
        {
            if (InactiveObjects.Count > 0)
            {
                // Spares are taken from the front and returned to the back, so they are handed out
                // in the order they came back.
                var value = InactiveObjects.First.Value;
                InactiveObjects.RemoveFirst();
                ActiveObjects.AddLast(value);
                return value;
            }

            var block = new Block[Chunk.ChunkSizeX, Chunk.ChunkSizeY, Chunk.ChunkSizeZ];
            ActiveObjects.AddLast(block);
            MaxPoolSize++;

            return block;
        }

        public void RemoveFromPool(Block[, ,] obj)
        {
            // Removal matches by reference through a linear search; a null argument is not queued
            // as a spare.
            ActiveObjects.Remove(obj);
            if (obj != null)
                InactiveObjects.AddLast(obj);
        }

        public void RebuildPool(int size)
        {
            // Clearing stops tracking arrays already handed out; only the freshly allocated ones
            // remain pooled.
            ActiveObjects.Clear();
            InactiveObjects.Clear();

            MaxPoolSize = size;

            for (var i = 0; i < MaxPoolSize; i++)
            {
                var block = new Block[Chunk.ChunkSizeX, Chunk.ChunkSizeY, Chunk.ChunkSizeZ];
                InactiveObjects.AddLast(block);
            }
        }
    }
}
