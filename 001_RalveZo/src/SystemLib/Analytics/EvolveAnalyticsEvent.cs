/*
 * One analytics event: the constructor copies the app details from its owning EvolveAnalytics,
 * fills in the event fields, sends the serialized event through the measurement client, and then
 * zeroes the shared static element counter.
 */
using CSharpAnalytics;

namespace RalveZo.SystemLib.Analytics
{
	public class EvolveAnalyticsEvent : EvolveAnalyticsEventAbstract
	{
		private readonly EvolveAnalytics analytics;

		protected override string AppName => analytics.AppName;
		protected override string AppVersion => analytics.AppVersion;
		protected override string User => analytics.User;
		protected override string Domain => analytics.Domain;
		protected override string ProjectFileName => analytics.FileName;

		// Assigns all the attributes, required and not and then sends the TrackingEvent //
		internal EvolveAnalyticsEvent(EvolveAnalytics a, string category, string description, bool isButton, string elemProcessedType = null, int elemProcessedCount = 0)
		{
			analytics = a;
			ECategory = category;
			EDescription = description;
			IsButtonPress = isButton;
			ElementsProcessedType = elemProcessedType;
			ElementsProcessedCount = elemProcessedCount;
			try
			{
				// Any exception while sending, including one from a missing client, is caught and
				// ignored, so a failed send does not reach the caller.
				analytics.WfAutoMeasure.Client.TrackEvent(SerializeEvent(), ECategory, User, 1, false);
			}
			catch (System.Exception)
			{
			}
			// The counter is reset even when sending failed.
			ElementsProcessedCountStatic = 0; // Reset static Element Counter for the next event
		}
	}
}
