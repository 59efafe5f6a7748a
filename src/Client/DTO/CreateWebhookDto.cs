/*
 * Request body whose hook URL is a plain string, unlike WebhookDto's Uri.
 */
using Newtonsoft.Json;

namespace Device.DialPad.Client.DTO
{
    public class CreateWebhookDto
    {
        [JsonProperty("hook_url")]
        public string HookUrl { get; set; }
    }
}
