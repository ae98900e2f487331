namespace JalleNor.PixCraft.NPCs.Animals
{
    /// <summary>
    /// Types of Animals available in the game
    /// </summary>
    public enum AnimalTypes
    {
        /// <summary>
        /// Sheep1 is 0, the default for any unset AnimalTypes field.
        /// </summary>
        Sheep1
    }
}
