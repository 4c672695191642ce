using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;

namespace RalveZo.Helix.Revit.HelperClasses
{
    /// <summary>
    /// Only members marked [DataMember] reach the JSON. The root keys metadata, geometries,
    /// materials and object together form the scene document that ObjectLoader reads.
    /// </summary>
    [DataContract]
    /// <summary> Provides a custom structure to export using JSON.NET to match the Three.js ObjectLoader class syntax. </summary>
    public class HelixExportContainer
    {
        /// <summary>
        /// This is one entry of the top-level materials list. Objects point to it by uuid, so a
        /// uuid must not repeat within one scene.
        /// </summary>
        public class HelixExportMaterial
        {
            /// <summary>
            /// Gets or sets the UUID.
            /// </summary>
            /// <value>
            /// The UUID.
            /// </value>
            [DataMember]
            public string uuid { get; set; }

            [DataMember]
            public string name { get; set; }

            /// <summary>
            /// Gets or sets the type.
            /// </summary>
            /// <value>
            /// The type.
            /// </value>
            [DataMember]
            public string type { get; set; } // "MeshLambertMaterial"

            /// <summary>
            /// Gets or sets the color.
            /// </summary>
            /// <value>
            /// The color.
            /// </value>
            [DataMember]
            public List<double> color { get; set; }

            /// <summary>
            /// Gets or sets the texture path.
            /// </summary>
            /// <value>
            /// The texture path.
            /// </value>
            [DataMember]
            public string texturePath { get; set; }

            [DataMember]
            public List<double> textureSize { get; set; }

            [DataMember]
            public double textureRotation { get; set; }

            /// <summary>
            /// Gets or sets the ambient.
            /// </summary>
            /// <value>
            /// The ambient.
            /// </value>
            [DataMember]
            public List<double> ambient { get; set; }

            /// <summary>
            /// Gets or sets the emissive.
            /// </summary>
            /// <value>
            /// The emissive.
            /// </value>
            [DataMember]
            public int emissive { get; set; } // Color of the light emitted by the material. Default is black.

            /// <summary>
            /// Gets or sets the specular.
            /// </summary>
            /// <value>
            /// The specular.
            /// </value>
            [DataMember]
            public List<double> specular { get; set; }

            /// <summary>
            /// Gets or sets the shininess.
            /// </summary>
            /// <value>
            /// The shininess.
            /// </value>
            [DataMember]
            public int shininess { get; set; } // How shiny the specular highlight is; a higher value gives a sharper highlight.

            /// <summary>
            /// Gets or sets the opacity.
            /// </summary>
            /// <value>
            /// The opacity.
            /// </value>
            [DataMember]
            public double opacity { get; set; }

            /// <summary>
            /// Gets or sets whether this material is transparent. This is set to true automatically
            /// when an opacity value less than 1.0 is set on the Material.
            /// </summary>
            /// <value>
            ///   <c>true</c> if transparent; otherwise, <c>false</c>.
            /// </value>
            [DataMember]
            public bool transparent { get; set; }

            /// <summary>
            /// Gets or sets whether to render the object as a wireframe.
            /// </summary>
            /// <value>
            ///   <c>true</c> if wireframe; otherwise, <c>false</c>.
            /// </value>
            [DataMember]
            public bool wireframe { get; set; }
        }

        /// <summary>
        /// Buffers are flat lists. vertices holds x,y,z per point, so two points take six numbers,
        /// and uvs holds u,v pairs.
        /// </summary>
        [DataContract]
        public class HelixExportGeometryData
        {
            /// <summary>
            /// Gets or sets the vertices.
            /// </summary>
            /// <value>
            /// The vertices.
            /// </value>
            [DataMember]
            public List<double> vertices { get; set; }

            /// <summary>
            /// Gets or sets the normals.
            /// </summary>
            /// <value>
            /// The normals.
            /// </value>
            [DataMember]
            public List<double> normals { get; set; }

            [DataMember]
            public List<double> uvs { get; set; }

            /// <summary>
            /// Gets or sets the faces.
            /// </summary>
            /// <value>
            /// The faces.
            /// </value>
            [DataMember]
            public List<int> faces { get; set; }

            /// <summary>
            /// Gets or sets the scale.
            /// </summary>
            /// <value>
            /// The scale.
            /// </value>
            [DataMember]
            public double scale { get; set; }

            /// <summary>
            /// Gets or sets whether an object is visble.
            /// </summary>
            /// <value>
            ///   <c>true</c> if visible; otherwise, <c>false</c>.
            /// </value>
            [DataMember]
            public bool visible { get; set; }

