/*
 * Graphics quality selector. Each button handler stores a level on GameController and then
 * refreshes the buttons, and Start performs the same refresh. The button for the active level is
 * disabled while the others stay clickable.
 */
using UnityEngine;
using UnityEngine.UI;
using JalleNor.PixCraft.Controllers;
using JalleNor.PixCraft.Graphics;

namespace JalleNor.PixCraft.UI
{
    public class panelGraphicsModes : MonoBehaviour
    {
        public Button buttonHigh;
        public Button buttonMedium;
        public Button buttonLow;

        public void Start()
        {
            UpdateGraphicsModesButtons();
        }

        public void SetGraphicsModeHigh()
        {
            GameController.Current.GraphicsLevel = GraphicsLevels.High;
            UpdateGraphicsModesButtons();
        }

        public void SetGraphicsModeMedium()
        {
            GameController.Current.GraphicsLevel = GraphicsLevels.Medium;
            UpdateGraphicsModesButtons();
        }

        public void SetGraphicsModeLow()
        {
            GameController.Current.GraphicsLevel = GraphicsLevels.Low;
            UpdateGraphicsModesButtons();
        }

        private void UpdateGraphicsModesButtons()
        {
            // Each button is clickable only when its level differs from the current one; for
            // example, at Medium, High and Low are enabled and Medium is not.
            buttonHigh.interactable = GameController.Current.GraphicsLevel != GraphicsLevels.High;
            buttonMedium.interactable = GameController.Current.GraphicsLevel != GraphicsLevels.Medium;
            buttonLow.interactable = GameController.Current.GraphicsLevel != GraphicsLevels.Low;
        }
    }
}
