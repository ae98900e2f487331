/*
 * Converts a chunk to and from a compressed binary save file, one zip archive per chunk with a
 * single entry named after the chunk key. Save packs the whole chunk into a fixed-size in-memory
 * buffer: a header (id, version, biome), light sources, placed items, village info, then
 * per-column height bounds and per-block fields. It then writes that buffer into the zip. Load
 * unzips the entry, reads the header and sends the bytes to the reader for that version, from
 * LoadVersion_9 down to LoadVersion_1, each of which walks the same layout with its own index. The
 * writer's field order and the current reader's field order must stay in step, and older readers
 * must not change, or existing save files stop loading.
 */
using System;
using System.IO;
using UnityEngine;
using ICSharpCode.SharpZipLib.Zip;
using JalleNor.PixCraft.BlockPack;
using JalleNor.PixCraft.Items;
using JalleNor.PixCraft.World;
using JalleNor.PixCraft.World.Biomes;
using JalleNor.PixCraft.World.Mining;
using JalleNor.PixCraft.World.TerrainItems;
using JalleNor.PixCraft.World.TypesOfBlocks;
using JalleNor.PixCraft.World.Villages;

namespace JalleNor.PixCraft.World {
    /// <summary>
    /// Provides serialization / deserialization for chunks
    /// </summary>
    public static class ChunkSerializer {

        /// <summary>
        /// The file locker, to lock around file IO.
        /// </summary>
        public static readonly object FileLocker = new object ();

        /// <summary>
        /// The save file ID. Used to detect an old save version
        /// </summary>
        private static long SaveFileId { get { return 725189L; } }

        /// <summary>
        /// The save file version
        /// </summary>
        private static int SaveFileVersion { get { return 9; } }

        /// <summary>
        /// Save the specified chunk to path.
        /// </summary>
        /// <param name="path">Path.</param>
        /// <param name="chunk">Chunk.</param>
        public static void Save (string path, Chunk chunk, VillageSaveData villageSaveData) {

            // Marks the chunk as busy for the whole save; it is cleared again at the end, after
            // the file step has either completed or had its exception logged.
            chunk.IsSaving = true;

            // The village record is dereferenced unconditionally, so callers must pass a non-null
            // one even for chunks outside any village. Only a matching key causes the village id
            // and offset to be written.
            bool isVillageChunk = villageSaveData.Key == chunk.Key;

            // Reserves 16 bytes per light source, although the writer emits three ints (12 bytes)
            // per source plus one shared count int. For example, 3 sources reserve 48 bytes
            // against 4 + 36 = 40 actually written.
            int lightSourceBytes = chunk.LightSources.Count * 4 * 4; //vector3 of x, y, z as 4 bytes each, plus an int for the array index count

            // Item count is read again from the dictionary when writing; the reserved size and the
            // written count come from the same collection at almost the same moment.
            int itemCount = chunk.PlacedItems.Count;

            // for each item we need vector3
            // plus the name,
            // plus the name count
            // plus 8 for maybe 2 doubles worth of data
            int itemBytes = itemCount * (40);

            // bool (for if the chunk is part of a village)
            // int (for the village descriptor id)
            // int (for the village chunk offset)
            int villageBytes = 1 + (isVillageChunk ? (8) : 0);

            // 4 for the int to store the lowest and highest height positions
            // rotation, shape, type, terrain type
            // light level and light level from light
            // block key
            // max moisture, current moisture
            // decals
            // optional block data
            int calcBytes = (Chunk.ChunkSizeX * Chunk.ChunkSizeZ * 4 * 2);
            // Per-block reserve of 12 bytes for the block key, the four one-byte enum fields and
            // the light and moisture bytes, with room to spare.
            calcBytes += (Chunk.ChunkSizeX * Chunk.ChunkSizeY * Chunk.ChunkSizeZ * (4 + 4 + 4));
            // A further 8 bytes per block are reserved for the light and moisture values, on top
            // of the previous line.
            calcBytes += (Chunk.ChunkSizeX * Chunk.ChunkSizeY * Chunk.ChunkSizeZ * (4 + 4));
            // Adds 32 bytes per block for decals and block data. With the column term, each block
            // reserves 52 bytes and each column 8. If a chunk were 16 by 16 by 128, that gives 256
            // × 8 + 32768 × 52 = 1,705,984, doubled to 3,411,968 when the buffer is allocated.
            calcBytes += (Chunk.ChunkSizeX * Chunk.ChunkSizeY * Chunk.ChunkSizeZ * (4 * 8)); //worst case scenario is each face has a decal at 4 bytes, 8 for the block data

            //16 is the long for the file id, the int for the file version and the int for the biome type
            var buffer = new byte[16 + lightSourceBytes + itemBytes + villageBytes + (calcBytes * 2)];

            // A MemoryStream wrapped around an existing array cannot grow. Writing past the end of
            // the buffer throws instead of resizing, so the size estimate above is a hard upper
            // bound on the encoded chunk.
            using (var stream = new MemoryStream(buffer)) {
                using (var writer = new BinaryWriter(stream)) {

                    // Header layout: an 8-byte id, a 4-byte version and a 4-byte biome, 16 bytes
                    // in all. Load checks the id first. If it does not match, Load treats the file
                    // as the headerless version 1 layout.
                    writer.Write(SaveFileId);
                    // The version number chosen here must have a matching branch in Load's
                    // dispatch and a reader whose field order mirrors this method.
                    writer.Write(SaveFileVersion);
                    writer.Write((int)chunk.BiomeType);

                    // A count followed by x, y, z for each source. Each coordinate is cast to int,
                    // so any fractional part of a position is dropped.
                    writer.Write(chunk.LightSources.Count);

                    // Iteration order is whatever the LightSources collection yields; the readers
                    // simply add the positions back in the order read.
                    foreach (var lightSourcePos in chunk.LightSources) {
                        writer.Write((int)lightSourcePos.x);
                        writer.Write((int)lightSourcePos.y);
                        writer.Write((int)lightSourcePos.z);

                    }

                    // Each item record is a length-prefixed string name, three doubles for the
                    // position, then the item's own SaveData output. LoadVersion_9 reads exactly
                    // three doubles after the position, so SaveData must write exactly that much
                    // for the following fields to line up.
                    writer.Write(chunk.PlacedItems.Count);

                    foreach (var kvp in chunk.PlacedItems) {

                        writer.Write(kvp.Value.Name);
                        // Positions come from the dictionary key and are widened to double; the
                        // readers narrow them back to float.
                        writer.Write((double)kvp.Key.x);
                        writer.Write((double)kvp.Key.y);
                        writer.Write((double)kvp.Key.z);

                        kvp.Value.SaveData(writer);
                    }

                    // Written as a single byte; the readers take one byte with
                    // BitConverter.ToBoolean and then read the two ints only when it is true.
                    writer.Write(isVillageChunk);
                    if (isVillageChunk) {
                        // The descriptor id and the pattern starting point are read back as two
                        // 4-byte ints and passed to VillageController.LoadVillageOntoChunk.
                        writer.Write(villageSaveData.DescriptorId);
                        writer.Write(villageSaveData.PatternStartingPointOnChunk);
                    }

                    // The loop order is x, then z, then y. Versions 6 to 9 read in that order,
                    // while versions 1 to 5 use x, y, z, so these loops must not be reordered
                    // without a new version.
                    int x_Length = Chunk.ChunkSizeX;
                    int y_Length = Chunk.ChunkSizeY;
                    int z_Length = Chunk.ChunkSizeZ;

                    for (int x = 0; x < x_Length; x++) {
                        for (int z = 0; z < z_Length; z++) {

                            // Each (x, z) column begins with its lowest and highest Y positions,
                            // two ints, before the column's blocks.
                            writer.Write(chunk.LowestColumnPositions[x][z]);
                            writer.Write(chunk.HighestColumnPositions[x][z]);

                            for (int y = 0; y < y_Length; y++) {

                                //get the light data for better performance
                                // otherwise we could be calling methods and garbage collecting
                                BlockLightData blockLightData = chunk.Blocks [x, y, z].BlockLightData ?? new BlockLightData ();

                                // Per-block order is: 4-byte key, then one byte each for shape,
                                // type, rotation and terrain item type, then light level, light
                                // from light, maximum moisture and moisture. LoadVersion_9 reads
                                // them in exactly this order.
                                writer.Write(chunk.Blocks [x, y, z].BlockKey);
                                writer.Write((byte)chunk.Blocks [x, y, z].BlockShape);
                                writer.Write((byte)chunk.Blocks [x, y, z].BlockType);
                                writer.Write((byte)chunk.Blocks [x, y, z].Rotation.State);
                                writer.Write((byte)chunk.Blocks [x, y, z].TerrainItemType);

                                // LoadVersion_9 reads each of these four values back as a single
                                // byte, so each must encode to one byte here.
                                writer.Write(blockLightData.LightLevel);
                                writer.Write(blockLightData.LightLevelFromLight);
                                writer.Write(chunk.Blocks[x,y,z].MaximumMoistureLevel);
                                writer.Write(chunk.Blocks[x,y,z].MoistureLevel);

                                bool hasDecal = chunk.Blocks[x, y, z].BlockDecalData != null;

                                // its ok to always save it, since we can instantly create a decal block data,
                                // than we can use our add method and have it work the same as always
                                writer.Write((byte)(hasDecal ? 1 : 0));
                                if (hasDecal) {

                                    // The decal count is cast to a byte. Each entry after it is
                                    // three ints: face, tile X and tile Y, which is 12 bytes per
                                    // decorated face.
                                    writer.Write((byte)chunk.Blocks[x, y, z].BlockDecalData.FaceOverrideDetails.Keys.Count);

                                    foreach (CubeFaces face in chunk.Blocks[x, y, z].BlockDecalData.FaceOverrideDetails.Keys) {

                                        BlockDetailUV detailUV = chunk.Blocks[x, y, z].BlockDecalData.FaceOverrideDetails[face];

                                        // The face enum is first narrowed to a byte and then
                                        // stored as a 4-byte int; the reader reverses this by
                                        // reading an int and casting it through byte.
                                        writer.Write((int)(byte)face);
                                        writer.Write(detailUV.TileIndexX);
                                        writer.Write(detailUV.TileIndexY);
                                    }
                                }

                                // Every block ends with block data. That is either the block
                                // type's DataLength values written through WriteSaveData, or a
                                // single int 0 when there is no data. The v9 reader always reads
                                // one int here. It reads three more ints only for terrain items
                                // whose category is Plant, and it uses the int as a mining
                                // material type for mined material.
                                if (chunk.Blocks [x, y, z].MayHaveBlockData) {

                                    //pull the data and save it
                                    IBlockType blockType = chunk.GetBlockData (x, y, z);
                                    // A null block type or a zero DataLength falls to the same
                                    // single zero int, so the reader always finds at least 4 bytes
                                    // at this position.
                                    if (blockType != null && blockType.DataLength > 0) {
                                        for (int i = 0; i < blockType.DataLength; i++) {

                                            blockType.WriteSaveData (i, writer);

                                        }
                                    } else {
                                        //write dummy data
                                        writer.Write (0);
                                    }
                                } else {
                                    //write dummy data
                                    writer.Write (0);
                                }
                            }
                        }
                    }

                }
            }

            try {

                // The file path is built from the save folder and the chunk key; Load uses the
                // same helper so both resolve to the same file.
                string chunkFile = ChunkSerializer.GetChunkSaveFileName(path, chunk.Key.Key);
                // FileMode.Create replaces any existing file for this chunk, so each save rewrites
                // the whole file.
                using (var fileStream = File.Open(chunkFile, FileMode.Create)) {
                    using (var zipOut = new ZipOutputStream(fileStream)) {

                        //Make the compression level fast since we save a lot and the trade off
                        //in file size is worth the extra utilization costs
                        zipOut.SetLevel (1);

                        // The entry name uses the cleaned key. Load looks up the entry by the same
                        // cleaned name, so both must use CleanKeyForZipFile.
                        var entry = new ZipEntry(ChunkSerializer.CleanKeyForZipFile(chunk.Key.Key));
                        // Everything is written as one zip entry holding the whole buffer,
                        // including any unused zero bytes at its end. The readers track their own
                        // index, so trailing bytes are never reached.
                        zipOut.PutNextEntry(entry);

                        using (var writer = new BinaryWriter(zipOut)) {
                            // Writes the entire fixed-size buffer, not just the bytes used. Long
                            // runs of trailing zeros compress well even at the fast level set
                            // above.
                            writer.Write(buffer);
                        }

                        zipOut.Finish();
                    }
                }
            } catch (Exception e) {
                // File errors are logged and swallowed. Save returns normally either way, so a
                // caller cannot tell from the return whether the file was written.
                Debug.LogException(e);
            }

            // Cleared after both success and a caught file error.
            chunk.IsSaving = false;
        }

