/*
 * Request body for creating a subscription, written by Newtonsoft.Json under the snake_case names
 * in its attributes.
 */
using Newtonsoft.Json;

namespace Device.DialPad.Client.DTO
{
    public class CreateSubscriptionDto
    {
        [JsonProperty("target_type")]
        public string TargetType { get; set; }

        [JsonProperty("target_id")]
        public string TargetId { get; set; }

        [JsonProperty("group_calls_only")]
        public bool GroupCallsOnly { get; set; }

        [JsonProperty("call_states")]
        public string[] CallStates { get; set; }

        [JsonProperty("enabled")]
        public bool Enabled { get; set; }

        /// <summary>
        /// Carries the webhook only as an id string, whereas SubscriptionDto returns the whole
        /// nested webhook.
        /// </summary>
        [JsonProperty("webhook_id")]
        public string WebhookId { get; set; }
    }
}
