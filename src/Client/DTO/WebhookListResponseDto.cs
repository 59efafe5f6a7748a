/*
 * Wrapper whose items array holds the listed webhooks.
 */
using Newtonsoft.Json;

namespace Device.DialPad.Client.DTO
{
    public class WebhookListResponseDto
    {
        [JsonProperty("items")]
        public WebhookDto[] Items { get; set; }
    }
}
