/*
 * Block type created by the factory for BlockTypes.Unknown. It has no state, DataLength is 0, and
 * its Setup and save methods are empty.
 */
namespace JalleNor.PixCraft.World.TypesOfBlocks
{
    public class BlockTypeUnknown : IBlockType
    {
        public int DataLength
        {
            get
            {
                return 0;
            }
        }

        public void Setup()
        {
        }

        public void WriteSaveData(int dataIndex, System.IO.BinaryWriter writer)
        {
        }

        public void SetSaveData(string data)
        {
        }
    }
}
