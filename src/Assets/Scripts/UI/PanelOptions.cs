/*
 * Options panel for world lighting and participation mode. Each action changes the setting on
 * WorldController or GameController, then reads it back to decide which buttons can be clicked.
 * Start syncs the buttons with the current settings.
 */
using UnityEngine;
using JalleNor.PixCraft.World;
using JalleNor.PixCraft.Controllers;
using UnityEngine.UI;

namespace JalleNor.PixCraft.UI
{
    public class PanelOptions : MonoBehaviour
    {

        public Button buttonRecalculateLighting;
        public Button buttonEnableLighting;
        public Button buttonDisableLighting;

        public Button buttonParticipationModeBuild;
        public Button buttonParticipationModeSpectator;

        public void Start()
        {
            UpdateEnableLightingButtons();
            UpdateParticipationModeButtons();
        }


        public void EnableLighting()
        {
            WorldController.Current.EnableLighting(true);
            UpdateEnableLightingButtons();
        }

        public void DisableLighting()
        {
            WorldController.Current.EnableLighting(false);
            UpdateEnableLightingButtons();
        }


        /// <summary>
        /// This integer overload serves UI events that pass an int. It casts to the enum and leaves
        /// it to the checked overload to reject undefined values, so an out-of-range number is
        /// logged and ignored.
        /// </summary>
        public void SetParticipationMode(int mode)
        {
            SetParticipationMode((GameController.ParticipationModes)mode);
        }

        public void SetParticipationMode(GameController.ParticipationModes mode)
        {
            if (!System.Enum.IsDefined(typeof(GameController.ParticipationModes), mode))
            {
                Debug.LogErrorFormat("Unknown 'GameController.ParticipationModes' value: '{0}'", mode);
                return;
            }

            GameController.Current.ParticipationMode = mode;
            UpdateParticipationModeButtons();
        }


        private void UpdateEnableLightingButtons()
        {
            // Recalculate and Disable require lighting to be on; Enable requires it to be off.
            buttonRecalculateLighting.interactable = WorldController.Current.LightingEnabled;
            buttonDisableLighting.interactable = WorldController.Current.LightingEnabled;
            buttonEnableLighting.interactable = !WorldController.Current.LightingEnabled;
        }


        private void UpdateParticipationModeButtons()
        {
            // The button for the active mode is disabled, so only a switch to the other mode can
            // be clicked.
            buttonParticipationModeBuild.interactable = GameController.Current.ParticipationMode != GameController.ParticipationModes.Build;
            buttonParticipationModeSpectator.interactable = GameController.Current.ParticipationMode != GameController.ParticipationModes.Spectator;
        }

    }
}
