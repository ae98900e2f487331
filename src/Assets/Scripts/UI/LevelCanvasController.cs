/*
 * Drives the in-level HUD by showing or hiding panels, action buttons and readouts when game
 * controllers or UI callbacks call it. A static Current reference, set in Awake, lets other code
 * reach it. Start puts each panel into its closed state. Several show methods also switch
 * GameController's GameMode between MenuOpen and InGame, and hide the mobile stick while their
 * panel is open. The selected inventory item is kept so that the item readout and the decal button
 * can be refreshed later.
 */
using UnityEngine;
using UnityEngine.UI;
using JalleNor.PixCraft.Inventory;
using JalleNor.PixCraft.Player;
using JalleNor.PixCraft.Shop;
using JalleNor.PixCraft.Library;
using JalleNor.PixCraft.World;
using System.Collections.Generic;
using JalleNor.PixCraft.World.Mining;
using JalleNor.PixCraft.Controllers;
using JalleNor.PixCraft.Graphics;
using JalleNor.PixCraft.Mapping;
using JalleNor.PixCraft.Items;
using JalleNor.PixCraft.Localization;

namespace JalleNor.PixCraft.UI
{
    public class LevelCanvasController : LocalizedUIComponent
    {
        /// <summary>
        /// Assigned in Awake, so it is only usable after this component has awoken; a second
        /// instance would overwrite it.
        /// </summary>
        public static LevelCanvasController Current;


        public Button buttonPlaceBlock;
        public Button buttonPlaceDecal;
        public Button buttonDestroyBlock;
        public Button buttonActivateNPC;
        public Button buttonMine;
        public Button buttonUseItem;
        public Button buttonUseItemSecondary;
        public Button buttonRecallItem;

        public Button buttonJump;

        public Button buttonStopFlying;
        public Button buttonFlyStraight;
        public Button buttonFlyFree;

        public Image imageCurrentItemThumbnail;
        public Image imageCurrentShape;
        public Image imageCurrentRotation;
        public Text textCurrentItemName;
        public Text textCurrentItemAmount;

        public List<Sprite> BlockShapeImages;
        public List<Sprite> BlockRotationStateImages;

        public GameObject panelToolBag;
        public GameObject panelCrosshair;
        public GameObject panelToolbar;
        public GameObject panelBuildModeUI;
        public PanelBlockRotationController panelBlockRotation;
        public PanelSavingGame panelSavingGame;
        public GameObject panelLoading;
        public PanelMenu panelMenu;
        public GameObject panelPreparingToSave;
        public GameObject panelMainUI;
        public PanelMap panelMap;
        public GameObject MobileSingleStickControl;
        public PanelColorPicker panelColorPicker;
        public GameObject panelInviteToUseAmazonUnderground;
        public PanelText panelText;
        public CompassController panelCompass;

        public GameObject CollectedMaterialPrefab;

        public Text textPlayerCoins;

        private InventoryItem _currentInventoryItem;

        /// <summary>
        /// Holds the last item passed to SetInventoryItemToUse. It stays null until then, which
        /// RefreshCurrentInventoryItemToUse and UpdateIsTargetedBlockDecalable treat as no
        /// selection.
        /// </summary>
        private InventoryItem CurrentInventoryItem { get { return _currentInventoryItem; } set { _currentInventoryItem = value; } }

        // Use this for initialization
        public void Start()
        {
            // Forces each panel and control into its default state, however it was left in the
            // scene.
            UpdateFlyingMode();
            SetShowSavingGame(false);
            SetShowLoading(false);
            SetShowMenu(false, false);
            SetPreparingToSave(false);
            SetShowMap(false);
            // Idle falls to the default case, so only the place and destroy buttons show at first.
            SetBuildingControlsByPlayerState(PlayerStates.Idle);
            SetShowColorPicker(false);
            // An empty string closes the text panel rather than showing it.
            DisplayText(string.Empty);
            UpdatePlayerCoins();
        }

