/*
 * Serializable data for one part of a terrain item pattern: its X, Y and Z offsets, an all-sides
 * tile index pair, and a list of UVs.
 */
using JalleNor.PixCraft.BlockPack;
using JalleNor.PixCraft.World;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace JalleNor.PixCraft.World.TerrainItems
{
    [Serializable]
    public class TerrainItemPatternItem
    {
        public string Name;
        public int XOffset;
        public int YOffset;
        public int ZOffset;
        public int AllSidesTileIndexX = -1;
        public int AllSidesTileIndexY = -1;
        public List<BlockDetailUV> UVs;
    }
}
