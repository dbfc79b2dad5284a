/*
 * Carries the values of one call between steps as a single mutable object. Its public properties
 * wrap private fields and are bound by JsonProperty attributes to keys spelled like those fields,
 * so the whole context can be written to or read from JSON in one step. Setters take any value,
 * null included, without checks.
 */
using System;
using Newtonsoft.Json;
namespace Brariza.Cobp.SDK
{
    public class DataContext
    {
        /// <summary>
        /// Rndm_Num and Cntr_Key have no initializer, so they are null until set and serialize as
        /// null, while the string fields below start as empty strings.
        /// </summary>
        private String Rndm_Num;

        private String Cntr_Key;

        private String APP_Key="";
        private String APP_Token="";
        private String IP_Adr="";

        private String MAC_Adr = "";

        private String Txn_ModDsc="";
        private String URI="";

        private String Content_Type="";
        /// <summary>
        /// The message keys are spelled exactly as their fields, including reqClipherMsg beside
        /// respCipherMsg, so both spellings must be kept whenever these keys are read or written.
        /// </summary>
        private String reqPlainMsg = "";
        private String reqClipherMsg = "";
        private String respPlainMsg = "";
        private String respCipherMsg = "";

        /// <summary>
        /// status is a value type, so it is false until set and always appears in JSON as a
        /// boolean, never as null.
        /// </summary>
        private Boolean status;





        /// <summary>
        /// For example, deserializing {"Rndm_Num":"r","status":true} sets RndmNum to r and Status
        /// to true, leaves CntrKey null and leaves the initialized strings empty.
        /// </summary>
        [JsonProperty("Rndm_Num")]
        public String RndmNum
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

        [JsonProperty("Cntr_Key")]
        public String CntrKey
        {
            get
            {
                return Cntr_Key;
            }

            set
            {
                Cntr_Key = value;
            }
        }

        [JsonProperty("APP_Key")]
        public String APPKey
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

        [JsonProperty("APP_Token")]
        public string APPToken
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

        [JsonProperty("IP_Adr")]
        public string IPAdr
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

        [JsonProperty("MAC_Adr")]
        public string MACAdr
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

        [JsonProperty("Txn_ModDsc")]
        public string TxnModDsc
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

        /// <summary>
        /// The property is named uri in lower case, but the key it binds to is URI, set by the
        /// attribute.
        /// </summary>
        [JsonProperty("URI")]
        public string uri
        {
            get
            {
                return URI;
            }

            set
            {
                URI = value;
            }
        }

        [JsonProperty("Content_Type")]
        public string ContentType
        {
            get
            {
                return Content_Type;
            }

            set
            {
                Content_Type = value;
            }
        }

        [JsonProperty("reqPlainMsg")]
        public string ReqPlainMsg
        {
            get
            {
                return reqPlainMsg;
            }

            set
            {
                reqPlainMsg = value;
            }
        }

        [JsonProperty("reqClipherMsg")]
        public string ReqClipherMsg
        {
            get
            {
                return reqClipherMsg;
            }

            set
            {
                reqClipherMsg = value;
            }
        }

        [JsonProperty("respPlainMsg")]
        public string RespPlainMsg
        {
            get
            {
                return respPlainMsg;
            }

            set
            {
                respPlainMsg = value;
            }
        }

        [JsonProperty("respCipherMsg")]
        public string RespCipherMsg
        {
            get
            {
                return respCipherMsg;
            }

            set
            {
                respCipherMsg = value;
            }
        }

        [JsonProperty("status")]
        public bool Status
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



    }
}
