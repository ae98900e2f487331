namespace JalleNor.PixCraft.World.Weather
{
    /// <summary>
    /// state contains the state, the starting hour and finishing hour and the percentage of occurrence in the given hours.
    /// </summary>
    public struct WeatherStateDescriptor
    {
        public readonly WeatherStates WeatherState;
        public readonly int StartingHour;
        public readonly int FinishingHour;
        public readonly float PercentageOfOccurrence;

        /// <summary>
        /// Stores the arguments as given: hours and percentage are not range-checked, and the start
        /// hour is not checked against the finish hour.
        /// </summary>
        public WeatherStateDescriptor(WeatherStates weatherState, int startingHour, int finishingHour, float percentageOfOccurrence)
        {
            WeatherState = weatherState;
            StartingHour = startingHour;
            FinishingHour = finishingHour;
            PercentageOfOccurrence = percentageOfOccurrence;
        }
    }
}
