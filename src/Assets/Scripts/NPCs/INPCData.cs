namespace JalleNor.PixCraft.NPCs
{
    /// <summary>
    /// Marks the data an NPC class keeps for its states (e.g. the PixBot's village and speeds).
    /// </summary>
    public interface INPCData
    {
    }
}
