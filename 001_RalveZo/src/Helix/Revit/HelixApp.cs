/*
 * Revit external application that stores itself as the static Instance at startup and caches its
 * assembly and directory. It also initializes Revit.Async's RevitTask, builds the Helix ribbon and
 * subscribes to failure processing, and shutdown removes that subscription. Other code reaches the
 * running app through Instance, which stays null until Startup runs; Analytics.TriggerEvent then
 * skips the event. When the active view moves to another document with live sync on, live sync is
 * restarted.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI.Events;
using RalveZo.Revit;
using RalveZo.Helix.Revit.Settings;
using RalveZo.Helix.Revit.UI.ViewModels;
using System;
using System.Reflection;
using System.Collections.Generic;

namespace RalveZo.Helix.Revit
{
    [Transaction(TransactionMode.Manual)]
	[Regeneration(RegenerationOption.Manual)]
	[Journaling(JournalingMode.UsingCommandData)]
	public class HelixApp : EvolveExternalApplication
	{

		#region Constants

		public const string Name = "Helix Model Builder";

		#endregion



		#region Private Fields & Properties

		/// <summary>
		/// Set only in Startup and not cleared in Shutdown.
		/// </summary>
		private static HelixApp app;

		#endregion



		#region Public Properties

		/// <summary>
		/// Returns the stored instance; callers must allow for null, as Analytics.TriggerEvent
		/// does.
		/// </summary>
		public static HelixApp Instance { get => app; }

		public override string AppGuid
		{
			get { return "GUID"; }
		}

		protected override string GoogleAnalyticsAppId { get { return "YOUR_GOOGLE_ANALYTICS_ID"; } }

		/// <summary>
		/// Both assembly properties are filled in Startup, so they hold no value before it runs.
		/// </summary>
		public override Assembly Assembly { get; protected set; }

		public override string AssemblyPath { get; protected set; }

		#region Ribbon Helpers

		/// <summary>
		/// Kept on the instance rather than only in a local list; the same object is also placed in
		/// buildItems, which is how it gets onto the ribbon.
		/// </summary>
		internal RibbonHelper.RibbonButton<BuildModelLiveCommand> SyncModelToHubPushButton { get; set; }

		#endregion

		#endregion



		#region Overrides

		/// <summary>
		/// app is assigned first so Instance is already set for anything that runs during the later
		/// steps, including ribbon setup.
		/// </summary>
		protected override Result Startup()
		{
			try
			{
                //Initialize static app
                app = this;

                //Cache and initialize services
                Assembly = Assembly.GetExecutingAssembly();
                AssemblyPath = RalveZo.Revit.AssemblyUtil.GetAssemblyDirectory();
                // RevitTask is given the UI controlled application here, during startup, before
                // any command can use it.
                global::Revit.Async.RevitTask.Initialize(UiControlledApplication);

                //Create Ribbon Buttons
                InitializeRibbon();

                //Wire Additional Revit Events
                UiControlledApplication.ControlledApplication.FailuresProcessing += OnFailuresProcessing;
            }
            catch (Exception ex)
			{
				// A throw in any step skips those after it; for example a ribbon failure leaves
				// FailuresProcessing unsubscribed, yet Instance and the assembly fields stay set.
				TaskDialog.Show("Error in OnStartup method", ex.ToString());
				return Result.Failed;
			}

			return Result.Succeeded;
		}

		/// <summary>
		/// Shutdown only undoes the event subscription; ribbon items and the static instance are
		/// left as they are.
		/// </summary>
		protected override Result Shutdown()
		{
			try
			{
				// Removes the same handler method that Startup added.
				UiControlledApplication.ControlledApplication.FailuresProcessing -= OnFailuresProcessing;
            }
            catch (Exception ex)
			{
				TaskDialog.Show("Error in OnShutdown method", ex.ToString());
				return Result.Failed;
			}

			return Result.Succeeded;

		}

		/// <summary>
		/// All groups go into one "Helix" tab and one "RalveZo" panel. The order of the AddButtons
		/// calls sets their left-to-right order, and each group, the last included, is followed by
		/// a separator.
		/// </summary>
		private void InitializeRibbon()
		{


            #region Ribbon Setup

            // The \n in Text breaks the button label across two lines.
            SyncModelToHubPushButton = new RibbonHelper.RibbonButton<BuildModelLiveCommand>()
			{
				Text = "Live Sync\nModel",
				Tooltip = "Actively loads and creates the current Helix Model",
				IconName = "Resources.SyncModel_32x32px.png",
				HelpUrl = "https://forum.example/t/load-model"
			};

            // Each list becomes one group of buttons; buildItems pairs the one-shot load command
            // with the live sync button created above.
            List<RibbonHelper.RibbonButton> buildItems = new List<RibbonHelper.RibbonButton>()
			{
				new RibbonHelper.RibbonButton<BuildModelCommand>()
				{
					Text = "Load Model",
					Tooltip = "Load and create the current Helix Model",
					IconName = "Resources.DownModel_32x32px.png",
					HelpUrl = "https://forum.example/t/load-model"
				},
				SyncModelToHubPushButton
			};

			List<RibbonHelper.RibbonButton> modelItems = new List<RibbonHelper.RibbonButton>()
			{
				new RibbonHelper.RibbonButton<ExportModelToHubCommand>()
				{
					Text = "Export \n Active View",
					Tooltip = "Exports all elements from the active view to be imported into SketchUp",
					IconName = "Resources.UpModel_32x32px.png",
					HelpUrl = "https://forum.example/t/export-model"
				},
			};

			List<RibbonHelper.RibbonButton> mappingItems = new List<RibbonHelper.RibbonButton>()
			{
				new RibbonHelper.RibbonButton<OpenDWGToRevitCommand>()
				{
					Text = "Map / Load \nDWG",
					Tooltip = "Allows a user to map a DWG to build Revit elements from layers",
					IconName = "Resources.DownDWG_32x32px.png",
					HelpUrl = "https://forum.example/t/map-dwg"
				}
			};

			List<RibbonHelper.RibbonButton> typeItems = new List<RibbonHelper.RibbonButton>()
			{
				new RibbonHelper.RibbonButton<RevitTypesToHubCommand>()
				{
					Text = "Sync\nFamily Types",
					Tooltip = "Send current project family types to be used in SketchUp",
					IconName = "Resources.UpFamily_32x32px.png",
					HelpUrl = "https://forum.example/t/sync-family-types"
				},
				new RibbonHelper.RibbonButton<ExportLevelsToHubCommand>()
				{
					Text = "Export \nLevels",
					Tooltip = "Exports all levels from a 3D view to be imported into SketchUp",
					IconName = "Resources.UpLevel_32x32px.png",
					HelpUrl = "https://forum.example/t/export-model"
				}
			};

			List<RibbonHelper.RibbonButton> reportAndHelpItems = new List<RibbonHelper.RibbonButton>()
			{
				new RibbonHelper.RibbonButton<ShowStatusReportCommand>()
				{
					Text = "Status\nReport",
					Tooltip = "Displays the status of all Synced Geometry. Reports success/failure",
					IconName = "Resources.StatusReport_32x32px.png",
					HelpUrl = "https://forum.example/t/status-report"
				},
				new RibbonHelper.RibbonButton<ForumsCommand>()
				{
					Text = "Forums",
					Tooltip = "Opens the Discourse Forums website, where you can find further support from the RalveZo Team and other members",
					IconName = "Resources.Forums_32x32px.png",
					HelpUrl = "https://forum.example/helix-support"
				},
			};

            // Resulting left-to-right order: family types and levels, then Load Model and Live
            // Sync, then Export Active View, then Map / Load DWG, then Status Report and Forums.
            RibbonHelper.AddButtons(UiControlledApplication, typeItems, tabName: "Helix", panelName: "RalveZo");
            RibbonHelper.AddPanelSeparator(UiControlledApplication, tabName: "Helix", panelName: "RalveZo");
            RibbonHelper.AddButtons(UiControlledApplication, buildItems, tabName: "Helix", panelName: "RalveZo");
            RibbonHelper.AddPanelSeparator(UiControlledApplication, tabName: "Helix", panelName: "RalveZo");
            RibbonHelper.AddButtons(UiControlledApplication, modelItems, tabName: "Helix", panelName: "RalveZo");
            RibbonHelper.AddPanelSeparator(UiControlledApplication, tabName: "Helix", panelName: "RalveZo");
            RibbonHelper.AddButtons(UiControlledApplication, mappingItems, tabName: "Helix", panelName: "RalveZo");
            RibbonHelper.AddPanelSeparator(UiControlledApplication, tabName: "Helix", panelName: "RalveZo");
            RibbonHelper.AddButtons(UiControlledApplication, reportAndHelpItems, tabName: "Helix", panelName: "RalveZo");
            RibbonHelper.AddPanelSeparator(UiControlledApplication, tabName: "Helix", panelName: "RalveZo");

            #endregion

        }

        /// <summary>
        /// PreviousActiveView is null on the first activation, so Equals compares with null,
        /// returns false and the branch runs; switching between two views of the same document
        /// skips it.
        /// </summary>
        protected override void OnViewActivated(UIApplication uiapp, ViewActivatedEventArgs e)
        {
            if (!e.CurrentActiveView.Document.Equals(e.PreviousActiveView?.Document))
            {
                // With live sync on, it is stopped for the previous document and started again for
                // the newly active one using project id "1", as the load command does.
                if (RunModes.LiveSyncModelEnabled)
                {
                    Helix.Revit.BuildModelLiveCommand.ToggleLiveBuildModel(CurrentUIDocument, CurrentDocument, "1");
                    Helix.Revit.BuildModelLiveCommand.ToggleLiveBuildModel(CurrentUIDocument, CurrentDocument, "1");
                }

            }
        }

        /// <summary>
        /// The accessor is fetched but no failure is resolved or removed here, so Revit keeps
        /// handling every failure itself.
        /// </summary>
        private void OnFailuresProcessing(object sender, FailuresProcessingEventArgs e)
        {
            FailuresAccessor accessor = e.GetFailuresAccessor();
        }

        private void OnApplicationInitialized(object sender, ApplicationInitializedEventArgs args) { }
        private void OnDocumentOpened(object sender, DocumentOpenedEventArgs args) { }
		private void OnDocumentSaved(object sender, DocumentSavedEventArgs args) { }
		private void OnDocumentSavedAs(object sender, DocumentSavedAsEventArgs args) { }
		private void OnProgressChanged(object sender, ProgressChangedEventArgs progressChangedEventArgs) { }
		private void OnDocumentClosing(object sender, DocumentClosingEventArgs args) { }
		private void OnDocumentClosed(object sender, DocumentClosedEventArgs args) { }

        #endregion

    }

}
