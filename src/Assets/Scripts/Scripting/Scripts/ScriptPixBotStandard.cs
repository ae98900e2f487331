/*
 * Builds a one-step script that shows a fixed title and a fixed beeping text next to the given
 * avatar's face, with no localization.
 */
using System.Collections.Generic;
using JalleNor.PixCraft.NPCs;
using JalleNor.PixCraft.NPCs.States;
using JalleNor.PixCraft.Localization;
using JalleNor.PixCraft.Scripting.ScriptActions;

namespace JalleNor.PixCraft.Scripting.Scripts
{
    public class ScriptPixBotStandard : Script
    {
        private List<IScriptAction> _actions = new List<IScriptAction>();


        public override List<IScriptAction> Actions
        {
            get { return _actions;  }
        }


        /// <summary>
        /// Avatar resolves to the NPCs type here because UnityEngine is not imported in this file.
        /// The method returns early if steps already exist.
        /// </summary>
        public void Setup(Avatar avatar)
        {
            if (Actions.Count > 0)
                return;

            ScriptActionOutputText action1 = new ScriptActionOutputText();
            action1.Title = "Pix Bot";
            action1.TextToOutput = "Beep..\nBeeeep....\nBeeeeeeeeeep......";
            action1.Image        = avatar.ImageOfFace;
            Actions.Add(action1);
        }
    }
}
