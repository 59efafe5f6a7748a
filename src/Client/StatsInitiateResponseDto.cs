/*
 * Holds the reply to a stats request, mapped from the snake_case JSON keys already_started and
 * request_id.
 */
using Newtonsoft.Json;

namespace Device.Dialpad.Client
{
    public class StatsInitiateResponseDto
    {
        private bool alreadyStarted;

        private string requestId;

        /// <summary>
        /// Set from already_started; it stays false when the key is absent, because bool defaults
        /// to false.
        /// </summary>
        [JsonProperty("already_started")]
        public bool AlreadyStarted
        {
            get
            {
                return alreadyStarted;
            }
            set
            {
                alreadyStarted = value;
            }
        }

        [JsonProperty("request_id")]
        public string RequestId
        {
            get
            {
                return requestId;
            }
            set
            {
                requestId = value;
            }
        }

        public StatsInitiateResponseDto()
        {
        }
    }
}
