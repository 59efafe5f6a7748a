/*
 * Request body for placing a call; under Newtonsoft's default null handling, an unset field is
 * written as an explicit JSON null.
 */
using Newtonsoft.Json;

namespace Device.Dialpad.Client.DTO
{
    public class MakeCallDto
    {
        [JsonProperty("phone_number")]
        public string PhoneNumber { get; set; }

        [JsonProperty("user_id")]
        public string UserId { get; set; }

        [JsonProperty("device_id")]
        public string DeviceId { get; set; }
    }
}
