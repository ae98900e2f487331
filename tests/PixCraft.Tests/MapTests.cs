/*
 * Checks the map panel: opening it around the player, scrolling by drag, recentring, ground mode,
 * writing segments with Map Paper, and map markers with their colours, saved file and recall.
 * Start loads a world new with seed 12345 unless an existing data path is given to reload it, then
 * presses through the text panel. The panel's grid of segment images is flattened for lookups by
 * name or by screen point, and PlayerChunk finds the loaded chunk under the camera. PlaceMarker
 * adds a marker directly to that chunk and Aim points the camera down at it, so buttonUseItem
 * afterwards acts on that marker.
 */
using System.IO;
using System.Linq;
using JalleNor.PixCraft.Controllers;
using JalleNor.PixCraft.Inventory;
using JalleNor.PixCraft.Items;
using JalleNor.PixCraft.Items.Mapping;
using JalleNor.PixCraft.Mapping;
using JalleNor.PixCraft.UI;
using JalleNor.PixCraft.World;
using JalleNor.PixCraft.World.Villages;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace PixCraft.Tests;

public class MapTests
{
    /// <summary>
    /// The colour every freshly placed marker has in these tests.
    /// </summary>
    private static readonly Color Magenta = new(1, 0, 1, 1);
    /// <summary>
    /// Where the player arrow sits while the map is centred on the player.
    /// </summary>
    private static readonly Vector2 Centre = new(640, 360);
    private static PanelMap Map => PanelMap.Current;
    private static Vector3 Arrow => Map.PlayerPosition.transform.position;
    private static Sprite Unknown => Map.UnknownMapSegment.sprite;
    private static int Paper => Amount("Map Paper");
    private static int Amount(string item) => Inventory.Current.GetItemAmount(InventoryItemTypes.Item, item);
    private static void Give(int n) => Inventory.Current.IncreaseItemAmount(InventoryItemTypes.Item, "Map Paper", n);
    /// <summary>
    /// The whole marker file, trimmed; empty when no marker is saved. Each marker's colour ends its
    /// entry as r:g:b:a, so red ends in ";1:0:0:1".
    /// </summary>
    private static string Markers => File.ReadAllText(Path.Combine(NewWorldManager.WorldDataPath, "mapmarkers.dat")).Trim();
    private static bool Picker => LevelCanvasController.Current.panelColorPicker.gameObject.activeSelf;

    private static Play Start(string world, string data = null)
    {
        // A data path with no seed reloads that folder's world as saved instead of setting up a
        // new one.
        var play = new Play(world, data, data == null ? 12345 : null).Run("world " + world, "wait");
        // Presses buttonNext while the text panel stays active, at most 30 times.
        for (int i = 0; i < 30 && LevelCanvasController.Current.panelText.gameObject.activeSelf; i++)
            play.Run("press buttonNext");
        return play;
    }

    private static Image[] Segments => Map.Map.SelectMany(c => c).ToArray();
    private static Image Segment(string key) => Segments.Single(s => s.name == key);
    /// <summary>
    /// Picks the segment whose position lies below and left of p by less than 256 on each axis;
    /// Single throws unless exactly one segment qualifies. For example, a segment at (512, 256)
    /// contains the point (640, 360).
    /// </summary>
    private static Image SegmentAt(Vector3 p) => Segments.Single(s => p - s.transform.position is var d && d.x >= 0 && d.x < 256 && d.y >= 0 && d.y < 256);

    /// <summary>
    /// Returns the key string of the chunk whose world origin lies within one chunk width below the
    /// camera on x and z; segments are named by this string.
    /// </summary>
    private static string PlayerChunk() => WorldController.Current.Chunks.Values.Single(c => c != null
        && Camera.main.transform.position - c.LocalPositionToWorldPosition(Vector3.zero) is var d && d.x >= 0 && d.x < Chunk.ChunkSizeX && d.z >= 0 && d.z < Chunk.ChunkSizeZ).Key.Key;

    // Places a marker as buttonPlaceBlock does after its aim; aims at it.
    private static MapMarker PlaceMarker(Play play, int x)
    {
        var chunk = WorldController.Current.Chunks[PlayerChunk()];
        // Walks down column (x, 8) from the top past empty blocks; if the first solid block is not
        // Ground, it tries the next column instead.
        int y = Chunk.ChunkSizeY - 1;
        while (chunk.GetBlockAt(x, y, 8).BlockType == BlockTypes.Empty) y--;
        if (chunk.GetBlockAt(x, y, 8).BlockType != BlockTypes.Ground) return PlaceMarker(play, x + 1);
        // The marker sits one block above that ground, in chunk-local coordinates, and is found
        // again by that position.
        var at = new Vector3(x, y + 1, 8);
        chunk.AddActivatableObjectAt(ItemsController.Current.GetItem("Map Marker"), at);
        return Aim(play, Object.FindObjectsOfType<MapMarker>().Single(m => m.PositionInChunk == at));
    }

