/*
 * Tears down the game's static singleton controllers so the next scene starts without references
 * into the old world; LoadMainMenuController calls it just before loading the WorldManager scene.
 * For each controller it checks the static Current, passes that object to Destroy and clears the
 * field, then forces a garbage collection. BiomesController is the only one given an explicit
 * Shutdown call before it is destroyed.
 */
using JalleNor.PixCraft.BlockPack;
using JalleNor.PixCraft.Controllers;
using JalleNor.PixCraft.Inventory;
using JalleNor.PixCraft.Items;
using JalleNor.PixCraft.Mapping;
using JalleNor.PixCraft.NPCs;
using JalleNor.PixCraft.ObjectPooling;
using JalleNor.PixCraft.Player;
using JalleNor.PixCraft.UI;
using JalleNor.PixCraft.World;
using JalleNor.PixCraft.World.Biomes;
using JalleNor.PixCraft.World.Mining;
using JalleNor.PixCraft.World.TerrainItems;
using JalleNor.PixCraft.World.Villages;
using System;
using UnityEngine;

namespace JalleNor.PixCraft.Scenes
{
    public static class SceneHelper
    {
        /// <summary>
        /// Each block is guarded by a null check, so a second call skips every controller already
        /// cleared.
        /// </summary>
        public static void DeleteStaticControllers()
        {
            // A controller whose Current was never assigned in this scene is skipped.
            if (BlockPackController.Current != null)
            {
                // Object.Destroy is deferred until later in the current frame, and when it is
                // given a component it removes only that component, not its GameObject.
                GameObject.Destroy(BlockPackController.Current);
                // Static fields survive scene loads, so the reference is cleared now; otherwise
                // code in the next scene could still reach the old, destroyed controller.
                BlockPackController.Current = null;
            }

            if (BlockMemoryPoolerController.Current != null)
            {
                GameObject.Destroy(BlockMemoryPoolerController.Current);
                BlockMemoryPoolerController.Current = null;
            }

            if (CameraController.Current != null)
            {
                GameObject.Destroy(CameraController.Current);
                CameraController.Current = null;
            }

            // The Shop, Threading and Scripting prefixes resolve as child namespaces of
            // JalleNor.PixCraft, which encloses this file's namespace, so they need no using
            // directive.
            if (Shop.CommerceController.Current != null)
            {
                GameObject.Destroy(Shop.CommerceController.Current);
                Shop.CommerceController.Current = null;
            }

            if (Threading.CreateChunkJobQueueController.Current != null)
            {
                GameObject.Destroy(Threading.CreateChunkJobQueueController.Current);
                Threading.CreateChunkJobQueueController.Current = null;
            }

            if (DebugController.Current != null)
            {
                GameObject.Destroy(DebugController.Current);
                DebugController.Current = null;
            }

            if (GameController.Current != null)
            {
                GameObject.Destroy(GameController.Current);
                GameController.Current = null;
            }

            if (GameTimeController.Current != null)
            {
                GameObject.Destroy(GameTimeController.Current);
                GameTimeController.Current = null;
            }

            // Written as Inventory.Inventory because a bare Inventory here resolves to the
            // JalleNor.PixCraft.Inventory namespace, not to the type.
            if (Inventory.Inventory.Current != null)
            {
                GameObject.Destroy(Inventory.Inventory.Current);
                Inventory.Inventory.Current = null;
            }

            if (ItemsController.Current != null)
            {
                GameObject.Destroy(ItemsController.Current);
                ItemsController.Current = null;
            }

            if (LevelCanvasController.Current != null)
            {
                GameObject.Destroy(LevelCanvasController.Current);
                LevelCanvasController.Current = null;
            }

            if (ListPoolerController.Current != null)
            {
                GameObject.Destroy(ListPoolerController.Current);
                ListPoolerController.Current = null;
            }

            if (MapController.Current != null)
            {
                GameObject.Destroy(MapController.Current);
                MapController.Current = null;
            }

            if (MiningController.Current != null)
            {
                GameObject.Destroy(MiningController.Current);
                MiningController.Current = null;
            }

            if (NPCController.Current != null)
            {
                GameObject.Destroy(NPCController.Current);
                NPCController.Current = null;
            }

            if (ObjectPoolerController.Current != null)
            {
                GameObject.Destroy(ObjectPoolerController.Current);
                ObjectPoolerController.Current = null;
            }

            // PlayerScopeSoundController.Start reads PlayerController.Current, so once this is
            // cleared that Start must not run until a new player controller has been assigned.
            if (PlayerController.Current != null)
            {
                GameObject.Destroy(PlayerController.Current);
                PlayerController.Current = null;
            }

            if (Threading.SaveChunkJobQueueController.Current != null)
            {
                GameObject.Destroy(Threading.SaveChunkJobQueueController.Current);
                Threading.SaveChunkJobQueueController.Current = null;
            }

            if (Scripting.ScriptingController.Current != null)
            {
                GameObject.Destroy(Scripting.ScriptingController.Current);
                Scripting.ScriptingController.Current = null;
            }

            if (Shop.ShopController.Current != null)
            {
                GameObject.Destroy(Shop.ShopController.Current);
                Shop.ShopController.Current = null;
            }

            if (SunlightController.Current != null)
            {
                GameObject.Destroy(SunlightController.Current);
                SunlightController.Current = null;
            }

            if (TerrainItemController.Current != null)
            {
                GameObject.Destroy(TerrainItemController.Current);
                TerrainItemController.Current = null;
            }

            if (TouchInputController.Current != null)
            {
                GameObject.Destroy(TouchInputController.Current);
                TouchInputController.Current = null;
            }

            if (ToolBagController.Current != null)
            {
                GameObject.Destroy(ToolBagController.Current);
                ToolBagController.Current = null;
            }

            if (ToolbarController.Current != null)
            {
                GameObject.Destroy(ToolbarController.Current);
                ToolbarController.Current = null;
            }

            if (Threading.UpdateChunkJobQueueController.Current != null)
            {
                GameObject.Destroy(Threading.UpdateChunkJobQueueController.Current);
                Threading.UpdateChunkJobQueueController.Current = null;
            }

            if (VillageController.Current != null)
            {
                GameObject.Destroy(VillageController.Current);
                VillageController.Current = null;
            }

            if (BiomesController.Current != null)
            {
                // Shutdown runs straight away on the still-live instance, while the Destroy that
                // follows only takes effect later in the frame.
                BiomesController.Current.Shutdown();
                GameObject.Destroy(BiomesController.Current);
                BiomesController.Current = null;
            }

            if (WorldController.Current != null)
            {
                GameObject.Destroy(WorldController.Current);
                // GC.Collect below forces a managed collection now that every static reference has
                // been dropped; objects still waiting on their deferred Destroy are handled by
                // Unity afterwards.
                WorldController.Current = null;
            }

            //Clean memory
            GC.Collect();
        }
    }
}
