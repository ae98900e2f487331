/*
 * Builds NPCs from avatar and class lists set in the inspector, and keeps every NPC it creates.
 * CreateNPC looks up the avatar and class entries by type and instantiates the class prefab, or
 * the default NPCPrefab, at the origin. It then registers the instance and gives it the avatar,
 * the class and class-specific data, calling Setup last. Awake publishes the instance through the
 * static Current.
 */
using System.Collections.Generic;
using System.Linq;
using JalleNor.PixCraft.NPCs.States.PixBot;
using UnityEngine;

namespace JalleNor.PixCraft.NPCs
{
    public class NPCController : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake; if several controllers exist, the one that awoke last is stored here.
        /// </summary>
        public static NPCController Current;

        public NPC NPCPrefab;
        public float NPCUpdateTimeFrame = 0.3f;
        public List<Avatar> Avatars = new List<Avatar>();
        public List<NPCClass> NPCClasses = new List<NPCClass>();

        private List<NPC> _npcs = new List<NPC>();

        public List<NPC> NPCs
        {
            get { return _npcs; }
            set { _npcs = value; }
        }

        public Avatar CreateAvatarFromType(AvatarTypes type)
        {
            // SingleOrDefault returns null when no entry matches and throws when two entries share
            // the type, so each type should appear at most once.
            return Avatars.Where(avatar => avatar.AvatarType == type).SingleOrDefault();
        }

        public NPCClass CreateNPCClassFromType(NPCClassTypes type)
        {
            return NPCClasses.Where(npcClass => npcClass.NPCClassType == type).SingleOrDefault();
        }

        public NPC CreateNPC(AvatarTypes type, NPCClassTypes classType)
        {
            var avatar = CreateAvatarFromType(type);
            var npcClass = CreateNPCClassFromType(classType);

            // npcClass is dereferenced here, so the class type needs an entry in NPCClasses; a
            // null Prefab on that entry falls back to NPCPrefab.
            var prefabToUse = npcClass.Prefab == null ? NPCPrefab : npcClass.Prefab;

            var instantiatedNPC = Instantiate(prefabToUse, new Vector3(), Quaternion.identity);
            if (instantiatedNPC == null)
            {
                Debug.LogErrorFormat("Failed to create NPC of type: '{0}' and of class: '{1}'.", type, classType);
                return null;
            }

            this.NPCs.Add(instantiatedNPC);
            instantiatedNPC.SetAvatar(avatar);
            instantiatedNPC.SetNPCClass(npcClass);
            instantiatedNPC.Data = GetNPCDataFromNPCClassType(classType);
            // Setup runs after the avatar, class and data are assigned, so it can read them.
            instantiatedNPC.Setup();

            return instantiatedNPC;
        }

        private void Awake()
        {
            Current = this;
        }

        private INPCData GetNPCDataFromNPCClassType(NPCClassTypes classType)
        {
            // Only PixBot gets a data object; every other class gets null Data.
            if (classType == NPCClassTypes.PixBot)
            {
                return new PixBotData();
            }

            return null;
        }
    }
}
