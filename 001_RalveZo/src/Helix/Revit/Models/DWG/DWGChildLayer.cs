/*
 * Groups the DWG blocks that belong to one mapped layer, reports that layer's selected category,
 * and gives every block the same starting parameter settings when it is built.
 */
using System.Collections.Generic;
using System.Linq;

namespace RalveZo.Helix.Revit.Models.DWG
{
    public class DWGChildLayer
    {
        public MappableDWGLayer MappedLayer { get; }

        /// <summary>
        /// Read from the mapped layer on each access rather than stored, so it follows later
        /// changes to the layer's selection.
        /// </summary>
        public int Category
        {
            get
            {
                return MappedLayer.SelectedCategory;
            }
        }

        private IList<DWGBlock> Blocks { get; }

        public DWGChildLayer(MappableDWGLayer mappedLayer, IEnumerable<DWGBlock> blocks, IEnumerable<ParameterSetting> parameterSettings)
        {
            MappedLayer = mappedLayer;
            Blocks = blocks.ToList();
            // Materialized once so the settings sequence is enumerated a single time however many
            // blocks there are.
            var paramSettingsList = parameterSettings.ToList();
            // Set an initial batch of  param settings for the children
            foreach (var block in Blocks)
            {
                block.ParameterSettings = paramSettingsList;
            }
        }

        public IEnumerable<DWGBlock> GetBlocks()
        {
            // A new list on each call, so callers cannot change this layer's list; the block
            // objects themselves are shared, not copied.
            return new List<DWGBlock>(Blocks);
        }
    }
}
