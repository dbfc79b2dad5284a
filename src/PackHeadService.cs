/*
 * Fills request heads with the SDK's fixed and per-call fields. Each method starts from a head
 * object and copies what the caller supplied. It then sets the app key, a fresh 16-character
 * random number, the token, the local IP, the mode, the SDK version and the current date and time.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Brariza.Cobp.SDK
{
    /// <summary>
    /// 为bean生成公共域
    /// </summary>
    public class PackHeadService
    {
        private static readonly ILog log = LogManager.GetLogger("PackHeadService");

        /// <summary>
        /// 打包头根据bean
        /// </summary>
        /// <param name="productID"></param>
        /// <param name="bean"> </param>
        /// <param name="token"></param>
        /// <returns></returns>
        public static SDKRequestHead packReqHeadByBean(string productID, AbstractBussinessBean bean, String token)
        {

            SDKRequestHead head = null;
            // A null bean gets a blank head; otherwise the head from getRequestHead is filled in
            // and returned.
            if (bean == null)
            {
                head = new SDKRequestHead();
            }
            else
            {
                head = bean.getRequestHead();
            }

            head.appKey = ConfigFile.APP_KEY;
            head.rndmNum = StrUtil.CreateRandCdkeys(16);
            // With no token passed, the entry under "token" in the key store's DicMap is used; a
            // missing map or entry leaves appToken null.
            if (token == null)
            {
                Dictionary<string, string> dicMap = KeyStoreFactory.getInstance().DicMap;
                head.appToken = dicMap == null || !dicMap.ContainsKey("token") ? null : dicMap["token"];

            }
            else
            {
                head.appToken = token;
            }

            head.macAdr = LocalAddressUtil.GetNetworkAdpaterID();
            head.ipAdr = LocalAddressUtil.GetLocalIP();
            head.txnModDsc = VersionFlag.TXN_MODDSC;
            head.sdkVNo = VersionFlag.VERSION;
            head.rqsDt = DateTime.Now.ToString("yyyyMMdd");
            // Written as hours, minutes, seconds and milliseconds in nine digits, while both
            // JSON-based methods write six digits without milliseconds.
            head.rqsTm = DateTime.Now.ToString("HHmmssfff");
            
            return head;
        }

        /// <summary>
        /// 打包头根据json
        /// </summary>
        /// <param name="productID"></param>
        /// <param name="json"> </param>
        /// <param name="token"></param>
        /// <returns></returns>
        public static SDKRequestHead packReqHeadByJson(string productID, String json, String token)
        {

            // Starts from an empty head and copies up to seven optional fields from the incoming
            // head; fields absent there keep their defaults.
            SDKRequestHead head = new SDKRequestHead();
            Dictionary<String, Object> requestMap = JsonConvert.DeserializeObject<Dictionary<String, Object>>(json);
            JObject requestHead = null;
            if (requestMap.ContainsKey(Constants.TRAN_MESSAGE_HEAD_NAME))
            {
                // Nested objects come out of the untyped dictionary as JObject, so a head that is
                // a string, number or array makes this cast throw InvalidCastException.
                requestHead = (JObject)requestMap[Constants.TRAN_MESSAGE_HEAD_NAME];
            }
            if (requestHead != null)
            {
                if (requestHead.Property(Constants.API_VNo) != null)
                {
                    head.apiVNo = requestHead[Constants.API_VNo].ToString();
                }
                if (requestHead.Property(Constants.MAC_Adr) != null)
                {
                    head.macAdr = requestHead[Constants.MAC_Adr].ToString();
                }
                if (requestHead.Property(Constants.RcvPrt_AccNo) != null)
                {
                    head.rcvPrtAccNo = requestHead[Constants.RcvPrt_AccNo].ToString();
                }
                if (requestHead.Property(Constants.PD_VNo) != null)
                {
                    head.pdVNo = requestHead[Constants.PD_VNo].ToString();
                }
                if (requestHead.Property(Constants.Pyr_AccNo) != null)
                {
                    head.pyrAccNo = requestHead[Constants.Pyr_AccNo].ToString();
                }
                if (requestHead.Property(Constants.RcvPy_Amt) != null)
                {
                    head.rcvPyAmt = requestHead[Constants.RcvPy_Amt].ToString();
                }
                if (requestHead.Property(Constants.Rqs_Jrnl_No) != null)
                {
                    head.rqsJrnlNo = requestHead[Constants.Rqs_Jrnl_No].ToString();
                }
            }

            head.appKey = ConfigFile.APP_KEY;
            head.rndmNum = StrUtil.CreateRandCdkeys(16);
            // The token is used exactly as passed, with no key-store fallback as in
            // packReqHeadByBean, so null stays null.
            head.appToken = token;

            // A MAC address given in the head is kept.
            head.macAdr = head.macAdr ?? LocalAddressUtil.GetNetworkAdpaterID();
            head.ipAdr = LocalAddressUtil.GetLocalIP();
            head.txnModDsc = VersionFlag.TXN_MODDSC;
            head.sdkVNo = VersionFlag.VERSION;

            head.rqsDt = DateTime.Now.ToString("yyyyMMdd");
            head.rqsTm = DateTime.Now.ToString("HHmmss");
            return head;
        }

        /// <summary>
        /// C#文件上传报文头构建 和上面的区分开
        /// </summary>
        /// <param name="productID"></param>
        /// <param name="json"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public static TransferRequestHead packUploadReqHeadByJson(string productID, String json, String token)
        {

            // Unlike packReqHeadByJson, this also reads the merchant ID and "Slice_ID" fields and
            // always sets the MAC address to the local one.
            TransferRequestHead head = new TransferRequestHead();
            Dictionary<String, Object> requestMap = JsonConvert.DeserializeObject<Dictionary<String, Object>>(json);
            if (requestMap.Count != 0 && requestMap.ContainsKey(Constants.TRAN_MESSAGE_HEAD_NAME))
            {

                // The head value is turned back into JSON text and read again as string pairs, so
                // a nested object or array inside the head makes this deserialization throw.
                string requestHeadObj = requestMap[Constants.TRAN_MESSAGE_HEAD_NAME].ToString();
                Dictionary<String, String> requestHead = JsonConvert.DeserializeObject<Dictionary<String, String>>(requestHeadObj);
                if (requestHead != null)
                {
                    // A field the head leaves out stays null.
                    head.apiVNo = requestHead.ContainsKey(Constants.API_VNo) ? requestHead[Constants.API_VNo] : null;
                    head.mrchID = requestHead.ContainsKey(Constants.Mrch_ID) ? requestHead[Constants.Mrch_ID] : null;
                    head.rcvPrtAccNo = requestHead.ContainsKey(Constants.RcvPrt_AccNo) ? requestHead[Constants.RcvPrt_AccNo] : null;
                    head.pdVNo = requestHead.ContainsKey(Constants.PD_VNo) ? requestHead[Constants.PD_VNo] : null;
                    head.pyrAccNo = requestHead.ContainsKey(Constants.Pyr_AccNo) ? requestHead[Constants.Pyr_AccNo] : null;
                    head.rcvPyAmt = requestHead.ContainsKey(Constants.RcvPy_Amt) ? requestHead[Constants.RcvPy_Amt] : null;
                    head.rqsJrnlNo = requestHead.ContainsKey(Constants.Rqs_Jrnl_No) ? requestHead[Constants.Rqs_Jrnl_No] : null;
                    head.SliceID = requestHead.ContainsKey("Slice_ID") ? requestHead["Slice_ID"] : null;
                }
            }

            head.appKey = ConfigFile.APP_KEY;
            head.rndmNum = StrUtil.CreateRandCdkeys(16);
            head.appToken = token;

            head.macAdr = LocalAddressUtil.GetNetworkAdpaterID();
            head.ipAdr = LocalAddressUtil.GetLocalIP();
            head.txnModDsc = VersionFlag.TXN_MODDSC;
            head.sdkVNo = VersionFlag.VERSION;

            head.rqsDt = DateTime.Now.ToString("yyyyMMdd");
            head.rqsTm = DateTime.Now.ToString("HHmmss");
            return head;
        }

    }
}
