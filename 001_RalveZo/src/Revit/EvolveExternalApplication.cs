/*
 * Base class for a Revit add-in. OnStartup records the controlled application, the parsed Revit
 * version and the main window handle, runs the subclass's Startup, subscribes to view activation
 * and document closing and creates the analytics object; OnShutdown runs Shutdown and
 * unsubscribes. Between the two, the handlers keep the current UI document, document and view in
 * step with the active view, clear them when that document closes, and then forward to the
 * subclass's overloads.
 */
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI.Events;
using System;
using System.Linq;
using System.Reflection;

namespace RalveZo.Revit
{
	public abstract class EvolveExternalApplication : IEvolveExternalApplication, Autodesk.Revit.UI.IExternalApplication
	{
		/// <summary>
		/// Static, so one window handle is shared by every instance; RevitWindowHandle reads it.
		/// </summary>
		static IntPtr revitHandle;
		public abstract Assembly Assembly { get; protected set; }
		/// <summary>
		/// Gives the alphabetically least namespace among the assembly's types, leaving out null
		/// ones and those containing RevitTestKit or Common; it is null if none remain.
		/// </summary>
		public string Namespace => Assembly.ManifestModule.GetTypes()
			.Where(x => x.Namespace != null && !x.Namespace.Contains("RevitTestKit") && !x.Namespace.Contains("Common"))
			.Min(t => t.Namespace);

		public abstract string AssemblyPath { get; protected set; }
		public IntPtr RevitWindowHandle => revitHandle;
		/// <summary>
		/// Stays 0 when Revit's version number does not parse as an integer.
		/// </summary>
		public int RevitVersion { get; private set; }
		public static Autodesk.Revit.UI.UIControlledApplication UiControlledApplication { get; internal set; }
		public EvolveRevitAnalytics AppAnalytics { get; private set; }
		protected abstract string GoogleAnalyticsAppId { get; }
		public string AppName => AssemblyUtil.GetAssemblyNameOnly(Assembly);
		public string AppVersion => AssemblyUtil.GetAssemblyVersionStr(Assembly);
		public abstract string AppGuid { get; }

		public Autodesk.Revit.UI.UIDocument CurrentUIDocument { get; internal set; }
		public Autodesk.Revit.DB.Document CurrentDocument { get; internal set; }
		public Autodesk.Revit.DB.View CurrentActiveView { get; internal set; }

		#region Event Initialization

		public Autodesk.Revit.UI.Result OnStartup(Autodesk.Revit.UI.UIControlledApplication uiControlApp)
		{
			try
			{
				UiControlledApplication = uiControlApp;
				var applicationVersion = UiControlledApplication.ControlledApplication.VersionNumber;
				bool parsing = int.TryParse(applicationVersion, out var version);
				if (parsing) RevitVersion = version;
				revitHandle = UiControlledApplication.MainWindowHandle;
				// Startup runs before the subscriptions, so if it throws, the handlers are never
				// attached; a Failed result from it is still followed by subscription.
				var startupResult = Startup();
				UiControlledApplication.ViewActivated += OnViewActivated;
				UiControlledApplication.ControlledApplication.DocumentClosing += OnDocumentClosing;
				AppAnalytics = new EvolveRevitAnalytics(this, GoogleAnalyticsAppId);
				return startupResult;
			}
			catch (Exception ex)
			{
				Autodesk.Revit.UI.TaskDialog.Show("Error in Startup method", ex.ToString());
				if (ex is ReflectionTypeLoadException typeLoadException)
				{
					UI.UIUtil.ShowRevitDialogMessage("Loader Exceptions", typeLoadException.LoaderExceptions[0].Message);
				}
				return Autodesk.Revit.UI.Result.Failed;
			}
		}

		/// <summary>
		/// Reads Revit's UIApplication from a non-public instance field, named m_uiapplication for
		/// version 2017 or later and m_application otherwise, including when the version does not
		/// parse.
		/// </summary>
		public static Autodesk.Revit.UI.UIApplication ReflectExtractUIApplication(Autodesk.Revit.UI.UIControlledApplication uiControlledApplication)
		{
			var versionNumber = uiControlledApplication.ControlledApplication.VersionNumber;
			string fieldName;
			if (int.TryParse(versionNumber, out var version) && version >= 2017)
				fieldName = "m_uiapplication";
			else fieldName = "m_application";

			var fieldInfo = uiControlledApplication.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic);
			return (Autodesk.Revit.UI.UIApplication)fieldInfo.GetValue(uiControlledApplication);
		}

		public Autodesk.Revit.UI.Result OnShutdown(Autodesk.Revit.UI.UIControlledApplication application)
		{
			try
			{
				// Shutdown runs first; unsubscribing goes through the static
				// UiControlledApplication rather than the application argument.
				var result = Shutdown();
				UiControlledApplication.ViewActivated -= OnViewActivated;
				UiControlledApplication.ControlledApplication.DocumentClosing -= OnDocumentClosing;
				return result;
			}
			catch (Exception ex)
			{
				Autodesk.Revit.UI.TaskDialog.Show("Error in Shutdown method", ex.ToString());
				return Autodesk.Revit.UI.Result.Failed;
			}
		}

		#endregion

		/// <summary>
		/// Logic to use when a Revit view is activated.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void OnViewActivated(object sender, ViewActivatedEventArgs e)
		{
			var uiapp = sender as Autodesk.Revit.UI.UIApplication;

			// Save current document and view
			if (UpdateViewAndDocumentOnViewActivated)
			{
				// The first activation has no previous view, so the document is always taken then.
				if (!e.CurrentActiveView.Document.Equals(e.PreviousActiveView?.Document))
				{
					// The document is refreshed only when the newly active view belongs to a
					// different document than the previous view.
					CurrentUIDocument = uiapp.ActiveUIDocument;
					CurrentDocument = CurrentUIDocument.Document;
				}

				CurrentActiveView = e.CurrentActiveView;
			}
			// Because uiapp is typed UIApplication, this calls the abstract two-argument overload
			// rather than itself, and it runs whether or not tracking is on.
			OnViewActivated(uiapp, e);
		}

		/// <summary>
		/// Logic to use when a Revit document is about to close.
		/// </summary>
		/// <param name="app"></param>
		/// <param name="args"></param>
		protected virtual void OnDocumentClosing(Autodesk.Revit.UI.UIApplication app, DocumentClosingEventArgs args) { }

		private void OnDocumentClosing(object sender, DocumentClosingEventArgs args)
		{
			var uiapp = sender as Autodesk.Revit.UI.UIApplication;
			// Tracked state is cleared only when the closing document is the tracked one; the
			// subclass hook runs in every case.
			if (CurrentDocument != null && CurrentDocument.Equals(args.Document))
			{
				CurrentDocument = null;
				CurrentUIDocument = null;
				CurrentActiveView = null;
			}

			OnDocumentClosing(uiapp, args);
		}

		protected abstract Autodesk.Revit.UI.Result Startup();
		protected abstract Autodesk.Revit.UI.Result Shutdown();
		protected abstract void OnViewActivated(Autodesk.Revit.UI.UIApplication uiapp, Autodesk.Revit.UI.Events.ViewActivatedEventArgs e);
		/// <summary>
		/// Subclasses can return false to keep the view handler from tracking the current document
		/// and view.
		/// </summary>
		protected virtual bool UpdateViewAndDocumentOnViewActivated { get; set; } = true;
	}
}
