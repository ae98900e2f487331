/*
 * Sets up the pause menu. Start picks the standard or premium title and forces a garbage
 * collection. Each frame, the loading image mirrors WorldController's loading flag, while
 * LevelCanvasController controls whether the Save button is available.
 */
using UnityEngine;
using UnityEngine.UI;
using JalleNor.PixCraft.Controllers;
using JalleNor.PixCraft.Player;
using JalleNor.PixCraft.World;
using System;

namespace JalleNor.PixCraft.UI
{
    public class PanelMenu : MonoBehaviour
    {
        public Text textTitle;
        public Text textTitlePremium;
        public Button buttonSaveGame;
        public Image imageLoadingScreen;

        public void Start()
        {
            textTitle.enabled = !GameController.Current.IsPremiumVersion;
            textTitlePremium.enabled = GameController.Current.IsPremiumVersion;

            System.GC.Collect();
        }

        public void SetSaveGameButtonActive(bool active)
        {
            buttonSaveGame.interactable = active;
        }

        public void Update()
        {
            imageLoadingScreen.gameObject.SetActive(WorldController.Current.IsLoading);
        }


    }
}
