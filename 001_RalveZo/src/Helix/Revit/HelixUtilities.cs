/*
 * Static helpers for an add-in built on the Revit API, centred on cleaning up lines from imported
 * drawings: polylines become short lines, parallel overlapping or nearby collinear lines are
 * merged, lines are trimmed where they cross near a juncture and extended toward close
 * non-parallel neighbours, and the stages report progress through a caller-supplied callback.
 * Cleaned lines can become pipe records scaled from feet to inches. Other members parse JSON
 * model, mapping and status text, read layers and blocks from an import instance, adjust walls,
 * wall types, parameters and material appearance, and collect editable parameters. They share no
 * state beyond the Document and elements passed in.
 */
using Autodesk.Revit.DB;
using RalveZo.BIM;
using Pipe = Autodesk.Revit.DB.Plumbing.Pipe;
using Level = Autodesk.Revit.DB.Level;
using Wall = Autodesk.Revit.DB.Wall;
using RalveZo.Helix.Revit.Exceptions;
using RalveZo.Helix.Revit.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using g3;
using WinForms = System.Windows.Forms;
using Revit.Async;
using Autodesk.Revit.UI;
using Transaction = Autodesk.Revit.DB.Transaction;
using Line = Autodesk.Revit.DB.Line;
using Element = Autodesk.Revit.DB.Element;
using System.Windows.Interop;
using Autodesk.Revit.DB.Visual;
using Autodesk.Revit.DB.Architecture;
using Color = Autodesk.Revit.DB.Color;
using Autodesk.Revit.DB.Plumbing;

namespace RalveZo.Helix.Revit
{
    /// <summary>
    /// Declares no fields, so every result depends only on the arguments, the documents they belong
    /// to and the static HelixApp instance used for analytics events.
    /// </summary>
    public static class HelixUtilities
    {
        /// <summary>
        /// Keys each element by the value read from its sketchup entity storage field; when two
        /// elements give the same value the first one in the list is kept and later ones are
        /// skipped, so the result can hold fewer entries than the input.
        /// </summary>
        public static Dictionary<string, Element> LookupByTrackedElements(List<Element> trackedElements)
        {
            var sketchupEntityElementPairing = new Dictionary<string, Element>();

            foreach (var trackedElement in trackedElements)
            {
                // Hopefully this never happens!
                if (sketchupEntityElementPairing.ContainsKey(HelixExtensibleStorage.GetSketchupEntitySchemaField(trackedElement)))
                    continue;

                sketchupEntityElementPairing.Add(HelixExtensibleStorage.GetSketchupEntitySchemaField(trackedElement), trackedElement);
            }
            return sketchupEntityElementPairing;
        }
        /// <summary>
        /// All removals share one transaction with the failure preprocessor from SetFailureHandling
        /// attached, and Commit is reached only after every element has been processed, so the
        /// changes are committed together.
        /// </summary>
        public static void RemoveHelixTracking(Document doc, List<Element> elements)
        {
            using (var tx = new Transaction(doc).SetFailureHandling())
            {
                tx.Start("Helix - Bake Elements");

                foreach (var element in elements)
                {
                    HelixExtensibleStorage.RemoveHelixTracking(element);
                }

                tx.Commit();
            }
        }
        /// <summary>
        /// A null app does nothing; otherwise only the icon resource name is swapped, with the blue
        /// icon shown while enabled is true.
        /// </summary>
        internal static void UpdateSyncModelToHubPushButton(HelixApp app, bool enabled)
        {
            if (app == null) return;

            if (enabled)
            { 
                app.SyncModelToHubPushButton.IconName = "Resources.SyncModel-Blue_32x32px.png";
            }
            else
            {
                app.SyncModelToHubPushButton.IconName = "Resources.SyncModel_32x32px.png";
            }
        }

        /// <summary>
        /// Lazily yields one bound line for each pair of neighbouring coordinates, so a polyline of
        /// N points gives at most N - 1 lines and fewer when short segments are dropped; nothing is
        /// created until the caller enumerates.
        /// </summary>
        public static IEnumerable<Line> ConvertPolyLineToLines(PolyLine polyLine, double shortCurveTolerance)
        {
            // This will create a multi point entity - it connects the dots with a line segment
            var points = polyLine.GetCoordinates();

            // Each segment reads points i and i + 1, so the loop stops one short of the last
            // point; a polyline with a single coordinate yields nothing.
            var counter = points.Count - 1;

            for (var i = 0; i < counter ; i++)
            {
                // Sanity test - can't create a Line entity from two points
                // Lines too close together can cause problems with intersecting tangent elements.... theoretically.
                if (points[i].DistanceTo(points[i + 1]) < shortCurveTolerance)
                    continue;

                var newLine = Line.CreateBound(points[i], points[i + 1]);

                // Each segment keeps the graphics style of its source polyline, which is how layer
                // information stays attached to the split lines.
                newLine.SetGraphicsStyleId(polyLine.GraphicsStyleId);

                yield return newLine;
            }
        }



        /// <summary>
        /// Walks the lines in order and merges each run of consecutive lines whose directions are
        /// parallel into one span, judged on direction alone because consecutive segments of a
        /// polyline share endpoints. Every line is first turned by MakeLineDirectionPositive so its
        /// start is the left or bottom end, which lets a merge take the leftmost start and the
        /// rightmost end. Example: (0,0)-(1,0), (1,0)-(3,0), (3,0)-(3,2) gives (0,0)-(3,0) and
        /// (3,0)-(3,2).
        /// </summary>
        public static IList<Line> JoinCollinearLinesFromPolyLine(IEnumerable<Line> lines, double parallelTolerance)
        {
            var queuedLines = new Queue<Line>(lines);

            // Needs at least one line: Queue.Dequeue throws InvalidOperationException on an empty
            // queue.
            var workingLine = queuedLines.Dequeue();
            workingLine = MakeLineDirectionPositive(workingLine);

            var finalLines = new List<Line>();
            while (queuedLines.Count > 0)
            {
                // Peek rather than Dequeue, because a line that breaks the run must stay queued
                // until the else branch takes it as the start of the next run.
                var nextLine = queuedLines.Peek();

                if (AreParallel(workingLine.Direction, nextLine.Direction, parallelTolerance))
                {
                    queuedLines.Dequeue();
                    nextLine = MakeLineDirectionPositive(nextLine);
                    // The merged span runs from the left or bottom of the two start points to the
                    // right or top of the two end points, so after the first merge the running
                    // span only grows.
                    workingLine = Line.CreateBound(GetLeftOrBottomMostPoint(workingLine.GetEndPoint(0), nextLine.GetEndPoint(0)),
                        GetRightOrTopMostPoint(workingLine.GetEndPoint(1), nextLine.GetEndPoint(1)));
                }
                else
                {
                    // The finished run is stored and the non-parallel line that broke it becomes
                    // the new working line.
                    finalLines.Add(workingLine);
                    workingLine = queuedLines.Dequeue();
                    workingLine = MakeLineDirectionPositive(workingLine);
                }
            }

            // Next, combine any lines that may have been missed from the first round
            var firstFinalLine = finalLines.FirstOrDefault();
            // The last open run may continue the first stored run when the polyline closes on
            // itself, so the two are joined here if parallel and touching, ends included; the
            // first stored line is removed and replaced by the joined span.
            if (firstFinalLine != null && AreParallel(workingLine.Direction, firstFinalLine.Direction, parallelTolerance))
            {
                if (DoLinesOverlap(workingLine, firstFinalLine, true))
                {
                    finalLines.Remove(firstFinalLine);
                    workingLine = Line.CreateBound(GetLeftOrBottomMostPoint(workingLine.GetEndPoint(0), firstFinalLine.GetEndPoint(0)),
                        GetRightOrTopMostPoint(workingLine.GetEndPoint(1), firstFinalLine.GetEndPoint(1)));
                }
            }

            // The working line is added last, so a single input line comes back as a one-item list
            // holding that line with positive direction.
            finalLines.Add(workingLine);

            return finalLines;
        }

        /// <summary>
        /// Unlike the polyline version, the order of the input does not matter: each incoming line
        /// is tested against every line accepted so far, and those that are parallel and overlap
        /// it, ends included, are removed and merged with it into one span, so the work grows with
        /// the square of the line count.
        /// </summary>
        public static IList<Line> JoinCollinearLinesFromUnorderedList(IList<Line> lines, double parallelTolerance, Action<double, string> updateProgressBar)
        {
            double progressStep = 10;
            // Sets how often progress is reported, about ten times in total. Example: 100 lines
            // give an interval of 10, so reports fire at counters 0, 10, ... 90, each adding 10 to
            // reach 100; fewer than 5 lines round the interval below 1, and Math.Max makes it 1.
            int progressInterval = Math.Max(1, (int)Math.Round(lines.Count / progressStep));
            double progressPerformance = 0;
            updateProgressBar(progressPerformance, "(2/7) Joining collinear lines...");

            // 0.5 / 16 = 0.03125; a merged span no longer than this is not built as a new line,
            // and the longer of the original and the longest matched line is kept instead.
            var shortCurveTolerance = 0.5 / 16;

            int counter = 0;
            IList<Line> finalLines = new List<Line>();
            foreach (var initialLine in lines)
            {
                Line finalLine = initialLine;
                var collinearLines = finalLines
                    .Where(l => AreParallel(initialLine.Direction, l.Direction, parallelTolerance))
                    .Where(l => DoLinesOverlap(initialLine, l, true))
                    .ToList();

                if (collinearLines.Count > 0)
                {
                    foreach (var collinearLine in collinearLines)
                    {
                        finalLines.Remove(collinearLine);

                        // Each match widens the span merged so far, so all matched lines stay covered.
                        var minXYZ = GetLeftOrBottomMostPoint(finalLine.GetEndPoint(0), collinearLine.GetEndPoint(0));
                        var maxXYZ = GetRightOrTopMostPoint(finalLine.GetEndPoint(1), collinearLine.GetEndPoint(1));
                        // Example: finalLine (0,0)-(2,0) and match (1,0)-(5,0) give min (0,0) and
                        // max (5,0), 5 apart, so the new span is (0,0)-(5,0).
                        if (minXYZ.DistanceTo(maxXYZ) > shortCurveTolerance)
                        {
                            finalLine = Line.CreateBound(minXYZ, maxXYZ);
                        }
                        else
                        {
                            // Picks the longest of all matched lines, not just those merged so
                            // far, and keeps it only if it is longer than the incoming line.
                            var longestLine = collinearLines.OrderByDescending(l => l.Length).First();
                            finalLine = longestLine.Length > initialLine.Length ? longestLine : initialLine;
                        }
                    }
                }

                if (counter % progressInterval == 0)
                {
                    updateProgressBar(progressPerformance += progressStep, "(2/7) Joining collinear lines...");
                }

                // The merged line goes back into the accepted set, so later lines can merge with
                // it again.
                finalLines.Add(finalLine);
                counter++;
            }

            return finalLines;
        }

