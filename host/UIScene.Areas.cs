/*
 * Builds the toolbar, tool bag, shop, library, map and colour picker on the level canvas. Each
 * part is added with Inspector, which fills its serialized fields. The fields named in each skip
 * list are then set by hand to specific children or prefabs, and buttons are wired with the
 * class's Button helper. The tool bag's slot prefab made here is read again by Player, which binds
 * its clicks and drag images.
 */
using System;
using System.Linq;
using JalleNor.PixCraft.Inventory;
using JalleNor.PixCraft.Library;
using JalleNor.PixCraft.Mapping;
using JalleNor.PixCraft.Shop;
using JalleNor.PixCraft.UI;
using UnityEngine;
using UnityEngine.UI;

namespace PixCraft.Host
{
    public static partial class UIScene
    {
        /// <summary>The toolbar with its slots and the tool bag with its pages.</summary>
        private static void Toolbar(GameObject canvas, LevelCanvasController level)
        {
            // The bag's slot prefab gets the same ToolbarSlot, drag and drop components as the
            // eight toolbar slots.
            var slotPrefab = Prefab("ToolbarSlot", typeof(Image), typeof(Button));
            Slot(slotPrefab);
            var bag = Inspector.Fill(level.panelToolBag.AddComponent<ToolBagController>(), "ToolBarSlotItemPrefab", "panelItemsContainer", "ItemDragParentPanel");
            bag.ToolBarSlotItemPrefab = slotPrefab;
            bag.panelItemsContainer = Inspector.Child(bag.transform, "panelItemsContainer");
            // Dragged items are parented to the whole canvas.
            bag.ItemDragParentPanel = canvas;
            Button(bag.transform, "buttonClose", () => World().SetShowToolBag(false));

            var toolbar = level.panelToolbar.AddComponent<ToolbarController>();
            // Eight slots, "slot0" to "slot7", each with a SlotIndex equal to its place in the
            // list.
            toolbar.Slots = Enumerable.Range(0, 8).Select(i =>
            {
                var slot = Slot(Inspector.Child(toolbar.transform, "slot" + i, typeof(Image), typeof(Button)));
                slot.SlotIndex = i;
                return slot;
            }).ToList();
        }

        private static ToolbarSlot Slot(GameObject g)
        {
            // ToolbarSlot and the drag controller are filled; the drop controller is added without
            // filling.
            var slot = Inspector.Fill(g.AddComponent<ToolbarSlot>());
            Inspector.Fill(g.AddComponent<InventoryItemDragController>());
            g.AddComponent<InventoryItemDropController>();
            return slot;
        }

        /// <summary>The shop with its buy and sell pages.</summary>
        private static void Shop(GameObject canvas, Prefabs prefabs)
        {
            var shop = Inspector.Add<ShopController>(canvas.transform, "panelShop", "panelSellItem", "panelBuyItem", "ShopItemSlotPrefab", "panelBuy", "panelSell", "Panel");
            // The shop's Panel is its own object; the buy and sell pages and the item panels are
            // made as named children.
            shop.Panel = shop.gameObject;
            shop.panelBuy = Inspector.Child(shop.transform, "panelBuy");
            shop.panelSell = Inspector.Child(shop.transform, "panelSell");
            shop.panelBuyItem = Inspector.Add<BuyItemPanel>(shop.transform, "panelBuyItem");
            shop.panelSellItem = Inspector.Add<SellItemPanel>(shop.transform, "panelSellItem");
            // textNothingToSell is read straight after Add, so it is expected to be a Text field
            // that Fill has created.
            shop.textNothingToSell.text = "You have nothing to sell.";
            shop.ShopItemSlotPrefab = Prefab("ShopItemSlot", typeof(Image), typeof(Button));
            Inspector.Fill(shop.ShopItemSlotPrefab.AddComponent<ShopItemSlot>());
        }

        /// <summary>The library with its book list, and each book's panel with its text.</summary>
        private static void Library(GameObject canvas)
        {
            var library = Inspector.Add<LibraryController>(canvas.transform, "panelLibraryRoot", "panelLibrary");
            // Each book is a key and its text. The key serves as both Name and NameKey and names
            // the book's blank thumbnail.
            library.Books = new[]
            {
                ("book.History", "Long ago, travellers settled where the land was flat enough to build.\nEvery village has a mayor, a shopkeeper, a librarian and a PixBot that keeps its stones in place.\nFour stone towers mark its corners, and paths lead out to the next village."),
                ("book.Building", "Choose a block in the toolbar and place it where you look.\nDig a block out to take it away.\nTurn a block and change its shape to build stairs, slopes and walls."),
            }.Select(b =>
            {
                var book = Inspector.Add<PanelLibraryBook>(library.transform, "panelLibraryBook");
                book.textBookContent.text = b.Item2;
                // Each book panel starts hidden.
                book.gameObject.SetActive(false);
                return new Book { Name = b.Item1, NameKey = b.Item1, panelLibraryBook = book, Thumbnail = Inspector.Sprite(b.Item1) };
            }).ToList();
            // LibraryItemSlotPrefab is skipped here and set from its own prefab below.
            library.panelLibrary = Inspector.Add<PanelLibrary>(library.transform, "panelLibrary", "LibraryItemSlotPrefab");
            var slot = Prefab("LibraryItemSlot", typeof(Image), typeof(Button));
            library.panelLibrary.LibraryItemSlotPrefab = Inspector.Fill(slot.AddComponent<LibraryItemSlot>());
        }

        /// <summary>The map panel and the colour picker.</summary>
        private static void Map(GameObject canvas, LevelCanvasController level)
        {
            level.panelMap = MapPanel(canvas);
            // The three sliders are skipped by Fill and made by the local function instead.
            var picker = level.panelColorPicker = Inspector.Add<PanelColorPicker>(canvas.transform, "panelColorPicker", "sliderRed", "sliderGreen", "sliderBlue");
            ColorSlider Slider(string name)
            {
                var s = Inspector.Add<ColorSlider>(picker.transform, name);
                // Each slider runs to 255, one byte per colour channel.
                s.gameObject.AddComponent<Slider>().maxValue = 255;
                return s;
            }
            picker.sliderRed = Slider("sliderRed");
            picker.sliderGreen = Slider("sliderGreen");
            picker.sliderBlue = Slider("sliderBlue");
            Button(picker.transform, "buttonOK", picker.OK);
            Button(picker.transform, "buttonCancel", picker.Cancel);
            ColorPicker(picker, level);
        }
    }
}
