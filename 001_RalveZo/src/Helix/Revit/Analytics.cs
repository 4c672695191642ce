/*
 * Forwards an analytics event to the given app's analytics object, passing each argument through
 * by name; a null app makes the call do nothing, so callers need no check.
 */
using RalveZo.Revit;

namespace RalveZo.Helix.Revit
{
    internal static class Analytics
    {
        #region Static Convenience Methods

        internal static void TriggerEvent(HelixApp app, string category, string description, bool isButton = false, string elemProcessedType = null, int elemProcessedCount = 0)
        {
            if (app != null)
                app.AppAnalytics.TriggerAnalyticsEvent(category: category, description: description, isButton: isButton, elemProcessedType: elemProcessedType, elemProcessedCount: elemProcessedCount);
        }

        #endregion
    }
}
