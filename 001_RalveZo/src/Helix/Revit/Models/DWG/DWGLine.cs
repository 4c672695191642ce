/*
 * Wraps a Revit Line with DWGVertex endpoints and an identity built from rounded values: the
 * midpoint in whole inches and the direction angle rounded to an integer. Two lines that agree on
 * those rounded values compare equal even when their exact endpoints differ. ParentWidth can be
 * set through the second constructor or the setter.
 */
using System;
using Autodesk.Revit.DB;

namespace RalveZo.Helix.Revit.Models.DWG
{
    public class DWGLine
    {
        private readonly int directionAngle;

        private readonly int midX;
        private readonly int midY;
        private readonly int midZ;

        public Line RevitLine { get; }
        public DWGVertex StartPoint { get; }
        public DWGVertex EndPoint { get; }

        public double ParentWidth { get; set; }

        public DWGLine(Line revitLine)
        {
            this.RevitLine = revitLine;

            var lineStartPoint = revitLine.GetEndPoint(0);
            StartPoint = new DWGVertex(lineStartPoint);

            var lineEndPoint = revitLine.GetEndPoint(1);
            EndPoint = new DWGVertex(lineEndPoint);

            var lineMidPoint = HelixUtilities.FindMidPoint(lineStartPoint, lineEndPoint);
            // Feet times 12 gives inches, rounded to the nearest whole inch. For example, 2.04 ft
            // becomes 24.48, which rounds to 24.
            this.midX = (int)Math.Round(lineMidPoint.X * 12);
            this.midY = (int)Math.Round(lineMidPoint.Y * 12);
            this.midZ = (int)Math.Round(lineMidPoint.Z * 12);

            // The angle is in radians and rounded to a whole number, so 0.4 becomes 0 and 0.6
            // becomes 1. A reversed line differs by π, so 0 becomes 3, and the two directions get
            // different values.
            this.directionAngle = (int)Math.Round(this.RevitLine.Direction.AngleOnPlaneTo(XYZ.BasisX, XYZ.BasisZ));
        }

        public DWGLine(Line revitLine, double parentWidth)
        {
            this.RevitLine = revitLine;

            var lineStartPoint = revitLine.GetEndPoint(0);
            StartPoint = new DWGVertex(lineStartPoint);

            var lineEndPoint = revitLine.GetEndPoint(1);
            EndPoint = new DWGVertex(lineEndPoint);

            var lineMidPoint = HelixUtilities.FindMidPoint(lineStartPoint, lineEndPoint);
            this.midX = (int)Math.Round(lineMidPoint.X * 12);
            this.midY = (int)Math.Round(lineMidPoint.Y * 12);
            this.midZ = (int)Math.Round(lineMidPoint.Z * 12);

            this.directionAngle = (int)Math.Round(this.RevitLine.Direction.AngleOnPlaneTo(XYZ.BasisX, XYZ.BasisZ));
            this.ParentWidth = parentWidth;
        }

        /// <summary>
        /// On a tie it returns EndPoint.
        /// </summary>
        public DWGVertex GetLineEndPointFurtherFromVertex(DWGVertex vertex)
        {
            return vertex.Location.DistanceTo(this.StartPoint.Location) > vertex.Location.DistanceTo(this.EndPoint.Location)
                ? this.StartPoint
                : this.EndPoint;
        }

        /// <summary>
        /// Equality is defined as equal hash codes, so any two lines whose rounded angle and
        /// midpoint produce the same hash compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return (obj as DWGLine)?.GetHashCode().Equals(this.GetHashCode()) ?? false;
        }

        public override int GetHashCode()
        {
            // Combines the rounded angle with the whole-inch midpoint, the same fields that decide
            // equality.
            return this.directionAngle * 47 +
                   HelixUtilities.HashByCoordinates(this.midX, this.midY, this.midZ);
        }
    }
}
