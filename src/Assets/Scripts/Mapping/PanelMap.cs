/*
 * Shows a scrollable world map built from a fixed grid of segment images: as the view scrolls, the
 * grid snaps back by whole segments and each cell is given the sprite for whatever chunk now lies
 * under it. Display must run first; it builds the grid, centres the scrollable panel on the
 * camera, aligns the grid and fills it. After that, the scroll callback realigns the grid on every
 * move but refills cells only when the whole-segment offset changes. Sprites are cached per chunk
 * key until a segment is regenerated or the grid is torn down. Markers are drawn for the player,
 * one village and world map markers, and edge markers point toward any of them that are off view.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

using System;

using JalleNor.PixCraft.World;
using JalleNor.PixCraft.World.Villages;
using JalleNor.PixCraft.Controllers;
using JalleNor.PixCraft.Inventory;
using JalleNor.PixCraft.Items.Mapping;

namespace JalleNor.PixCraft.Mapping
{
	public class PanelMap : MonoBehaviour
	{
        /// <summary>
        /// Selects which kind of segment texture is fetched and checked: Ground passes true to
        /// MapController's segment calls, Terrain passes false.
        /// </summary>
        public enum MapModes
        {
            Ground,
            Terrain
        }

        /// <summary>
        /// Set in Awake, so it points at the most recently awakened panel.
        /// </summary>
        public static PanelMap Current;

        /// <summary>
        /// Visible viewport. Its rect is the area that UpdateBorderMarker tests against, and the
        /// border markers are parented here so they are placed in viewport coordinates rather than
        /// scrolling with the map.
        /// </summary>
        public GameObject panelContent;
        /// <summary>
        /// Moved by scrolling. Its position gives the segment offset, and the player, marker and
        /// village images are parented here so they sit in map coordinates and scroll with it.
        /// </summary>
        public GameObject panelScrollable;
        /// <summary>
        /// Parent of the grid cells. AlignMapToScrollPosition keeps it within one segment of the
        /// origin, so the grid appears to scroll endlessly while only the cell sprites change.
        /// </summary>
        public GameObject panelMapSegments;

        public Image PlayerPositionPrefab;
        public Image MapMarkerPositionPrefab;

        public Image PlayerBorderMarkerPrefab;
        public Image VillageBorderMarkerPrefab;
        public Image MapMarkerMarkerPrefab;

        /// <summary>
        /// Serves both as the prefab for every grid cell and as the fallback sprite for chunks that
        /// have no texture.
        /// </summary>
        public Image UnknownMapSegment;
        public Image VillageSegmentPrefab;

        public Button buttonMapModeGround;
        public Button buttonMapModeTerrain;

        public Button buttonSetWriteModeOn;
        public Button buttonSetWriteModeOff;

        public Image imageMapPaperCount;
        public Text textMapPaperAmount;

        /// <summary>
        /// Changed through SetWriteMode, except in Display, which clears it directly before
        /// refreshing the buttons.
        /// </summary>
        public bool SegmentWriteModeEnabled = false;
        private Image _playerPosition = null;
        private Image _playerBorderMarker = null;
        /// <summary>
        /// Indexed [x][y], MapWidth by MapHeight. It stays null until CreateMap runs and again
        /// after ClearMapSegments.
        /// </summary>
        private Image[][] _map = null;
        /// <summary>
        /// There is only one village image, so Refresh leaves it at the last grid cell, in its loop
        /// order, for which a village is reported.
        /// </summary>
        private Image _villageSegment = null;

        public string MapPaperItemName = "Map Paper";

        /// <summary>
        /// Pixel size of one map cell, and each cell shows one chunk, so dividing by the chunk size
        /// gives the map pixels per world unit.
        /// </summary>
        public Vector2 SegmentDimentions = new Vector2(256f, 256f);
        /// <summary>
        /// A value of -1 means CreateMap derives the size from the screen. Once computed, the size
        /// is kept, because ClearMapSegments does not reset it.
        /// </summary>
        public int MapWidth = -1;
        public int MapHeight = -1;
        public MapModes MapMode = MapModes.Terrain;

        /// <summary>
        /// Offset recorded at the end of the last Refresh. The scroll callback compares against it
        /// to skip redundant refreshes.
        /// </summary>
        private Vector2 _lastTilePosition = new Vector2();
        private List<Image> _mapMarkerPositions = new List<Image>();
        private List<Image> _villageBorderMarkers = new List<Image>();
        private List<Image> _mapMarkerBorderMarkers = new List<Image>();

        /// <summary>
        /// Keyed by ChunkKey.Key. Chunks without a texture cache the unknown sprite, so they are
        /// not requested again until their entry is removed or the whole cache is cleared.
        /// </summary>
        private Dictionary<string, Sprite> _segmentCache = new Dictionary<string, Sprite>();

        public Vector2 SegmentDimentionsHalf
        {
            get { return SegmentDimentions / 2; }
        }

        private Vector2 LastTilePosition
        {
            get
            {
                return _lastTilePosition;
            }
            set
            {
                _lastTilePosition = value;
            }
        }

        public Image PlayerPosition
        {
            get
            {
                return _playerPosition;
            }
            set
            {
                _playerPosition = value;
            }
        }

        public List<Image> MapMarkerPositions
        {
            get
            {
                return _mapMarkerPositions;
            }
            set
            {
                _mapMarkerPositions = value;
            }
        }

        public Image PlayerBorderMarker
        {
            get
            {
                return _playerBorderMarker;
            }
            set
            {
                _playerBorderMarker = value;
            }
        }

        public List<Image> VillageBorderMarkers
        {
            get
            {
                return _villageBorderMarkers;
            }
            set
            {
                _villageBorderMarkers = value;
            }
        }

        public List<Image> MapMarkerBorderMarkers
        {
            get
            {
                return _mapMarkerBorderMarkers;
            }
            set
            {
                _mapMarkerBorderMarkers = value;
            }
        }

        public Image[][] Map
        {
            get
            {
                return _map;
            }
            set
            {
                _map = value;
            }
        }

        public Image VillageSegment
        {
            get
            {
                return _villageSegment;
            }
            set
            {
                _villageSegment = value;
            }
        }

        private Dictionary<string, Sprite> SegmentCache
        {
            get
            {
                return _segmentCache;
            }
            set
            {
                _segmentCache = value;
            }
        }
        

        public void Awake()
        {
            Current = this;
        }

        /// <summary>
        /// Sets the buttons without rebuilding anything. Terrain is already the default mode, so
        /// SetMapViewMode returns early, and MapWidth is still -1, so SetWriteMode touches no
        /// cells.
        /// </summary>
        public void Start()
        {
            SetMapModeViewTerrain(false);
            SetWriteMode(false);
            
        }

        /// <summary>
        /// The order matters. Refresh indexes the grid that CreateMap builds, and the offsets it
        /// uses come from the scrollable position set just before. The border markers come last
        /// because the player marker needs the PlayerPosition image that Refresh creates.
        /// </summary>
        public void Display()
        {
            GameController.Current.GameMode = GameController.GameModes.MenuOpen;

            CreateMap();
            ResetMapPositionToCameraPosition();
            AlignMapToScrollPosition();

            SegmentWriteModeEnabled = false;

            RefreshWriteModeButtons();

            Refresh();
            RefreshBorderMarkers();

        }


        /// <summary>
        /// Takes the scroll position, which it ignores. The grid is realigned on every call, but
        /// segment sprites are reassigned only when the whole-segment offset differs from the last
        /// Refresh.
        /// </summary>
        public void panelContent_OnValueChanged(Vector2 pos)
        {
            AlignMapToScrollPosition();
            RefreshBorderMarkers();

            Vector2 offset = GetMapOffset();
            if (offset != LastTilePosition)
            {
                Refresh();
            }
        }

        /// <summary>
        /// SetWriteMode runs before ClearMapSegments because it walks the grid cells. Closing
        /// returns the game to InGame mode.
        /// </summary>
        public void Close()
        {
            
            SetWriteMode(false);
            ClearMapSegments();

            if (PlayerPosition != null)
            {
                Destroy(PlayerPosition.gameObject);
                PlayerPosition = null;
            }
            foreach (var marker in MapMarkerPositions)
            {
                Destroy(marker.gameObject);
            }
            MapMarkerPositions.Clear();
            ClearBorderMarkers();

            GameController.Current.GameMode = GameController.GameModes.InGame;
        }
        
        /// <summary>
        /// Moves the scrollable panel back so the camera position is centred, then reassigns
        /// sprites and player and marker positions.
        /// </summary>
        public void CenterMapOnPlayer()
        {
            ResetMapPositionToCameraPosition();
            Refresh();
        }

        public void SetMapModeViewGround(bool refresh)
        {
            SetMapViewMode(MapModes.Ground, refresh);
        }

        public void SetMapModeViewTerrain(bool refresh)
        {
            SetMapViewMode(MapModes.Terrain, refresh);
        }

        
         /// <summary>
         /// Updates the buttons, then tells every grid cell whether it may be written. Whenever
         /// MapWidth is positive, Map must exist.
         /// </summary>
         public void SetWriteMode(bool on)
         {
            SegmentWriteModeEnabled = on;
            RefreshWriteModeButtons();

            for (int x = 0; x < MapWidth; x++)
            {
                for (int y = 0; y < MapHeight; y++)
                {
                    SetWriteModeForMapSegment(x, y);
                }
            }
         }

        /// <summary>
        /// Only a chunk already in the cache is refreshed. Dropping its sprite makes Refresh fetch
        /// the new texture, while chunks never shown are left alone.
        /// </summary>
        public void RefreshMapWithNewMapSegment(ChunkKey chunkKey)
        {
            if (SegmentCache.ContainsKey(chunkKey.Key))
            {
                SegmentCache.Remove(chunkKey.Key);
                Refresh();
            }
        }

        /// <summary>
        /// Maps each grid cell to a chunk, assigns its sprite from the cache or from MapController,
        /// and then places the player arrow and the world marker images in map coordinates.
        /// </summary>
        public void Refresh()
        {

            Vector2 offset = GetMapOffset();
            Vector2 scale = GetMapSegmentScale();

            for (int x = 0; x < MapWidth; x++)
            {
                for (int y = 0; y < MapHeight; y++)
                {

                    // Column 0 sits one segment left of the grid origin (see CreateMap), hence the
                    // extra -1. For example, with offset.x = -3, cell 0 shows chunk 0 + 3 - 1 = 2.
                    int globalX = x - (int)offset.x - 1;
                    int globalY = y - (int)offset.y - 1;

                    // The map is flat, so the chunk's y is always 0 and the grid's y becomes the
                    // chunk's z.
                    ChunkKey chunkKey = new ChunkKey(globalX, 0, globalY);

                    // SetWriteModeForMapSegment rebuilds the ChunkKey from this name, so the cell
                    // must be renamed before it is called.
                    Map[x][y].name = chunkKey.Key;

                    if (!SegmentCache.ContainsKey(chunkKey.Key))
                    {

                        Texture2D segment = MapController.Current.GetMapSegment(chunkKey, MapMode == MapModes.Ground);

                        Sprite sprite = UnknownMapSegment.sprite;
                        if (segment != null)
                        {
                            // Takes a SegmentDimentions-sized region of the texture. The pivot is
                            // the cell's current sprite pivot normalised by its size, so the new
                            // sprite lines up like the placeholder did.
                            sprite = Sprite.Create(segment, new Rect(0, 0, SegmentDimentions.x, SegmentDimentions.y), new Vector2(Map[x][y].sprite.pivot.x / Map[x][y].sprite.rect.width, Map[x][y].sprite.pivot.y / Map[x][y].sprite.rect.height));
                        }

                        SegmentCache.Add(chunkKey.Key, sprite);
                    }

                    Map[x][y].sprite = SegmentCache[chunkKey.Key];
                    Map[x][y].GetComponent<MapSegmentController>().ChunkKey = chunkKey;

                    SetWriteModeForMapSegment(x, y);

                    if (VillageController.ShouldBuildVillage(new ChunkKey(globalX, 0, globalY), -1))
                    {
                        // Placed in scrollable-panel coordinates at chunk index times segment
                        // size. Refresh only moves and shows it here, and never hides it.
                        VillageSegment.transform.localPosition = new Vector3(globalX * SegmentDimentions.x, globalY * SegmentDimentions.y, 1f);
                        VillageSegment.gameObject.SetActive(true);
                        VillageSegment.name = string.Format("Village: {0}", chunkKey.Key);
                    }
                }
            }

            if (PlayerPosition == null)
            {
                PlayerPosition = Instantiate<Image>(PlayerPositionPrefab, Vector3.zero, Quaternion.identity);
                PlayerPosition.transform.SetParent(panelScrollable.transform);
            }

            // Adds the world offset Chunk.ChunkSizeX * VisibleRange / 2 to the camera position,
            // then multiplies by the map scale. With a scale of 16 and a 32-unit offset, a camera
            // at x = 0 lands at 512 map pixels.
            PlayerPosition.transform.localPosition = new Vector3((CameraController.Current.transform.position.x + Chunk.ChunkSizeX * WorldController.Current.VisibleRange / 2) * scale.x, (CameraController.Current.transform.position.z + Chunk.ChunkSizeZ * WorldController.Current.VisibleRange / 2) * scale.y, 1f);

            // Unity's yaw turns clockwise when seen from above, while a positive z rotation turns
            // a UI image counterclockwise, so the yaw is negated (as 360 minus it).
            float zRot = 360 - CameraController.Current.transform.rotation.eulerAngles.y;
            PlayerPosition.transform.rotation = Quaternion.Euler(0f, 0f, zRot);

            Dictionary<Vector3, Color> markerPositions = MapMarker.GetMapMarkerPositionsInWorldSpace();
            // Marker images are created, one for every world marker, only when their count differs
            // from the world markers. Otherwise existing images keep their position and colour.
            if (MapMarkerPositions.Count != markerPositions.Count)
            {
                foreach (var markerPos in markerPositions)
                {
                    Image marker = Instantiate<Image>(MapMarkerPositionPrefab, Vector3.zero, Quaternion.identity);
                    marker.transform.SetParent(panelScrollable.transform);
                    marker.transform.localPosition = new Vector3((markerPos.Key.x + Chunk.ChunkSizeX * WorldController.Current.VisibleRange / 2) * scale.x, (markerPos.Key.z + Chunk.ChunkSizeZ * WorldController.Current.VisibleRange / 2) * scale.y, 1f);
                    // The marker's colour is used with its alpha forced to fully opaque.
                    marker.color = new Color(markerPos.Value.r, markerPos.Value.g, markerPos.Value.b, 1f);

                    MapMarkerPositions.Add(marker);
                }
            }

            LastTilePosition = offset;
        }

        /// <summary>
        /// Does nothing while write mode is off, since the count text is hidden then.
        /// </summary>
        public void UpdateAmountOfMapPaper()
        {
            if (SegmentWriteModeEnabled)
            {
                textMapPaperAmount.text = Inventory.Inventory.Current.GetItemAmount(InventoryItemTypes.Item, this.MapPaperItemName).ToString();
            }
        }

        /// <summary>
        /// Shows only the button that switches to the other state, and shows the paper count only
        /// in write mode.
        /// </summary>
        private void RefreshWriteModeButtons()
        {
            buttonSetWriteModeOff.gameObject.SetActive(SegmentWriteModeEnabled);
            buttonSetWriteModeOn.gameObject.SetActive(!SegmentWriteModeEnabled);
            imageMapPaperCount.gameObject.SetActive(SegmentWriteModeEnabled);
            textMapPaperAmount.gameObject.SetActive(SegmentWriteModeEnabled);

            UpdateAmountOfMapPaper();
        }

        /// <summary>
        /// Depends on Refresh having named the cell after its chunk key. A cell is writable only if
        /// MapController reports it can generate that segment in the current mode.
        /// </summary>
        private void SetWriteModeForMapSegment(int x, int y)
        {
            bool isGround = MapMode == MapModes.Ground;
            bool canAlter = MapController.Current.CanGenerateMapSegment(new ChunkKey(Map[x][y].name), isGround);

            Map[x][y].GetComponent<MapSegmentController>().EnableMapSegmentWriting(SegmentWriteModeEnabled, canAlter);
        }

        private void ClearBorderMarkers()
        {
            if (PlayerBorderMarker != null)
            {
                Destroy(PlayerBorderMarker.gameObject);
                PlayerBorderMarker = null;
            }

            foreach (var marker in VillageBorderMarkers)
            {
                Destroy(marker.gameObject);
            }
            VillageBorderMarkers.Clear();

            foreach (var marker in MapMarkerBorderMarkers)
            {
                Destroy(marker.gameObject);
            }
            MapMarkerBorderMarkers.Clear();
        }

        /// <summary>
        /// Relies on VillageSegment from CreateMap and PlayerPosition from Refresh both existing.
        /// </summary>
        private void RefreshBorderMarkers()
        {
            RefreshVillageBorderMarkers();
            RefreshMapMarkerBorderMarkers();
            RefreshPlayerBorderMarker();
        }

        /// <summary>
        /// Indexes MapMarkerPositions by the same counter as the world markers, so it relies on the
        /// images made in Refresh following the same dictionary order and covering every world
        /// marker.
        /// </summary>
        private void RefreshMapMarkerBorderMarkers()
        {
            // Biome size in map pixels, whole segments times segment size. Half of the larger side
            // is the distance over which edge markers shrink.
            float width = WorldController.Current.BiomeWidth * SegmentDimentions.x;
            float height = WorldController.Current.BiomeHeight * SegmentDimentions.y;

            Vector2 scale = GetMapSegmentScale();
            Rect baseRect = new Rect(0, 0, scale.x, scale.y);

            Dictionary<Vector3, Color> markerPositions = MapMarker.GetMapMarkerPositionsInWorldSpace();
            if (MapMarkerBorderMarkers.Count != markerPositions.Count)
            {
                for (int x = 0; x < markerPositions.Count; x++)
                {
                    Image marker = Instantiate<Image>(MapMarkerMarkerPrefab, new Vector3(), Quaternion.identity);
                    marker.transform.SetParent(panelContent.transform);
                    marker.gameObject.SetActive(false);
                    marker.color = MapMarkerPositions[x].color;
                    MapMarkerBorderMarkers.Add(marker);
                }
            }

            int counter = 0;
            foreach (var markerPos in markerPositions.Keys)
            {
                UpdateBorderMarker(MapMarkerPositions[counter].transform.position,
                                    MapMarkerPositions[counter].GetComponent<RectTransform>().rect,
                                    MapMarkerBorderMarkers[counter].gameObject,
                                    true,
                                    Math.Max(width, height) * 0.5f);
                counter++;
            }          
        }

        private void RefreshVillageBorderMarkers()
        {
            // The village position plus six copies shifted by one biome width and/or height:
            // right, up, up-right, left, down and down-left. The offsets list must hold this many
            // entries.
            int numberOfMarkers = 7;

            float width = WorldController.Current.BiomeWidth * SegmentDimentions.x;
            float height = WorldController.Current.BiomeHeight * SegmentDimentions.y;

            List<Vector3> offsetPositions = new List<Vector3>() {
                new Vector3(0f,0f),
                new Vector3(width, 0f),
                new Vector3(0f, height),
                new Vector3(width, height),
                new Vector3(-width, 0f),
                new Vector3(0f, -height),
                new Vector3(-width, -height)
            };
            

            if (VillageBorderMarkers.Count != numberOfMarkers)
            {
                for (int x = 0; x < numberOfMarkers; x++)
                {
                    Image marker = Instantiate<Image>(VillageBorderMarkerPrefab, new Vector3(), Quaternion.identity);
                    marker.transform.SetParent(panelContent.transform);
                    marker.gameObject.SetActive(false);
                    VillageBorderMarkers.Add(marker);
                }
            }

            for (int x = 0; x < numberOfMarkers; x++)
            {
                UpdateBorderMarker(VillageSegment.transform.position + offsetPositions[x],
                                    VillageSegment.GetComponent<RectTransform>().rect,
                                    VillageBorderMarkers[x].gameObject,
                                    true,
                                    Math.Max(width, height) * 0.5f);
            }
        }

        private void RefreshPlayerBorderMarker()
        {
            if (PlayerBorderMarker == null)
            {
                PlayerBorderMarker = Instantiate<Image>(PlayerBorderMarkerPrefab, new Vector3(), Quaternion.identity);
                PlayerBorderMarker.transform.SetParent(panelContent.transform);
                PlayerBorderMarker.gameObject.SetActive(false);
            }

            // The biome width in half segments equals half the biome size, so this scale distance
            // matches the one used for the other markers.
            float width = WorldController.Current.BiomeWidth * SegmentDimentionsHalf.x;
            float height = WorldController.Current.BiomeHeight * SegmentDimentionsHalf.y;

            UpdateBorderMarker(PlayerPosition.transform.position, 
                                PlayerPosition.GetComponent<RectTransform>().rect, 
                                PlayerBorderMarker.gameObject, 
                                true,
                                Math.Max(width, height));
        }

        /// <summary>
        /// Shows the marker only when the object's rect, placed at its position, lies outside the
        /// viewport. The marker is then pinned to the viewport edge on the line toward the object.
        /// For example, a 800x600 viewport and an object at (1000, 300) give depth 200 and a scaled
        /// rect of (-200, -200, 1200, 1000). The normalised point (1, 0.5) maps to (800, 300),
        /// which becomes local (400, 0), the middle of the right edge.
        /// </summary>
        private void UpdateBorderMarker(Vector3 objectPos, 
                                        Rect objectRect, 
                                        GameObject marker, 
                                        bool scaleMarker = false, 
                                        float scaleDistance = 0f)
        {
            Rect contentRect = panelContent.GetComponent<RectTransform>().rect;
            // Moved to the origin so the viewport rect can be compared against the object's
            // position directly.
            contentRect.x = 0f;
            contentRect.y = 0f;

            objectRect.position = objectPos;

            bool markerPosShouldBeActive = !contentRect.Overlaps(objectRect);
            marker.SetActive(markerPosShouldBeActive);
            if (markerPosShouldBeActive)
            {
                Vector3 halfScreenSize = new Vector3(contentRect.width / 2f, 0f, contentRect.height / 2f);

                Rect scaledRect = ScaleRect(contentRect, objectPos);
                Vector2 normalizedPos = Rect.PointToNormalized(scaledRect, objectPos);

                // Subtracting half the size turns rect coordinates into offsets from the viewport
                // centre.
                marker.transform.localPosition = Rect.NormalizedToPoint(contentRect, normalizedPos) - new Vector2(halfScreenSize.x, halfScreenSize.z);

                if (scaleMarker)
                {
                    // The scale falls linearly from 1 at zero distance to a floor of 0.2 at
                    // scaleDistance and beyond. With scaleDistance 100 and distance 50, the scale
                    // is 0.5.
                    float distance = (objectPos - marker.transform.position).magnitude;
                    float dependentScale = 1f;
                    float maxScale = 0.2f;

                    if (distance > scaleDistance)
                    {
                        dependentScale = maxScale;
                    }
                    else
                    {
                        dependentScale = Math.Max(1f - (distance / scaleDistance), maxScale);
                    }


                    marker.transform.localScale = new Vector3(dependentScale, dependentScale);
                }

            }
        }

        /// <summary>
        /// Grows the rect equally on every side by the furthest distance v lies outside it, so v
        /// ends up on its border. A point already inside returns the rect unchanged.
        /// </summary>
        private Rect ScaleRect(Rect r, Vector2 v)
        {
            float maxDepth = 0f;
            if (v.x < r.x)
            {
                maxDepth = Math.Max(maxDepth, Math.Abs(r.x - v.x));
            }
            if (v.x > r.x + r.width)
            {
                maxDepth = Math.Max(maxDepth, Math.Abs(v.x - (r.x + r.width)));
            }
            if (v.y < r.y)
            {
                maxDepth = Math.Max(maxDepth, Math.Abs(r.y - v.y));
            }
            if (v.y > r.y + r.height)
            {
                maxDepth = Math.Max(maxDepth, Math.Abs(v.y - (r.y + r.height)));
            }

            if (maxDepth > 0)
            {
                r.x -= maxDepth;
                r.width += maxDepth * 2;
                r.y -= maxDepth;
                r.height += maxDepth * 2;
            }

            return r;
        }

        /// <summary>
        /// C#'s % keeps the sign of the dividend, so negative remainders are shifted up. For
        /// example, x = -300 with a 256 segment gives -44, then 212, which keeps the grid within
        /// one segment of the origin.
        /// </summary>
        private void AlignMapToScrollPosition()
        {
            Vector3 segmentPosition = panelScrollable.transform.position;
            segmentPosition.x = segmentPosition.x % SegmentDimentions.x;
            segmentPosition.y = segmentPosition.y % SegmentDimentions.y;
            if (segmentPosition.x < 0)
            {
                segmentPosition.x += SegmentDimentions.x;
            }
            if (segmentPosition.y < 0)
            {
                segmentPosition.y += SegmentDimentions.y;
            }

            panelMapSegments.transform.position = segmentPosition;

        }

        /// <summary>
        /// Only builds what is missing, so it is a no-op when the grid and village image already
        /// exist.
        /// </summary>
        private void CreateMap()
        {
            //Construct Village Segment.
            if (VillageSegment == null)
            {
                VillageSegment = Instantiate<Image>(VillageSegmentPrefab, new Vector3(), Quaternion.identity);
                VillageSegment.transform.SetParent(panelScrollable.transform);
                VillageSegment.gameObject.SetActive(false);
            }

            if (Map == null)
            {
                if (MapWidth == -1)
                {
                    // Leaves spare columns and rows for scrolling. A 1920-pixel screen with
                    // 256-pixel segments gives 7 + 3 = 10 columns.
                    MapWidth = (int)(Screen.width / SegmentDimentions.x) + 3;
                }
                if (MapHeight == -1)
                {
                    MapHeight = (int)(Screen.height / SegmentDimentions.y) + 2;
                }


                Map = new Image[MapWidth][];
                for (int x = 0; x < MapWidth; x++)
                {
                    Map[x] = new Image[MapHeight];
                    for (int y = 0; y < MapHeight; y++)
                    {
                        Image segment = Instantiate<Image>(UnknownMapSegment, new Vector3(), Quaternion.identity);
                        segment.transform.SetParent(panelMapSegments.transform);
                        // Starts at -1 so one spare column and row lie left of and below the
                        // origin, matching the -1 in Refresh.
                        Vector3 segmentPosition = new Vector3((x - 1) * SegmentDimentions.x, (y - 1) * SegmentDimentions.y);
                        segment.transform.localPosition = segmentPosition;

                        Map[x][y] = segment;
                    }
                }
            }
        }

        /// <summary>
        /// The buttons are always updated, showing the button for the other mode. When refresh is
        /// false, only the stored mode changes, and it takes effect on the next fetch and write
        /// check.
        /// </summary>
        private void SetMapViewMode(MapModes mode, bool refresh)
        {
            buttonMapModeGround.gameObject.SetActive(!(mode == MapModes.Ground));
            buttonMapModeTerrain.gameObject.SetActive(!(mode == MapModes.Terrain));

            if (MapMode == mode)
            {
                return;
            }

            MapMode = mode;

            if (refresh)
            {
                // Rebuilds the whole grid, which empties the sprite cache so segments are fetched
                // again for the new mode.
                SetWriteMode(false);
                ClearMapSegments();
                CreateMap();
                Refresh();
            }
        }

        private void ResetMapPositionToCameraPosition()
        {
            Vector2 scale = GetMapSegmentScale();

            //find scale center.
            Rect screensize = panelScrollable.GetComponent<RectTransform>().rect;

            float screenWidth = screensize.width;
            float screenHeight = screensize.height;

            // Uses the same world-to-map formula as the player arrow in Refresh, negated and
            // shifted by half the panel size, so the camera's point lands at the panel centre.
            Vector3 scrollablePos = new Vector3(-(CameraController.Current.transform.position.x + Chunk.ChunkSizeX * WorldController.Current.VisibleRange / 2) * scale.x + screenWidth / 2,
                                                -(CameraController.Current.transform.position.z + Chunk.ChunkSizeZ * WorldController.Current.VisibleRange / 2) * scale.y + screenHeight / 2,
                                                1f);
            panelScrollable.transform.position = scrollablePos;
        }

        /// <summary>
        /// Map pixels per world unit on each axis. For example, a 256-pixel segment over a 16-unit
        /// chunk gives 16.
        /// </summary>
        private Vector2 GetMapSegmentScale()
        {
            return new Vector2
            {
                x = SegmentDimentions.x / Chunk.ChunkSizeX,
                y = SegmentDimentions.y / Chunk.ChunkSizeZ
            };
        }

        /// <summary>
        /// Destroys the cells and the village image, then empties the cache and unloads unused
        /// assets so the sprites created in Refresh can be released. MapWidth and MapHeight are
        /// kept.
        /// </summary>
        private void ClearMapSegments()
        {
            if (Map != null)
            {

                for (int x = 0; x < MapWidth; x++)
                {
                    for (int y = 0; y < MapHeight; y++)
                    {
                        Destroy(Map[x][y].gameObject);
                    }
                }
                Map = null;

                SegmentCache.Clear();
                Resources.UnloadUnusedAssets();
            }
            if (VillageSegment != null)
            {
                Destroy(VillageSegment.gameObject);
                VillageSegment = null;
            }
        }

        /// <summary>
        /// Whole segments the scrollable panel is displaced by, found by integer truncation with a
        /// decrement for negative positions. For example, -600 with 256 gives -2, then -3, and -512
        /// gives -2, then -3.
        /// </summary>
        private Vector2 GetMapOffset()
        {
            Rect screen = panelScrollable.GetComponent<RectTransform>().rect;


            float screenWidth = screen.width;
            float screenHeight = screen.height;

            float halfScreenWidth = screenWidth / 2;
            float halfScreenHeight = screenHeight / 2;

            Vector3 positionOffset = panelScrollable.transform.position;

            float xOffset = ((int)positionOffset.x / (int)SegmentDimentions.x);
            float yOffset = ((int)positionOffset.y / (int)SegmentDimentions.y);

            if (positionOffset.x < 0)
            {
                xOffset--;
            }
            if (positionOffset.y < 0)
            {
                yOffset--;
            }

            return new Vector2(xOffset, yOffset);
        }
	}
}
