/*
 * Mesh geometry in JSON form: each MeshVertex pairs a position with its index in a vertex array,
 * and PolygonMesh holds those vertices, the faces as lists of integer indices and a single
 * front-face material.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using RalveZo.BIM.Materials;

namespace RalveZo.BIM
{
    public class MeshVertex
    {
        /// <summary>
        /// The index of the point in a vertices array. 
        /// </summary>
        [JsonProperty(PropertyName = "index")]
        public int Index { get; set; }

        /// <summary>
        /// The position of the vertex.
        /// </summary>
        [JsonProperty(PropertyName = "position")]
        public Vector3 Position { get; set; }

        public MeshVertex() { }
    }

    public class PolygonMesh
    {
        [JsonProperty(PropertyName = "meshVertices")]
        public virtual List<MeshVertex> Vertices { get; set; }

        [JsonProperty(PropertyName = "face")]
        public List<List<int>> FaceIndices { get; set; }

        [JsonProperty(PropertyName = "frontFaceMaterial")]
        public Material FrontFaceMaterial { get; set; }

        public override string ToString()
        {
            // Joins the vertex positions with colons, so vertices at the origin and at (1,0,0)
            // give "0,0,0:1,0,0".
            return string.Join(":", Vertices.Select(v => v.Position.ToString()));
        }
    }
}
