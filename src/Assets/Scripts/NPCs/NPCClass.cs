/*
 * Serializable entry linking an NPCClassTypes value to an NPC prefab, which may be left empty.
 */
using System;

namespace JalleNor.PixCraft.NPCs
{
    [Serializable]
    public class NPCClass
    {
        public string Name;
        public NPCClassTypes NPCClassType;
        public NPC Prefab;
    }
}
