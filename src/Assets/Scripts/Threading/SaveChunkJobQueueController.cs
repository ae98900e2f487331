/*
 * Writes chunks to the given path on a worker thread, one job at a time. Each job carries a path,
 * key, chunk and village data, which ChunkSerializer.Save writes. Afterwards the chunk is recorded
 * in a shared dictionary under its key string. Recording happens even when saving threw, and a
 * later save of the same key replaces the earlier entry. The getter returns the live dictionary,
 * so callers should hold FinishedChunkLocker while using it.
 */
using System;
using System.Collections.Generic;
using JalleNor.PixCraft.World;
using JalleNor.PixCraft.World.Villages;
using UnityEngine;

namespace JalleNor.PixCraft.Threading
{
    public class SaveChunkJobQueueController : JobQueueController<SaveChunkJobQueueController.SaveChunkInData>
    {
        public static SaveChunkJobQueueController Current;

        public readonly object FinishedChunkLocker = new object();

        private Dictionary<string, Chunk> _finishedChunks = new Dictionary<string, Chunk>();

        public Dictionary<string, Chunk> FinishedChunks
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

        public struct SaveChunkInData
        {
            public ChunkKey Key;
            public string Path;
            public Chunk Chunk;
            public VillageSaveData VillageSaveData;

            public SaveChunkInData(string path, ChunkKey key, Chunk chunk, VillageSaveData villageSaveData)
            {
                Path = path;
                Key = key;
                Chunk = chunk;
                VillageSaveData = villageSaveData;
            }
        }

        private void Awake()
        {
            Current = this;
        }

        /// <summary>
        /// Dispatched by the base class only while IsThreadFree is true, so saves never overlap.
        /// </summary>
        protected override void Worker(object data)
        {
            IsThreadFree = false;

            SaveChunkInData chunkData;

            lock (QueueLocker)
            {
                chunkData = Queue.Dequeue();
            }

            try
            {
                ChunkSerializer.Save(chunkData.Path, chunkData.Chunk, chunkData.VillageSaveData);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }

            lock (FinishedChunkLocker)
            {
                _finishedChunks[chunkData.Key.Key] = chunkData.Chunk;
            }

            IsThreadFree = true;
        }
    }
}
