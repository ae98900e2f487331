/*
 * Lets the player switch sound effects and music on or off. Each setter stores the choice in the
 * persistent player properties, refreshes the buttons, and mutes or unmutes the matching channel
 * through PlayerScopeSoundController.
 */
using UnityEngine;
using UnityEngine.UI;
using JalleNor.PixCraft.Player;

namespace JalleNor.PixCraft.UI
{
    public class PanelAudioModes : MonoBehaviour
    {
        public Button buttonSFXOn;
        public Button buttonSFXOff;
        public Button buttonBGMOn;
        public Button buttonBGMOff;



        public void Start()
        {
            RefreshButtons();
        }

        public void SetSFXOnOff(bool on)
        {
            PlayerController.Current.PersistentPlayerProperties.AudioSFXOn = on;
            RefreshButtons();
            PlayerScopeSoundController.Current.SetMuteSFX(!on);
        }

        public void SetBGMOnOff(bool on)
        {
            PlayerController.Current.PersistentPlayerProperties.AudioBGMOn = on;
            RefreshButtons();
            PlayerScopeSoundController.Current.SetMuteBGM(!on);
        }


        /// <summary>
        /// Only the button that would change the state is clickable. For example, with SFX on, Off
        /// is enabled and On is disabled.
        /// </summary>
        private void RefreshButtons()
        {
            buttonSFXOn.interactable = !PlayerController.Current.PersistentPlayerProperties.AudioSFXOn;
            buttonSFXOff.interactable = PlayerController.Current.PersistentPlayerProperties.AudioSFXOn;
            buttonBGMOn.interactable = !PlayerController.Current.PersistentPlayerProperties.AudioBGMOn;
            buttonBGMOff.interactable = PlayerController.Current.PersistentPlayerProperties.AudioBGMOn;
        }

    }
}
