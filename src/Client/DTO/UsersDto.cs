/*
 * Wraps a list response, whose users arrive under the JSON key items.
 */
using Newtonsoft.Json;

namespace Device.Dialpad.Client.DTO
{
    public class UsersDto
    {
        [JsonProperty("items")]
        public UserDto[] Users { get; set; }
    }
}
