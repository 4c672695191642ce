/*
 * A FaceElement subtype with no members beyond those it inherits.
 */
namespace RalveZo.BIM
{
    public class GenericElement : FaceElement
    {
        public GenericElement()
        {
        }
    }
}
