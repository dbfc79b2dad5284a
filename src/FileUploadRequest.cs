/*
 * Body of a file upload request, serialized to three keys spelled like its fields, for example
 * {"channelNo":"c","filename":"a.txt","bytes":"b"}.
 */
using System;
using Newtonsoft.Json;
namespace Brariza.Cobp.SDK
{
    public class FileUploadRequest
    {
        private String channelNo;
        private String filename;
        /// <summary>
        /// The content travels in bytes as one string, so the whole file is held in memory as text
        /// while the request is built and serialized.
        /// </summary>
        private String bytes;

        [JsonProperty("channelNo")]
        public String ChannelNo
        {
            get
            {
                return channelNo;
            }

            set
            {
                channelNo = value;
            }
        }

        [JsonProperty("filename")]
        public String Filename
        {
            get
            {
                return filename;
            }

            set
            {
                filename = value;
            }
        }

        [JsonProperty("bytes")]
        public string Bytes
        {
            get
            {
                return bytes;
            }

            set
            {
                bytes = value;
            }
        }
    }
}
