/*
 * Shows a message one line at a time in a dialog. The first DisplayText call splits the text on
 * newlines and activates the panel. Later calls ignore their text and show the part at
 * CurrentTextPart, which ProgressText advances. Once past the last part, the next call closes the
 * panel and returns true. GameMode stays MenuOpen while the dialog is open, and Close restores
 * InGame and resets all state.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using JalleNor.PixCraft.Player;
using JalleNor.PixCraft.Controllers;

namespace JalleNor.PixCraft.UI
{
    public class PanelText : MonoBehaviour
    {
        public Text textText;
        public Text textTitle;
        public Image imageSprite;

        private string _text = string.Empty;
        private List<string> _textParts = new List<string>();
        private int _currentTextPart = 0;

        public string Text { get { return _text; } private set { _text = value; } }
        private List<string> TextParts { get { return _textParts; } set { _textParts = value; } }
        private int CurrentTextPart { get { return _currentTextPart; } set { _currentTextPart = value; } }

        public bool DisplayText(string text, string title, Sprite image)
        {
            GameController.Current.GameMode = GameController.GameModes.MenuOpen;

            // A new text is taken only when none is active, so a different text passed mid-display
            // is ignored until Close.
            if (string.IsNullOrEmpty(Text))
            {
                SetupText(text);
            }

            if (CurrentTextPart >= TextParts.Count)
            {
                Close();
                return true;
            }

            textTitle.text = title;
            textText.text = TextParts[CurrentTextPart];
            imageSprite.gameObject.SetActive(image != null);
            if (image != null)
            {
                imageSprite.sprite = image;
            }

            return false;
        }

        public void Close()
        {
            GameController.Current.GameMode = GameController.GameModes.InGame;
            Text = string.Empty;
            textTitle.text = string.Empty;
            textText.text = string.Empty;
            TextParts.Clear();
            CurrentTextPart = 0;

            gameObject.SetActive(false);
        }

        public void ProgressText()
        {
            CurrentTextPart++;
        }

        private void SetupText(string text)
        {
            Text = text;
            // For example, "A\nB" becomes two parts, shown on two successive calls, and the third
            // call closes the panel.
            TextParts.AddRange(text.Split('\n'));

            gameObject.SetActive(true);
        }




    }
}
