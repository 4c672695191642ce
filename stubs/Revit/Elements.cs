// Stand-in for the Revit API (RevitAPI.dll): the element kinds the add-in creates and reads, each keeping
// the values it is created with and giving plain geometry from them. Revit can't be had here.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class Level : Element
    {
        internal Level() { Category = null; }

        public static Level Create(Document document, double elevation)
        {
            int n = document.Elements.OfType<Level>().Count() + 1;
            var level = new Level { Category = document.Settings.Categories.get_Item(BuiltInCategory.OST_Levels) };
            while (document.Elements.OfType<Level>().Any(l => l.Name == "Level " + n)) n++;
            level.Name = "Level " + n;
            level._elevation = elevation;
            return document.AddElement(level);
        }

        private double _elevation;
        public double Elevation { get => _elevation; set => _elevation = value; }
        /// <summary>
        /// ProjectElevation here always equals Elevation, whereas in Revit it is measured from the
        /// project base point, so the two differ once that point is moved vertically.
        /// </summary>
        public double ProjectElevation => _elevation;

        /// <summary>A level shows in a view as a square at its elevation around the model's extent.</summary>
        internal override IEnumerable<GeometryObject> BuildGeometry(Options options)
        {
            var points = Document.Elements.Where(e => !(e is Level) && !(e is ElementType) && e.Category != null)
                .Select(e => e.get_Geometry(new Options())).Where(g => g != null).SelectMany(GeometryElement.Points).ToList();
            double minX = points.Count > 0 ? points.Min(p => p.X) : 0, minY = points.Count > 0 ? points.Min(p => p.Y) : 0;
            double maxX = points.Count > 0 ? points.Max(p => p.X) : 30, maxY = points.Count > 0 ? points.Max(p => p.Y) : 30;
            var corners = new[] { new XYZ(minX, minY, _elevation), new XYZ(maxX, minY, _elevation), new XYZ(maxX, maxY, _elevation), new XYZ(minX, maxY, _elevation) };
            return corners.Select((c, i) => (GeometryObject)Line.CreateBound(c, corners[(i + 1) % 4]));
        }
    }

    public enum ViewType { FloorPlan = 1, ThreeD = 4 }

    public partial class View : Element
    {
        internal View() { }

        public ViewType ViewType { get; internal set; }
        public Level GenLevel => Document?.GetElement(LevelId) as Level;

        /// <summary>The elements the view shows: model elements, levels, and what is drawn in this view.</summary>
        private readonly List<ElementId> _isolated = new List<ElementId>();

        /// <summary>Shows only the given elements until the temporary isolation ends.</summary>
        public void IsolateElementsTemporary(ICollection<ElementId> elementIds)
        {
            _isolated.Clear();
            _isolated.AddRange(elementIds);
        }

        internal bool Shows(Element e) => (_isolated.Count == 0 || _isolated.Contains(e.Id)) && ShowsKind(e);

        internal virtual bool ShowsKind(Element e) => !(e is ElementType) && !(e is View) && e.Category != null;

        internal static View NewView(Document doc, ViewType type, string name, ElementId levelId)
        {
            var view = type == ViewType.ThreeD ? new View3D() : type == ViewType.FloorPlan ? (View)new ViewPlan() : new View();
            view.ViewType = type;
            view.Name = name;
            view.LevelId = levelId;
            view.Category = doc.Settings.Categories.get_Item(BuiltInCategory.OST_Views);
            return doc.IsModifiable ? doc.AddElement(view) : doc.AddInitialElement(view);
        }
    }

    public class View3D : View
    {
    }

    public class ViewPlan : View
    {
        /// <summary>A plan shows the elements on its level, and no levels.</summary>
        internal override bool ShowsKind(Element e) => base.ShowsKind(e) && !(e is Level);
    }

    public enum WallKind { Unknown = -1, Basic = 0, Curtain = 1, Stacked = 2 }

    public enum MaterialFunctionAssignment { Structure = 1 }

    public class CompoundStructureLayer
    {
        public CompoundStructureLayer() { }
        public CompoundStructureLayer(double width, MaterialFunctionAssignment function, ElementId materialId)
        {
            Width = width; Function = function; MaterialId = materialId;
        }
        public double Width { get; set; }
        public MaterialFunctionAssignment Function { get; set; }
        public ElementId MaterialId { get; set; } = ElementId.InvalidElementId;
        public int LayerId { get; internal set; }
    }

    /// <summary>The layers of a wall, floor, roof or ceiling type; a copy until written back with SetCompoundStructure.</summary>
    public class CompoundStructure
    {
        private List<CompoundStructureLayer> _layers;

        internal CompoundStructure(IEnumerable<CompoundStructureLayer> layers) { _layers = layers.Select(Copy).ToList(); }

        private static CompoundStructureLayer Copy(CompoundStructureLayer l) => new CompoundStructureLayer(l.Width, l.Function, l.MaterialId) { LayerId = l.LayerId };

        public static CompoundStructure CreateSingleLayerCompoundStructure(MaterialFunctionAssignment layerFunction, double width, ElementId materialId) =>
            new CompoundStructure(new[] { new CompoundStructureLayer(width, layerFunction, materialId) });

        public IList<CompoundStructureLayer> GetLayers() => _layers.Select((l, i) => { var c = Copy(l); c.LayerId = i; return c; }).ToList();
        public void SetLayers(IList<CompoundStructureLayer> layers) => _layers = layers.Select(Copy).ToList();
        public double GetWidth() => _layers.Sum(l => l.Width);
        public void SetLayerWidth(int layerIdx, double width) => _layers[layerIdx].Width = width;
        internal CompoundStructure Clone() => new CompoundStructure(_layers);
    }

    public class HostObjAttributes : ElementType
    {
        internal CompoundStructure Structure { get; set; }

        public CompoundStructure GetCompoundStructure() => Structure?.Clone();

        public void SetCompoundStructure(CompoundStructure structure)
        {
            if (!Document.IsModifiable)
                throw new Exceptions.ModificationOutsideTransactionException("Attempt to modify the model outside of transaction.");
            Structure = structure?.Clone();
        }

        internal override void CopyStateTo(Element copy) => ((HostObjAttributes)copy).Structure = Structure?.Clone();

        /// <summary>A type of the given kind with one layer of the given width, as a new project has.</summary>
        internal static T NewType<T>(Document doc, BuiltInCategory category, string familyName, string name, double width) where T : HostObjAttributes, new()
        {
            var type = new T { Name = name, FamilyName = familyName, Category = doc.Settings.Categories.get_Item(category) };
            if (width > 0) type.Structure = CompoundStructure.CreateSingleLayerCompoundStructure(MaterialFunctionAssignment.Structure, width, ElementId.InvalidElementId);
            return doc.AddInitialElement(type);
        }
    }

    public class WallType : HostObjAttributes
    {
        public WallKind Kind { get; internal set; } = WallKind.Basic;
        public double Width => Structure?.GetWidth() ?? 0;
        internal override void CopyStateTo(Element copy) { base.CopyStateTo(copy); ((WallType)copy).Kind = Kind; }
    }

    public class FloorType : HostObjAttributes { }
    public class CeilingType : HostObjAttributes { }
    public class RoofType : HostObjAttributes { }
    public class HostObject : Element { }

    public enum WallFunction { Interior = 0, Exterior = 1 }

    public enum WallLocationLine { WallCenterline = 0, FinishFaceExterior = 2 }

    public class Wall : HostObject
    {
        internal Wall() { }

        private IList<Curve> _profile;

        public WallType WallType
        {
            get => Document.GetElement(TypeId) as WallType;
            set => ChangeTypeId(value.Id);
        }
        public double Width => WallType?.Width ?? 0;
        public bool Flipped { get; private set; }
        /// <summary>
        /// This stub only toggles the flag and does not check for an open transaction, unlike
        /// Revit, which throws ModificationOutsideTransactionException for a flip made outside one.
        /// </summary>
        public void Flip() => Flipped = !Flipped;
        public XYZ Orientation
        {
            get
            {
                var d = (Location as LocationCurve)?.Curve is Curve c ? (c.GetEndPoint(1) - c.GetEndPoint(0)).Normalize() : XYZ.BasisX;
                var o = new XYZ(d.Y, -d.X, 0);
                return Flipped ? -o : o;
            }
        }

        private static Wall NewWall(Document doc, ElementId wallTypeId, ElementId levelId, bool structural)
        {
            if (!(doc.GetElement(wallTypeId) is WallType))
                throw new Exceptions.ArgumentException("wallTypeId is not a wall type.");
            if (!(doc.GetElement(levelId) is Level))
                throw new Exceptions.ArgumentException("levelId is not a level.");
            var wall = new Wall { Category = doc.Settings.Categories.get_Item(BuiltInCategory.OST_Walls), TypeId = wallTypeId, LevelId = levelId };
            doc.AddElement(wall);
            wall.AddParameter("Unconnected Height", StorageType.Double, BuiltInParameter.WALL_USER_HEIGHT_PARAM, 10.0);
            wall.AddParameter("Base Offset", StorageType.Double, BuiltInParameter.WALL_BASE_OFFSET, 0.0);
            wall.AddParameter("Top Constraint", StorageType.ElementId, BuiltInParameter.WALL_HEIGHT_TYPE, ElementId.InvalidElementId);
            wall.AddParameter("Base Constraint", StorageType.ElementId, BuiltInParameter.WALL_BASE_CONSTRAINT, levelId);
            wall.AddParameter("Location Line", StorageType.Integer, BuiltInParameter.WALL_KEY_REF_PARAM, (int)WallLocationLine.WallCenterline);
            wall.AddParameter("Structural", StorageType.Integer, BuiltInParameter.INVALID, structural ? 1 : 0);
            return wall;
        }

        public static Wall Create(Document document, Curve curve, ElementId levelId, bool structural)
        {
            // The stub takes the first basic wall type the collector returns and a fixed height of
            // 10, while Revit uses the document's default wall type; First throws if the document
            // holds no basic wall type.
            var type = new FilteredElementCollector(document).OfClass(typeof(WallType)).Cast<WallType>().First(t => t.Kind == WallKind.Basic);
            return Create(document, curve, type.Id, levelId, 10.0, 0, false, structural);
        }

        public static Wall Create(Document document, Curve curve, ElementId wallTypeId, ElementId levelId, double height, double offset, bool flip, bool structural)
        {
            var wall = NewWall(document, wallTypeId, levelId, structural);
            wall.Location = new LocationCurve(curve);
            wall.get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM).Set(height);
            wall.get_Parameter(BuiltInParameter.WALL_BASE_OFFSET).Set(offset);
            if (flip) wall.Flip();
            return wall;
        }

        /// <summary>A wall from a vertical profile: its location is the profile's bottom edge.</summary>
        public static Wall Create(Document document, IList<Curve> profile, ElementId wallTypeId, ElementId levelId, bool structural, XYZ normal)
        {
            var points = profile.SelectMany(c => c.Tessellate()).ToList();
            if (profile.Count < 3 || Math.Abs(normal.Z) > 1e-6)
                throw new Exceptions.ArgumentException("The profile must be a closed vertical loop.");
            var plane = CurveLoop.Create(profile.ToList()).GetPlane();
            if (plane == null || Math.Abs(plane.Normal.Z) > 1e-6 || plane.Normal.CrossProduct(normal).GetLength() > 1e-6)
                throw new Exceptions.ArgumentException("The profile is not planar, or not perpendicular to the normal.");
            double minZ = points.Min(p => p.Z), maxZ = points.Max(p => p.Z);
            var along = normal.CrossProduct(XYZ.BasisZ).Normalize();
            var origin = points[0];
            double lo = points.Min(p => (p - origin).DotProduct(along)), hi = points.Max(p => (p - origin).DotProduct(along));
            var baseLine = Line.CreateBound(new XYZ(origin.X, origin.Y, minZ) + along * lo, new XYZ(origin.X, origin.Y, minZ) + along * hi);
            var level = (Level)document.GetElement(levelId);
            var wall = Create(document, baseLine, wallTypeId, levelId, maxZ - minZ, minZ - level.Elevation, false, structural);
            wall._profile = profile.ToList();
            return wall;
        }

        internal override IEnumerable<GeometryObject> BuildGeometry(Options options)
        {
            double height = get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM).AsDouble();
            double baseZ = ((Document.GetElement(LevelId) as Level)?.Elevation ?? 0) + get_Parameter(BuiltInParameter.WALL_BASE_OFFSET).AsDouble();
            double half = Math.Max(Width, 1.0 / 12) / 2;
            if (_profile != null)
            {
                var shift = Orientation * half;
                var loop = CurveLoop.Create(_profile.Select(c => c.CreateTransformed(Transform.CreateTranslation(-shift))).ToList());
                yield return Solid.Extrude(new[] { loop }, Orientation, 2 * half);
                yield break;
            }
            var curve = ((LocationCurve)Location).Curve;
            var pts = curve.Tessellate().Select(p => new XYZ(p.X, p.Y, baseZ)).ToList();
            var dir = (pts[pts.Count - 1] - pts[0]).Normalize();
            var side = new XYZ(-dir.Y, dir.X, 0) * half;
            var outline = pts.Select(p => p + side).Concat(Enumerable.Reverse(pts).Select(p => p - side)).ToList();
            var footprint = CurveLoop.Create(outline.Select((p, i) => (Curve)Line.CreateBound(p, outline[(i + 1) % outline.Count])).ToList());
            yield return Solid.Extrude(new[] { footprint }, XYZ.BasisZ, Math.Max(height, 1e-3));
        }
    }

    /// <summary>A floor, ceiling or roof: a sketched profile with a thickness from its type.</summary>
    public abstract class SketchedHost : HostObject
    {
        internal IList<CurveLoop> Profile { get; set; }
        internal abstract BuiltInParameter OffsetParameter { get; }

        internal T Setup<T>(Document doc, BuiltInCategory category, IList<CurveLoop> profile, ElementId typeId, ElementId levelId, string offsetName) where T : SketchedHost
        {
            if (!(doc.GetElement(typeId) is HostObjAttributes))
                throw new Exceptions.ArgumentException("The type id is not a valid type.");
            if (!(doc.GetElement(levelId) is Level))
                throw new Exceptions.ArgumentException("levelId is not a level.");
            if (profile.Count == 0 || profile.Any(l => l.IsOpen()))
                throw new Exceptions.ArgumentException("The profile must be closed loops.");
            Category = doc.Settings.Categories.get_Item(category);
            TypeId = typeId;
            LevelId = levelId;
            Profile = profile.Select(CurveLoop.CreateViaCopy).ToList();
            doc.AddElement(this);
            AddParameter(offsetName, StorageType.Double, OffsetParameter, 0.0);
            return (T)this;
        }

        internal override IEnumerable<GeometryObject> BuildGeometry(Options options)
        {
            double z = ((Document.GetElement(LevelId) as Level)?.Elevation ?? 0) + (get_Parameter(OffsetParameter)?.AsDouble() ?? 0);
            double thickness = Math.Max((Document.GetElement(TypeId) as HostObjAttributes)?.GetCompoundStructure()?.GetWidth() ?? 0, 1.0 / 12);
            double profileZ = Profile[0].First().GetEndPoint(0).Z;
            var flat = Profile.Select(l => CurveLoop.CreateViaTransform(l, Transform.CreateTranslation(new XYZ(0, 0, z - profileZ)))).ToList();
            yield return Solid.Extrude(flat, -XYZ.BasisZ, thickness);
        }
    }

    public class Floor : SketchedHost
    {
        internal Floor() { }
        internal override BuiltInParameter OffsetParameter => BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM;

        public static Floor Create(Document document, IList<CurveLoop> profile, ElementId floorTypeId, ElementId levelId) =>
            new Floor().Setup<Floor>(document, BuiltInCategory.OST_Floors, profile, floorTypeId, levelId, "Height Offset From Level");
    }

    public class Ceiling : SketchedHost
    {
        internal Ceiling() { }
        internal override BuiltInParameter OffsetParameter => BuiltInParameter.CEILING_HEIGHTABOVELEVEL_PARAM;

        public static Ceiling Create(Document document, IList<CurveLoop> profile, ElementId ceilingTypeId, ElementId levelId) =>
            new Ceiling().Setup<Ceiling>(document, BuiltInCategory.OST_Ceilings, profile, ceilingTypeId, levelId, "Height Offset From Level");
    }

    public class RoofBase : SketchedHost
    {
        internal RoofBase() { }
        internal override BuiltInParameter OffsetParameter => BuiltInParameter.ROOF_LEVEL_OFFSET_PARAM;
    }

    public class FootPrintRoof : RoofBase
    {
        internal FootPrintRoof() { }

        private readonly Dictionary<ElementId, (bool definesSlope, double angle)> _edges = new Dictionary<ElementId, (bool, double)>();

        public bool get_DefinesSlope(ModelCurve profileCurve) => _edges.TryGetValue(profileCurve.Id, out var e) && e.definesSlope;
        public void set_DefinesSlope(ModelCurve profileCurve, bool value) => _edges[profileCurve.Id] = (value, get_SlopeAngle(profileCurve));
        public double get_SlopeAngle(ModelCurve profileCurve) => _edges.TryGetValue(profileCurve.Id, out var e) ? e.angle : 0;
        public void set_SlopeAngle(ModelCurve profileCurve, double value) => _edges[profileCurve.Id] = (get_DefinesSlope(profileCurve), value);
    }

    public class SketchPlane : Element
    {
        internal SketchPlane() { }

        /// <summary>
        /// The plane argument is ignored in this stub: the sketch plane it adds has no geometry and
        /// no level, unlike Revit, which creates the sketch plane on the given plane.
        /// </summary>
        public static SketchPlane Create(Document document, Plane plane) => document.AddElement(new SketchPlane());

        public static SketchPlane Create(Document document, ElementId levelId) => document.AddElement(new SketchPlane { LevelId = levelId });
    }

    public class CurveElement : Element
    {
        public Curve GeometryCurve => ((LocationCurve)Location).Curve;
        internal override IEnumerable<GeometryObject> BuildGeometry(Options options) { yield return GeometryCurve; }

        internal static T Make<T>(Document doc, Curve curve, SketchPlane plane, BuiltInCategory category, View view = null) where T : CurveElement, new()
        {
            var e = new T { Location = new LocationCurve(curve), Category = doc.Settings.Categories.get_Item(category), OwnerViewId = view?.Id ?? ElementId.InvalidElementId, LevelId = plane?.LevelId ?? ElementId.InvalidElementId };
            return doc.AddElement(e);
        }
    }

    public class ModelCurve : CurveElement { }
    public class ModelLine : ModelCurve { }
    public class ModelArc : ModelCurve { }

    public class ModelCurveArray : IEnumerable<ModelCurve>
    {
        private readonly List<ModelCurve> _curves = new List<ModelCurve>();
        internal void Append(ModelCurve curve) => _curves.Add(curve);
        public ModelCurve this[int index] => _curves[index];
        public IEnumerator<ModelCurve> GetEnumerator() => _curves.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Material : Element
    {
        internal Material() { }

        public static ElementId Create(Document document, string name)
        {
            if (document.Elements.OfType<Material>().Any(m => m.Name == name))
                throw new Exceptions.ArgumentException("The name \"" + name + "\" is already in use.");
            var m = new Material { Name = name, Category = document.Settings.Categories.get_Item(BuiltInCategory.OST_Materials) };
            return document.AddElement(m).Id;
        }

        public Color Color { get; set; } = new Color(127, 127, 127);
        /// <summary>
        /// Transparency and Smoothness take any integer in this stub, unlike Revit, which rejects
        /// values outside 0 to 100.
        /// </summary>
        public int Transparency { get; set; }
        public int Smoothness { get; set; }
        public ElementId AppearanceAssetId { get; set; } = ElementId.InvalidElementId;
    }

    public class Color
    {
        /// <summary>
        /// This stub's colour channels are read-only after construction, unlike Revit's Color,
        /// whose Red, Green and Blue can also be set.
        /// </summary>
        public Color(byte red, byte green, byte blue) { Red = red; Green = green; Blue = blue; }
        public byte Red { get; }
        public byte Green { get; }
        public byte Blue { get; }
    }

    public class DirectShape : Element
    {
        internal DirectShape() { }
        private readonly List<GeometryObject> _shape = new List<GeometryObject>();

        public string ApplicationId { get; set; }
        public string ApplicationDataId { get; set; }

        public static DirectShape CreateElement(Document document, ElementId categoryId)
        {
            var category = document.Settings.Categories.Find(categoryId)
                ?? throw new Exceptions.ArgumentException("categoryId is not a category.");
            return document.AddElement(new DirectShape { Category = category });
        }

        /// <summary>
        /// Any geometry is stored as given in this stub, with no check that it suits the element's
        /// category, unlike Revit, which throws for a shape the DirectShape can't accept.
        /// </summary>
        public void SetShape(IList<GeometryObject> shape)
        {
            _shape.Clear();
            _shape.AddRange(shape);
        }


        internal override IEnumerable<GeometryObject> BuildGeometry(Options options) => _shape;
    }

    public enum TessellatedShapeBuilderTarget { AnyGeometry = 0, Solid = 1, Mesh = 2 }
    public enum TessellatedShapeBuilderFallback { Abort = 0, Mesh = 1, Salvage = 2 }

    public class TessellatedFace
    {
        public TessellatedFace(IList<XYZ> outerLoopVertices, ElementId materialId)
        {
            Loops = new List<IList<XYZ>> { outerLoopVertices.ToList() };
            MaterialId = materialId;
        }

        internal IList<IList<XYZ>> Loops { get; }
        public ElementId MaterialId { get; set; }
    }

    /// <summary>Collects faces into sets; Build gives a solid per closed set, or a mesh-like open body.</summary>
    public class TessellatedShapeBuilder
    {
        private readonly List<List<TessellatedFace>> _sets = new List<List<TessellatedFace>>();
        private List<TessellatedFace> _open;
        private TessellatedShapeBuilderResult _result;

        public TessellatedShapeBuilderTarget Target { get; set; } = TessellatedShapeBuilderTarget.Solid;
        public TessellatedShapeBuilderFallback Fallback { get; set; } = TessellatedShapeBuilderFallback.Mesh;
        public ElementId GraphicsStyleId { get; set; } = ElementId.InvalidElementId;

        /// <summary>
        /// isSolid is ignored in this stub; Revit uses it to say whether the set should form a
        /// closed solid.
        /// </summary>
        public void OpenConnectedFaceSet(bool isSolid)
        {
            _open = new List<TessellatedFace>();
            _sets.Add(_open);
        }

        public void AddFace(TessellatedFace face)
        {
            if (_open == null) throw new Exceptions.InvalidOperationException("No face set is open.");
            _open.Add(face);
        }

        public bool DoesFaceHaveEnoughLoopsAndVertices(TessellatedFace face) => face.Loops.Count > 0 && face.Loops[0].Count >= 3;

        public void CloseConnectedFaceSet() => _open = null;

        /// <summary>
        /// This stub ignores Target and Fallback and merges the faces of every set, closed or not,
        /// into a single Solid, dropping faces with fewer than three vertices in their outer loop.
        /// Revit instead builds per the target and fallback, and can give separate solids, meshes
        /// or salvaged geometry, or fail.
        /// </summary>
        public void Build()
        {
            var faces = _sets.SelectMany(s => s).Where(DoesFaceHaveEnoughLoopsAndVertices).ToList();
            var objects = new List<GeometryObject>();
            if (faces.Count > 0)
                objects.Add(new Solid(faces.Select(f => new PlanarFace(f.Loops.Select(l => l.ToList()).ToList()) { MaterialElementId = f.MaterialId })) { GraphicsStyleId = GraphicsStyleId });
            _result = new TessellatedShapeBuilderResult(objects);
        }

        public TessellatedShapeBuilderResult GetBuildResult() => _result ?? throw new Exceptions.InvalidOperationException("Build has not been called.");
    }

    public class TessellatedShapeBuilderResult
    {
        private readonly IList<GeometryObject> _objects;
        internal TessellatedShapeBuilderResult(IList<GeometryObject> objects) { _objects = objects; }
        public IList<GeometryObject> GetGeometricalObjects() => _objects.ToList();
    }
}
