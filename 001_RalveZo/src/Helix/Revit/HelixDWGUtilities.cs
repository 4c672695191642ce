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
        /// The import's geometry in model coordinates: the block instances by block name (Item1)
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

            foreach (var geometryObject in importGeometry.GetInstanceGeometry())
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

        public static (IList<DWGLine>, double) CreateLinesFromLayerGeometry(Document doc, IList<GeometryObject> layerGeometry, BuiltInCategory category,
            double parallelTolerance, MappableDWGLayer mappedLayer, Action<double, string> updateProgressBar)
        {
            throw new NotImplementedException();
        }

        public static (IList<DWGLine>, IList<DWGBlock>) CloseGapsWhereBlocksAreFound(IList<DWGLine> lines, DWGBlockLayer blockLayer,
            double parallelTolerance, double junctureSize)
        {
            throw new NotImplementedException();
        }
    }
}
