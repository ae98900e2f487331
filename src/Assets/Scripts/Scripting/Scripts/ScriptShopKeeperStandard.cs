/*
 * Builds the shopkeeper's conversation as five script steps. The NPC starts waving, then a
 * greeting is shown with the NPC's face. Waving stops, sample shop items are given under the same
 * title and face, and the shop is opened. The greeting comes from one of three hard-coded branches
 * chosen by the game language. Setup adds steps only while the action list is empty.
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
    public class ScriptShopKeeperStandard : Script
    {
        private List<IScriptAction> _actions = new List<IScriptAction>();


        public override List<IScriptAction> Actions
        {
            get { return _actions;  }
        }


        public void Setup(NPC npc)
        {
            if (Actions.Count > 0)
                return;

            ScriptActionStandardPersonController action1 = new ScriptActionStandardPersonController();
            // If the NPC is not a StandardPersonController, the cast gives null and both wave
            // steps skip their work.
            action1.Person       = npc as StandardPersonController;
            action1.Action       = ScriptActionStandardPersonController.Actions.Wave;
            action1.DesiredState = ScriptActionStandardPersonController.ActionStates.Start;
            Actions.Add(action1);

            ScriptActionOutputText action2 = new ScriptActionOutputText();
            action2.Title        = LocalizationController.Current.GetValue("text.Shopkeeper");
            StringBuilder builder = new StringBuilder();
            SystemLanguage lang = LocalizationController.Current.GetGameLanguage();
            // Simplified Chinese is checked first, then Traditional Chinese; every other language
            // gets English.
            if (lang == SystemLanguage.ChineseSimplified)//ChineseSimplified
            {
                builder.AppendLine("欢迎光临参观我们村的店铺！"); 
                builder.Append("我们这里的商品很便宜。请来看看吧！");
            }
            else if (lang == SystemLanguage.ChineseTraditional)//ChineseTraditional
            {
                builder.AppendLine("歡迎光臨參觀我們村的店鋪！ "); 
                builder.Append("我們這裡的商品很便宜。請來看看吧！");
            }
            else {
                builder.AppendLine("Hi there!");
                builder.AppendLine("Welcome to the village shop! ");
                // Append on the final line leaves the text without a trailing line break.
                builder.Append("I hope you find our prices competitive. Please let me know if I can be of service. ");
            }
            action2.TextToOutput = builder.ToString();
            action2.Image        = npc.Avatar.ImageOfFace;
            Actions.Add(action2);

            ScriptActionStandardPersonController action3 = new ScriptActionStandardPersonController();
            action3.Person       = npc as StandardPersonController;
            action3.Action       = ScriptActionStandardPersonController.Actions.Wave;
            action3.DesiredState = ScriptActionStandardPersonController.ActionStates.Stop;
            Actions.Add(action3);

            // The title is looked up again from the same localization key, so this step shows the
            // same heading as the greeting.
            ScriptActionGiveSampleShopItems action4 = new ScriptActionGiveSampleShopItems();
            action4.Title        = LocalizationController.Current.GetValue("text.Shopkeeper");
            action4.Image        = npc.Avatar.ImageOfFace;
            Actions.Add(action4);

            // Opening the shop comes last, after the sample items step.
            ScriptActionOpenShop action5 = new ScriptActionOpenShop();
            action5.Open = true;
            Actions.Add(action5);
        }
    }
}
