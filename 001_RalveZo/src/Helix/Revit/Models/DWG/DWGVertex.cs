using System;
using Autodesk.Revit.DB;

namespace RalveZo.Helix.Revit.Models.DWG
{
    public class DWGVertex
    {
        public XYZ Location { get; }

        private readonly int hash;

        private readonly (int x, int y, int z) inches;

        public DWGVertex(XYZ location)
        {
            Location = location;

            // Rounds to the nearest whole inch: 1.0833 ft → 12.9996 → 13, and 1.08 ft → 12.96 →
            // 13.
            var xFormatted = (int)Math.Round(this.Location.X * 12);
            var yFormatted = (int)Math.Round(this.Location.Y * 12);
            var zFormatted = (int)Math.Round(this.Location.Z * 12);

            inches = (xFormatted, yFormatted, zFormatted);
            hash = HelixUtilities.HashByCoordinates(xFormatted, yFormatted, zFormatted);
        }

        public bool AlmostEquals(DWGVertex dwgVertex)
        {
            return this.Location.IsAlmostEqualTo(dwgVertex?.Location);
        }
        public double DistanceTo(DWGVertex dwgVertex)
        {
            return HelixUtilities.FindDistance(Location, dwgVertex.Location);
        }
        public double DistanceTo(DWGJuncture dwgJuncture)
        {
            return HelixUtilities.FindDistance(Location, dwgJuncture.Midpoint);
        }

        public bool IsOnLine(DWGLine line, double tolerance)
        {
            var lineProjection = line.RevitLine.Project(this.Location);
            return HelixUtilities.IsAlmostEqual(lineProjection.Distance, 0, tolerance);
        }

        public override string ToString()
        {
            return HelixUtilities.PointString(this.Location, false);
        }

        /// <summary>
        /// Dictionary lookups keyed by vertex go by the coordinates rounded to whole inches, not by
        /// AlmostEquals, so two close points either side of a half inch can fail to match.
        /// </summary>
        public override bool Equals(object obj)
        {
            return (obj as DWGVertex)?.inches.Equals(this.inches) ?? false;

        }

        public override int GetHashCode()
        {
            return hash;
        }
    }
}
