namespace JalleNor.PixCraft.NPCs
{
    /// <summary>
    /// The class of an NPC further defines how an NPC behaves, reacts and it's role
    /// within the world. For example, the Shopkeeper, opens a shop, builds a shop etc. 
    /// </summary>
    public enum NPCClassTypes
    {
        /// <summary>
        /// The numeric values differ from AvatarTypes, so never cast between the two enums.
        /// </summary>
        Shopkeeper,
        VillageMayor,
        PixBot,
        Librarian
    }
}
