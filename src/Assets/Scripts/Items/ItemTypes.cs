namespace JalleNor.PixCraft.Items
{
    /// <summary>
    /// Each item derived from IActivatableItem has type that defines how it should be handled
    /// </summary>
    public enum ItemTypes
    {
        /// <summary>
        /// None is explicitly 0, so an unset ItemTypes value means None.
        /// </summary>
        None=0,
        Dynomite,
        MapMarker,
        StandardItem,
        TreasureChest,
        StandardDoor,
        AnimationOnOff,
        AnimalEgg
    }
}
