using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalveZo.BIM
{
    /// <summary>
    /// Flat element given by one outer loop and any number of inner loops, all placed by Transform.
    /// </summary>
    public class FaceElement : Element
    {

        /// <summary>
        /// The fabrication definition outline of the face element. Example: if the face is a rectangling,
        /// this would be the rectangle and nothing else.
        /// </summary>
        [JsonProperty(PropertyName = "outerLoop")]
        public List<Vector3> OuterLoop { get; set; }

        /// <summary>
        /// The fabrication definition outline of the face element. Example: if the face is a rectangling,
        /// this would be the holes inside of the rectangle.
        /// </summary>
        [JsonProperty(PropertyName = "innerLoops")]
        public List<List<Vector3>> InnerLoops { get; set; }

        /// <summary>
        /// The representation of the face element
        /// </summary>
        [JsonProperty(PropertyName = "representation")]
        public PolygonMesh PolygonMesh { get; set; }

        /// <summary>
        /// The transform used to place the outer, inner loops and representation.
        /// </summary>
        [JsonProperty(PropertyName = "transform")]
        public double[][] Transform { get; set; }

        /// <summary>
        /// Normal Vector of the face element.
        /// </summary>
        [JsonProperty(PropertyName = "normal")]
        public Vector3 Normal { get; set; }
    }
}
