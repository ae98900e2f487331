/*
 * Script action that shows TextToOutput with Title and Image through LevelCanvasController. Update
 * returns DisplayText's result directly, so the owning Script keeps calling it on each iteration
 * until that result is true.
 */
using JalleNor.PixCraft.UI;
using UnityEngine;

namespace JalleNor.PixCraft.Scripting.ScriptActions
{
    public class ScriptActionOutputText : IScriptAction
    {
        private string _textToOutput = string.Empty;
        private string _title = string.Empty; 
        #region "Public: Properties"

        public string TextToOutput
        {
            get { return _textToOutput; }
            set { _textToOutput = value; }
        }

        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        public Sprite Image
        { get; set; }
        #endregion

        #region "Public: Methods"

        public void Reset()
        { }

        public bool Update()
        {
            //Output text
            return LevelCanvasController.Current.DisplayText(TextToOutput, Title, Image);        
        }
       #endregion
    }
}
