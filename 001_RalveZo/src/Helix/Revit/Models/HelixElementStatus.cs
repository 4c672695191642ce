/*
 * Plain data record pairing a creation status and message with the Revit element id, SketchUp
 * persistent id and category.
 */
using Newtonsoft.Json;

namespace RalveZo.Helix.Revit.Models
{
    public class HelixElementStatus
    {
        public HelixCreationStatus Status { get; set; }
        public string Message { get; set; }
        public string RevitElementId { get; set; }
        public string SketchupPersistentId { get; set; }
        public string Category { get; set; }


    }
}
