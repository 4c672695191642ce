/*
 * JSON records for a SketchUp entity and the Revit family it maps to. Color is never serialized,
 * and the mapping fields use the underscore-prefixed keys _mappedTo and _mappedBy.
 */
using Newtonsoft.Json;

namespace RalveZo.Helix.Revit.Models
{
    public class MappableSketchupEntity
    {
        public string HelixName { get; set; }
        [JsonIgnore]
        public object[] Color { get; set; }
        [JsonProperty("_mappedTo")]
        public MappedTo MappedTo { get; set; }
        [JsonProperty("_mappedBy")]
        public int MappedBy { get; set; }
        /// <summary>
        /// Typed as object, so any JSON value shape can be held.
        /// </summary>
        public object PersistentId { get; set; }
        public string EntityName { get; set; }
        public int EntityType { get; set; }
    }

    public class MappedTo
    {
        public int ElementId { get; set; }
        public string FamilyName { get; set; }
        public string MappableCategory { get; set; }
        public string[] FamilyTypeNames { get; set; }
    }
}
