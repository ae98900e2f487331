using System;
using System.Globalization;
using System.Linq;
using JalleNor.PixCraft.Controllers;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PixCraft.Host
{
    /// <summary>
    /// The "look DOWN [RIGHT]" command: a touch drag on the right of the screen turns the camera by that many degrees.
    /// </summary>
    public static class GameLook
    {
        public static void Look(Game game, string args)
        {
            var a = args.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            // The touch is at 60% of the width and half the height, on the right. "look 10 4"
            // gives a delta of (20, -50).
            var drag = new PointerEventData { position = new Vector2(Screen.width * 0.6f, Screen.height * 0.5f), delta = new Vector2(a.Length > 1 ? a[1] : 0, -a[0]) * 5 };
            TouchInputController.Current.OnPointerDown(drag);
            TouchInputController.Current.OnDrag(drag);
            // Two frames with the pointer down, so the drag takes effect before the release.
            game.Frames(2);
            TouchInputController.Current.OnPointerUp(drag);
        }
    }
}
