/*
 * Adds a level and a mapping id to a line element, and converts plain line elements into this
 * type.
 */
using Autodesk.Revit.DB;
using RalveZo.BIM;
using RalveZo.Helix.Revit.Exceptions;

namespace RalveZo.Helix.Revit.Models
{
    public class HelixLineElement : LineElement
    {
        public HelixLevel Level { get; set; }
        public string MappedToPersistentId { get; set; }

        /// <summary>
        /// Copies only the endpoints and ProjectId and fixes Category to Pipes. Level and
        /// MappedToPersistentId stay null.
        /// </summary>
        public static HelixLineElement HelixLineElementByLineElement(LineElement lineElement)
        {
            return new HelixLineElement
            {
                Category = BimType.Pipes,
                StartPoint = lineElement.StartPoint,
                EndPoint = lineElement.EndPoint,
                ProjectId = lineElement.ProjectId
            };
        }
    }
}
