using Autodesk.Revit.DB;

namespace RalveZo.Helix.Revit.Models
{
    /// <summary>
    /// A category a DWG layer can be mapped to.
    /// </summary>
    public class CategoryViewModel
    {
        public CategoryViewModel(string categoryName, BuiltInCategory builtInCategory)
        {
            CategoryName = categoryName;
            BuiltInCategory = builtInCategory;
        }

        public string CategoryName { get; }
        public BuiltInCategory BuiltInCategory { get; }

        public override string ToString() => CategoryName;
    }
}
