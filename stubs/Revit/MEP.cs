// Stand-in for the Revit API (RevitAPI.dll): pipes, railings and topography. Revit can't be had here.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Plumbing
{

    public class PipeType : ElementType
    {
        internal static PipeType NewDefault(Document doc) =>
            doc.AddInitialElement(new PipeType { Name = "Default", FamilyName = "Pipe Types", Category = doc.Settings.Categories.get_Item(BuiltInCategory.OST_PipeCurves) });
    }

    public class PipingSystemType : ElementType
    {

        internal static PipingSystemType NewDefault(Document doc) =>
            doc.AddInitialElement(new PipingSystemType { Name = "Other", FamilyName = "Piping System", Category = doc.Settings.Categories.get_Item(BuiltInCategory.OST_PipingSystem) });
    }

    public static class PlumbingUtils
    {
        /// <summary>Turns pipe placeholders into pipes; the ids stay the same.</summary>
        public static ICollection<ElementId> ConvertPipePlaceholders(Document document, ICollection<ElementId> placeholderIds) => placeholderIds.ToList();
    }

    public class MEPCurve : Element
    {
        public double Diameter => get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM)?.AsDouble() ?? 0;

        internal override IEnumerable<GeometryObject> BuildGeometry(Options options)
        {
            yield return ((LocationCurve)Location).Curve;
        }
    }

    public class Pipe : MEPCurve
    {
        internal Pipe() { }

        public static Pipe CreatePlaceholder(Document document, ElementId systemTypeId, ElementId pipeTypeId, ElementId levelId, XYZ startPoint, XYZ endPoint)
        {
            if (!(document.GetElement(pipeTypeId) is PipeType)) throw new Exceptions.ArgumentException("pipeTypeId is not a pipe type.");
            if (!(document.GetElement(systemTypeId) is PipingSystemType)) throw new Exceptions.ArgumentException("systemTypeId is not a piping system type.");
            var pipe = new Pipe
            {
                Category = document.Settings.Categories.get_Item(BuiltInCategory.OST_PipeCurves),
                TypeId = pipeTypeId, LevelId = levelId,
                Location = new LocationCurve(Line.CreateBound(startPoint, endPoint)),
            };
            document.AddElement(pipe);
            pipe.AddParameter("Diameter", StorageType.Double, BuiltInParameter.RBS_PIPE_DIAMETER_PARAM, 1.0 / 24);
            return pipe;
        }
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    public class RailingType : ElementType
    {
        internal static RailingType NewDefault(Document doc) =>
            doc.AddInitialElement(new RailingType { Name = "Handrail - Rectangular", FamilyName = "Railing", Category = doc.Settings.Categories.get_Item(BuiltInCategory.OST_StairsRailing) });
    }

    public class Railing : Element
    {
        internal Railing() { }

        private CurveLoop _path;

        public static Railing Create(Document document, CurveLoop curveLoop, ElementId railingTypeId, ElementId baseLevelId)
        {
            if (!(document.GetElement(railingTypeId) is RailingType)) throw new Exceptions.ArgumentException("railingTypeId is not a railing type.");
            var railing = new Railing { Category = document.Settings.Categories.get_Item(BuiltInCategory.OST_StairsRailing), TypeId = railingTypeId, LevelId = baseLevelId, _path = CurveLoop.CreateViaCopy(curveLoop) };
            return document.AddElement(railing);
        }

        internal override IEnumerable<GeometryObject> BuildGeometry(Options options) => _path;
    }

    public class TopographySurface : Element
    {
        internal TopographySurface() { }

        private List<XYZ> _points;

        public static TopographySurface Create(Document document, IList<XYZ> points)
        {
            if (points.Count < 3) throw new Exceptions.ArgumentException("At least three points are needed.");
            var topo = new TopographySurface { Category = document.Settings.Categories.get_Item(BuiltInCategory.OST_Topography), _points = points.ToList() };
            return document.AddElement(topo);
        }

        /// <summary>The surface as a fan of triangles over its points sorted around their centre.</summary>
        internal override IEnumerable<GeometryObject> BuildGeometry(Options options)
        {
            // Revit triangulates the given points themselves. This stub instead adds their mean
            // point as an extra vertex and fans triangles from it over the points sorted by angle,
            // so concave outlines or points inside the outline give overlapping triangles.
            var c = new XYZ(_points.Average(p => p.X), _points.Average(p => p.Y), _points.Average(p => p.Z));
            var sorted = _points.OrderBy(p => System.Math.Atan2(p.Y - c.Y, p.X - c.X)).ToList();
            var all = new List<XYZ> { c };
            all.AddRange(sorted);
            yield return new Mesh(all, Enumerable.Range(1, sorted.Count).Select(i => new[] { 0, i, i % sorted.Count + 1 }));
        }
    }
}
