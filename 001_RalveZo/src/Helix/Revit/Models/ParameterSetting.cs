/*
 * Pairs a Revit parameter id with a value of any JSON type, under camelCase keys.
 */
using Newtonsoft.Json;

namespace RalveZo.Helix.Revit.Models
{
    [JsonObject]
    public class ParameterSetting
    {
        [JsonProperty("parameterId")]
        public int Id { get; set; }

        [JsonProperty("parameterValue")]
        public object Value { get; set; }
    }
}
