using Newtonsoft.Json;

namespace Device.Dialpad.Client
{
    /**
     * <summary>
     * DTO (Data Transfer Object) for initiating a stats generation.
     * </summary>
     */
    public class StatsInitiateDto
    {
        private long daysAgoEnd;

        private long daysAgoStart;

        private string timezone;

        private string exportType;

        private bool isToday;

        private string statType;

        private string targetId;

        private string targetType;

        /// <summary>
        /// The end day (in days ago) of when the stats report data should be generated.
        /// </summary>
        [JsonProperty("days_ago_end")]
        public long DaysAgoEnd
        {
            get
            {
                return daysAgoEnd;
            }
            set
            {
                daysAgoEnd = value;
            }
        }

        /// <summary>
        /// The start day (in days ago) of when the stats report data should be generated.
        /// </summary>
        [JsonProperty("days_ago_start")]
        public long DaysAgoStart
        {
            get
            {
                return daysAgoStart;
            }
            set
            {
                daysAgoStart = value;
            }
        }

        /// <summary>
        /// The timezone to use when the stats report is generated.
        /// </summary>
        [JsonProperty("timezone")]
        public string Timezone
        {
            get
            {
                return timezone;
            }
            set
            {
                timezone = value;
            }
        }

        /// <summary>
        /// The type of file that will be generated.
        /// </summary>
        [JsonProperty("export_type")]
        public string ExportType
        {
            get
            {
                return exportType;
            }
            set
            {
                exportType = value;
            }
        }

        /// <summary>
        /// A boolean that indicates if the data should be gathered for the current day.
        /// </summary>
        [JsonProperty("is_today")]
        public bool IsToday
        {
            get
            {
                return isToday;
            }
            set
            {
                isToday = value;
            }
        }

        /// <summary>
        /// The type of statistics to generate.
        /// </summary>
        [JsonProperty("stat_type")]
        public string StatType
        {
            get
            {
                return statType;
            }
            set
            {
                statType = value;
            }
        }

        /// <summary>
        /// The ID for the target on which to generate stats.
        /// </summary>
        [JsonProperty("target_id")]
        public string TargetId
        {
            get
            {
                return targetId;
            }
            set
            {
                targetId = value;
            }
        }

        /// <summary>
        /// The type of the target for stats generation.
        /// </summary>
        [JsonProperty("target_type")]
        public string TargetType
        {
            get
            {
                return targetType;
            }
            set
            {
                targetType = value;
            }
        }

        public StatsInitiateDto()
        {
        }
    }
}
