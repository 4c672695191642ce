using Newtonsoft.Json;

namespace RalveZo.BIM
{
    /// <summary>
    /// Axis-aligned box given by two corners and serialized under C# names.
    /// </summary>
    public class BoundingBox
    {
        /// <summary>
        /// The minimum point of the Bounding Box.
        /// </summary>
        public Vector3 Min { get; set; }

        /// <summary>
        /// The maximum point of the Bounding Box.
        /// </summary>
        public Vector3 Max { get; set; }

        public BoundingBox(Vector3 min, Vector3 max)
        {
            Min = min;
            Max = max;
        }

        public BoundingBox()
        {
        }

        /// <summary>
        /// Converts a Revit BoundingBoxXYZ to a BIM.BoundingBox
        /// </summary>
        public static BoundingBox ByBoundingBoxXYZ(Autodesk.Revit.DB.BoundingBoxXYZ boundingBoxXYZ)
        {
            // Min and Max are copied as stored; the box's own Transform is not applied.
            var min = boundingBoxXYZ.Min;
            var max = boundingBoxXYZ.Max;

            // Coordinates keep Revit internal units (feet); nothing is rescaled.
            var minBoundingBox = new Vector3(min.X, min.Y, min.Z);
            var maxBoundingBox = new Vector3(max.X, max.Y, max.Z);

            return new BoundingBox(minBoundingBox, maxBoundingBox);
        }
    }
}
