using System;
using UnityEngine;

namespace JalleNor.PixCraft.NPCs
{
    /// <summary>
    /// This data structure describes an NPC's look; the NPC Controller's CreateNPC() function looks it up by its avatar type.
    /// </summary>
    [Serializable]
    public class Avatar
    {
        public string Name;
        public AvatarTypes AvatarType;

        public GameObject Model;
        public Sprite ImageOfFace;

        /// <summary>
        /// The turn states zero the Euler angle of each locked axis after every step. By default
        /// only Y turns.
        /// </summary>
        public bool LockRotationYAxis = false;
        public bool LockRotationXAxis = true;
        public bool LockRotationZAxis = true;
    }
}
