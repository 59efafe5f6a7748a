/*
 * Response body from which only the call_id string is read.
 */
using Newtonsoft.Json;

namespace Device.DialPad.Client.DTO
{
    public class MakeCallResponseDto
    {
        [JsonProperty("call_id")]
        public string CallId { get; set; }
    }
}
