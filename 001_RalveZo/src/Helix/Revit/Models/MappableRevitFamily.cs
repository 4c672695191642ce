/*
 * Plain record naming a Revit family by integer element id, family name and mappable category.
 */
using Autodesk.Revit.DB;

namespace RalveZo.Helix.Revit.Models
{
    public class MappableRevitFamily
    {
        public int ElementId { get; set; }
        public string FamilyName { get; set; }
        public string MappableCategory { get; set; }
    }
}
