/*
 * JSON shape for a customer exchanged with the subscription service: id, email and name.
 */
using Newtonsoft.Json;

namespace Helix.Hub
{
    public class CustomerData
    {
        [JsonProperty("customer_id")]

        public string Id { get; set; }

        [JsonProperty("email")]

        public string Email { get; set; }

        [JsonProperty("name")]

        public string Name { get; set; } 
    }
}
