// Stand-in for the CSharpAnalytics measurement client: the analytics service can't be had here.
// The client keeps every event it is given, in order, and sends nothing.
using System;
using System.Collections.Generic;

namespace CSharpAnalytics
{
    public class MeasurementConfiguration
    {
        public MeasurementConfiguration(string accountId, string applicationName, string applicationVersion) { }

        public bool AnonymizeIp { get; set; } = true;
    }

    public class TrackedEvent
    {
        public string Action { get; set; }
        public string Category { get; set; }
    }

    public class MeasurementAnalyticsClient
    {
        private static readonly List<TrackedEvent> tracked = new List<TrackedEvent>();

        /// <summary>Every event tracked by any client of this process, oldest first.</summary>
        public static IList<TrackedEvent> TrackedEvents
        {
            get { lock (tracked) return tracked.ToArray(); }
        }

        public void TrackEvent(string action, string category, string label = null, int? value = null, bool nonInteraction = false)
        {
            lock (tracked)
                tracked.Add(new TrackedEvent { Action = action, Category = category });
        }
    }

    public class WinFormAutoMeasurement
    {
        public WinFormAutoMeasurement(string applicationName) { }

        public MeasurementAnalyticsClient Client { get; } = new MeasurementAnalyticsClient();

        /// <summary>Nothing is uploaded: the events stay with the client.</summary>
        public void Start(MeasurementConfiguration configuration, string launchKind, TimeSpan? uploadInterval = null) { }
    }
}
