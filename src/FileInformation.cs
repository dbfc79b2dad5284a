/*
 * Holds the state of one file transfer in memory. The constructor records where the file is and
 * what it is, and later steps fill in the key fields, codes, session id, file id and a queue of
 * integers through the setters. No member carries a JSON attribute, so this object is passed
 * between steps rather than written to the wire.
 */
using System;
using System.Collections.Generic;

namespace Brariza.Cobp.SDK
{
    public class FileInformation
    {
        private String filePath;
        private String fileName;
        private String fileType;
        private String fileMD5;
        /// <summary>
        /// fileSize is an Int64, so sizes above Int32.MaxValue (2,147,483,647) fit here;
        /// TransferRequestHead keeps FileSize as a string, so a value carried over needs
        /// converting, e.g. 3000000000 becomes "3000000000".
        /// </summary>
        private Int64 fileSize;
        private String randomKey;
        private String cntrKey;
        private String syncKey;
        /// <summary>
        /// blockSize and every field not set by the constructor keep their defaults, 0 for
        /// blockSize and null for the strings, until a later step assigns them.
        /// </summary>
        private Int32 blockSize;
        private String fileEnc;
        private String authCode;
        private String token;
        private String fileOriTraceId;
        /// <summary>
        /// uploadQueue is null until a Queue&lt;int&gt; is assigned through UploadQueue, so Enqueue
        /// or Dequeue before then throws NullReferenceException; the getter returns the same
        /// instance, so changes made through it are seen by every holder.
        /// </summary>
        private Queue<Int32> uploadQueue;

        private String currentSessionId;

        private String fileId;


        /// <summary>
        /// Arguments are stored as given with no null or range checks; a negative fileSize, for
        /// example, is kept as is.
        /// </summary>
        public FileInformation(String filePath, String fileName, String fileType, String fileMD5, Int64 fileSize) { 
           FilePath= filePath;
            FileName = fileName;
            FileType = fileType;
            FileMD5 = fileMD5;
            FileSize = fileSize;
        }

        public string CurrentSessionId
        {
            get
            {
                return currentSessionId;
            }

            set
            {
                currentSessionId = value;
            }
        }

        public String AuthCode
        {
            get
            {
                return authCode;
            }

            set
            {
                authCode = value;
            }
        }

        public String RandomKey
        {
            get
            {
                return randomKey;
            }

            set
            {
                randomKey = value;
            }
        }

        public String CntrKey
        {
            get
            {
                return cntrKey;
            }

            set
            {
                cntrKey = value;
            }
        }

        public String SyncKey
        {
            get
            {
                return syncKey;
            }

            set
            {
                syncKey = value;
            }
        }

        public Int32 BlockSize
        {
            get
            {
                return blockSize;
            }

            set
            {
                blockSize = value;
            }
        }

        public String FileEnc
        {
            get
            {
                return fileEnc;
            }

            set
            {
                fileEnc = value;
            }
        }

        public String FileId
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

        public String FileName
        {
            get
            {
                return fileName;
            }

            set
            {
                fileName = value;
            }
        }

        public String FileType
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

        public String FileMD5
        {
            get
            {
                return fileMD5;
            }

            set
            {
                fileMD5 = value;
            }
        }

        public Int64 FileSize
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

        public Queue<int> UploadQueue
        {
            get
            {
                return uploadQueue;
            }

            set
            {
                uploadQueue = value;
            }
        }

        public String FileOriTraceId
        {
            get
            {
                return fileOriTraceId;
            }

            set
            {
                fileOriTraceId = value;
            }
        }

        public String Token
        {
            get
            {
                return token;
            }

            set
            {
                token = value;
            }
        }

        public String FilePath
        {
            get
            {
                return filePath;
            }

            set
            {
                filePath = value;
            }
        }
    }
}