        /// <summary>
        /// Load the specified path and chunk.
        /// </summary>
        /// <param name="path">Path.</param>
        /// <param name="chunk">Chunk.</param>
        public static bool Load (string path, Chunk chunk) {

            // Resolves the same file name Save produced from the save folder and chunk key.
            string filePath = ChunkSerializer.GetChunkSaveFileName(path, chunk.Key.Key);
            if (!File.Exists(filePath)) {
                // A missing file returns false without logging, and the chunk is left untouched.
                return false;
            }

            try {

                //get the buffer from the zip file
                byte[] buffer = null;
                // The archive is opened by path and only the entry named after the cleaned chunk
                // key is read. Any other entries are ignored.
                using (ZipFile fileZip = new ZipFile(filePath)) {

                    ZipEntry zipEntry = fileZip.GetEntry(ChunkSerializer.CleanKeyForZipFile(chunk.Key.Key));

                    using (var stream = fileZip.GetInputStream(zipEntry)) {
                        // The buffer is sized from the entry's uncompressed size, so it holds the
                        // whole decoded chunk in memory before parsing starts.
                        buffer = new byte[zipEntry.Size];
                        stream.Read(buffer, 0, (int)zipEntry.Size);
                    }
                }

                // One running index is shared by the header parse and passed by value into the
                // chosen reader. Each reader then advances its own copy.
                int index = 0;

                long id = BitConverter.ToInt64(buffer, index);
                index += 8;

                // Files without the expected id are parsed as version 1 from byte 0. That layout
                // has no id, version or biome header, so the index is reset.
                if (id != SaveFileId) {
                    index = 0;
                    LoadVersion_1(chunk, buffer, index);
                } else {

                    // Only reached when the id matched. The version int sits right after the
                    // 8-byte id, and the version reader starts at byte 12.
                    int chunkSaveVersion = BitConverter.ToInt32 (buffer, index);
                    index += 4;

                    // Each saved version has its own reader, newest first. Adding a new format
                    // means adding a branch here and keeping every older reader unchanged.
                    if (chunkSaveVersion == 9) {
                        LoadVersion_9 (chunk, buffer, index);
                    } else if (chunkSaveVersion == 8) {
                        LoadVersion_8 (chunk, buffer, index);
                    } else if (chunkSaveVersion == 7) {
                        LoadVersion_7 (chunk, buffer, index);
                    } else if (chunkSaveVersion == 6) {
                        LoadVersion_6 (chunk, buffer, index);
                    } else if (chunkSaveVersion == 5) {
                        LoadVersion_5 (chunk, buffer, index);
                    } else if (chunkSaveVersion == 4) {
                        LoadVersion_4 (chunk, buffer, index);
                    } else if (chunkSaveVersion == 3) {
                        LoadVersion_3 (chunk, buffer, index);
                    } else if (chunkSaveVersion == 2) {
                        LoadVersion_2 (chunk, buffer, index);
                    } else {
                        // An unknown version number is logged together with the file path, and
                        // Load returns false without touching the chunk.
                        Debug.LogErrorFormat ("Trying to load an unknown version of chunk file: {0} - {1}", chunkSaveVersion, filePath);
                        return false;
                    }
                }
            } catch (Exception e) {
                // Any exception from unzipping or parsing lands here, including reads past the
                // buffer's end. The chunk may already be partly filled when false is returned.
                Debug.LogErrorFormat("Error with: '{0}'", filePath);
                Debug.LogException(e);
                return false;
            }


            // True means a version reader ran to completion without throwing.
            return true;
        }

