/*
 * Wraps a JSON items array of device records.
 */
using Device.Dialpad.Client;
using Newtonsoft.Json;

namespace Device.Dialpad.Client.DTO
{
    public class UserDevicesDto
    {
        [JsonProperty("items")]
        public UserDeviceDto[] Items { get; set; }
    }
}
