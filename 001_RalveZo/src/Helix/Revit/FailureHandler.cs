/*
 * Preprocesses Revit transaction failures by walking the failure messages in order and recording
 * each one's description and severity in the public properties. Warnings are deleted. On the first
 * non-warning failure it tries to resolve that failure and then asks Revit to roll the transaction
 * back. If every message is a warning, processing continues and the transaction can commit. The
 * properties therefore describe the failure that caused the rollback, or otherwise the last
 * message handled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace RalveZo.Helix.Revit
{
	public class FailureHandler : IFailuresPreprocessor
	{
		public string ErrorMessage { get; set; }
		public string ErrorSeverity { get; set; }

		public FailureHandler()
		{
			// These start empty rather than null, so callers can read them before any failure has
			// been processed.
			ErrorMessage = "";
			ErrorSeverity = "";
		}

		public FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor)
		{
			IList<FailureMessageAccessor> failureMessages = failuresAccessor.GetFailureMessages();
			foreach (FailureMessageAccessor failureMessageAccessor in failureMessages)
			{
				try
				{
					ErrorMessage = failureMessageAccessor.GetDescriptionText();
				}
				catch
				{
					ErrorMessage = "";
				}
				try
				{
					var fSeverity = failureMessageAccessor.GetSeverity();
					ErrorSeverity = fSeverity.ToString();
					if (fSeverity == FailureSeverity.Warning)
					{
						// Deleting a warning removes it without stopping the transaction.
						failuresAccessor.DeleteWarning(failureMessageAccessor);
					}
					else
					{
						if (failureMessageAccessor.HasResolutions())
						{
							if (failuresAccessor.IsFailureResolutionPermitted(failureMessageAccessor, FailureResolutionType.MoveElements))
							{
								failureMessageAccessor.SetCurrentResolutionType(FailureResolutionType.MoveElements);
								failuresAccessor.ResolveFailure(failureMessageAccessor);
							}
							else
							{
								// Tries every other resolution type except the current one,
								// MoveElements, Invalid and one further value excluded by its
								// integer. It stops at the first type whose ResolveFailure call
								// does not throw.
								var failureResolution =
									from f in Enum.GetValues(typeof(FailureResolutionType)).Cast<FailureResolutionType>()
									where
									f != failureMessageAccessor.GetCurrentResolutionType() && f != FailureResolutionType.MoveElements &&
									f != FailureResolutionType.Invalid && (int)f != 100000
									select f;

								bool resolved = false;
								foreach (var f in failureResolution)
								{
									failureMessageAccessor.SetCurrentResolutionType(f);
									try
									{
										failuresAccessor.ResolveFailure(failureMessageAccessor);
										resolved = true;
									}
									catch { }

									if (resolved)
									{
										break;
									}
								}
							}
						}
						// This is reached whether or not a resolution succeeded, so later messages
						// in the list are never examined.
						return FailureProcessingResult.ProceedWithRollBack;
					}
				}
				catch
				{
					// An error while handling one message is only logged, and the loop moves on to
					// the next message.
					Analytics.TriggerEvent(HelixApp.Instance, "Failure Handling", "Failure Handling - Issue Occurred Processing Revit Failure", false, "Revit Failure");
				}
			}
			return FailureProcessingResult.Continue;
		}
	}
}
