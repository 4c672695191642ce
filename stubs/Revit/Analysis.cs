// Stand-in for the Revit API (RevitAPI.dll): analysis visualisation. A view's spatial field manager keeps
// the results and primitives added to it; nothing is drawn. Revit can't be had here.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Only Min exists here; Revit's BoundingBoxUV also has Max.
    /// </summary>
    public class BoundingBoxUV
    {
        internal BoundingBoxUV(UV min) { Min = min; }
        public UV Min { get; }
    }

    public partial class View
    {
        public ElementId AnalysisDisplayStyleId { get; set; } = ElementId.InvalidElementId;
        internal Analysis.SpatialFieldManager SpatialFieldManager { get; set; }
    }
}

namespace Autodesk.Revit.DB.Analysis
{
    public class AnalysisResultSchema
    {
        public AnalysisResultSchema(string name, string description) { }
    }

    public class ValueAtPoint
    {
        public ValueAtPoint(IList<double> values) { }
    }

    public abstract class FieldDomainPoints { }

    public class FieldDomainPointsByUV : FieldDomainPoints
    {
        public FieldDomainPointsByUV(IList<UV> points) { }
    }

    public class FieldValues
    {
        public FieldValues(IList<ValueAtPoint> values) { }
    }

    public class SpatialFieldManager : Element
    {
        private readonly List<AnalysisResultSchema> _results = new List<AnalysisResultSchema>();
        private readonly List<(Face face, Transform transform, FieldDomainPoints points, FieldValues values, int result)> _primitives =
            new List<(Face, Transform, FieldDomainPoints, FieldValues, int)>();

        internal SpatialFieldManager() { }

        public static SpatialFieldManager GetSpatialFieldManager(View view) => view.SpatialFieldManager;

        public static SpatialFieldManager CreateSpatialFieldManager(View view, int numberOfMeasurements)
        {
            var sfm = view.Document.AddElement(new SpatialFieldManager { OwnerViewId = view.Id });
            view.SpatialFieldManager = sfm;
            return sfm;
        }

        public IList<int> GetRegisteredResults() => Enumerable.Range(0, _results.Count).ToList();

        public int RegisterResult(AnalysisResultSchema schema)
        {
            _results.Add(schema);
            return _results.Count - 1;
        }

        public int AddSpatialFieldPrimitive(Face face, Transform transform)
        {
            _primitives.Add((face, transform, null, null, -1));
            return _primitives.Count - 1;
        }

        public void UpdateSpatialFieldPrimitive(int index, FieldDomainPoints points, FieldValues values, int resultIndex)
        {
            var p = _primitives[index];
            _primitives[index] = (p.face, p.transform, points, values, resultIndex);
        }
    }

    public class AnalysisDisplayColoredSurfaceSettings
    {
        public bool ShowGridLines { get; set; } = true;
        public bool ShowContourLines { get; set; }
    }

    public class AnalysisDisplayColorSettings { }

    public class AnalysisDisplayLegendSettings
    {
        public bool ShowLegend { get; set; } = true;
    }

    public class AnalysisDisplayStyle : Element
    {
        internal AnalysisDisplayStyle() { }

        /// <summary>
        /// Only the name is kept and the three settings objects are dropped, while Revit's style
        /// holds them and applies them to the display.
        /// </summary>
        public static AnalysisDisplayStyle CreateAnalysisDisplayStyle(Document document, string name, AnalysisDisplayColoredSurfaceSettings coloredSurfaceSettings,
            AnalysisDisplayColorSettings colorSettings, AnalysisDisplayLegendSettings legendSettings) =>
            document.AddElement(new AnalysisDisplayStyle { Name = name });
    }
}
