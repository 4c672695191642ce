using Autodesk.Revit.DB;

namespace RalveZo.Helix.Revit.Models
{
    /// <summary>
    /// A family type offered for a mapped layer. Width and Height are set for the pipe sizes, in
    /// feet.
    /// </summary>
    public class ElementViewModel
    {
        public ElementViewModel(string name, ElementId elementId, string uniqueId)
        {
            Name = name;
            ElementId = elementId;
            UniqueId = uniqueId;
        }

        public string Name { get; }
        public ElementId ElementId { get; }
        public string UniqueId { get; }
        public double Width { get; set; }
        public double Height { get; set; }

        public override string ToString() => Name;
    }
}
