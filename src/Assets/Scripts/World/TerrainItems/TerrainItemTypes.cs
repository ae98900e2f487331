namespace JalleNor.PixCraft.World.TerrainItems
{
    /// <summary>
    /// When a new terrain item is added to this pp a new entry to this enum will need to be added with a corresponding ID
    /// Also the category should be defined to outline how the terrain type is loaded/built, 
    /// </summary>
    public enum TerrainItemTypes : byte
    {
        /// <summary>
        /// The byte base limits values to 0..255. C# accepts two names with one value without
        /// error, so check explicit values before inserting.
        /// </summary>
        Flower1 = 0,
        Flower2,
        Flower3,
        Tree1,
        Tree2,
        GlassClear,
        GlassRed,
        GlassGreen,
        GlassBlue,
        GlassYellow,
        Grass1,
        Grass2,
        Grass3,
        Grass4,
        Picture1, // Wall hanging item
        Picture2, // Wall hanging item
        Picture3, // Wall hanging item
        Picture4, // Wall hanging item
        CurtainRailLeft, // Wall hanging item
        CurtainRailMiddle, // Wall hanging item
        CurtainRailRight, // Wall hanging item
        CurtainLeft1, // Wall hanging item
        CurtainLeft2, // Wall hanging item
        CurtainLeft3, // Wall hanging item
        CeilingLight1,
        CeilingLight2,
        Chair1, // Furniture
        Chair2, // Furniture
        Table1,
        Table2,
        Fence1,
        FenceCorner1,
        Fence2,
        FenceCorner2,
        FloorLampBase1,
        FloorLampBody1,
        FloorLamp1,
        FireTorch1,
        Grass5,
        Bush1,
        Bush2,
        Bush3,
        Bush1Snow,
        Bush2Snow,
        Bush3Snow,
        Tree3,
        Tree4,
        Tree5,
        Tree6,
        BoulderLavaSmall1,
        BoulderLavaMedium1,
        BoulderLavaLarge1,
        Bush4,
        Bush4Snow,
        Tree7,
        Tree8,
        Fern1,
        Flower4,
        Flower5,
        Flower6,
        Flower7,
        Flower8,
        Flower9,
        Flower10,
        Cactus1,
        Cactus2,
        Cactus3,
        Grass6,
        Tree9,
        Tree10,
        Tree11,
        Tree12,
        Grass7,
        PixCoin1, // Item
        /// <summary>
        /// PixCoin1 is 73, so 74 is unused.
        /// </summary>
        Books1 = 75, // Item
        Books2, // Item
        Books3, // Item
        BinRed,
        BinWhite,
        BinBlack,
        Clock1, // Item 
        Clock2, // Item 
        Fridge1, // Item 
        Fridge2, // Item 
        Fridge3, // Item 
        WashingMachine1, // Item 
        WashingMachine2, // Item 
        TV1, // Item 
        TV2Center, // Item 
        TV2Side, // Item 
        TV2Corner, // Item 
        TV2Buttons, // Item 
        Sofa1Left, // Item 
        Sofa1Center, // Item 
        Sofa1Right, // Item 
        Sofa1Corner, // Item 
        /// <summary>
        /// Sofa1Corner is 96, leaving 97–99 free before this value.
        /// </summary>
        VillageShop1 = 100, // Item 
        Sofa2Left, // Item 
        Sofa2Center, // Item 
        Sofa2Right, // Item 
        Sofa2Corner, // Item 
        Sofa3Left, // Item 
        Sofa3Center, // Item 
        Sofa3Right, // Item 
        Sofa3Corner, // Item 
        Sofa4Left, // Item 
        Sofa4Center, // Item 
        Sofa4Right, // Item 
        Sofa4Corner, // Item 
        Sofa5Left, // Item 
        Sofa5Center, // Item 
        Sofa5Right, // Item 
        Sofa5Corner, // Item 
        Toilet1, // Item 
        Toilet2, // Item 
        /// <summary>
        /// Toilet2 is 118, leaving 119 free.
        /// </summary>
        Vegitation_Grass1_Stage1 = 120,
        Vegitation_Grass1_Stage2,
        Vegitation_Grass2_Stage1,
        Vegitation_Grass2_Stage2,
        Vegitation_Grass3_Stage1,
        Vegitation_Grass3_Stage2,
        Draws1, // Item 
        Draws2, // Item 
        Draws3Left, // Item 
        Draws3Right, // Item 
        Draws4Left, // Item 
        Draws4Right, // Item 
        Bed1Top,
        Bed1Bottom,
        Bed2TopLeft,
        Bed2TopRight,
        Bed2BottomLeft,
        Bed2BottomRight,
        Bed3TopLeft,
        Bed3TopRight,
        Bed3BottomLeft,
        Bed3BottomRight,
        DiningTable1, // Item 
        DiningTable2, // Item 
        WaterMachine1, // Item 
        WaterMachineBottle1, // Item 
        DiningChair1, // Item 
        DiningChair2, // Item 
        KitchenCabinet1, // Item 
        KitchenCabinet2, // Item 
        KitchenCabinet3, // Item 
        KitchenCupboard1, // Item 
        BedroomCupboard1, // Item 
        BedroomCupboard2, // Item 
        BedroomCupboard3, // Item 
        Bath1, // Item 
        Taps1, // Item 
        Taps2, // Item 
        Sink1, // Item 
        Sink2, // Item 
        ExtractorFan1, // Item 
        Hob1, // Item 
        Shelf1, // Item 
        Shelf2, // Item 
        Shelf3, // Item 
        SmallLightWhite, // Item 
        SmallLightGreen, // Item 
        SmallLightRed, // Item 
        SmallLightBlue, // Item 
        SmallLightPurple, // Item 
        SmallLightOrange, // Item 
        SmallLightYellow, // Item 
        /// <summary>
        /// SmallLightYellow is 171, so any entry added before this line collides with 172.
        /// </summary>
        TallStoneTower = 172,
        TorchOnGround,
        TorchOnGroundFlipped,
        BenchStoneTwoSided,
        CornerRoundUp,
        WineCupSmall,
        StatueTorchHoldingSmallOnePieceRight,
        MetalBottleTwoPiece,
        BottleWhole,
        DarkWineBottleWhole,
        StoolCushioned,
        Stool,
        
        /// <summary>
        /// Stool is 183. New entries go after it and must stay below 255.
        /// </summary>
        None = 255 // Grow from the right, so don't change other values
    }
}
