/*
 * Exports the active 3D view to the hub by running Revit's CustomExporter with a
 * HelixExportContext, posting the context's ModelString under a project id, and then sending the
 * project's family types through RevitTypesToHubCommand. The static ExportErrors list is cleared
 * before and after each export, so anything added to it while the export runs appears in the
 * completion dialog. Analytics events mark the start, the completion and any failure. Any
 * exception, including the non-3D-view check, is caught and reported in a failure dialog.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using CSharpAnalytics;
using RalveZo.Helix.Revit.Exceptions;
using RalveZo.Helix.Revit.HelperClasses;
using RalveZo.Revit;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalveZo.Helix.Revit
{
    [Transaction(TransactionMode.Manual)]
    public class ExportModelToHubCommand : EvolveRevitCommand
    {
        /// <summary>
        /// Public static and shared across calls; it only holds entries during a running export,
        /// because ExportView3D clears it at both ends.
        /// </summary>
        public static List<string> ExportErrors { get; } = new List<string>();

        public override Result Execute(UIApplication uiapp)
        {
            var uidoc = uiapp.ActiveUIDocument;
            var document = uidoc.Document;
            // The project id is always passed as the fixed string "1".
            ExportView3D(uiapp, document, "1");
            return Result.Succeeded;
        }


        void ExportView3D(UIApplication uiapp, Document doc, string projectId)
        {

            Analytics.TriggerEvent(HelixApp.Instance, "Export Model to Hub Events", "Export To Hub - Started");

            // Clear all errors from previous exports.
            ExportErrors.Clear();

            try
            {
                // The check sits inside the try, so this HelixExceptionWithDialog is caught below
                // and its message is shown in the "Export Failed" dialog.
                if (!(doc.ActiveView is View3D))
                {
                    Analytics.TriggerEvent(HelixApp.Instance, "Export Model to Hub Events", "Export Model To Hub - Exception - Not a 3D view");
                    throw new HelixExceptionWithDialog("To export your Revit model, your active view must be a 3D view.");
                }

                // Setup the exporter
                var context = new HelixExportContext(doc);
                var exporter = new CustomExporter(doc, context);
                // With ShouldStopOnError false, the export carries on past errors in individual
                // elements instead of aborting the whole export.
                exporter.ShouldStopOnError = false;

                // Export the model
                exporter.Export(doc.ActiveView);

                // Send to model to HUB
                HubService.PostExportData(projectId, context.ModelString);

                // Send the family types to the HUB
                var revitTypesToHubCommand = new RevitTypesToHubCommand();
                // This runs only after the model post returns without throwing. A failure here
                // still reaches the catch, so the user sees "Export Failed" even though the model
                // was already posted.
                revitTypesToHubCommand.SendCurrentProjectFamilyTypesToHub(uiapp, doc, projectId, false);

                // Tell the user it's done. This feels anticlimactic...
                var taskDialog = new TaskDialog("Export Complete")
                {
                    MainInstruction = "Export Complete!",
                };

                if (ExportErrors.Any())
                {
                    // With two errors the expanded text is "2", a blank line, and then each
                    // message on its own line.
                    taskDialog.ExpandedContent = ExportErrors.Count.ToString()
                        + System.Environment.NewLine + System.Environment.NewLine
                        + string.Join(System.Environment.NewLine, ExportErrors);
                }
                taskDialog.Show();

                Analytics.TriggerEvent(HelixApp.Instance, "Export Model to Hub Events", "Export Model to Hub - Completed");
            }
            catch (Exception ex)
            {
                // The exception message goes in the main instruction and the stack trace in the
                // expandable section.
                var taskDialog = new TaskDialog("Export Failed")
                {
                    MainInstruction = "Failed to export the model. Try exporting less 3d geometry" + System.Environment.NewLine + System.Environment.NewLine + "Error Message: " + ex.Message,
                    ExpandedContent = ex.StackTrace
                };
                taskDialog.Show();

                // The full exception text is sent as the event's action label.
                Analytics.TriggerEvent(HelixApp.Instance, "Export Model to Hub Events", ex.ToString(), false);
            }

            // Clear Errors
            ExportErrors.Clear();

        }

    }
}
