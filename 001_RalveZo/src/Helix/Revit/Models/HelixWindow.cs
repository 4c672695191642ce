/*
 * Maps a generic component element to a window-category element by copying its id, transform,
 * polygon meshes, mapping id, origin-inference flag and project id, setting Category to
 * BimType.Windows. Unlike the topography factory, it carries over InferOrigin.
 */
using Autodesk.Revit.DB;
using RalveZo.BIM;
using RalveZo.Helix.Revit.Exceptions;

namespace RalveZo.Helix.Revit.Models
{
    public class HelixWindow : HelixComponentElement
    {
        public static HelixWindow ByHelixComponentElement(HelixComponentElement componentElement)
        {
            return new HelixWindow()
            {
                PersistentId = componentElement.PersistentId,
                Category = BimType.Windows,
                Transform = componentElement.Transform,
                PolygonMesh = componentElement.PolygonMesh,
                MappedToPersistentId = componentElement.MappedToPersistentId,
                InferOrigin = componentElement.InferOrigin,
                ProjectId = componentElement.ProjectId
            };
        }
    }
}
