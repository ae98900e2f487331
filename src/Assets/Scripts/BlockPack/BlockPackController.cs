/*
 * Registry of block packs that packs and unpacks 24-bit block keys and finds blocks by key or by
 * name. Awake publishes the instance as Current, and Start runs each pack's Setup, so UVs read
 * before Start still hold their serialized values.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JalleNor.PixCraft.BlockPack
{
    public class BlockPackController : MonoBehaviour
    {
        public static BlockPackController Current;

        // Convention: Block key is 24bit integer broken down into three 8bit integers.
        // The first 8bits of the int represent the BlockPack index in the Packs below
        // The second 8bits represent the collection index of that BlockPack
        // The final 8bits represent the detail index
        // Example: Block Key:  00000001 (pack index 1) 00000000 (collection index 0) 00000000 (detail index 0)
        //  Key Value: 65536

        public List<BlockPack> Packs;
        /// <summary>
        /// Combined into DefaultBlockKey each time that property is read.
        /// </summary>
        public int DefaultBlockPackIndex;
        public int DefaultCollectionIndex;
        public int DefaultDetailsIndex;

        public int DefaultBlockKey
        {
            get { return CreateBlockKey(DefaultBlockPackIndex, DefaultCollectionIndex, DefaultDetailsIndex); }
        }

        /// <summary>
        /// Casting to byte keeps only the low 8 bits, so an index of 256 becomes 0; keys can
        /// address only indices 0 to 255.
        /// </summary>
        public int CreateBlockKey(int packIndex, int collectionIndex, int detailsIndex)
        {
            return CreateBlockKey((byte)packIndex, (byte)collectionIndex, (byte)detailsIndex);
        }

        public int CreateBlockKey(byte packIndex, byte collectionIndex, byte detailsIndex)
        {
            // Example: pack 1, collection 2, detail 3 gives 65536 + 512 + 3 = 66051.
            return ((packIndex << 16) | (collectionIndex << 8) | detailsIndex);
        }

        /// <summary>
        /// Each index is masked to 8 bits, so a key of -1 decodes to 255, 255, 255; any index past
        /// its list's size throws.
        /// </summary>
        public BlockDetail GetBlockByKey(int blockKey)
        {
            int packIndex = (blockKey >> 16) & 0xff;
            int collectionIndex = (blockKey >> 8) & 0xff;
            int detailsIndex = blockKey & 0xff;

            return Packs[packIndex].Collections[collectionIndex].Details[detailsIndex];
        }

        /// <summary>
        /// Same decoding as GetBlockByKey, exposed one field at a time.
        /// </summary>
        public int GetPackIndexFromBlockKey(int blockKey)
        {
            return ((blockKey >> 16) & 0xff);
        }

        public int GetCollectionIndexFromBlockKey(int blockKey)
        {
            return ((blockKey >> 8) & 0xff);
        }

        public int GetDetailsIndexFromBlockKey(int blockKey)
        {
            return blockKey & 0xff;
        }

        /// <summary>
        /// Compares lower-cased, trimmed names and returns -1 when no block matches.
        /// </summary>
        public int GetBlockKeyByName(string name)
        {
            int result = -1;

            for (byte blockPack = 0; blockPack < Packs.Count; blockPack++)
            {
                for (byte collection = 0; collection < Packs[blockPack].Collections.Count; collection++)
                {
                    for (byte details = 0; details < Packs[blockPack].Collections[collection].Details.Count; details++)
                    {
                        string blockName = Packs[blockPack].Collections[collection].Details[details].Name;
                        if (blockName.ToLower().Trim() == name.ToLower().Trim())
                        {
                            result = CreateBlockKey(blockPack, collection, details);
                            break;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the first detail, in pack, collection, detail order, whose name matches
        /// case-insensitively after trimming, or null.
        /// </summary>
        public BlockDetail GetBlockByName(string name)
        {
            foreach (BlockPack pack in Packs)
            {
                foreach (BlockCollection subCollection in pack.Collections)
                {
                    foreach (BlockDetail details in subCollection.Details)
                    {
                        if (details.Name.ToLower().Trim() == name.ToLower().Trim())
                        {
                            return details;
                        }
                    }
                }
            }

            return null;
        }

        private void Awake()
        {
            Current = this;
        }

        private void Start()
        {
            foreach(BlockPack blockPack in Packs)
            {
                blockPack.Setup();
            }
        }
    }
}
