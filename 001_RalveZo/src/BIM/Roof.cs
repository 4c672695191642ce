using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalveZo.BIM
{
    /// <summary>
    /// Extends FaceElement with type data that is serialized under C# names.
    /// </summary>
    public class Roof : FaceElement
    {
        /// <summary>
        /// The properties of a roof defining the type.
        /// </summary>
        public double BaseOffset { get; set; }
        public List<Vector3> RoofProfile { get; set; }
        public string RoofType { get; set; }
        /// <summary>
        /// Slopes is a plain array, and its length is not tied to RoofProfile.
        /// </summary>
        public double[] Slopes { get; set; }
    }
}
