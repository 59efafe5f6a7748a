/*
 * One subscription as read from JSON, with its settings, its id and the full nested webhook rather
 * than a webhook id.
 */
using Newtonsoft.Json;

namespace Device.DialPad.Client.DTO
{
    public class SubscriptionDto
    {
        [JsonProperty("call_states")]
        public string[] CallStates { get; set; }

        [JsonProperty("enabled")]
        public bool Enabled { get; set; }

        [JsonProperty("group_calls_only")]
        public bool GroupCallsOnly { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("webhook")]
        public WebhookDto Webhook { get; set; }
    }
}
