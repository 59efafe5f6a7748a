/*
 * Holds the JSON shape of a call-log response: a top-level call_logs array whose elements
 * Newtonsoft.Json maps field by field onto the nested record type, using the property names shown.
 */
using System;
using Newtonsoft.Json;

namespace Device.Dialpad.Client.DTO
{
    public class CallLogsDto
    {
        [JsonProperty("call_logs")]
        public CallLogDto[] CallLogs { get; set; }

        public class CallLogDto
        {
            [JsonProperty("id")]
            public string Id { get; set; }

            [JsonProperty("call_type")]
            public string CallType { get; set; }

            [JsonProperty("caller_number")]
            public string CallerNumber { get; set; }

            [JsonProperty("caller_number_type")]
            public string CallerNumberType { get; set; }

            [JsonProperty("caller_name")]
            public string CallerName { get; set; }

            [JsonProperty("callee_number")]
            public string CalleeNumber { get; set; }

            [JsonProperty("callee_number_type")]
            public string CalleeNumberType { get; set; }

            [JsonProperty("callee_name")]
            public string CalleeName { get; set; }

            [JsonProperty("direction")]
            public string Direction { get; set; }

            /// <summary>
            /// Neither this nor DateTime below is nullable. If their keys are missing from the
            /// JSON, this stays 0 and DateTime stays DateTimeOffset.MinValue, while missing string
            /// fields stay null.
            /// </summary>
            [JsonProperty("duration")]
            public long Duration { get; set; }

            [JsonProperty("result")]
            public string Result { get; set; }

            [JsonProperty("date_time")]
            public DateTimeOffset DateTime { get; set; }
        }
    }
}
