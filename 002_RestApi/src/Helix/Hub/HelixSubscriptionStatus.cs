/*
 * Status and trial end of a customer's subscription, serialized with snake_case names; both empty
 * means no trialing or active subscription was found.
 */
using Newtonsoft.Json;

namespace Helix.Hub
{
    public class HelixSubscriptionStatus
    {
        [JsonProperty("status")]
        public string Status { get; set; }
        [JsonProperty("trial_end")]
        public string TrialEnd { get; set; }

        public HelixSubscriptionStatus(string status, string trialEnd)
        {
            Status = status;
            TrialEnd = trialEnd;
        }
    }
}
