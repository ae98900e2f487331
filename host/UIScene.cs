/*
 * Builds the Main scene's user interface in code: Build makes the Canvas with its
 * LevelCanvasController, attaches the panels it holds, then wires each part in a fixed order.
 * Bind, Button and Prefab are the helpers the other parts share to attach presses, create named
 * buttons and create asset objects. Every bound press looks up the current WorldController when it
 * fires, not when it is bound.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalleNor.PixCraft.Controllers;
using JalleNor.PixCraft.Inventory;
using JalleNor.PixCraft.Library;
using JalleNor.PixCraft.Mapping;
using JalleNor.PixCraft.Shop;
using JalleNor.PixCraft.UI;
using JalleNor.PixCraft.World;
using UnityEngine;
using UnityEngine.UI;

namespace PixCraft.Host
{
    /// <summary>
    /// The Main scene's UI: the level canvas and its panels, each button bound to the method the scripts mean it for.
    /// </summary>
    public static partial class UIScene
    {
        public static void Build(Prefabs prefabs)
        {
            var canvas = new GameObject("Canvas", typeof(Canvas));
            var level = canvas.AddComponent<LevelCanvasController>();
            Inspector.Fill(level, "panelBlockRotation", "panelSavingGame", "panelMenu", "panelMap", "panelColorPicker", "panelText", "panelCompass", "CollectedMaterialPrefab");
            // The panels are created under the canvas and stored in the controller's fields so
            // that the controller and later steps reach them through those fields.
            level.panelBlockRotation = Inspector.Add<PanelBlockRotationController>(canvas.transform, "panelBlockRotation");
            level.panelSavingGame = Inspector.Add<PanelSavingGame>(canvas.transform, "panelSavingGame");
            level.panelText = Inspector.Add<PanelText>(canvas.transform, "panelText");
            level.panelCompass = Inspector.Add<CompassController>(canvas.transform, "panelCompass");
            level.panelCompass.imageCompass.sprite = Inspector.Sprite("Compass");
            level.CollectedMaterialPrefab = Prefab("CollectedMaterial", typeof(Image));
            level.MobileSingleStickControl = Inspector.Child(canvas.transform, "MobileSingleStickControl", typeof(TouchInputController));

            // The invite panel starts hidden.
            level.panelInviteToUseAmazonUnderground.SetActive(false);
            Items(level, prefabs);
            World(level);
            Menu(canvas, level);
            Toolbar(canvas, level);
            Shop(canvas, prefabs);
            Library(canvas);
            Map(canvas, level);
            // ShopButtons looks up the shop and library controllers among the canvas's children,
            // inactive ones included, so it has to run after the calls that put them there.
            ShopButtons(canvas, level);
            Player(level);
        }

        /// <summary>An asset (not in the scene) with the given components.</summary>
        public static GameObject Prefab(string name, params Type[] components)
        {
            // The flag is raised only while this one object is constructed, so only it is built as
            // an asset and the objects made afterwards land in the scene again.
            Engine.BuildingAssets = true;
            var g = new GameObject(name, components);
            Engine.BuildingAssets = false;
            return g;
        }

        /// <summary>A button's press calls the action.</summary>
        public static Button Bind(Button button, Action action)
        {
            // The lambda turns the plain Action into the delegate type that onClick expects.
            button.onClick.AddListener(() => action());
            return button;
        }

        /// <summary>A new named button under the parent, bound to the action.</summary>
        public static Button Button(Transform parent, string name, Action action)
        {
            var g = Inspector.Child(parent, name, typeof(Image), typeof(Button));
            // The label shows the object's own name, for example "buttonClose", so a press can
            // find the button by the text it shows.
            Inspector.Child(g.transform, "Text", typeof(Text)).GetComponent<Text>().text = name;
            return Bind(g.GetComponent<Button>(), action);
        }

        /// <summary>
        /// Looked up at each press, so a binding keeps working if Current is replaced after Build
        /// has run.
        /// </summary>
        private static WorldController World() => WorldController.Current;

        /// <summary>The build, use and movement buttons and the on-screen virtual buttons.</summary>
        private static void World(LevelCanvasController level)
        {
            // The same method places either a block (true) or a decal (false).
            Bind(level.buttonPlaceBlock, () => World().PlaceBlockAtCurrentPosition(true));
            Bind(level.buttonPlaceDecal, () => World().PlaceBlockAtCurrentPosition(false));
            // Destroy and mine both remove the block at the current position.
            Bind(level.buttonDestroyBlock, () => World().RemoveBlockAtCurrentPosition());
            Bind(level.buttonMine, () => World().RemoveBlockAtCurrentPosition());
            Bind(level.buttonActivateNPC, () => World().ActivateCurrentNPC());
            Bind(level.buttonUseItem, () => World().UseCurrentlyTargetedItem(false));
            Bind(level.buttonUseItemSecondary, () => World().UseCurrentlyTargetedItem(true));
            Bind(level.buttonRecallItem, () => World().RecallCurrentlyTargetedItem());
            // Jump is not bound through onClick: the added controller passes the press on as the
            // input named "Jump".
            level.buttonJump.gameObject.AddComponent<CrossPlatformInputButtonController>().InputName = "Jump";
            Bind(level.buttonStopFlying, () => { CameraController.Current.SetIsFlying(false); level.UpdateFlyingMode(); });
            level.buttonFlyStraight.gameObject.AddComponent<CrossPlatformInputButtonController>().InputName = "FlyStraight";
            Bind(level.buttonFlyFree, level.UpdateFlyingMode);
            foreach (var name in new[] { "FlyUp", "FlyDown" })
            {
                // Each of these buttons updates the flying mode when pressed and also acts as the
                // input of its own name, for example "buttonFlyUp" drives "FlyUp".
                Button(level.panelBuildModeUI.transform, "button" + name, level.UpdateFlyingMode).gameObject.AddComponent<CrossPlatformInputButtonController>().InputName = name;
            }
            Button(level.panelMainUI.transform, "buttonToolBag", () => World().SetShowToolBag(true));
            Button(level.panelMainUI.transform, "buttonMenu", () => World().ShowGameMenu(true));
            Button(level.panelMainUI.transform, "buttonMap", () => World().ShowMap(true));
            Button(level.panelMainUI.transform, "buttonBlockRotation", () => World().SetShowBlockRotation(true));
            foreach (var shape in Enum.GetValues(typeof(JalleNor.PixCraft.World.TypesOfBlocks.BlockShapes)).Cast<JalleNor.PixCraft.World.TypesOfBlocks.BlockShapes>())
            {
                // Each foreach pass has its own shape variable, so every button keeps the shape it
                // was created for; one button is created for each enum value, named after it.
                Button(level.panelBlockRotation.transform, "buttonShape" + shape, () => World().SetCurrentBlockShapeToBuildWith(shape));
            }
            foreach (var state in Enum.GetValues(typeof(BlockRotationStates)).Cast<BlockRotationStates>())
            {
                Button(level.panelBlockRotation.transform, "buttonRotation" + state, () => World().SetCurrentBlockRotation(state));
            }
            Button(level.panelBlockRotation.transform, "buttonClose", () => World().SetShowBlockRotation(false));
        }
    }
}
