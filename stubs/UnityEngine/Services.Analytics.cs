// Stand-in for the Unity Analytics and Unity Ads services (UnityEngine.Analytics, UnityEngine.Advertisements):
// services that can't be had here. Analytics keeps the events it is sent; ads are never ready and never show.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok }

    public static class Analytics
    {
        /// <summary>Every event sent, in order.</summary>
        public static readonly List<(string name, IDictionary<string, object> data)> Events = new List<(string, IDictionary<string, object>)>();
        public static AnalyticsResult CustomEvent(string name, IDictionary<string, object> data)
        {
            Events.Add((name, data));
            return AnalyticsResult.Ok;
        }
    }
}

namespace UnityEngine.Advertisements
{
    public static class Advertisement
    {
        public static bool isInitialized { get; private set; }
        public static bool isShowing => false;
        public static bool isSupported => true;
        public static void Initialize(string appId, bool testMode) => isInitialized = true;
        /// <summary>No ad is ever ready here.</summary>
        public static bool IsReady() => false;
        public static void Show() { }
    }
}
