using JalleNor.PixCraft.World.Mining;
namespace JalleNor.PixCraft.World.TypesOfBlocks
{
    /// <summary>
    /// Describes how a block type can be attacked (mined or destroyed)
    /// </summary>
    public interface IAttackableBlockType
    {
        /// <summary>
        /// HP is publicly settable, so it can change outside HandleAttack. Implementations should
        /// not assume only attacks lower it.
        /// </summary>
        int HP { get; set; }
        MiningMaterial Material { get; }

        /// <summary>
        /// Attacks the block, typically reducing HP by power
        /// </summary>
        /// <param name="power"></param>
        /// <returns>Returns true if the block is destroyed or broken</returns>
        bool HandleAttack(int power);
    }
}
