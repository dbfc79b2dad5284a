/*
 * Builds the common head sent with each request. The public properties wrap private fields, and
 * their JsonProperty attributes decide each JSON key and whether a null is written. Under default
 * settings nine properties have no null handling and are always written, as null when unset; the
 * other twelve use NullValueHandling.Ignore and are left out of the JSON until given a value.
 * TransferRequestHead extends this class, so the same rules apply to its base part.
 */
using System;
using Newtonsoft.Json;
namespace Brariza.Cobp.SDK
{
    public class SDKRequestHead
    {
        private String APP_Key;

        private String Rndm_Num;
        /// <summary>
        /// Reference fields start null anyway, so these explicit null initializers change nothing
        /// at runtime; they match exactly the fields whose properties use NullValueHandling.Ignore.
        /// </summary>
        private String APP_Token = null;
        private String Eqmt_ID_No = null;
        private String MAC_Adr;
        private String IP_Adr;

        private String APP_VNo = null;

        private String APP_Sgn = null;
        private String Txn_ModDsc;
        private String SDK_VNo;
        private String SDK_Sgn = null;
        private String API_VNo = null;
        private String PD_VNo = null;
        private String Sgn;
        private String Rqs_Jrnl_No = null;
        private String Rqs_Dt;
        private String Rqs_Tm;
        private String RcvPrt_AccNo = null;
        private String Pyr_AccNo = null;
        private String RcvPy_Amt = null;
        private String Mrch_ID = null;





        /// <summary>
        /// For example, with only appKey set to k, default settings write APP_Key as k and
        /// Rndm_Num, MAC_Adr, IP_Adr, Txn_ModDsc, SDK_VNo, Sgn, Rqs_Dt and Rqs_Tm as null, and none
        /// of the twelve optional keys.
        /// </summary>
        [JsonProperty("APP_Key")]
        public String appKey
        {
            get
            {
                return APP_Key;
            }

            set
            {
                APP_Key = value;
            }
        }

        [JsonProperty("Rndm_Num")]
        public String rndmNum
        {
            get
            {
                return Rndm_Num;
            }

            set
            {
                Rndm_Num = value;
            }
        }

        /// <summary>
        /// Only this optional property names its key; the other Ignore properties below give no
        /// PropertyName, so Newtonsoft uses the C# property name as the key, e.g. eqmtIdNo rather
        /// than Eqmt_ID_No.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore,PropertyName = "APP_Token")]
        public String appToken
        {
            get
            {
                return APP_Token;
            }

            set
            {
                APP_Token = value;
            }
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public String eqmtIdNo
        {
            get
            {
                return Eqmt_ID_No;
            }

            set
            {
                Eqmt_ID_No = value;
            }
        }

        [JsonProperty("MAC_Adr")]
        public String macAdr
        {
            get
            {
                return MAC_Adr;
            }

            set
            {
                MAC_Adr = value;
            }
        }

        [JsonProperty("IP_Adr")]
        public String ipAdr
        {
            get
            {
                return IP_Adr;
            }

            set
            {
                IP_Adr = value;
            }
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public String appVNo
        {
            get
            {
                return APP_VNo;
            }

            set
            {
                APP_VNo = value;
            }
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public String appSgn
        {
            get
            {
                return APP_Sgn;
            }

            set
            {
                APP_Sgn = value;
            }
        }

        [JsonProperty("Txn_ModDsc")]
        public String txnModDsc
        {
            get
            {
                return Txn_ModDsc;
            }

            set
            {
                Txn_ModDsc = value;
            }
        }

        [JsonProperty("SDK_VNo")]
        public String sdkVNo
        {
            get
            {
                return SDK_VNo;
            }

            set
            {
                SDK_VNo = value;
            }
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public String sdkSgn
        {
            get
            {
                return SDK_Sgn;
            }

            set
            {
                SDK_Sgn = value;
            }
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public String apiVNo
        {
            get
            {
                return API_VNo;
            }

            set
            {
                API_VNo = value;
            }
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public String pdVNo
        {
            get
            {
                return PD_VNo;
            }

            set
            {
                PD_VNo = value;
            }
        }

        /// <summary>
        /// Nothing in this class computes or checks Sgn; it is written exactly as last set, or as
        /// null.
        /// </summary>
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

        /// <summary>
        /// Written under the key rqsJrnlNo, while CommonResponse and FileDownloadResponseHead read
        /// the key Rqs_Jrnl_No, so the same value appears under two spellings.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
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

        /// <summary>
        /// Date and time are two separate strings with no format check; their format is whatever
        /// the caller sets.
        /// </summary>
        [JsonProperty("Rqs_Dt")]
        public String rqsDt
        {
            get
            {
                return Rqs_Dt;
            }

            set
            {
                Rqs_Dt = value;
            }
        }

        [JsonProperty("Rqs_Tm")]
        public String rqsTm
        {
            get
            {
                return Rqs_Tm;
            }

            set
            {
                Rqs_Tm = value;
            }
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public String rcvPrtAccNo
        {
            get
            {
                return RcvPrt_AccNo;
            }

            set
            {
                RcvPrt_AccNo = value;
            }
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public String pyrAccNo
        {
            get
            {
                return Pyr_AccNo;
            }

            set
            {
                Pyr_AccNo = value;
            }
        }

        /// <summary>
        /// rcvPyAmt is a string, so an amount is sent exactly as the caller formatted it, with no
        /// rounding or parsing here.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public String rcvPyAmt
        {
            get
            {
                return RcvPy_Amt;
            }

            set
            {
                RcvPy_Amt = value;
            }
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public String mrchID
        {
            get
            {
                return Mrch_ID;
            }

            set
            {
                Mrch_ID = value;
            }
        }
    }
}
