using JalleNor.PixCraft.Inventory;
using JalleNor.PixCraft.Player;
using JalleNor.PixCraft.World;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JalleNor.PixCraft.Mapping
{
    /// <summary>
    /// One segment image of the map panel. In write mode a click on a segment that can be mapped
    /// spends one map paper and maps the segment's chunk.
    /// </summary>
    public class MapSegmentController : MonoBehaviour, IPointerClickHandler
    {
        public Color WritableColor = new Color(1f, 1f, 0.6f, 1f);

        private ChunkKey _chunkKey;
        private bool _isWritable;

        public ChunkKey ChunkKey { get { return _chunkKey; } set { _chunkKey = value; } }

        public bool IsWritable { get { return _isWritable; } private set { _isWritable = value; } }

        /// <summary>
        /// The segment can be written when the map is in write mode and the segment can be altered; it is then tinted.
        /// </summary>
        public void EnableMapSegmentWriting(bool writeMode, bool canAlter)
        {
            // Writable only when both hold; any other case resets the tint to white.
            IsWritable = writeMode && canAlter;
            GetComponent<Image>().color = IsWritable ? WritableColor : Color.white;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            WriteMapSegment();
        }

        /// <summary>
        /// Spends one map paper to map the segment's chunk, then shows the new segment.
        /// </summary>
        public void WriteMapSegment()
        {
            PanelMap panelMap = PanelMap.Current;
            // Paper is checked before mapping but only spent after GenerateMapSegment succeeds, so
            // a failed mapping costs nothing.
            if (!IsWritable || !Inventory.Inventory.Current.CanUseItem(InventoryItemTypes.Item, panelMap.MapPaperItemName, 1))
            {
                return;
            }

            // The ground or terrain file is picked from the panel's current mode.
            if (!MapController.Current.GenerateMapSegment(ChunkKey, panelMap.MapMode == PanelMap.MapModes.Ground))
            {
                return;
            }

            Inventory.Inventory.Current.IncreaseItemAmount(InventoryItemTypes.Item, panelMap.MapPaperItemName, -1);
            // The panel's cache still holds the old sprite for this chunk, so it has to be dropped
            // before the new segment shows.
            panelMap.RefreshMapWithNewMapSegment(ChunkKey);
            panelMap.UpdateAmountOfMapPaper();
            PlayerScopeSoundController.Current.PlayUIMapPaperWrittenSound();
        }
    }
}
