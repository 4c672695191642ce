// Stand-in for the Revit API (RevitAPI.dll): the application, which opens documents and raises events.
// Revit can't be had here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using DB = Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices
{
    public class ControlledApplication
    {
        public event EventHandler<FailuresProcessingEventArgs> FailuresProcessing;
        public event EventHandler<DocumentClosingEventArgs> DocumentClosing;

        /// <summary>
        /// Fixed values; Revit reports those of the running release.
        /// </summary>
        public string VersionNumber => "2024";
        public string VersionName => "Autodesk Revit 2024";
        public string VersionBuild => "24.0.0.0";

        internal void RaiseFailuresProcessing(Document doc) =>
            FailuresProcessing?.Invoke(this, new FailuresProcessingEventArgs(new FailuresAccessor()));

        internal void RaiseDocumentClosing(Document doc) => DocumentClosing?.Invoke(this, new DocumentClosingEventArgs(doc));

        internal int AttachedHandlerCount =>
            (FailuresProcessing?.GetInvocationList().Length ?? 0) + (DocumentClosing?.GetInvocationList().Length ?? 0);
    }

    public class Application : ControlledApplication
    {
        internal readonly List<Document> OpenDocuments = new List<Document>();
        internal readonly Dictionary<string, Document> SavedFamilies = new Dictionary<string, Document>(StringComparer.OrdinalIgnoreCase);

        public double ShortCurveTolerance => 1.0 / 256;

        /// <summary>A new project as Revit makes one: a level, a 3D view and a plan view, and the default types.</summary>
        public Document NewProjectDocument(UnitSystem unitSystem)
        {
            // The unit system is not used, so the document keeps imperial units whatever is asked;
            // Revit builds the project with that system's defaults.
            var doc = new Document(this, "", false);
            OpenDocuments.Add(doc);
            var level = doc.AddInitialElement(new Level { Name = "Level 1", Category = doc.Settings.Categories.get_Item(BuiltInCategory.OST_Levels) });
            HostObjAttributes.NewType<WallType>(doc, BuiltInCategory.OST_Walls, "Basic Wall", "Generic - 8\"", 8.0 / 12);
            var curtain = HostObjAttributes.NewType<WallType>(doc, BuiltInCategory.OST_Walls, "Curtain Wall", "Curtain Wall 1", 0);
            curtain.Kind = WallKind.Curtain;
            HostObjAttributes.NewType<FloorType>(doc, BuiltInCategory.OST_Floors, "Floor", "Generic 12\"", 1.0);
            HostObjAttributes.NewType<RoofType>(doc, BuiltInCategory.OST_Roofs, "Basic Roof", "Generic - 12\"", 1.0);
            HostObjAttributes.NewType<CeilingType>(doc, BuiltInCategory.OST_Ceilings, "Compound Ceiling", "Generic", 1.0 / 12);
            DB.Plumbing.PipeType.NewDefault(doc);
            DB.Plumbing.PipingSystemType.NewDefault(doc);
            DB.Architecture.RailingType.NewDefault(doc);
            var generic = AppearanceAssetElement.NewGeneric(doc);
            doc.AddInitialElement(new Material { Name = "Default", Category = doc.Settings.Categories.get_Item(BuiltInCategory.OST_Materials), AppearanceAssetId = generic.Id });
            View.NewView(doc, ViewType.FloorPlan, level.Name, level.Id);
            doc.ActiveView = View.NewView(doc, ViewType.ThreeD, "{3D}", ElementId.InvalidElementId);
            return doc;
        }

        /// <summary>A new family document from a template path; the template's name is not read, only kept.</summary>
        public Document NewFamilyDocument(string templateFileName)
        {
            var doc = new Document(this, "", true);
            doc.OwnerFamily = doc.AddInitialElement(new Family { Name = Document.FileName(templateFileName) });
            doc.OwnerFamily.Category = doc.Settings.Categories.get_Item(BuiltInCategory.OST_GenericModel);
            View.NewView(doc, ViewType.ThreeD, "View 1", ElementId.InvalidElementId);
            OpenDocuments.Add(doc);
            return doc;
        }

        /// <summary>
        /// The family document behind a family file: one saved under that path in this session, or one made
        /// from the file's name (a door or window family is a hosted box of door or window size; a column
        /// family is in the Columns category; any other is a one-foot box) holding the type asked for.
        /// </summary>
        internal Document FamilyDocumentFor(string path, string typeName)
        {
            // No family file is read: any path not saved this session gets a family made up from
            // its name, so a missing or unreadable file still loads, where Revit fails.
            if (!SavedFamilies.TryGetValue(path, out var doc))
            {
                string name = Document.FileName(path);
                doc = NewFamilyDocument(name + ".rft");
                OpenDocuments.Remove(doc);
                bool door = name.IndexOf("door", StringComparison.OrdinalIgnoreCase) >= 0;
                bool window = name.IndexOf("window", StringComparison.OrdinalIgnoreCase) >= 0;
                bool column = name.IndexOf("column", StringComparison.OrdinalIgnoreCase) >= 0;
                doc.OwnerFamily.Category = doc.Settings.Categories.get_Item(door ? BuiltInCategory.OST_Doors : window ? BuiltInCategory.OST_Windows
                    : column ? BuiltInCategory.OST_Columns : BuiltInCategory.OST_GenericModel);
                doc.OwnerFamily.FamilyPlacementType = door || window ? FamilyPlacementType.OneLevelBasedHosted : FamilyPlacementType.OneLevelBased;
                double w = door || window ? 3 : 1, d = door || window ? 0.5 : 1, h = door ? 7 : window ? 4 : 1;
                var box = CurveLoop.Create(new List<Curve>
                {
                    Line.CreateBound(new XYZ(-w / 2, -d / 2, 0), new XYZ(w / 2, -d / 2, 0)),
                    Line.CreateBound(new XYZ(w / 2, -d / 2, 0), new XYZ(w / 2, d / 2, 0)),
                    Line.CreateBound(new XYZ(w / 2, d / 2, 0), new XYZ(-w / 2, d / 2, 0)),
                    Line.CreateBound(new XYZ(-w / 2, d / 2, 0), new XYZ(-w / 2, -d / 2, 0)),
                });
                var t = new Transaction(doc, "box");
                t.Start();
                DirectShape.CreateElement(doc, doc.OwnerFamily.Category.Id).SetShape(new List<GeometryObject> { Solid.Extrude(new[] { box }, XYZ.BasisZ, h) });
                t.Commit();
                SavedFamilies[path] = doc;
            }
            if (typeName != null && !doc.FamilyTypeNames.Contains(typeName))
                doc.FamilyTypeNames.Add(typeName);
            return doc;
        }
    }
}
