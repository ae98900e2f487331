/*
 * Binds a block pattern to the chunk it was stamped into and the chunk row where its row 0 starts,
 * and spawns the pattern's NPCs and items in that chunk. Enable creates NPCs and activatable
 * objects, turning pattern positions into chunk space with the same offset; Disable destroys only
 * the NPCs. Each Enable call creates a new set of NPCs, so calls pair with Disable.
 */
using JalleNor.PixCraft.NPCs;
using JalleNor.PixCraft.NPCs.States.PixBot;
using JalleNor.PixCraft.Items;
using System.Collections.Generic;
using UnityEngine;

namespace JalleNor.PixCraft.World.Villages
{
    public class Village
    {
        private Chunk _chunk;
        private BlockPatternDescriptor _pattern;
        private int _patternStartingPointOnChunk;

        private List<NPC> _npcs = new List<NPC>();

        public List<NPC> NPCs { get { return _npcs; } private set { _npcs = value; } }
        public Chunk Chunk { get { return _chunk; } private set { _chunk = value; } }
        public BlockPatternDescriptor Pattern { get { return _pattern; } private set { _pattern = value; } }
        public int PatternStartingPointOnChunk { get { return _patternStartingPointOnChunk; } private set { _patternStartingPointOnChunk = value; } }

        /// <summary>
        /// True once at least one NPC was created; a pattern without NPCs, or one whose creations
        /// all failed, reports false.
        /// </summary>
        public bool AreNPCsSetup { get { return NPCs.Count > 0; } }

        public Village(Chunk chunk, BlockPatternDescriptor pattern, int patternStartingPointOnChunk)
        {
            Chunk = chunk;
            Pattern = pattern;
            PatternStartingPointOnChunk = patternStartingPointOnChunk;
        }

        public void Enable()
        {
            SetupNPCs();
            SetupItems();
        }

        public void Disable()
        {
            foreach (var npc in NPCs)
            {
                npc.gameObject.SetActive(false);
                // After destroying, the list is cleared so AreNPCsSetup turns false again.
                Object.DestroyObject(npc.gameObject);
            }
            NPCs.Clear();
        }

        private void SetupNPCs()
        {
            foreach (var npcDescriptor in Pattern.NPCs)
            {
                NPC npc = NPCController.Current.CreateNPC(npcDescriptor.AvatarType, npcDescriptor.ClassType);
                if (npc == null)
                {
                    Debug.LogErrorFormat("Failed to create NPC with avatar: '{0}' and class: '{1}'.", npcDescriptor.AvatarType, npcDescriptor.ClassType);
                    continue;
                }

                // PixBot NPCs get a reference back to this village.
                if (npc.Data is PixBotData)
                {
                    var pbd = (PixBotData)npc.Data;
                    pbd.Village = this;
                }

                // The NPC is first placed at the chunk's position, and the pattern offset is then
                // added to it. Example: descriptor position (3, 1, 4) with a start of 60 adds
                // (2.5, 61, 4.5).
                WorldController.AdjustMeshPosition(Chunk.Position, npc.gameObject);
                var position = npcDescriptor.Position;
                position.x -= 0.5f;
                position.y += PatternStartingPointOnChunk;
                position.z += 0.5f;

                npc.transform.position += position;
                npc.transform.localRotation = npcDescriptor.Rotation;
                NPCs.Add(npc);
            }
        }

        private void SetupItems()
        {
            foreach (var itemDescriptor in Pattern.Items)
            {
                var item = ItemsController.Current.GetItem(itemDescriptor.ItemName);
                // Items use the same offset as NPCs, and the chunk is given the final position.
                var position = itemDescriptor.Position;
                position.x -= 0.5f;
                position.y += PatternStartingPointOnChunk;
                position.z += 0.5f;

                Chunk.AddActivatableObjectAt(item, position);
            }
        }
    }
}