        /// <summary>
        /// Load the specified chunk, buffer and index.
        /// </summary>
        /// <param name="chunk">Chunk.</param>
        /// <param name="buffer">Buffer.</param>
        /// <param name="index">Index.</param>
        private static void LoadVersion_9 (Chunk chunk, byte[] buffer, int index) {

            // First field after the 12-byte header is the biome, an int cast back to BiomeTypes.
            int biomeType = BitConverter.ToInt32(buffer, index); index += 4;
            chunk.SetBiomeType((BiomeTypes)biomeType);

            // Reads the light source count, then three 4-byte ints per source; the int values
            // become float components of a Vector3.
            int lightSourceCount = BitConverter.ToInt32 (buffer, index);
            index += 4;
            for (int l = 0; l < lightSourceCount; l++) {

                Vector3 lightSourcePos;
                lightSourcePos = new Vector3();

                lightSourcePos.x = BitConverter.ToInt32(buffer, index);
                index += 4;

                lightSourcePos.y = BitConverter.ToInt32(buffer, index);
                index += 4;

                lightSourcePos.z = BitConverter.ToInt32(buffer, index);
                index += 4;

                chunk.LightSources.Add(lightSourcePos);

            }

            //Load the unloaded items into the dictionary
            int itemCount = BitConverter.ToInt32(buffer, index); index += 4;

            // Each item is read as a name, a position and three data values, matching the item
            // record layout that Save writes for version 9.
            for (int k = 0; k < itemCount; k++) {

                string itemName = string.Empty;

                // The string is decoded by a BinaryReader over the rest of the buffer.
                // BinaryReader.ReadString reads a 7-bit encoded length prefix and then the UTF-8
                // bytes.
                using (MemoryStream memStream = new MemoryStream(buffer, index, buffer.Length - index)) {
                    using (BinaryReader reader = new BinaryReader(memStream)) {
                        itemName = reader.ReadString();
                        // The stream's Position after ReadString is exactly the bytes the string
                        // took. For example, a five-character ASCII name uses 1 prefix byte plus 5
                        // bytes, so index advances by 6.
                        index += (int)memStream.Position;

                    }
                }

                Vector3 pos;
                pos = new Vector3();

                UnloadedItemData itemData;
                itemData = new UnloadedItemData();

                // Positions are stored as doubles and narrowed to float, since Vector3 holds
                // floats.
                pos.x = (float)BitConverter.ToDouble(buffer, index); index += 8;
                pos.y = (float)BitConverter.ToDouble(buffer, index); index += 8;
                pos.z = (float)BitConverter.ToDouble(buffer, index); index += 8;

                // The three item data values are read as doubles, passed through float and stored
                // back as doubles, so they keep only float precision.
                itemData.Data = new double[3];
                itemData.Data [0] = (float)BitConverter.ToDouble (buffer, index); index += 8;
                itemData.Data [1] = (float)BitConverter.ToDouble (buffer, index); index += 8;
                itemData.Data [2] = (float)BitConverter.ToDouble (buffer, index); index += 8;
                itemData.Name = itemName;

                // The item goes into the chunk as unloaded data with its name, position and three
                // values; the item itself is not created here.
                chunk.AddUnloadedItem(pos, itemData);

            }

            //check if a village
            bool isVillage = BitConverter.ToBoolean(buffer, index); index += 1;
            // The village id and offset follow only when the flag byte is true. The village is
            // attached before any blocks are read.
            if (isVillage) {
                int vid = BitConverter.ToInt32(buffer, index); index += 4;
                int villageChunkOffset = BitConverter.ToInt32(buffer, index); index += 4;

                //load the village
                VillageController.Current.LoadVillageOntoChunk(chunk, vid, villageChunkOffset);
            }

            // The chunk dimensions come from Chunk's constants, so a file only loads correctly
            // while those sizes match the ones used when it was saved.
            int x_Length = Chunk.ChunkSizeX;
            int y_Length = Chunk.ChunkSizeY;
            int z_Length = Chunk.ChunkSizeZ;

            // Loop order x, z, y mirrors Save: each column's two height ints come first, then that
            // column's blocks from bottom to top.
            for (int x = 0; x < x_Length; x++) {
                for (int z = 0; z < z_Length; z++) {

                    // Column bounds are applied through SetLowestPos and SetHighestPos with the
                    // column's x and z.
                    int lowY = BitConverter.ToInt32 (buffer, index); index += 4;
                    chunk.SetLowestPos (x, lowY, z);

                    int highY = BitConverter.ToInt32 (buffer, index); index += 4;
                    chunk.SetHighestPos (x, highY, z);

                    for (int y = 0; y < y_Length; y++) {

                        // Per-block layout, in order: 4-byte key, then shape, type, rotation and
                        // terrain item type as one byte each.
                        int blockKey = BitConverter.ToInt32 (buffer, index); index += 4;
                        BlockShapes shape = (BlockShapes)(buffer [index]); index += 1;
                        BlockTypes type = (BlockTypes)(buffer [index]); index += 1;

                        BlockRotationStates rotations = (BlockRotationStates)(buffer [index]); index += 1;
                        TerrainItemTypes terrainItemType = (TerrainItemTypes)(buffer [index]); index += 1;

                        // One byte each for the light level and the light-from-light value.
                        byte lightLevel = buffer [index]; index += 1;
                        byte lightLevelFromLight = buffer [index]; index += 1;

                        // Moisture appears in the format from version 8 on. Versions 7 and below
                        // do not have these two bytes.
                        byte maxMoistureLevel = buffer [index]; index += 1;
                        byte moistureLevel = buffer [index]; index += 1;

                        // The decal flag appears in the format only from version 9 on. Only the
                        // value 1 counts as having decals.
                        bool hasDecal = buffer [index] == 1; index += 1;

                        // A decal block gets a new BlockDecalData, replacing whatever it held.
                        // Each listed face is then created or updated and its UVs computed from
                        // the default pack's tile grid.
                        if (hasDecal) {
                             
                            //we need the tile settings, since a decal block data could be added in on the ranged calls
                            int widthInTiles = BlockPackController.Current.Packs [BlockPackController.Current.DefaultBlockKey].WidthInTiles;
                            // Both tile dimensions come from the default block pack, not from the
                            // pack of this block's key.
                            int heightInTiles = BlockPackController.Current.Packs [BlockPackController.Current.DefaultBlockKey].HeightInTiles;

                            chunk.Blocks[x, y, z].BlockDecalData = new BlockDecalData();

                            // The count is one byte, and each entry after it is 12 bytes, so three
                            // decorated faces take 1 + 36 bytes.
                            byte decalCount = buffer[index]; index += 1;

                            for (int d = 0; d < decalCount; d++) {
                                
                                // The face is stored as a 4-byte int and cast through byte back to
                                // CubeFaces, the reverse of Save's (int)(byte) cast.
                                CubeFaces face = (CubeFaces)((byte)BitConverter.ToInt32(buffer, index)); index += 4;

                                int tileX = BitConverter.ToInt32(buffer, index); index += 4;
                                int tileY = BitConverter.ToInt32(buffer, index); index += 4;

                                // A repeated face in the list does not throw: the existing entry
                                // is reused and its tile indices are overwritten by the later
                                // record.
                                if (!chunk.Blocks[x, y, z].BlockDecalData.FaceOverrideDetails.ContainsKey (face)) {
                                    chunk.Blocks[x, y, z].BlockDecalData.FaceOverrideDetails.Add (face, new BlockDetailUV ());
                                }

                                chunk.Blocks[x, y, z].BlockDecalData.FaceOverrideDetails[face].TileIndexX = tileX;
                                chunk.Blocks[x, y, z].BlockDecalData.FaceOverrideDetails[face].TileIndexY = tileY;

                                // UV coordinates are recomputed from the tile indices and the
                                // pack's width and height in tiles, so the decal is usable
                                // straight after loading.
                                chunk.Blocks[x, y, z].BlockDecalData.FaceOverrideDetails[face].ApplyTileIndex(widthInTiles, heightInTiles);
                            }
                        }

                        // The 4-byte block data value: a material type for mined material, and for
                        // terrain items the first value of their save data. Other block types read
                        // it and ignore it.
                        int blockDataLength = BitConverter.ToInt32 (buffer, index); index += 4;

                        //fix for 'empty' being type 0, we should never be type 0
                        if ((byte)type == 0) {
                            // A stored type byte of 0 is remapped to BlockTypes.Empty before any
                            // property is set.
                            type = BlockTypes.Empty;
                        }


                        // The rotation byte goes through RotatedCubeFaceSelector.Get, and only the
                        // resulting selector's State is stored.
                        RotatedCubeFaceSelector rot = RotatedCubeFaceSelector.Get(rotations);

                        // Properties are assigned onto the block already in the array rather than
                        // replacing it, unlike versions 1 and 2, which create a new block.
                        chunk.Blocks[x, y, z].BlockType = type;
                        chunk.Blocks[x, y, z].BlockKey = blockKey;
                        chunk.Blocks[x, y, z].RotationState = rot.State;
                        chunk.Blocks[x, y, z].BlockShape = shape;
                        chunk.Blocks[x, y, z].MaximumMoistureLevel = maxMoistureLevel;
                        chunk.Blocks[x, y, z].MoistureLevel = moistureLevel;
                        chunk.Blocks [x, y, z].TerrainItemType = terrainItemType;


                        // Light data is only attached when the level exceeds the world's minimum
                        // or light-from-light is non-zero. Otherwise the block keeps whatever
                        // BlockLightData it already had.
                        if (lightLevel > WorldController.Current.MinLightLevel || lightLevelFromLight > 0) {
                            chunk.Blocks[x,y,z].BlockLightData = new BlockLightData { LightLevel = lightLevel, LightLevelFromLight = lightLevelFromLight };
                        }

                        // For mined material, the int read at the block-data position is
                        // reinterpreted as a MiningMaterialTypes value. The chunk's existing block
                        // data for this position must already be a BlockTypeMiningMaterial.
                        if (type == BlockTypes.MinedMaterial) {
                            BlockTypeMiningMaterial minedMaterial = chunk.GetBlockData (x, y, z) as BlockTypeMiningMaterial;
                            // The material object comes from MiningController by type. The updated
                            // block data is then stored back with SetBlockData.
                            minedMaterial.SetMaterial (MiningController.Current.GetMiningMaterialByType ((MiningMaterialTypes)blockDataLength));
                            chunk.SetBlockData (x, y, z, minedMaterial);
                        }

                        // Terrain items are rebuilt from the terrain item byte, and plants also
                        // consume extra bytes. How many bytes this block uses therefore depends on
                        // the looked-up item's category.
                        if (type == BlockTypes.TerrainItem) {

                            BlockTypeTerrainItem blockTypeTerrainItem = chunk.GetBlockData (x, y, z) as BlockTypeTerrainItem;
                            // A mismatch is logged and skipped. No plant fields are read in that
                            // case, so the index only advances by the fixed block fields.
                            if (blockTypeTerrainItem == null) {
                                Debug.LogErrorFormat("Block as {0} {1} {2} is not of type: 'BlockTypeTerrainItem'", x, y, z);
                            } else {

                                // The terrain item is resolved by type from the
                                // TerrainItemController and assigned before its category is
                                // checked.
                                TerrainItem terrainItem = TerrainItemController.Current.GetTerrainItemByType(terrainItemType);
                                blockTypeTerrainItem.TerrainItem = terrainItem;

                                // Plants carry three extra ints after the block data int: crop
                                // type, grow value and tick count. All of these must be read so
                                // the next block starts at the right offset.
                                if (blockTypeTerrainItem.TerrainItem.TerrainItemCategory == TerrainItemCategories.Plant) {
                                    int cropType = BitConverter.ToInt32 (buffer, index); index += 4;
                                    int currentGrowValue = BitConverter.ToInt32 (buffer, index); index += 4;
                                    int currentTicks = BitConverter.ToInt32 (buffer, index); index += 4;
                                    
                                    // The four values are joined with semicolons. For example,
                                    // block data 2, crop 5, grow 40 and ticks 7 become "2;5;40;7",
                                    // which is the form SetSaveData receives for plants.
                                    blockTypeTerrainItem.SetSaveData(string.Format("{0};{1};{2};{3}", blockDataLength, cropType, currentGrowValue, currentTicks));
                                    // Plant positions are added under the chunk's plant lock,
                                    // since that list is guarded by PlantAndSeedLock.
                                    lock (chunk.PlantAndSeedLock) {
                                        chunk.PlantLocations.Add(new Vector3(x, y, z));
                                    }
                                } else {
                                    // Non-plant terrain items get only the block data int, as a
                                    // plain number string.
                                    blockTypeTerrainItem.SetSaveData(blockDataLength.ToString());
                                }

                                // Stores the updated terrain item data back into the chunk at the
                                // same position.
                                chunk.SetBlockData(x, y, z, blockTypeTerrainItem);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Load the specified chunk, buffer and index.
        /// handles loading old chunk file data with older saved blocks
        /// </summary>
        /// <param name="chunk">Chunk.</param>
        /// <param name="buffer">Buffer.</param>
        /// <param name="index">Index.</param>
        private static void LoadVersion_8 (Chunk chunk, byte[] buffer, int index) {

            // Same layout as version 9 up to the per-block moisture bytes, but with no decal
            // section. For mined material the block data int is left unused here.
            int biomeType = BitConverter.ToInt32(buffer, index); index += 4;
            chunk.SetBiomeType((BiomeTypes)biomeType);

            int lightSourceCount = BitConverter.ToInt32 (buffer, index);
            index += 4;
            for (int l = 0; l < lightSourceCount; l++) {

                Vector3 lightSourcePos;
                lightSourcePos = new Vector3();

                lightSourcePos.x = BitConverter.ToInt32(buffer, index);
                index += 4;

                lightSourcePos.y = BitConverter.ToInt32(buffer, index);
                index += 4;

                lightSourcePos.z = BitConverter.ToInt32(buffer, index);
                index += 4;

                chunk.LightSources.Add(lightSourcePos);

            }

            //Load the unloaded items into the dictionary
            int itemCount = BitConverter.ToInt32(buffer, index); index += 4;

            for (int k = 0; k < itemCount; k++) {

                string itemName = string.Empty;

                using (MemoryStream memStream = new MemoryStream(buffer, index, buffer.Length - index)) {
                    using (BinaryReader reader = new BinaryReader(memStream)) {
                        itemName = reader.ReadString();
                        index += (int)memStream.Position;
                    }
                }

                Vector3 pos;
                pos = new Vector3();

                UnloadedItemData itemData;
                itemData = new UnloadedItemData();

                pos.x = (float)BitConverter.ToDouble(buffer, index); index += 8;
                pos.y = (float)BitConverter.ToDouble(buffer, index); index += 8;
                pos.z = (float)BitConverter.ToDouble(buffer, index); index += 8;

                itemData.Data = new double[3];
                itemData.Data [0] = (float)BitConverter.ToDouble (buffer, index); index += 8;
                itemData.Data [1] = (float)BitConverter.ToDouble (buffer, index); index += 8;
                itemData.Data [2] = (float)BitConverter.ToDouble (buffer, index); index += 8;
                itemData.Name = itemName;

                chunk.AddUnloadedItem(pos, itemData);

            }

            //check if a village
            bool isVillage = BitConverter.ToBoolean(buffer, index); index += 1;
            if (isVillage) {
                int vid = BitConverter.ToInt32(buffer, index); index += 4;
                int villageChunkOffset = BitConverter.ToInt32(buffer, index); index += 4;

                //load the village
                VillageController.Current.LoadVillageOntoChunk(chunk, vid, villageChunkOffset);
            }

            int x_Length = Chunk.ChunkSizeX;
            int y_Length = Chunk.ChunkSizeY;
            int z_Length = Chunk.ChunkSizeZ;

            for (int x = 0; x < x_Length; x++) {
                for (int z = 0; z < z_Length; z++) {

                    int lowY = BitConverter.ToInt32 (buffer, index); index += 4;
                    chunk.SetLowestPos (x, lowY, z);

                    int highY = BitConverter.ToInt32 (buffer, index); index += 4;
                    chunk.SetHighestPos (x, highY, z);

                    for (int y = 0; y < y_Length; y++) {

                        int blockKey = BitConverter.ToInt32 (buffer, index); index += 4;
                        BlockShapes shape = (BlockShapes)(buffer [index]); index += 1;
                        BlockTypes type = (BlockTypes)(buffer [index]); index += 1;

                        BlockRotationStates rotations = (BlockRotationStates)(buffer [index]); index += 1;
                        TerrainItemTypes terrainItemType = (TerrainItemTypes)(buffer [index]); index += 1;

                        byte lightLevel = buffer [index]; index += 1;
                        byte lightLevelFromLight = buffer [index]; index += 1;

                        byte maxMoistureLevel = buffer [index]; index += 1;
                        byte moistureLevel = buffer [index]; index += 1;

                        // In this format the block data int follows the moisture bytes directly,
                        // with no decal flag between them.
                        int blockDataLength = BitConverter.ToInt32 (buffer, index); index += 4;

                        //fix for 'empty' being type 0, we should never be type 0
                        if ((byte)type == 0) {
                            type = BlockTypes.Empty;
                        }


                        RotatedCubeFaceSelector rot = RotatedCubeFaceSelector.Get(rotations);

                        chunk.Blocks[x, y, z].BlockType = type;
                        chunk.Blocks[x, y, z].BlockKey = blockKey;
                        chunk.Blocks[x, y, z].RotationState = rot.State;
                        chunk.Blocks[x, y, z].BlockShape = shape;
                        chunk.Blocks[x, y, z].MaximumMoistureLevel = maxMoistureLevel;
                        chunk.Blocks[x, y, z].MoistureLevel = moistureLevel;
                        chunk.Blocks [x, y, z].TerrainItemType = terrainItemType;


                        // Light data is attached only above the world minimum or with non-zero
                        // light-from-light, the same rule as in version 9.
                        if (lightLevel > WorldController.Current.MinLightLevel || lightLevelFromLight > 0) {
                            chunk.Blocks[x,y,z].BlockLightData = new BlockLightData { LightLevel = lightLevel, LightLevelFromLight = lightLevelFromLight };
                        }

                        // Only terrain items get block data restored in this version. A
                        // MinedMaterial block keeps whatever block data the chunk already holds.
                        if (type == BlockTypes.TerrainItem) {

                            BlockTypeTerrainItem blockTypeTerrainItem = chunk.GetBlockData (x, y, z) as BlockTypeTerrainItem;
                            if (blockTypeTerrainItem == null) {
                                Debug.LogErrorFormat("Block as {0} {1} {2} is not of type: 'BlockTypeTerrainItem'", x, y, z);
                            } else {

                                TerrainItem terrainItem = TerrainItemController.Current.GetTerrainItemByType(terrainItemType);
                                blockTypeTerrainItem.TerrainItem = terrainItem;

                                // Version 8 files use the same plant layout as version 9, so
                                // plants consume three extra ints after the block data int.
                                if (blockTypeTerrainItem.TerrainItem.TerrainItemCategory == TerrainItemCategories.Plant) {
                                    int cropType = BitConverter.ToInt32 (buffer, index); index += 4;
                                    int currentGrowValue = BitConverter.ToInt32 (buffer, index); index += 4;
                                    int currentTicks = BitConverter.ToInt32 (buffer, index); index += 4;
                                    
                                    blockTypeTerrainItem.SetSaveData(string.Format("{0};{1};{2};{3}", blockDataLength, cropType, currentGrowValue, currentTicks));
                                    lock (chunk.PlantAndSeedLock) {
                                        chunk.PlantLocations.Add(new Vector3(x, y, z));
                                    }
                                } else {
                                    blockTypeTerrainItem.SetSaveData(blockDataLength.ToString());
                                }

                                chunk.SetBlockData(x, y, z, blockTypeTerrainItem);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the version 7 layout. Items still carry three data doubles, but blocks have no
        /// moisture bytes, so moisture is set to defaults. Terrain items take only the single block
        /// data int, with no plant fields, and no plant locations are recorded.
        /// </summary>
        private static void LoadVersion_7 (Chunk chunk, byte[] buffer, int index) {

            int biomeType = BitConverter.ToInt32(buffer, index); index += 4;
            chunk.SetBiomeType((BiomeTypes)biomeType);

            int lightSourceCount = BitConverter.ToInt32 (buffer, index);
            index += 4;
            for (int l = 0; l < lightSourceCount; l++) {

                Vector3 lightSourcePos;
                lightSourcePos = new Vector3();

                lightSourcePos.x = BitConverter.ToInt32(buffer, index);
                index += 4;

                lightSourcePos.y = BitConverter.ToInt32(buffer, index);
                index += 4;

                lightSourcePos.z = BitConverter.ToInt32(buffer, index);
                index += 4;

                chunk.LightSources.Add(lightSourcePos);

            }

            //Load the unloaded items into the dictionary
            int itemCount = BitConverter.ToInt32(buffer, index); index += 4;

            // Items in this format carry a name, a position and three data doubles, the same as in
            // versions 8 and 9.
            for (int k = 0; k < itemCount; k++) {

                string itemName = string.Empty;

                using (MemoryStream memStream = new MemoryStream(buffer, index, buffer.Length - index)) {
                    using (BinaryReader reader = new BinaryReader(memStream)) {
                        itemName = reader.ReadString();
                        index += (int)memStream.Position;
                    }
                }

                Vector3 pos;
                pos = new Vector3();

                UnloadedItemData itemData;
                itemData = new UnloadedItemData();

                pos.x = (float)BitConverter.ToDouble(buffer, index); index += 8;
                pos.y = (float)BitConverter.ToDouble(buffer, index); index += 8;
                pos.z = (float)BitConverter.ToDouble(buffer, index); index += 8;

                // The values are narrowed through float before being stored back as doubles.
                itemData.Data = new double[3];
                itemData.Data [0] = (float)BitConverter.ToDouble (buffer, index); index += 8;
                itemData.Data [1] = (float)BitConverter.ToDouble (buffer, index); index += 8;
                itemData.Data [2] = (float)BitConverter.ToDouble (buffer, index); index += 8;
                itemData.Name = itemName;

                chunk.AddUnloadedItem(pos, itemData);

            }

            //check if a village
            bool isVillage = BitConverter.ToBoolean(buffer, index); index += 1;
            if (isVillage) {
                int vid = BitConverter.ToInt32(buffer, index); index += 4;
                int villageChunkOffset = BitConverter.ToInt32(buffer, index); index += 4;

                //load the village
                VillageController.Current.LoadVillageOntoChunk(chunk, vid, villageChunkOffset);
            }

            int x_Length = Chunk.ChunkSizeX;
            int y_Length = Chunk.ChunkSizeY;
            int z_Length = Chunk.ChunkSizeZ;

            for (int x = 0; x < x_Length; x++) {
                for (int z = 0; z < z_Length; z++) {

                    int lowY = BitConverter.ToInt32 (buffer, index); index += 4;
                    chunk.SetLowestPos (x, lowY, z);

                    int highY = BitConverter.ToInt32 (buffer, index); index += 4;
                    chunk.SetHighestPos (x, highY, z);

                    for (int y = 0; y < y_Length; y++) {

                        int blockKey = BitConverter.ToInt32 (buffer, index); index += 4;
                        BlockShapes shape = (BlockShapes)(buffer [index]); index += 1;
                        BlockTypes type = (BlockTypes)(buffer [index]); index += 1;

                        BlockRotationStates rotations = (BlockRotationStates)(buffer [index]); index += 1;
                        TerrainItemTypes terrainItemType = (TerrainItemTypes)(buffer [index]); index += 1;

                        byte lightLevel = buffer [index]; index += 1;
                        byte lightLevelFromLight = buffer [index]; index += 1;

                        // The block data int directly follows the two light bytes; there are no
                        // moisture bytes in this version.
                        int blockDataLength = BitConverter.ToInt32 (buffer, index); index += 4;

                        //fix for 'empty' being type 0, we should never be type 0
                        if ((byte)type == 0) {
                            type = BlockTypes.Empty;
                        }


                        RotatedCubeFaceSelector rot = RotatedCubeFaceSelector.Get(rotations);

                        chunk.Blocks[x, y, z].BlockType = type;
                        chunk.Blocks[x, y, z].BlockKey = blockKey;
                        chunk.Blocks[x, y, z].RotationState = rot.State;
                        chunk.Blocks[x, y, z].BlockShape = shape;
                        // Files without moisture fields load with a maximum moisture of 10 and a
                        // current moisture of 0.
                        chunk.Blocks[x, y, z].MaximumMoistureLevel = 10;
                        chunk.Blocks[x, y, z].MoistureLevel = 0;
                        chunk.Blocks [x, y, z].TerrainItemType = terrainItemType;


                        if (lightLevel > WorldController.Current.MinLightLevel || lightLevelFromLight > 0) {
                            chunk.Blocks[x,y,z].BlockLightData = new BlockLightData { LightLevel = lightLevel, LightLevelFromLight = lightLevelFromLight };
                        }

                        // Plants are not treated separately here. The block data int alone becomes
                        // their save string, and they are not added to PlantLocations.
                        if (type == BlockTypes.TerrainItem) {

                            BlockTypeTerrainItem blockTypeTerrainItem = chunk.GetBlockData (x, y, z) as BlockTypeTerrainItem;
                            if (blockTypeTerrainItem == null) {
                                Debug.LogErrorFormat("Block as {0} {1} {2} is not of type: 'BlockTypeTerrainItem'", x, y, z);
                            } else {

                                TerrainItem terrainItem = TerrainItemController.Current.GetTerrainItemByType(terrainItemType);
                                blockTypeTerrainItem.TerrainItem = terrainItem;

                                // The save data is just the decimal string of the block data int,
                                // for example "3".
                                blockTypeTerrainItem.SetSaveData(blockDataLength.ToString());

                                chunk.SetBlockData(x, y, z, blockTypeTerrainItem);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Load the specified chunk, buffer and index.
        /// handles loading old chunk file data with older saved blocks
        /// </summary>
        /// <param name="chunk">Chunk.</param>
        /// <param name="buffer">Buffer.</param>
        /// <param name="index">Index.</param>
        private static void LoadVersion_6 (Chunk chunk, byte[] buffer, int index) {

            // Version 6 matches version 7 except that items carry no data values. Each item is
            // rebuilt from its name alone.
            int biomeType = BitConverter.ToInt32(buffer, index); index += 4;
            chunk.SetBiomeType((BiomeTypes)biomeType);

            int lightSourceCount = BitConverter.ToInt32 (buffer, index);
            index += 4;
            for (int l = 0; l < lightSourceCount; l++) {

                Vector3 lightSourcePos;
                lightSourcePos = new Vector3();

                lightSourcePos.x = BitConverter.ToInt32(buffer, index);
                index += 4;

                lightSourcePos.y = BitConverter.ToInt32(buffer, index);
                index += 4;

                lightSourcePos.z = BitConverter.ToInt32(buffer, index);
                index += 4;

                chunk.LightSources.Add(lightSourcePos);

            }

            //Load the unloaded items into the dictionary
            int itemCount = BitConverter.ToInt32(buffer, index); index += 4;

            for (int k = 0; k < itemCount; k++) {

                string itemName = string.Empty;

                using (MemoryStream memStream = new MemoryStream(buffer, index, buffer.Length - index)) {
                    using (BinaryReader reader = new BinaryReader(memStream)) {
                        itemName = reader.ReadString();
                        index += (int)memStream.Position;
                    }
                }

                Vector3 pos;
                pos = new Vector3();

                pos.x = (float)BitConverter.ToDouble(buffer, index); index += 8;
                pos.y = (float)BitConverter.ToDouble(buffer, index); index += 8;
                pos.z = (float)BitConverter.ToDouble(buffer, index); index += 8;

                // Items are created from the name only, through the UnloadedItemData constructor,
                // and no data array is read.
                chunk.AddUnloadedItem(pos, new UnloadedItemData(itemName));

            }

            //check if a village
            bool isVillage = BitConverter.ToBoolean(buffer, index); index += 1;
            if (isVillage) {
                int vid = BitConverter.ToInt32(buffer, index); index += 4;
                int villageChunkOffset = BitConverter.ToInt32(buffer, index); index += 4;

                //load the village
                VillageController.Current.LoadVillageOntoChunk(chunk, vid, villageChunkOffset);
            }

            int x_Length = Chunk.ChunkSizeX;
            int y_Length = Chunk.ChunkSizeY;
            int z_Length = Chunk.ChunkSizeZ;

            // Version 6 is the oldest layout using the x, z, y loop with per-column heights.
            // Version 5 and older store whole-chunk bounds and loop x, y, z instead.
            for (int x = 0; x < x_Length; x++) {
                for (int z = 0; z < z_Length; z++) {

                    int lowY = BitConverter.ToInt32 (buffer, index); index += 4;
                    chunk.SetLowestPos (x, lowY, z);

                    int highY = BitConverter.ToInt32 (buffer, index); index += 4;
                    chunk.SetHighestPos (x, highY, z);

                    for (int y = 0; y < y_Length; y++) {

                        int blockKey = BitConverter.ToInt32 (buffer, index); index += 4;
                        BlockShapes shape = (BlockShapes)(buffer [index]); index += 1;
                        BlockTypes type = (BlockTypes)(buffer [index]); index += 1;

                        BlockRotationStates rotations = (BlockRotationStates)(buffer [index]); index += 1;
                        TerrainItemTypes terrainItemType = (TerrainItemTypes)(buffer [index]); index += 1;

                        byte lightLevel = buffer [index]; index += 1;
                        byte lightLevelFromLight = buffer [index]; index += 1;

                        int blockDataLength = BitConverter.ToInt32 (buffer, index); index += 4;

                        //fix for 'empty' being type 0, we should never be type 0
                        if ((byte)type == 0) {
                            type = BlockTypes.Empty;
                        }


                        RotatedCubeFaceSelector rot = RotatedCubeFaceSelector.Get(rotations);

                        chunk.Blocks[x, y, z].BlockType = type;
                        chunk.Blocks[x, y, z].BlockKey = blockKey;
                        chunk.Blocks[x, y, z].RotationState = rot.State;
                        chunk.Blocks[x, y, z].BlockShape = shape;
                        // Moisture defaults, 10 maximum and 0 current, because the format has no
                        // moisture fields.
                        chunk.Blocks[x, y, z].MaximumMoistureLevel = 10;
                        chunk.Blocks[x, y, z].MoistureLevel = 0;
                        chunk.Blocks [x, y, z].TerrainItemType = terrainItemType;


                        if (lightLevel > WorldController.Current.MinLightLevel || lightLevelFromLight > 0) {
                            chunk.Blocks[x,y,z].BlockLightData = new BlockLightData { LightLevel = lightLevel, LightLevelFromLight = lightLevelFromLight };
                        }

                        if (type == BlockTypes.TerrainItem) {

                            BlockTypeTerrainItem blockTypeTerrainItem = chunk.GetBlockData (x, y, z) as BlockTypeTerrainItem;
                            if (blockTypeTerrainItem == null) {
                                Debug.LogErrorFormat("Block as {0} {1} {2} is not of type: 'BlockTypeTerrainItem'", x, y, z);
                            } else {

                                TerrainItem terrainItem = TerrainItemController.Current.GetTerrainItemByType(terrainItemType);
                                blockTypeTerrainItem.TerrainItem = terrainItem;

                                blockTypeTerrainItem.SetSaveData(blockDataLength.ToString());

                                chunk.SetBlockData(x, y, z, blockTypeTerrainItem);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Load the specified chunk, buffer and index.
        /// handles loading old chunk file data with older saved blocks
        /// </summary>
        /// <param name="chunk">Chunk.</param>
        /// <param name="buffer">Buffer.</param>
        /// <param name="index">Index.</param>
        private static void LoadVersion_5 (Chunk chunk, byte[] buffer, int index) {

            // In versions 2 to 5, the body starts with whole-chunk lowest and highest Y values
            // instead of per-column values.
            int lowYForWholeChunk = BitConverter.ToInt32(buffer, index); index += 4;
            int highYForWholeChunk = BitConverter.ToInt32(buffer, index); index += 4;

            // The whole-chunk bounds are applied before anything else is read.
            chunk.SetLowestYPosForWholeChunk(lowYForWholeChunk);
            chunk.SetHighestYPosForWholeChunk(highYForWholeChunk);

            // Version 5 stores the biome after the chunk bounds; version 4 and older have no biome
            // field.
            int biomeType = BitConverter.ToInt32(buffer, index); index += 4;
            chunk.SetBiomeType((BiomeTypes)biomeType);

            int lightSourceCount = BitConverter.ToInt32 (buffer, index);
            index += 4;
            for (int l = 0; l < lightSourceCount; l++) {

                Vector3 lightSourcePos;
                lightSourcePos = new Vector3();

                lightSourcePos.x = BitConverter.ToInt32(buffer, index);
                index += 4;

                lightSourcePos.y = BitConverter.ToInt32(buffer, index);
                index += 4;

                lightSourcePos.z = BitConverter.ToInt32(buffer, index);
                index += 4;

                chunk.LightSources.Add(lightSourcePos);

            }

            //Load the unloaded items into the dictionary
            int itemCount = BitConverter.ToInt32(buffer, index); index += 4;

            for (int k = 0; k < itemCount; k++) {

                string itemName = string.Empty;

                using (MemoryStream memStream = new MemoryStream(buffer, index, buffer.Length - index)) {
                    using (BinaryReader reader = new BinaryReader(memStream)) {
                        itemName = reader.ReadString();
                        index += (int)memStream.Position;
                    }
                }

                Vector3 pos;
                pos = new Vector3();

                pos.x = (float)BitConverter.ToDouble(buffer, index); index += 8;
                pos.y = (float)BitConverter.ToDouble(buffer, index); index += 8;
                pos.z = (float)BitConverter.ToDouble(buffer, index); index += 8;

                chunk.AddUnloadedItem(pos, new UnloadedItemData(itemName));

            }

            //check if a village
            bool isVillage = BitConverter.ToBoolean(buffer, index); index += 1;
            if (isVillage) {
                int vid = BitConverter.ToInt32(buffer, index); index += 4;
                int villageChunkOffset = BitConverter.ToInt32(buffer, index); index += 4;

                //load the village
                VillageController.Current.LoadVillageOntoChunk(chunk, vid, villageChunkOffset);
            }

            int x_Length = Chunk.ChunkSizeX;
            int y_Length = Chunk.ChunkSizeY;
            int z_Length = Chunk.ChunkSizeZ;

            // Blocks are read in x, y, z order with no per-column height ints, which differs from
            // the x, z, y order of versions 6 to 9.
            for (int x = 0; x < x_Length; x++) {
                for (int y = 0; y < y_Length; y++) {
                    for (int z = 0; z < z_Length; z++) {

                        // Per-block fields match version 6: key, four enum bytes, two light bytes,
                        // then the block data int.
                        int blockKey = BitConverter.ToInt32 (buffer, index); index += 4;
                        BlockShapes shape = (BlockShapes)(buffer [index]); index += 1;
                        BlockTypes type = (BlockTypes)(buffer [index]); index += 1;

                        BlockRotationStates rotations = (BlockRotationStates)(buffer [index]); index += 1;
                        TerrainItemTypes terrainItemType = (TerrainItemTypes)(buffer [index]); index += 1;

                        byte lightLevel = buffer [index]; index += 1;
                        byte lightLevelFromLight = buffer [index]; index += 1;

                        int blockDataLength = BitConverter.ToInt32 (buffer, index); index += 4;

                        //fix for 'empty' being type 0, we should never be type 0
                        if ((byte)type == 0) {
                            type = BlockTypes.Empty;
                        }


                        RotatedCubeFaceSelector rot = RotatedCubeFaceSelector.Get(rotations);

                        chunk.Blocks[x, y, z].BlockType = type;
                        chunk.Blocks[x, y, z].BlockKey = blockKey;
                        chunk.Blocks[x, y, z].RotationState = rot.State;
                        chunk.Blocks[x, y, z].BlockShape = shape;
                        chunk.Blocks[x, y, z].MaximumMoistureLevel = 10;
                        chunk.Blocks[x, y, z].MoistureLevel = 0;
                        chunk.Blocks [x, y, z].TerrainItemType = terrainItemType;


                        if (lightLevel > WorldController.Current.MinLightLevel || lightLevelFromLight > 0) {
                            chunk.Blocks[x,y,z].BlockLightData = new BlockLightData { LightLevel = lightLevel, LightLevelFromLight = lightLevelFromLight };
                        }

                        if (type == BlockTypes.TerrainItem) {

                            BlockTypeTerrainItem blockTypeTerrainItem = chunk.GetBlockData (x, y, z) as BlockTypeTerrainItem;
                            if (blockTypeTerrainItem == null) {
                                Debug.LogErrorFormat("Block as {0} {1} {2} is not of type: 'BlockTypeTerrainItem'", x, y, z);
                            } else {

                                TerrainItem terrainItem = TerrainItemController.Current.GetTerrainItemByType(terrainItemType);
                                blockTypeTerrainItem.TerrainItem = terrainItem;

                                blockTypeTerrainItem.SetSaveData(blockDataLength.ToString());

                                chunk.SetBlockData(x, y, z, blockTypeTerrainItem);
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Load the specified chunk, buffer and index.
        /// handles loading old chunk file data with older saved blocks
        /// </summary>
        /// <param name="chunk">Chunk.</param>
        /// <param name="buffer">Buffer.</param>
        /// <param name="index">Index.</param>
        private static void LoadVersion_4 (Chunk chunk, byte[] buffer, int index) {

            // Version 4 is version 5 without a biome, so the light source count follows the two
            // chunk bounds directly.
            int lowYForWholeChunk = BitConverter.ToInt32(buffer, index); index += 4;
            int highYForWholeChunk = BitConverter.ToInt32(buffer, index); index += 4;

            chunk.SetLowestYPosForWholeChunk(lowYForWholeChunk);
            chunk.SetHighestYPosForWholeChunk(highYForWholeChunk);

            // Light sources immediately follow the whole-chunk bounds here.
            int lightSourceCount = BitConverter.ToInt32 (buffer, index);
            index += 4;
            for (int l = 0; l < lightSourceCount; l++) {

                Vector3 lightSourcePos;
                lightSourcePos = new Vector3();

                lightSourcePos.x = BitConverter.ToInt32(buffer, index);
                index += 4;

                lightSourcePos.y = BitConverter.ToInt32(buffer, index);
                index += 4;

                lightSourcePos.z = BitConverter.ToInt32(buffer, index);
                index += 4;

                chunk.LightSources.Add(lightSourcePos);

            }

            //Load the unloaded items into the dictionary
            int itemCount = BitConverter.ToInt32(buffer, index); index += 4;
            
            for (int k = 0; k < itemCount; k++) {

                string itemName = string.Empty;

                using (MemoryStream memStream = new MemoryStream(buffer, index, buffer.Length - index)) {
                    using (BinaryReader reader = new BinaryReader(memStream)) {
                        itemName = reader.ReadString();
                        index += (int)memStream.Position;
                    }
                }

                Vector3 pos;
                pos = new Vector3();

                pos.x = (float)BitConverter.ToDouble(buffer, index); index += 8;
                pos.y = (float)BitConverter.ToDouble(buffer, index); index += 8;
                pos.z = (float)BitConverter.ToDouble(buffer, index); index += 8;

                chunk.AddUnloadedItem(pos, new UnloadedItemData(itemName));

            }

            //check if a village
            bool isVillage = BitConverter.ToBoolean(buffer, index); index += 1;
            if (isVillage) {
                int vid = BitConverter.ToInt32(buffer, index); index += 4;
                int villageChunkOffset = BitConverter.ToInt32(buffer, index); index += 4;

                //load the village
                VillageController.Current.LoadVillageOntoChunk(chunk, vid, villageChunkOffset);
            }

            int x_Length = Chunk.ChunkSizeX;
            int y_Length = Chunk.ChunkSizeY;
            int z_Length = Chunk.ChunkSizeZ;

            for (int x = 0; x < x_Length; x++) {
                for (int y = 0; y < y_Length; y++) {
                    for (int z = 0; z < z_Length; z++) {

                        int blockKey = BitConverter.ToInt32 (buffer, index); index += 4;
                        BlockShapes shape = (BlockShapes)(buffer [index]); index += 1;
                        BlockTypes type = (BlockTypes)(buffer [index]); index += 1;

                        BlockRotationStates rotations = (BlockRotationStates)(buffer [index]); index += 1;
                        TerrainItemTypes terrainItemType = (TerrainItemTypes)(buffer [index]); index += 1;

                        byte lightLevel = buffer [index]; index += 1;
                        byte lightLevelFromLight = buffer [index]; index += 1;

                        int blockDataLength = BitConverter.ToInt32 (buffer, index); index += 4;

                        //fix for 'empty' being type 0, we should never be type 0
                        if ((byte)type == 0) {
                            type = BlockTypes.Empty;
                        }


                        RotatedCubeFaceSelector rot = RotatedCubeFaceSelector.Get(rotations);

                        chunk.Blocks[x, y, z].BlockType = type;
                        chunk.Blocks[x, y, z].BlockKey = blockKey;
                        chunk.Blocks[x, y, z].RotationState = rot.State;
                        chunk.Blocks[x, y, z].BlockShape = shape;
                        chunk.Blocks[x, y, z].MaximumMoistureLevel = 10;
                        chunk.Blocks[x, y, z].MoistureLevel = 0;
                        chunk.Blocks [x, y, z].TerrainItemType = terrainItemType;


                        if (lightLevel > WorldController.Current.MinLightLevel || lightLevelFromLight > 0) {
                            chunk.Blocks[x,y,z].BlockLightData = new BlockLightData { LightLevel = lightLevel, LightLevelFromLight = lightLevelFromLight };
                        }

                        if (type == BlockTypes.TerrainItem) {

                            BlockTypeTerrainItem blockTypeTerrainItem = chunk.GetBlockData (x, y, z) as BlockTypeTerrainItem;
                            if (blockTypeTerrainItem == null) {
                                Debug.LogErrorFormat("Block as {0} {1} {2} is not of type: 'BlockTypeTerrainItem'", x, y, z);
                            } else {

                                TerrainItem terrainItem = TerrainItemController.Current.GetTerrainItemByType(terrainItemType);
                                blockTypeTerrainItem.TerrainItem = terrainItem;

                                blockTypeTerrainItem.SetSaveData(blockDataLength.ToString());

                                chunk.SetBlockData(x, y, z, blockTypeTerrainItem);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Load the specified chunk, buffer and index.
        /// handles loading old chunk file data with older saved blocks
        /// </summary>
        /// <param name="chunk">Chunk.</param>
        /// <param name="buffer">Buffer.</param>
        /// <param name="index">Index.</param>
        private static void LoadVersion_3 (Chunk chunk, byte[] buffer, int index) {

            // Version 3 is version 4 without the item section: after the light sources, the next
            // byte is the village flag.
            int lowYForWholeChunk = BitConverter.ToInt32(buffer, index); index += 4;
            int highYForWholeChunk = BitConverter.ToInt32(buffer, index); index += 4;

            chunk.SetLowestYPosForWholeChunk(lowYForWholeChunk);
            chunk.SetHighestYPosForWholeChunk(highYForWholeChunk);

            int lightSourceCount = BitConverter.ToInt32 (buffer, index);
            index += 4;
            for (int l = 0; l < lightSourceCount; l++) {

                Vector3 lightSourcePos;
                lightSourcePos = new Vector3();

                lightSourcePos.x = BitConverter.ToInt32(buffer, index);
                index += 4;

                lightSourcePos.y = BitConverter.ToInt32(buffer, index);
                index += 4;

                lightSourcePos.z = BitConverter.ToInt32(buffer, index);
                index += 4;

                chunk.LightSources.Add(lightSourcePos);

            }

            //check if a village
            bool isVillage = BitConverter.ToBoolean(buffer, index); index += 1;
            // The village record follows the light sources directly, since this format stores no
            // items.
            if (isVillage) {
                int vid = BitConverter.ToInt32(buffer, index); index += 4;
                int villageChunkOffset = BitConverter.ToInt32(buffer, index); index += 4;

                //load the village
                VillageController.Current.LoadVillageOntoChunk(chunk, vid, villageChunkOffset);
            }

            int x_Length = Chunk.ChunkSizeX;
            int y_Length = Chunk.ChunkSizeY;
            int z_Length = Chunk.ChunkSizeZ;

            for (int x = 0; x < x_Length; x++) {
                for (int y = 0; y < y_Length; y++) {
                    for (int z = 0; z < z_Length; z++) {

                        int blockKey = BitConverter.ToInt32 (buffer, index); index += 4;
                        BlockShapes shape = (BlockShapes)(buffer [index]); index += 1;
                        BlockTypes type = (BlockTypes)(buffer [index]); index += 1;

                        BlockRotationStates rotations = (BlockRotationStates)(buffer [index]); index += 1;
                        TerrainItemTypes terrainItemType = (TerrainItemTypes)(buffer [index]); index += 1;

                        byte lightLevel = buffer [index]; index += 1;
                        byte lightLevelFromLight = buffer [index]; index += 1;

                        int blockDataLength = BitConverter.ToInt32 (buffer, index); index += 4;

                        //fix for 'empty' being type 0, we should never be type 0
                        if ((byte)type == 0) {
                            type = BlockTypes.Empty;
                        }


                        RotatedCubeFaceSelector rot = RotatedCubeFaceSelector.Get(rotations);

                        chunk.Blocks[x, y, z].BlockType = type;
                        chunk.Blocks[x, y, z].BlockKey = blockKey;
                        chunk.Blocks[x, y, z].RotationState = rot.State;
                        chunk.Blocks[x, y, z].BlockShape = shape;
                        chunk.Blocks[x, y, z].MaximumMoistureLevel = 10;
                        chunk.Blocks[x, y, z].MoistureLevel = 0;
                        chunk.Blocks [x, y, z].TerrainItemType = terrainItemType;


                        if (lightLevel > WorldController.Current.MinLightLevel || lightLevelFromLight > 0) {
                            chunk.Blocks[x,y,z].BlockLightData = new BlockLightData { LightLevel = lightLevel, LightLevelFromLight = lightLevelFromLight };
                        }

                        if (type == BlockTypes.TerrainItem) {

                            BlockTypeTerrainItem blockTypeTerrainItem = chunk.GetBlockData (x, y, z) as BlockTypeTerrainItem;
                            if (blockTypeTerrainItem == null) {
                                Debug.LogErrorFormat("Block as {0} {1} {2} is not of type: 'BlockTypeTerrainItem'", x, y, z);
                            } else {

                                TerrainItem terrainItem = TerrainItemController.Current.GetTerrainItemByType(terrainItemType);
                                blockTypeTerrainItem.TerrainItem = terrainItem;

                                blockTypeTerrainItem.SetSaveData(blockDataLength.ToString());

                                chunk.SetBlockData(x, y, z, blockTypeTerrainItem);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Load the specified chunk, buffer and index.
        /// handles loading old chunk file data with older saved blocks
        /// </summary>
        /// <param name="chunk">Chunk.</param>
        /// <param name="buffer">Buffer.</param>
        /// <param name="index">Index.</param>
        private static void LoadVersion_2 (Chunk chunk, byte[] buffer, int index) {

            // Version 2 has neither items nor village data. After the chunk bounds and light
            // sources come the block records directly.
            int lowYForWholeChunk = BitConverter.ToInt32(buffer, index); index += 4;
            int highYForWholeChunk = BitConverter.ToInt32(buffer, index); index += 4;

            chunk.SetLowestYPosForWholeChunk(lowYForWholeChunk);
            chunk.SetHighestYPosForWholeChunk(highYForWholeChunk);

            int lightSourceCount = BitConverter.ToInt32 (buffer, index);
            index += 4;
            for (int l = 0; l < lightSourceCount; l++) {

                Vector3 lightSourcePos;
                lightSourcePos = new Vector3();

                lightSourcePos.x = BitConverter.ToInt32(buffer, index);
                index += 4;

                lightSourcePos.y = BitConverter.ToInt32(buffer, index);
                index += 4;

                lightSourcePos.z = BitConverter.ToInt32(buffer, index);
                index += 4;

                chunk.LightSources.Add(lightSourcePos);

            }


            // Blocks start right after the last light source, in x, y, z order.
            int x_Length = Chunk.ChunkSizeX;
            int y_Length = Chunk.ChunkSizeY;
            int z_Length = Chunk.ChunkSizeZ;

            for (int x = 0; x < x_Length; x++) {
                for (int y = 0; y < y_Length; y++) {
                    for (int z = 0; z < z_Length; z++) {

                        int blockKey = BitConverter.ToInt32 (buffer, index); index += 4;
                        BlockShapes shape = (BlockShapes)(buffer [index]); index += 1;
                        BlockTypes type = (BlockTypes)(buffer [index]); index += 1;

                        BlockRotationStates rotations = (BlockRotationStates)(buffer [index]); index += 1;
                        TerrainItemTypes terrainItemType = (TerrainItemTypes)(buffer [index]); index += 1;

                        byte lightLevel = buffer [index]; index += 1;
                        byte lightLevelFromLight = buffer [index]; index += 1;

                        int blockDataLength = BitConverter.ToInt32 (buffer, index); index += 4;

                        //fix for 'empty' being type 0, we should never be type 0
                        if ((byte)type == 0) {
                            type = BlockTypes.Empty;
                        }


                        RotatedCubeFaceSelector rot = RotatedCubeFaceSelector.Get(rotations);


                        // Unlike newer readers, each block is replaced with a new one from
                        // Block.CreateBlock. Moisture is not set here, so it is whatever
                        // CreateBlock gives.
                        chunk.Blocks[x, y, z] = Block.CreateBlock(type, blockKey, rot, shape);
                        chunk.Blocks [x, y, z].TerrainItemType = terrainItemType;


                        // Light data is attached only above the world minimum or with
                        // light-from-light, and otherwise left as CreateBlock made it.
                        if (lightLevel > WorldController.Current.MinLightLevel || lightLevelFromLight > 0) {
                            chunk.Blocks[x,y,z].BlockLightData = new BlockLightData { LightLevel = lightLevel, LightLevelFromLight = lightLevelFromLight };
                        }

                        if (type == BlockTypes.TerrainItem) {

                            BlockTypeTerrainItem blockTypeTerrainItem = chunk.GetBlockData (x, y, z) as BlockTypeTerrainItem;
                            if (blockTypeTerrainItem == null) {
                                Debug.LogErrorFormat("Block as {0} {1} {2} is not of type: 'BlockTypeTerrainItem'", x, y, z);
                            } else {

                                TerrainItem terrainItem = TerrainItemController.Current.GetTerrainItemByType(terrainItemType);
                                blockTypeTerrainItem.TerrainItem = terrainItem;

                                blockTypeTerrainItem.SetSaveData(blockDataLength.ToString());

                                chunk.SetBlockData(x, y, z, blockTypeTerrainItem);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Load the String Data used for the oldest saves
        /// Use this as a fail safe, in case someone or the game is trying to open an unknown file.
        /// </summary>
        /// <param name="chunk">Chunk.</param>
        /// <param name="buffer">Buffer.</param>
        /// <param name="index">Index.</param>
        private static void LoadVersion_1 (Chunk chunk, byte[] buffer, int index) {

            // Headerless format, reached whenever the first 8 bytes do not match the save id. The
            // chunk bounds start at byte 0, and there are no light sources, village or light
            // bytes.
            int lowYForWholeChunk = BitConverter.ToInt32(buffer, index); index += 4;
            int highYForWholeChunk = BitConverter.ToInt32(buffer, index); index += 4;

            chunk.SetLowestYPosForWholeChunk(lowYForWholeChunk);
            chunk.SetHighestYPosForWholeChunk(highYForWholeChunk);

            int x_Length = Chunk.ChunkSizeX;
            int y_Length = Chunk.ChunkSizeY;
            int z_Length = Chunk.ChunkSizeZ;

            for (int x = 0; x < x_Length; x++) {
                for (int y = 0; y < y_Length; y++) {
                    for (int z = 0; z < z_Length; z++) {

                        // Per-block record: 4-byte key, four enum bytes and the block data int, 12
                        // bytes in all, with no light bytes.
                        int blockKey = BitConverter.ToInt32 (buffer, index); index += 4;
                        BlockShapes shape = (BlockShapes)(buffer [index]); index += 1;
                        BlockTypes type = (BlockTypes)(buffer [index]); index += 1;

                        BlockRotationStates rotations = (BlockRotationStates)(buffer [index]); index += 1;
                        TerrainItemTypes terrainItemType = (TerrainItemTypes)(buffer [index]); index += 1;

                        // The block data int follows the terrain item byte directly here.
                        int blockDataLength = BitConverter.ToInt32 (buffer, index); index += 4;

                        //fix for 'empty' being type 0, we should never be type 0
                        if ((byte)type == 0) {
                            type = BlockTypes.Empty;
                        }


                        RotatedCubeFaceSelector rot = RotatedCubeFaceSelector.Get(rotations);


                        // Blocks are created fresh with CreateBlock, and no light data is set
                        // while reading.
                        chunk.Blocks[x, y, z] = Block.CreateBlock(type, blockKey, rot, shape);
                        chunk.Blocks[x, y, z].TerrainItemType = terrainItemType;

                        if (type == BlockTypes.TerrainItem) {

                            BlockTypeTerrainItem blockTypeTerrainItem = chunk.GetBlockData (x, y, z) as BlockTypeTerrainItem;
                            if (blockTypeTerrainItem == null) {
                                Debug.LogErrorFormat("Block as {0} {1} {2} is not of type: 'BlockTypeTerrainItem'", x, y, z);
                            } else {

                                TerrainItem terrainItem = TerrainItemController.Current.GetTerrainItemByType(terrainItemType);
                                blockTypeTerrainItem.TerrainItem = terrainItem;

                                blockTypeTerrainItem.SetSaveData(blockDataLength.ToString());

                                chunk.SetBlockData(x, y, z, blockTypeTerrainItem);
                            }
                        }
                    }
                }
            }
            // Lighting is rebuilt after all blocks are read, since this format stores no light
            // values.
            chunk.RebuildLightModel (null, null, null, null, null, null, null, null, false);
        }

        /// <summary>
        /// Gets the name of the chunk save file.
        /// </summary>
        /// <returns>The chunk save file name.</returns>
        /// <param name="path">Path.</param>
        /// <param name="key">Key.</param>
        public static string GetChunkSaveFileName (string path, string key) {

            // Colons in the key become underscores. For example, a key of "3:-2" gives
            // "chunk_3_-2.chunk".
            string file = "chunk_" + key.Replace(':', '_') + ".chunk";

            //Fail safe for obtaining a valid file name
            string challengePath = Path.Combine(path, file);
            // Every character from Path.GetInvalidPathChars in the combined path is replaced with
            // an underscore.
            char[] invalids = Path.GetInvalidPathChars();
            for (int i = 0; i < invalids.Length; i++) {
                challengePath = challengePath.Replace(invalids[i], '_');
            }

            // Returns the full combined path. Save and Load both call this, so a chunk key always
            // maps to the same file.
            return challengePath;
        }

        /// <summary>
        /// Cleans the key for zip file.
        /// </summary>
        /// <returns>The key for zip file.</returns>
        /// <param name="key">Key.</param>
        private static string CleanKeyForZipFile (string key) {
            // Colons become hyphens in the zip entry name, so "3:-2" becomes "3--2". Save and Load
            // must agree on this name.
            return key.Replace (':', '-');
        }

    }
}
