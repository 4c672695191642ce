using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Newtonsoft.Json;
using RalveZo.Helix.Revit.Models;
using RalveZo.Helix.Revit.Models.DWG;

namespace RalveZo.Helix.Revit
{
    /// <summary>
    /// Reads an imported DWG by layer and turns its geometry into the lines and blocks that the
    /// Map / Load DWG command builds elements from.
    /// </summary>
    public static class HelixDWGUtilities
    {
        /// <summary>
        /// The mapping saved in the hub for project "1"; an empty mapping when the hub has none or
        /// can't be reached.
        /// </summary>
        public static DWGMapping GetCurrentMappingFromHub()
        {
            try
            {
                var json = HubService.GetDWGMappingString("1");
                return (string.IsNullOrWhiteSpace(json) ? null : JsonConvert.DeserializeObject<DWGMapping>(json)) ?? new DWGMapping();
            }
            catch (Exception)
            {
                return new DWGMapping();
            }
        }

        /// <summary>
        /// The import's geometry in the drawing's coordinates: the block instances by block name (Item1)
        /// and every line, polyline, arc and block instance by layer name (Item2).
        /// </summary>
        public static (Dictionary<string, IList<GeometryInstance>>, Dictionary<string, IList<GeometryObject>>) GetBlockAndLayerGeometryLookupsByImportInstance(Document doc, ImportInstance importInstance)
        {
            var blocks = new Dictionary<string, IList<GeometryInstance>>();
            var layers = new Dictionary<string, IList<GeometryObject>>();

            var importGeometry = importInstance.get_Geometry(new Options())?.OfType<GeometryInstance>().FirstOrDefault();
            if (importGeometry == null)
            {
                return (blocks, layers);
            }

            // In the drawing's own coordinates: the command places what it builds through the
            // import's transform.
            foreach (var geometryObject in importGeometry.GetSymbolGeometry())
            {
                var layerName = (doc.GetElement(geometryObject.GraphicsStyleId) as GraphicsStyle)?.GraphicsStyleCategory?.Name;
                if (layerName == null)
                {
                    continue;
                }
                if (!layers.TryGetValue(layerName, out var layerGeometry))
                {
                    layers[layerName] = layerGeometry = new List<GeometryObject>();
                }
                layerGeometry.Add(geometryObject);

                if (geometryObject is GeometryInstance blockInstance)
                {
                    var blockName = doc.GetElement(blockInstance.GetSymbolGeometryId().SymbolId)?.Name ?? "";
                    if (!blocks.TryGetValue(blockName, out var instances))
                    {
                        blocks[blockName] = instances = new List<GeometryInstance>();
                    }
                    instances.Add(blockInstance);
                }
            }

            return (blocks, layers);
        }

        /// <summary>
        /// The blocks of the door and window layers, under the key "Walls": the layers whose blocks
        /// sit in wall gaps.
        /// </summary>
        public static Dictionary<string, IList<DWGBlockLayer>> CreateParentChildMappingDictionary(IList<MappableDWGLayer> parentMappedLayers,
            Dictionary<string, IList<GeometryObject>> layerGeometry, double tolerance)
        {
            var blockLayers = new List<DWGBlockLayer>();
            foreach (var mappedLayer in parentMappedLayers)
            {
                if (!layerGeometry.TryGetValue(mappedLayer.LayerName, out var geometry))
                {
                    continue;
                }
                var blocks = ProcessDWGLayerGeometryToBlocks(geometry, mappedLayer, tolerance);
                blockLayers.Add(new DWGBlockLayer(mappedLayer, blocks, mappedLayer.SelectedParameterSettings ?? new List<ParameterSetting>()));
            }

            return new Dictionary<string, IList<DWGBlockLayer>> { { "Walls", blockLayers } };
        }

        /// <summary>
        /// One block per block instance on the layer: its outline, its rotation in plan, and the
        /// family type the layer maps to the outline's width.
        /// </summary>
        public static IList<DWGBlock> ProcessDWGLayerGeometryToBlocks(IList<GeometryObject> layerGeometry, MappableDWGLayer mappedLayer, double tolerance)
        {
            var blocks = new List<DWGBlock>();
            foreach (var blockInstance in layerGeometry.OfType<GeometryInstance>())
            {
                var box = blockInstance.GetInstanceGeometry().GetBoundingBox();
                if (box == null || box.Min.DistanceTo(box.Max) < tolerance)
                {
                    continue;
                }

                var block = new DWGBlock(new Outline(box.Min, box.Max));
                var xAxis = blockInstance.Transform.BasisX;
                block.RotationAngle = Math.Atan2(xAxis.Y, xAxis.X);
                block.ElementTypeToPlace = mappedLayer.GetSelectedFamilyTypeUniqueId(block.ParentWidth) ?? string.Empty;
                blocks.Add(block);
            }
            return blocks;
        }

