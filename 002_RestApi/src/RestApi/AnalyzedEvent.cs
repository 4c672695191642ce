/*
 * Holds one analytics event as posted by a client and forwards it to the single shared
 * EvolveAnalytics session, creating that session on the first event.
 */
namespace RestApi
{
    public class AnalyzedEvent
    {
        private string GoogleAnalyticsAppId => "UA-XXXXXXXXX-X";
        private static readonly object SessionLock = new object();
        public string AppName { get; set; }
        public string AppVersion { get; set; }
        public string ProgramName { get; set; }
        public string ProgramVersion { get; set; }
        public string Category { get; set; }
        public string Description { get; set; }
        public bool IsButton { get; set; }

        public void Trigger()
        {
            // Requests run on several threads: only one of them starts the session.
            lock (SessionLock)
            {
                if (AnalyticsSession.CurrentAnalytics == null)
                {
                    // The session keeps the app and program details of the first event; later
                    // events that carry other values are still reported under those details.
                    AnalyticsSession.CurrentAnalytics = new EvolveAnalytics(GoogleAnalyticsAppId, AppName, AppVersion, ProgramName, ProgramVersion);
                }
            }

            // Sent outside the lock; the processed type and count passed here are always null and
            // zero.
            AnalyticsSession.CurrentAnalytics.TriggerAnalyticsEvent(Category, Description, IsButton, null, 0);
        }
    }
}
