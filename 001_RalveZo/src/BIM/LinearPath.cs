/*
 * A straight segment given only by its start and end points.
 */
namespace RalveZo.BIM
{
    public class LinearPath
    {
        public Vector3 Start { get; set; }
        public Vector3 End { get; set; }
    }
}
