namespace JalleNor.PixCraft.Player
{
    /// <summary>
    /// Defines what the player is currently doing
    /// </summary>
    public enum PlayerStates
    {
        /// <summary>
        /// Idle is 0, so a state left at its default reads as Idle.
        /// </summary>
        Idle,
        Building,
        Mining,
        InteractingWithNPC,
        UsingItem
    }
}
