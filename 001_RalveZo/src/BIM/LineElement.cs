using Newtonsoft.Json;

namespace RalveZo.BIM
{
    /// <summary>
    /// Straight element defined by its start and end points.
    /// </summary>
    public class LineElement : Element
    {

        /// <summary>
        /// The location of the start of the curve.
        /// </summary>
        [JsonProperty(PropertyName = "startPoint")]
        public Vector3 StartPoint { get; set; }

        /// <summary>
        /// The location of the end of the curve.
        /// </summary>
        [JsonProperty(PropertyName = "endPoint")]
        public Vector3 EndPoint { get; set; }

        /// <summary>
        /// Placement transform as a jagged array. The row count and row lengths are not checked.
        /// </summary>
        [JsonProperty(PropertyName = "transform")]
        public double[][] Transform { get; set; }

        public LineElement()
        {
        }
    }
}
