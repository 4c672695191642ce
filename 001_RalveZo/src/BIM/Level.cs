using Newtonsoft.Json;

namespace RalveZo.BIM
{
    /// <summary>
    /// Elevation is stored in feet, as the summary says.
    /// </summary>
    public class Level : ComponentElement
    {
        /// <summary>
        /// Top of the Level is Total elavation in float feet
        /// </summary>
        [JsonProperty(PropertyName = "elevation")]
        public double Elevation { get; set; }
    }
}
