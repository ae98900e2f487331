/*
 * Wires the toolbar and tool bag slots, the bag's page buttons and the drag images. It also points
 * the contact panel at a test URL, sets the block shape and rotation pictures, and adds the
 * language buttons. It reads parts that Toolbar and Menu create, so those must be built first.
 * CollectedMaterialAnimation ends the collected-material animation after one second.
 */
using System;
using System.Collections;
using System.Collections.Generic;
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
        /// The toolbar's and the tool bag's slot presses and drag images, the tool bag's pages, the build images, the collected-material
        /// animation, the contact server's URL on this machine (setting PIXCRAFT_CONTACT_URL) and the language choice.
        /// </summary>
        private static void Player(LevelCanvasController level)
        {
            // ToList copies the toolbar's slots, so adding the bag's prefab below leaves the
            // toolbar's own list unchanged.
            var slots = level.panelToolbar.GetComponent<ToolbarController>().Slots.ToList();
            slots.ForEach(s => Bind(s.GetComponent<Button>(), s.ActivateCurrentItem));
            var bag = level.panelToolBag.GetComponent<ToolBagController>();
            slots.Add(bag.ToolBarSlotItemPrefab.GetComponent<ToolbarSlot>());
            // Bag slots come from the prefab, so their clicks go through SlotButton, which hands a
            // GameObject to the handler.
            bag.ToolBarSlotItemPrefab.AddComponent<SlotButton>().Click = g => g.GetComponent<ToolbarSlot>().ActivateCurrentItem();
            Bind(bag.buttonBlockType, () => bag.SetPage(InventoryItemTypes.Block));
            Bind(bag.buttonTerrainItemType, () => bag.SetPage(InventoryItemTypes.TerrainItem));
            Bind(bag.buttonToolType, () => bag.SetPage(InventoryItemTypes.Tool));
            Bind(bag.buttonMiningMaterialType, () => bag.SetPage(InventoryItemTypes.MiningMaterial));
            Bind(bag.buttonItemType, () => bag.SetPage(InventoryItemTypes.Item));
            foreach (var drag in slots.Select(s => s.GetComponent<InventoryItemDragController>()))
            {
                // Every slot's drag images, the prefab's included, get a CanvasGroup.
                drag.ImageToDragPrefab.gameObject.AddComponent<CanvasGroup>();
                drag.ImageToDragCopyPrefab.gameObject.AddComponent<CanvasGroup>();
            }

            var contact = level.panelMenu.GetComponentInChildren<PanelContactUs>(true);
            contact.UseLiveContactUrl = false;
            // PIXCRAFT_CONTACT_URL, if set, replaces the test URL; otherwise the existing URL is
            // kept.
            contact.TestContactUrl = Environment.GetEnvironmentVariable("PIXCRAFT_CONTACT_URL") ?? contact.TestContactUrl;
            contact.panelContactUsThankYou.SetActive(false);
            contact.panelContactPleaseEnterText.SetActive(false);
            Inspector.Child(contact.buttonSubmit.transform, "Text", typeof(Text));

            // Images makes 1 plus the enum's largest value in pictures, so each value indexes its
            // own picture: values 0, 1 and 3 give four. Cast<byte> unboxes each value, so the enum
            // must have byte as its underlying type.
            level.BlockShapeImages = Images("BlockShapeImages", typeof(JalleNor.PixCraft.World.TypesOfBlocks.BlockShapes));
            level.BlockRotationStateImages = Images("BlockRotationStateImages", typeof(JalleNor.PixCraft.World.BlockRotationStates));
            level.CollectedMaterialPrefab = Prefab("CollectedMaterial", typeof(Image), typeof(AnimatedSpriteBezier), typeof(CollectedMaterialAnimation));

            var languages = Inspector.Child(level.panelMenu.transform, "panelLanguages");
            foreach (var language in new[] { SystemLanguage.English, SystemLanguage.ChineseSimplified, SystemLanguage.ChineseTraditional })
            {
                // Each iteration has its own loop variable, so each button sets its own language.
                Button(languages.transform, "button" + language, () => PlayerController.Current.PersistentPlayerProperties.Language = language);
            }
        }

        /// <summary>One picture for each value of the enum, at the value's index.</summary>
        private static List<Sprite> Images(string name, Type values) =>
            Enumerable.Range(0, 1 + Enum.GetValues(values).Cast<byte>().Max()).Select(i => Inspector.Sprite(name + " " + i)).ToList();
    }

    /// <summary>The art's animation of a collected material: it flies to the toolbar for a second, then sends its end event.</summary>
    public class CollectedMaterialAnimation : MonoBehaviour
    {
        /// <summary>
        /// Runs as a coroutine: it waits one second, then calls OnReachedToolbar on the
        /// AnimatedSpriteBezier that the prefab carries alongside it.
        /// </summary>
        private IEnumerator Start()
        {
            yield return new WaitForSeconds(1);
            GetComponent<AnimatedSpriteBezier>().OnReachedToolbar();
        }
    }
}
