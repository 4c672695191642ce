/*
 * Defines the fields of an analytics event and turns them into one compact JSON string for
 * tracking. Subclasses supply the app, user, domain and file values. Json.NET includes the
 * non-public members because each one carries JsonProperty.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RestApi
{
    public abstract class EvolveAnalyticsEventAbstract
    {
        [JsonProperty]
        protected abstract string AppName { get; }

        [JsonProperty]
        protected abstract string AppVersion { get; }

        [JsonProperty]
        protected string ProgramName { get; set; } = null;

        [JsonProperty]
        protected string ProgramVersion { get; set; } = null;

        [JsonProperty]
        protected abstract string User { get; }

        [JsonProperty]
        protected abstract string Domain { get; }

        [JsonProperty]
        protected abstract string ProjectFileName { get; }

        [JsonProperty]
        protected DateTime DateTime { get; } = DateTime.UtcNow.ToLocalTime();

        [JsonProperty]
        protected string ECategory { get; set; } = null;

        [JsonProperty]
        protected string EDescription { get; set; } = null;

        [JsonProperty]
        protected bool IsButtonPress { get; set; } = false;

        [JsonProperty]
        protected string ElementsProcessedType { get; set; } = null;

        [JsonProperty]
        protected int ElementsProcessedCount { get; set; } = 0;

        /// <summary>
        /// Shared across all events; EvolveAnalytics adds to it, and each event's constructor sets
        /// it back to zero.
        /// </summary>
        [JsonProperty]
        public static int ElementsProcessedCountStatic { get; set; } = 0;

        protected EvolveAnalyticsEventAbstract() { }

        protected string SerializeEvent()
        {
            // Boolean values are written as strings, leaving the text of string values as it is.
            var json = JObject.FromObject(this);
            // Example: {"IsButtonPress":true} becomes {"IsButtonPress":"true"}; numbers and nulls
            // stay as they are.
            foreach (var property in json.Properties().Where(p => p.Value.Type == JTokenType.Boolean))
                property.Value = (bool)property.Value ? "true" : "false";
            string jsonValue = json.ToString(Formatting.None);
            // Every # is dropped, in keys and in values alike: "Room #2" becomes "Room 2".
            jsonValue = FindAndReplaceStrings(jsonValue, "#", ""); // The `#` char breaks Google Analytics.

            return jsonValue;
        }

        private string FindAndReplaceStrings(string inputString, string strToReplace, string strNew)
        {
            // Splitting on the token and joining with the new text replaces every occurrence;
            // "a#b#" splits into a, b and an empty string and joins to "ab".
            List<string> outputList = inputString.Split(new string[] { strToReplace }, StringSplitOptions.None).ToList();
            return string.Join(strNew, outputList);
        }
    }
}
