/*
 * Holds the serialized list of terrain item definitions and exposes the most recently awoken
 * controller through Current. In Start it prepares every item with the texture atlas size in
 * tiles.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JalleNor.PixCraft.World.TerrainItems
{
    public class TerrainItemController : MonoBehaviour
    {
        public static TerrainItemController Current;
        public int TextureWidthInTiles;
        public int TextureHeightInTiles;

        [SerializeField]
        private List<TerrainItem> TerrainItems = new List<TerrainItem>();

        /// <summary>
        /// Linear scan that returns the first item whose type matches. If none matches, it logs an
        /// error and returns null, so callers must handle null.
        /// </summary>
        public TerrainItem GetTerrainItemByType(TerrainItemTypes type)
        {
            TerrainItem terrainItem = null;

            for (int i = 0; i < this.TerrainItems.Count; i++)
            {
                if (this.TerrainItems[i].TerrainItemType == type)
                {
                    terrainItem = this.TerrainItems[i];
                    break;
                }
            }

            if (terrainItem == null)
            {
                Debug.LogErrorFormat("Null TerrainItem for type: '{0}'.", type);
            }

            return terrainItem;
        }

        private void Awake()
        {
            // Awake runs before Start, so Current is set before the items are prepared. Another
            // controller's Awake would replace it.
            Current = this;
        }

        private void Start()
        {
            foreach(TerrainItem terrainItem in TerrainItems)
            {
                terrainItem.Setup(TextureWidthInTiles, TextureHeightInTiles);
            }
        }
    }
}
