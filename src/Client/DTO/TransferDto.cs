/*
 * Transfer body with a state and two destination fields, a call id and a number, all plain
 * strings.
 */
using Newtonsoft.Json;

namespace Device.DialPad.Client.DTO
{
    public class TransferDto
    {
        [JsonProperty("transfer_state")]
        public string TransferState { get; set; }

        [JsonProperty("transfer_to_call_id")]
        public string TransferToCallId { get; set; }

        [JsonProperty("transfer_to_number")]
        public string TransferToNumber { get; set; }
    }
}
