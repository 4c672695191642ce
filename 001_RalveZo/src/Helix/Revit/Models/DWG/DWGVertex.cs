using System;
using Autodesk.Revit.DB;

namespace RalveZo.Helix.Revit.Models.DWG
{
    public class DWGVertex
    {
        public XYZ Location { get; }

        private readonly int hash;

        public DWGVertex(XYZ location)
        {
            Location = location;

            // Rounds to 3 decimals, then the cast truncates toward zero: 1.0833 ft → 12.9996 →
            // 13.0 → 13, but 1.08 ft → 12.96 → 12.
            var xFormatted = (int)Math.Round(this.Location.X * 12, 3);
            var yFormatted = (int)Math.Round(this.Location.Y * 12, 3);
            var zFormatted = (int)Math.Round(this.Location.Z * 12, 3);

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
        /// Dictionary lookups keyed by vertex go by this hash, not by AlmostEquals, so two close
        /// points either side of a whole inch can fail to match.
        /// </summary>
        public override bool Equals(object obj)
        {
            return (obj as DWGVertex)?.GetHashCode().Equals(this.GetHashCode()) ?? false;

        }

        public override int GetHashCode()
        {
            return hash;
        }
    }
}
