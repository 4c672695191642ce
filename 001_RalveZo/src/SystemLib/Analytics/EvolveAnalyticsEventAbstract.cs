/*
 * Base for analytics events: subclasses supply the app, user, domain and file details, and the
 * members marked JsonProperty, protected ones included, become the JSON text that SerializeEvent
 * builds for the tracking client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RalveZo.SystemLib.Analytics
{
	public abstract class EvolveAnalyticsEventAbstract
	{
		[JsonProperty]
		protected abstract string AppName { get; }

		[JsonProperty]
		protected abstract string AppVersion { get; }

		[JsonProperty]
		protected abstract string User { get; }

		[JsonProperty]
		protected abstract string Domain { get; }

		[JsonProperty]
		protected abstract string ProjectFileName { get; }

		[JsonProperty]
		protected DateTime DateTime { get; }

		[JsonProperty]
		protected string ECategory { get; set; }

		[JsonProperty]
		protected string EDescription { get; set; }

		[JsonProperty]
		protected bool IsButtonPress { get; set; }

		[JsonProperty]
		protected string ElementsProcessedType { get; set; }

		[JsonProperty]
		protected int ElementsProcessedCount { get; set; }

		[JsonProperty]
		public static int ElementsProcessedCountStatic { get; set; }

		protected EvolveAnalyticsEventAbstract()
		{
			// The timestamp is fixed in local time when the event object is created.
			DateTime = DateTime.UtcNow.ToLocalTime();
		}

		// Required because the client refuses to track non-strings: boolean values are written as the strings "true" and "false".
		protected string SerializeEvent()
		{
			// Example: {"IsButtonPress":true} becomes {"IsButtonPress":"true"}; the text of string values stays as it is.
			var json = JObject.FromObject(this);
			foreach (var property in json.Properties().Where(p => p.Value.Type == JTokenType.Boolean))
				property.Value = (bool)property.Value ? "true" : "false";
			string output = json.ToString(Formatting.None);
			// Every # character is removed from the whole JSON text, in keys and values alike.
			output = FindAndReplaceStrings(output, "#", "");
			return output;
		}

		private string FindAndReplaceStrings(string inputString, string strToReplace, string strNew)
		{
			// Splitting on the text and joining with the replacement replaces every occurrence, so
			// "a#b#c" with "#" and "" gives "abc".
			List<string> outputList = inputString.Split(new string[] { strToReplace }, StringSplitOptions.None).ToList();
			return string.Join(strNew, outputList);
		}

	}
}
