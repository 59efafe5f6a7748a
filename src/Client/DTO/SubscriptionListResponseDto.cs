/*
 * Wrapper whose items array holds the listed subscriptions.
 */
using Newtonsoft.Json;

namespace Device.DialPad.Client.DTO
{
    public class SubscriptionListResponseDto
    {
        [JsonProperty("items")]
        public SubscriptionDto[] Items { get; set; }
    }
}
