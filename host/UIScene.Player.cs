using System;
using System.Linq;
using JalleNor.PixCraft.Inventory;
using JalleNor.PixCraft.Player;
using JalleNor.PixCraft.UI;
using UnityEngine;
using UnityEngine.UI;

namespace PixCraft.Host
{
    public static partial class UIScene
    {
        /// <summary>
        /// The toolbar slots' presses and drag images, the contact server's URL on this machine (setting
        /// PIXCRAFT_CONTACT_URL) and the language choice.
        /// </summary>
        private static void Player(LevelCanvasController level)
        {
            var slots = level.panelToolbar.GetComponent<ToolbarController>().Slots.ToList();
            slots.ForEach(s => Bind(s.GetComponent<Button>(), s.ActivateCurrentItem));
            var bag = level.panelToolBag.GetComponent<ToolBagController>();
            slots.Add(bag.ToolBarSlotItemPrefab.GetComponent<ToolbarSlot>());
            Bind(bag.buttonBlockType, () => bag.SetPage(InventoryItemTypes.Block));
            Bind(bag.buttonTerrainItemType, () => bag.SetPage(InventoryItemTypes.TerrainItem));
            Bind(bag.buttonToolType, () => bag.SetPage(InventoryItemTypes.Tool));
            Bind(bag.buttonMiningMaterialType, () => bag.SetPage(InventoryItemTypes.MiningMaterial));
            Bind(bag.buttonItemType, () => bag.SetPage(InventoryItemTypes.Item));
            foreach (var drag in slots.Select(s => s.GetComponent<InventoryItemDragController>()))
            {
                drag.ImageToDragPrefab.gameObject.AddComponent<CanvasGroup>();
                drag.ImageToDragCopyPrefab.gameObject.AddComponent<CanvasGroup>();
            }

            var contact = level.panelMenu.GetComponentInChildren<PanelContactUs>(true);
            contact.UseLiveContactUrl = false;
            contact.TestContactUrl = Environment.GetEnvironmentVariable("PIXCRAFT_CONTACT_URL") ?? contact.TestContactUrl;
            contact.panelContactUsThankYou.SetActive(false);
            contact.panelContactPleaseEnterText.SetActive(false);
            Inspector.Child(contact.buttonSubmit.transform, "Text", typeof(Text));

            var languages = Inspector.Child(level.panelMenu.transform, "panelLanguages");
            foreach (var language in new[] { SystemLanguage.English, SystemLanguage.ChineseSimplified, SystemLanguage.ChineseTraditional })
            {
                Button(languages.transform, "button" + language, () => PlayerController.Current.PersistentPlayerProperties.Language = language);
            }
        }
    }
}
