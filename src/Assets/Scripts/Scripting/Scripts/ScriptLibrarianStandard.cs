/*
 * Builds the librarian's conversation as four script steps. The NPC starts waving, then a titled
 * text is shown with the NPC's face in Simplified Chinese, Traditional Chinese or English,
 * depending on the game language. Waving then stops, and the library is opened. Setup adds steps
 * only while the action list is empty.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using JalleNor.PixCraft.Localization;
using JalleNor.PixCraft.NPCs;
using JalleNor.PixCraft.NPCs.States;
using JalleNor.PixCraft.Scripting.ScriptActions;

namespace JalleNor.PixCraft.Scripting.Scripts
{
    public class ScriptLibrarianStandard : Script
    {
        private List<IScriptAction> _actions = new List<IScriptAction>();


        public override List<IScriptAction> Actions
        {
            get { return _actions;  }
        }


        public void Setup(NPC npc)
        {
            // The scripting controller clears the list when the script completes, so this guard
            // only blocks rebuilding while steps are still present.
            if (Actions.Count > 0)
                return;

            ScriptActionStandardPersonController action1 = new ScriptActionStandardPersonController();
            // The cast yields null when the NPC is not a StandardPersonController, and both wave
            // steps then skip their work.
            action1.Person       = npc as StandardPersonController;
            action1.Action       = ScriptActionStandardPersonController.Actions.Wave;
            action1.DesiredState = ScriptActionStandardPersonController.ActionStates.Start;
            Actions.Add(action1);

            ScriptActionOutputText action2 = new ScriptActionOutputText();
            action2.Title        = LocalizationController.Current.GetValue("text.Librarian");
            StringBuilder builder = new StringBuilder();
            SystemLanguage lang = LocalizationController.Current.GetGameLanguage();
            // Any language other than the two Chinese variants falls through to the English text.
            if (lang == SystemLanguage.ChineseSimplified)//ChineseSimplified
            {
                builder.AppendLine("欢迎光临参观我们村的图书馆！"); 
                // The last line uses Append rather than AppendLine, so the text does not end with
                // a line break.
                builder.Append("这里有很多不同话题的书。欢迎您来看看。");
            }
            else if (lang == SystemLanguage.ChineseTraditional)//ChineseTraditional
            {
                builder.AppendLine("歡迎光臨參觀我們村的圖書館！");
                builder.Append("這裡有很多不同話題的書。歡迎您來看看。");
            }
            else {
                builder.AppendLine("Hello!");
                builder.AppendLine("Welcome to the village library! ");
                builder.Append("Here you can find many books on many subjects. Please let me know if you need any assistance. ");
            }
            action2.TextToOutput = builder.ToString();
            action2.Image        = npc.Avatar.ImageOfFace;
            Actions.Add(action2);

            // A separate action object is needed for stopping, because each action holds only one
            // desired state.
            ScriptActionStandardPersonController action3 = new ScriptActionStandardPersonController();
            action3.Person       = npc as StandardPersonController;
            action3.Action       = ScriptActionStandardPersonController.Actions.Wave;
            action3.DesiredState = ScriptActionStandardPersonController.ActionStates.Stop;
            Actions.Add(action3);

            ScriptActionOpenLibrary action4 = new ScriptActionOpenLibrary();
            action4.Open = true;
            Actions.Add(action4);
        }
    }
}
