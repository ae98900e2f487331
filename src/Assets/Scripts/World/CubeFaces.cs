/*
 * Names the six faces of a cube, stored in one byte.
 */
namespace JalleNor.PixCraft.World
{
    public enum CubeFaces : byte
    {
        Top,
        Bottom,
        Left,
        Right,
        Near,
        Far
    }
}
