/*
 * Rebuilds mesh data for chunks already in the world on a worker thread, one job at a time. Each
 * job names a chunk and the block that was added or removed. The worker looks the chunk up through
 * WorldController, regenerates its mesh structure with that block position, and appends the
 * chunk's key string to the shared FinishedChunks list. While a job runs, ChunkBeingUpdatedKey
 * holds its key, and it is reset to ChunkKey.Empty afterwards even when the rebuild throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalleNor.PixCraft.World;
using UnityEngine;

namespace JalleNor.PixCraft.Threading
{
    public class UpdateChunkJobQueueController : JobQueueController<UpdateChunkJobQueueController.UpdateChunkInData>
    {
        public static UpdateChunkJobQueueController Current;

        public readonly object FinishedChunkLocker = new object();

        private List<string> _finishedChunks = new List<string>();
        private ChunkKey _chunkBeingUpdatedKey = ChunkKey.Empty;

        /// <summary>
        /// The list can hold the same key more than once; hold FinishedChunkLocker while reading or
        /// clearing it.
        /// </summary>
        public List<string> FinishedChunks
        {
            get
            {
                lock (FinishedChunkLocker)
                {
                    return _finishedChunks;
                }
            }
            private set { _finishedChunks = value; }
        }

        public ChunkKey ChunkBeingUpdatedKey
        {
            get { return _chunkBeingUpdatedKey; }
            set { _chunkBeingUpdatedKey = value; }
        }

        public struct UpdateChunkInData
        {
            public string MaterialName;
            public ChunkKey ChunkKey;
            public int BlockAddedX;
            public int BlockAddedY;
            public int BlockAddedZ;
            public bool IsAddBlock;

            public UpdateChunkInData(string materialName, ChunkKey chunkKey, int blockAddedX, int blockAddedY, int blockAddedZ, bool isAddBlock)
            {
                MaterialName = materialName;
                ChunkKey = chunkKey;
                BlockAddedX = blockAddedX;
                BlockAddedY = blockAddedY;
                BlockAddedZ = blockAddedZ;
                IsAddBlock = isAddBlock;
            }
        }

        private void Awake()
        {
            Current = this;
        }

        /// <summary>
        /// Allows at most one pending job per chunk Id. A later request for a chunk that is already
        /// waiting is dropped, so the block coordinates of the first request are the ones used.
        /// </summary>
        protected override bool IsInQueue(UpdateChunkInData data)
        {
            lock (QueueLocker)
            {
                return Queue.Count(q => q.ChunkKey.Id == data.ChunkKey.Id) > 0;
            }
        }

        protected override void Worker(object data)
        {
            IsThreadFree = false;

            UpdateChunkInData chunkData;

            lock (QueueLocker)
            {
                chunkData = Queue.Dequeue();
            }

            try
            {
                ChunkBeingUpdatedKey = chunkData.ChunkKey;

                // A chunk that is no longer present is skipped, yet its key is still appended to
                // FinishedChunks below.
                var chunk = WorldController.Current.GetChunkSafe(ChunkBeingUpdatedKey);
                if (chunk != null)
                {
                    chunk.GenerateMeshStructure(chunkData.MaterialName, chunkData.BlockAddedX, chunkData.BlockAddedY, chunkData.BlockAddedZ, chunkData.IsAddBlock);
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }

            ChunkBeingUpdatedKey = ChunkKey.Empty;

            lock (FinishedChunkLocker)
            {
                _finishedChunks.Add(chunkData.ChunkKey.Key);
            }

            IsThreadFree = true;
        }
    }
}