        /// <summary>
        /// Groups lines that lie on a common infinite line, then bridges short gaps within each
        /// group: endpoints are sorted along the group's direction, and a gap wider than
        /// maxDistance between the end of one line and the start of the next splits the group into
        /// separate chunks. Each chunk becomes one line from its first to its last point.
        /// </summary>
        public static IList<Line> JoinNearbyCollinearLines(IList<Line> linesToProcess, double maxDistance)
        {
            var lineGroups = GroupCollinearLines(linesToProcess);
            var chunks = new List<List<XYZ>>();

            foreach (var lineGroup in lineGroups)
            {
                // Get min / max bounds
                var vertices = new List<XYZ>();
                foreach(var line in lineGroup)
                {
                    vertices.Add(line.GetEndPoint(0));
                    vertices.Add(line.GetEndPoint(1));
                }

                var bbox = GetBoundingBox(vertices);
                // Endpoints are ordered along the group's direction from the bounding-box minimum,
                // which keeps their order on lines running either way. Each line adds two points,
                // so the count is always even.
                var orderedVertices = vertices.OrderBy(v => lineGroup[0].Direction.DotProduct(v - bbox.Min)).ToList();

                var chunk = new List<XYZ>();
                chunk.Add(orderedVertices[0]);
                chunk.Add(orderedVertices[1]);
                // Steps over the gaps, reading one line's end (a) and the next line's start (b).
                // Example: lines (0,0)-(2,0) and (3,0)-(5,0) sort to 0, 2, 3, 5; with maxDistance
                // 0.5 the gap 2 to 3 is 1, so the result is two lines, but with maxDistance 2 it
                // is one line from 0 to 5.
                for (int i = 1; i < orderedVertices.Count - 1; i += 2)
                {
                    var a = orderedVertices[i]; // 1
                    var b = orderedVertices[i + 1]; // 2
                    var c = orderedVertices[i + 2]; // 3

                    var daB = a.DistanceTo(b);
                    if (daB > maxDistance)
                    {
                        // The finished chunk is stored as a copy before a new chunk starts with
                        // the point after the gap.
                        chunks.Add(chunk.ToList());
                        chunk = new List<XYZ>();
                    }

                    chunk.Add(b);
                    chunk.Add(c);

                }
                // The last chunk of each group is stored after the loop, because the loop only
                // stores a chunk when a gap ends it.
                chunks.Add(chunk.ToList());
            }

            // Only the first and last points of each chunk shape the output; the points between
            // them only decided where chunks were split.
            return chunks
                .Where(vg => vg.First().DistanceTo(vg.Last()) > 0.01) // might be flipping stupid, remove pairs that don't need any merging
                .Select(vg => Line.CreateBound(vg.First(), vg.Last()))
                .ToList();
        }

        /// <summary>
        /// For each centre line, looks at up to six nearby non-parallel neighbours and cuts the
        /// line back where it crosses one close to both lines' ends, leaving a clean juncture. The
        /// input lines are not modified; each result is a new DWGLine holding the trimmed copy and
        /// the original ParentWidth, so the output has as many items as the input.
        /// </summary>
        public static IList<Models.DWG.DWGLine> TrimIntersectingLines(List<Models.DWG.DWGLine> centerLines, double averageJunctureSize, Action<double, string> progressBarUpdate, double parallelTolerance)
        {
            double progressStep = 10;
            int progressInterval = Math.Max(1, (int)Math.Round(centerLines.Count / progressStep));
            double progressPerformance = 0;
            progressBarUpdate(progressPerformance, "(5/7) Trimming nearby intersecting lines...");

            int counter = 0;
            IList<Models.DWG.DWGLine> finalLines = new List<Models.DWG.DWGLine>();
            foreach (var centerLine in centerLines)
            {
                // Working on a clone leaves the input line untouched, so the neighbour queries for
                // later lines still see the original geometry.
                Line finalLine = (Line)centerLine.RevitLine.Clone();
                
                // Find the shortest distance to its nearby non-parallel neighbors
                IEnumerable<Line> neighborLines =
                    centerLines
                        .Where(l => !l.Equals(centerLine) &&  !AreParallel(l.RevitLine.Direction, finalLine.Direction, parallelTolerance))
                        .Select(x => x.RevitLine);

                // Only the six closest candidates are tested, which keeps the per-line cost fixed;
                // a crossing line farther away than the sixth neighbour is ignored.
                var comparisonLimit = 6;

                var lstartPoint = finalLine.GetEndPoint(0);
                var lendPoint = finalLine.GetEndPoint(1);
                // Orders neighbours by the smallest of the four endpoint-to-endpoint distances.
                // Example: this line (0,0)-(10,0) and neighbour (10.2,-1)-(10.2,5) give 1.02 from
                // the end to (10.2,-1), so that neighbour sorts near the front.
                var closeIntersectingLines = neighborLines
                    .OrderBy(l =>
                    {
                        var lA = l.GetEndPoint(0);
                        var lB = l.GetEndPoint(1);

                        var dA_To_Start = lstartPoint.DistanceTo(lA);
                        var dB_To_Start = lstartPoint.DistanceTo(lB);
                        var shortestStart_To_L = dA_To_Start < dB_To_Start ? dA_To_Start : dB_To_Start;

                        var dA_To_End = lendPoint.DistanceTo(lA);
                        var dB_To_End = lendPoint.DistanceTo(lB);
                        var shortestEnd_To_L = dA_To_End < dB_To_End ? dA_To_End : dB_To_End;

                        return shortestStart_To_L < shortestEnd_To_L ? shortestStart_To_L : shortestEnd_To_L;
                    })
                    .Take(comparisonLimit);

                foreach (var l in closeIntersectingLines)
                {
                    // check intersection
                    if (!(finalLine.Intersect(l, out var results) == SetComparisonResult.Overlap))
                        continue;

                    var a = results[0].XYZPoint;
                    var b = l.GetEndPoint(0);
                    var c = l.GetEndPoint(1);

                    // Trims only when the crossing point is within averageJunctureSize of one end
                    // of the other line and of one end of this line. Example: size 0.5, this line
                    // (0,0)-(10,0), other (9.8,-0.3)-(9.8,5): the crossing (9.8,0) is 0.3 from the
                    // other's start and 0.2 from this line's end, so a trim happens.
                    if ((a.DistanceTo(b) < averageJunctureSize || a.DistanceTo(c) < averageJunctureSize) && (a.DistanceTo(lstartPoint) < averageJunctureSize || a.DistanceTo(lendPoint) < averageJunctureSize))
                    {
                        // The other line's start point is projected onto this line, and
                        // UpdateLineBounds moves whichever end of this line is nearer that
                        // parameter; in the example the end at x = 10 moves to x = 9.8.
                        var proj = finalLine.Project(b); // Find parameter
                        finalLine = UpdateLineBounds(finalLine, proj.Parameter, true);
                    }

                }

                // Lines that matched no neighbour pass through as unchanged clones.
                finalLines.Add(new Models.DWG.DWGLine(finalLine, centerLine.ParentWidth));

                if (counter % progressInterval == 0)
                {
                    progressBarUpdate(progressPerformance += progressStep, "(5/7) Trimming nearby intersecting lines...");
                }
                counter++;
            }

            return finalLines;
        }

        /// <summary>
        /// For each centre line, tests up to six nearby non-parallel neighbours it does not touch,
        /// and extends the line toward a neighbour when their closest approach lies at one of its
        /// ends and the gap is between 0.001 and averageJunctureSize. The void overload of
        /// UpdateLineBounds is called on the RevitLine of the input item with no clone, so later
        /// iterations compare against lines already extended.
        /// </summary>
        public static IList<Models.DWG.DWGLine> ExtendNonParallelLinesWithNearEndpoints(IList<Models.DWG.DWGLine> centerLines, double averageJunctureSize, Action<double, string> progressBarUpdate, double parallelTolerance)
        {
            double progressStep = 10;
            int progressInterval = Math.Max(1, (int)Math.Round(centerLines.Count / progressStep));
            double progressPerformance = 0;
            progressBarUpdate(progressPerformance, "(6/7) Extending nearby lines...");

            int counter = 0;
            IList<Models.DWG.DWGLine> finalLines = new List<Models.DWG.DWGLine>();
            foreach (var centerLineAndWidth in centerLines)
            {
                IEnumerable<Line> neighborLines =
                        centerLines
                            .Where(l => !l.Equals(centerLineAndWidth) && !AreParallel(l.RevitLine.Direction, centerLineAndWidth.RevitLine.Direction, parallelTolerance))
                            .Select(x => x.RevitLine);

                var comparisonLimit = 6;

                // Candidates are sorted by their nearest endpoint distance to this line, the same
                // ranking as in the trim step.
                var closeIntersectingLines = neighborLines
                    .OrderBy(l => GetShorterDistanceFromLineEndpointToLineEndpoint(l, centerLineAndWidth.RevitLine))
                    .Take(comparisonLimit);

                foreach (var l in closeIntersectingLines)
                {
                    // skip parallel lines
                    if (AreParallel(l.Direction, centerLineAndWidth.RevitLine.Direction, parallelTolerance))
                        continue;
                    // skip lines that are not disjoint
                    if (centerLineAndWidth.RevitLine.Intersect(l) != SetComparisonResult.Disjoint)
                        continue;

                    // The first pass keeps both closest points within the bounds of the two lines,
                    // which measures the real gap between them.
                    centerLineAndWidth.RevitLine.ComputeClosestPoints(l, true, true, false, out var points);

                    // Check if the closest point on the centerLine is closeish to the middle of the line, if so, skip it, we don't want to extend the middle of a line
                    // This is partially handled for lines that intersect, but will still be an edge case when two lines intersect, but don't cross
                    // End result is the same as we always want the one with the shorter distance to be extended
                    // When lines are ungrouped, intersecting near the middle should be rare
                    var closestParameterOnLine = points[0].ParameterOnFirstCurve;
                    // Example: on a line of length 10, a closest point at 5 gives 0.5 and is
                    // skipped, while one at the end gives 1.0 and continues only if the gap is at
                    // least 0.001 and at most averageJunctureSize.
                    var closestNormalizedParameterOnLine = centerLineAndWidth.RevitLine.ComputeNormalizedParameter(closestParameterOnLine);
                    var shortestDistance = points[0].Distance;
                    if (((closestNormalizedParameterOnLine > 0.01 && closestNormalizedParameterOnLine < 0.999)
                        || shortestDistance < 0.001) || shortestDistance > averageJunctureSize)
                        continue;

                    // The second pass drops the bounds, giving the point where the infinite lines
                    // come closest. Example: this line (0,0)-(10,0) and other (10.3,-2)-(10.3,2):
                    // the bounded gap is 0.3, and the unbounded point at x = 10.3 becomes the new
                    // end.
                    centerLineAndWidth.RevitLine.ComputeClosestPoints(l, false, false, false, out var newPoints);
                    var closestPointsOnFirstCurve = newPoints[0];
                    // Moves whichever end of the line is nearer the new parameter, so the line
                    // grows toward the neighbour rather than shrinking at its far end.
                    UpdateLineBounds(centerLineAndWidth.RevitLine, closestPointsOnFirstCurve.ParameterOnFirstCurve);

                }
                finalLines.Add(new Models.DWG.DWGLine(centerLineAndWidth.RevitLine, centerLineAndWidth.ParentWidth));

                if (counter % progressInterval == 0)
                {
                    progressBarUpdate(progressPerformance += progressStep, "(6/7) Extending nearby lines...");
                }
                counter++;
            }

            return finalLines;
        }

        /// <summary>
        /// Returns the smallest distance from either endpoint of otherLine to the nearer endpoint
        /// of l, the smallest of all four endpoint pairings.
        /// </summary>
        public static double GetShorterDistanceFromLineEndpointToLineEndpoint(Line l, Line otherLine)
        {
            var lA = otherLine.GetEndPoint(0);
            var dA = GetShorterDistanceFromLineEndpointToPoint(l, lA);

            var lB = otherLine.GetEndPoint(1);
            var dB = GetShorterDistanceFromLineEndpointToPoint(l, lB);

            return dA < dB ? dA : dB;
        }

        public static double GetShorterDistanceFromLineEndpointToPoint(Line line, XYZ point)
        {
            var lineA = line.GetEndPoint(0);
            var lineB = line.GetEndPoint(1);

            var dA = point.DistanceTo(lineA);
            var dB = point.DistanceTo(lineB);

            return dA < dB ? dA : dB;
        }

