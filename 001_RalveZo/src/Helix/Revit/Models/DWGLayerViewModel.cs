namespace RalveZo.Helix.Revit.Models
{
    /// <summary>
    /// A layer of the selected DWG. Two layer view models with the same name are equal, so a layer
    /// listed again for the same drawing is recognised.
    /// </summary>
    public class DWGLayerViewModel
    {
        public DWGLayerViewModel(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public override bool Equals(object obj) => obj is DWGLayerViewModel other && other.Name == Name;

        public override int GetHashCode() => Name?.GetHashCode() ?? 0;

        public override string ToString() => Name;
    }
}
