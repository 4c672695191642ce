/*
 * Models the gap between two DWG vertices, holding a caller-given width and the point midway
 * between them. GetParallelLinePairsAtJuncture takes a map from each vertex to the lines touching
 * it and pairs lines at one vertex with roughly parallel lines at the other. When no partner
 * exists at the other vertex, the search pulls in lines from the nearest other vertex, as ordered
 * by HelixDWGUtilities.SortVerticesByDistance. Dictionary lookups use DWGVertex equality on
 * whole-inch coordinates, while ContainsVertex and GetEndPointOfLineThatIsntAtJuncture use
 * AlmostEquals. Equality ignores which vertex is first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RalveZo.Helix.Revit.HelperClasses;

namespace RalveZo.Helix.Revit.Models.DWG
{
    public class DWGJuncture
    {
        public DWGVertex Vertex1 { get; }
        public DWGVertex Vertex2 { get; }
        public XYZ Midpoint { get; }
        public double Width { get; }

        public DWGJuncture(DWGVertex vertex1, DWGVertex vertex2, double width)
        {
            this.Vertex1 = vertex1;
            this.Vertex2 = vertex2;
            this.Width = width;

            this.Midpoint = HelixUtilities.FindMidPoint(this.Vertex1.Location, this.Vertex2.Location);
        }
        /// <summary>
        /// Works on copies of the dictionary's lists because matched lines are removed and nearby
        /// lines are appended while searching, so the dictionary itself is left unchanged.
        /// </summary>
        public IList<(DWGLine line1, DWGLine line2)> GetParallelLinePairsAtJuncture(Dictionary<DWGVertex, IList<DWGLine>> searchDictionary, double parallelTolerance, double minJunctureWidth, double maxJunctureWidth)
        {
            List<DWGLine> vertex1Lines = new List<DWGLine>();
            List<DWGLine> vertex2Lines = new List<DWGLine>();
            if (searchDictionary.TryGetValue(Vertex1, out var vertex1Lists))
            {
                vertex1Lines.AddRange(vertex1Lists);
            }
            if (searchDictionary.TryGetValue(Vertex2, out var vertex2Lists))
            {
                vertex2Lines.AddRange(vertex2Lists);
            }

            IList<(DWGLine line1, DWGLine line2)> parallelLinesAtJuncture = new List<(DWGLine line1, DWGLine line2)>();

            foreach (var relatedLine in vertex1Lines)
            {
                var parallelLine = this.GetNearestParallelLineToVertex(
                    this.Vertex1,
                    relatedLine,
                    vertex2Lines,
                    searchDictionary,
                    parallelTolerance,
                    minJunctureWidth,
                    maxJunctureWidth);

                // Removing the match from vertex2Lines stops one Vertex2 line from being paired
                // with two Vertex1 lines.
                if (parallelLine != null)
                {
                    vertex2Lines.Remove(parallelLine);
                    parallelLinesAtJuncture.Add((relatedLine, parallelLine));
                }
            }


            // Repeat the process, but with the lines flipped... 
            foreach (var vertex2Line in vertex2Lines)
            {
                // vertex2Lines now also holds any lines pulled in from nearby vertices during the
                // first pass, and those lines are tried here as well.
                var parallelLine = this.GetNearestParallelLineToVertex(
                    this.Vertex2,
                    vertex2Line,
                    vertex1Lines,
                    searchDictionary,
                    parallelTolerance,
                    minJunctureWidth,
                    maxJunctureWidth);

                if (parallelLine != null)
                {
                    vertex1Lines.Remove(parallelLine);
                    parallelLinesAtJuncture.Add((vertex2Line, parallelLine));
                }
            }

            return parallelLinesAtJuncture;
        }
        /// <summary>
        /// Returns the first candidate within parallelTolerance of the line's direction. Failing
        /// that, it appends the nearest other vertex's lines to the caller's list and tries again.
        /// As a last step it takes the candidate closest to parallel, so it returns null only when
        /// no candidate other than the line itself remains.
        /// </summary>
        private DWGLine GetNearestParallelLineToVertex(
            DWGVertex vertexToSearchNear,
            DWGLine lineFromVertexToSearchNear,
            List<DWGLine> possibleLinesFromOtherVertex,
            Dictionary<DWGVertex, IList<DWGLine>> searchDictionary,
            double parallelTolerance,
            double minJunctureWidth,
            double maxJunctureWidth)
        {
            // See if there's an "adjacent" match
            var parallelLine = possibleLinesFromOtherVertex.FirstOrDefault(l =>
                HelixUtilities.AreParallel(
                    lineFromVertexToSearchNear.RevitLine.Direction, l.RevitLine.Direction, parallelTolerance) && !l.Equals(lineFromVertexToSearchNear));

            if (parallelLine == null)
            {
                // We didnt find a parallel line at the juncture, so we to search beyond the vertex... 
                var possibleVertices = searchDictionary.Keys.ToList();

                // Remove this juncture's vertices from the list...
                possibleVertices.Remove(this.Vertex1);
                // Excludes both ends of this juncture so the widened search can't land back on
                // them.
                possibleVertices.Remove(this.Vertex2);

                var sortedVerticesByDistance = HelixDWGUtilities.SortVerticesByDistance(
                    vertexToSearchNear,
                    possibleVertices,
                    minJunctureWidth, maxJunctureWidth);

                // If the sorted sequence is empty, the default element has a null vertex, and the
                // next check skips adding lines.
                var nearestVertex = sortedVerticesByDistance.FirstOrDefault().vertex;

                if (nearestVertex != null && searchDictionary.TryGetValue(nearestVertex, out var linesFromVertex))
                {
                    foreach (var line in linesFromVertex)
                    {
                        // These lines are added to the caller's list, so they stay candidates for
                        // later calls that share it.
                        possibleLinesFromOtherVertex.Add(line);
                    }
                }

                // Ok, now try to find the parallel line again, now with the list updated with the lines from the nearest Vertex...
                parallelLine = possibleLinesFromOtherVertex.FirstOrDefault(l =>
                    HelixUtilities.AreParallel(
                        lineFromVertexToSearchNear.RevitLine.Direction, l.RevitLine.Direction, parallelTolerance) && !l.Equals(lineFromVertexToSearchNear));

                if (parallelLine == null)
                {
                    // The cross product of two unit directions has length equal to the sine of the
                    // angle between them: 0 for parallel lines and 1 for perpendicular ones. The
                    // smallest value is therefore the most nearly parallel line.
                    parallelLine = possibleLinesFromOtherVertex
                        .Where(l => !l.Equals(lineFromVertexToSearchNear))
                        .OrderBy(l =>
                            l.RevitLine.Direction.CrossProduct(
                                lineFromVertexToSearchNear.RevitLine.Direction).GetLength())
                        .FirstOrDefault();
                }
            }

            return parallelLine;
        }

        /// <summary>
        /// If neither end touches a juncture vertex, returns the end farther from the midpoint.
        /// With the midpoint at the origin and ends 1 ft and 3 ft away, it returns the 3 ft end.
        /// </summary>
        public DWGVertex GetEndPointOfLineThatIsntAtJuncture(DWGLine line)
        {
            var lineStartPoint = line.StartPoint;
            var lineEndPoint = line.EndPoint;

            if (lineStartPoint.AlmostEquals(Vertex1) || lineStartPoint.AlmostEquals(Vertex2))
            {
                return line.EndPoint;
            }

            if (lineEndPoint.AlmostEquals(Vertex1) || lineEndPoint.AlmostEquals(Vertex2))
            {
                return line.StartPoint;
            }

            return lineStartPoint.Location.DistanceTo(Midpoint) > lineEndPoint.Location.DistanceTo(Midpoint)
                ? lineStartPoint
                : lineEndPoint;
        }

        public bool ContainsVertex(DWGVertex testVertex)
        {
            return Vertex1.AlmostEquals(testVertex) || Vertex2.AlmostEquals(testVertex);
        }
        public double DistanceTo(DWGJuncture dwgJuncture)
        {
            return HelixUtilities.FindDistance(Midpoint, dwgJuncture.Midpoint);
        }


        public override bool Equals(object obj)
        {
            // Compares the vertices, so swapping Vertex1 and Vertex2 gives an equal juncture.
            return obj is DWGJuncture other && ((other.Vertex1.Equals(Vertex1) && other.Vertex2.Equals(Vertex2)) ||
                (other.Vertex1.Equals(Vertex2) && other.Vertex2.Equals(Vertex1)));

        }

        /// <summary>
        /// Adding the two hashes gives the same result in either order, which matches Equals
        /// treating swapped vertices as equal.
        /// </summary>
        public override int GetHashCode()
        {
            return Vertex1.GetHashCode() + Vertex2.GetHashCode();
        }
    }
}
