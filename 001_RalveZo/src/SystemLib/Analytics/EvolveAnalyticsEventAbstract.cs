using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace RalveZo.SystemLib.Analytics
{
	/// <summary>
	/// Payload of one analytics event. Subclasses supply the app, user and file fields, and the
	/// base holds the per-event values.
	/// </summary>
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

		/// <summary>
		/// Shared by every event instance, not per event.
		/// </summary>
		[JsonProperty]
		public static int ElementsProcessedCountStatic { get; set; }

		protected EvolveAnalyticsEventAbstract()
		{
			// Equal to local now. It is taken when the event is built, not when it is sent.
			DateTime = DateTime.UtcNow.ToLocalTime();
		}

		// Required because the client refuses to track non-strings. Have to manually "true" into a true string by replacing each occurance with a double quoted word //
		protected string SerializeEvent()
		{
			string output = JsonConvert.SerializeObject(this);
			// Example: {"IsButtonPress":true} becomes {"IsButtonPress":"true"}.
			output = FindAndReplaceStrings(output, "true", "\"true\"");
			output = FindAndReplaceStrings(output, "false", "\"false\"");
			// Every "#" is removed, including any inside string values.
			output = FindAndReplaceStrings(output, "#", "");
			return output;
		}

		private string FindAndReplaceStrings(string inputString, string strToReplace, string srtNew)
		{
			// Replaces every occurrence. Example: "a#b#" with "#" and "" gives "ab".
			List<string> outputList = inputString.Split(new string[] { strToReplace }, StringSplitOptions.None).ToList();
			return string.Join(srtNew, outputList);
		}

	}
}
