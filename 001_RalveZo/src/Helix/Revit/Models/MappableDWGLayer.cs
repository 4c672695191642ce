/*
 * Holds JSON-bound settings that map one DWG layer to a Revit category, system, size and family
 * type. Newtonsoft builds instances through the private constructor, so the property initializers
 * supply defaults for keys absent from the JSON; code elsewhere uses the public constructor with a
 * name and category. GetSelectedFamilyTypeUniqueId returns either the single stored id or a
 * width-based choice from the mapper set.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace RalveZo.Helix.Revit.Models
{
    public class MappableDWGLayer
    {
        [JsonProperty("layerName")]
        public string LayerName { get; set; }
        [JsonProperty("selectedParameterSettings")]
        public List<ParameterSetting> SelectedParameterSettings { get; set; }
        [JsonProperty("selectedCategory")]
        public int SelectedCategory { get; set; } = 0;
        [JsonProperty("selectedSystem")]
        public int SelectedSystem { get; set; } = 0;
        [JsonProperty("selectedWidth")]
        public double SelectedWidth { get; set; } = 0;
        [JsonProperty("selectedHeight")]
        public double SelectedHeight { get; set; } = 0;
        /// <summary>
        /// The default is 2 inches, converted to feet through HelixUtilities.InchesToFeet.
        /// </summary>
        [JsonProperty("minimumJunctureWidth")]
        public double MinimumJunctureWidth { get; set; } = HelixUtilities.InchesToFeet(2);
        [JsonProperty("maximumJunctureWidth")]
        public double MaximumJunctureWidth { get; set; } = 2;
        [JsonProperty("findCenterLine")]
        public bool FindCenterLine { get; set; }
        [JsonProperty("selectFamilyTypeMode")]
        public RalveZo.Helix.Revit.UI.Helpers.Enum.FamilyTypeSelectionMode SelectFamilyTypeMode { get; set; }
        /// <summary>
        /// Serialized under this PascalCase key, unlike its camelCase siblings.
        /// </summary>
        [JsonProperty("SelectedFamilyTypeUniqueId")]
        public string SelectedFamilyTypeUniqueId { get; set; }
        [JsonProperty("familyTypeMapperSet")]
        public HelixMapperSet FamilyTypeMapperSet { get; set; }

        [JsonConstructor]
        private MappableDWGLayer() { }

        public MappableDWGLayer(string layerName, int selectedCategory)
        {
            this.LayerName = layerName;
            this.SelectedCategory = selectedCategory;
        }

        public string GetSelectedFamilyTypeUniqueId(double width)
        {
            // Any mode other than SingleFamilyTypeSelection goes to the mapper set, which must
            // then be non-null or the call throws.
            if(this.SelectFamilyTypeMode == UI.Helpers.Enum.FamilyTypeSelectionMode.SingleFamilyTypeSelection)
            {
                return this.SelectedFamilyTypeUniqueId;
            }
            else
            {
                return this.FamilyTypeMapperSet.FindClosestFamilyTypeIDMapperBasedOnWidth(width);
            }
        }
    }
}
