/*
 * A mayor NPC state. When it is entered, it creates a new standard mayor script for the NPC's
 * avatar and runs it through the shared ScriptingController. Each Update polls that script and
 * sets IsComplete once the script finishes. Update returns null in every case, so this state
 * reports its progress only through IsComplete.
 */
using JalleNor.PixCraft.Scripting;
using JalleNor.PixCraft.Scripting.Scripts;

namespace JalleNor.PixCraft.NPCs.States.VillageMayor
{
    public class NPCStateVillageMayorOnActivate : INPCState
    {
        private bool _isComplete;

        private ScriptVillageMayorStandard _villageMayorScript;

        public bool IsComplete
        {
            get { return _isComplete; }
            set { _isComplete = value; }
        }

        public ScriptVillageMayorStandard VillageMayorScript
        {
            get { return _villageMayorScript; }
            set { _villageMayorScript = value; }
        }

        public void Initiate(NPC npc)
        {
            IsComplete = false;
            VillageMayorScript = new ScriptVillageMayorStandard();
            VillageMayorScript.Setup(npc.Avatar);
            ScriptingController.Current.RunScript(VillageMayorScript);
        }

        public INPCState Update(NPC npc)
        {
            if (VillageMayorScript == null)
                return null;

            if (VillageMayorScript.IsComplete)
            {
                IsComplete = true;
                // Clearing the script sends later Update calls out through the null check, so
                // completion is recorded once.
                VillageMayorScript = null;
            }

            return null;
        }
    }
}
