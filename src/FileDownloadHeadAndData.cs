/*
 * Top-level envelope of a file download reply. The key Head fills a FileDownloadResponseHead and
 * the key Data fills a FileDownloadResponse, which in turn nests the file body, so one deserialize
 * call builds all three levels.
 */
using Newtonsoft.Json;

namespace Brariza.Cobp.SDK
{
    public class FileDownloadHeadAndData
    {
        private FileDownloadResponseHead head;
        private FileDownloadResponse data;
        [JsonProperty("Head")]
        public FileDownloadResponseHead Head
        {
            get
            {
                return head;
            }

            set
            {
                head = value;
            }
        }
        [JsonProperty("Data")]
        public FileDownloadResponse Data
        {
            get
            {
                return data;
            }

            set
            {
                data = value;
            }
        }
    }
}
