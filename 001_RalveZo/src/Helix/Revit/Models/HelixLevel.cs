/*
 * Represents a building level exchanged with Revit. It is built from a component whose first
 * vertex gives the elevation. It can be bound to an existing Revit level through Reconcile or
 * create one through ToRevit, and either way it keeps the Revit level in RevitLevel. Elevation is
 * in inches and is converted to feet when the level is created.
 */
using System.Linq;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using RalveZo.BIM;
using Document = Autodesk.Revit.DB.Document;
using Element = Autodesk.Revit.DB.Element;
using Newtonsoft.Json;

namespace RalveZo.Helix.Revit.Models
{
    public class HelixLevel : RalveZo.BIM.Level, IHelixElement
    {
        /// <summary>
        /// Hides the base property and is excluded from JSON, since it holds a live Revit object.
        /// </summary>
        [JsonIgnore]
        public new Autodesk.Revit.DB.Level RevitLevel { get; set; }
            
        [JsonProperty("boundingBox")]
        public new BoundingBox BoundingBox { get; set; }

        public static HelixLevel ByHelixComponentElement(HelixComponentElement componentElement)
        {
            return new HelixLevel()
            {
                PersistentId = componentElement.PersistentId,
                Category = BimType.Levels,
                Elevation = GetElevation(componentElement),
                ProjectId = componentElement.ProjectId
            };
        }

        private static double GetElevation(HelixComponentElement componentElement)
        {
            // Uses the Z of the first vertex of the first mesh. With no mesh or no vertices, the
            // elevation is 0.
            return componentElement.PolygonMesh.FirstOrDefault()?.Vertices.FirstOrDefault()?.Position.Z ?? 0;
        }

        private string _extensibleStorageRepresentation { get; set; }
        [JsonIgnore]
        public string ExtensibleStorageRepresentation 
        { 
            get
            {
                // Cached hash of PersistentId and Elevation, computed once on first read, so a
                // later Elevation change does not alter it.
                if(_extensibleStorageRepresentation != null) { return _extensibleStorageRepresentation; }

                string flat = $"{PersistentId}-{Elevation}";
                flat = flat.GetHashCode().ToString();

                _extensibleStorageRepresentation = flat;

                return _extensibleStorageRepresentation;
            } 
        }

        public void Reconcile(Element element)
        {
            // If element is not a Revit Level, the as-cast leaves RevitLevel null.
            RevitLevel = element as Autodesk.Revit.DB.Level;
        }

        public Element ToRevit(UIDocument uidoc, Document doc)
        {
            // An elevation of 120 in becomes a level at 10 ft.
            Autodesk.Revit.DB.Level level = Autodesk.Revit.DB.Level.Create(doc, HelixUtilities.InchesToFeet(Elevation));
            RevitLevel = level;
            return level;
        }
    }
}
