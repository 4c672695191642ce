/*
 * Collects the active document's basic and curtain wall types, roof, ceiling and floor types,
 * window and door families, and materials, and turns each into a MappableRevitFamily. It then adds
 * fixed entries built per category for direct shapes, DXF, OBJ and topography, and posts the
 * combined list to the hub under a project id. Execute passes the id "1" and returns Succeeded.
 * After the post, a window listing the exported families may be opened, but only if none is open
 * already. Analytics events mark the start and the completion, and any exception is caught and
 * logged rather than rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using CSharpAnalytics;
using RalveZo.Helix.Revit.Models;
using RalveZo.Helix.Revit.UI.Views;
using RalveZo.Helix.Revit.UI.ViewModels;
using RalveZo.Revit;
using Revit.Async;

namespace RalveZo.Helix.Revit {
    /// <summary>
    /// In manual mode Revit starts no transaction for the command, so any change to the document
    /// would need a transaction of its own.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class RevitTypesToHubCommand : EvolveRevitCommand {
        /// <summary>
        /// Returns Succeeded even when the export fails, because SendCurrentProjectFamilyTypesToHub
        /// catches its own exceptions.
        /// </summary>
        public override Result Execute(UIApplication uiapp) {
            UIDocument uidoc = uiapp.ActiveUIDocument;
            Document doc = uidoc.Document;

            // Export the Types and Families in the current project.
            SendCurrentProjectFamilyTypesToHub(uiapp, doc, "1");

            return Result.Succeeded;
        }

        /// <summary>
        /// Passing showDialog as false posts to the hub with no window. Failures are only logged to
        /// analytics, so the caller cannot tell whether the post happened.
        /// </summary>
        public void SendCurrentProjectFamilyTypesToHub(UIApplication uiapp, Document doc, string projectId, bool showDialog = true) {
            try {
                Analytics.TriggerEvent(HelixApp.Instance, "Load Model Events", "Current Types to Hub - Started");

                // Get the types and families from the current project.
                var wallTypes = new FilteredElementCollector(doc).OfClass(typeof(WallType)).Cast<WallType>();
                // wallTypes is not materialized, so this filter and the next each make their own
                // pass over the collector. Only the Basic and Curtain kinds are kept, which leaves
                // stacked walls out of the export.
                var basicWallTypes = wallTypes.Where(q => q.Kind == WallKind.Basic).ToList();
                var curtainWallTypes = wallTypes.Where(q => q.Kind == WallKind.Curtain).ToList();
                var roofTypes = new FilteredElementCollector(doc).OfClass(typeof(RoofType)).Cast<RoofType>().ToList();
                var ceilingTypes = new FilteredElementCollector(doc).OfClass(typeof(CeilingType)).Cast<CeilingType>().ToList();
                var floorTypes = new FilteredElementCollector(doc).OfClass(typeof(FloorType)).Cast<FloorType>().ToList();
                var families = new FilteredElementCollector(doc).OfClass(typeof(Family)).Cast<Family>();
                // Families are matched by comparing the integer value of their category id with
                // the built-in category. Families in any other category are not exported by this
                // branch.
                var windowFamilies = families.Where(f => f.FamilyCategoryId.IntegerValue == (int) BuiltInCategory.OST_Windows).ToList();
                var doorFamilies = families.Where(f => f.FamilyCategoryId.IntegerValue == (int) BuiltInCategory.OST_Doors).ToList();
                var materials = new FilteredElementCollector(doc).OfClass(typeof(Material)).Cast<Material>();

                var mappableBasicWallTypes = basicWallTypes.Select(wallType => wallType.ToMappableFamily()).ToList();
                // Curtain walls differ from basic walls only by the true flag passed to the
                // conversion.
                var mappableCurtainWallTypes = curtainWallTypes.Select(wallType => wallType.ToMappableFamily(true)).ToList();
                var mappableRoofTypes = roofTypes.Select(roofType => roofType.ToMappableFamily()).ToList();
                var mappableCeilingTypes = ceilingTypes.Select(ceilingType => ceilingType.ToMappableFamily()).ToList();
                var mappableFloorTypes = floorTypes.Select(floorType => floorType.ToMappableFamily()).ToList();
                // SelectMany flattens the result, because one family can yield several mappable
                // entries.
                var mappableWindowFamilies = windowFamilies.SelectMany(family => family.ToMappableFamilies(doc, "Windows")).ToList();
                var mappableDoorFamilies = doorFamilies.SelectMany(family => family.ToMappableFamilies(doc, "Doors")).ToList();
                var mappedMaterials = materials.Select(material => material.ToMappableFamily()).ToList();

                // Each pair holds a built-in category and the display name sent with its
                // direct-shape entry.
                var directCategories = new List<(BuiltInCategory id, string name)>() {
                    (BuiltInCategory.OST_Walls, "Walls"),
                    (BuiltInCategory.OST_Roofs, "Roofs"),
                    (BuiltInCategory.OST_Ceilings, "Ceilings"),
                    (BuiltInCategory.OST_Floors, "Floors"),
                    (BuiltInCategory.OST_Windows, "Windows"),
                    (BuiltInCategory.OST_Doors, "Doors"),
                    (BuiltInCategory.OST_Casework, "Casework"),
                    (BuiltInCategory.OST_Furniture, "Furniture"),
                    (BuiltInCategory.OST_StairsRailing, "Railings"),
                    (BuiltInCategory.OST_Ramps, "Ramp"),
                    (BuiltInCategory.OST_Stairs, "Stairs"),
                    (BuiltInCategory.OST_Site, "Site"),
                    (BuiltInCategory.OST_LightingFixtures, "Light Fixtures"),
                    (BuiltInCategory.OST_PlumbingFixtures, "Plumbing Fixtures"),
                    (BuiltInCategory.OST_SpecialityEquipment, "Specialty Equipment")
                };

                // This list feeds both the DXF and the OBJ entries below. Adding a category here
                // therefore adds it once for each format.
                var dxfCategories = new List<(BuiltInCategory id, string name)>() {
                    (BuiltInCategory.OST_Casework, "Casework"),
                    (BuiltInCategory.OST_Columns, "Columns"),
                    (BuiltInCategory.OST_Entourage, "Entourage"),
                    (BuiltInCategory.OST_Furniture, "Furniture"),
                    (BuiltInCategory.OST_FurnitureSystems, "Furniture Systems"),
                    (BuiltInCategory.OST_StairsRailing, "Railings"),
                    (BuiltInCategory.OST_Site, "Site"),
                    (BuiltInCategory.OST_LightingFixtures, "Light Fixtures"),
                    (BuiltInCategory.OST_MechanicalEquipment, "Mechanical Equipment"),
                    (BuiltInCategory.OST_Planting, "Planting"),
                    (BuiltInCategory.OST_PlumbingFixtures, "Plumbing Fixtures"),
                    (BuiltInCategory.OST_SpecialityEquipment, "Specialty Equipment"),
                };

                // Each category yields exactly one entry per format, so the counts are fixed: 15
                // direct-shape, 12 DXF and 12 OBJ entries.
                var directCategoryMappedFamilies = directCategories.Select(c => HelixUtilities.CreateMappableDirectShape((int) c.id, c.name)).ToList();
                var dxfCategoryMappedFamilies = dxfCategories.Select(c => HelixUtilities.CreateMappableDXF((int) c.id, c.name)).ToList();
                var objCategoryMappedFamilies = dxfCategories.Select(c => HelixUtilities.CreateMappableOBJ((int) c.id, c.name)).ToList();

                // Topography gets a single entry of its own, made by a separate helper.
                var topographyFamily = new List<MappableRevitFamily>() {
                    HelixUtilities.CreateMappableTopography((int) BuiltInCategory.OST_Topography,"Topography"),
                };

                // Combine all families and send them to the Hub.
                var allRevitFamilies = new List<MappableRevitFamily>();
                // The order of these AddRange calls sets the order of the list that is posted and
                // shown: the types come first, then the category entries, with materials last.
                allRevitFamilies.AddRange(mappableBasicWallTypes);
                allRevitFamilies.AddRange(mappableCurtainWallTypes);
                allRevitFamilies.AddRange(mappableRoofTypes);
                allRevitFamilies.AddRange(mappableCeilingTypes);
                allRevitFamilies.AddRange(mappableFloorTypes);
                allRevitFamilies.AddRange(mappableWindowFamilies);
                allRevitFamilies.AddRange(mappableDoorFamilies);
                allRevitFamilies.AddRange(directCategoryMappedFamilies);
                allRevitFamilies.AddRange(dxfCategoryMappedFamilies);
                allRevitFamilies.AddRange(objCategoryMappedFamilies);
                allRevitFamilies.AddRange(topographyFamily);
                allRevitFamilies.AddRange(mappedMaterials);

                // The post happens whether or not showDialog is set.
                HubService.RevitFamilyTypesToHub(allRevitFamilies, projectId);

                if (showDialog) {
                    ShowRevitTypeExportView(uiapp, allRevitFamilies);
                }

                Analytics.TriggerEvent(HelixApp.Instance, "Load Model Events", "Current Types to Hub - Completed");
            }
            catch (Exception ex) {
                // The full exception text, including its stack trace, is sent as the event label.
                Analytics.TriggerEvent(HelixApp.Instance, "Global Exception Handler - Send Family Types", ex.ToString(), false);
            }
        }

        /// <summary>
        /// Kept apart from the post, so that the types reach the hub even where the window can't
        /// open (WPF).
        /// </summary>
        private void ShowRevitTypeExportView(UIApplication uiapp, List<MappableRevitFamily> allRevitFamilies) {
            // Only show the window if there isn't one currently open.
            if (RevitTypeExportView.Instance == null) {
                // The guard above keeps a second window from opening while one is already shown. A
                // new export made during that time still reaches the hub, but the open window is
                // not refreshed.
                var revitTypeExportView = new RevitTypeExportView(uiapp);
                // The shared view model is filled before Show, so the window opens with the
                // current list of families.
                RevitTypeExportViewModel.Instance.UpdateFamilies(allRevitFamilies);
                revitTypeExportView.Show();
                // RevitTask is initialized while still inside the command's Revit API context,
                // which lets the window run Revit API work later from asynchronous handlers.
                RevitTask.Initialize(uiapp);
            }
        }
    }
}
