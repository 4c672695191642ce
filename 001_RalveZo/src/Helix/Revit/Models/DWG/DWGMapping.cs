/*
 * Holds the data for turning DWG layers and blocks into Revit elements. DWGMapping is a named,
 * JSON-serialised list of mapped layers. A DWGBlockLayer keeps its own copy of its blocks and
 * gives every block one shared list of parameter settings.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;
using Autodesk.Revit.DB;

namespace RalveZo.Helix.Revit.Models.DWG
{
    public class DWGMapping
    {
        [JsonProperty("mapName")] public string MapName { get; set; }

        [JsonProperty("layerMappings")] public IList<MappableDWGLayer> LayerMappings { get; set; } = new List<MappableDWGLayer>();
    }
    
    public class DWGBlock
    {
        public Outline BlockOutline { get; }

        public XYZ PlacementPoint { get; set; } = XYZ.Zero;

        public string ElementTypeToPlace { get; set; }

        public double RotationAngle { get; set; }

        public IList<ParameterSetting> ParameterSettings { get; set; }

        public double ParentWidth { get; set; }

        /// <summary>
        /// The width is taken from the outline only here, so a later ParentWidth assignment is not
        /// checked against BlockOutline.
        /// </summary>
        public DWGBlock(Outline blockOutline)
        {
            BlockOutline = blockOutline;
            ParentWidth = HelixUtilities.GetOutlineWidth(blockOutline);
        }
    }

    public class DWGBlockLayer
    {

        public MappableDWGLayer MappedLayer { get;  }

        public int Category => MappedLayer.SelectedCategory;

        private IList<DWGBlock> Blocks { get; }

        public DWGBlockLayer(MappableDWGLayer mappedLayer, IEnumerable<DWGBlock> blocks,
        IEnumerable<ParameterSetting> parameterSettings)
        {
            MappedLayer = mappedLayer;
            
            Blocks = blocks.ToList();

            // Materialised once, so every block holds the same list instance, and a change made
            // through one block shows in all blocks of this layer.
            var blockParams = parameterSettings.ToList();
            foreach (var block in Blocks)
            {
                block.ParameterSettings = blockParams;
            }
        }

        /// <summary>
        /// Returns a new list, so callers can't add or remove blocks on the layer; the DWGBlock
        /// objects themselves are still shared.
        /// </summary>
        public IEnumerable<DWGBlock> GetBlocks()
        {
            return new List<DWGBlock>(Blocks);
        }

    }
}