        /// <summary>
        /// Finds the closest approach of two curves from the pairs of points Revit reports within
        /// both curves' bounds. If that throws, including Min on an empty result, two lines fall
        /// back to the smallest endpoint-to-endpoint distance, which can be larger than the true
        /// gap, while any other curve pair returns 0.
        /// </summary>
        public static double ComputeShortestDistance(Curve curve1, Curve curve2)
        {
            var shortestDistance = 0d;

            try
            {
                IList<ClosestPointsPairBetweenTwoCurves> closestPoints = new List<ClosestPointsPairBetweenTwoCurves>();
                curve1.ComputeClosestPoints(curve2, true, true, true, out closestPoints);
                shortestDistance = closestPoints.Min(x => x.Distance);
            }
            catch
            {
                if (curve1 is Line line && curve2 is Line line2)
                    return GetShorterDistanceFromLineEndpointToLineEndpoint(line, line2);
            }

            return shortestDistance;
        }

        /// <summary>
        /// Normalises direction so X is not negative and a line pointing straight down in Y is
        /// flipped to point up. Example: (5,0)-(0,0) becomes (0,0)-(5,0), and (0,5)-(0,0) becomes
        /// (0,0)-(0,5); a line with X of 0 and any other direction is returned as given.
        /// </summary>
        public static Line MakeLineDirectionPositive(Line buildLine)
        {
            if (buildLine.Direction.X < 0 || buildLine.Direction.IsAlmostEqualTo(-XYZ.BasisY))
            {
                return (Line)buildLine.CreateReversed();
            }
            else
            {
                return buildLine;
            }
        }

        /// <summary>
        /// Extension treating a curve loop as one path: index 0 gives the start of its first curve
        /// and index 1 the end of its last; an empty loop or any other index throws HelixException.
        /// </summary>
        public static XYZ GetEndPoint(this CurveLoop loop, int index)
        {
            if (!loop.Any() || index != 0 && index != 1)
            {
                throw new HelixException("Invalid index. Must be 0 or 1.");
            }

            return index == 0 ? loop.First().GetEndPoint(0) : loop.Last().GetEndPoint(1);
        }


        #region Formatting



        /// <summary>
        /// Formats with at most two decimals and no trailing zeros, using the current culture:
        /// 3.14159 gives "3.14" and 2.0 gives "2".
        /// </summary>
        public static string RealString(double a)
        {
            return a.ToString("0.##");
        }

        /// <summary>
        /// Example: (1.5, 2, 0.333) gives "(1.5,2,0.33)", or "1.5 2 0.33" when onlySpaceSeparator
        /// is true.
        /// </summary>
        public static string PointString(XYZ p, bool onlySpaceSeparator = false)
        {
            string format = onlySpaceSeparator ? "{0} {1} {2}" : "({0},{1},{2})";
            return string.Format(format, RealString(p.X), RealString(p.Y), RealString(p.Z));
        }

        /// <summary>
        /// Different coordinates can give the same hash, and in the default unchecked context large
        /// products wrap around rather than throw. Example: (1, 0, 0) gives 727.
        /// </summary>
        public static int HashByCoordinates(int x, int y, int z)
        {
            // Some random prime numbers
            return (x * 727) + (y * 8669) + (z * 16229);
        }

        #endregion // Formatting

        #region Geometry

        public static XYZ FindMidPoint(XYZ first, XYZ second)
        {
            var midX = (first.X + second.X) / 2;
            var midY = (first.Y + second.Y) / 2;
            var midZ = (first.Z + second.Z) / 2;

            return new XYZ(midX, midY, midZ);
        }

        public static double FindDistance(XYZ first, XYZ second)
        {
            var dX = first.X - second.X;
            var dY = first.Y - second.Y;
            var dZ = first.Z - second.Z;

            return Math.Sqrt(dX * dX + dY * dY + dZ * dZ);
        }

        /// <summary>
        /// Returns the unit vector from first to second; for two equal points the distance is 0 and
        /// every component becomes NaN from 0 / 0.
        /// </summary>
        public static XYZ FindDirection(XYZ first, XYZ second)
        {
            var dX = second.X - first.X;
            var dY = second.Y - first.Y;
            var dZ = second.Z - first.Z;

            var dist = FindDistance(first, second);

            return new XYZ(dX / dist, dY / dist, dZ / dist);
        }

        /// <summary>
        /// The cross product of the two unit vectors has length equal to the sine of the angle
        /// between them, so opposite directions also count as parallel. Example: with tolerance
        /// 0.01, directions 0.5 degrees apart (sine 0.0087) are parallel and 1 degree apart (sine
        /// 0.0175) are not.
        /// </summary>
        public static bool AreParallel(XYZ x, XYZ y, double tolerance)
        {
            var xy = x.Normalize().CrossProduct(y.Normalize());
            return xy.IsAlmostEqualTo(XYZ.Zero, tolerance);
        }

        public static double Median(this double[] sourceNumbers)
        {

            //Framework 2.0 version of this method. there is an easier way in F4        
            if (sourceNumbers == null || sourceNumbers.Length == 0)
                throw new HelixException("Median of empty array not defined.");

            //make sure the list is sorted, but use a new array
            var sortedPNumbers = (double[])sourceNumbers.Clone();
            // Sorting the clone leaves the caller's array in its original order.
            Array.Sort(sortedPNumbers);

            //get the median
            var size = sortedPNumbers.Length;
            var mid = size / 2;
            // Odd length takes the middle item, even length averages the two middle items.
            // Example: {3, 1, 2} gives 2, and {4, 1, 3, 2} sorts to 1, 2, 3, 4 with mid 2, giving
            // (3 + 2) / 2 = 2.5.
            return (size % 2 != 0) ? sortedPNumbers[mid] : (sortedPNumbers[mid] + sortedPNumbers[mid - 1]) / 2;
        }

        public static double ConvertToRadians(double angle)
        {
            return (Math.PI / 180) * angle;
        }

        /// <summary>
        /// Bounds the tessellated points of the curve, then widens the box by grow in X and Y on
        /// both sides but only upward in Z. Example: points from (0,0,0) to (2,2,0) with grow 1
        /// give (-1,-1,0) to (3,3,1).
        /// </summary>
        public static Outline DrawOutlineAroundCurve(Curve c, double grow = 0)
        {
            var rough = GetOutline(c.Tessellate());
            return new Outline(rough.MinimumPoint - new XYZ(grow, grow, 0), rough.MaximumPoint + new XYZ(grow, grow, grow));
        }

        /// <summary>
        /// With cloneLine false the caller's line itself is changed and returned; with true the
        /// caller's line is left untouched.
        /// </summary>
        public static Line UpdateLineBounds(Line lineToUpdate, double newParameterBoundary, bool cloneLine)
        {
            var changedLine = lineToUpdate;

            if (cloneLine)
                changedLine = (Line)lineToUpdate.Clone();

            UpdateLineBounds(changedLine, newParameterBoundary);

            return changedLine;
        }

        /// <summary>
        /// Moves whichever end parameter is nearer the new value, so one call can shorten or
        /// lengthen the line; on a tie end 1 moves. Example: parameters 0 and 10 with 9.8 move end
        /// 1 to give 0 to 9.8, and 10.3 gives 0 to 10.3.
        /// </summary>
        public static void UpdateLineBounds(Line lineToUpdate, double newParameterBoundary)
        {
            var boundary0 = lineToUpdate.GetEndParameter(0);
            var boundary1 = lineToUpdate.GetEndParameter(1);

            var moveableBoundary0 = boundary0;
            var moveableBoundary1 = boundary1;

            //Move the closest boundary, and do some unit checks.
            var diff0 = Math.Abs(newParameterBoundary - moveableBoundary0);
            var diff1 = Math.Abs(newParameterBoundary - moveableBoundary1);
            var moveBoundary0 = diff0 < diff1;
            if (moveBoundary0)
            {
                moveableBoundary0 = newParameterBoundary;
            }
            else
            {
                moveableBoundary1 = newParameterBoundary;
            }

            lineToUpdate.MakeBound(moveableBoundary0, moveableBoundary1);
        }

        /// <summary>
        /// Lines count as overlapping when any endpoint of either lies on the other; testing both
        /// directions also catches a short line lying wholly inside a long one.
        /// </summary>
        public static bool DoLinesOverlap(Line line1, Line line2, bool includeEnds)
        {
            return (IsPointOnLine(line1.GetEndPoint(0), line2, includeEnds) ||
                    IsPointOnLine(line1.GetEndPoint(1), line2, includeEnds) ||
                    IsPointOnLine(line2.GetEndPoint(0), line1, includeEnds) ||
                    IsPointOnLine(line2.GetEndPoint(1), line1, includeEnds));
        }

        /// <summary>
        /// Heron's formula from the three side lengths; for nearly collinear points rounding can
        /// push the product slightly below zero, and Math.Sqrt then returns NaN.
        /// </summary>
        static double CalcAreaOfTriangleFrom3dPoints(XYZ a, XYZ b, XYZ c)
        {
            //Side lengths from incoming point props
            var dab = FindDistance(a, b);
            var dbc = FindDistance(b, c);
            var dca = FindDistance(c, a);

            var s = (dab + dbc + dca) / 2;

            //Heron's formula, area =  √(s(s-a)(s-b)(s-c))
            var areaOfTriangle = Math.Sqrt(s * (s - dab) * (s - dbc) * (s - dca));

            return areaOfTriangle;
        }

        /// <summary>
        /// Decides whether a point lies on a bounded line: first by a small triangle area, then by
        /// requiring the point to be no farther from either end than the line is long.
        /// </summary>
        public static bool IsPointOnLine(XYZ point, Line line, bool includeEndpoints = true)
        {
            var a = line.GetEndPoint(0);
            var b = line.GetEndPoint(1);

            var areaOfTriangle = CalcAreaOfTriangleFrom3dPoints(a, b, point);

            // The limit is an absolute area, so the allowed offset from the line shrinks as the
            // line grows: area = 0.5 x length x offset, so a line of length 10 accepts offsets
            // below 0.002.
            if (areaOfTriangle > 0.01)
                // it means that the triangle with that point is not a line, so they don't overlap
                return false;

            var dA_to_point = FindDistance(a, point);
            var dB_to_point = FindDistance(b, point);

            // Test if the point lies on an endpoint of the line
            if (!includeEndpoints)
            {
                if (IsAlmostEqual(0, dA_to_point, 0.000001) ||
                    IsAlmostEqual(0, dB_to_point, 0.000001))
                    return false;
            }

            // if it's not either, then it will exist within the bounds of the line
            if (dA_to_point <= line.Length && dB_to_point <= line.Length)
                return true;

            return false;
        }

        public static XYZ GetLeftOrBottomMostPoint(XYZ pt, XYZ otherPt)
        {
            var a = pt.X;
            var b = otherPt.X;

            // If those are too close then default to the bottom point as that is generally how most things are drawn
            if (Math.Abs(a - b) < 0.001)
            {
                // Example: (1, 5) against (1.0005, 2) differ in X by less than 0.001, so the lower
                // point (1.0005, 2) is returned.
                return pt.Y > otherPt.Y ? otherPt : pt;
            }

            // Otherwise the point with the smaller X wins; equal Y in the tie branch returns pt.
            return a > b ? otherPt : pt;
        }

        public static XYZ GetRightOrTopMostPoint(XYZ pt, XYZ otherPt)
        {
            var a = pt.X;
            var b = otherPt.X;

            // If those are too close then default to the top point as that is generally how most things are drawn
            if (Math.Abs(a - b) < 0.001)
            {
                return pt.Y > otherPt.Y ? pt : otherPt;
            }

            // Mirror of GetLeftOrBottomMostPoint: the larger X wins, or the larger Y when the X
            // values are within 0.001.
            return a > b ? pt : otherPt;
        }


