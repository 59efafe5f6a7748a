using Newtonsoft.Json;

namespace Device.Dialpad.Client
{
    /// <summary>
    /// DTO (Data Transfer Object) for the result of a stats generation.
    /// </summary>
    public class StatsResultDto
    {
        private string downloadUrl;

        private string fileType;

        private string status;

        /// <summary>
        /// The URL to download the stats report.
        /// </summary>
        [JsonProperty("download_url")]
        public string DownloadUrl
        {
            get
            {
                return downloadUrl;
            }
            set
            {
                downloadUrl = value;
            }
        }

        /// <summary>
        /// The file type of the stats report.
        /// </summary>
        [JsonProperty("file_type")]
        public string FileType
        {
            get
            {
                return fileType;
            }
            set
            {
                fileType = value;
            }
        }

        /// <summary>
        /// The status of the stats request.
        /// </summary>
        [JsonProperty("status")]
        public string Status
        {
            get
            {
                return status;
            }
            set
            {
                status = value;
            }
        }

        public StatsResultDto()
        {
        }
    }
}
