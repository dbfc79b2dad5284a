/*
 * Holds the common reply fields of a call. Each public property is bound by a Newtonsoft
 * JsonProperty attribute to a JSON key spelled exactly like its backing field, so deserializing a
 * reply fills the private fields through the setters. The accessors are plain pass-throughs with
 * no checks, and any key missing from the JSON leaves its property null.
 */
using System;
using Newtonsoft.Json;
namespace Brariza.Cobp.SDK
{
    public class CommonResponse
    {
        /// <summary>
        /// The private fields carry no attribute, so Newtonsoft skips them and each key is bound
        /// only once, through its property, even though field and key share a spelling.
        /// </summary>
        private string Txn_Rsp_Cd_Dsc;
        private string Txn_Rsp_Inf;

        private string Sgn;

        private string Rqs_Jrnl_No;

        private string Rsp_Dt;

        private string Rsp_Tm;

        private string SYS_TX_STATUS;

        private string SYS_RESP_CODE;

        private string SYS_RESP_DESC;

        private string Sys_Evt_Trace_Id;

        /// <summary>
        /// For example, deserializing {"SYS_RESP_CODE":"X","Sgn":"s"} sets sysRespCode to X and sgn
        /// to s and leaves the other eight properties null.
        /// </summary>
        [JsonProperty("Txn_Rsp_Cd_Dsc")]
        public String txnRspCdDsc
        {
            get
            {
                return Txn_Rsp_Cd_Dsc;
            }

            set
            {
                Txn_Rsp_Cd_Dsc = value;
            }
        }

        [JsonProperty("Txn_Rsp_Inf")]
        public String txnRspInf
        {
            get
            {
                return Txn_Rsp_Inf;
            }

            set
            {
                Txn_Rsp_Inf = value;
            }
        }

        [JsonProperty("Sgn")]
        public String sgn
        {
            get
            {
                return Sgn;
            }

            set
            {
                Sgn = value;
            }
        }

        [JsonProperty("Rqs_Jrnl_No")]
        public String rqsJrnlNo
        {
            get
            {
                return Rqs_Jrnl_No;
            }

            set
            {
                Rqs_Jrnl_No = value;
            }
        }

        [JsonProperty("Rsp_Dt")]
        public String rspDt
        {
            get
            {
                return Rsp_Dt;
            }

            set
            {
                Rsp_Dt = value;
            }
        }

        [JsonProperty("Rsp_Tm")]
        public String rspTm
        {
            get
            {
                return Rsp_Tm;
            }

            set
            {
                Rsp_Tm = value;
            }
        }

        /// <summary>
        /// sysTxStatus, sysRespCode and sysRespDesc are all plain strings; nothing here parses or
        /// compares them, so telling success from failure is left to callers.
        /// </summary>
        [JsonProperty("SYS_TX_STATUS")]
        public String sysTxStatus
        {
            get
            {
                return SYS_TX_STATUS;
            }

            set
            {
                SYS_TX_STATUS = value;
            }
        }

        [JsonProperty("SYS_RESP_CODE")]
        public String sysRespCode
        {
            get
            {
                return SYS_RESP_CODE;
            }

            set
            {
                SYS_RESP_CODE = value;
            }
        }

        [JsonProperty("SYS_RESP_DESC")]
        public String sysRespDesc
        {
            get
            {
                return SYS_RESP_DESC;
            }

            set
            {
                SYS_RESP_DESC = value;
            }
        }

        [JsonProperty("Sys_Evt_Trace_Id")]
        public String sysEvtTraceId
        {
            get
            {
                return Sys_Evt_Trace_Id;
            }

            set
            {
                Sys_Evt_Trace_Id = value;
            }
        }
    }
}
