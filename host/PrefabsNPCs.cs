using UnityEngine;

namespace PixCraft.Host
{
    /// <summary>
    /// The NPCs' inspector data: each avatar's model has its Animator (Wave, Idle_2, Idle_3). The PixBot's laser parts
    /// are set with the environment (EnvironmentScene.cs).
    /// </summary>
    public static class PrefabsNPCs
    {
        public static void Build(Prefabs p)
        {
            // Every avatar in p.Avatars gets one Animator on its model. An empty list adds none.
            foreach (var avatar in p.Avatars)
            {
                avatar.Model.AddComponent<Animator>();
            }
        }
    }
}
