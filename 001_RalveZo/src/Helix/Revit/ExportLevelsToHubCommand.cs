/*
 * Sends the levels visible in the active 3D view to the hub under project "1" and shows the number
 * sent in a Revit dialog. Each level becomes a HelixLevel carrying its name, unique id, project
 * elevation and its bounding box in that view.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Linq;
using RalveZo.BIM;
using Level = Autodesk.Revit.DB.Level;
using RalveZo.Helix.Revit.Exceptions;
using RalveZo.Helix.Revit.Models;
using RalveZo.Revit;
using RalveZo.Helix.Revit.Settings;

namespace RalveZo.Helix.Revit
{
    [Transaction(TransactionMode.Manual)]
    public class ExportLevelsToHubCommand : EvolveRevitCommand
    {
        public override Result Execute(UIApplication uiapp)
        {
            UIDocument uidoc = uiapp.ActiveUIDocument;
            Document document = uidoc.Document;
            ExportLevels(document);
            return Result.Succeeded;
        }

        private void ExportLevels(Document document)
        {
            Analytics.TriggerEvent(HelixApp.Instance, "Export to Hub Events", "Export Levels To Hub - Started", true);

            try
            {
                // Levels are collected and measured through the active view, which must be a 3D
                // view.
                if (!(document.ActiveView is View3D))
                {
                    Analytics.TriggerEvent(HelixApp.Instance, "Export to Hub Events", "Export Levels To Hub - Exception - Not a 3D view", true);
                    throw new HelixExceptionWithDialog("To export your Revit levels, your active view must be a 3D view.");
                }

                // Scoping the collector to the active view limits the export to levels visible
                // there.
                var levels = new FilteredElementCollector(document, document.ActiveView.Id).OfClass(typeof(Level))
                    .Cast<Level>().ToList();

                if (!levels.Any())
                {
                    Analytics.TriggerEvent(HelixApp.Instance, "Export to Hub Events", "Export Levels To Hub - Exception - No Levels in current view", true);
                    throw new HelixExceptionWithDialog("No Levels to export!");
                }

                // The level name goes into SketchupTypeName, and each bounding box is taken in the
                // active view.
                var helixLevels = levels.Select(l => new HelixLevel()
                {
                    SketchupTypeName = l.Name,
                    RevitId = l.UniqueId,
                    Category = BimType.Levels,
                    Elevation = l.ProjectElevation,
                    BoundingBox = BoundingBox.ByBoundingBoxXYZ(l.get_BoundingBox(document.ActiveView))
                }).ToList();

                // The dialog only appears after the post returns, so a failed post shows no count.
                HubService.PostRevitLevels("1", helixLevels);
                var dialog = new Autodesk.Revit.UI.TaskDialog("Helix - Levels Export");
                dialog.MainInstruction = "Levels - Export To Hub - Complete!";
                dialog.MainContent = $"{helixLevels.Count} Levels Synced";
                dialog.Show();
                Analytics.TriggerEvent(HelixApp.Instance, "Export to Hub Events", "Export Levels To Hub - Completed", true);
            }
            catch (Exception e)
            {
                // Every exception, including the two thrown above, ends here and is sent to
                // analytics with its full text and a false flag; the command still returns
                // Succeeded.
                Analytics.TriggerEvent(HelixApp.Instance, "Export Levels to Hub Event", $"{e}", false);
            }
        }
        
        }
}
