/*
 * Head part of a download reply, bound to the keys Rqs_Jrnl_No, Rsp_Dt and Rsp_Tm, which are the
 * same keys CommonResponse uses for its own properties of those names.
 */
using Newtonsoft.Json;
using System;

namespace Brariza.Cobp.SDK
{
    public class FileDownloadResponseHead
    {
        private String rqsJrnlNo;
        /// <summary>
        /// Date and time arrive as two separate strings and are not parsed here; combining or
        /// checking them is left to callers.
        /// </summary>
        private String rspDt;
        private String rspTm;
        [JsonProperty("Rqs_Jrnl_No")]
        public String RqsJrnlNo
        {
            get
            {
                return rqsJrnlNo;
            }

            set
            {
                rqsJrnlNo = value;
            }
        }
        [JsonProperty("Rsp_Dt")]
        public String RspDt
        {
            get
            {
                return rspDt;
            }

            set
            {
                rspDt = value;
            }
        }
        [JsonProperty("Rsp_Tm")]
        public String RspTm
        {
            get
            {
                return rspTm;
            }

            set
            {
                rspTm = value;
            }
        }
    }
}
