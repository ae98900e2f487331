using System.Linq;
using JalleNor.PixCraft.Items.TreasureChests;
using JalleNor.PixCraft.UI;
using UnityEngine;
using UnityEngine.UI;

namespace PixCraft.Host
{
    public static partial class UIScene
    {
        /// <summary>The item buttons' labels (the item names its use), and the treasure chest art's animation events.</summary>
        private static void Items(LevelCanvasController level, Prefabs prefabs)
        {
            foreach (var button in new[] { level.buttonUseItem, level.buttonUseItemSecondary, level.buttonRecallItem })
            {
                Inspector.Child(button.transform, "Text", typeof(Text)).GetComponent<Text>().text = button.name;
            }
            foreach (var chest in prefabs.Items.Select(i => i.Prefab.GetComponent<TreasureChest>()).Where(c => c != null))
            {
                chest.Animator.Events.AddRange(new[]
                {
                    ("Open", true, "AnimationEvent_OpenLidStarted"), ("Open", true, "AnimationEvent_OpenLidFinished"),
                    ("Close", true, "AnimationEvent_CloseLidStarted"), ("Close", true, "AnimationEvent_CloseLidFinished"),
                });
            }
        }
    }
}
