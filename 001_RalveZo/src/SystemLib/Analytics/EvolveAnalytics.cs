using CSharpAnalytics;
using System;
using System.Net.NetworkInformation;

namespace RalveZo.SystemLib.Analytics
{
	/// <summary>
	/// Sends usage events for one add-in. Domain and User are read once here and reused by every
	/// event.
	/// </summary>
	public class EvolveAnalytics
	{
		internal WinFormAutoMeasurement WfAutoMeasure { get; set; }
		internal string Domain { get; }
		internal string User { get; }
		internal string AppName { get; }
		internal string AppVersion { get; }
		internal string FileName { get; set; }

		public EvolveAnalytics(string appName, string appVersion, string id)
		{
			AppName = appName;
			AppVersion = appVersion;
			// Domain and User must be set before LoadAnalytics runs, because User is passed to
			// Start.
			Domain = GetDomainName();
			User = GetAnalyticsUser();
			LoadAnalytics(id, AppName, AppVersion);
		}

		/// <summary>
		/// Google Analytics Instantiates a new GoogleAnalytics with properties of the EvolveAnalytics controller that are Required to make a complete analytics event
		/// </summary>
		/// <param name="category">Required Parameter; must be a valid Google Analytics Category</param>
		/// <param name="description">Required Parameter; Must be a valid Google Analaytics Description </param>
		/// <param name="isButton">Available to allow for filtering of event data, if desired</param>
		/// <param name="elemProcessedType">OPTIONAL, but requires that elemProcessedCount is also passed to be populated with data on the Analytics event</param>
		/// <param name="elemProcessedCount">OPTIONAL, but requires that elemProcessedType is also passed to be populated with data on the Analytics event</param>
		public void TriggerAnalyticsEvent(string category, string description, bool isButton, string elemProcessedType = null, int elemProcessedCount = 0)
		{
			// Building the event sends it.
			new EvolveAnalyticsEvent(this, category, description, isButton, elemProcessedType, elemProcessedCount);
		}

		/// <summary>
		/// Increases the Analytics.TriggerAnalyticsEvent Count of Elements Processed by the passed value
		/// </summary>
		public static void IncreaseStaticMemberCounter(int amountToAdd = 1)
		{
			// The counter is shared by all instances, and each event resets it to zero after
			// sending.
			EvolveAnalyticsEventAbstract.ElementsProcessedCountStatic += amountToAdd;
		}

		private string GetAnalyticsUser()
		{
			var domainName = IPGlobalProperties.GetIPGlobalProperties().DomainName;
			return "IP ADDRESS: " + domainName;
		}

		private string GetDomainName()
		{
			var domain = IPGlobalProperties.GetIPGlobalProperties().DomainName;
			// An empty domain name is reported as "NONE", so the Domain field is not left empty.
			if (domain == "")
			{
				return "NONE";
			}
			return domain;
		}

		private void LoadAnalytics(string googleAnalyticsAppId, string appName, string appVersion)
		{
			try
			{
				// Every failure in this block is caught and dropped, so tracking problems do not
				// stop construction. WfAutoMeasure may then be null or not started.
				WfAutoMeasure = new WinFormAutoMeasurement(appName ?? "");
				// The second argument is the app name plus a separator, e.g. "Tool" gives "Tool |
				// ".
				var configuration = new MeasurementConfiguration(googleAnalyticsAppId, $"{appName} | ", appVersion);
				var uploadInterval = new TimeSpan(0, 0, 5);
				configuration.AnonymizeIp = false;
				WfAutoMeasure.Start(configuration, User, uploadInterval);
			}
			catch (System.Exception)
			{
			}
		}
	}
}
