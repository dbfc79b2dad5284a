/*
 * Innermost level of a download reply, describing one stored file and carrying its content; each
 * property binds to a JSON key spelled like its backing field.
 */
using Newtonsoft.Json;
using System;

namespace Brariza.Cobp.SDK
{
    public class FileDownloadResponseBody
    {
        private String fileId;
      

        private String uploadTime;
        

        private String originalFilename;
       

        /// <summary>
        /// fileSize is a string, not a number, so any size arithmetic needs a parse by the caller.
        /// </summary>
        private String fileSize;
        

        /// <summary>
        /// The file content is held as a single string, so once the reply is deserialized the whole
        /// content sits in memory with the rest of the reply.
        /// </summary>
        private String fileBytes;

        [JsonProperty("fileId")]
        public string FileId
        {
            get
            {
                return fileId;
            }

            set
            {
                fileId = value;
            }
        }

        [JsonProperty("uploadTime")]
        public string UploadTime
        {
            get
            {
                return uploadTime;
            }

            set
            {
                uploadTime = value;
            }
        }

        [JsonProperty("originalFilename")]
        public string OriginalFilename
        {
            get
            {
                return originalFilename;
            }

            set
            {
                originalFilename = value;
            }
        }
        [JsonProperty("fileSize")]
        public string FileSize
        {
            get
            {
                return fileSize;
            }

            set
            {
                fileSize = value;
            }
        }

        [JsonProperty("fileBytes")]
        public string FileBytes
        {
            get
            {
                return fileBytes;
            }

            set
            {
                fileBytes = value;
            }
        }
    }
}