        /// <summary>
        /// The candidates whose distance from the vertex lies within [minimumDistance,
        /// maximumDistance], nearest first.
        /// </summary>
        public static IEnumerable<(DWGVertex vertex, double distance)> SortVerticesByDistance(DWGVertex vertexToSearchNear,
            IEnumerable<DWGVertex> possibleVertices, double minimumDistance, double maximumDistance)
        {
            return possibleVertices
                .Select(v => (vertex: v, distance: vertexToSearchNear.DistanceTo(v)))
                .Where(p => p.distance >= minimumDistance && p.distance <= maximumDistance)
                .OrderBy(p => p.distance)
                .ToList();
        }

        /// <summary>
        /// The layer's lines, ready to build from, and the typical wall width (0 where no centre
        /// lines are sought): (1/7) polylines are exploded and their straight runs joined;
        /// (2/7) collinear lines that touch or overlap are joined; then, for walls that find their
        /// centre line, (3/7) each pair of parallel lines whose spacing lies within the layer's
        /// juncture widths becomes the centre line between them, carrying that spacing as its
        /// width; (4/7) touching centre lines of one width are joined; (5/7) ends that overshoot a
        /// corner are trimmed; (6/7) ends short of a corner are extended to it. Step 7 draws the
        /// elements.
        /// </summary>
        public static (IList<DWGLine>, double) CreateLinesFromLayerGeometry(Document doc, IList<GeometryObject> layerGeometry, BuiltInCategory category,
            double parallelTolerance, MappableDWGLayer mappedLayer, Action<double, string> updateProgressBar)
        {
            double shortCurveTolerance = doc.Application.ShortCurveTolerance;
            updateProgressBar(0, "(1/7) Reading the layer's lines...");

            var lines = new List<Line>();
            foreach (var geometryObject in layerGeometry)
            {
                switch (geometryObject)
                {
                    case Line line when line.Length >= shortCurveTolerance:
                        lines.Add(line);
                        break;
                    case PolyLine polyLine:
                        var segments = HelixUtilities.ConvertPolyLineToLines(polyLine, shortCurveTolerance).ToList();
                        if (segments.Count > 0)
                        {
                            lines.AddRange(HelixUtilities.JoinCollinearLinesFromPolyLine(segments, parallelTolerance));
                        }
                        break;
                    case Arc arc:
                        var points = arc.Tessellate();
                        for (int i = 0; i + 1 < points.Count; i++)
                        {
                            lines.Add(Line.CreateBound(points[i], points[i + 1]));
                        }
                        break;
                }
            }

            var joinedLines = HelixUtilities.JoinCollinearLinesFromUnorderedList(lines, parallelTolerance, updateProgressBar);

            if (category != BuiltInCategory.OST_Walls || !mappedLayer.FindCenterLine)
            {
                return (joinedLines.Select(l => new DWGLine(l)).ToList(), 0);
            }

            updateProgressBar(0, "(3/7) Finding wall center lines...");
            var centerLines = new List<DWGLine>();
            for (int i = 0; i < joinedLines.Count; i++)
            {
                for (int j = i + 1; j < joinedLines.Count; j++)
                {
                    var centerLine = CenterLineBetween(joinedLines[i], joinedLines[j], parallelTolerance,
                        mappedLayer.MinimumJunctureWidth, mappedLayer.MaximumJunctureWidth, shortCurveTolerance);
                    if (centerLine != null)
                    {
                        centerLines.Add(centerLine);
                    }
                }
            }
            if (centerLines.Count == 0)
            {
                return (centerLines, 0);
            }

            updateProgressBar(0, "(4/7) Joining center lines...");
            var joinedCenterLines = centerLines
                .GroupBy(l => Math.Round(l.ParentWidth, 4))
                .SelectMany(g => HelixUtilities.JoinCollinearLinesFromUnorderedList(g.Select(l => l.RevitLine).ToList(), parallelTolerance, (_, __) => { })
                    .Select(l => new DWGLine(l, g.First().ParentWidth)))
                .ToList();

            double junctureSize = joinedCenterLines.Select(l => l.ParentWidth).ToArray().Median();
            var trimmedLines = HelixUtilities.TrimIntersectingLines(joinedCenterLines, junctureSize, updateProgressBar, parallelTolerance);
            var extendedLines = HelixUtilities.ExtendNonParallelLinesWithNearEndpoints(trimmedLines, junctureSize, updateProgressBar, parallelTolerance);
            return (extendedLines, junctureSize);
        }

