// Small working replacement for UnityStandardAssets.CrossPlatformInput (outside code): virtual buttons that on-screen
// controls register, press and release, and virtual axes; GetButtonDown is true only in the frame of the press.
// Written from the calls in src/.
using System.Collections.Generic;
using UnityEngine;

namespace UnityStandardAssets.CrossPlatformInput
{
    public static class CrossPlatformInputManager
    {
        static readonly Dictionary<string, VirtualButton> _buttons = new Dictionary<string, VirtualButton>();
        /// <summary>Virtual axes by name, as the on-screen controls set them.</summary>
        public static readonly Dictionary<string, float> Axes = new Dictionary<string, float>();

        public static bool ButtonExists(string name) => _buttons.ContainsKey(name);
        /// <summary>
        /// A second button of the same name replaces the first here, unlike the standard assets,
        /// which log an error and keep the first.
        /// </summary>
        public static void RegisterVirtualButton(VirtualButton button) => _buttons[button.name] = button;
        public static void UnRegisterVirtualButton(string name) => _buttons.Remove(name);
        public static float GetAxis(string name) => Axes.TryGetValue(name, out var v) ? v : 0;
        public static bool GetButton(string name) => _buttons.TryGetValue(name, out var b) && b.GetButton;
        public static bool GetButtonDown(string name) => _buttons.TryGetValue(name, out var b) && b.GetButtonDown;
        public static bool GetButtonUp(string name) => _buttons.TryGetValue(name, out var b) && b.GetButtonUp;

        public class VirtualButton
        {
            int _pressedFrame = -5, _releasedFrame = -5;
            public string name { get; }
            public VirtualButton(string name) { this.name = name; }
            public bool GetButton { get; private set; }
            public bool GetButtonDown => _pressedFrame == Time.frameCount;
            public bool GetButtonUp => _releasedFrame == Time.frameCount;
            /// <summary>Pressed before the next frame runs: down in that frame only.</summary>
            public void Pressed() { if (GetButton) return; GetButton = true; _pressedFrame = Time.frameCount + 1; }
            public void Released() { GetButton = false; _releasedFrame = Time.frameCount + 1; }
        }
    }
}