    private static MapMarker Aim(Play play, MapMarker marker)
    {
        CameraController.Current.SetIsFlying(true);
        // The camera is set 3 above the marker, a quarter block off on x and z, pitched 89.9
        // degrees so it looks almost straight down; two frames let the targeting update.
        Camera.main.transform.position = marker.transform.position + new Vector3(0.25f, 3, 0.25f);
        Camera.main.transform.localEulerAngles = new Vector3(89.9f, 0, 0);
        play.Run("frames 2");
        return marker;
    }

    // Open the map around the player, scroll, centre, ground view, close.
    [Fact]
    public void MapShowsTheGridAroundThePlayerScrollsAndCloses()
    {
        var play = Start("Atlas").Run("press buttonMap", "frames 1");
        Assert.Equal(Centre, (Vector2)Arrow);
        // On opening, the arrow is at Centre and inside the segment named after the player's
        // chunk.
        Assert.Equal(PlayerChunk(), SegmentAt(Arrow).name);
        // The village marker is shown exactly when some shown segment is a chunk that should get a
        // village.
        Assert.Equal(Segments.Any(s => VillageController.ShouldBuildVillage(new ChunkKey(s.name))), Map.VillageSegment.gameObject.activeSelf);

        var target = SegmentAt(new Vector3(1152, 616));
        var moved = (Vector2)target.transform.position;
        play.Run("drag panelContent " + target.name, "frames 1");
        // Dragging onto a segment shifts the arrow by that segment's former position. For example,
        // a target at (512, 256) moves the arrow to (1152, 616).
        Assert.Equal(Centre + moved, (Vector2)Arrow);
        Assert.True(Map.PlayerBorderMarker.gameObject.activeSelf);

        play.Run("press buttonCenter", "frames 1");
        Assert.Equal(Centre, (Vector2)Arrow);
        Assert.False(Map.PlayerBorderMarker.gameObject.activeSelf);
        foreach (var at in new[] { Centre + new Vector2(64, 0), Centre + new Vector2(128, 0) })
            Map.panelContent.GetComponent<UnityEngine.EventSystems.IDragHandler>().OnDrag(new() { position = at, delta = new Vector2(64, 0) });
        play.Run("frames 1");
        Assert.Equal(Centre + new Vector2(128, 0), (Vector2)Arrow);

        play.Run("press buttonMapModeGround");
        Assert.Equal(PanelMap.MapModes.Ground, Map.MapMode);
        // Ground mode hides its own button.
        Assert.False(Map.buttonMapModeGround.gameObject.activeSelf);

        play.Run("press panelMap/buttonClose");
        Assert.False(Map.gameObject.activeInHierarchy);
        Assert.Empty(Engine.Errors);
    }

    // In write mode a press on the player's segment spends a Map Paper and maps it; kept across a restart.
    [Fact]
    public void WritingASegmentSpendsMapPaperAndIsKeptAcrossARestart()
    {
        var play = Start("Paper");
        Give(2);
        string chunk = PlayerChunk();
        play.Run("press buttonMap", "press buttonSetWriteModeOn", "press panelMapSegments/" + chunk);
        Assert.Equal(1, Paper);
        // With two papers given, writing the player's segment leaves 1, the counter shows it, and
        // the segment no longer uses the unknown sprite.
        Assert.Equal("1", Map.textMapPaperAmount.text);
        Assert.NotSame(Unknown, SegmentAt(Arrow).sprite);

        // The reload uses the same data folder without a seed; the written segment keeps its
        // sprite.
        Start("Paper", play.DataPath).Run("press buttonMap");
        Assert.NotSame(Unknown, Segment(chunk).sprite);
    }

