/*
 * Collects usage analytics for a Revit add-in and sends them through the CSharpAnalytics
 * measurement client. The constructor records the Revit version, a SHA-256 hash of the Windows
 * account name and the network domain. It then starts the client with those values, so
 * LoadAnalyticProperties must run before LoadAnalytics. Each TriggerAnalyticsEvent call builds a
 * private event whose constructor sends it at once. IncreaseStaticMemberCounter adds to a static
 * count shared by all events, and each event resets that count. Errors while starting or sending
 * are swallowed.
 */
using CSharpAnalytics;
using RalveZo.SystemLib.Analytics;

using System;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using System.Security.Principal;


namespace RalveZo.Revit
{
    public class EvolveRevitAnalytics
    {

        protected EvolveExternalApplication evolveApp { get; }

        /// <summary>
        /// Created in LoadAnalytics and stays null if its construction throws. Sending then fails
        /// inside the event's catch block and is dropped.
        /// </summary>
        protected internal WinFormAutoMeasurement WfAutoMeasure { get; set; }

        /// <summary>
        /// Holds the uppercase hex SHA-256 hash of the Windows account name, not the name itself;
        /// it is empty if that name is empty.
        /// </summary>
        public string CurrentUser { get; internal set; }

        public string Domain { get; internal set; }

        public string RevitVersion { get; internal set; }

        public string RevitVersionYear { get; internal set; }

        public EvolveRevitAnalytics(EvolveExternalApplication app, string guid)
        {
            evolveApp = app;
            // Must run before LoadAnalytics, which reads RevitVersion and CurrentUser.
            LoadAnalyticProperties(EvolveExternalApplication.UiControlledApplication.ControlledApplication);
            LoadAnalytics(guid, evolveApp.AppName, evolveApp.AppVersion);
        }


        public void TriggerAnalyticsEvent(string category, string description, bool isButton, string elemProcessedType = null, int elemProcessedCount = 0)
        {
            // The object is not kept, because constructing it is what sends the event.
            new EvolveRevitAnalyticsEvent(this, category, description, isButton, elemProcessedType, elemProcessedCount);
        }


        /// <summary>
        /// Adds to the static count shared by all events, which the next sent event resets. For
        /// example, three default calls followed by an event report 3.
        /// </summary>
        public static void IncreaseStaticMemberCounter(int amountToAdd = 1)
        {
            EvolveAnalyticsEventAbstract.ElementsProcessedCountStatic += amountToAdd;
        }


        private class EvolveRevitAnalyticsEvent : EvolveAnalyticsEventAbstract
        {
            private readonly EvolveRevitAnalytics analytics;

            protected override string ProjectFileName
            {
                // Reads through to the application on each access, so it gives the path of
                // whichever document is current at that moment.
                get => analytics.evolveApp.CurrentDocument.PathName;
            }
            protected override string AppName
            {
                get => analytics.evolveApp.AppName;
            }
            protected override string AppVersion
            {
                get => analytics.evolveApp.AppVersion;
            }

            protected string ProgramVersion
            {
                get => analytics.RevitVersion;
            }
            protected string ProgramVersionYear
            {
                get => analytics.RevitVersionYear;
            }
            protected override string User
            {
                get => analytics.CurrentUser;
            }
            protected override string Domain
            {
                get => analytics.Domain;
            }

            internal EvolveRevitAnalyticsEvent(EvolveRevitAnalytics a, string category, string description, bool isButton, string elemProcessedType = null, int elemProcessedCount = 0)
            {
                analytics = a;
                ECategory = category;
                EDescription = description;
                IsButtonPress = isButton;
                ElementsProcessedType = elemProcessedType;
                ElementsProcessedCount = elemProcessedCount;

                try
                {
                    // The hashed user is passed as the user identity, and any exception from
                    // sending is discarded here.
                    a.WfAutoMeasure.Client.TrackEvent(SerializeEvent(), ECategory, User);
                }
                catch (Exception)
                {
                }
                // Runs after the send attempt whether or not it succeeded, so the accumulated
                // count is cleared even when the event was lost.
                EvolveAnalyticsEventAbstract.ElementsProcessedCountStatic = 0;
            }
        }


        private string GetAnalyticsUser()
        {
            return WindowsIdentity.GetCurrent().Name;
        }
        private string HashByString(string value)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;

            using (var sha = new SHA256Managed())
            {
                byte[] textData = Encoding.UTF8.GetBytes(value);
                byte[] hash = sha.ComputeHash(textData);
                // BitConverter separates the byte pairs with hyphens; removing them leaves 64 hex
                // characters for the 32-byte hash.
                return BitConverter.ToString(hash).Replace("-", string.Empty);
            }
        }

        private string GetDomainName()
        {
            string domain = IPGlobalProperties.GetIPGlobalProperties().DomainName;
            // An empty domain name is reported as NONE.
            if
                (domain == "")
            {
                return "NONE";
            }
            else
            {
                return domain;
            }
        }

        private void LoadAnalyticProperties(Autodesk.Revit.ApplicationServices.ControlledApplication app)
        {
            // Joined as "name | build"; LoadAnalytics also appends this string to the app name it
            // reports.
            RevitVersion = app.VersionName + " | " + app.VersionBuild;

            RevitVersionYear = app.VersionNumber;

            CurrentUser = HashByString(GetAnalyticsUser());

            Domain = GetDomainName();
        }

        private void LoadAnalytics(string googleAnalyticsAppId, string appName, string appVersion)
        {
            try
            {
                WfAutoMeasure = new WinFormAutoMeasurement(appName ?? "");
                // The reported application name is the add-in name followed by " | " and the Revit
                // version string built earlier.
                var configuration = new MeasurementConfiguration(googleAnalyticsAppId, appName + " | " + RevitVersion, appVersion);
                
                // Five seconds, passed to Start as the upload interval.
                TimeSpan uploadInterval = new TimeSpan(0, 0, 5);

                // Client IP addresses are sent without anonymization.
                configuration.AnonymizeIp = false;
                WfAutoMeasure.Start(configuration, CurrentUser, uploadInterval);

            }
            catch (Exception)
            {
            }
        }
    }
}