        // Update is called once per frame
        public void Update()
        {
            // Checked every frame, so a participation mode change made in options takes effect on
            // the next frame without any further call.
            if (GameController.Current.ParticipationMode == GameController.ParticipationModes.Spectator)
            {
                panelCrosshair.gameObject.SetActive(false);
                panelToolbar.gameObject.SetActive(false);
                panelBuildModeUI.gameObject.SetActive(false);
            }
            else
            {
                panelCrosshair.gameObject.SetActive(true);
                panelToolbar.gameObject.SetActive(true);
                panelBuildModeUI.gameObject.SetActive(true);
            }

        }

        public void UpdateFlyingMode()
        {
            // Jump shows only when not flying. While flying, Stop shows, plus the straight toggle
            // when flying freely or the free toggle when flying straight.
            buttonJump.gameObject.SetActive(!CameraController.Current.IsFlying);
            buttonStopFlying.gameObject.SetActive(CameraController.Current.IsFlying);
            buttonFlyStraight.gameObject.SetActive(CameraController.Current.IsFlying && !CameraController.Current.IsFlyingStraight);
            buttonFlyFree.gameObject.SetActive(CameraController.Current.IsFlying && CameraController.Current.IsFlyingStraight);
        }

        /// <summary>
        /// item must not be null. Its thumbnail and name are always shown, and the amount only for
        /// Limited items.
        /// </summary>
        public void SetInventoryItemToUse(InventoryItem item)
        {
            CurrentInventoryItem = item;
            imageCurrentItemThumbnail.sprite = CurrentInventoryItem.Thumbnail;
            textCurrentItemName.text = item.Name;

            if (CurrentInventoryItem.UsagePolicy == InventoryItemUsagePolicies.Limited)
            {
                textCurrentItemAmount.text = CurrentInventoryItem.Amount.ToString();
                textCurrentItemAmount.gameObject.SetActive(true);
            }
            else
            {
                textCurrentItemAmount.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Re-applies the stored item so that a changed amount or name reaches the readout.
        /// </summary>
        public void RefreshCurrentInventoryItemToUse()
        {
            if (CurrentInventoryItem == null)
            {
                return;
            }

            SetInventoryItemToUse(CurrentInventoryItem);
        }

        // UI Callbacks

        public void SetShowToolBag(bool show)
        {
            // ToolBagController is notified before the panel toggles, on hiding as well as
            // showing.
            ToolBagController.Current.OnDisplay();
            panelToolBag.gameObject.SetActive(show);
            MobileSingleStickControl.gameObject.SetActive(!show);
        }

        public void SetShowShop(bool show)
        {
            ShopController.Current.Show(show);
        }

        public void SetShowLibrary(bool show)
        {
            LibraryController.Current.Show(show);
        }

        public void SetShowMap(bool show)
        {
            // Opening the map sets MenuOpen and closing it sets InGame, whatever the mode was
            // before.
            GameController.Current.GameMode = show ? GameController.GameModes.MenuOpen : GameController.GameModes.InGame;
            panelMap.gameObject.SetActive(show);
            MobileSingleStickControl.gameObject.SetActive(!show);

            if (show)
            {
                panelMap.Display();
            }
            else
            {
                panelMap.Close();
            }
        }

        /// <summary>
        /// Handlers are attached only when showing. PanelColorPicker.Close, reached on the hide
        /// path, clears them, so each opening subscribes its own pair.
        /// </summary>
        public void SetShowColorPicker(bool show, PanelColorPicker.OnOKDelegate onOK, PanelColorPicker.OnCancelDelegate onCancel, Color color)
        {
            if (show)
            {
                // += adds to any handlers still attached, so showing twice without closing makes
                // both pairs run.
                panelColorPicker.OnOK += onOK;
                panelColorPicker.OnCancel += onCancel;
                panelColorPicker.SetDefaultColor(color);
            }
            SetShowColorPicker(show);
        }

        public void SetShowColorPicker(bool show)
        {
            GameController.Current.GameMode = show ? GameController.GameModes.MenuOpen : GameController.GameModes.InGame;
            panelColorPicker.gameObject.SetActive(show);
            MobileSingleStickControl.gameObject.SetActive(!show);

            if (show)
            {
                panelColorPicker.Display();
            }
            else
            {
                panelColorPicker.Close();
            }
        }

        public void SetShowBlockRotation(bool show)
        {
            panelBlockRotation.gameObject.SetActive(show);
        }

        /// <summary>
        /// The enum value is used as a list index, so BlockRotationStateImages must have one sprite
        /// per value in enum order. Undefined values are logged and ignored.
        /// </summary>
        public void SetBlockRotation(BlockRotationStates state)
        {
            int index = (int)state;
            if (!System.Enum.IsDefined(typeof(BlockRotationStates), state))
            {
                Debug.LogErrorFormat("'{0}' is an invalid BlockRotationStates value.", state);
                return;
            }

            imageCurrentRotation.sprite = BlockRotationStateImages[index];
        }

        /// <summary>
        /// The same index rule applies here: BlockShapeImages must follow the order of BlockShapes.
        /// </summary>
        public void SetBlockShape(World.TypesOfBlocks.BlockShapes shape)
        {
            int index = (int)shape;
            if (!System.Enum.IsDefined(typeof(World.TypesOfBlocks.BlockShapes), shape))
            {
                Debug.LogErrorFormat("'{0}' is an invalid BlockShapes value.", shape);
                return;
            }

            imageCurrentShape.sprite = BlockShapeImages[index];
        }

        public void SetShowMenu(bool show, bool saveButtonActive)
        {
            panelMenu.gameObject.SetActive(show);
            // The Save button's interactable state is set even when the menu is being hidden.
            panelMenu.SetSaveGameButtonActive(saveButtonActive);
            MobileSingleStickControl.gameObject.SetActive(!show);
        }

        public void SetShowSavingGame(bool show)
        {
            // Hiding goes through the three-argument overload, which also resets the counters to 0
            // and 0.
            SetShowSavingGame(show, 0, 0);
        }

        public void SetShowLoading(bool show)
        {
            panelLoading.gameObject.SetActive(show);
        }

        public void SetShowSavingGame(bool show, int totalChunks, int currentChunk)
        {
            panelSavingGame.gameObject.SetActive(show);
            if (show)
            {
                // Progress is shown as two raw numbers; for example, totalChunks 40 and
                // currentChunk 12 display as 40 and 12.
                panelSavingGame.SetChunkStatus(totalChunks, currentChunk);
            }
            else
            {
                panelSavingGame.SetChunkStatus(0, 0);
            }
        }

        public void SetPreparingToSave(bool visible)
        {
            panelPreparingToSave.gameObject.SetActive(visible);
        }

        public void SetBuildingControlsByPlayerState(PlayerStates state)
        {
            // All action buttons are hidden first, so each state ends with only its own buttons
            // visible.
            buttonPlaceBlock.gameObject.SetActive(false);
            buttonPlaceDecal.gameObject.SetActive(false);
            buttonDestroyBlock.gameObject.SetActive(false);
            buttonActivateNPC.gameObject.SetActive(false);
            buttonMine.gameObject.SetActive(false);
            buttonUseItem.gameObject.SetActive(false);
            buttonUseItemSecondary.gameObject.SetActive(false);
            buttonRecallItem.gameObject.SetActive(false);


            switch (state)
            {
                case PlayerStates.Mining:
                    buttonMine.gameObject.SetActive(true);
                    break;
                case PlayerStates.InteractingWithNPC:
                    buttonActivateNPC.gameObject.SetActive(true);
                    break;
                case PlayerStates.UsingItem:
                    buttonUseItem.gameObject.SetActive(true);
                    buttonRecallItem.gameObject.SetActive(true);
                    // The label and the recall visibility come from the activatable object for the
                    // targeted item. If none is found, Use and Recall stay shown with their
                    // previous labels.
                    IActivatableItem itemActive = ItemsController.Current.GetActivatableObject(WorldController.Current.CurrentlyTargetedItem);
                    if (itemActive != null)
                    {
                        buttonUseItem.GetComponentInChildren<Text>().text = itemActive.ActivateButtonText;
                        buttonRecallItem.gameObject.SetActive(itemActive.CanRecallItem);
                        // The secondary button appears only when the item supplies a non-empty
                        // label for it.
                        if (string.IsNullOrEmpty(itemActive.SecondaryButtonText))
                        {
                            buttonUseItemSecondary.gameObject.SetActive(false);
                        }
                        else
                        {
                            buttonUseItemSecondary.gameObject.SetActive(true);
                            buttonUseItemSecondary.GetComponentInChildren<Text>().text = itemActive.SecondaryButtonText;
                        }

                    }
                    break;
                // Idle and any state not listed above show the place and destroy buttons.
                default:
                    buttonPlaceBlock.gameObject.SetActive(true);
                    buttonDestroyBlock.gameObject.SetActive(true);
                    break;
            }

        }

        /// <summary>
        /// Returns true once the text has finished or been cleared, and false while a part is still
        /// on screen.
        /// </summary>
        public bool DisplayText(string text, string title = "", Sprite image = null)
        {
            if (string.IsNullOrEmpty(text))
            {
                panelText.Close();
                return true;
            }

            return panelText.DisplayText(text, title, image);
        }

        public void ShowMaterialCollected(MiningMaterialTypes type)
        {
            // Each call spawns a new animated sprite under the main UI, and the prefab's
            // AnimatedSpriteBezier is told which material to show.
            GameObject collectedMaterial = Instantiate(CollectedMaterialPrefab);
            collectedMaterial.transform.SetParent(panelMainUI.transform);
            collectedMaterial.GetComponent<AnimatedSpriteBezier>().SetMiningMaterialToRepresent(type);
        }

        public void UpdatePlayerCoins()
        {
            // Premium builds show a localized unlimited label through RefreshLanguage; other
            // builds show the stored coin count.
            if (GameController.Current.IsPremiumVersion)
            {
                RefreshLanguage();
            }
            else
            {
                textPlayerCoins.text = PlayerController.Current.PersistentPlayerProperties.Coins.ToString();
            }
        }

        public void ShowDownloadAmazonUndergroundInvitation(bool show)
        {
            // Showing is skipped on premium builds and after the invitation has been seen once.
            if (show)
            {
                if (GameController.Current.IsPremiumVersion)
                {
                    return;
                }
                else if (PlayerController.Current.PersistentPlayerProperties.HasDisplayedAmazonUndergroundInvitation)
                {
                    return;
                }
            }
            else
            {
                // Hiding marks the invitation as seen, so later show requests return early.
                PlayerController.Current.PersistentPlayerProperties.HasDisplayedAmazonUndergroundInvitation = true;
            }
            panelInviteToUseAmazonUnderground.gameObject.SetActive(show);
        }

        public void UpdateIsTargetedBlockDecalable(bool isDecalable)
        {
            if (CurrentInventoryItem == null)
            {
                buttonPlaceDecal.gameObject.SetActive(false);
            }
            else
            {
                // Place Decal is offered only when a Block item is selected and the targeted block
                // accepts decals.
                buttonPlaceDecal.gameObject.SetActive(isDecalable && CurrentInventoryItem.InventoryItemType == InventoryItemTypes.Block);
            }

        }

        public override void RefreshLanguage()
        {
            // This override of the localization hook is also reused by UpdatePlayerCoins for
            // premium builds.
            textPlayerCoins.text = GameController.Current.IsPremiumVersion ? LocalizationController.Current.GetValue("text.Unlimited") : PlayerController.Current.PersistentPlayerProperties.Coins.ToString();

        }

        /// <summary>
        /// Awake runs before any Start in the scene, so other components can read Current from
        /// their own Start.
        /// </summary>
        private void Awake()
        {
            Current = this;
        }


    }
}
