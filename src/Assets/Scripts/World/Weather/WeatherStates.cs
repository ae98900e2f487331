namespace JalleNor.PixCraft.World.Weather
{
    /// <summary>
    /// Describes what weather is happening
    /// </summary>
    public enum WeatherStates
    {
        /// <summary>
        /// Sunny is 0, so an unset weather value reads as Sunny.
        /// </summary>
        Sunny,
        Raining
    }
}
