// Stand-in for the Unity Analytics and Unity Ads services (UnityEngine.Analytics, UnityEngine.Advertisements):
// services that can't be had here. Analytics keeps the events it is sent and logs each; ads are never ready and never show.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok }

    public static class Analytics
    {
        /// <summary>Every event sent, in order (each also logged as a line: name and data).</summary>
        public static readonly List<(string name, IDictionary<string, object> data)> Events = new List<(string, IDictionary<string, object>)>();
        public static AnalyticsResult CustomEvent(string name, IDictionary<string, object> data)
        {
            Events.Add((name, data));
            Debug.Log($"analytics: {name} {string.Join(", ", data.Select(d => $"{d.Key}={d.Value}"))}");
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
