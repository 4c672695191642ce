/*
 * Places a door or window family instance in a Revit wall from Helix component data. ToRevit needs
 * Level, Host and RevitFamilySymbol assigned. It gets the insertion point from GetLocation, which
 * reads either the transform's translation row or the bottom center of the mesh bounds. For the
 * generic Helix Door and Helix Window types it also sizes the instance from its mesh. Reconcile
 * links an instance that is already placed, and ExtensibleStorageRepresentation returns a cached
 * hash of identity, type, mesh and origin mode.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.Linq;
using RalveZo.Helix.Revit.Exceptions;
using Newtonsoft.Json;
using RalveZo.BIM;
using Element = Autodesk.Revit.DB.Element;

namespace RalveZo.Helix.Revit.Models
{
    public class HelixComponentElement : ComponentElement, IHelixElement
    {
        [JsonProperty("export_option")]
        public ExportOption ExportOption { get; set; }

        [JsonProperty("file_path")]
        public string FilePath { get; set; }

        [JsonProperty("parent_transform")]
        public double[][] ParentTransform { get; set; }

        [JsonProperty("nest_path")]
        public string[] NestPath { get; set; }

        /// <summary>
        /// Chooses the location source in GetLocation: false reads Transform, and true uses the
        /// bottom center of the mesh bounding box.
        /// </summary>
        [JsonProperty("inferOrigin")]
        public bool InferOrigin { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Its RevitWall becomes the host of the placed instance, and its Normal feeds the door and
        /// window sizing.
        /// </summary>
        public HelixWall Host { get; set; }
        public HelixLevel Level { get; set; }

        /// <summary>
        /// Reference to the RevitFamilyInstance - only present after the Helix Window has been placed
        /// </summary>
        public FamilyInstance RevitFamilyInstance { get; set; }

        /// <summary>
        /// Reference to the RevitFamilyType this Helix Window was mapped to
        /// </summary>
        public FamilySymbol RevitFamilySymbol { get; set; }

        public string MappedToPersistentId { get; set; }

        public virtual Element ToRevit(UIDocument uidoc, Document doc)
        {
            if (Level == null || Level.RevitLevel == null)
                throw new HelixException("No Host Level specified - Helix Door/Window must have a level");

            if (Host == null)
                throw new HelixException("No Host Element specified - Helix Door/Window must have a host element");

            if (RevitFamilySymbol == null)
                throw new HelixException("No Family Type specified - Helix Door/Window must have a family type");

            // A family type must be active before instances of it can be placed, and Regenerate
            // lets the activation take effect before NewFamilyInstance runs.
            RevitFamilySymbol.Activate();
            doc.Regenerate();
            // The location is divided by 12, from inches to Revit's feet.
            var location = HelixUtilities.ToXYZ(this.GetLocation()) / 12.0;
            RevitFamilyInstance = doc.Create
            .NewFamilyInstance(location, RevitFamilySymbol,
                Host.RevitWall, Level.RevitLevel, StructuralType.NonStructural);

            // Only these two type names are resized; any other family keeps the sizes its type
            // defines.
            if (RevitFamilySymbol.Name == "Helix Window" || RevitFamilySymbol.Name == "Helix Door")
            {
                // calculate height and width if type is either Helix Window or Helix Door
                HelixUtilities.GetDoorWindowHeightWidth(HelixUtilities.ToVector3d(Host.Normal), this.PolygonMesh, out double height, out double width);

                // Parameters are looked up by name and skipped when the family lacks them, so a
                // missing Height or Width does not throw.
                var heightParam = RevitFamilyInstance.LookupParameter("Height");
                if (heightParam != null)
                {
                    heightParam.Set(height);
                }

                var widthParam = RevitFamilyInstance.LookupParameter("Width");
                if (widthParam != null)
                {
                    widthParam.Set(width);
                }
            }

            uidoc.RefreshActiveView();
            return RevitFamilyInstance;
        }

        public Vector3 GetLocation()
        {
            // Placement by transform is the default; InferOrigin true derives the point from the
            // geometry instead.
            return this.InferOrigin == false ? this.GetTranslationByTransform(this.Transform) : this.GetLocationByGeometryBottomCenter(this.PolygonMesh);
        }

        /// <summary>
        /// Reads the fourth row as the translation, so the array needs at least four rows of three
        /// values. A row {24, 36, 0, 1} gives (24, 36, 0).
        /// </summary>
        public Vector3 GetTranslationByTransform(double[][] transform)
        {
            return new Vector3
            {
                X = transform[3][0],
                Y = transform[3][1],
                Z = transform[3][2],
            };
        }

        private Vector3 GetLocationByGeometryBottomCenter(IEnumerable<PolygonMesh> polygonMesh)
        {
            return HelixUtilities.GetMeshBoundingBoxBottomCenter(polygonMesh);
        }


        internal string _extensibleStorageRepresentation { get; set; }
        /// <summary>
        /// Cached after the first read. The meshes are turned into strings and joined with commas,
        /// then combined with PersistentId, the type name (empty when there is no symbol) and
        /// InferOrigin. The result is reduced to the string's GetHashCode as decimal text.
        /// </summary>
        public virtual string ExtensibleStorageRepresentation
        {
            get
            {
                if (_extensibleStorageRepresentation != null)
                    return _extensibleStorageRepresentation;

                List<string> polygonMeshList = this.PolygonMesh.Select(mesh => mesh.ToString()).ToList();
                var polygonMeshString = string.Join(",", polygonMeshList);
                string rep = $"{this.PersistentId}-{this.RevitFamilySymbol?.Name}-{polygonMeshString}-{this.InferOrigin}";
                rep = rep.GetHashCode().ToString();
                _extensibleStorageRepresentation = rep;
                return _extensibleStorageRepresentation;
            }
        }

        public void Reconcile(Element element)
        {
            // Leaves RevitFamilyInstance null when the element is not a FamilyInstance.
            RevitFamilyInstance = element as FamilyInstance;
        }
    }
}
