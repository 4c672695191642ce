/*
 * Builds the Revit model from the hub's SketchUp data for project id "1". It fetches and parses
 * model and mapping JSON, then loads and syncs elements and processes materials. Finally it
 * assigns materials to matching subcategories. Statuses from each stage collect in one list, which
 * is posted to the hub and shown in the status report. Any exception ends the run in an error
 * dialog and an analytics event.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RalveZo.BIM;
using RalveZo.Helix.Revit.Exceptions;
using RalveZo.Helix.Revit.Models;
using RalveZo.Helix.Revit.UI.ViewModels;
using RalveZo.Revit;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalveZo.Helix.Revit
{
    [Transaction(TransactionMode.Manual)]
    public class BuildModelCommand : EvolveRevitCommand
    {
        /// <summary>
        /// Always reports Succeeded, because CreateModelByProjectId catches every exception itself
        /// and shows its own dialog, so a failed import never reaches Revit as Failed.
        /// </summary>
        public override Result Execute(UIApplication uiapp)
        {
            UIDocument uidoc = uiapp.ActiveUIDocument;
            Document doc = uidoc.Document;

            // Main Execution
            CreateModelByProjectId(uidoc, doc, "1");

            return Result.Succeeded;
        }


        /// <summary>
        /// Steps run in a fixed order inside one try block, so the first throw skips all later
        /// steps; for example an empty mapping string stops the run before any parsing or Revit
        /// change, and nothing is posted to the hub.
        /// </summary>
        internal static void CreateModelByProjectId(UIDocument uidoc, Document doc, string id)
        {
            try
            {
                #region Analytics Event

                Analytics.TriggerEvent(HelixApp.Instance, "Load Model Events", "Create Model Initialized", isButton: true);

                #endregion

                #region 1.0 - Clear Status Report Object To Show Status Of Elements Created

                // Cleared first so the report holds only this run's statuses; after a failed run
                // the report is left empty rather than showing the previous run.
                StatusReportViewModel.Instance.ClearStatuses();

                #endregion

                #region 1.1 - Get Current Data From Hub

                //Get SketchUp Geometry and Mapping
                var modelJson = HubService.ModelJsonStringByProjectId(id);
                // Null and empty both count as no model; the thrown message reaches the user as
                // the main content of the error dialog below.
                if (string.IsNullOrEmpty(modelJson)) { throw new HelixExceptionWithDialog("Current model is empty. \n\nMaybe map/export a model from SketchUp first?"); }
                var mappingJson = HubService.GetMappingJsonStringByProjectId(id);
                if (string.IsNullOrEmpty(mappingJson)) { throw new HelixExceptionWithDialog("Mapping is empty. \n\nMaybe create mapping in Sketchup first?"); }

                #endregion

                #region 2.0 - Convert JSON Strings to C# Classes - Parse SketchUp Model

                // 2.1 - Model Geometry
                Model model = HelixUtilities.ParseModel(modelJson);

                // 2.2 - Mapping
                List<MappableSketchupEntity> mappings = HelixUtilities.ParseMapping(mappingJson);

                #endregion

                #region 3.0 - Load In Elements From Model

                // 3.0 (a) - Load model with liquid and mapping data
                HelixModel helixModel = ModelLoader.Load(doc, model, mappings);

                // 3.0 (b) - Sync elements with Revit Build Model Logic
                List<HelixElementStatus> statuses = ModelBuilder.SyncModel(doc, uidoc, helixModel);

                #endregion

                #region 4.0 -

                // Material mappings and statuses are appended to the shared lists, so the posted
                // report includes material results.
                var (materialMappings, materialStatuses) = MaterialLoader.ProcessMaterials(doc, helixModel, mappings);
                mappings.AddRange(materialMappings);
                statuses.AddRange(materialStatuses);                

                // Runs after AddRange so its "Materials" check also covers mappings produced by
                // MaterialLoader, not only the parsed ones.
                SetObjectStyles(doc, mappings);

                #endregion

                #region 5.0 - Cleanup / Close Transaction / Post Status Report back to SketchUp

                HubService.PostImportStatus(id, statuses);
                StatusReportViewModel.Instance.UpdateStatuses(statuses);

                #endregion

            }
            catch (Exception ex)
            {
                #region Error Dialog

                // The exception message becomes the visible dialog text, and the stack trace and
                // inner exception text go in the expandable section; a null inner exception leaves
                // that part blank.
                string expandedBanner = ex.Message;
                string detailedNotes = $"{ex.StackTrace}{Environment.NewLine}";
                detailedNotes += $"{Environment.NewLine}Inner Exception: {Environment.NewLine}{ex.InnerException?.ToString()}";
                detailedNotes += $"{Environment.NewLine}Stack Trace: {Environment.NewLine}{ex.StackTrace}";

                TaskDialog dialog = new TaskDialog("RalveZo Helix - Error")
                {
                    MainInstruction = "Helix has encoutnered an error while importing the SketchUp model.",
                    MainContent = expandedBanner,
                    ExpandedContent = detailedNotes,
                };
                
                dialog.Show();

                #endregion

                //Event to Analytics
                Analytics.TriggerEvent(HelixApp.Instance, "Global Exception Handler - Build Model Command", ex.ToString(), isButton: false);

            }

        }

        /// <summary>
        /// Does nothing unless at least one mapping has category "Materials", but then it tries
        /// every mapped entry. Names are compared without case, so entity "Brick" matches subcategory
        /// "brick".
        /// </summary>
        private static void SetObjectStyles(Document doc, List<MappableSketchupEntity> mappings)
        {
            // Assign Material to SketchUp created SUBCategories
            if (!mappings.Any() || !mappings.Any(m => m.MappedTo?.MappableCategory == "Materials"))
                return;

            // Both lookups are collected once before the transaction and then searched in memory
            // for each mapping.
            List<Category> subcategories = new FilteredElementCollector(doc).OfClass(typeof(GraphicsStyle)).ToElements().Cast<GraphicsStyle>().Select(e => e.GraphicsStyleCategory).ToList();
            List<Material> materials = new FilteredElementCollector(doc).OfClass(typeof(Material)).Cast<Material>().ToList();

            using (Transaction trans = HelixUtilities.SetFailureHandling(new Transaction(doc, "Set Object Styles")))
            {
                trans.Start();
                // Entries not mapped to anything have no Revit material to assign.
                foreach (MappableSketchupEntity mapping in mappings.Where(m => m.MappedTo != null))
                {
                    // The SketchUp name is matched in its NameDxfSafe form, not as stored on the
                    // entity, while the Revit material name is used unchanged.
                    string sketchupMaterialName = mapping.EntityName.NameDxfSafe();
                    string revitMaterialName = mapping.MappedTo.FamilyName;

                    // With duplicate names, FirstOrDefault means the first subcategory or material
                    // in collector order wins.
                    Category subCategory = subcategories.FirstOrDefault(g => g.Name.ToLower() == sketchupMaterialName.ToLower());
                    Material material = materials.FirstOrDefault(m => m.Name.ToLower() == revitMaterialName.ToLower());

                    // A mapping with no matching subcategory or no matching material is skipped
                    // without adding a status.
                    if (subCategory == null || material == null)
                        continue;

                    subCategory.Material = material;
                }
                trans.Commit();
            }

        }

    }
}
