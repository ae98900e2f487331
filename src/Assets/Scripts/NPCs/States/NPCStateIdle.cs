/*
 * NPC state that does nothing: it never completes and never yields a next state.
 */
namespace JalleNor.PixCraft.NPCs.States
{
    public class NPCStateIdle : INPCState
    {
        public bool IsComplete
        {
            get { return false; }
        }

        public void Initiate(NPC npc)
        {
        }

        public INPCState Update(NPC npc)
        {
            return null;
        }
    }
}
