/*
 * Describes one user record as the service returns it, with each property bound to a JSON key
 * through its JsonProperty attribute, so Newtonsoft.Json maps the snake_case keys onto these
 * properties whatever the C# names are.
 */
using System;
using Newtonsoft.Json;

namespace Device.Dialpad.Client.DTO
{
    public class UserDto
    {
        /// <summary>
        /// Array properties stay null, not empty, when the key is absent from the response.
        /// </summary>
        [JsonProperty("admin_office_ids")]
        public string[] AdminOfficeIds { get; set; }

        [JsonProperty("company_id")]
        public string CompanyId { get; set; }

        [JsonProperty("country")]
        public string Country { get; set; }

        /// <summary>
        /// Dates and flags are value types: a missing key leaves DateTimeOffset.MinValue or false,
        /// which cannot be told apart from a real value, and an explicit JSON null for them fails
        /// deserialization.
        /// </summary>
        [JsonProperty("date_active")]
        public DateTimeOffset DateActive { get; set; }

        [JsonProperty("date_added")]
        public DateTimeOffset DateAdded { get; set; }

        [JsonProperty("date_first_login")]
        public DateTimeOffset DateFirstLogin { get; set; }

        [JsonProperty("do_not_disturb")]
        public bool DoNotDisturb { get; set; }

        [JsonProperty("emails")]
        public string[] Emails { get; set; }

        [JsonProperty("first_name")]
        public string FirstName { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Newtonsoft.Json turns the JSON string into a Uri, and a relative string gives a relative
        /// Uri.
        /// </summary>
        [JsonProperty("image_url")]
        public Uri ImageUrl { get; set; }

        [JsonProperty("is_admin")]
        public bool IsAdmin { get; set; }

        [JsonProperty("is_available")]
        public bool IsAvailable { get; set; }

        [JsonProperty("is_on_duty")]
        public bool IsOnDuty { get; set; }

        [JsonProperty("is_online")]
        public bool IsOnline { get; set; }

        [JsonProperty("is_super_admin")]
        public bool IsSuperAdmin { get; set; }

        [JsonProperty("language")]
        public string Language { get; set; }

        [JsonProperty("last_name")]
        public string LastName { get; set; }

        [JsonProperty("license")]
        public string License { get; set; }

        [JsonProperty("muted")]
        public bool Muted { get; set; }

        [JsonProperty("office_id")]
        public string OfficeId { get; set; }

        [JsonProperty("phone_numbers")]
        public string[] PhoneNumbers { get; set; }

        [JsonProperty("state")]
        public string State { get; set; }

        [JsonProperty("timezone")]
        public string Timezone { get; set; }
    }
}
