/*
 * NPC state that runs the shopkeeper's standard script through ScriptingController and completes
 * when that script does. Initiate creates a new script, sets it up with the NPC and starts it.
 * Update polls the script, drops the reference once it is complete, and never names a next state,
 * so IsComplete is the only signal.
 */
using JalleNor.PixCraft.Scripting;
using JalleNor.PixCraft.Scripting.Scripts;

namespace JalleNor.PixCraft.NPCs.States.ShopKeeper {
    public class NPCStateShopKeeperOnActivate : INPCState
    {
        private bool _isComplete = false;

        public bool IsComplete
        {
            get { return _isComplete; }
            set { _isComplete = value; }
        }

        private ScriptShopKeeperStandard _shopKeeperScript = null;

        public ScriptShopKeeperStandard ShopKeeperScript
        {
            get { return _shopKeeperScript; }
            set { _shopKeeperScript = value; }
        }

        public void Initiate(NPC npc)
        {
            IsComplete = false;
            this.ShopKeeperScript = new ScriptShopKeeperStandard();
            ShopKeeperScript.Setup(npc);

            ScriptingController.Current.RunScript(ShopKeeperScript);
        }

        public INPCState Update(NPC npc)
        {
            if (ShopKeeperScript == null)
            {
                return null;
            }

            // After the reference is cleared, later updates stop at the null check above.
            if (ShopKeeperScript.IsComplete)
            {
                IsComplete = true;
                ShopKeeperScript = null;
            }

            return null;
        }
    }
}
