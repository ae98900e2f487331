using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PixCraft.Host
{
    public partial class Game
    {
        /// <summary>A touch drag on the screen's touch area: down at (x, y), moved by (dx, dy) each frame for n frames, up.</summary>
        public void Touch(float[] a)
        {
            var data = new PointerEventData { pointerId = 1, position = new Vector2(a[0], a[1]) };
            var area = FindObject("MobileSingleStickControl");
            foreach (var h in area.GetComponents<IPointerDownHandler>()) h.OnPointerDown(data);
            for (int i = 0; i < (a.Length > 4 ? (int)a[4] : 1); i++)
            {
                data.delta = new Vector2(a[2], a[3]);
                data.position += data.delta;
                Input.mousePosition = data.position;
                foreach (var h in area.GetComponents<IDragHandler>()) h.OnDrag(data);
                Frames(1);
            }
            foreach (var h in area.GetComponents<IPointerUpHandler>()) h.OnPointerUp(data);
            Frames(1);
        }
    }
}
