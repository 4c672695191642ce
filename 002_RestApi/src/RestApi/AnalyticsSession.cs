namespace RestApi // Need this namespace to initiate EvolveAnalytics
{
    /// <summary>
    /// The single process-wide analytics instance, created by the first triggered event.
    /// </summary>
    public static class AnalyticsSession
    {
        public static EvolveAnalytics CurrentAnalytics { get; set; } = null;
    }
}
