/*
 * Sets up a Google Analytics session through the CSharpAnalytics library and creates events
 * against it. The constructor records the app details, the machine's domain name and a SHA-256
 * hash of the Windows account name, then starts measurement in the background. Each
 * EvolveAnalyticsEvent later reads these values and the WfAutoMeasure client from this object. A
 * static counter on the event base class can be raised here, and each new event resets it.
 */
using CSharpAnalytics;
using System;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;

namespace RestApi
{
    public class EvolveAnalytics
    {
        internal WinFormAutoMeasurement WfAutoMeasure { get; set; } = null;

        internal string Domain { get; } = null;
        internal string User { get; } = null;
        internal string AppName { get; } = null;
        internal string AppVersion { get; } = null;
        internal string ProgramName { get; } = null;
        internal string ProgramVersion { get; } = null;
        internal string FileName { get; set; } = null;

        public EvolveAnalytics(string id, string appName, string appVersion, string programName, string programVersion)
        {
            AppName = appName;
            AppVersion = appVersion;
            ProgramName = programName;
            ProgramVersion = programVersion;

            Domain = GetDomainName();
            User = HashByString(GetAnalyticsUser());

            // LoadAnalytics is async void, so the constructor returns at its first await while
            // Start is still running on a pool thread.
            LoadAnalytics(id);
        }

        public void TriggerAnalyticsEvent(string category, string description, bool isButton, string elemProcessedType = null, int elemProcessedCount = 0)
        {
            // The event's constructor sends the event, so creating it is all that is needed; the
            // instance is not kept.
            new EvolveAnalyticsEvent(this, category, description, isButton, elemProcessedType, elemProcessedCount);
        }

        /// <summary>
        /// Adds to the counter that all events share; each new event sets it back to zero.
        /// </summary>
        public static void IncreaseStaticMemberCounter(int amountToAdd = 1)
        {
            EvolveAnalyticsEventAbstract.ElementsProcessedCountStatic += amountToAdd;
        }

        #region Analytics Internal Helpers

        private string GetAnalyticsUser()
        {
            return WindowsIdentity.GetCurrent().Name;
        }

        /// <summary>
        /// This will hash the given string
        /// </summary>
        private string HashByString(string value)
        {
            // A null or empty name yields an empty string rather than the hash of empty input.
            if (String.IsNullOrEmpty(value))
                return String.Empty;

            using (var sha256 = new SHA256Managed())
            {
                var textData = Encoding.UTF8.GetBytes(value);
                var hash = sha256.ComputeHash(textData);
                // BitConverter gives pairs such as "3F-A0"; removing the dashes leaves 64
                // uppercase hex characters for the 32-byte hash.
                return BitConverter.ToString(hash).Replace("-", String.Empty);
            }
        }

        private string GetDomainName()
        {
            var domainLabel = IPGlobalProperties.GetIPGlobalProperties().DomainName;
            // A machine outside a domain reports an empty name, which is sent as NONE instead.
            if (domainLabel == "")
            {
                return "NONE";
            }
            else
            {
                return domainLabel;
            }
        }

        private async void LoadAnalytics(string googleAnalyticsAppId)
        {
            try
            {
                // Assigned before the first await, so it is already set when the constructor
                // returns.
                WfAutoMeasure = new WinFormAutoMeasurement(AppName ?? "");

                // The reported name joins AppName and ProgramVersion; for example, "Hub" and "1.0"
                // give "Hub | 1.0 |".
                var gaConfig = new MeasurementConfiguration(googleAnalyticsAppId, AppName + " | " + ProgramVersion + " |", AppVersion);

                // Five seconds between uploads.
                var uploadInterval = new TimeSpan(0, 0, 5);

                // https://stackoverflow.com/questions/53953125/cant-send-user-ip-to-google-analytics
                gaConfig.AnonymizeIp = false;

                await Task.Run(() =>
                {
                    WfAutoMeasure.Start(gaConfig, User, uploadInterval);
                });
            }
            catch (Exception e)
            {
                // Errors only reach debug output, and the constructor has already returned.
                Debug.WriteLine("loading analytics for hub: " + e.Message);
            }
        }

        #endregion
    }
}
