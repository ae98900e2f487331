/*
 * NPC state that runs the librarian's standard script through ScriptingController and completes
 * when that script does. Each call to Initiate creates and starts a new script, set up with the
 * NPC. Update polls the script and drops the reference once it is complete. Update never names a
 * next state, so completion is reported only through IsComplete.
 */
using JalleNor.PixCraft.Scripting;
using JalleNor.PixCraft.Scripting.Scripts;

namespace JalleNor.PixCraft.NPCs.States.Librarian {
    public class NPCStateLibrarianOnActivate : INPCState
    {
        private bool _isComplete = false;
        private ScriptLibrarianStandard _script = null;

        public bool IsComplete
        {
            get { return _isComplete; }
            set { _isComplete = value; }
        }

        public ScriptLibrarianStandard Script
        {
            get { return _script; }
            set { _script = value; }
        }

        public void Initiate(NPC npc)
        {
            IsComplete = false;
            this.Script = new ScriptLibrarianStandard();
            Script.Setup(npc);

            ScriptingController.Current.RunScript(Script);
        }

        public INPCState Update(NPC npc)
        {
            if (Script == null)
            {
                return null;
            }

            // After the reference is cleared, later updates stop at the null check above.
            if (Script.IsComplete)
            {
                IsComplete = true;
                Script = null;
            }

            return null;
        }
    }
}
