using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RalveZo.Helix.Revit.HelperClasses
{
    /// <summary>
    /// This answers Revit's prompts when a family being loaded already exists in the document.
    /// Returning true from both callbacks lets the load continue instead of cancelling.
    /// </summary>
    class FamilyLoadOptions : IFamilyLoadOptions
    {
        bool _overwriteParameterValues { get; set; }

        /// <summary>
        /// Load Options for the Revit Family with optional setting for Overwriting parameters.
        /// </summary>
        /// <param name="shouldOverrideParameters">Determines if the load options should overwrite parameter values.</param>
        public FamilyLoadOptions(bool shouldOverrideParameters = true)
        {
            // The default is true, so project parameter values are replaced by those in the file
            // unless false is passed.
            _overwriteParameterValues = shouldOverrideParameters;
        }

        ///<Summary>
        ///Determines when the family is found, should the values be overwritten.
        ///</summary>
        public bool OnFamilyFound(bool familyInUse,
          out bool overwriteParameterValues)
        {
            // familyInUse is ignored, so families already placed are reloaded on the same terms as
            // unused ones.
            overwriteParameterValues = _overwriteParameterValues;
            return true;
        }

        ///<summary>
        ///Determine when a shared family is found, should we overwrite the values and 
        ///from which source should the familyValues be loaded? Here, always load the 
        ///shared parameter values from the new file, i.e., do not preserve the ones 
        ///in the project
        ///</summary>
        public bool OnSharedFamilyFound(Family sharedFamily,
          bool familyInUse, out FamilySource source,
          out bool overwriteParameterValues)
        {
            // FamilySource.Family takes the nested shared family from the file being loaded rather
            // than keeping the project's copy.
            source = FamilySource.Family;
            overwriteParameterValues = _overwriteParameterValues;
            return true;
        }
    }

    /// <summary>
    /// Utilities for the Helix Starter Model
    /// </summary>
    public static class HelixStarterFamilyUtilities
    {

        /// <summary>
        /// These strings become type names in the document. Duplicate rejects a name already in
        /// use, so calling a creator twice on the same document ends in the catch and returns null.
        /// </summary>
        public const string HELIXFAMILYNAME_WALL = "Helix Wall";
        public const string HELIXFAMILYNAME_CURTAINWALL = "Helix Curtain Wall";
        public const string HELIXFAMILYNAME_ROOF = "Helix Roof";
        public const string HELIXFAMILYNAME_CEILING = "Helix Ceiling";
        public const string HELIXFAMILYNAME_FLOOR = "Helix Floor";
        /// <summary>
        /// The door and window names must match a type inside the family files, because
        /// LoadFamilySymbol looks the symbol up by this name.
        /// </summary>
        public const string HELIXFAMILYNAME_DOOR = "Helix Door";
        public const string HELIXFAMILYNAME_WINDOW = "Helix Window";
        /// <summary>
        /// These are fixed absolute paths on the local machine. The files must be installed there
        /// for the load methods to return a symbol.
        /// </summary>
        public const string HELIXFAMILY_FILEPATH_DOOR = @"C:\ProgramData\RalveZo\Helix\Revit\Families\HelixDoor_Rvt24.rfa";
        public const string HELIXFAMILY_FILEPATH_WINDOW = @"C:\ProgramData\RalveZo\Helix\Revit\Families\HelixWindow_Rvt24.rfa";

        /// <summary>
        /// Creates a Helix Wall types by duplicating the base wall type.
        /// </summary>
        /// <param name="doc">The Revit document to create the family in.</param>
        /// <param name="toDuplicate">The WallType to use as a base (optional) to duplicate from.</param>
        /// <returns>The created WallType.</returns>
        public static WallType CreateHelixWallFamily(Document doc, WallType toDuplicate = null)
        {
            // Started is logged on every call. Completed or Failed follow only once a base type
            // exists, so an early null return logs neither.
            Analytics.TriggerEvent(HelixApp.Instance, "Load Model Events", "Create Helix Starter Wall Family - Started");

            // Find the wall type to duplicate
            if (toDuplicate == null)
            {
                // Only basic walls qualify; curtain and stacked kinds are left out. The first one
                // in collector order is used.
                toDuplicate = new FilteredElementCollector(doc)
                .OfClass(typeof(WallType))
                .Cast<WallType>()
                .Where(x => x.Kind == WallKind.Basic) // Look for basic wall
                .FirstOrDefault(); // Take the first one
                                   // If no appropriate start wall type is found in the file, return null
                if (toDuplicate == null)
                {
                    return null;
                }
            }

            // We sometimes encounter warnings from elements with IntersectionIssues. Need this to suppress those.
            using (Transaction trans = HelixUtilities.SetFailureHandling(new Transaction(doc)))
            {
                // Start sits inside the try, so a failure at any step lands in the catch and
                // yields null instead of throwing.
                try
                {
                    trans.Start("Create Helix Wall Family"); // Start the transaction
                    // The base type is copied under the new name. If the name is already used this
                    // throws, and the catch handles it.
                    WallType helixType = toDuplicate.Duplicate(HELIXFAMILYNAME_WALL) as WallType; // Duplicate the wall type
                    
                    // Set the thickness to 6 inches on the base layer of the wall type
                    CompoundStructure cs = helixType.GetCompoundStructure();
                    // A type without a compound structure keeps the thickness it had when
                    // duplicated.
                    if (cs != null)
                    {
                        // Revit lengths are in feet, so 0.5 ft = 6 inches. This single structure
                        // layer replaces every layer of the copied type.
                        var csl = new CompoundStructureLayer()
                        {
                            Function = MaterialFunctionAssignment.Structure,
                            Width = 0.5
                        };

                        var csla = new List<CompoundStructureLayer>();
                        csla.Add(csl);

                        // SetLayers only edits cs. The type changes only when SetCompoundStructure
                        // writes cs back.
                        cs.SetLayers(csla);
                        helixType.SetCompoundStructure(cs);
                    }
                    trans.Commit(); // Commit the transaction
                    Analytics.TriggerEvent(HelixApp.Instance, "Load Model Events", "Create Helix Starter Wall Family - Completed");
                    return helixType; // Return the created wall type
                }
                catch
                {
                    // If Start itself threw, nothing was opened, so RollBack is skipped.
                    if (trans.HasStarted())
                    {
                        trans.RollBack();
                    }
                    Analytics.TriggerEvent(HelixApp.Instance, "Load Model Events", "Create Helix Starter Wall Family - Failed");

                    return null;
                }
            }
        }

        /// <summary>
        /// Creates a Helix Roof types by duplicating the base roof type.
        /// </summary>
        /// <param name="doc">The Revit document to create the family in.</param>
        /// <param name="toDuplicate">The RoofType to use as a base (optional) to duplicate from.</param>
        /// <returns>The created RoofType.</returns>
        public static RoofType CreateHelixRoofFamily(Document doc, RoofType toDuplicate = null)
        {
            Analytics.TriggerEvent(HelixApp.Instance, "Load Model Events", "Create Helix Starter Roof Family - Started");

            // Find the roof type to duplicate
            if (toDuplicate == null)
            {
                // Roof types without a compound structure are skipped, so the duplicate always has
                // layers to replace.
                toDuplicate = new FilteredElementCollector(doc)
             .OfClass(typeof(RoofType))
             .Cast<RoofType>()
             .Where(x => x.GetCompoundStructure() != null)
             .FirstOrDefault();
                if (toDuplicate == null)
                {
                    return null;
                }
            }

            // We sometimes encounter warnings from elements with IntersectionIssues. Need this to suppress those.
            using (Transaction trans = HelixUtilities.SetFailureHandling(new Transaction(doc)))
            {
                try
                {
                    trans.Start("Create Helix Roof Family"); // Start the transaction
                    RoofType helixType = toDuplicate.Duplicate(HELIXFAMILYNAME_ROOF) as RoofType; // Duplicate the roof type

                    // Set the thickness to 6 inches on the base layer of the roof type
                    CompoundStructure cs = helixType.GetCompoundStructure();
                    if (cs != null)
                    {
                        var csl = new CompoundStructureLayer()
                        {
                            Function = MaterialFunctionAssignment.Structure,
                            Width = 0.5
                        };

                        var csla = new List<CompoundStructureLayer>();
                        csla.Add(csl);

                        cs.SetLayers(csla);
                        helixType.SetCompoundStructure(cs);
                    }

                    trans.Commit(); // Commit the transaction
                    Analytics.TriggerEvent(HelixApp.Instance, "Load Model Events", "Create Helix Starter Roof Family - Completed");
                    return helixType; // Return the created roof type
                }
                catch
                {
                    if (trans.HasStarted())
                    {
                        trans.RollBack();
                    }
                    Analytics.TriggerEvent(HelixApp.Instance, "Load Model Events", "Create Helix Starter Roof Family - Failed");

                    return null;
                }
            }
        }

        /// <summary>
        /// Create a Helix Ceiling type by duplicating the base ceiling type.
        /// </summary>
        /// <param name="doc">The Revit document to create the family in.</param>
        /// <param name="toDuplicate">The CeilingType to use as a base (optional) to duplicate from.</param>
        /// <returns>The created CeilingType.</returns>
        public static CeilingType CreateHelixCeilingFamily(Document doc, CeilingType toDuplicate = null)
        {
            Analytics.TriggerEvent(HelixApp.Instance, "Load Model Events", "Create Helix Starter Ceiling Family - Started");

            // Find the ceiling type to duplicate
            if (toDuplicate == null)
            {
                // Any ceiling type qualifies. One without a compound structure is still duplicated
                // but keeps its thickness.
                toDuplicate = new FilteredElementCollector(doc).OfClass(typeof(CeilingType)).Cast<CeilingType>().FirstOrDefault();
                if (toDuplicate == null)
                {
                    return null;
                }
            }

            // We sometimes encounter warnings from elements with IntersectionIssues. Need this to suppress those.
            using (Transaction trans = HelixUtilities.SetFailureHandling(new Transaction(doc)))
            {
                try
                {
                    trans.Start("Create Helix Ceiling Family"); // Start the transaction
                    CeilingType helixType = toDuplicate.Duplicate(HELIXFAMILYNAME_CEILING) as CeilingType; // Duplicate the ceiling type
                    
                    // Set the thickness to 6 inches on the base layer of the ceiling type
                    CompoundStructure cs = helixType.GetCompoundStructure();
                    if (cs != null)
                    {
                        var csl = new CompoundStructureLayer()
                        {
                            Function = MaterialFunctionAssignment.Structure,
                            Width = 0.5
                        };

                        var csla = new List<CompoundStructureLayer>();
                        csla.Add(csl);

                        cs.SetLayers(csla);
                        helixType.SetCompoundStructure(cs);
                    }

                    trans.Commit(); // Commit the transaction
                    Analytics.TriggerEvent(HelixApp.Instance, "Load Model Events", "Create Helix Starter Ceiling Family - Completed");
                    return helixType; // Return the created ceiling type
                }
                catch
                {
                    if (trans.HasStarted())
                    {
                        trans.RollBack();
                    }
                    Analytics.TriggerEvent(HelixApp.Instance, "Load Model Events", "Create Helix Starter Ceiling Family - Failed");

                    return null;
                }
            }
        }

        /// <summary>
        /// Create a Helix Floor Type by duplicating the base floor type.
        /// </summary>
        /// <param name="doc">The Revit document to create the family in.</param>
        /// <param name="toDuplicate">The FloorType to use as a base (optional) to duplicate from.</param>
        /// <returns>The created FloorType.</returns>
        public static FloorType CreateHelixFloorFamily(Document doc, FloorType toDuplicate = null)
        {
            Analytics.TriggerEvent(HelixApp.Instance, "Load Model Events", "Create Helix Starter Floor Family - Started");

            // Find the floor type to duplicate
            if (toDuplicate == null)
            {
                // Any floor type qualifies, the first in collector order.
                toDuplicate = new FilteredElementCollector(doc).OfClass(typeof(FloorType)).Cast<FloorType>().FirstOrDefault();
                if (toDuplicate == null)
                {
                    return null;
                }
            }

            // We sometimes encounter warnings from elements with IntersectionIssues. Need this to suppress those.
            using (Transaction trans = HelixUtilities.SetFailureHandling(new Transaction(doc)))
            {
                try
                {
                    trans.Start("Create Helix Floor Family"); // Start the transaction
                    FloorType helixType = toDuplicate.Duplicate(HELIXFAMILYNAME_FLOOR) as FloorType; // Duplicate the floor type
                    
                    // Set the thickness to 6 inches on the base layer of the floor type
                    CompoundStructure cs = helixType.GetCompoundStructure();
                    if (cs != null)
                    {
                        var csl = new CompoundStructureLayer()
                        {
                            Function = MaterialFunctionAssignment.Structure,
                            Width = 0.5
                        };

                        var csla = new List<CompoundStructureLayer>();
                        csla.Add(csl);

                        cs.SetLayers(csla);
                        helixType.SetCompoundStructure(cs);
                    }
                    trans.Commit(); // Commit the transaction
                    Analytics.TriggerEvent(HelixApp.Instance, "Load Model Events", "Create Helix Starter Floor Family - Completed");
                    return helixType; // Return the created floor type
                }
                catch
                {
                    if (trans.HasStarted())
                    {
                        trans.RollBack();
                    }
                    Analytics.TriggerEvent(HelixApp.Instance, "Load Model Events", "Create Helix Starter Floor Family - Failed");

                    return null;
                }
            }
        }

        /// <summary>
        /// Creates a Helix Curtain wall type by duplicating the base curtain wall type.
        /// </summary>
        /// <param name="doc">The Revit document to create the family in.</param>
        /// <param name="toDuplicate">The WallType to use as a base (optional) to duplicate from.</param>
        /// <returns>The created WallType.</returns>
        public static WallType CreateHelixCurtainWall(Document doc, WallType toDuplicate = null)
        { 
            Analytics.TriggerEvent(HelixApp.Instance, "Load Model Events", "Create Helix Starter Curtain Wall Family - Started");

            // Find the wall type to duplicate
            if (toDuplicate == null)
            {
                // Curtain walls carry no layered structure, so the duplicate is returned without
                // any thickness change.
                toDuplicate = new FilteredElementCollector(doc)
                .OfClass(typeof(WallType))
                .Cast<WallType>().Where(x => x.Kind == WallKind.Curtain) // Look for curtain wall
                .FirstOrDefault();
                if (toDuplicate == null)
                {
                    return null;
                }
            }

            // We sometimes encounter warnings from elements with IntersectionIssues. Need this to suppress those.
            using (Transaction trans = HelixUtilities.SetFailureHandling(new Transaction(doc)))
            {
                try
                {
                    trans.Start("Create Helix Curtain Wall Family"); // Start the transaction
                    WallType helixType = toDuplicate.Duplicate(HELIXFAMILYNAME_CURTAINWALL) as WallType; // Duplicate the curtain wall type
                    trans.Commit(); // Commit the transaction
                    Analytics.TriggerEvent(HelixApp.Instance, "Load Model Events", "Create Helix Starter Curtain Wall Family - Completed");
                    return helixType; // Return the created curtain wall type
                }
                catch
                {
                    if (trans.HasStarted())
                    {
                        trans.RollBack();
                    }
                    Analytics.TriggerEvent(HelixApp.Instance, "Load Model Events", "Create Helix Starter Curtain Wall Family - Failed");

                    return null;
                }
            }
        }

        /// <summary>
        /// Loads the Helix door family into the document.
        /// </summary>
        /// <param name="doc">The Revit document to load the family into.</param> 
        /// <returns>The created FamilySymbol door symbol.</returns>
        public static FamilySymbol LoadHelixDoorFamily(Document doc)
        {
            // Unlike the type creators there is no catch here. An exception from the load reaches
            // the caller, and no Failed event is logged.
            Analytics.TriggerEvent(HelixApp.Instance, "Load Model Events", "Load Helix Starter Family Door - Started");
            FamilySymbol createdDoor = null;
            // We sometimes encounter warnings from elements with IntersectionIssues. Need this to suppress those.
            using (Transaction trans = HelixUtilities.SetFailureHandling(new Transaction(doc)))
            {
                trans.Start("Load Helix Door Family");    // Start the transaction

                // Success is judged below by the out symbol alone.
                doc.LoadFamilySymbol(HELIXFAMILY_FILEPATH_DOOR, HELIXFAMILYNAME_DOOR, out createdDoor);
                trans.Commit(); // Commit the transaction
            }

            // A missing symbol returns null without logging Completed.
            if (createdDoor == null)
            {
                return null;
            }
            else
            {
                Analytics.TriggerEvent(HelixApp.Instance, "Load Model Events", "Load Helix Starter Family Door - Completed");

                return createdDoor;
            }
        }

        /// <summary>
        /// Loads the Helix window family into the document.
        /// </summary>
        /// <param name="doc">The Revit document to load the family into.</param>
        /// <returns>The created FamilySymbol.</returns>
        public static FamilySymbol LoadHelixWindowFamily(Document doc)
        {
            Analytics.TriggerEvent(HelixApp.Instance, "Load Model Events", "Load Helix Starter Family Window - Started");
            FamilySymbol createdWindow = null;
            // We sometimes encounter warnings from elements with IntersectionIssues. Need this to suppress those.
            using (Transaction trans = HelixUtilities.SetFailureHandling(new Transaction(doc)))
            {
                trans.Start("Load Helix Window Family");    // Start the transaction

                // Success is judged below by the out symbol alone, as for the door.
                doc.LoadFamilySymbol(HELIXFAMILY_FILEPATH_WINDOW, HELIXFAMILYNAME_WINDOW, out createdWindow);
                trans.Commit(); // Commit the transaction
            }

            if (createdWindow == null)
            {
                return null;
            }
            else
            {
                Analytics.TriggerEvent(HelixApp.Instance, "Load Model Events", "Load Helix Starter Family Window - Completed");

                return createdWindow;
            }
        }
    }
}
