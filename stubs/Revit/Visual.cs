// Stand-in for the Revit API (RevitAPI.dll): appearance assets, kept as named property values.
// Revit can't be had here.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Visual;

namespace Autodesk.Revit.DB
{
    public class AppearanceAssetElement : Element
    {
        internal AppearanceAssetElement() { }
        private Asset _asset;

        public static AppearanceAssetElement Create(Document document, string name, Asset asset)
        {
            if (document.Elements.OfType<AppearanceAssetElement>().Any(a => a.Name == name))
                throw new Exceptions.ArgumentException("The name \"" + name + "\" is already in use.");
            return document.AddElement(new AppearanceAssetElement { Name = name, _asset = asset.Copy() });
        }

        /// <summary>
        /// The copy can be edited here but never changes the element, whereas in Revit this asset
        /// is read-only and only the one given by AppearanceAssetEditScope.Start may be edited.
        /// </summary>
        public Asset GetRenderingAsset() => _asset.Copy();
        public void SetRenderingAsset(Asset asset) => _asset = asset.Copy();

        /// <summary>The "Generic" appearance a new project has: a diffuse colour, transparency and glossiness.</summary>
        internal static AppearanceAssetElement NewGeneric(Document doc) =>
            doc.AddInitialElement(new AppearanceAssetElement { Name = "Generic", _asset = Asset.NewGeneric() });
    }

    public class AppearanceAssetEditScope : IDisposable
    {
        private readonly Document _doc;
        private AppearanceAssetElement _element;
        private Asset _editable;

        public AppearanceAssetEditScope(Document document) { _doc = document; }

        public Asset Start(ElementId assetElementId)
        {
            _element = _doc.GetElement(assetElementId) as AppearanceAssetElement
                ?? throw new Exceptions.ArgumentException("The element is not an appearance asset element.");
            _editable = _element.GetRenderingAsset();
            return _editable;
        }

        public void Commit(bool updateRenderingAsset)
        {
            if (!_doc.IsModifiable)
                throw new Exceptions.ModificationOutsideTransactionException("Attempt to modify the model outside of transaction.");
            _element.SetRenderingAsset(_editable);
            _editable = null;
        }

        public void Dispose() => _editable = null;
    }
}

namespace Autodesk.Revit.DB.Visual
{
    public static class Generic
    {
        public static string DiffuseColor => "generic_diffuse";
        public static string DiffuseColorImageFade => "generic_diffuse_image_fade";
        public static string Transparency => "generic_transparency";
        public static string Glossiness => "generic_glossiness";
    }

    public static class UnifiedBitmap
    {
        public static string UnifiedbitmapSchema => "UnifiedBitmapSchema";
        public static string UnifiedbitmapBitmap => "unifiedbitmap_Bitmap";
        public static string TextureRealWorldScaleX => "texture_RealWorldScaleX";
        public static string TextureRealWorldScaleY => "texture_RealWorldScaleY";
        public static string TextureWAngle => "texture_WAngle";
    }

    public class AssetProperty
    {
        internal readonly List<Asset> Connected = new List<Asset>();

        internal AssetProperty(string name) { Name = name; }

        public string Name { get; }
        public int NumberOfConnectedProperties => Connected.Count;
        public AssetProperty GetConnectedProperty(int index) => Connected[index];

        /// <summary>Connects a new asset of the schema, with the properties that schema has.</summary>
        public void AddConnectedAsset(string schemaId)
        {
            if (schemaId != UnifiedBitmap.UnifiedbitmapSchema)
                throw new Exceptions.ArgumentException("Unknown schema " + schemaId);
            Connected.Add(Asset.NewUnifiedBitmap());
        }

        internal virtual AssetProperty CopyProperty()
        {
            var copy = (AssetProperty)MemberwiseClone();
            copy.Connected.Clear();
            copy.Connected.AddRange(Connected.Select(a => a.Copy()));
            return copy;
        }
    }

    public class AssetPropertyDouble : AssetProperty
    {
        internal AssetPropertyDouble(string name, double value) : base(name) { Value = value; }
        public double Value { get; set; }
    }

    public class AssetPropertyDistance : AssetProperty
    {
        internal AssetPropertyDistance(string name, double value) : base(name) { Value = value; }
        public double Value { get; set; }
        public ForgeTypeId GetUnitTypeId() => UnitTypeId.Inches;
    }

    public class AssetPropertyString : AssetProperty
    {
        internal AssetPropertyString(string name, string value) : base(name) { Value = value; }
        public string Value { get; set; }
        public bool IsValidValue(string value) => value != null;
    }

    public class AssetPropertyDoubleArray4d : AssetProperty
    {
        private double[] _value;
        internal AssetPropertyDoubleArray4d(string name, double r, double g, double b) : base(name) { _value = new[] { r, g, b, 1.0 }; }
        public void SetValueAsColor(Color color) => _value = new[] { color.Red / 255.0, color.Green / 255.0, color.Blue / 255.0, 1.0 };
        internal override AssetProperty CopyProperty() { var c = (AssetPropertyDoubleArray4d)base.CopyProperty(); c._value = _value.ToArray(); return c; }
    }

    /// <summary>A named set of properties (a rendering appearance, or a bitmap connected to one).</summary>
    public class Asset : AssetProperty
    {
        private readonly List<AssetProperty> _properties;

        internal Asset(string name, IEnumerable<AssetProperty> properties) : base(name) { _properties = properties.ToList(); }

        public int Size => _properties.Count;
        public AssetProperty this[int index] => _properties[index];
        public AssetProperty FindByName(string name) => _properties.FirstOrDefault(p => p.Name == name);

        internal Asset Copy() => new Asset(Name, _properties.Select(p => p.CopyProperty()));
        internal override AssetProperty CopyProperty() => Copy();

        internal static Asset NewGeneric() => new Asset("GenericSchema", new AssetProperty[]
        {
            new AssetPropertyDoubleArray4d(Generic.DiffuseColor, 0.5, 0.5, 0.5),
            new AssetPropertyDouble(Generic.DiffuseColorImageFade, 1.0),
            new AssetPropertyDouble(Generic.Transparency, 0.0),
            new AssetPropertyDouble(Generic.Glossiness, 0.5),
        });

        internal static Asset NewUnifiedBitmap() => new Asset(UnifiedBitmap.UnifiedbitmapSchema, new AssetProperty[]
        {
            new AssetPropertyString(UnifiedBitmap.UnifiedbitmapBitmap, ""),
            new AssetPropertyDistance(UnifiedBitmap.TextureRealWorldScaleX, 12.0),
            new AssetPropertyDistance(UnifiedBitmap.TextureRealWorldScaleY, 12.0),
            new AssetPropertyDouble(UnifiedBitmap.TextureWAngle, 0.0),
        });
    }
}
