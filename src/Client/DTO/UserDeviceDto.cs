/*
 * Maps one device record from JSON, where the creation and update times are value types and the
 * registration details are optional.
 */
using System;
using Newtonsoft.Json;

namespace Device.Dialpad.Client.DTO
{
    public class UserDeviceDto
    {
        [JsonProperty("date_created")]
        public DateTimeOffset DateCreated { get; set; }

        [JsonProperty("date_updated")]
        public DateTimeOffset DateUpdated { get; set; }

        [JsonProperty("display_name")]
        public string DisplayName { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("user_id")]
        public string UserId { get; set; }

        /// <summary>
        /// Ignore drops these two when they are null on write and skips a JSON null on read, so
        /// DateRegistered stays null rather than becoming MinValue.
        /// </summary>
        [JsonProperty("app_version", NullValueHandling = NullValueHandling.Ignore)]
        public string AppVersion { get; set; }

        [JsonProperty("date_registered", NullValueHandling = NullValueHandling.Ignore)]
        public DateTimeOffset? DateRegistered { get; set; }
    }
}
