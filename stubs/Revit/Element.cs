// Stand-in for the Revit API (RevitAPI.dll): elements, categories, parameters, locations and collectors,
// kept in memory. Revit can't be had here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_Walls = -2000011,
        OST_Roofs = -2000035,
        OST_Floors = -2000032,
        OST_Windows = -2000014,
        OST_Doors = -2000023,
        OST_Ceilings = -2000038,
        OST_GenericModel = -2000151,
        OST_Topography = -2001340,
        OST_PipeCurves = -2008044,
        OST_PipeSegments = -2008049,
        OST_Casework = -2001000,
        OST_Furniture = -2000080,
        OST_FurnitureSystems = -2001100,
        OST_MechanicalEquipment = -2001140,
        OST_StairsRailing = -2000126,
        OST_Planting = -2001360,
        OST_Ramps = -2000180,
        OST_Stairs = -2000120,
        OST_Site = -2001260,
        OST_LightingFixtures = -2001120,
        OST_PlumbingFixtures = -2001160,
        OST_SpecialityEquipment = -2001350,
        OST_Columns = -2000100,
        OST_StructuralColumns = -2001330,
        OST_Entourage = -2001370,
        OST_Levels = -2000240,
        OST_Views = -2000279,
        OST_Materials = -2000700,
        OST_Lines = -2000051,
        OST_RoomSeparationLines = -2000066,
        OST_MEPSpaceSeparationLines = -2008101,
        OST_PipingSystem = -2008043,
        OST_CurtainWallPanels = -2000170,
        OST_ImportObjectStyles = -2000300,
    }

    public enum BuiltInParameter
    {
        INVALID = -1,
        ELEM_TYPE_PARAM = -1002051,
        SYMBOL_NAME_PARAM = -1002002,
        WALL_BASE_OFFSET = -1001108,
        WALL_HEIGHT_TYPE = -1001107,
        WALL_USER_HEIGHT_PARAM = -1001300,
        WALL_KEY_REF_PARAM = -1001110,
        WALL_BASE_CONSTRAINT = -1001106,
        CEILING_HEIGHTABOVELEVEL_PARAM = -1007201,
        FLOOR_HEIGHTABOVELEVEL_PARAM = -1001401,
        INSTANCE_ELEVATION_PARAM = -1001360,
        RBS_PIPE_DIAMETER_PARAM = -1140236,
        ROOF_LEVEL_OFFSET_PARAM = -1001701,
    }

    public enum StorageType { None = 0, Integer = 1, Double = 2, String = 3, ElementId = 4 }

    public class ForgeTypeId : IEquatable<ForgeTypeId>
    {
        public ForgeTypeId(string typeId) { TypeId = typeId; }
        public string TypeId { get; }
        public bool Equals(ForgeTypeId other) => other?.TypeId == TypeId;
        public override bool Equals(object obj) => Equals(obj as ForgeTypeId);
        public override int GetHashCode() => TypeId?.GetHashCode() ?? 0;
        public static bool operator ==(ForgeTypeId a, ForgeTypeId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ForgeTypeId a, ForgeTypeId b) => !(a == b);
        public override string ToString() => TypeId;
    }

    public class Definition
    {
        internal Definition(string name, ForgeTypeId dataType) { Name = name; DataType = dataType; }
        public string Name { get; }
        internal ForgeTypeId DataType { get; }
        public ForgeTypeId GetDataType() => DataType;
    }

    public class InternalDefinition : Definition
    {
        internal InternalDefinition(string name, ForgeTypeId dataType, BuiltInParameter builtIn) : base(name, dataType) { BuiltInParameter = builtIn; }
        public BuiltInParameter BuiltInParameter { get; }
    }

    /// <summary>A named value of an element, stored as set.</summary>
    public class Parameter
    {
        private object _value;

        internal Parameter(Element element, string name, StorageType storageType, BuiltInParameter builtIn = BuiltInParameter.INVALID, object value = null, bool readOnly = false, ForgeTypeId dataType = null)
        {
            Element = element;
            StorageType = storageType;
            // Every double parameter without a given type is taken as a length, where Revit gives
            // each parameter its own spec (area, angle, volume and so on).
            Definition = new InternalDefinition(name, dataType ?? (storageType == StorageType.Double ? SpecTypeId.Length : null), builtIn);
            // Parameters that are not built in get a made-up negative id from the name's hash,
            // where Revit uses the id of the parameter's own element.
            Id = builtIn != BuiltInParameter.INVALID ? new ElementId(builtIn) : new ElementId(-5000000 - Math.Abs(name.GetHashCode() % 1000000));
            IsReadOnly = readOnly;
            _value = value;
        }

        public Element Element { get; }
        public Definition Definition { get; }
        public ElementId Id { get; }
        public StorageType StorageType { get; }
        public bool IsReadOnly { get; internal set; }

        internal object Value { get => _value; set => _value = value; }

        public double AsDouble() => _value is double d ? d : _value is int i ? i : 0;
        public int AsInteger() => _value is int i ? i : _value is double d ? (int)d : 0;
        public string AsString() => StorageType == StorageType.String ? _value as string : null;
        public ElementId AsElementId() => _value as ElementId ?? ElementId.InvalidElementId;


        private bool Write(object value)
        {
            if (IsReadOnly)
                throw new Exceptions.InvalidOperationException("The parameter is read-only.");
            if (Element?.Document != null && !Element.Document.IsModifiable)
                throw new Exceptions.ModificationOutsideTransactionException("Attempt to modify the model outside of transaction.");
            _value = value;
            Element?.OnParameterSet(this);
            return true;
        }

        public bool Set(double value) => StorageType == StorageType.Double ? Write(value) : StorageType == StorageType.Integer && Write((int)value);
        public bool Set(int value) => StorageType == StorageType.Integer ? Write(value) : StorageType == StorageType.Double && Write((double)value);
        public bool Set(string value) => StorageType == StorageType.String && Write(value);
        public bool Set(ElementId value) => StorageType == StorageType.ElementId && Write(value);

        /// <summary>Parses a value as the user would type it (feet and inches for lengths).</summary>
        public bool SetValueString(string text)
        {
            if (text == null) throw new Exceptions.ArgumentNullException("valueString");
            if (StorageType == StorageType.String) return Write(text);
            // Numbers are always parsed as lengths, whatever the parameter's data type; Revit
            // parses by the parameter's spec and the document's units.
            if (!UnitFormatUtils.TryParseLength(text, out double value)) return false;
            return StorageType == StorageType.Double ? Write(value) : StorageType == StorageType.Integer && Write((int)value);
        }
    }

    public class ParameterSet : IEnumerable<Parameter>
    {
        private readonly List<Parameter> _parameters;
        internal ParameterSet(IEnumerable<Parameter> parameters) { _parameters = parameters.ToList(); }
        public IEnumerator<Parameter> GetEnumerator() => _parameters.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Element
    {
        private readonly List<Parameter> _parameters = new List<Parameter>();
        private readonly Dictionary<Guid, Entity> _entities = new Dictionary<Guid, Entity>();
        private string _name = "";

        protected Element() { }

        public Document Document { get; internal set; }
        public ElementId Id { get; internal set; } = ElementId.InvalidElementId;
        public string UniqueId { get; internal set; } = "";
        /// <summary>An element without a name of its own is named after its type, as Revit shows it.</summary>
        public virtual string Name
        {
            get => _name != "" || TypeId == ElementId.InvalidElementId ? _name : Document?.GetElement(TypeId)?.Name ?? "";
            // Setting a name needs no transaction here; in Revit it changes the model and needs
            // one, and throws for elements whose name can't be set.
            set => _name = value;
        }
        public Category Category { get; internal set; }
        public ElementId LevelId { get; internal set; } = ElementId.InvalidElementId;
        public Location Location { get; internal set; }
        public bool IsValidObject => Document != null && Document.GetElement(Id) == this;
        /// <summary>
        /// Pinning needs no transaction here, unlike Revit.
        /// </summary>
        public bool Pinned { get; set; }
        public ElementId OwnerViewId { get; internal set; } = ElementId.InvalidElementId;

        internal ElementId TypeId { get; set; } = ElementId.InvalidElementId;
        public ElementId GetTypeId() => TypeId;

        public virtual ElementId ChangeTypeId(ElementId typeId)
        {
            // The new type is taken without a check of kind or family; Revit throws when the type
            // does not suit the element.
            TypeId = typeId;
            get_Parameter(BuiltInParameter.ELEM_TYPE_PARAM)?.Set(typeId);
            return typeId;
        }

        public ParameterSet Parameters => new ParameterSet(_parameters);
        public IList<Parameter> GetOrderedParameters() => _parameters.ToList();
        public Parameter LookupParameter(string name) => _parameters.FirstOrDefault(p => p.Definition.Name == name);
        public Parameter get_Parameter(BuiltInParameter parameterId) =>
            _parameters.FirstOrDefault(p => ((InternalDefinition)p.Definition).BuiltInParameter == parameterId);

        /// <summary>Declares a parameter of the element.</summary>
        internal Parameter AddParameter(string name, StorageType storageType, BuiltInParameter builtIn = BuiltInParameter.INVALID, object value = null, bool readOnly = false, ForgeTypeId dataType = null)
        {
            var p = new Parameter(this, name, storageType, builtIn, value, readOnly, dataType);
            _parameters.Add(p);
            return p;
        }

        /// <summary>Called after a parameter's value changed, for elements whose state follows a parameter.</summary>
        internal virtual void OnParameterSet(Parameter parameter)
        {
            if (((InternalDefinition)parameter.Definition).BuiltInParameter == BuiltInParameter.ELEM_TYPE_PARAM)
                TypeId = parameter.AsElementId();
        }

        /// <summary>True where deleting the other element deletes this one too.</summary>
        internal virtual bool DependsOn(Element other) => LevelId == other.Id && !(this is Level) || TypeId == other.Id;

        public Entity GetEntity(Schema schema) => _entities.TryGetValue(schema.GUID, out var e) ? e : new Entity();

        public void SetEntity(Entity entity)
        {
            if (Document != null && !Document.IsModifiable)
                throw new Exceptions.ModificationOutsideTransactionException("Attempt to modify the model outside of transaction.");
            _entities[entity.Schema.GUID] = entity.Copy();
        }

        /// <summary>
        /// Removes without the transaction check SetEntity makes; Revit requires a transaction for
        /// this as well.
        /// </summary>
        public bool DeleteEntity(Schema schema) => _entities.Remove(schema.GUID);


        /// <summary>The element's geometry, made from what it stores (curves, profiles, shapes).</summary>
        internal virtual IEnumerable<GeometryObject> BuildGeometry(Options options) => Enumerable.Empty<GeometryObject>();

        public GeometryElement get_Geometry(Options options)
        {
            var objects = BuildGeometry(options).ToList();
            return objects.Count == 0 ? null : new GeometryElement(objects);
        }

        public BoundingBoxXYZ get_BoundingBox(View view) => get_Geometry(new Options())?.GetBoundingBox();

        /// <summary>The elements that depend on this one (hosted, typed or placed by it) and pass the filter.</summary>
        public IList<ElementId> GetDependentElements(ElementFilter filter) =>
            Document.Elements.Where(e => e != this && e.DependsOn(this) && (filter == null || filter.Passes(e))).Select(e => e.Id).ToList();


        public override string ToString() => $"{GetType().Name} {Id} \"{Name}\"";
    }

    public class ElementType : Element
    {
        public string FamilyName { get; internal set; } = "";

        /// <summary>A copy of this type under a new name, with the same parameter values.</summary>
        public virtual ElementType Duplicate(string name)
        {
            if (Document.Elements.OfType<ElementType>().Any(t => t.GetType() == GetType() && t.Name == name && t.FamilyName == FamilyName))
                throw new Exceptions.ArgumentException("The name \"" + name + "\" is already in use.");
            var copy = (ElementType)MemberwiseCloneWithoutIdentity();
            copy.Name = name;
            Document.AddElement(copy);
            return copy;
        }

        internal Element MemberwiseCloneWithoutIdentity()
        {
            var copy = (Element)Activator.CreateInstance(GetType(), true);
            copy.Category = Category;
            copy.TypeId = TypeId;
            ((ElementType)copy).FamilyName = FamilyName;
            CopyStateTo(copy);
            foreach (var p in GetOrderedParameters())
                copy.AddParameter(p.Definition.Name, p.StorageType, ((InternalDefinition)p.Definition).BuiltInParameter, p.Value, p.IsReadOnly, p.Definition.GetDataType());
            return copy;
        }

        /// <summary>Copies the state a type keeps beyond its parameters.</summary>
        internal virtual void CopyStateTo(Element copy) { }
    }

    public class Category
    {
        private readonly Document _doc;
        private readonly Dictionary<GraphicsStyleType, GraphicsStyle> _styles = new Dictionary<GraphicsStyleType, GraphicsStyle>();

        internal Category(Document doc, ElementId id, string name)
        {
            _doc = doc; Id = id; Name = name;
            SubCategories = new CategoryNameMap();
        }

        public ElementId Id { get; }
        public string Name { get; set; }
        public CategoryNameMap SubCategories { get; }
        public Material Material { get; set; }
        public BuiltInCategory BuiltInCategory => Enum.IsDefined(typeof(BuiltInCategory), Id.IntegerValue) ? (BuiltInCategory)Id.IntegerValue : BuiltInCategory.INVALID;

        /// <summary>The category's graphics style, made the first time it is asked for.</summary>
        public GraphicsStyle GetGraphicsStyle(GraphicsStyleType type)
        {
            if (!_styles.TryGetValue(type, out var style))
            {
                style = new GraphicsStyle { Name = Name, GraphicsStyleCategory = this };
                if (_doc.IsModifiable) _doc.AddElement(style); else _doc.AddInitialElement(style);
                _styles[type] = style;
            }
            return style;
        }
    }

    public class CategoryNameMap : IEnumerable<Category>
    {
        private readonly List<Category> _categories = new List<Category>();
        internal void Add(Category c) => _categories.Add(c);
        public bool Contains(string name) => _categories.Any(c => c.Name == name);
        public Category get_Item(string name) => _categories.FirstOrDefault(c => c.Name == name);
        public IEnumerator<Category> GetEnumerator() => _categories.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Categories : IEnumerable<Category>
    {
        private readonly Document _doc;
        private readonly List<Category> _categories = new List<Category>();
        private int _nextSubcategoryId = -3000000;

        internal Categories(Document doc)
        {
            _doc = doc;
            foreach (BuiltInCategory bic in Enum.GetValues(typeof(BuiltInCategory)))
                if (bic != BuiltInCategory.INVALID)
                    _categories.Add(new Category(doc, new ElementId(bic), NameOf(bic)));
        }

        private static string NameOf(BuiltInCategory bic)
        {
            switch (bic)
            {
                case BuiltInCategory.OST_GenericModel: return "Generic Models";
                case BuiltInCategory.OST_PipeCurves: return "Pipes";
                case BuiltInCategory.OST_PipeSegments: return "Pipe Segments";
                case BuiltInCategory.OST_StairsRailing: return "Railings";
                case BuiltInCategory.OST_SpecialityEquipment: return "Specialty Equipment";
                case BuiltInCategory.OST_StructuralColumns: return "Structural Columns";
                case BuiltInCategory.OST_RoomSeparationLines: return "<Room Separation>";
                case BuiltInCategory.OST_MEPSpaceSeparationLines: return "<Space Separation>";
                case BuiltInCategory.OST_PipingSystem: return "Piping Systems";
                case BuiltInCategory.OST_CurtainWallPanels: return "Curtain Panels";
                case BuiltInCategory.OST_ImportObjectStyles: return "Imports in Families";
                case BuiltInCategory.OST_MechanicalEquipment: return "Mechanical Equipment";
                case BuiltInCategory.OST_LightingFixtures: return "Lighting Fixtures";
                case BuiltInCategory.OST_PlumbingFixtures: return "Plumbing Fixtures";
                case BuiltInCategory.OST_FurnitureSystems: return "Furniture Systems";
                default: return bic.ToString().Substring(4);
            }
        }

        public Category get_Item(BuiltInCategory category) => Find(new ElementId(category));

        public Category Find(ElementId id) =>
            _categories.FirstOrDefault(c => c.Id == id) ?? _categories.SelectMany(c => c.SubCategories).FirstOrDefault(c => c.Id == id);

        /// <summary>The category an imported file's layers go under, named after the file.</summary>
        internal Category NewImportCategory(string name)
        {
            var category = new Category(_doc, new ElementId(_nextSubcategoryId--), name);
            _categories.Add(category);
            return category;
        }

        /// <summary>
        /// No transaction is checked here, while Revit needs one to add a subcategory.
        /// </summary>
        public Category NewSubcategory(Category parentCategory, string name)
        {
            if (parentCategory.SubCategories.Contains(name))
                throw new Exceptions.ArgumentException("The name is already in use for a subcategory of this category.");
            var sub = new Category(_doc, new ElementId(_nextSubcategoryId--), name);
            parentCategory.SubCategories.Add(sub);
            return sub;
        }

        public IEnumerator<Category> GetEnumerator() => _categories.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public enum GraphicsStyleType { Projection = 1, Cut = 2 }

    public class GraphicsStyle : Element
    {
        internal GraphicsStyle() { }
        public Category GraphicsStyleCategory { get; internal set; }
    }

    public abstract class Location
    {
        public abstract bool Move(XYZ translation);
        public abstract bool Rotate(Line axis, double angle);
    }

    public class LocationCurve : Location
    {
        internal LocationCurve(Curve curve) { Curve = curve; }
        public Curve Curve { get; set; }
        /// <summary>
        /// Location changes here need no transaction, while Revit requires one for moving or
        /// rotating.
        /// </summary>
        public override bool Move(XYZ translation) { Curve = Curve.CreateTransformed(Transform.CreateTranslation(translation)); return true; }
        public override bool Rotate(Line axis, double angle) { Curve = Curve.CreateTransformed(Transform.CreateRotationAtPoint(axis.Direction, angle, axis.Origin)); return true; }
    }

    public class LocationPoint : Location
    {
        internal LocationPoint(XYZ point, double rotation) { Point = point; Rotation = rotation; }
        public XYZ Point { get; set; }
        public double Rotation { get; internal set; }
        public override bool Move(XYZ translation) { Point = Point + translation; return true; }

        public override bool Rotate(Line axis, double angle)
        {
            Point = Transform.CreateRotationAtPoint(axis.Direction, angle, axis.Origin).OfPoint(Point);
            Rotation = (Rotation + (axis.Direction.Z < 0 ? -angle : angle)) % (2 * Math.PI);
            return true;
        }
    }

    public static class ElementTransformUtils
    {
        /// <summary>
        /// Elements without a Location are left in place, while Revit moves sketch-based and other
        /// movable elements too; a missing id throws NullReferenceException here.
        /// </summary>
        public static void MoveElement(Document document, ElementId elementToMove, XYZ translation) => document.GetElement(elementToMove).Location?.Move(translation);

        public static void RotateElement(Document document, ElementId elementToRotate, Line axis, double angle)
        {
            var element = document.GetElement(elementToRotate);
            // As in MoveElement, other elements without a Location are not rotated, though Revit
            // rotates them.
            if (element.Location != null)
                element.Location.Rotate(axis, angle);
            else if (element is ImportInstance import)
                import.Rotate(axis, angle);
        }
    }

    public abstract class ElementFilter
    {
        internal abstract bool Passes(Element element);
    }

    public class ElementClassFilter : ElementFilter
    {
        private readonly Type _type;
        public ElementClassFilter(Type type) { _type = type; }
        internal override bool Passes(Element element) => _type.IsInstanceOfType(element);
    }

    public class ElementMulticategoryFilter : ElementFilter
    {
        private readonly HashSet<int> _categories;
        public ElementMulticategoryFilter(ICollection<BuiltInCategory> categories) { _categories = new HashSet<int>(categories.Select(c => (int)c)); }
        internal override bool Passes(Element element) => element.Category != null && _categories.Contains(element.Category.Id.IntegerValue);
    }

    public class FamilyInstanceFilter : ElementFilter
    {
        private readonly ElementId _symbolId;
        public FamilyInstanceFilter(Document document, ElementId familySymbolId) { _symbolId = familySymbolId; }
        internal override bool Passes(Element element) => element is FamilyInstance && element.GetTypeId() == _symbolId;
    }

    /// <summary>Elements whose geometry's box meets the outline, widened by the tolerance.</summary>
    public class BoundingBoxIntersectsFilter : ElementFilter
    {
        private readonly Outline _outline;
        private readonly double _tolerance;
        public BoundingBoxIntersectsFilter(Outline outline, double tolerance)
        {
            if (outline.MinimumPoint.X > outline.MaximumPoint.X || outline.MinimumPoint.Y > outline.MaximumPoint.Y || outline.MinimumPoint.Z > outline.MaximumPoint.Z)
                throw new Exceptions.ArgumentException("The outline is empty.");
            _outline = outline;
            _tolerance = tolerance;
        }

        internal override bool Passes(Element element) =>
            element.get_BoundingBox(null) is BoundingBoxXYZ box && _outline.Intersects(new Outline(box.Min, box.Max), _tolerance);
    }

    public class ParameterValueProvider
    {
        public ParameterValueProvider(ElementId parameter) { Parameter = parameter; }
        internal ElementId Parameter { get; }
    }

    public abstract class FilterStringRuleEvaluator
    {
        internal abstract bool Evaluate(string value, string ruleString);
    }

    public class FilterStringContains : FilterStringRuleEvaluator
    {
        internal override bool Evaluate(string value, string ruleString) => value.IndexOf(ruleString, StringComparison.OrdinalIgnoreCase) >= 0;
    }

    public class FilterStringEquals : FilterStringRuleEvaluator
    {
        internal override bool Evaluate(string value, string ruleString) => string.Equals(value, ruleString, StringComparison.OrdinalIgnoreCase);
    }

    public abstract class FilterRule
    {
        internal abstract bool Passes(Element element);
    }

    /// <summary>A string parameter's value compared with a string; the name parameters read the element's name.</summary>
    public class FilterStringRule : FilterRule
    {
        private readonly ParameterValueProvider _provider;
        private readonly FilterStringRuleEvaluator _evaluator;
        private readonly string _ruleString;

        public FilterStringRule(ParameterValueProvider valueProvider, FilterStringRuleEvaluator evaluator, string ruleString)
        {
            _provider = valueProvider; _evaluator = evaluator; _ruleString = ruleString;
        }

        internal override bool Passes(Element element)
        {
            string value = _provider.Parameter == new ElementId(BuiltInParameter.SYMBOL_NAME_PARAM) ? element.Name
                : element.Parameters.FirstOrDefault(p => p.Id == _provider.Parameter)?.AsString();
            return value != null && _evaluator.Evaluate(value, _ruleString);
        }
    }

    public class ElementParameterFilter : ElementFilter
    {
        private readonly FilterRule _rule;
        public ElementParameterFilter(FilterRule rule) { _rule = rule; }
        internal override bool Passes(Element element) => _rule.Passes(element);
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        private readonly Document _doc;
        private readonly List<Func<Element, bool>> _filters = new List<Func<Element, bool>>();

        public FilteredElementCollector(Document document) { _doc = document; }

        /// <summary>The elements visible in a view: those of the view's document that are not owned by another view.</summary>
        public FilteredElementCollector(Document document, ElementId viewId)
        {
            _doc = document;
            var view = (View)document.GetElement(viewId);
            _filters.Add(e => (e.OwnerViewId == ElementId.InvalidElementId || e.OwnerViewId == viewId) && view.Shows(e));
        }

        private FilteredElementCollector Where(Func<Element, bool> filter) { _filters.Add(filter); return this; }

        public FilteredElementCollector OfClass(Type type) => Where(type.IsInstanceOfType);
        public FilteredElementCollector OfCategory(BuiltInCategory category) => Where(e => e.Category?.Id.IntegerValue == (int)category);
        public FilteredElementCollector WhereElementIsElementType() => Where(e => e is ElementType);
        public FilteredElementCollector WhereElementIsNotElementType() => Where(e => !(e is ElementType));
        public FilteredElementCollector WherePasses(ElementFilter filter) => Where(filter.Passes);

        private IEnumerable<Element> Matches() => _doc.Elements.Where(e => _filters.All(f => f(e))).OrderBy(e => e.Id.IntegerValue).ToList();

        public IList<Element> ToElements() => Matches().ToList();
        public ICollection<ElementId> ToElementIds() => Matches().Select(e => e.Id).ToList();
        public Element FirstElement() => Matches().FirstOrDefault();
        public ElementId FirstElementId() => FirstElement()?.Id ?? ElementId.InvalidElementId;
        public int GetElementCount() => Matches().Count();
        public IEnumerator<Element> GetEnumerator() => Matches().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
