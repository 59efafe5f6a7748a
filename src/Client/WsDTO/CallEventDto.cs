/*
 * Describes one call event received as JSON, with the call's parties held in Contact and Target
 * objects. Newtonsoft fills each property from the snake_case key named beside it.
 */
using System;
using Newtonsoft.Json;

namespace Device.Dialpad.Client.WsDTO
{
    public class CallEventDto
    {
        [JsonProperty("master_call_id")] public string MasterCallId { get; set; }
        /// <summary>
        /// Timestamps and values that may be absent or null are nullable. CallId and DateStarted
        /// are not, so a JSON null for either makes Newtonsoft throw during deserialization, while
        /// a missing key leaves 0.
        /// </summary>
        [JsonProperty("date_ended")] public long? DateEnded { get; set; }
        [JsonProperty("voicemail_recording_id")] public string VoiceMailRecordingId { get; set; }
        [JsonProperty("internal_number")] public string InternalNumber { get; set; }
        /// <summary>
        /// Duration is a double here, unlike the whole-number long used in the call-log records.
        /// </summary>
        [JsonProperty("duration")] public double? Duration { get; set; }
        [JsonProperty("mos_score")] public string MosScore { get; set; }
        /// <summary>
        /// Three properties share the Target shape: the entry point, the proxy and the call's own
        /// target. Each is null when its key is missing or null.
        /// </summary>
        [JsonProperty("entry_point_target")] public Target EntryPointTarget { get; set; }
        [JsonProperty("proxy_target")] public Target ProxyTarget { get; set; }
        [JsonProperty("call_dispositions")] public string CallDispositions { get; set; }
        [JsonProperty("entry_point_call_id")] public string EntryPointCallId { get; set; }
        [JsonProperty("operator_call_id")] public string OperatorCallId { get; set; }
        [JsonProperty("call_id")] public long CallId { get; set; }
        [JsonProperty("state")] public string State { get; set; }
        [JsonProperty("csat_score")] public string CsatScore { get; set; }
        [JsonProperty("date_started")] public long DateStarted { get; set; }
        [JsonProperty("transcription_text")] public string TranscriptionText { get; set; }
        [JsonProperty("direction")] public string Direction { get; set; }
        [JsonProperty("date_connected")] public long? DateConnected { get; set; }
        [JsonProperty("voicemail_link")] public string VoicemailLink { get; set; }
        [JsonProperty("is_transferred")] public bool IsTransferred { get; set; }
        [JsonProperty("was_recorded")] public bool WasRecorded { get; set; }
        [JsonProperty("date_rang")] public long? DateRang { get; set; }
        [JsonProperty("target")] public Target Target { get; set; }
        [JsonProperty("contact")] public Contact Contact { get; set; }
        [JsonProperty("group_id")] public string GroupId { get; set; }
        [JsonProperty("external_number")] public string ExternalNumber { get; set; }
    }

    /// <summary>
    /// Contact and Target carry the same five keys but are separate types, so one cannot be
    /// assigned to the other without copying.
    /// </summary>
    public class Contact
    {
        [JsonProperty("phone")] public string Phone { get; set; }
        [JsonProperty("type")] public string Type { get; set; }
        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("email")] public string Email { get; set; }
    }

    public class Target
    {
        [JsonProperty("phone")] public string Phone { get; set; }
        [JsonProperty("type")] public string Type { get; set; }
        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("email")] public string Email { get; set; }
    }
}
