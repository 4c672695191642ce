/*
 * Wraps a generic component element as a door model.
 */
using RalveZo.BIM;

namespace RalveZo.Helix.Revit.Models
{
    public class HelixDoor : HelixComponentElement
    {
        /// <summary>
        /// Copies identity, transform, mesh and InferOrigin and sets Category to Doors. Host, Level
        /// and RevitFamilySymbol stay null, so ToRevit throws until they are assigned.
        /// </summary>
        public static HelixDoor ByHelixComponentElement(HelixComponentElement componentElement)
        {
            return new HelixDoor
            {
                PersistentId = componentElement.PersistentId,
                Category = BimType.Doors,
                Transform = componentElement.Transform,
                PolygonMesh = componentElement.PolygonMesh,
                MappedToPersistentId = componentElement.MappedToPersistentId,
                InferOrigin = componentElement.InferOrigin,
                ProjectId = componentElement.ProjectId,
            };
        }
    }
}
