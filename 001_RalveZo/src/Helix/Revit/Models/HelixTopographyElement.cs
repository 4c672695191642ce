/*
 * Turns a component's polygon meshes into a Revit topography surface. Mesh vertices are collected
 * by plan X and Y, keeping only the highest point at each plan position. Coordinates arrive in
 * inches and are divided by 12 before the point list goes to TopographySurface.Create. The storage
 * representation is a cached hash of the id, each mesh's text form and the transform values.
 */
using Autodesk.Revit.DB;
using RalveZo.BIM;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RalveZo.Helix.Revit.Models
{
    public class HelixTopographyElement : HelixComponentElement, IHelixElement
    {
        public Autodesk.Revit.DB.Architecture.TopographySurface RevitTopographyElement { get; set; }

        public override Autodesk.Revit.DB.Element ToRevit(Autodesk.Revit.UI.UIDocument uidoc, Autodesk.Revit.DB.Document doc)
        {
            Dictionary<string, Autodesk.Revit.DB.XYZ> heightDictionary = new Dictionary<string, XYZ>();
            foreach (PolygonMesh mesh in PolygonMesh)
            {
                foreach (MeshVertex v in mesh.Vertices)
                {
                    // Keys use the raw inch values as text, so points merge only when X and Y
                    // match exactly. For example, (10,20,5) and (10,20,8) collapse to the one at
                    // 8/12 ft.
                    string coordString = $"{v.Position.X}-{v.Position.Y}";
                    if (heightDictionary.ContainsKey(coordString))
                    {
                        // Stored points are in feet, vertices in inches.
                        if (heightDictionary[coordString].Z < v.Position.Z / 12.0)
                        {
                            heightDictionary[coordString] = v.Position.ToXYZ() / 12.0;
                        }
                    }
                    else
                    {
                        heightDictionary.Add(coordString, v.Position.ToXYZ() / 12);
                    }
                }
            }

            return Autodesk.Revit.DB.Architecture.TopographySurface.Create(doc, heightDictionary.Values.ToList());
        }

        public override string ExtensibleStorageRepresentation
        {
            get
            {
                // Cached after the first read, so later changes to the meshes or transform do not
                // alter it.
                if (_extensibleStorageRepresentation != null)
                    return _extensibleStorageRepresentation;

                List<string> strings = PolygonMesh.Select(mesh => mesh.ToString()).ToList();
                string compiledStrings = string.Join(",", strings);

                // The verbatim interpolated string keeps its line breaks and indentation in the
                // hashed text, so reformatting this literal changes every resulting hash.
                string str = $@"
                    {PersistentId}-
                    {compiledStrings}-
                    {String.Join(":", Transform.Select(t => String.Join(":", t)))}";

                str = str.GetHashCode().ToString();

                this._extensibleStorageRepresentation = str;
                return _extensibleStorageRepresentation;
            }
        }

        public static HelixTopographyElement ByHelixComponentElement(HelixComponentElement componentElement)
        {
            // References are copied, so the new element shares the mesh and transform objects of
            // the source.
            return new HelixTopographyElement()
            {
                PersistentId = componentElement.PersistentId,
                Category = BimType.Topography,
                Transform = componentElement.Transform,
                PolygonMesh = componentElement.PolygonMesh,
                MappedToPersistentId = componentElement.MappedToPersistentId,
                ProjectId = componentElement.ProjectId
            };
        }
    }
}
