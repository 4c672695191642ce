// Stand-in for the Revit API (RevitAPI.dll): the document's creation calls. Revit can't be had here.
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.Creation
{
    public class FamilyItemFactory
    {
        protected readonly DB.Document Doc;
        internal FamilyItemFactory(DB.Document doc) { Doc = doc; }

        /// <summary>
        /// Any curve that is not a line comes back as a ModelArc here; Revit gives the class
        /// matching the curve, such as ModelEllipse or ModelNurbSpline.
        /// </summary>
        public ModelCurve NewModelCurve(Curve geometryCurve, SketchPlane sketchPlane) =>
            geometryCurve is Line
                ? (ModelCurve)CurveElement.Make<ModelLine>(Doc, geometryCurve, sketchPlane, BuiltInCategory.OST_Lines)
                : CurveElement.Make<ModelArc>(Doc, geometryCurve, sketchPlane, BuiltInCategory.OST_Lines);
    }

    public class Document : FamilyItemFactory
    {
        internal Document(DB.Document doc) : base(doc) { }

        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Level level, StructuralType structuralType) =>
            FamilyInstance.Place(Doc, location, symbol, null, level);

        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Element host, Level level, StructuralType structuralType) =>
            FamilyInstance.Place(Doc, location, symbol, host, level);

        /// <summary>A roof from a closed footprint on a level; the model curves of its sketch come back.</summary>
        public FootPrintRoof NewFootPrintRoof(CurveArray footPrint, Level level, RoofType roofType, out ModelCurveArray footPrintToModelCurvesMapping)
        {
            var loop = CurveLoop.Create(footPrint.ToList());
            var roof = new FootPrintRoof().Setup<FootPrintRoof>(Doc, BuiltInCategory.OST_Roofs, new List<CurveLoop> { loop }, roofType.Id, level.Id, "Base Offset From Level");
            footPrintToModelCurvesMapping = new ModelCurveArray();
            var plane = SketchPlane.Create(Doc, level.Id);
            foreach (var curve in footPrint)
                footPrintToModelCurvesMapping.Append(CurveElement.Make<ModelLine>(Doc, curve, plane, BuiltInCategory.OST_Roofs));
            return roof;
        }

        public ModelCurveArray NewRoomBoundaryLines(SketchPlane sketchPlane, CurveArray curves, View view) =>
            Lines(sketchPlane, curves, view, BuiltInCategory.OST_RoomSeparationLines);

        public ModelCurveArray NewSpaceBoundaryLines(SketchPlane sketchPlane, CurveArray curves, View view) =>
            Lines(sketchPlane, curves, view, BuiltInCategory.OST_MEPSpaceSeparationLines);

        private ModelCurveArray Lines(SketchPlane sketchPlane, CurveArray curves, View view, BuiltInCategory category)
        {
            var result = new ModelCurveArray();
            foreach (var curve in curves)
                result.Append(CurveElement.Make<ModelLine>(Doc, curve, sketchPlane, category, view));
            return result;
        }
    }
}
