using JalleNor.PixCraft.NPCs;
using JalleNor.PixCraft.NPCs.States.PixBot;
using UnityEngine;

namespace PixCraft.Host
{
    /// <summary>
    /// The NPCs' inspector data: each avatar's model has its Animator (Wave, Idle_2, Idle_3), the PixBot its laser.
    /// </summary>
    public static class PrefabsNPCs
    {
        public static void Build(Prefabs p)
        {
            foreach (var avatar in p.Avatars)
            {
                avatar.Model.AddComponent<Animator>();
            }
            var bot = (PixBotController)p.NPCClasses.Find(c => c.NPCClassType == NPCClassTypes.PixBot).Prefab;
            bot.LaserStartingPoint = Inspector.Child(bot.transform, "LaserStartingPoint");
            bot.LensFlare = Inspector.Child(bot.transform, "LensFlare", typeof(LensFlare));
        }
    }
}
