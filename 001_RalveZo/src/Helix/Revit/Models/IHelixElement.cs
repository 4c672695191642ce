using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RalveZo.Helix.Revit.Models
{
    /// <summary>
    /// An element of a Helix model that can be built in Revit, or matched to the Revit element
    /// already built from it, by its extensible storage representation.
    /// </summary>
    public interface IHelixElement
    {
        string ProjectId { get; }
        string ExtensibleStorageRepresentation { get; }
        Element ToRevit(UIDocument uidoc, Document doc);
        void Reconcile(Element element);
    }
}
