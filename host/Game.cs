using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using JalleNor.PixCraft.Controllers;
using JalleNor.PixCraft.Player;
using JalleNor.PixCraft.UI;
using JalleNor.PixCraft.World;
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
        private readonly string _defaultWorld;

        /// <summary>Text written by the game and the commands (Debug.Log lines and "show").</summary>
        public Action<string> Output { get; set; } = Console.WriteLine;

        public Game(string defaultWorld = "My World")
        {
            _defaultWorld = defaultWorld;
        }

        /// <summary>Registers the scenes and loads the first one, the world choice.</summary>
        public void Start()
        {
            Debug.Output = line => Output(line);
            PlayerPrefs.Reload();
            Scenes.Register();
            Engine.LoadScene(Scenes.WorldManager);
            Engine.Frame();
        }

        /// <summary>True once the Main scene has loaded the chunks around the player.</summary>
        public bool IsWorldLoaded =>
            Engine.ActiveScene == Scenes.Main && WorldController.Current != null && Engine.FrameCount > 2 && !WorldController.Current.IsLoading;

        /// <summary>Runs frames, giving the worker threads time between them.</summary>
        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Engine.Frame();
                Thread.Sleep(1);
            }
        }

        /// <summary>Runs frames until the condition holds (at most the given number, and two minutes).</summary>
        public bool FramesUntil(Func<bool> condition, int max = 20000)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            for (int i = 0; i < max && clock.Elapsed.TotalMinutes < 2; i++)
            {
                if (condition())
                {
                    return true;
                }
                Frames(1);
            }
            return condition();
        }

        /// <summary>Runs one command; false on quit.</summary>
        public bool Run(string line)
        {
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
            var parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0 || parts[0].StartsWith("#"))
            {
                return true;
            }
            string command = parts[0].ToLowerInvariant(), rest = parts.Length > 1 ? parts[1].Trim() : "";
            if (command != "world" && command != "worlds" && command != "quit" && Engine.ActiveScene == Scenes.WorldManager)
            {
                ChooseWorld(_defaultWorld);
            }
            switch (command)
            {
                case "quit":
                    return false;
                case "worlds":
                    Output(string.Join(Environment.NewLine, NewWorldManager.GetWorldNames().Select(w => $"{w.Index}={w.Name}")));
                    break;
                case "world":
                    ChooseWorld(rest);
                    break;
                case "frames":
                    Frames(int.Parse(rest, CultureInfo.InvariantCulture));
                    break;
                case "wait":
                    if (!FramesUntil(() => IsWorldLoaded))
                    {
                        Output("The world did not load.");
                    }
                    break;
                case "press":
                    Press(rest);
                    break;
                case "key":
                    Input.PressKey(Enum.Parse<KeyCode>(rest, true));
                    Frames(1);
                    break;
                case "hold":
                    Hold(Args(rest));
                    break;
                case "touch":
                    Touch(rest.Split(' ').Select(a => float.Parse(a, CultureInfo.InvariantCulture)).ToArray());
                    break;
                case "drag":
                    var names = Args(rest);
                    Drag(names[0], names[1]);
                    break;
                case "type":
                    var typed = rest.Split(' ', 2);
                    Find<InputField>(typed[0]).text = typed.Length > 1 ? typed[1] : "";
                    break;
                case "slide":
                    var slid = rest.Split(' ');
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
            if (Engine.ActiveScene != Scenes.WorldManager)
            {
                Output("Choose a world from the main menu.");
                return;
            }
            Scenes.ChooseWorld(name);
            FramesUntil(() => Engine.ActiveScene == Scenes.Main, 20);
        }

        /// <summary>The active object of that name, or of that path below the canvas.</summary>
        public static GameObject FindObject(string name)
        {
            var found = Engine.Objects.Where(g => g.activeInHierarchy && (g.name == name || Path(g).EndsWith("/" + name))).ToList();
            return found.FirstOrDefault(g => g.GetComponent<Button>() != null) ?? found.FirstOrDefault()
                ?? throw new ArgumentException($"No active object named '{name}'.");
        }

        public static T Find<T>(string name) where T : Component => FindObject(name).GetComponent<T>()
            ?? throw new ArgumentException($"'{name}' has no {typeof(T).Name}.");

        private static string Path(GameObject g) => g.transform.parent == null ? g.name : Path(g.transform.parent.gameObject) + "/" + g.name;

        /// <summary>A press of a named button: its onClick, or the virtual button it holds down for a frame.</summary>
        public void Press(string name)
        {
            var target = FindObject(name);
            var button = target.GetComponent<Button>();
            var virtualButton = target.GetComponent<CrossPlatformInputButtonController>();
            if (virtualButton != null)
            {
                virtualButton.UpdatVirtualButton(true);
                Frames(1);
                virtualButton.UpdatVirtualButton(false);
            }
            else if (button != null)
            {
                button.OnPointerClick(new PointerEventData());
            }
            else
            {
                foreach (var handler in target.GetComponents<IPointerClickHandler>())
                {
                    handler.OnPointerClick(new PointerEventData());
                }
            }
            Frames(1);
        }

        /// <summary>Holds on-screen virtual buttons, named input buttons, or axes at a value, together for N frames: NAME N [VALUE] [NAME [VALUE]]...</summary>
        public void Hold(string[] args)
        {
            var inputs = args.Where((a, i) => i != 1).ToList();
            var releases = new List<Action>();
            for (int i = 0; i < inputs.Count; i++)
            {
                string name = inputs[i];
                var virtualButton = UnityEngine.Object.FindObjectsOfType<CrossPlatformInputButtonController>().FirstOrDefault(b => b.InputName == name);
                if (i + 1 < inputs.Count && float.TryParse(inputs[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
                {
                    CrossPlatformInputManager.Axes[name] = value;
                    releases.Add(() => CrossPlatformInputManager.Axes.Remove(name));
                    i++;
                }
                else if (virtualButton != null)
                {
                    virtualButton.UpdatVirtualButton(true);
                    releases.Add(() => virtualButton.UpdatVirtualButton(false));
                }
                else
                {
                    Input.PressButton(name);
                    releases.Add(() => Input.ReleaseButton(name));
                }
            }
            Frames(int.Parse(args[1], CultureInfo.InvariantCulture));
            releases.ForEach(release => release());
            Frames(1);
        }

        /// <summary>A drag from one UI object onto another, in the EventSystems order.</summary>
        public void Drag(string from, string to)
        {
            var source = FindObject(from);
            var target = FindObject(to);
            var data = new PointerEventData { pointerDrag = source, position = target.transform.position };
            foreach (var h in source.GetComponents<IBeginDragHandler>()) h.OnBeginDrag(data);
            Input.mousePosition = target.transform.position;
            foreach (var h in source.GetComponents<IDragHandler>()) h.OnDrag(data);
            foreach (var h in target.GetComponents<IDropHandler>()) h.OnDrop(data);
            foreach (var h in source.GetComponents<IEndDragHandler>()) h.OnEndDrag(data);
            Frames(1);
        }

        /// <summary>What the screen would show, as text.</summary>
        public string Show()
        {
            var sb = new StringBuilder();
            sb.AppendLine($"scene: {Engine.ActiveScene}  frame: {Engine.FrameCount}  time: {Time.time:F1}s");
            if (Engine.ActiveScene == Scenes.Main && WorldController.Current != null)
            {
                var camera = Camera.main != null ? Camera.main.transform : null;
                if (camera != null)
                {
                    sb.AppendLine($"camera: position {camera.position} facing {camera.forward}");
                    bool ground = Physics.Raycast(new Ray(camera.position + Vector3.up * 200, Vector3.down), out RaycastHit hit, 1000, 1 << MainScene.ChunkCameraLayer);
                    sb.AppendLine(ground ? $"ground below the player: y {hit.point.y:F1}" : "no ground below the player");
                }
                sb.AppendLine($"world: {NewWorldManager.CurrentWorldName}  loaded chunks: {WorldController.Current.Chunks.Values.Count(c => c != null && c.IsGenerated)}  loading: {WorldController.Current.IsLoading}");
                sb.AppendLine($"player: {WorldController.Current.CurrentPlayerState}  mode: {GameController.Current?.GameMode}  coins: {PlayerController.Current?.PersistentPlayerProperties.Coins}");
                sb.AppendLine(EnvironmentScene.Describe());
                var highlighter = WorldController.Current.BlockHighlighter;
                if (highlighter != null && highlighter.activeSelf)
                {
                    sb.AppendLine($"targeted block: {highlighter.transform.position}");
                }
            }
            foreach (var canvas in Engine.Objects.Where(g => g.activeInHierarchy && g.GetComponent<Canvas>() != null))
            {
                ShowPanel(canvas.transform, sb, 0);
            }
            return sb.ToString().TrimEnd();
        }

        private static void ShowPanel(Transform t, StringBuilder sb, int depth)
        {
            foreach (Transform child in t)
            {
                if (!child.gameObject.activeSelf)
                {
                    continue;
                }
                var text = child.GetComponent<Text>();
                bool isPanel = child.name.StartsWith("panel", StringComparison.OrdinalIgnoreCase);
                bool isButton = child.GetComponent<Button>() != null;
                if (isPanel || isButton || (text != null && !string.IsNullOrEmpty(text.text)))
                {
                    string what = isPanel ? "[panel]" : isButton ? (child.GetComponent<Button>().interactable ? "[button]" : "[button, off]") : "";
                    sb.AppendLine($"{new string(' ', depth * 2)}{child.name} {what}{(text != null && !string.IsNullOrEmpty(text.text) ? " \"" + text.text + "\"" : "")}");
                    ShowPanel(child, sb, depth + 1);
                }
                else
                {
                    ShowPanel(child, sb, depth);
                }
            }
        }
    }
}
