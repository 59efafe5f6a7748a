/*
 * Signature settings nested in a webhook: algorithm name, type and secret, all read as strings.
 */
using Newtonsoft.Json;

namespace Device.DialPad.Client
{
    public class SignatureDto
    {
        [JsonProperty("algo")]
        public string Algo { get; set; }
        [JsonProperty("type")]
        public string Type { get; set; }
        [JsonProperty("secret")]
        public string Secret { get; set; }
    }
}
