// Stand-in for the Revit API (RevitAPI.dll): custom export. CustomExporter plays Revit's part: it walks the
// model elements a view shows and hands each one's material and mesh (made from the element's stored
// geometry) to the export context; a family instance's geometry comes in its own coordinates between
// OnInstanceBegin, which gives its transform, and OnInstanceEnd. Revit can't be had here.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum RenderNodeAction { Proceed = 0, Skip = 1 }

    public class RenderNode { }

    public class GroupNode : RenderNode
    {
        private readonly Transform _transform;
        internal GroupNode(Transform transform) { _transform = transform; }
        public Transform GetTransform() => new Transform(_transform);
    }

    public class InstanceNode : GroupNode
    {
        internal InstanceNode(Transform transform) : base(transform) { }
    }

    public class LinkNode : GroupNode
    {
        internal LinkNode(Transform transform) : base(transform) { }
    }

    public class FaceNode : RenderNode { }
    public class RPCNode : RenderNode { }
    public class LightNode : RenderNode { }

    public class ViewNode : RenderNode
    {
        internal ViewNode() { }
    }

    public class MaterialNode : RenderNode
    {
        internal MaterialNode(Material material)
        {
            MaterialId = material?.Id ?? ElementId.InvalidElementId;
            Color = material?.Color ?? new Color(127, 127, 127);
            Transparency = (material?.Transparency ?? 0) / 100.0;
            Smoothness = material?.Smoothness ?? 50;
        }

        public ElementId MaterialId { get; }
        public Color Color { get; }
        public double Transparency { get; }
        public int Smoothness { get; }
    }

    public class PolymeshFacet
    {
        internal PolymeshFacet(int v1, int v2, int v3) { V1 = v1; V2 = v2; V3 = v3; }
        public int V1 { get; }
        public int V2 { get; }
        public int V3 { get; }
    }

    /// <summary>A triangle mesh: points, facets by point index, and one normal per facet.</summary>
    public class PolymeshTopology
    {
        private readonly List<XYZ> _points;
        private readonly List<PolymeshFacet> _facets;

        internal PolymeshTopology(Mesh mesh)
        {
            _points = mesh.Points.ToList();
            _facets = mesh.Triangles.Select(t => new PolymeshFacet(t[0], t[1], t[2])).ToList();
        }

        public IList<XYZ> GetPoints() => _points.ToList();
        public IList<PolymeshFacet> GetFacets() => _facets.ToList();

        public IList<XYZ> GetNormals() => _facets.Select(f =>
            (_points[f.V2] - _points[f.V1]).CrossProduct(_points[f.V3] - _points[f.V1]).Normalize()).ToList();

    }

    public interface IExportContext
    {
        bool Start();
        void Finish();
        bool IsCanceled();
        RenderNodeAction OnViewBegin(ViewNode node);
        void OnViewEnd(ElementId elementId);
        RenderNodeAction OnElementBegin(ElementId elementId);
        void OnElementEnd(ElementId elementId);
        RenderNodeAction OnInstanceBegin(InstanceNode node);
        void OnInstanceEnd(InstanceNode node);
        RenderNodeAction OnLinkBegin(LinkNode node);
        void OnLinkEnd(LinkNode node);
        RenderNodeAction OnFaceBegin(FaceNode node);
        void OnFaceEnd(FaceNode node);
        void OnRPC(RPCNode node);
        void OnLight(LightNode node);
        void OnMaterial(MaterialNode node);
        void OnPolymesh(PolymeshTopology node);
    }

    public class CustomExporter
    {
        private readonly Document _doc;
        private readonly IExportContext _context;

        public CustomExporter(Document document, IExportContext context) { _doc = document; _context = context; }

        public bool ShouldStopOnError { get; set; } = true;

        /// <summary>Exports the model elements the view shows, each as one mesh per material.</summary>
        public void Export(View view)
        {
            if (!_context.Start()) return;
            try
            {
                if (_context.OnViewBegin(new ViewNode()) == RenderNodeAction.Proceed)
                {
                    var elements = new FilteredElementCollector(_doc, view.Id).Where(e => !(e is Level) && !(e is GraphicsStyle) && !(e is SketchPlane)).ToList();
                    foreach (var element in elements)
                    {
                        if (_context.IsCanceled()) break;
                        try
                        {
                            ExportElement(element);
                        }
                        catch when (!ShouldStopOnError)
                        {
                        }
                    }
                    _context.OnViewEnd(view.Id);
                }
            }
            finally
            {
                _context.Finish();
            }
        }

        private void ExportElement(Element element)
        {
            var geometry = element.get_Geometry(new Options());
            if (geometry == null || !Meshes(geometry).Any()) return;
            if (_context.OnElementBegin(element.Id) == RenderNodeAction.Skip) return;
            ExportGeometry(geometry, element);
            _context.OnElementEnd(element.Id);
        }

        /// <summary>The geometry's own meshes, one material at a time, then each instance's symbol geometry between its begin and end.</summary>
        private void ExportGeometry(GeometryElement geometry, Element element)
        {
            foreach (var group in OwnMeshes(geometry).GroupBy(m => m.MaterialElementId))
            {
                _context.OnMaterial(new MaterialNode(_doc.GetElement(group.Key) as Material ?? DefaultMaterial(element)));
                foreach (var mesh in group)
                    _context.OnPolymesh(new PolymeshTopology(mesh));
            }
            foreach (var instance in geometry.OfType<GeometryInstance>())
            {
                var node = new InstanceNode(instance.Transform);
                if (_context.OnInstanceBegin(node) == RenderNodeAction.Skip) continue;
                ExportGeometry(instance.GetSymbolGeometry(), element);
                _context.OnInstanceEnd(node);
            }
        }

        private Material DefaultMaterial(Element element) => element.Category?.Material;

        private static IEnumerable<Mesh> OwnMeshes(GeometryElement geometry)
        {
            foreach (var o in geometry)
                switch (o)
                {
                    case Solid s:
                        foreach (var f in s.FaceList) yield return f.Triangulate();
                        break;
                    case Mesh m:
                        yield return m;
                        break;
                }
        }

        private static IEnumerable<Mesh> Meshes(GeometryElement geometry) =>
            OwnMeshes(geometry).Concat(geometry.OfType<GeometryInstance>().SelectMany(i => Meshes(i.GetSymbolGeometry())));
    }
}