    // A placed marker is in the file and on the map; OK recolours it, kept on reload; recall takes it back.
    [Fact]
    public void MapMarkerIsShownRecolouredReloadedAndRecalled()
    {
        var play = Start("Marks");
        var marker = PlaceMarker(play, 8);
        play.Run("press buttonMap");
        Assert.Equal(Magenta, Assert.Single(Map.MapMarkerPositions).color);
        play.Run("press panelMap/buttonClose", "frames 2", "press buttonUseItem");
        // Closing the map and using the aimed marker opens the colour picker; sliders 255, 0, 0
        // and OK make it red.
        play.Run("slide sliderRed 255", "slide sliderGreen 0", "slide sliderBlue 0", "press buttonOK");
        Assert.False(Picker);
        Assert.Equal(Color.red, marker.Color);
        // The colour is saved to the file right away, as red's components.
        Assert.EndsWith(";1:0:0:1", Markers);

        play.Run("press buttonMenu", "press buttonSaveAndExit");
        play.Game.FramesUntil(() => Engine.ActiveScene == "WorldManager");
        play = Start("Marks", play.DataPath);
        // After the reload, the single marker is found again and re-aimed, since the camera no
        // longer points at it.
        marker = Aim(play, Object.FindObjectsOfType<MapMarker>().Single());
        Assert.Equal(Color.red, marker.Color);
        play.Run("press buttonRecallItem");
        // The recall empties the marker file and returns one marker to the bag.
        Assert.Equal("", Markers);
        Assert.Equal(1, Amount("Map Marker"));
        Assert.Empty(Engine.Errors);
    }

    // Rules of writing: a mapped segment, or no Map Paper left, leave paper and map as they were.
    [Fact]
    public void OnlyAnUnmappedLoadedSegmentWithPaperLeftIsWritten()
    {
        var play = Start("Rules");
        Give(2);
        var key = new ChunkKey(PlayerChunk());
        // The second press on an already written segment spends nothing, so 1 paper is left.
        play.Run("press buttonMap", "press buttonSetWriteModeOn", "press panelMapSegments/" + key.Key, "press panelMapSegments/" + key.Key);
        Assert.Equal(1, Paper);
        // Segment keys take the form x:0:z; these are the player's neighbours along x.
        string right = $"{key.X + 1}:0:{key.Z}", left = $"{key.X - 1}:0:{key.Z}";
        play.Run("press panelMapSegments/" + right, "press panelMapSegments/" + left);
        Assert.NotSame(Unknown, Segment(right).sprite);
        // Writing the right neighbour spends the last paper, so the press on the left neighbour
        // leaves it unknown.
        Assert.Same(Unknown, Segment(left).sprite);
        Assert.Empty(Engine.Errors);
    }

    // Rules of markers: two markers keep their own colours; Cancel in the colour picker keeps the old colour.
    [Fact]
    public void TwoMarkersKeepTheirColoursAndCancelKeepsTheOldOne()
    {
        var play = Start("Pair");
        var first = PlaceMarker(play, 4);
        // The second marker is placed last, so it is the one aimed at.
        var second = PlaceMarker(play, 12);
        string before = Markers;
        play.Run("press buttonUseItem", "slide sliderRed 0", "press buttonCancel");
        Assert.False(Picker);
        Assert.Equal(Magenta, second.Color);
        // Cancel keeps both the marker's colour and the saved file unchanged.
        Assert.Equal(before, Markers);

        play.Run("press buttonUseItem", "slide sliderRed 0", "slide sliderGreen 255", "slide sliderBlue 0", "press buttonOK", "press buttonMap");
        Assert.Equal(Color.green, second.Color);
        Assert.Equal(Magenta, first.Color);
        // Sorted by red, green (0) comes before magenta (1), and only the second marker turned
        // green.
        Assert.Equal(new[] { Color.green, Magenta }, Map.MapMarkerPositions.Select(m => m.color).OrderBy(c => c.r));

        // Two markers on one line at z 1 and 10 keep their own colours across a reload.
        foreach (int z in new[] { 10, 1 })
            WorldController.Current.Chunks[PlayerChunk()].AddActivatableObjectAt(ItemsController.Current.GetItem("Map Marker"), new Vector3(4, Chunk.ChunkSizeY - 2, z));
        Aim(play.Run("press panelMap/buttonClose"), Object.FindObjectsOfType<MapMarker>().Single(m => m.PositionInChunk.z == 1));
        // Recolours the z 1 marker red, then saves and exits.
        play.Run("press buttonUseItem", "slide sliderRed 255", "slide sliderGreen 0", "slide sliderBlue 0", "press buttonOK", "press buttonMenu", "press buttonSaveAndExit");
        play.Game.FramesUntil(() => Engine.ActiveScene == "WorldManager");
        Start("Pair", play.DataPath);
        // After the reload, each colour follows its marker's position, although the z 10 marker
        // was added first.
        Assert.Equal(new[] { Color.red, Magenta }, new[] { 1, 10 }.Select(z => Object.FindObjectsOfType<MapMarker>().Single(m => m.PositionInChunk.z == z).Color));
        Assert.Empty(Engine.Errors);
    }
}
