/*
 * Builds a one-step welcome text whose body is loaded from a text resource picked by game
 * language. There is one file for Simplified Chinese, one for Traditional Chinese, and a default
 * for all other languages. The title stays the same fixed English string for every language.
 */
using System.Collections.Generic;
using UnityEngine;
using JalleNor.PixCraft.Scripting.ScriptActions;
using JalleNor.PixCraft.Localization;

namespace JalleNor.PixCraft.Scripting.Scripts
{
    public class ScriptWelcomeNewPlayerVersion : Script
    {
        private List<IScriptAction> _actions = new List<IScriptAction>();


        public override List<IScriptAction> Actions
        {
            get { return _actions;  }
        }


        public void Setup()
        {
            if (Actions.Count > 0)
                return;

            ScriptActionOutputText action1 = new ScriptActionOutputText();
            action1.Title        = "Welcome to Pix Craft!";

            SystemLanguage lang = LocalizationController.Current.GetGameLanguage();
            string path = "Scripts/Welcome";
            if (lang == SystemLanguage.ChineseSimplified)//ChineseSimplified
            {
                path = "Scripts/Welcome-CHS";
            }
            else if (lang == SystemLanguage.ChineseTraditional)//ChineseTraditional
            {
                path = "Scripts/Welcome-CH";
            }
            // Resources.Load takes a path relative to a Resources folder, without a file
            // extension. The as cast gives null for anything that is not a TextAsset.
            TextAsset textAsset = Resources.Load(path) as TextAsset;

            action1.TextToOutput = textAsset.text;
            Actions.Add(action1);
        }
    }
}
