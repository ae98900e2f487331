/*
 * Describes one placeable terrain item and prepares its render data. Setup copies the attached
 * model's mesh into ChunkMeshData, scaling and offsetting each vertex by the model's transform,
 * and then has the pattern compute its UVs. HasModel and HasPattern gate the two steps, so an item
 * with neither keeps an empty ChunkMeshData. Setup must run before ChunkMeshData is read; calling
 * it again clears and refills the lists rather than appending to them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JalleNor.PixCraft.World.TerrainItems
{
    [System.Serializable]
    public class TerrainItem
    {
        public string Name;
        public TerrainItemTypes TerrainItemType;
        public Sprite Thumbnail;
        public GameObject Model;
        public bool HasModel;
        public TerrainItemCategories TerrainItemCategory;
        public bool IsLightEmitting;
        public byte LightRadius = 5;
        public Color LightColor = Color.white;
        public TerrainItemPattern Pattern;
        public bool IsUserBuildable = true;

        private ChunkMeshData _chunkMeshData = new ChunkMeshData();

        public ChunkMeshData ChunkMeshData
        {
            get
            {
                return _chunkMeshData;
            }
            set
            {
                _chunkMeshData = value;
            }
        }

        public bool HasPattern
        {
            get
            {
                // True only when a pattern is assigned and it has at least one item. An empty
                // pattern is treated like no pattern, so SetupUVs skips it.
                return Pattern != null && Pattern.Items.Count > 0;
            }
        }

        public void Setup(int textureWidthInTiles,
                          int textureHeightInTiles)
        {
            ExtractModelData();
            SetupUVs(textureWidthInTiles, textureHeightInTiles);
        }

        private void SetupUVs(int textureWidthInTiles,
                              int textureHeightInTiles)
        {
            if (!HasPattern)
            {
                return;
            }

            Pattern.SetupUVs(textureWidthInTiles, textureHeightInTiles);
        }

        private void ExtractModelData()
        {
            if (!HasModel)
            {
                return;
            }
            
            // When HasModel is true, Model must be assigned and carry a MeshFilter, because
            // neither is checked before use.
            MeshFilter meshFilter = Model.GetComponent<MeshFilter>();
            Mesh mesh = meshFilter.sharedMesh;
            Vector3 modelPosition = Model.transform.position;
            Vector3 modelScale = Model.transform.localScale;
            ChunkMeshData.Verts.Clear();

            foreach(Vector3 v in mesh.vertices)
            {
                // Applies only the model's local scale and position, not its rotation. For
                // example, a vertex (1, 0, 0) with scale (2, 2, 2) at position (0, 1, 0) becomes
                // (2, 1, 0).
                Vector3 scaledAndPositionedVert = new Vector3(v.x * modelScale.x + modelPosition.x, v.y * modelScale.y + modelPosition.y, v.z * modelScale.z + modelPosition.z);
                ChunkMeshData.Verts.Add(scaledAndPositionedVert);
            }
            
            ChunkMeshData.UVs.Clear();
            // UVs and triangle indexes are copied unchanged, so they stay aligned with the vertex
            // order just written to Verts.
            ChunkMeshData.UVs.AddRange(mesh.uv);
            ChunkMeshData.Indexes.Clear();
            ChunkMeshData.Indexes.AddRange(mesh.triangles);
        }
    }
}
