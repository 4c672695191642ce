/*
 * Defines two exception types that carry a message. HelixExceptionWithDialog shows a Revit task
 * dialog with that message as soon as it is constructed, which is before any catch block runs.
 * HelixException can also hold the text of an inner exception.
 */
using Autodesk.Revit.UI;

namespace RalveZo.Helix.Revit.Exceptions
{
	public class HelixExceptionWithDialog : System.Exception
	{
		public override string Message { get; }

		public HelixExceptionWithDialog(string message)
			: base(message)
		{
			Message = message;

			// Display a dialog.
			TaskDialog exceptionDialog = new TaskDialog("Helix - Exception");
			exceptionDialog.MainContent = message;
			exceptionDialog.Show();
		}
	}

	public class HelixException : System.Exception
	{
		public override string Message { get; }
		/// <summary>
		/// Kept as plain text; the base InnerException is left unset because only the message is
		/// passed to base.
		/// </summary>
		public string InnerExceptionMessage { get; }

		public HelixException(string message)
			: base(message)
		{
			Message = message;
		}

		public HelixException(string message, string innerExceptionMessage)
			: base(message)
		{
			Message = message;
			InnerExceptionMessage = innerExceptionMessage;
		}
	}
}