        /// <summary>
        /// The centre line of two parallel lines spaced within [minimumWidth, maximumWidth], over
        /// the part of their length that faces each other, carrying the spacing as its width; null
        /// for any other pair.
        /// </summary>
        private static DWGLine CenterLineBetween(Line first, Line second, double parallelTolerance, double minimumWidth, double maximumWidth, double shortCurveTolerance)
        {
            if (!HelixUtilities.AreParallel(first.Direction, second.Direction, parallelTolerance))
            {
                return null;
            }

            var origin = first.GetEndPoint(0);
            var direction = first.Direction;
            var normal = new XYZ(-direction.Y, direction.X, 0);
            double spacing = (second.GetEndPoint(0) - origin).DotProduct(normal);
            double width = Math.Abs(spacing);
            if (width < minimumWidth || width > maximumWidth)
            {
                return null;
            }

            double Along(XYZ point) => (point - origin).DotProduct(direction);
            double start = Math.Max(Math.Min(Along(first.GetEndPoint(0)), Along(first.GetEndPoint(1))), Math.Min(Along(second.GetEndPoint(0)), Along(second.GetEndPoint(1))));
            double end = Math.Min(Math.Max(Along(first.GetEndPoint(0)), Along(first.GetEndPoint(1))), Math.Max(Along(second.GetEndPoint(0)), Along(second.GetEndPoint(1))));
            if (end - start < shortCurveTolerance)
            {
                return null;
            }

            var middle = origin + normal * (spacing / 2);
            return new DWGLine(HelixUtilities.MakeLineDirectionPositive(Line.CreateBound(middle + direction * start, middle + direction * end)), width);
        }

        /// <summary>
        /// Bridges the wall gaps where the layer's door or window blocks sit: two collinear wall
        /// lines of one width whose facing ends hold a block between them become one line. Every
        /// block that sits on a wall line, bridged or not, is returned to be placed in that wall,
        /// at the point of the line nearest its centre and with the wall's width.
        /// </summary>
        public static (IList<DWGLine>, IList<DWGBlock>) CloseGapsWhereBlocksAreFound(IList<DWGLine> lines, DWGBlockLayer blockLayer,
            double parallelTolerance, double junctureSize)
        {
            var finalLines = lines.ToList();
            var blocksFound = new List<DWGBlock>();
            double reach = Math.Max(junctureSize, 0.5);

            foreach (var block in blockLayer.GetBlocks())
            {
                var center = HelixUtilities.GetOutlineCenter(block.BlockOutline);
                center = new XYZ(center.X, center.Y, 0);
                double blockSize = block.BlockOutline.MinimumPoint.DistanceTo(block.BlockOutline.MaximumPoint);

                var wallUnderBlock = finalLines.FirstOrDefault(l => l.RevitLine.Project(center).Distance < reach);
                if (wallUnderBlock == null)
                {
                    var gap = FindGapAround(finalLines, center, parallelTolerance, reach, blockSize + reach);
                    if (gap == null)
                    {
                        continue;
                    }
                    finalLines.Remove(gap.Value.first);
                    finalLines.Remove(gap.Value.second);
                    wallUnderBlock = new DWGLine(Line.CreateBound(gap.Value.start, gap.Value.end), gap.Value.first.ParentWidth);
                    finalLines.Add(wallUnderBlock);
                }

                block.PlacementPoint = wallUnderBlock.RevitLine.Project(center).XYZPoint;
                block.ParentWidth = wallUnderBlock.ParentWidth;
                blocksFound.Add(block);
            }

            return (finalLines, blocksFound);
        }

        /// <summary>
        /// Two collinear lines of one width whose nearest ends lie on either side of the point, no
        /// farther apart than maximumGap: the line from the far end of one to the far end of the
        /// other bridges them.
        /// </summary>
        private static (DWGLine first, DWGLine second, XYZ start, XYZ end)? FindGapAround(IList<DWGLine> lines, XYZ point,
            double parallelTolerance, double reach, double maximumGap)
        {
            foreach (var first in lines)
            {
                var axis = Line.CreateUnbound(first.RevitLine.GetEndPoint(0), first.RevitLine.Direction);
                if (axis.Project(point).Distance >= reach)
                {
                    continue;
                }
                foreach (var second in lines.Where(l => l != first && Math.Abs(l.ParentWidth - first.ParentWidth) < 1e-6))
                {
                    if (!HelixUtilities.AreParallel(first.RevitLine.Direction, second.RevitLine.Direction, parallelTolerance)
                        || axis.Project(second.RevitLine.GetEndPoint(0)).Distance >= reach)
                    {
                        continue;
                    }
                    var ends = new[] { first.RevitLine.GetEndPoint(0), first.RevitLine.GetEndPoint(1), second.RevitLine.GetEndPoint(0), second.RevitLine.GetEndPoint(1) }
                        .OrderBy(p => (p - point).DotProduct(first.RevitLine.Direction)).ToList();
                    double Along(XYZ p) => (p - point).DotProduct(first.RevitLine.Direction);
                    // the two inner ends face each other across the point
                    if (Along(ends[1]) <= 0 && Along(ends[2]) >= 0 && ends[1].DistanceTo(ends[2]) <= maximumGap)
                    {
                        return (first, second, ends[0], ends[3]);
                    }
                }
            }
            return null;
        }
    }
}
