/*
 * Builds a curtain wall model from a generic face element.
 */
using RalveZo.BIM;

namespace RalveZo.Helix.Revit.Models
{
    public class HelixCurtainWall : HelixWall
    {
        /// <summary>
        /// Copies ids, loops and the normal and sets Category to CurtainWalls. The outer loop is
        /// used as both Profile and OuterLoop.
        /// </summary>
        public static HelixCurtainWall ByHelixFaceElement(HelixFaceElement faceElement)
        {
            return new HelixCurtainWall
            {
                PersistentId = faceElement.PersistentId,
                Category = BimType.CurtainWalls,
                Profile = faceElement.OuterLoop,
                OuterLoop = faceElement.OuterLoop,
                InnerLoops = faceElement.InnerLoops,
                MappedToPersistentId = faceElement.MappedToPersistentId,
                Normal = faceElement.Normal,
                ProjectId = faceElement.ProjectId,
            };
        }
    }
}
