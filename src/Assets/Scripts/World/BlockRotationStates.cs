/*
 * Byte-sized rotation states, each pairing one of six first directions with Up, Down, Left or
 * Right, giving 24 values.
 */
namespace JalleNor.PixCraft.World
{
    /// <summary>
    /// Rotates about X and Y plain
    /// </summary>
    public enum BlockRotationStates : byte
    {
        /// <summary>
        /// Values run 0 to 23 in declared order.
        /// </summary>
        UpUp,
        UpDown,
        UpLeft,
        UpRight,
        DownUp,
        DownDown,
        DownLeft,
        DownRight,
        LeftUp,
        LeftDown,
        LeftLeft,
        LeftRight,
        RightUp,
        RightDown,
        RightLeft,
        RightRight,
        ForwardsUp,
        ForwardsDown,
        ForwardsLeft,
        ForwardsRight,
        BackwardsUp,
        BackwardsDown,
        BackwardsLeft,
        BackwardsRight
    }
}
