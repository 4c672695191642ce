/*
 * Sends one analytics event as soon as it is constructed, filling the serialized fields from the
 * shared EvolveAnalytics instance and from the call's arguments.
 */
using CSharpAnalytics;
using Newtonsoft.Json;
using System;
using System.Diagnostics;

namespace RestApi
{
    public class EvolveAnalyticsEvent : EvolveAnalyticsEventAbstract
    {
        private readonly EvolveAnalytics analytics;

        /// <summary>
        /// These read through to the analytics instance at serialization time, so a FileName set
        /// later is picked up by later events.
        /// </summary>
        protected override string AppName { get => analytics.AppName; }
        protected override string AppVersion { get => analytics.AppVersion; }
        protected override string User { get => analytics.User; }
        protected override string Domain { get => analytics.Domain; }
        protected override string ProjectFileName { get => analytics.FileName; }

        internal EvolveAnalyticsEvent(EvolveAnalytics a, string category, string description, bool isButton, string elemProcessedType = null, int elemProcessedCount = 0)
        {
            analytics = a;

            ProgramName = a.ProgramName;
            ProgramVersion = a.ProgramVersion;

            ECategory = category;
            EDescription = description;
            IsButtonPress = isButton;
            ElementsProcessedType = elemProcessedType;
            ElementsProcessedCount = elemProcessedCount;

            try
            {
                // Passes the JSON text, the category, the hashed user and a value of 1. Any error
                // is only written to debug output, so the caller still succeeds.
                analytics.WfAutoMeasure.Client.TrackEvent(SerializeEvent(), ECategory, User, 1, false);
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
            }

            // reset counter
            ElementsProcessedCountStatic = 0;
        }
    }
}
