/*
 * Texture is an empty class with only a parameterless constructor.
 */
namespace RalveZo.BIM.Materials
{
    public class Texture
    {
        public Texture() { }
    }
}
