using System;
using JalleNor.PixCraft.Library;
using JalleNor.PixCraft.Shop;
using JalleNor.PixCraft.UI;
using UnityEngine;
using UnityEngine.UI;

namespace PixCraft.Host
{
    public static partial class UIScene
    {
        /// <summary>The shop's and the library's buttons: tabs, amounts, buy, sell, close, and their item slots.</summary>
        private static void ShopButtons(GameObject canvas, LevelCanvasController level)
        {
            // Passing true also finds inactive objects, so the shop is found while its panel is
            // hidden.
            var shop = canvas.GetComponentInChildren<ShopController>(true);
            Button(level.panelMainUI.transform, "buttonShop", () => World().SetShowShop(true));
            Button(shop.transform, "buttonClose", () => World().SetShowShop(false));
            Bind(shop.buttonBuy, () => shop.SetPage(ShopController.Pages.Buy));
            Bind(shop.buttonSell, () => shop.SetPage(ShopController.Pages.Sell));
            var buy = shop.panelBuyItem;
            Button(buy.transform, "buttonMinus", buy.DecreaseAmount);
            Button(buy.transform, "buttonPlus", buy.IncreaseAmount);
            Bind(buy.buttonBuy, buy.PerformSale);
            Button(buy.transform, "buttonClose", () => shop.HideBuyItemPanel(false));
            var sell = shop.panelSellItem;
            Button(sell.transform, "buttonMinus", sell.DecreaseAmount);
            Button(sell.transform, "buttonPlus", sell.IncreaseAmount);
            Button(sell.transform, "buttonSell", sell.PerformSale);
            Button(sell.transform, "buttonClose", () => shop.HideSellItemPanel(false));
            // The handler takes the pressed copy, so one delegate serves every slot made from the
            // prefab.
            shop.ShopItemSlotPrefab.AddComponent<SlotButton>().Click = g => g.GetComponent<ShopItemSlot>().OnClick();

            var library = canvas.GetComponentInChildren<LibraryController>(true);
            Button(library.panelLibrary.transform, "buttonClose", () => World().SetShowLibrary(false));
            // Every book's close button calls the same CloseLibraryBookPanel.
            library.Books.ForEach(b => Button(b.panelLibraryBook.transform, "buttonClose", library.CloseLibraryBookPanel));
            library.panelLibrary.LibraryItemSlotPrefab.gameObject.AddComponent<SlotButton>().Click = g => g.GetComponent<LibraryItemSlot>().OnClick();
        }
    }

    /// <summary>
    /// A slot prefab's button, as a persistent listener: each copy's press calls Click with that copy, and the copy
    /// is named after its first text (the item or book it shows) so that "press panelBuy/Map Paper" finds it.
    /// </summary>
    public class SlotButton : MonoBehaviour
    {
        public Action<GameObject> Click;

        private void Awake()
        {
            var button = GetComponent<Button>();
            // Replacing the event drops any listener already on the button, so a press runs only
            // Click.
            button.onClick = new Button.ButtonClickedEvent();
            // Click is read at press time, so it may be set after Awake. A null Click throws on
            // press.
            button.onClick.AddListener(() => Click(gameObject));
        }

        private void Update()
        {
            // Checked every frame, so the name follows the slot's text. A missing or empty text
            // keeps the last name.
            var text = GetComponentInChildren<Text>();
            if (text != null && !string.IsNullOrEmpty(text.text))
            {
                name = text.text;
            }
        }
    }
}
