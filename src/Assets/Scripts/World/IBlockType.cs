using System.IO;
namespace JalleNor.PixCraft.World
{
    /// <summary>
    /// Describes a block type
    /// </summary>
    public interface IBlockType
    {
        /// <summary>
        /// BlockPatternDescriptor keeps one instance per pattern cell, made by BlockTypeFactory.
        /// </summary>
        int DataLength { get; }

        void Setup();
        void WriteSaveData(int dataIndex, BinaryWriter writer);
        void SetSaveData(string data);
    }
}