        /// <summary>
        /// Projects the point onto the segment in the XY plane only, clamps to the segment's ends
        /// and returns the result at the start point's height. Example: P0 (0,0,5), P1 (10,0,7) and
        /// point (4,3,0) give t = 40 / 100 = 0.4 and the point (4,0,5).
        /// </summary>
        public static Vector3d ClosestPoint(Segment3d line, Vector3d point)
        {
            var origin = line.P0;

            var v = new Vector3d(line.P1.x - line.P0.x, line.P1.y - line.P0.y, 0);
            var p = new Vector3d(point.x - origin.x, point.y - origin.y, 0);

            var l2 = v.x * v.x + v.y * v.y;  // i.e. |w-v|^2 -  avoid a sqrt
            var vp = p.Dot(v);
            var t = Math.Min(1, Math.Max(0, vp / l2));

            return new Vector3d(origin.x + v.x * t, origin.y + v.y * t, origin.z);
        }

        #endregion //Geometry


        /// <summary>
        /// Builds one pipe record per line: the line is moved by transform, its endpoints are
        /// scaled by 12, and every pipe gets the same level, the pipe type whose UniqueId matches
        /// the layer's selection (null when none matches), the first piping system type found and a
        /// size formatted from the layer's selected width.
        /// </summary>
        public static HelixModel HelixPipesByMapping(Document doc, HelixLevel helixLevel, Transform transform, IList<Line> joinedLines, MappableDWGLayer mappableDWGLayer)
        {
            var helixModel = new HelixModel();
            helixModel.Pipes = new List<HelixPipe>();
            // Set default based on choice, but the user can update each line & pipe type independently
            var allPipeTypes = new FilteredElementCollector(doc)
                .OfClass(typeof(PipeType))
                .Cast<PipeType>();

            // The document needs at least one PipingSystemType when joinedLines is not empty,
            // since its Id is read for every pipe.
            var defaultPipeSystem = new FilteredElementCollector(doc)
                .OfClass(typeof(PipingSystemType))
                .FirstOrDefault() as PipingSystemType;
            // Iterate each line and add it's coordinates to the Model.Pipe list
            foreach (var joinedLine in joinedLines)
            {
                var trans = joinedLine.CreateTransformed(transform);

                var pipeToAdd = new HelixPipe()
                {
                    Category = BimType.Pipes,
                    StartPoint = new Vector3 { X = trans.GetEndPoint(0).X * 12, Y = trans.GetEndPoint(0).Y * 12, Z = trans.GetEndPoint(0).Z * 12 },
                    EndPoint = new Vector3 { X = trans.GetEndPoint(1).X * 12, Y = trans.GetEndPoint(1).Y * 12, Z = trans.GetEndPoint(1).Z * 12 },
                    Level = helixLevel,
                    RevitPipeType = allPipeTypes.FirstOrDefault(t => t.UniqueId == mappableDWGLayer.SelectedFamilyTypeUniqueId),
                    RevitPipeSystemId = defaultPipeSystem.Id,
                    PipeSize = RalveZo.Revit.UnitUtil.FormatFractionalInches(mappableDWGLayer.SelectedWidth)
                };

                helixModel.Pipes.Add(pipeToAdd);
            }

            return helixModel;
        }

        /// <summary>
        /// Returns every PipeType element in the document, not piping system types.
        /// </summary>
        public static List<PipeType> GetPipingSystemsByDocument(Document doc)
        {
            return new FilteredElementCollector(doc)
                            .OfClass(typeof(PipeType))
                            .Cast<PipeType>().ToList();
        }

        public static List<Family> GetFamiliesByCategory(Document doc, BuiltInCategory category)
        {
            var families = new FilteredElementCollector(doc);

            var familiesByCat = families
                .OfClass(typeof(Family))
                .OfCategory(category);

            return familiesByCat.Cast<Family>().ToList();
        }

        /// <summary>
        /// Reads the first geometry object of the import instance; if it is not a GeometryInstance
        /// the method returns (null, null). Layer names come from the graphics style category of
        /// every flattened geometry object, block names from the element behind each nested
        /// instance's symbol, and both lists are returned without duplicates.
        /// </summary>
        public static (List<string> blocks, List<string> layers) BlocksAndLayerNamesByImportInstance(Document doc, ImportInstance importInstance)
        {
            var blocks = new List<string>();
            var layers = new List<string>();

            var importedComponents = importInstance.get_Geometry(new Options()).FirstOrDefault() as GeometryInstance;

            if (importedComponents == null)
                return (null, null);

            var importedSymbols = importedComponents.GetSymbolGeometry();

            foreach(var geomObj in GetGeometryObjectsFromGeometryElement(importedSymbols))
            {
                // Objects whose graphics style id does not resolve to a GraphicsStyle are skipped
                // and add no layer name.
                var gStyle = doc.GetElement(geomObj.GraphicsStyleId) as GraphicsStyle;
                if (gStyle == null)
                    continue;

                var layerName = gStyle.GraphicsStyleCategory.Name;
                if (layerName == null)
                    continue;
                layers.Add(layerName);
            }

            foreach(var geomObj in GetGeometryInstancesFromGeometryElement(importedSymbols))
            {
                var instanceType = geomObj.GetDocument().GetElement(geomObj.GetSymbolGeometryId().SymbolId);
                
                var typeName = instanceType.Name;

                if (typeName == null)
                    continue;

                blocks.Add(typeName);
            }

            return (blocks.Distinct().ToList(), layers.Distinct().ToList());
        }


        #region Parsing Data
        /// <summary>
        /// Flattens a geometry tree depth first: nested geometry elements are walked, instances are
        /// expanded through GetSymbolGeometry with their own transform, and every other object is
        /// yielded as a leaf.
        /// </summary>
        public static IEnumerable<GeometryObject> GetGeometryObjectsFromGeometryElement(GeometryElement element)
        {
            foreach (var obj in element)
            {
                if (obj is GeometryElement geomElement)
                {
                    foreach (var geomObject in GetGeometryObjectsFromGeometryElement(geomElement))
                    {
                        yield return geomObject;
                    }
                }
                else if (obj is GeometryInstance geomInstance)
                {
                    var instanceTransform = geomInstance.Transform;
                    foreach (var geomObject in GetGeometryObjectsFromGeometryElement(geomInstance.GetSymbolGeometry(instanceTransform)))
                    {
                        yield return geomObject;
                    }
                }
                else
                {
                    yield return obj;
                }
            }
        }

        /// <summary>
        /// Yields each instance before the instances nested in its symbol geometry, so outer blocks
        /// come first; only instances found at the top level or inside other instances are
        /// searched.
        /// </summary>
        public static IEnumerable<GeometryInstance> GetGeometryInstancesFromGeometryElement(GeometryElement element)
        {
            foreach (var obj in element)
            {
                if (obj is GeometryInstance geomInstance)
                {
                    yield return geomInstance;

                    var transform = geomInstance.Transform;

                    var geometryElement = geomInstance.GetSymbolGeometry(transform);

                    foreach (var geomInstances in GetGeometryInstancesFromGeometryElement(geometryElement))
                    {
                        yield return geomInstances;
                    }

                }

            }
        }







        #region Parsing Model


        public static Vector3d ToVector3d(this Vector3 vector3)
        {
            return new Vector3d(vector3.X, vector3.Y, vector3.Z);
        }




        /// <summary>
        /// Returns the vector from the start point to the end point, not a unit vector. Example:
        /// start (1,2,3) and end (4,6,3) give (3,4,0).
        /// </summary>
        public static Vector3d ToVector3d(this LineElement line)
        {
            return Between2Points(ToVector3d(line.StartPoint), ToVector3d(line.EndPoint));
        }

        public static Vector3d Between2Points(Vector3d start, Vector3d end)
        {
            var v1 = end.x - start.x;
            var v2 = end.y - start.y;
            var v3 = end.z - start.z;

            return new Vector3d(v1, v2, v3);
        }

        #endregion


        #region Parsing Model

        /// <summary>
        /// Missing "face_elements", "component_elements" or "line_elements" keys give empty lists,
        /// so any subset of the three arrays is accepted. Items are deserialized into their element
        /// types and joined with faces first, then components, then lines. The analytics event
        /// fires only after parsing succeeds; malformed JSON throws from JObject.Parse.
        /// </summary>
        public static Model ParseModel(string modelJsonString)
        {
            var jsonObj = JObject.Parse(modelJsonString);

            var faceElements = jsonObj["face_elements"] == null ? new List<JToken>() :
                jsonObj["face_elements"].Children().ToList();

            var componentElements = jsonObj["component_elements"] == null ? new List<JToken>() :
                    jsonObj["component_elements"].Children().ToList();
            var lineElements = jsonObj["line_elements"] == null ? new List<JToken>() :
                    jsonObj["line_elements"].Children().ToList();

            var faceElementsTokens = faceElements
                .Select(jT => jT.ToObject<HelixFaceElement>()).ToList();

            var componentElementsTokens = componentElements
                .Select(jT => jT.ToObject<HelixComponentElement>()).ToList();

            var lineElementsTokens = lineElements
                .Select(jT => jT.ToObject<HelixLineElement>()).ToList();

            IList<RalveZo.BIM.Element> totalElements = new List<RalveZo.BIM.Element>()
                .Concat(faceElementsTokens)
                .Concat(componentElementsTokens)
                .Concat(lineElementsTokens)
                .ToList();

            var workingModel = new Model { Elements = totalElements.ToList() };

            Analytics.TriggerEvent(HelixApp.Instance, "Load Model Events", "Model Parsed - Completed", false, null, 0);

            return workingModel;
        }

        public static List<MappableSketchupEntity> ParseMapping(string mappingJsonString)
        {
            // Most of these options affect only writing JSON and have no effect here.
            var jSettings = new JsonSerializerSettings()
            {
                TypeNameHandling = TypeNameHandling.Objects,
                TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple,
                ReferenceLoopHandling = ReferenceLoopHandling.Serialize,
                Formatting = Formatting.Indented,
                ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
                NullValueHandling = NullValueHandling.Include,
                ObjectCreationHandling = ObjectCreationHandling.Auto,
                DateFormatHandling = DateFormatHandling.IsoDateFormat,
                DateTimeZoneHandling = DateTimeZoneHandling.Utc
            };

            // Replacing Objects with None before parsing means type name properties in the text
            // are not used to choose object types; each item is read as a MappableSketchupEntity.
            jSettings.TypeNameHandling = TypeNameHandling.None;

            // The JSON text null gives a null list rather than an empty one.
            var mappedTypes = JsonConvert.DeserializeObject<List<MappableSketchupEntity>>(mappingJsonString, jSettings);

            Analytics.TriggerEvent(HelixApp.Instance, "Load Model Events", "Mapping Parsed - Completed", false, null, 0);

            return mappedTypes;
        }

        public static List<HelixElementStatus> ParseImportStatus(string statusJsonString)
        {
            // This started event fires before parsing, so malformed text that throws leaves it
            // without the matching completed event.
            Analytics.TriggerEvent(HelixApp.Instance, "Status Report Events", "Status Report Parsed - Started", false, null, 0);

            var jSettings = new JsonSerializerSettings()
            {
                TypeNameHandling = TypeNameHandling.Objects,
                TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple,
                ReferenceLoopHandling = ReferenceLoopHandling.Serialize,
                Formatting = Formatting.Indented,
                ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
                NullValueHandling = NullValueHandling.Include,
                ObjectCreationHandling = ObjectCreationHandling.Auto,
                DateFormatHandling = DateFormatHandling.IsoDateFormat,
                DateTimeZoneHandling = DateTimeZoneHandling.Utc
            };

            // As in ParseMapping, TypeNameHandling is reset to None so every item is read as
            // HelixElementStatus.
            jSettings.TypeNameHandling = TypeNameHandling.None;

            var importStatuses = JsonConvert.DeserializeObject<List<HelixElementStatus>>(statusJsonString, jSettings);

            Analytics.TriggerEvent(HelixApp.Instance, "Status Report Events", "Status Report Parsed - Completed", false, null, 0);

            return importStatuses;
        }
        #endregion // Parsing Model

        #endregion // Parsing Data

