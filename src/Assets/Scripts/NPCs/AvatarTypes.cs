namespace JalleNor.PixCraft.NPCs
{
    /// <summary>
    /// Describes how the NPC should look and boot. The prefabs for each avatar will need their animation controllers updated if 'adding' forther types.
    /// </summary>
    public enum AvatarTypes
    {
        /// <summary>
        /// Shopkeeper, PixBot, VillageMayor and Librarian share names with NPCClassTypes but not
        /// their numeric values.
        /// </summary>
        Standard1,
        Standard2,
        Shopkeeper,
        PixBot,
        VillageMayor,
        Librarian
    }
}
