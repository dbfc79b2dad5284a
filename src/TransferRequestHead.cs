/*
 * Extends the common request head with fields named for file transfer: file details, slice values,
 * a block index and count, a session id and a file id. None of its own properties carries a
 * JsonProperty attribute, so when serialized they appear under their C# names, such as BlOCKNUMS
 * and SessionID, beside the base class keys, and none is left out when null.
 */
using System;
using Newtonsoft.Json;

namespace Brariza.Cobp.SDK
{
    public class TransferRequestHead : SDKRequestHead
    {
        private String File_Name ;
        private String File_Type ;
        private String File_MD5 ;
        /// <summary>
        /// File_Size and Block_Size are strings while the two block counters are Int32, so sizes
        /// must be turned into text and the counters can never be null.
        /// </summary>
        private String File_Size ;
        private String File_Request_Type ;
        private String File_Option ;
        private String File_Enc ;
        private String Slice_ID;
        private String Slice_Enc_MD5;
        /// <summary>
        /// BLOCK_INDEX starts at 1 and BlOCK_NUMS at 0, so a fresh head reports an index above its
        /// count until BlOCKNUMS is set.
        /// </summary>
        private Int32 BLOCK_INDEX ;
        private Int32 BlOCK_NUMS;
        private String Session_ID;
        private String File_ID;
        /// <summary>
        /// Block_Size is the only string field the constructor leaves unassigned, so it stays null
        /// and is written as null unless BlockSize is set.
        /// </summary>
        private String Block_Size;
        public Int32 BlOCKNUMS
        {
            get
            {
                return BlOCK_NUMS;
            }

            set
            {
                BlOCK_NUMS = value;
            }
        }

        public Int32 BLOCKINDEX
        {
            get
            {
                return BLOCK_INDEX;
            }

            set
            {
                BLOCK_INDEX = value;
            }
        }

        public String SessionID
        {
            get
            {
                return Session_ID;
            }

            set
            {
                Session_ID = value;
            }
        }

        public String FileID
        {
            get
            {
                return File_ID;
            }

            set
            {
                File_ID = value;
            }
        }

        public String FileName
        {
            get
            {
                return File_Name;
            }

            set
            {
                File_Name = value;
            }
        }

        public String FileType
        {
            get
            {
                return File_Type;
            }

            set
            {
                File_Type = value;
            }
        }

        public String FileMD5
        {
            get
            {
                return File_MD5;
            }

            set
            {
                File_MD5 = value;
            }
        }

        public String FileSize
        {
            get
            {
                return File_Size;
            }

            set
            {
                File_Size = value;
            }
        }

        public String FileRequestType
        {
            get
            {
                return File_Request_Type;
            }

            set
            {
                File_Request_Type = value;
            }
        }

        public String FileOption
        {
            get
            {
                return File_Option;
            }

            set
            {
                File_Option = value;
            }
        }

        public String FileEnc
        {
            get
            {
                return File_Enc;
            }

            set
            {
                File_Enc = value;
            }
        }

        public String SliceID
        {
            get
            {
                return Slice_ID;
            }

            set
            {
                Slice_ID = value;
            }
        }

        public String SliceEncMD5
        {
            get
            {
                return Slice_Enc_MD5;
            }

            set
            {
                Slice_Enc_MD5 = value;
            }
        }

        public string BlockSize
        {
            get
            {
                return Block_Size;
            }

            set
            {
                Block_Size = value;
            }
        }

        /// <summary>
        /// The base SDKRequestHead initializers run first, so the twelve optional base properties
        /// are still null here and are still left out of the JSON.
        /// </summary>
        public TransferRequestHead() {
            // Each string field gets a fixed literal, so an instance sent without calling the
            // setters carries those texts rather than nulls; note that FileRequestType starts as
            // Request_Type.
            File_Name = "File_Name";
            File_Type = "File_Type";
            File_MD5 = "File_MD5";
            File_Size = "File_Size";
            File_Request_Type = "Request_Type";
            File_Option = "File_Option";
            File_Enc = "File_Enc";
            Slice_ID = "Slice_ID";
            Slice_Enc_MD5 = "Slice_Enc_MD5";
            BLOCK_INDEX = 1;
            BlOCK_NUMS = 0;
            Session_ID = "Session_Id";
            File_ID = "File_Id";
        }
    }
}
