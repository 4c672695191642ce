using Newtonsoft.Json;

namespace RalveZo.BIM
{
    /// <summary>
    /// Base for exchanged elements. The JSON names are camelCase, so they differ from the C# names.
    /// </summary>
    public class Element
    {
        [JsonProperty(PropertyName = "category")]
        public BimType Category { get; set; }

        [JsonProperty(PropertyName = "entityId")]
        public long EntityId { get; set; }

        [JsonProperty(PropertyName = "persistentId")]
        public long PersistentId { get; set; }

        [JsonProperty(PropertyName = "revitId")]
        public string RevitId { get; set; }

        [JsonProperty(PropertyName = "projectId")]
        public string ProjectId { get; set; }

        /// <summary>
        /// The Sketchup specific type name of the element if any. 
        /// Example, a wall could be a "Basic" or a "Curtain" or a "Stacked" wall if it was a Sketchup Component
        /// </summary>
        [JsonProperty(PropertyName = "sketchupTypeName")]
        public string SketchupTypeName { get; set; }
    }
}
