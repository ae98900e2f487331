using JalleNor.PixCraft.Mapping;
using JalleNor.PixCraft.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PixCraft.Host
{
    public static partial class UIScene
    {
        /// <summary>
        /// The map panel: a screen-sized scroll view (panelContent) whose content (panelScrollable) holds the player's arrow,
        /// the village and the marker dots; the segment images lie in panelMapSegments; the segment, arrow and marker prefabs;
        /// the view mode, write mode, centre and close buttons.
        /// </summary>
        private static PanelMap MapPanel(GameObject canvas)
        {
            var map = Inspector.Add<PanelMap>(canvas.transform, "panelMap", "panelContent", "panelScrollable", "panelMapSegments", "PlayerPositionPrefab",
                "MapMarkerPositionPrefab", "PlayerBorderMarkerPrefab", "VillageBorderMarkerPrefab", "MapMarkerMarkerPrefab", "UnknownMapSegment", "VillageSegmentPrefab");
            // Matches the 256-pixel size given to VillageSegmentPrefab and UnknownMapSegment
            // below, so segment images tile edge to edge.
            map.SegmentDimentions = new Vector2(256, 256);
            // ScrollView sits beside the ScrollRect so drags move the content and moved content
            // raises onValueChanged.
            map.panelContent = Inspector.Child(map.transform, "panelContent", typeof(ScrollRect), typeof(ScrollView));
            map.panelMapSegments = Inspector.Child(map.panelContent.transform, "panelMapSegments");
            map.panelScrollable = Inspector.Child(map.panelContent.transform, "panelScrollable");
            var scroll = map.panelContent.GetComponent<ScrollRect>();
            // Content and viewport must be assigned before the next lines cast and resize them
            // through the ScrollRect.
            scroll.content = (RectTransform)map.panelScrollable.transform;
            scroll.viewport = (RectTransform)map.panelContent.transform;
            // Content starts the same size as the viewport, in screen pixels at build time. A
            // 1920x1080 screen gives both 1920x1080.
            scroll.viewport.sizeDelta = scroll.content.sizeDelta = new Vector2(Screen.width, Screen.height);
            // Fires for the ScrollRect's own changes and for each frame ScrollView.LateUpdate sees
            // the content moved.
            scroll.onValueChanged.AddListener(map.panelContent_OnValueChanged);

            // Builds an asset, not a scene object. Its sprite has the same name as the asset, and
            // it is sized as a size-by-size square.
            Image Icon(string name, int size)
            {
                var image = Prefab(name, typeof(Image)).GetComponent<Image>();
                image.sprite = Inspector.Sprite(name);
                ((RectTransform)image.transform).sizeDelta = new Vector2(size, size);
                return image;
            }
            // Markers are 16 pixels, player and border markers 32, and segments 256, matching
            // SegmentDimentions.
            map.PlayerPositionPrefab = Icon("PlayerPosition", 32);
            map.MapMarkerPositionPrefab = Icon("MapMarkerPosition", 16);
            map.PlayerBorderMarkerPrefab = Icon("PlayerBorderMarker", 32);
            map.VillageBorderMarkerPrefab = Icon("VillageBorderMarker", 32);
            map.MapMarkerMarkerPrefab = Icon("MapMarkerMarker", 16);
            map.VillageSegmentPrefab = Icon("VillageSegment", 256);
            map.UnknownMapSegment = Icon("UnknownMapSegment", 256);
            // Only the unknown segment prefab carries a MapSegmentController; the village segment
            // does not.
            map.UnknownMapSegment.gameObject.AddComponent<MapSegmentController>();

            Bind(map.buttonMapModeGround, () => map.SetMapModeViewGround(true));
            Bind(map.buttonMapModeTerrain, () => map.SetMapModeViewTerrain(true));
            Bind(map.buttonSetWriteModeOn, () => map.SetWriteMode(true));
            Bind(map.buttonSetWriteModeOff, () => map.SetWriteMode(false));
            Button(map.transform, "buttonCenter", map.CenterMapOnPlayer);
            Button(map.transform, "buttonClose", () => World().ShowMap(false));
            return map;
        }

        /// <summary>
        /// The colour picker's sliders tint their fill and the final colour; OK and Cancel also close it.
        /// The use item button shows the targeted item's action (a map marker's "change colour") in its text.
        /// </summary>
        private static void ColorPicker(PanelColorPicker picker, LevelCanvasController level)
        {
            foreach (var (slider, end) in new[] { (picker.sliderRed, Color.red), (picker.sliderGreen, Color.green), (picker.sliderBlue, Color.blue) })
            {
                slider.StartColor = Color.black;
                slider.EndColor = end;
                // Whole numbers make each channel step by one.
                slider.GetComponent<Slider>().wholeNumbers = true;
                // The slider's own colour is updated before the picker's final colour.
                slider.GetComponent<Slider>().onValueChanged.AddListener(_ => { slider.UpdateColor(); picker.UpdateColor(); });
            }
            foreach (var name in new[] { "buttonOK", "buttonCancel" })
            {
                // OK and Cancel both hide the picker. Bind adds a listener, so other listeners on
                // these buttons still run.
                Bind(picker.transform.Find(name).GetComponent<Button>(), () => level.SetShowColorPicker(false));
            }
        }

        /// <summary>Unity's ScrollRect: a drag moves the content with the pointer; a moved content raises onValueChanged.</summary>
        public class ScrollView : MonoBehaviour, IDragHandler
        {
            /// <summary>
            /// Starts at the zero vector, so the first LateUpdate with content away from the origin
            /// raises onValueChanged once.
            /// </summary>
            private Vector3 _last;

            public void OnDrag(PointerEventData data)
            {
                // The pointer delta is added unscaled. The content follows the pointer one-to-one
                // only where a world unit equals a screen pixel.
                GetComponent<ScrollRect>().content.position += (Vector3)data.delta;
            }

            public void LateUpdate()
            {
                var scroll = GetComponent<ScrollRect>();
                // Raises nothing while the content stays still, so onValueChanged runs at most
                // once per frame from here.
                if (scroll.content.position != _last)
                {
                    _last = scroll.content.position;
                    scroll.onValueChanged.Invoke(scroll.normalizedPosition);
                }
            }
        }
    }
}