        #region Public Methods

        /// <summary>
        /// Straight-line distance between start and end. Example: (0,0,0) to (3,4,0) gives 5.
        /// </summary>
        public static double GetLength(this LinearPath path)
        {
            var deltaX = path.End.X - path.Start.X;
            var deltaY = path.End.Y - path.Start.Y;
            var deltaZ = path.End.Z - path.Start.Z;

            return Math.Sqrt(Math.Pow(deltaX, 2) + Math.Pow(deltaY, 2) + Math.Pow(deltaZ, 2));
        }

        /// <summary>
        /// Applies the base offset and unconnected height, switches the wall to finalWallType
        /// between regenerations, and ends with the location line set to the exterior finish face.
        /// It must run inside an open transaction, since it sets parameters and regenerates.
        /// </summary>
        public static void PostWallCreationUpdates(this Wall revitWall, Document doc, double baseOffset, double wallHeight, WallType finalWallType)
        {
            revitWall.get_Parameter(BuiltInParameter.WALL_BASE_OFFSET).Set(baseOffset);
            // An invalid id for the height type leaves the top unconstrained, which is what lets
            // the user height on the next line take effect.
            revitWall.get_Parameter(BuiltInParameter.WALL_HEIGHT_TYPE).Set(ElementId.InvalidElementId);
            revitWall.get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM).Set(wallHeight);

            //Sets the wall's Variable parameter to 0 to ensure geometry is regenerated correctly
            revitWall.get_Parameter(BuiltInParameter.WALL_KEY_REF_PARAM).Set((int)WallLocationLine.WallCenterline);

            // We always need to regenerate twice to make sure everything has worked
            doc.Regenerate();
            revitWall.WallType = finalWallType;
            doc.Regenerate();

            // This location line change comes only after the type change and the second
            // regeneration.
            revitWall.get_Parameter(BuiltInParameter.WALL_KEY_REF_PARAM).Set((int)WallLocationLine.FinishFaceExterior);
        }

        public static Curve ToRevitCurve(this LinearPath linearPath)
        {
            // Coordinates are used as they are, with no unit scaling, unlike the feet-to-inches
            // step used for pipes.
            return Line.CreateBound(ToXYZ(linearPath.Start), ToXYZ(linearPath.End));
        }

        public static XYZ ToXYZ(this Vector3 vector3)
        {
            return new XYZ(vector3.X, vector3.Y, vector3.Z);
        }

        /// <summary>
        /// Reuses any wall type already named name exactly, whatever its layers; otherwise
        /// duplicates wallType under that name and doubles every layer width, which needs an open
        /// transaction. Example: layers of 0.25 and 0.5 become 0.5 and 1.0.
        /// </summary>
        public static WallType GetWallTypeForCenterlineAdjustment(Document doc, WallType wallType, string name)
        {
            var newWallType = new FilteredElementCollector(doc)
                .OfClass(typeof(WallType))
                .Where(x => x.Name == name)
                .FirstOrDefault() as WallType;

            if (newWallType == null)
            {
                newWallType = wallType.Duplicate(name) as WallType;
                newWallType.DoubleLayerWidth();
            }

            return newWallType;
        }

        /// <summary>
        /// Makes a wall twice as wide
        /// </summary>
        /// <param name="wallType"></param>
        private static void DoubleLayerWidth(this WallType wallType)
        {
            // A type without a compound structure is left unchanged; edits to the structure take
            // effect only through SetCompoundStructure at the end.
            var compoundStructure = wallType.GetCompoundStructure();

            if (compoundStructure == null)
                return;

            var layerIndex = 0;
            foreach (var layer in compoundStructure.GetLayers())
            {
                compoundStructure.SetLayerWidth(layerIndex, layer.Width * 2);
                layerIndex++;
            }

            wallType.SetCompoundStructure(compoundStructure);
        }

        /// <summary>
        /// Rotates left by shiftBy. Example: [a, b, c, d] shifted by 1 gives a new list [b, c, d,
        /// a]. When shiftBy is not below Count the same list instance is returned unchanged, and a
        /// negative shiftBy makes GetRange throw ArgumentOutOfRangeException.
        /// </summary>
        public static List<T> ShiftLeft<T>(this List<T> list, int shiftBy)
        {
            if (!(list.Count > shiftBy)) return list;

            var shiftedList = list.GetRange(shiftBy, list.Count - shiftBy);
            shiftedList.AddRange(list.GetRange(0, shiftBy));
            return shiftedList;
        }

        /// <summary>
        /// This and the three factories after it store the given integer as ElementId and differ
        /// only in the MappableCategory string.
        /// </summary>
        public static MappableRevitFamily CreateMappableDXF(int category, string name)
        {
            return new MappableRevitFamily()
            {
                ElementId = category,
                FamilyName = name,
                MappableCategory = "DXF"
            };
        }

        public static MappableRevitFamily CreateMappableOBJ(int category, string name)
        {
            return new MappableRevitFamily()
            {
                ElementId = category,
                FamilyName = name,
                MappableCategory = "OBJ"
            };
        }

        public static MappableRevitFamily CreateMappableDirectShape(int category, string name)
        {
            return new MappableRevitFamily()
            {
                ElementId = category,
                FamilyName = name,
                MappableCategory = "DirectShapes"
            };
        }

        public static MappableRevitFamily CreateMappableTopography(int category, string name)
        {
            return new MappableRevitFamily()
            {
                ElementId = category,
                FamilyName = name,
                MappableCategory = "Topography"
            };
        }

        /// <summary>
        /// Gives one entry per type id that resolves to a FamilySymbol, named family then type.
        /// Example: family "Desk" with type "60in" gives "Desk - 60in" under the caller's category.
        /// </summary>
        public static List<MappableRevitFamily> ToMappableFamilies(this Family family, Document doc, string category)
        {
            var mappableFamilies = new List<MappableRevitFamily>();

            foreach (var typeId in family.GetFamilySymbolIds())
            {
                var familySymbol = doc.GetElement(typeId) as FamilySymbol;

                if (familySymbol != null)
                {
                    mappableFamilies.Add(new MappableRevitFamily()
                    {
                        ElementId = typeId.IntegerValue,
                        FamilyName = family.Name + " - " + familySymbol.Name,
                        MappableCategory = category
                    });
                }
                
            }

            return mappableFamilies;
        }

        /// <summary>
        /// This and the following type overloads use the element's own integer id and name, each
        /// under a fixed category string.
        /// </summary>
        public static MappableRevitFamily ToMappableFamily(this RoofType roofType)
        {
            return new MappableRevitFamily()
            {
                ElementId = roofType.Id.IntegerValue,
                FamilyName = roofType.Name,
                MappableCategory = "Roofs"
            };
        }

        public static MappableRevitFamily ToMappableFamily(this CeilingType ceilingType)
        {
            return new MappableRevitFamily()
            {
                ElementId = ceilingType.Id.IntegerValue,
                FamilyName = ceilingType.Name,
                MappableCategory = "Ceilings"
            };
        }

        public static MappableRevitFamily ToMappableFamily(this FloorType floorType)
        {
            return new MappableRevitFamily()
            {
                ElementId = floorType.Id.IntegerValue,
                FamilyName = floorType.Name,
                MappableCategory = "Floors"
            };
        }

        /// <summary>
        /// isCurtainWall only changes the category string to "CurtainWalls"; the id and name come
        /// from the wall type.
        /// </summary>
        public static MappableRevitFamily ToMappableFamily(this WallType wallType, bool isCurtainWall = false)
        {
            return new MappableRevitFamily()
            {
                ElementId = wallType.Id.IntegerValue,
                FamilyName = wallType.Name,
                MappableCategory = isCurtainWall ? "CurtainWalls" : "Walls"
            };
        }

        public static MappableRevitFamily ToMappableFamily(this Autodesk.Revit.DB.Material material)
        {
            return new MappableRevitFamily()
            {
                ElementId = material.Id.IntegerValue,
                FamilyName = material.Name,
                MappableCategory = "Materials"
            };
        }

        /// <summary>
        /// Attaches a new FailureHandler as the failures preprocessor, clears failures after
        /// rollback, disables forced modal handling and delays mini warnings, then returns the same
        /// transaction so calls can be chained.
        /// </summary>
        public static Transaction SetFailureHandling(this Transaction transaction)
        {
            var failOpt = transaction.GetFailureHandlingOptions();
            FailureHandler failureHandler = new FailureHandler();
            failOpt.SetFailuresPreprocessor(failureHandler);
            failOpt.SetClearAfterRollback(true);
            failOpt.SetForcedModalHandling(false);
            failOpt.SetDelayedMiniWarnings(true);
            transaction.SetFailureHandlingOptions(failOpt);

            return transaction;
        }

        /// <summary>
        /// Calls an empty action synchronously through the WPF dispatcher of the process's main
        /// window, then pumps the WinForms message queue with DoEvents.
        /// </summary>
        public static void Refresh()
        {
            // Force the window to refresh to clear (visually only) elements that were created
            HwndSource.FromHwnd(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle).Dispatcher.Invoke(new Action(() => { }));
            WinForms.Application.DoEvents();
        }

        #endregion


        /// <summary>
        /// The index at which item goes into a list already sorted by name, after any equal
        /// names, so that the list stays sorted.
        /// </summary>
        public static int GetStringInsertIndex(IList<string> sortedList, string item)
        {
            int index = 0;
            // Linear scan using culture-sensitive comparison. Example: in [a, b, b, d], inserting
            // b returns 3 and inserting c also returns 3.
            while (index < sortedList.Count && string.Compare(sortedList[index], item, StringComparison.CurrentCulture) <= 0)
            {
                index++;
            }
            return index;
        }

        /// <summary>
        /// Converts a double value in inches to a double value in decimal feet
        /// </summary>
        /// <param name="inches"></param>
        /// <returns>Decimal value calculated in feet rather than inches</returns>
        /// Helper method to convert user values in inches to decimal feet
        public static double InchesToFeet(this double inches)
        {
            // Example: 18 inches gives 1.5 feet.
            return inches / 12;
        }

        /// <summary>
        /// Computes the axis-aligned box by taking the minimum and maximum of each axis separately;
        /// an empty list makes Min throw InvalidOperationException.
        /// </summary>
        public static BoundingBox GetBoundingBox(this List<Vector3> points)
        {


            return new BoundingBox
            {
                Min = new Vector3
                {
                    X = points.Min(p => p.X),
                    Y = points.Min(p => p.Y),
                    Z = points.Min(p => p.Z)
                },
                Max = new Vector3
                {
                    X = points.Max(p => p.X),
                    Y = points.Max(p => p.Y),
                    Z = points.Max(p => p.Z)
                }
            };
        }

        public static ContMinBox2 GetPointArrayBoundingBox(IEnumerable<Vector3> points)
        {
            return GetPointArrayBoundingBox(points.Select(p => ToVector3d(p)));
        }

        /// <summary>
        /// Drops Z, removes duplicate XY points and builds g3's ContMinBox2, the smallest enclosing
        /// rectangle in any orientation, with epsilon 1e-05.
        /// </summary>
        public static ContMinBox2 GetPointArrayBoundingBox(IEnumerable<Vector3d> points)
        {
            var v2Points = points.Select(p => new Vector2d(p.x, p.y));
            var v2PointsUnique = v2Points.Distinct().ToList();

            return new ContMinBox2(v2PointsUnique, 1e-05, default(QueryNumberType), false);
        }

        /// <summary>
        /// Returns the XY centre of that rectangle paired with the lowest Z of all mesh vertices.
        /// </summary>
        public static Vector3 GetMeshBoundingBoxBottomCenter(IEnumerable<PolygonMesh> polygonMesh)
        {
            var allMeshVertices = polygonMesh.SelectMany(mesh => mesh.Vertices.Select(v => ToVector3d(v.Position)));
            var boundingBox = GetPointArrayBoundingBox(allMeshVertices);
            var minPoints = boundingBox.MinBox.Center;
            var z = allMeshVertices.Select(p => p.z).Min();
            return new Vector3(minPoints.x, minPoints.y, z);
        }