            /// <summary>
            /// Gets or sets whether this object gets rendered into shadow map.
            /// </summary>
            /// <value>
            ///   <c>true</c> if cast shadow; otherwise, <c>false</c>.
            /// </value>
            [DataMember]
            public bool castShadow { get; set; }

            /// <summary>
            /// Gets or sets whether the material receives shadows.
            /// </summary>
            /// <value>
            ///   <c>true</c> if receive shadow; otherwise, <c>false</c>.
            /// </value>
            [DataMember]
            public bool receiveShadow { get; set; }

            /// <summary>
            /// Gets or sets whether to render both sides of the object.
            /// </summary>
            /// <value>
            ///   <c>true</c> if double sided; otherwise, <c>false</c>.
            /// </value>
            [DataMember]
            public bool doubleSided { get; set; }
        }

        /// <summary>
        /// Geometries are shared by uuid. Several objects may name the same entry through their
        /// geometry member, so one entry here can be drawn many times.
        /// </summary>
        [DataContract]
        public class HelixExportGeometry
        {
            /// <summary>
            /// Gets or sets the UUID.
            /// </summary>
            /// <value>
            /// The UUID.
            /// </value>
            [DataMember]
            public string uuid { get; set; }

            /// <summary>
            /// Gets or sets the type.
            /// </summary>
            /// <value>
            /// The type.
            /// </value>
            [DataMember]
            public string type { get; set; } // BufferGeometry

            /// <summary>
            /// Gets or sets the data.
            /// </summary>
            /// <value>
            /// The data.
            /// </value>
            [DataMember]
            public HelixExportGeometryData data { get; set; }

            [DataMember]
            public List<HelixExportMaterial> materials { get; set; }
        }

        /// <summary>
        /// This is a node of the object tree. children nest recursively, so the whole scene hangs
        /// off the single root obj. Its geometry and material hold uuids of entries in the root
        /// lists, not the data itself.
        /// </summary>
        [DataContract]
        public class HelixExportObject
        {
            /// <summary>
            /// Gets or sets the UUID.
            /// </summary>
            /// <value>
            /// The UUID.
            /// </value>
            [DataMember]
            public string uuid { get; set; }

            /// <summary>
            /// Gets or sets the type.
            /// </summary>
            /// <value>
            /// The type.
            /// </value>
            [DataMember]
            public string type { get; set; } //Mesh

            [DataMember]
            public string name { get; set; }

            [DataMember]
            public string categoryName { get; set; }

            /// <summary>
            /// Gets or sets the matrix.
            /// </summary>
            /// <value>
            /// The matrix.
            /// </value>
            [DataMember]
            public double[] matrix { get; set; }

            /// <summary>
            /// Gets or sets the children.
            /// </summary>
            /// <value>
            /// The children.
            /// </value>
            [DataMember]
            public List<HelixExportObject> children { get; set; }

            /// <summary>
            /// Gets or sets the geometry.
            /// </summary>
            /// <value>
            /// The geometry.
            /// </value>
            [DataMember]
            public string geometry { get; set; }

            /// <summary>
            /// Gets or sets the material.
            /// </summary>
            /// <value>
            /// The material.
            /// </value>
            [DataMember]
            public string material { get; set; }

            /// <summary>
            /// Gets or sets the user data.
            /// </summary>
            /// <value>
            /// The user data.
            /// </value>
            [DataMember]
            public Dictionary<string, string> userData { get; set; }
        }

        // Based on https://github.com/mrdoob/three.js/wiki/JSON-Object-Scene-format-4#metadata
        public class Metadata
        {
            /// <summary>
            /// This tells the loader what kind of document follows. A full scene written through
            /// obj is of the Object kind.
            /// </summary>
            [DataMember]
            public string type { get; set; } //[ "Geometry", "Object", "Scene", "Material" ],

            /// <summary>
            /// This is written as a JSON number, not a quoted string.
            /// </summary>
            [DataMember]
            public double version { get; set; }

            [DataMember]
            public string generator { get; set; }
        }

        [DataMember]
        public Metadata metadata { get; set; }

        /// <summary>
        /// This is a public field rather than a property; [DataMember] serialises it the same way.
        /// </summary>
        [DataMember]
        public List<HelixExportGeometry> geometries;

        [DataMember]
        public List<HelixExportMaterial> materials;

        /// <summary>
        /// The JSON key must be "object", which is a C# keyword, so the property has another name.
        /// Renaming the property leaves the output unchanged, but changing Name breaks loading.
        /// </summary>
        [DataMember(Name = "object")]
        public HelixExportObject obj { get; set; }
    }
}
