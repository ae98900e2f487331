/*
 * PixBot state that runs the standard PixBot script through ScriptingController and completes when
 * that script does. Initiate creates a new script, sets it up from the NPC's Avatar and starts it.
 * Update polls the script, clears the reference once it is complete, and never returns a next
 * state.
 */
using JalleNor.PixCraft.Scripting;
using JalleNor.PixCraft.Scripting.Scripts;

namespace JalleNor.PixCraft.NPCs.States.PixBot {
    public class NPCStatePixBotOnActivate : INPCState
    {
        private bool _isComplete = false;

        public bool IsComplete
        {
            get { return _isComplete; }
            set { _isComplete = value; }
        }

        private ScriptPixBotStandard _pixBotScript = null;

        public ScriptPixBotStandard PixBotScript
        {
            get { return _pixBotScript; }
            set { _pixBotScript = value; }
        }

        public void Initiate(NPC npc)
        {
            IsComplete = false;
            this.PixBotScript = new ScriptPixBotStandard();
            // The script is set up with the avatar alone, not the NPC.
            PixBotScript.Setup(npc.Avatar);

            ScriptingController.Current.RunScript(PixBotScript);
        }

        public INPCState Update(NPC npc)
        {
            if (PixBotScript == null)
            {
                return null;
            }

            // Once complete, the reference is dropped, so later updates return at the null check
            // above.
            if (PixBotScript.IsComplete)
            {
                IsComplete = true;
                PixBotScript = null;
            }

            return null;
        }
    }
}
