// Stand-in for the analytics plug-in (TORVONO.FlurryAnalytics): each call becomes one log line, parameters in the given order.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TORVONO
{
    public class FlurryAnalytics
    {
        public static FlurryAnalytics Instance { get; } = new FlurryAnalytics();

        public void SetUserId(string userId) => Debug.Log("Analytics: user id " + userId);

        public void StartSession(string androidApiKey, string iosApiKey, bool sendCrashReports) => Debug.Log("Analytics: session started");

        public void LogEvent(string eventName) => Debug.Log("Analytics: event " + eventName);

        public void LogEventWithParameters(string eventName, Dictionary<string, string> parameters) =>
            Debug.Log("Analytics: event " + eventName + " {" + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value)) + "}");
    }
}
