/*
 * Webhook as read from JSON, its URL parsed into a Uri and its signing settings nested in
 * SignatureDto.
 */
using System;
using Newtonsoft.Json;

namespace Device.DialPad.Client.DTO
{
    public class WebhookDto
    {
        [JsonProperty("hook_url")]
        public Uri HookUrl { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("signature")]
        public SignatureDto Signature { get; set; }
    }
}
