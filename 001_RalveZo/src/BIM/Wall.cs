/*
 * Wall is a FaceElement subtype that adds no members of its own.
 */
using Newtonsoft.Json;

namespace RalveZo.BIM
{
    public class Wall : FaceElement
    {
        public Wall() { }
    }
}
