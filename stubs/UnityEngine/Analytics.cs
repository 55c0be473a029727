// Stand-in for Unity Analytics (UnityEngine.Analytics.AnalyticsEvent): events are printed, not sent.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled, TooManyItems, SizeLimitReached, TooManyRequests, InvalidData, UnsupportedPlatform }

    public static class AnalyticsEvent
    {
        public static AnalyticsResult Custom(string eventName, IDictionary<string, object> eventData = null)
        {
            // Prints the event instead of sending it, so the result is always Ok, where Unity
            // Analytics can also return results such as TooManyRequests.
            Console.WriteLine("Unity Analytics event: " + EventText.Format(eventName, eventData));
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult LevelComplete(int levelIndex, IDictionary<string, object> eventData = null)
        {
            var data = new Dictionary<string, object> { { "level_index", levelIndex } };
            foreach (KeyValuePair<string, object> pair in eventData ?? data)
            {
                data[pair.Key] = pair.Value;
            }
            return Custom("level_complete", data);
        }
    }

    /// <summary>The printed form of an event shared by the analytics stand-ins: NAME {k=v, ...}.</summary>
    internal static class EventText
    {
        public static string Format<T>(string name, IEnumerable<KeyValuePair<string, T>> pairs)
        {
            return name + " {" + string.Join(", ", (pairs ?? new KeyValuePair<string, T>[0])
                .Select(p => p.Key + "=" + Convert.ToString(p.Value, CultureInfo.InvariantCulture))) + "}";
        }
    }
}