        /// <summary>
        /// Width is the full extent of the enclosing rectangle along the axis more nearly
        /// perpendicular to the given axis, measured as a plane angle in degrees with normal index
        /// 2; height is the Z span. Both are rounded to whole units, then divided by 12. Example:
        /// extents.x 18 picked gives width 36, stored as 3, and a Z span of 83.6 rounds to 84,
        /// giving height 7.
        /// </summary>
        public static void GetDoorWindowHeightWidth(Vector3d axis, IEnumerable<PolygonMesh> polygonMesh, out double height, out double width)
        {
            var allMeshVertices = polygonMesh.SelectMany(mesh => mesh.Vertices.Select(v => ToVector3d(v.Position)));
            var boundingBox = GetPointArrayBoundingBox(allMeshVertices);

            var axisX = new Vector3d(boundingBox.MinBox.AxisX.x, boundingBox.MinBox.AxisX.y, 0);
            var axisY = new Vector3d(boundingBox.MinBox.AxisY.x, boundingBox.MinBox.AxisY.y, 0);

            var extents = boundingBox.MinBox.Extent;
            var maxAngle = Math.Abs(90 - MathUtil.PlaneAngleD(axis, axisX, 2));
            var minAngle = Math.Abs(90 - MathUtil.PlaneAngleD(axis, axisY, 2));
         
            if (maxAngle < minAngle)
            {
                width = extents.x * 2;
            }
            else
            {
                width = extents.y * 2;
            }

            width = Math.Round(width) / 12;

            var maxz = allMeshVertices.Select(p => p.z).Max();
            var minZ = allMeshVertices.Select(p => p.z).Min();

            height = maxz - minZ;
            height = Math.Round(height) / 12;
        }

        /// <summary>
        /// Reuses the Vector3 bounding box and converts Min and Max back to XYZ; an empty list
        /// throws as in the Vector3 overload.
        /// </summary>
        public static BoundingBoxXYZ GetBoundingBox(this List<XYZ> points)
        {
            var eBbox = points
                    .Select(xyz => new Vector3() { X = xyz.X, Y = xyz.Y, Z = xyz.Z }).ToList()
                    .GetBoundingBox();

            BoundingBoxXYZ newBBox = new BoundingBoxXYZ();

            newBBox.Min = eBbox.Min.ToXYZ();
            newBBox.Max = eBbox.Max.ToXYZ();

            return newBBox;
        }

        /// <summary>
        /// Lines add both endpoints; every other curve adds all its tessellated points, so arcs and
        /// splines contribute points along their length.
        /// </summary>
        public static IList<XYZ> GetPointsFromCurves(IEnumerable<Curve> lines)
        {
            var points = new List<XYZ>();

            foreach (var line in lines)
            {
                if (line is Line)
                {
                    points.Add(line.GetEndPoint(0));
                    points.Add(line.GetEndPoint(1));
                }
                else
                {
                    points.AddRange(line.Tessellate());
                }
            }

            return points;
        }

        /// <summary>
        /// Axis-aligned bounds of the points; an empty list makes Min throw
        /// InvalidOperationException.
        /// </summary>
        public static Outline GetOutline(IList<XYZ> points)
        {
            var minX = points.Min(p => p.X);
            var minY = points.Min(p => p.Y);
            var minZ = points.Min(p => p.Z);
            var maxX = points.Max(p => p.X);
            var maxY = points.Max(p => p.Y);
            var maxZ = points.Max(p => p.Z);
            return new Outline(new XYZ(minX, minY, minZ), new XYZ(maxX, maxY, maxZ));
        }

        /// <summary>
        /// Greedy grouping: each line joins the first group whose first line it is collinear with,
        /// or else starts a new group, so results can depend on input order. Collinear means on the
        /// same infinite line, not touching, so one group can hold lines far apart.
        /// </summary>
        public static List<List<Line>> GroupCollinearLines(IEnumerable<Line> lines, double tolerance = 0.01)
        {
            var lineGroups = new List<List<Line>>();

            foreach (var line in lines)
            {
                List<Line> currentLineGroup = null;
                foreach (var lineGroup in lineGroups)
                {
                    if (IsCollinear(line, lineGroup.First(), tolerance))
                    {
                        currentLineGroup = lineGroup;
                        break;
                    }
                }

                if (currentLineGroup != null)
                {
                    currentLineGroup.Add(line);
                }
                else
                {
                    lineGroups.Add(new List<Line>() { line });
                }
            }

            return lineGroups;
        }

        /// <summary>
        /// Both endpoints of line2 must form a near-zero-area triangle with line1. Example: line1
        /// (0,0)-(10,0) and line2 from (20,0.001) to (30,0.001) give areas of 0.005, collinear with
        /// the grouping tolerance 0.01 but not with the default 1e-06.
        /// </summary>
        public static bool IsCollinear(this Line line1, Line line2, double tolerance = 1E-06)
        {
            var line1A = line1.GetEndPoint(0);
            var line1B = line1.GetEndPoint(1);

            var line2A = line2.GetEndPoint(0);
            var line2B = line2.GetEndPoint(1);

            var areaOfTriangle1 = HelixUtilities.CalcAreaOfTriangleFrom3dPoints(line1A, line1B, line2A);
            var areaOfTriangle2 = HelixUtilities.CalcAreaOfTriangleFrom3dPoints(line1A, line1B, line2B);

            // it means that the 3 points do not lay on a line, and thus not collinear 
            var area1Valid = HelixUtilities.IsAlmostEqual(areaOfTriangle1, 0, tolerance);
            var area2Valid = HelixUtilities.IsAlmostEqual(areaOfTriangle2, 0, tolerance);

            return area1Valid && area2Valid;
        }

        public static bool IsAlmostEqual(double a, double b, double tolerance = 1E-06)
        {
            // Strict comparison: a difference exactly equal to the tolerance counts as not equal.
            if (Math.Abs(a - b) < tolerance)
                return true;

            return false;
        }

        /// <summary>
        /// Filters Family elements on the SYMBOL_NAME_PARAM value, by exact match or by containment
        /// when includes is true; no match returns an empty list.
        /// </summary>
        public static IEnumerable<Family> GetFamiliesByName(Document doc, string name, bool includes = false)
        {
            var paramId = new ElementId(BuiltInParameter.SYMBOL_NAME_PARAM);
            var pvp = new ParameterValueProvider(paramId);

            FilterRule f;
            if (includes)
            {
                f = new FilterStringRule(pvp, new FilterStringContains(), name);
            }
            else
            {
                f = new FilterStringRule(pvp, new FilterStringEquals(), name);
            }

            var fi = new ElementParameterFilter(f);

            var collector = new FilteredElementCollector(doc);
            collector.OfClass(typeof(Family)).WhereElementIsElementType().WherePasses(fi);

            if (collector.GetElementCount() < 1)
            {
                return new List<Family>();
            }

            return collector.ToElements().Cast<Family>();
        }

        /// <summary>
        /// Splits a 4 x 4 matrix into per-axis scale and three rotation angles in radians. Scale is
        /// the length of each of the first three columns, and each column is divided by its scale
        /// to leave rotation terms. Example: rows (0,-1,0), (1,0,0), (0,0,1) give scale 1, 1, 1 and
        /// angles 0, 0 and atan2(-1, 0) = -pi/2 about Z.
        /// </summary>
        public static void TransformSplitIntoScaleAndRotation(double[][] transformMatrix, out double[] scalingMatrix, out double[] rotationMatrix)
        {
            if (transformMatrix.Count() != 4 && transformMatrix.Any(row => row.Count() != 4))
            {
                scalingMatrix = null;
                rotationMatrix = null;
            }

            // A zero column gives a scale of 0, and the divisions below then yield NaN or
            // infinity.
            double xScale = Math.Sqrt(Math.Pow(transformMatrix[0][0], 2) + Math.Pow(transformMatrix[1][0], 2) + Math.Pow(transformMatrix[2][0], 2));
            double yScale = Math.Sqrt(Math.Pow(transformMatrix[0][1], 2) + Math.Pow(transformMatrix[1][1], 2) + Math.Pow(transformMatrix[2][1], 2));
            double zScale = Math.Sqrt(Math.Pow(transformMatrix[0][2], 2) + Math.Pow(transformMatrix[1][2], 2) + Math.Pow(transformMatrix[2][2], 2));

            scalingMatrix = new double[] { xScale, yScale, zScale };

            var rotationMatrixRows =
                transformMatrix.Take(3)
                .Select(row => new double[] { row[0] / xScale, row[1] / yScale, row[2] / zScale })
                .ToList();

            double r11 = rotationMatrixRows[0][0], r12 = rotationMatrixRows[0][1], r13 = rotationMatrixRows[0][2];
            double r21 = rotationMatrixRows[1][0], r22 = rotationMatrixRows[1][1], r23 = rotationMatrixRows[1][2];
            double r31 = rotationMatrixRows[2][0], r32 = rotationMatrixRows[2][1], r33 = rotationMatrixRows[2][2];

            // Compute rotation about each axis
            var aboutX = Math.Atan2(r23, r33); // About X
            var aboutY = Math.Atan2(-r13, Math.Sqrt(Math.Pow(r11, 2) + Math.Pow(r12, 2))); // About Y
            var aboutZ = Math.Atan2((Math.Sin(aboutX) * r31) - (Math.Cos(aboutX) * r21), (Math.Cos(aboutX) * r22) - (Math.Sin(aboutX) * r32));// About Z

            rotationMatrix = new double[] { aboutX, aboutY, aboutZ };
        }

        /// <summary>
        /// Builds a key from scale and rotation; the rotation part holds only the first two angles.
        /// Example: an identity matrix with rounding 2 gives "s-1-1-1_r-0-0"; a negative value adds
        /// its own minus sign after the separator.
        /// </summary>
        public static string GetTransformationString(double[][] transformMatrix, int rounding = -1)
        {
            TransformSplitIntoScaleAndRotation(transformMatrix, out double[] scalingMatrix, out double[] rotationMatrix);

            string scalingString;
            string rotationString;

            // A rounding of -1 prints the full double values; any other value is passed to
            // Math.Round as the number of decimals.
            if (rounding == -1)
            {
                scalingString = $"s-{scalingMatrix[0]}-{scalingMatrix[1]}-{scalingMatrix[2]}";
                rotationString = $"r-{rotationMatrix[0]}-{rotationMatrix[1]}";
            }
            else
            {
                scalingString = $"s-{Math.Round(scalingMatrix[0], rounding)}-{Math.Round(scalingMatrix[1], rounding)}-{Math.Round(scalingMatrix[2], rounding)}";
                rotationString = $"r-{Math.Round(rotationMatrix[0], rounding)}-{Math.Round(rotationMatrix[1], rounding)}";
            }

            return scalingString + "_" + rotationString;
        }

