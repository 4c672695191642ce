using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalveZo.BIM
{
    /// <summary>
    /// Element placed by a transform and described by outline edges and one or more meshes.
    /// </summary>
    public class ComponentElement : Element
    {
        /// <summary>
        /// The transform used to place the polygonMesh edges and representation.
        /// </summary>
        [JsonProperty(PropertyName = "transform")]
        public double[][] Transform { get; set; }

        /// <summary>
        /// The fabrication definition outlines of the face element. 
        /// Example: if the face is a rectangling, the outers is the rectangle
        /// and the innners are all the holes inside of it.
        /// </summary>
        [JsonProperty(PropertyName = "edges")]
        public List<List<Vector3>> Edges { get; set; }

        /// <summary>
        /// The polygon mesh representation of the element.
        /// </summary>
        [JsonProperty(PropertyName = "representation")]
        public List<PolygonMesh> PolygonMesh { get; set; }

        public ComponentElement() { }

    }
}
