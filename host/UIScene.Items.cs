/*
 * Finishes the item parts of the level UI. It labels the use and recall buttons, limits dynamite
 * to the item layer and registers the treasure chests' lid animation events.
 */
using System.Linq;
using JalleNor.PixCraft.Items.Destruction;
using JalleNor.PixCraft.Items.TreasureChests;
using JalleNor.PixCraft.UI;
using UnityEngine;
using UnityEngine.UI;

namespace PixCraft.Host
{
    public static partial class UIScene
    {
        /// <summary>The item buttons' labels (the item names its use), the treasure chest art's animation events; dynamite sets off what is on the item layer.</summary>
        private static void Items(LevelCanvasController level, Prefabs prefabs)
        {
            foreach (var button in new[] { level.buttonUseItem, level.buttonUseItemSecondary, level.buttonRecallItem })
            {
                // Each button gets a "Text" child whose text is the button object's name.
                Inspector.Child(button.transform, "Text", typeof(Text)).GetComponent<Text>().text = button.name;
            }
            foreach (var dynamite in prefabs.Items.Select(i => i.Prefab.GetComponent<Dynomite>()).Where(d => d != null))
            {
                // Only the item layer's bit is set: 1 << 10 = 1024.
                dynamite.LayerMaskExplodable = 1 << MainScene.ItemLayer;
            }
            foreach (var chest in prefabs.Items.Select(i => i.Prefab.GetComponent<TreasureChest>()).Where(c => c != null))
            {
                // Two events each for the Open and Close states, one for the lid starting and one
                // for it finishing.
                chest.Animator.Events.AddRange(new[]
                {
                    ("Open", true, "AnimationEvent_OpenLidStarted"), ("Open", true, "AnimationEvent_OpenLidFinished"),
                    ("Close", true, "AnimationEvent_CloseLidStarted"), ("Close", true, "AnimationEvent_CloseLidFinished"),
                });
            }
        }
    }
}
