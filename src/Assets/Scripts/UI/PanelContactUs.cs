/*
 * Sends a feedback message typed by the player to a web endpoint as a form post and reports the
 * result. Submit checks the text and starts the SendMessage coroutine. While the request runs, the
 * coroutine disables the button and swaps its label, then re-enables it. On failure the typed text
 * is put back so it can be sent again. On success a thank-you panel shows and the input stays
 * cleared.
 */
using JalleNor.PixCraft.Controllers;
using JalleNor.PixCraft.Localization;
using JalleNor.PixCraft.Player;
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace JalleNor.PixCraft.UI
{
    public class PanelContactUs : MonoBehaviour
    {

        public Button buttonSubmit;

        public InputField inputText;

        public GameObject panelContactUsThankYou;
        public GameObject panelContactPleaseEnterText;

        public string TestContactUrl = "http://localhost:53921/pixcraftnotification/sendnotification";
        public string LiveContactUrl = "http://www.studio.example/pixcraftnotification/sendnotification";
        /// <summary>
        /// Selects which of the two addresses SendMessage posts to.
        /// </summary>
        public bool UseLiveContactUrl = true;

        public string buttonSubmitStandardTextKey = "ui.buttonSubmit";
        public string buttonSubmitSendingTextKey = "ui.buttonSending";

        public void Close()
        {
            SetIsSending(false);
        }

        public void Submit()
        {
            // A non-interactable button means a send is already running, which blocks a second one
            // at the same time.
            if (!buttonSubmit.interactable)
            {
                return;
            }

            // Text made only of whitespace counts as empty and shows a prompt instead of sending.
            if (string.IsNullOrEmpty(inputText.text.Trim()))
            {
                panelContactPleaseEnterText.gameObject.SetActive(true);
                PlayerScopeSoundController.Current.PlayUIMessageNotSentSound();
            }
            else
            {
                StartCoroutine(SendMessage());
            }
        }

        private void SetIsSending(bool isSending)
        {
            buttonSubmit.interactable = !isSending;
            string textKey = isSending ? buttonSubmitSendingTextKey : buttonSubmitStandardTextKey;
            buttonSubmit.GetComponentInChildren<Text>().text = LocalizationController.Current.GetValue(textKey);

            // The input is cleared only when sending ends, which is why SendMessage reads the text
            // before calling this with false.
            if (!isSending)
            {
                inputText.text = string.Empty;
            }
        }

        private IEnumerator SendMessage()
        {
            WWWForm form = new WWWForm();
            string text = GetTextToSend();
            form.AddField("message", text);

            // The body is built before the button is disabled, so it holds the text as it was at
            // the moment of submission.
            WWW connection = new WWW(UseLiveContactUrl ? LiveContactUrl : TestContactUrl, form);

            SetIsSending(true);
            Debug.Log("Sending...");
            yield return connection;
            Debug.Log("Sent - " + connection.error);
            
            // Read before SetIsSending(false) clears the field, so a failed send can restore it.
            string message = inputText.text;
            SetIsSending(false);

            //Not delivered: keep the message to send again
            if (!string.IsNullOrEmpty(connection.error))
            {
                inputText.text = message;
                PlayerScopeSoundController.Current.PlayUIMessageNotSentSound();
                yield break;
            }

            panelContactUsThankYou.gameObject.SetActive(true);
            PlayerScopeSoundController.Current.PlayUIMessageSentSound();
        }

        /// <summary>
        /// Appends version and build target lines after the message, so each report carries where
        /// it came from.
        /// </summary>
        private string GetTextToSend()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(inputText.text);
            sb.AppendLine(string.Format("Version: '{0}'", Application.version));
            sb.AppendLine(string.Format("Build Target: '{0}'", GameController.Current.GameBuildTarget));

            return sb.ToString();

        }
    }
}