        /// <summary>
        /// Edits the material's appearance asset in an edit scope: optional transparency, then
        /// diffuse colour, then the bitmap linked to the diffuse colour. A valid texture path is
        /// applied with its real-world size; otherwise the image fade is set to 0.99.
        /// </summary>
        public static void UpdateAppearanceAsset(Document doc, Autodesk.Revit.DB.Material mat, string texturePath,
            double width, double height, Color color = null, int transparency = 0)
        {
            using (AppearanceAssetEditScope editScope = new AppearanceAssetEditScope(doc))
            {
                Asset editableAsset = editScope.Start(mat.AppearanceAssetId);

                if (transparency > 0)
                {
                    var assetPropTransparency = editableAsset.FindByName(Generic.Transparency) as AssetPropertyDouble;
                    // Transparency is taken as a percentage. Example: 40 becomes 0.4, and
                    // glossiness is set to 0.9 alongside it.
                    assetPropTransparency.Value = transparency / 100d;

                    var assetPropGlossiness = editableAsset.FindByName(Generic.Glossiness) as AssetPropertyDouble;
                    assetPropGlossiness.Value = 0.9;
                }

                var assetProp = editableAsset.FindByName(Generic.DiffuseColor) as AssetPropertyDoubleArray4d;

                if (assetProp == null)
                {
                    // Returning here skips Commit, so the scope ends without committing, including
                    // any transparency change made above.
                    return;
                }

                if (color != null)
                {
                    assetProp.SetValueAsColor(color);
                }

                if (assetProp.NumberOfConnectedProperties < 1)
                {
                    // A bitmap asset is attached when none is connected, so the first connected
                    // property below exists.
                    assetProp.AddConnectedAsset(UnifiedBitmap.UnifiedbitmapSchema);
                }

                var tintedAsset = assetProp.GetConnectedProperty(0) as Asset;
                if (tintedAsset.Name == UnifiedBitmap.UnifiedbitmapSchema)
                {
                    var originalAssetProp = (tintedAsset.FindByName(UnifiedBitmap.UnifiedbitmapBitmap) as
                        AssetPropertyString);

                    if (texturePath != null && originalAssetProp.IsValidValue(texturePath))
                    {
                        originalAssetProp.Value = texturePath;

                        var xProp = (tintedAsset.FindByName(UnifiedBitmap.TextureRealWorldScaleX) as
                            AssetPropertyDistance);

                        // Width and height of 0 or less keep the asset's existing real-world
                        // scale.
                        if (width > 0)
                        {
                            xProp.Value = width;
                        }

                        var yProp = (tintedAsset.FindByName(UnifiedBitmap.TextureRealWorldScaleY) as
                            AssetPropertyDistance);

                        if (height > 0)
                        {
                            yProp.Value = height;
                        }
                    }
                    else
                    {
                        // If textures are bust, fade them so something pops
                        var assetPropGlossiness = editableAsset.FindByName(Generic.DiffuseColorImageFade) as AssetPropertyDouble;
                        assetPropGlossiness.Value = 0.99; // maybe we can just ignore this and default
                    }
                }

                editScope.Commit(true);
            }
        }

