/*
 * Drives the game from typed text commands, with no screen or player at the keys. Start routes
 * Debug output, reloads the prefs, registers the scenes and opens the world choice. Each line
 * passed to Run goes to Execute, which sends it to a helper that presses, holds, touches, drags,
 * types or slides against the engine's active objects. Time moves on only through Frames and
 * FramesUntil, and every input helper ends with at least one frame, so the game reacts before the
 * next command. Show reads the scene back as text: a header, world and target state, NPCs and
 * sounds, then each active canvas's tree.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using JalleNor.PixCraft.BlockPack;
using JalleNor.PixCraft.Controllers;
using JalleNor.PixCraft.Items;
using JalleNor.PixCraft.Items.Doors;
using JalleNor.PixCraft.Items.StandardItems;
using JalleNor.PixCraft.NPCs;
using JalleNor.PixCraft.NPCs.Animals;
using JalleNor.PixCraft.NPCs.Animals.Implementations;
using JalleNor.PixCraft.Player;
using JalleNor.PixCraft.UI;
using JalleNor.PixCraft.World;
using JalleNor.PixCraft.World.TypesOfBlocks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;

namespace PixCraft.Host
{
    /// <summary>
    /// A running game: the scenes, the frame loop and the player's typed commands.
    /// </summary>
    public partial class Game
    {
        /// <summary>
        /// The world entered automatically when the first other command arrives while the
        /// world-choice scene is still active and nothing has been chosen yet.
        /// </summary>
        private readonly string _defaultWorld;
        /// <summary>
        /// Set only by ChooseWorld and never cleared, so the automatic choice happens at most once
        /// per Game.
        /// </summary>
        private bool _worldChosen;

        /// <summary>Text written by the game and the commands (Debug.Log lines and "show").</summary>
        public Action<string> Output { get; set; } = Console.WriteLine;

        public Game(string defaultWorld = "My World")
        {
            _defaultWorld = defaultWorld;
        }

        /// <summary>Registers the scenes and loads the first one, the world choice.</summary>
        public void Start()
        {
            // The lambda reads Output each time a line is logged, so a later assignment to Output
            // still catches Debug.Log lines.
            Debug.Output = line => Output(line);
            PlayerPrefs.Reload();
            Scenes.Register();
            Engine.LoadScene(Scenes.WorldManager);
            // One frame steps the newly loaded world-choice scene before the first command is run.
            Engine.Frame();
        }

        /// <summary>True once the Main scene has loaded the chunks around the player.</summary>
        public bool IsWorldLoaded =>
            Engine.ActiveScene == Scenes.Main && WorldController.Current != null && Engine.FrameCount > 2 && !WorldController.Current.IsLoading;

        /// <summary>True while a save runs (preparing, saving the chunks, and a Save &amp; Exit's way back to the world choice).</summary>
        private static bool IsSaving => Engine.ActiveScene == Scenes.Main && LevelCanvasController.Current != null && (LevelCanvasController.Current.panelPreparingToSave.activeSelf
            || LevelCanvasController.Current.panelSavingGame.gameObject.activeSelf || LevelCanvasController.Current.panelLoading.activeSelf);

        /// <summary>The saved worlds, one "index=name" a line.</summary>
        private static string SavedWorlds => string.Join(Environment.NewLine, NewWorldManager.GetWorldNames().Select(w => $"{w.Index}={w.Name}"));

        /// <summary>Runs frames, giving the worker threads time between them.</summary>
        public void Frames(int count)
        {
            // Zero or a negative count runs nothing; each frame is followed by a 1 ms sleep.
            for (int i = 0; i < count; i++)
            {
                Engine.Frame();
                Thread.Sleep(1);
            }
        }

        /// <summary>Runs frames until the condition holds (at most the given number, and two minutes).</summary>
        public bool FramesUntil(Func<bool> condition, int max = 20000)
        {
            // Real time caps the wait as well as the frame count, so a condition that never holds
            // still returns within about two minutes.
            var clock = System.Diagnostics.Stopwatch.StartNew();
            for (int i = 0; i < max && clock.Elapsed.TotalMinutes < 2; i++)
            {
                // The condition is checked before each frame, so one that already holds returns
                // true without running any frame.
                if (condition())
                {
                    return true;
                }
                Frames(1);
            }
            // One last check after the loop counts a condition that became true during the final
            // frame; e.g. with max 20 the condition is tested 21 times.
            return condition();
        }

        /// <summary>Runs one command; false on quit.</summary>
        public bool Run(string line)
        {
            // Only argument, format and index errors are reported, which covers bad names, numbers
            // and missing words; the session then continues. Any other exception reaches the
            // caller.
            try
            {
                return Execute(line);
            }
            catch (Exception ex) when (ex is ArgumentException || ex is FormatException || ex is IndexOutOfRangeException)
            {
                Output(ex.Message);
                return true;
            }
        }

        private bool Execute(string line)
        {
            // The line splits into at most two pieces: the command word and the remainder, whose
            // inner spaces are kept for quoted names and typed text.
            var parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and lines starting with # do nothing and run no frames.
            if (parts.Length == 0 || parts[0].StartsWith("#"))
            {
                return true;
            }
            // The command word ignores case, but the remainder keeps its case; e.g. "PRESS  Ok "
            // gives command "press" and rest "Ok".
            string command = parts[0].ToLowerInvariant(), rest = parts.Length > 1 ? parts[1].Trim() : "";
            // Commands that make sense before a world exists skip this step. Any other command in
            // the world-choice scene first enters the default world, so a script may begin with
            // "wait".
            if (!_worldChosen && command != "world" && command != "worlds" && command != "quit" && command != "show" && command != "frames" && Engine.ActiveScene == Scenes.WorldManager)
            {
                ChooseWorld(_defaultWorld);
            }
            switch (command)
            {
                case "quit":
                    // Before quitting, this waits (within FramesUntil's limits) until no save
                    // panel is showing, so a Save & Exit pressed earlier is not cut short.
                    FramesUntil(() => !IsSaving);
                    return false;
                case "worlds":
                    Output(SavedWorlds);
                    break;
                case "world":
                    ChooseWorld(rest);
                    break;
                case "frames":
                    // The count is parsed culture-invariantly; text that is not a number throws a
                    // FormatException, which Run reports.
                    Frames(int.Parse(rest, CultureInfo.InvariantCulture));
                    break;
                case "wait":
                    // && binds tighter than ||. The wait succeeds on a return to the world-choice
                    // scene, or once Main has its chunks and no save is running.
                    if (!FramesUntil(() => Engine.ActiveScene == Scenes.WorldManager || IsWorldLoaded && !IsSaving))
                    {
                        Output("The world did not load.");
                    }
                    break;
                case "press":
                    Press(rest);
                    break;
                case "key":
                    // Matching ignores case, so "key escape" finds KeyCode.Escape; an unknown name
                    // throws an ArgumentException, which Run reports.
                    Input.PressKey(Enum.Parse<KeyCode>(rest, true));
                    Frames(1);
                    break;
                case "hold":
                    Hold(Args(rest));
                    break;
                case "touch":
                    // Each word must be a number: x, y, dx, dy and optionally the frame count.
                    Touch(rest.Split(' ').Select(a => float.Parse(a, CultureInfo.InvariantCulture)).ToArray());
                    break;
                case "drag":
                    var names = Args(rest);
                    // With fewer than two arguments this throws an IndexOutOfRangeException, which
                    // Run reports.
                    Drag(names[0], names[1]);
                    break;
                case "type":
                    // The first word names the field and the rest, spaces included, is its text;
                    // with no text the field is emptied. No frame runs.
                    var typed = rest.Split(' ', 2);
                    Find<InputField>(typed[0]).text = typed.Length > 1 ? typed[1] : "";
                    break;
                case "slide":
                    var slid = rest.Split(' ');
                    // The value is parsed invariantly and set straight on the slider, without
                    // running a frame.
                    Find<Slider>(slid[0]).value = float.Parse(slid[1], CultureInfo.InvariantCulture);
                    break;
                case "look": GameLook.Look(this, rest); break;
                case "show":
                    Output(Show());
                    break;
                default:
                    Output($"Unknown command '{command}'. Commands: worlds, world NAME, frames N, wait, press BUTTON, key KEY, hold NAME N [VALUE] [NAME [VALUE]]..., touch X Y DX DY N, drag FROM TO, type FIELD TEXT, slide SLIDER VALUE, show, quit");
                    break;
            }
            return true;
        }

        /// <summary>A command's arguments: words, or "quoted names" with spaces.</summary>
        private static string[] Args(string rest) => Regex.Matches(rest, "\"[^\"]*\"|\\S+").Select(m => m.Value.Trim('"')).ToArray();

        /// <summary>The WorldManager scene's choice: a new world by name, or a saved one.</summary>
        public void ChooseWorld(string name)
        {
            // Outside the world-choice scene the name is ignored and _worldChosen is left
            // unchanged.
            if (Engine.ActiveScene != Scenes.WorldManager)
            {
                Output("Choose a world from the main menu.");
                return;
            }
            // The flag is set before the choice, so Execute will not add the default world even if
            // the scene change below never happens.
            _worldChosen = true;
            Scenes.ChooseWorld(name);
            // This waits at most 20 frames for Main to become active, not for its chunks; "wait"
            // covers those.
            FramesUntil(() => Engine.ActiveScene == Scenes.Main, 20);
        }

        /// <summary>The active object of that name, or of that path below the canvas.</summary>
        public static GameObject FindObject(string name)
        {
            // A name matches either an object's own name or the end of its root path; e.g.
            // "panelMenu/Play" tells apart two objects both named Play. Only objects active in the
            // hierarchy count.
            var found = Engine.Objects.Where(g => g.activeInHierarchy && (g.name == name || Path(g).EndsWith("/" + name))).ToList();
            // Among the matches an object with a Button wins; otherwise the first in
            // Engine.Objects order is taken. No match throws, and Run reports it.
            return found.FirstOrDefault(g => g.GetComponent<Button>() != null) ?? found.FirstOrDefault()
                ?? throw new ArgumentException($"No active object named '{name}'.");
        }

        /// <summary>
        /// A missing component throws a named ArgumentException, which Run reports for type and
        /// slide.
        /// </summary>
        public static T Find<T>(string name) where T : Component => FindObject(name).GetComponent<T>()
            ?? throw new ArgumentException($"'{name}' has no {typeof(T).Name}.");

        /// <summary>
        /// The path is built recursively from the root down and joined with "/", e.g.
        /// "Canvas/panelMenu/Play".
        /// </summary>
        private static string Path(GameObject g) => g.transform.parent == null ? g.name : Path(g.transform.parent.gameObject) + "/" + g.name;

        /// <summary>A press of a named button: its onClick (for a virtual button after holding it down for a frame, as the click comes at release).</summary>
        public void Press(string name)
        {
            var target = FindObject(name);
            var button = target.GetComponent<Button>();
            var virtualButton = target.GetComponent<CrossPlatformInputButtonController>();
            if (virtualButton != null)
            {
                // The virtual button stays down for one frame so the input state sees it held, and
                // is released before the click, as a real button clicks on release.
                virtualButton.UpdateVirtualButton(true);
                Frames(1);
                virtualButton.UpdateVirtualButton(false);
                button.OnPointerClick(new PointerEventData());
            }
            else if (button != null)
            {
                button.OnPointerClick(new PointerEventData());
            }
            else
            {
                // An object with neither kind of button has every click handler on it called, in
                // component order.
                foreach (var handler in target.GetComponents<IPointerClickHandler>())
                {
                    handler.OnPointerClick(new PointerEventData());
                }
            }
            // One frame after each press lets its effects show before the next command.
            Frames(1);
        }

        /// <summary>Holds on-screen virtual buttons (each clicked at release), named input buttons, or axes at a value, together for N frames: NAME N [VALUE] [NAME [VALUE]]...</summary>
        public void Hold(string[] args)
        {
            // The second argument, the frame count, is removed, leaving names and their values;
            // e.g. "Jump 10 Horizontal 0.5" gives Jump, Horizontal, 0.5 and 10 frames.
            var inputs = args.Where((a, i) => i != 1).ToList();
            int frames = int.Parse(args[1], CultureInfo.InvariantCulture);
            var releases = new List<Action>();
            for (int i = 0; i < inputs.Count; i++)
            {
                string name = inputs[i];
                var virtualButton = UnityEngine.Object.FindObjectsOfType<CrossPlatformInputButtonController>().FirstOrDefault(b => b.InputName == name);
                // A name followed by a number is always taken as an axis, even if a virtual button
                // has that name, and i++ uses up the value.
                if (i + 1 < inputs.Count && float.TryParse(inputs[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
                {
                    CrossPlatformInputManager.Axes[name] = value;
                    releases.Add(() => CrossPlatformInputManager.Axes.Remove(name));
                    i++;
                }
                else if (virtualButton != null)
                {
                    virtualButton.UpdateVirtualButton(true);
                    // Releasing a virtual button also clicks its Button, as the on-screen button
                    // clicks on release.
                    releases.Add(() => { virtualButton.UpdateVirtualButton(false); virtualButton.GetComponent<Button>().OnPointerClick(new PointerEventData()); });
                }
                else
                {
                    // A name with no value and no virtual button is pressed as a named input
                    // button.
                    Input.PressButton(name);
                    releases.Add(() => Input.ReleaseButton(name));
                }
            }
            // All inputs stay held over the same frames, are released in the order given, and one
            // more frame lets the releases take effect.
            Frames(frames);
            releases.ForEach(release => release());
            Frames(1);
        }

        /// <summary>A drag from one UI object onto another, in the EventSystems order.</summary>
        public void Drag(string from, string to)
        {
            var source = FindObject(from);
            var target = FindObject(to);
            // position is the target's, so drop handlers see the pointer over the target. delta is
            // the gap between the two objects, e.g. source at (100,50) and target at (300,50) give
            // (200,0).
            var data = new PointerEventData { pointerDrag = source, position = target.transform.position, delta = target.transform.position - source.transform.position };
            foreach (var h in source.GetComponents<IBeginDragHandler>()) h.OnBeginDrag(data);
            // The mouse position is moved before OnDrag, so drag handlers that read
            // Input.mousePosition see the target's position.
            Input.mousePosition = target.transform.position;
            foreach (var h in source.GetComponents<IDragHandler>()) h.OnDrag(data);
            foreach (var h in target.GetComponents<IDropHandler>()) h.OnDrop(data);
            // End drag comes last on the source, after the drop on the target, as in the
            // EventSystems order.
            foreach (var h in source.GetComponents<IEndDragHandler>()) h.OnEndDrag(data);
            Frames(1);
        }

        /// <summary>What the screen would show, as text.</summary>
        public string Show()
        {
            var sb = new StringBuilder();
            sb.AppendLine($"scene: {Engine.ActiveScene}  frame: {Engine.FrameCount}  time: {Time.time:F1}s  screen: {Screen.width}x{Screen.height}{(Screen.fullScreen ? " full screen" : " windowed")}");
            if (Engine.ActiveScene == Scenes.WorldManager)
            {
                sb.AppendLine("saved worlds (world NAME chooses one, or a new world):").AppendLine(SavedWorlds);
            }
            if (Engine.ActiveScene == Scenes.Main && WorldController.Current != null)
            {
                // The Main scene may have no main camera; then the camera and ground lines are
                // left out.
                var camera = Camera.main != null ? Camera.main.transform : null;
                if (camera != null)
                {
                    sb.AppendLine($"camera: position {camera.position} facing {camera.forward}");
                    // The ray starts 200 units above the camera and checks only ChunkCameraLayer
                    // colliders, so it reports the topmost such surface in that column, which can
                    // lie above the player.
                    bool ground = Physics.Raycast(new Ray(camera.position + Vector3.up * 200, Vector3.down), out RaycastHit hit, 1000, 1 << MainScene.ChunkCameraLayer);
                    sb.AppendLine(ground ? $"ground below the player: y {hit.point.y:F1}" : "no ground below the player");
                }
                // Only chunks that are present and already generated are counted.
                sb.AppendLine($"world: {NewWorldManager.CurrentWorldName}  loaded chunks: {WorldController.Current.Chunks.Values.Count(c => c != null && c.IsGenerated)}  loading: {WorldController.Current.IsLoading}");
                // The null-conditional calls print an empty value when the game or player
                // controller is missing.
                sb.AppendLine($"player: {WorldController.Current.CurrentPlayerState}  mode: {GameController.Current?.GameMode}  coins: {PlayerController.Current?.PersistentPlayerProperties.Coins}  tool: {PlayerController.Current?.Tool.ToolPrefab?.name}");
                sb.AppendLine(EnvironmentScene.Describe());
                ShowTarget(sb);
                ShowWorld(sb);
            }
            // Every active canvas is listed, whatever the scene, after the scene-specific lines.
            foreach (var canvas in Engine.Objects.Where(g => g.activeInHierarchy && g.GetComponent<Canvas>() != null))
            {
                ShowPanel(canvas.transform, sb, 0);
            }
            // TrimEnd drops the final line break left by AppendLine.
            return sb.ToString().TrimEnd();
        }

        /// <summary>
        /// Panels, buttons, non-empty texts and pictures print two spaces deeper per level. Any
        /// other object is transparent: its children print at its own depth.
        /// </summary>
        private static void ShowPanel(Transform t, StringBuilder sb, int depth)
        {
            var pictures = new List<(string name, string picture)>();
            foreach (Transform child in t)
            {
                // activeSelf is checked on each child, so an inactive child and its whole subtree
                // are skipped.
                if (!child.gameObject.activeSelf)
                {
                    continue;
                }
                var text = child.GetComponent<Text>();
                var image = child.GetComponent<Image>();
                bool isPanel = child.name.StartsWith("panel", StringComparison.OrdinalIgnoreCase);
                bool isButton = child.GetComponent<Button>() != null;
                bool isText = text != null && !string.IsNullOrEmpty(text.text);
                // A picture shows the sprite's name, or "drawn" for an unnamed sprite, then any
                // tint other than white, then the rotation rounded to whole degrees. E.g. z 89.7
                // shows " turned 90", while 359.6 rounds to 360 and, mod 360, shows nothing.
                string picture = image == null || image.sprite == null ? "" : $" <{(image.sprite.name == "" ? "drawn" : image.sprite.name)}"
                    + $"{(image.color != Color.white ? " " + image.color : "")}{(Mathf.Round(child.eulerAngles.z) % 360 is var turn && turn != 0 ? $" turned {turn}" : "")}>";
                // Leaf pictures with no other role are held back and printed grouped at the end.
                if (picture != "" && !isPanel && !isButton && !isText && child.childCount == 0)
                {
                    pictures.Add((child.name, picture));
                }
                else if (isPanel || isButton || isText || picture != "")
                {
                    // A button that is not interactable shows as "[button, off]".
                    string what = isPanel ? "[panel]" : isButton ? (child.GetComponent<Button>().interactable ? "[button]" : "[button, off]") : "";
                    sb.AppendLine($"{new string(' ', depth * 2)}{child.name} {what}{(isText ? " \"" + text.text + "\"" : "")}{picture}");
                    ShowPanel(child, sb, depth + 1);
                }
                else
                {
                    ShowPanel(child, sb, depth);
                }
            }
            // Identical pictures share one line after the other children; e.g. ten leaves named
            // Slot with the same sprite print as "Slot x10 <sprite>".
            foreach (var same in pictures.GroupBy(p => p.picture))
            {
                sb.AppendLine($"{new string(' ', depth * 2)}{Counted(same.Select(p => p.name))}{same.Key}");
            }
        }

        /// <summary>What the player aims at: an NPC, an item and its state, or a block (its kind, shape, rotation, decals, and the light on the aimed face as the mesh takes it).</summary>
        private static void ShowTarget(StringBuilder sb)
        {
            var world = WorldController.Current;
            var item = ItemsController.Current.GetActivatableObject(world.CurrentlyTargetedItem);
            var highlighter = world.BlockHighlighter;
            // An NPC target comes first, then an item, and only then the highlighted block.
            if (world.CurrentlyTargetedNPC != null)
            {
                sb.AppendLine($"targeted NPC: {Name(world.CurrentlyTargetedNPC)}");
            }
            else if (item != null)
            {
                sb.AppendLine($"targeted item: {item.Name}{(item is StandardDoor door ? (door.IsOpen ? " (open)" : " (closed)") : item is AnimationOnOff lamp ? (lamp.IsOn ? " (on)" : " (off)") : "")}");
            }
            else if (highlighter != null && highlighter.activeSelf)
            {
                // The highlighter's first child marks the aimed block.
                var chunk = ChunkAt(highlighter.transform.GetChild(0).position, out var at);
                var block = chunk.GetBlockAt(at);
                // 2·centre − child mirrors the child through the highlighter's centre, giving the
                // cell in front of the face; e.g. centre (3,4,5) and child (3,4,4.5) give
                // (3,4,5.5). Outside any loaded chunk, a default BlockLightData is used.
                var light = ChunkAt(2 * highlighter.transform.position - highlighter.transform.GetChild(0).position, out var front)?.GetBlockAt(front).BlockLightData ?? new BlockLightData();
                // Ground blocks show their pack name, shape and rotation; terrain items show their
                // type; any other block shows its block type.
                string kind = block.BlockType == BlockTypes.Ground ? $"{BlockPackController.Current.GetBlockByKey(block.BlockKey).Name} {block.BlockShape} {block.RotationState}"
                    : block.BlockType == BlockTypes.TerrainItem ? "terrain item " + block.TerrainItemType : block.BlockType.ToString();
                var details = BlockPackController.Current.Packs.SelectMany(p => p.Collections).SelectMany(c => c.Details).ToList();
                // Each face override is named after the first detail of any pack whose UV tile for
                // that face has the same tile indices. With no decal data the decals part is left
                // out.
                var decals = block.BlockDecalData?.FaceOverrideDetails.Select(d => $" {d.Key}: " + details.First(b => b.UVs[(int)d.Key].TileIndexX == d.Value.TileIndexX && b.UVs[(int)d.Key].TileIndexY == d.Value.TileIndexY).Name);
                // Light from lights is added only when it is above zero.
                sb.AppendLine($"targeted block: {highlighter.transform.position} {kind}  light: {light.LightLevel}{(light.LightLevelFromLight > 0 ? $" +{light.LightLevelFromLight} from lights" : "")}"
                    + (decals == null ? "" : "  decals:" + string.Join(",", decals)));
            }
        }

        /// <summary>The NPCs and animals of the loaded chunks, the plants of the player's chunk, and the sounds started since the last show.</summary>
        private static void ShowWorld(StringBuilder sb)
        {
            // Missing and inactive NPCs are skipped, and "NPCState" is cut from each state's class
            // name.
            foreach (var npc in NPCController.Current.NPCs.Where(n => n != null && n.gameObject.activeInHierarchy))
            {
                sb.AppendLine($"NPC: {Name(npc)} at {npc.transform.position} facing {npc.transform.eulerAngles.y:F0}: {npc.CurrentState?.GetType().Name.Replace("NPCState", "")}");
            }
            // Only objects with a SheepController are listed as animals.
            foreach (var animal in UnityEngine.Object.FindObjectsOfType<SheepController>())
            {
                sb.AppendLine($"animal: {animal.GetComponent<AnimalController>().Type} at {animal.transform.position} facing {animal.transform.eulerAngles.y:F0}: {animal.State}");
            }
            // The plants are those of the chunk holding the camera's column.
            var here = ChunkAt(Camera.main.transform.position, out _);
            if (here != null)
            {
                sb.AppendLine($"plants here: {Counted(here.PlantLocations.Select(p => here.GetBlockData(p) as BlockTypePlant).Select(p => $"{p.PlantType} level {p.CurrentLevel}"))}  seeds: {here.SeedLocations.Count}");
            }
            var sources = UnityEngine.Object.FindObjectsOfType<AudioSource>();
            // Played holds the clips started since it was last cleared; playing lists the sources
            // that are still sounding.
            sb.AppendLine($"sounds: {Counted(sources.SelectMany(s => s.Played).Select(c => c.name))}  playing: {Counted(sources.Where(s => s.isPlaying).Select(s => s.clip.name))}");
            foreach (var source in sources)
            {
                // Clearing here makes the next show report only sounds started after this one.
                source.Played.Clear();
            }
        }

        /// <summary>Names joined, each given once with its count where it repeats; "-" for none.</summary>
        private static string Counted(IEnumerable<string> names) =>
            names.Any() ? string.Join(", ", names.GroupBy(n => n).Select(g => g.Count() > 1 ? $"{g.Key} x{g.Count()}" : g.Key)) : "-";

        /// <summary>An NPC's class, and its avatar where that is another.</summary>
        private static string Name(NPC npc) => npc.NPCClass.Name + (npc.Avatar.Name == npc.NPCClass.Name ? "" : $" ({npc.Avatar.Name})");

        /// <summary>The loaded chunk whose column holds a world position, and the position within it.</summary>
        private static Chunk ChunkAt(Vector3 position, out Vector3 local)
        {
            // A chunk matches when the position lies within its x and z span from its world
            // origin; y is ignored, so any height in the column counts. The first match in
            // dictionary order wins, and if none matches the result is null and local is zero.
            var chunk = WorldController.Current.Chunks.Values.FirstOrDefault(c => c != null && position - c.LocalPositionToWorldPosition(Vector3.zero) is var d
                && d.x >= 0 && d.x < Chunk.ChunkSizeX && d.z >= 0 && d.z < Chunk.ChunkSizeZ);
            // E.g. a chunk origin of (16,0,32) and a position of (20.5,7,33) give local (4.5,7,1).
            local = chunk == null ? Vector3.zero : position - chunk.LocalPositionToWorldPosition(Vector3.zero);
            return chunk;
        }
    }
}
