/*
 * Middle level of a download reply. retCode and retMsg report the outcome, and the key data,
 * lower-case here unlike the envelope's Data, nests a FileDownloadResponseBody.
 */
using System;
using Newtonsoft.Json;

namespace Brariza.Cobp.SDK
{
    public class FileDownloadResponse
    {
        private String retCode;
        /// <summary>
        /// data stays null when the reply leaves out that key, for example when only retCode and
        /// retMsg arrive, so callers must check it before reading any file field.
        /// </summary>
        private FileDownloadResponseBody data;
        private String retMsg;

        [JsonProperty("retCode")]
        public string RetCode
        {
            get
            {
                return retCode;
            }

            set
            {
                retCode = value;
            }
        }

        [JsonProperty("retMsg")]
        public string RetMsg
        {
            get
            {
                return retMsg;
            }

            set
            {
                retMsg = value;
            }
        }


        [JsonProperty("data")]
        public FileDownloadResponseBody Data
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