        /// <summary>
        /// Defaults are an empty path, size (1, 1) and rotation 0. Every rendering asset property
        /// connected to a unified bitmap with a non-empty path is read, so a later bitmap property
        /// overwrites values from an earlier one. Size and rotation can be updated even when no
        /// texture file is found, leaving texturePath empty.
        /// </summary>
        public static void GetTextureDataFromMaterial(Document doc, Autodesk.Revit.DB.Material mat, out string texturePath, out List<double> xAndYsize, out double textureRotation)
        {
            texturePath = "";
            xAndYsize = new List<double> { 1, 1 };
            textureRotation = 0;

            var appAssetId = mat.AppearanceAssetId;
            var element = doc.GetElement(appAssetId) as AppearanceAssetElement;
            var ourAsset = element.GetRenderingAsset();
            int size = ourAsset.Size;
            for (int i = 0; i < size; i++)
            {
                var prop = ourAsset[i];
                if (prop.NumberOfConnectedProperties < 1)
                {
                    continue;
                }

                // Get first connected property. Note that properties representing bitmaps would have exactly one
                // such property which represents the bitmap.
                var connectedAsset = prop.GetConnectedProperty(0) as Asset;

                // Bitmap has to be represented by Asseti
                if (connectedAsset.Name == UnifiedBitmap.UnifiedbitmapSchema)
                {
                    // This is the actual bitmap schema
                    var originalAssetProp = (connectedAsset.FindByName(UnifiedBitmap.UnifiedbitmapBitmap) as
                        AssetPropertyString);

                    if (originalAssetProp.Value == "")
                    {
                        continue;
                    }

                    var xProp = (connectedAsset.FindByName(UnifiedBitmap.TextureRealWorldScaleX) as
                        AssetPropertyDistance);

                    var yProp = (connectedAsset.FindByName(UnifiedBitmap.TextureRealWorldScaleY) as
                        AssetPropertyDistance);

                    var wProp = (connectedAsset.FindByName(UnifiedBitmap.TextureWAngle) as
                        AssetPropertyDouble);

                    if (xProp != null && yProp != null)
                    {
                        var xTest = xProp.Value;
                        var yTest = yProp.Value;

                        var xUnit = xProp.GetUnitTypeId();
                        // Sizes stored in a unit whose type id contains "feet" are multiplied by
                        // 12. Example: 2 by 3 gives (24, 36).
                        if (xUnit.TypeId.Contains("feet"))
                        {
                            xTest *= 12;
                            yTest *= 12;
                        }

                        xAndYsize = new List<double> { xTest, yTest };
                    }

                    if (wProp != null)
                    {
                        textureRotation = wProp.Value;
                    }

                    // Candidate paths are tried in order: the stored value itself, under the
                    // shared textures folder, under its 3\Mats subfolder, and that subfolder with
                    // only the last backslash or last forward-slash segment. Example: a stored
                    // value of 1\Mats\brick.png gives ...\Textures\3\Mats\brick.png for the fourth
                    // candidate.
                    var adSharedPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);

                    var repoOnlyPath = adSharedPath + @"\Autodesk Shared\Materials\Textures\" + originalAssetProp.Value;
                    var repoWith3Path = adSharedPath + @"\Autodesk Shared\Materials\Textures\3\Mats\" + originalAssetProp.Value;
                    var fallbackShortened = adSharedPath + @"\Autodesk Shared\Materials\Textures\3\Mats\" + originalAssetProp.Value.Split('\\').Last();
                    var fallbackShortened2 = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) + @"\Autodesk Shared\Materials\Textures\3\Mats\" + originalAssetProp.Value.Split('/').Last();

                    if (File.Exists(originalAssetProp.Value))
                    {
                        texturePath = originalAssetProp.Value;
                    }
                    else if (File.Exists(repoOnlyPath))
                    {
                        texturePath = repoOnlyPath;
                    }
                    else if (File.Exists(repoWith3Path))
                    {
                        texturePath = repoWith3Path;
                    }
                    else if (File.Exists(fallbackShortened))
                    {
                        texturePath = fallbackShortened;
                    }
                    else if (File.Exists(fallbackShortened2))
                    {
                        texturePath = fallbackShortened2;
                    }

                }
            }
        }

        public static string NameDxfSafe(this string input)
        {
            // Removes every character matched by the class, then trims whitespace. Example: "Level
            // 1: Ground" gives "Level 1 Ground".
            Regex rgxName = new Regex("[\"!@#$%\\^&*\\(\\)-+=\\/\\\\\\{\\}\\[\\]\\|:;\\'<>,.\\?\\~`;]");
            return rgxName.Replace(input, string.Empty).Trim();
        }

        /// <summary>
        /// Creates a fake element to get the parameter details of the relevant type
        /// </summary>
        /// <param name="uidoc"></param>
        /// <param name="familyType"></param>
        /// <returns></returns>
        static IList<Autodesk.Revit.DB.Parameter> MakeTemporaryElementForParameterData(UIDocument uidoc, ElementType familyType)
        {
            // Every change made here is rolled back, so the method throws if the document is
            // already modifiable; its transaction could not be started inside the caller's. The
            // current selection is saved and restored afterwards when it is not empty.
            Document doc = uidoc.Document;

            if (doc.IsModifiable)
            {
                throw new HelixException("The transaction for method MakeTemporaryElementForParameterData needs to be rolled back, and therefore can't be started in the middle of an open transaction.");
            }

            var selection = uidoc.Selection.GetElementIds();

            IList<Autodesk.Revit.DB.Parameter> workingInstanceParameters = null;
            using (var t = new Transaction(doc))
            {
                t.Start("Temporary transaction - DO NOT COMMIT");

                // There is something weird where SetAllParameters method doesnt work with all parameters, but shows all parameters
                Element gElem = null;
                var catId = familyType.Category.Id.IntegerValue;
                switch (catId)
                {
                    case (int)BuiltInCategory.OST_Walls:
                        // FirstElementId returns InvalidElementId when the document has no level,
                        // and then no wall is created.
                        var baseLevelId = new FilteredElementCollector(doc).OfClass(typeof(Level)).FirstElementId();
                        if (baseLevelId != ElementId.InvalidElementId)
                        {
                            // Walls, railings and pipes are made on the same 20-unit line along Y
                            // from the origin.
                            gElem = Wall.Create(doc, Line.CreateBound(XYZ.Zero, new XYZ(0, 20, 0)), baseLevelId, false);
                        }

                        break;
                    case (-2000175): // Railing
                        var railingLevelId = new FilteredElementCollector(doc).OfClass(typeof(Level)).FirstElementId();
                        if (railingLevelId != ElementId.InvalidElementId)
                        {
                            var railingPath = CurveLoop.Create(new List<Curve>() { Line.CreateBound(XYZ.Zero, new XYZ(0, 20, 0)) });
                            gElem = Railing.Create(doc, railingPath, familyType.Id, railingLevelId);
                        }

                        break;
                    case (int)BuiltInCategory.OST_PipeCurves:
                        var pipeLevelId = new FilteredElementCollector(doc).OfClass(typeof(Level)).FirstElementId();
                        var pipeLine = Line.CreateBound(XYZ.Zero, new XYZ(0,20,0));
                        var pipeSystemId = new FilteredElementCollector(doc).OfClass(typeof(PipingSystemType)).FirstElementId();
                        if (pipeLevelId != ElementId.InvalidElementId && pipeSystemId != ElementId.InvalidElementId)
                        {
                            // Pipes go through a placeholder that is converted to a real pipe; the
                            // first converted id, if any, is used.
                            var placeholder = Pipe.CreatePlaceholder(doc, pipeSystemId, familyType.Id, pipeLevelId, pipeLine.GetEndPoint(0), pipeLine.GetEndPoint(1));
                            var pipeIds = PlumbingUtils.ConvertPipePlaceholders(doc, new List<ElementId> { placeholder.Id }).FirstOrDefault();
                            if (pipeIds != null)
                            {
                                gElem = doc.GetElement(pipeIds);
                            }
                        }
                       break;
                    default:
                        // This is all other types
                        if (familyType is Autodesk.Revit.DB.FamilySymbol familyTypeAsSymbol)
                        {
                            if (!familyTypeAsSymbol.IsActive)
                            {
                                // A symbol must be active before instances of it can be placed.
                                familyTypeAsSymbol.Activate();
                            }
                            switch (familyTypeAsSymbol.Family.FamilyPlacementType)
                            {
                                case FamilyPlacementType.OneLevelBasedHosted:
                                    var levelIdOne = new FilteredElementCollector(doc).OfClass(typeof(Level)).FirstElementId();

                                    if (levelIdOne != null)
                                    {
                                        var workingWall = Wall.Create(doc, Line.CreateBound(XYZ.Zero, new XYZ(0, 20, 0)), levelIdOne, false);
                                        var gLevel = doc.GetElement(levelIdOne) as Level;
                                        // Level-hosted symbols get a temporary wall to host them,
                                        // with the instance placed at its midpoint (0,10,0).
                                        gElem = doc.Create.NewFamilyInstance(new XYZ(0, 10, 0), familyTypeAsSymbol, workingWall, gLevel, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
                                    }
                                    break;
                                case FamilyPlacementType.OneLevelBased:
                                case FamilyPlacementType.TwoLevelsBased:
                                    var any = new FilteredElementCollector(doc).OfClass(typeof(Level)).FirstElement();
                                    if (any is Level gLevelForAdaptive)
                                    {
                                        gElem = doc.Create.NewFamilyInstance(XYZ.Zero, familyTypeAsSymbol, gLevelForAdaptive, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
                                    }
                                    break;
                                case FamilyPlacementType.WorkPlaneBased:
                                case FamilyPlacementType.CurveBased:
                                case FamilyPlacementType.CurveDrivenStructural:
                                case FamilyPlacementType.Adaptive:
                                    // Throwing here leaves the using block, so the open
                                    // transaction is disposed without being committed.
                                    throw new HelixException("Family type not yet supported.");
                            }
                        }

                        break;
                }

                if (gElem == null)
                {
                    // Returns an empty list, not null, when no element could be made for the type.
                    t.RollBack();
                    return new List<Autodesk.Revit.DB.Parameter>();
                }
                
                // Parameters are read before the rollback removes the temporary element.
                workingInstanceParameters = gElem.GetOrderedParameters();

                t.RollBack();
            }

            // Reset the selection if we can
            if (selection != null && selection.Any())
            {
                uidoc.Selection.SetElementIds(selection);
            }

            return workingInstanceParameters;
        }

        /// <summary>
        /// Lazily yields the type's writable parameters sorted by name.
        /// </summary>
        public static IEnumerable<Autodesk.Revit.DB.Parameter> GetOrderedEditableTypeParametersForFamilyType(ElementType familyType)
        {
            var workingTypeParameters = familyType.GetOrderedParameters()
                .Where(p => !p.IsReadOnly)
                .OrderBy(p => p.Definition.Name);

            foreach (var parameter in workingTypeParameters)
            {
                yield return parameter;
            }
        }

        // Get a wrapper for an instance of a given Type so that we can get access to its parameter list
        public static async Task<IList<Autodesk.Revit.DB.Parameter>> GetOrderedEditableInstanceParametersForFamilyType(UIDocument uidoc, ElementType familyType)
        {
            // Prefers parameters from an existing instance of the type, found among the type's
            // dependent elements by class or family-instance filter. A temporary element is
            // created only when no instance exists, through RevitTask.RunAsync so it runs in a
            // Revit API context. The final list keeps writable parameters sorted by name and is
            // empty rather than null when nothing was found.
            var doc = uidoc.Document;

            // try to find instance
            ElementId instanceId = null;
            if (familyType is Autodesk.Revit.DB.FamilySymbol fS)
            {
                instanceId = fS
                    .GetDependentElements(new FamilyInstanceFilter(doc, fS.Id))
                    .FirstOrDefault();
            }
            else if (familyType is Autodesk.Revit.DB.WallType wT)
            {
                instanceId = wT.GetDependentElements(new ElementClassFilter(typeof(Wall))).FirstOrDefault();
            }
            else if (familyType is RailingType railingT)
            {
                instanceId = railingT.GetDependentElements(new ElementClassFilter(typeof(Railing))).FirstOrDefault();
            }
            else if (familyType is PipeType pipeType)
            {
                instanceId = pipeType.GetDependentElements(new ElementClassFilter(typeof(Pipe))).FirstOrDefault();
            }

            IList<Autodesk.Revit.DB.Parameter> instanceParams;
            if (instanceId != null)
            {
                var elem = doc.GetElement(instanceId);
                // If the id does not resolve to an element the result is null, and an empty list
                // is returned.
                instanceParams = elem?.GetOrderedParameters();
            }
            else
            {
                instanceParams = await RevitTask.RunAsync(() => MakeTemporaryElementForParameterData(uidoc, familyType));
            }

            IList<Autodesk.Revit.DB.Parameter> allParameters = new List<Autodesk.Revit.DB.Parameter>();
            if (instanceParams != null)
            {
                var workingInstanceParameters = instanceParams
                    .Where(p => !p.IsReadOnly)
                    .Where(p =>
                    {
                        // skip the family and type selector parameters
                        var id = p.Id.IntegerValue;
                        return id != -1002051 && id != -1002052 && id != -1002050 && id != -1152385;
                    })
                    .OrderBy(p => p.Definition.Name);

                foreach (var parameter in workingInstanceParameters)
                {
                    allParameters.Add(parameter);
                }
            }

            return allParameters;
        }

        /// <summary>
        /// Looks on the element first and then on its type, so a match can be a type parameter
        /// shared by every instance of that type; null when neither has it.
        /// </summary>
        public static Autodesk.Revit.DB.Parameter GetParameterById(this Element e, ElementId elementId)
        {
            var p = e.Parameters.Cast<Autodesk.Revit.DB.Parameter>().FirstOrDefault(x => x.Id.Equals(elementId));

            if (p == null)
            {
                var doc = e.Document;
                var elementType = doc.GetElement(e.GetTypeId());
                if (elementType == null)
                    return null;

                p = elementType.Parameters.Cast<Autodesk.Revit.DB.Parameter>().FirstOrDefault(x => x.Id.Equals(elementId));
            }

            return p;
        }

        /// <summary>
        /// Converts the value by the parameter's storage type: text via ToString, numbers parsed
        /// with the current culture, ids from an ElementId or a boxed int. Numbers are not
        /// unit-converted. Example: "2.5" on a double parameter is stored as 2.5. A null value or a
        /// failed cast throws inside the try and returns false after logging.
        /// </summary>
        public static bool Set(this Autodesk.Revit.DB.Parameter p, object o)
        {
            if (p.IsReadOnly)
                return false;

            try
            {
                switch (p.StorageType)
                {
                    case StorageType.String:
                        return p.Set(o.ToString());
                    case StorageType.Double:
                        if (Double.TryParse(o.ToString(), out double dresult))
                        {
                            return p.Set(dresult);
                        }
                        break;
                    case StorageType.Integer:
                        var ok = int.TryParse(o.ToString(), out int iresult);
                        if (ok)
                        {
                            return p.Set(iresult);
                        }
                        break;
                    case StorageType.ElementId:
                        if (o is ElementId eId)
                        {
                            return p.Set(eId);
                        }
                        else
                        {
                            return p.Set(new ElementId((int)o));
                        }
                    default:
                        return false;
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Groups curves by direction angle from the X axis about Z, folded into half a turn and
        /// rounded to two decimals, and returns the angle of the group with the greatest total
        /// length. Arcs use their Y direction. Example: a 10 by 4 rectangle rotated 30 degrees
        /// gives groups 0.52 and 2.09 radians, and the long sides make it 0.52. An empty input
        /// makes Last throw.
        /// </summary>
        public static double FindAngleToRotate(IEnumerable<Curve> curveLoop)
        {
            var anglesList = new List<double>();
            var grouping = new List<IList<Curve>>();

            foreach (var line in curveLoop)
            {
                var direction = line is Arc arc ? arc.YDirection : Direction(line);
                var angle = Autodesk.Revit.DB.XYZ.BasisX.AngleOnPlaneTo(direction, Autodesk.Revit.DB.XYZ.BasisZ);

                // adjust for negative angles
                double adjusted = Math.Abs(Math.Round(angle % Angle2Rads(180), 2));

                if (anglesList.Contains(adjusted))
                {
                    var index = anglesList.IndexOf(adjusted);
                    grouping[index].Add(line);
                }
                else
                {
                    anglesList.Add(adjusted);
                    grouping.Add(new List<Curve>() { line });
                }
            }

            var longestCurve = grouping
                .OrderBy(list => list.Sum(line => line.Length))
                .Last();
            var anglesIndex = grouping.IndexOf(longestCurve);
            return anglesList[anglesIndex];
        }

        /// <summary>
        /// Returns the unit tangent at the start of the curve and puts the unit tangent at the
        /// normalised end in endDirection; for a line both equal its direction.
        /// </summary>
        public static XYZ Direction(this global::Autodesk.Revit.DB.Curve c, out XYZ endDirection)
        {
            XYZ pt = c.Direction();

            // get the tangent at the end of the curve

            endDirection = c.ComputeDerivatives(1, true).BasisX.Normalize();

            return pt;
        }

        public static XYZ Direction(this Autodesk.Revit.DB.Curve c)
        {
            return c.ComputeDerivatives(0, true).BasisX.Normalize();
        }

        /// <summary>
        /// Each setting whose parameter is found on the element or its type is set on its own. A
        /// new transaction is opened only when the document is not already modifiable, so inside a
        /// caller's transaction the changes join it. One failing setting does not undo the others,
        /// and settings with no parameter are skipped.
        /// </summary>
        public static void SetElementParametersFromMapping(Element element, IList<ParameterSetting> parameterSettings)
        {
            var doc = element.Document;

            // there is something weird where SetAllParameters method doesnt work with all parameters, but shows all parameters
            foreach (var builder in parameterSettings)
            {
                var parameter = GetParameterById(element, new ElementId(builder.Id));
                if (parameter == null)
                    continue;

                using (var t = new Transaction(doc))
                {
                    if (!doc.IsModifiable)
                    {
                        t.Start("Set parameter " + parameter.Definition.Name);
                        t.SetFailureHandling();
                    }
                    try
                    {
                        // A value that cannot be converted makes Set return false without
                        // throwing, and the transaction is still committed with no change.
                        Set(parameter, builder.Value);
                        if (t.HasStarted())
                        {
                            t.Commit();
                        }
                    }
                    catch (Exception)
                    {
                        if (t.HasStarted())
                        {
                            t.RollBack();
                        }
                    }
                }
            }
        }

        public static XYZ GetOutlineCenter(Outline outline)
        {
            // Copies the outline's corners into a bounding box so the box helpers can be reused.
            var bbox = new BoundingBoxXYZ() { Max = outline.MaximumPoint, Min = outline.MinimumPoint };
            return GetBoundingBoxCenter(bbox);
        }

        public static double GetOutlineWidth(Outline outline)
        {
            var bbox = new BoundingBoxXYZ() { Max = outline.MaximumPoint, Min = outline.MinimumPoint };
            return GetWidth(bbox);
        }

        /// <summary>
        /// Centre is the max corner minus half the span on each axis. Example: Min (0,0,0) and Max
        /// (4,2,6) give (2,1,3).
        /// </summary>
        public static XYZ GetBoundingBoxCenter(BoundingBoxXYZ bb)
        {
            var halfWidth = GetWidth(bb) / 2;
            var halfHeight = GetHeight(bb) / 2;
            var halfZ = GetZHeight(bb) / 2;
            var maxPoint = bb.Max;

            var centerX = maxPoint.X - halfWidth;
            var centerY = maxPoint.Y - halfHeight;
            var centerZ = maxPoint.Z - halfZ;


            return new XYZ(centerX, centerY, centerZ);
        }

        /// <summary>
        /// Returns the width as determined by the difference between the maximum X value of the bounding box minus the difference between the maximum and minimum
        /// </summary>
        /// <param name="bbox"></param>
        /// <returns></returns>
        public static double GetWidth(this BoundingBoxXYZ bbox)
        {
            return Math.Abs(bbox.Max.X - bbox.Min.X);
        }

        public static double GetZHeight(this BoundingBoxXYZ bbox)
        {
            return Math.Abs(bbox.Max.Z - bbox.Min.Z);
        }

        /// <summary>
        /// Similar to GetWidth but gets the difference in Y values instead of X values
        /// </summary>
        /// <param name="bbox"></param>
        /// <returns></returns>
        public static double GetHeight(this BoundingBoxXYZ bbox)
        {
            // Span in Y, while GetZHeight gives the span in Z.
            return Math.Abs(bbox.Max.Y - bbox.Min.Y);
        }

        /// <summary>
        /// Reference to helper function to convert angles to rads
        /// </summary>
        /// <param name="angle"></param>
        /// <returns></returns>
        public static double Angle2Rads(double angle)
        {
            // Same conversion as ConvertToRadians. Example: 180 gives pi.
            return angle * (Math.PI / 180);
        }

        /// <summary>
        /// Reference to helper function to convert rads to absolute Angle
        /// </summary>
        /// <param name="rads"></param>
        /// <returns></returns>
        public static double Rads2Angle(double rads)
        {
            return (180 / Math.PI) * rads;
        }
    }
}
