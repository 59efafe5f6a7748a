/*
 * Transfer reply with the call id plus number and state; its JSON names say transferred_ where
 * TransferDto says transfer_.
 */
using Newtonsoft.Json;

namespace Device.DialPad.Client.DTO
{
    public class TransferResponseDto
    {
        [JsonProperty("call_id")]
        public string CallId { get; set; }

        [JsonProperty("transferred_to_number")]
        public string TransferredToNumber { get; set; }
        
        [JsonProperty("transferred_to_state")]
        public string TransferredToState { get; set; }
    }
}
