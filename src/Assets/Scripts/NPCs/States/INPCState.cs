namespace JalleNor.PixCraft.NPCs.States
{
    /// <summary>
    /// Defines an NPC state that is part of a queue of actions performed by the NPC, but only when not interacting 
    /// with the player.
    /// </summary>
    public interface INPCState
    {
        bool IsComplete { get; }
        void Initiate(NPC npc);
        /// <summary>
        /// IsComplete reports whether this state has finished, and the returned state is the one to
        /// continue with.
        /// </summary>
        INPCState Update(NPC npc); /// Retur nedxt state
    }
}
