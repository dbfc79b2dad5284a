/*
 * Builds and reads the encrypted messages of a developer-authentication exchange, formats error
 * responses, and posts request bytes over HTTP or HTTPS. A request is made by RSA-signing a
 * SHA-256 hash of head fields and wrapping the head and fresh key material in a head/data JSON
 * object. That object is AES-encrypted with the caller's random key, and the random key is
 * RSA-encrypted with the configured public key. A reply goes through decryString, which decrypts
 * it, verifies its signature and replaces the token map in the KeyStoreFactory instance, the state
 * shared with other callers. decry adds a status taken from two head codes,
 * BussinessAdapterService picks a transport from the configured URL scheme, and
 * BuildErrorRespService reuses the head of an authentication reply when that reply parses.
 */
namespace Brariza.Cobp.SDK
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.IO;
    using System.Net;
    using System.Reflection;
    using System.Net.Security;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using Newtonsoft.Json;
    using log4net;

    /// <summary>
    /// 开发者认证报文的加密与解密
    /// </summary>
    public class ApproveDevService
    {
        private static ILog log = LogManager.GetLogger("ApproveDevService");

        /// <summary>
        /// 生成加密后的开发者认证请求报文
        /// </summary>
        /// <param name="head">
        ///            通讯报文头 
        /// </param>
        /// <param name="randomKey">
        ///            随机密钥 
        /// </param>
        /// <returns> 请求报文，JSON格式 </returns>
        public static byte[] encry(SDKRequestHead head, string randomKey)
        {
            // Returns the UTF-8 bytes of the JSON string built by encryString, so the bytes sent
            // are exactly that string.
            string msg = encryString(head, randomKey);
            byte[] resultByte = Encoding.UTF8.GetBytes(msg);
            return resultByte;
        }

        /// <summary>
        /// Returns a JSON object with two members: the AES ciphertext of the inner head/data JSON,
        /// and the Base64 of randomKey RSA-encrypted with the configured public key. The head
        /// passed in is changed: its sgn field is set before it is serialized.
        /// </summary>
        public static string encryString(SDKRequestHead head, string randomKey)
        {
            // Both 16-character values are generated fresh on each call and stay local. They are
            // sent Base64-encoded in the data part and, unlike createRandomWorkey, are not written
            // to the key store.
            byte[] encrypKey = Encoding.Default.GetBytes(StrUtil.nextString(16));
            byte[] signKey = Encoding.Default.GetBytes(StrUtil.CreateRandCdkeys(16));
            StringBuilder sb = new StringBuilder("{");

            // 对api凭证+随机数+mac地址+ip地址进行签名
            string msgToSign = head.appKey + head.rndmNum + head.macAdr + head.ipAdr;

            // 商户端生成签名
            SHA256 sha256 = new SHA256CryptoServiceProvider();
            // The hash covers the four fields joined with no separator, in the order appKey,
            // rndmNum, macAdr, ipAdr, and C# concatenation turns a null field into an empty
            // string. Changing that order changes what the receiver must recompute.
            byte[] signByte = sha256.ComputeHash(Encoding.UTF8.GetBytes(msgToSign));
            // RSASign receives the hash bytes, not the text. sgn must be set before the head is
            // serialized on the next lines, or the head JSON would go out unsigned.
            String merchantSign = RSAUtil.RSASign(signByte, ConfigFile.PRIVATE_KEY);
            head.sgn = merchantSign;

            String requestHeadJson = JsonConvert.SerializeObject(head);
            // 拼装的报文头和报文体
            String encodedEncrypKey = Convert.ToBase64String(encrypKey);
            // Throughout this file the boolean passed to appendField and appendStruct is true for
            // every member except the last one of each object; keep that pattern when adding
            // members.
            JsonUtil.appendField(sb, Constants.CNTRSGNWRKSCRTKEY, encodedEncrypKey, true);
            string encodedSignKey = Convert.ToBase64String(signKey);
            JsonUtil.appendField(sb, Constants.SYNCWRKSCRTKEY, encodedSignKey, false);
            // commonData is the finished data object holding the two Base64 keys. sb is then
            // restarted to build the outer object that nests the head JSON and this data object.
            String commonData = sb.ToString();
            sb = new StringBuilder("{");
            JsonUtil.appendStruct(
                sb, Constants.TRAN_MESSAGE_HEAD_NAME, requestHeadJson, true);
            JsonUtil.appendStruct(
                sb, Constants.TRAN_MESSAGE_DATA_NAME, commonData, false);
            // The combined head/data JSON is encoded by the encoding named in Constants and
            // AES-encrypted with randomKey. The receiver can only read it after recovering
            // randomKey from the RSA member appended next.
            byte[] buff = Encoding.GetEncoding(Constants.ENCODING_UTF8).GetBytes(sb.ToString());
            sb = new StringBuilder("{");
            string resultData = AESUtil.AesEncrypt(buff, randomKey);
            JsonUtil.appendField(sb,
                Constants.SCRT_TRAN_MESSAGE_DATA_NAME, resultData, true);

            // The configured public key is converted by RSAPublicKeyJava2DotNet before use.
            // randomKey is turned into bytes with Encoding.Default, so its byte form depends on
            // the system's default encoding for any non-ASCII character.
            byte[] encryptionMsg = RSAUtil.RSAEncrypt(
                RSAKeyConvert.RSAPublicKeyJava2DotNet(ConfigFile.PUBLIC_KEY),
                Encoding.Default.GetBytes(randomKey));
            JsonUtil.appendField(sb,
                Constants.SCRT_TRAN_MESSAGE_KEY_NAME,
                Convert.ToBase64String(encryptionMsg), false);
            return sb.ToString();
        }

        /// <summary>
        /// 创建随机工作秘钥
        /// </summary>
        public static void createRandomWorkey()
        {
            // Replaces CntrKey and SyncKey in the shared key-store instance with new random
            // 16-character values, for every user of that instance.
            KeyStoreFactory.getInstance().CntrKey = Encoding.Default.GetBytes(StrUtil.CreateRandCdkeys(16));
            KeyStoreFactory.getInstance().SyncKey = Encoding.Default.GetBytes(StrUtil.CreateRandCdkeys(16));
        }

        /// <summary>
        /// Decodes resp as UTF-8 and runs it through decryString, which verifies the reply, updates
        /// the key store or throws. It then parses the returned plaintext. The result map holds
        /// "status" (0 for success, 1 otherwise) and "respValue" (the decrypted JSON). Exceptions
        /// are not caught here.
        /// </summary>
        public static Dictionary<string, object> decry(byte[] resp, string randomKey)
        {
            int status = 0;
            Dictionary<string, object> map = new Dictionary<string, object>();
            string json = decryString(Encoding.UTF8.GetString(resp), randomKey);
            // Each member of the decrypted object must itself be a string-to-string object. A
            // nested object or array inside head or data makes this deserialization throw.
            Dictionary<string, Dictionary<string, string>> respMap =
                JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(json);
            Dictionary<string, string> respData = respMap[Constants.TRAN_MESSAGE_DATA_NAME];
            // A missing head or data member throws KeyNotFoundException, as does a missing code
            // key on the next lines.
            Dictionary<string, string> respHead = respMap[Constants.TRAN_MESSAGE_HEAD_NAME];
            // 采用通讯头部的【返回代码】+【返回代码描述】
            // 进行交易成功或失败的判断。请知悉

            String resultCode = respHead[Constants.Txn_Rsp_Cd_Dsc];
            String returnCode = respHead[Constants.SYS_RESP_CODE];
            // Success needs both codes to match: Txn_Rsp_Cd_Dsc equal to SUCC_CODE and
            // SYS_RESP_CODE equal to OAUTH_SUCC_COEE. If the first matches and the second does
            // not, status is still 1. Because Equals is called on the constant, a null code gives
            // false instead of throwing.
            if (Constants.SUCC_CODE.Equals(resultCode))
            {
                if (Constants.OAUTH_SUCC_COEE.Equals(returnCode))
                {
                    log.Info("开发者认证成功!");
                }
                else
                {
                    status = 1;
                    log.Info("开发者认证失败!");
                }
            }
            else
            {
                status = 1;
                log.Info("开发者认证失败!");
            }
            map.Add("status", status);
            map.Add("respValue", json);
            return map;
        }

        /// <summary>
        /// Steps run in this order: reject a plain reply, parse the outer object, decrypt body and
        /// signature, verify the signature over the decrypted text with the configured public key,
        /// and only then parse it and touch the key store. Both rejections throw SDKException with
        /// SDK0200011.
        /// </summary>
        public static string decryString(string resp, string randomKey)
        {
            // A plain reply carries no signature to check, so it is refused.
            if (!isClipertText(resp))
            {
                throw new SDKException(SDKExceptionEnums.GetEnumDescription(SDKEnum.SDK0200011));
            }
            Dictionary<string, string> jsonResp =
                JsonConvert.DeserializeObject<Dictionary<string, string>>(resp);

            string msg = jsonResp[Constants.SCRT_TRAN_MESSAGE_DATA_NAME];
            string signMsg = jsonResp[Constants.SCRT_TRAN_MESSAGE_SGN_NAME];
            // The body and the signature use different AES helpers. The body is Base64-decoded
            // here before AesDecryptThird, while the signature string goes to AesDecryptSec as it
            // is.
            byte[] decryptionBytes = AESUtil.AesDecryptThird(
                Convert.FromBase64String(msg), randomKey);
            string respMessage = Encoding.UTF8.GetString(decryptionBytes);
            byte[] signBytes = AESUtil.AesDecryptSec(signMsg, randomKey);

            bool signCheck = CheckSignUtil.SignCheck(respMessage, Encoding.UTF8.GetString(signBytes), RSAKeyConvert.RSAPublicKeyJava2DotNet(ConfigFile.PUBLIC_KEY), "UTF-8");
            // A failed check throws before any token is read, so the key store keeps its earlier
            // values.
            if (!signCheck)
            {
                throw new SDKException(SDKExceptionEnums.GetEnumDescription(SDKEnum.SDK0200011));
            }
            Dictionary<string, Dictionary<string, string>> respMap =
                JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(
                    respMessage);
            Dictionary<string, string> respData = respMap[Constants.TRAN_MESSAGE_DATA_NAME];
            Dictionary<string, string> respHead = respMap[Constants.TRAN_MESSAGE_HEAD_NAME];
            // Both the token key and the expiry key must exist in data, or indexing throws. The
            // expiry is stored only when it is non-null and non-empty; the token is always stored,
            // even when null.
            string token = respData[Constants.TOKEN_FIELD_NAME];
            string expirein = respData[Constants.TOKEN_EXPIREIN];
            // This map replaces the key store's DicMap as a whole. A value absent from this reply,
            // such as an empty expiry, is therefore dropped instead of kept from an earlier reply.
            Dictionary<string, string> dataMap = new Dictionary<string, string>();
            if (expirein != null && !"".Equals(expirein))
            {
                dataMap.Add("expirein", expirein);
            }

            dataMap.Add("token", token);
            // The returned keys are taken only when both are present. Each is Base64-decoded and
            // turned back into text with Encoding.Default, matching how the request keys were
            // encoded.
            if (respData.ContainsKey(Constants.CNTRSGNWRKSCRTKEY) && respData.ContainsKey(Constants.SYNCWRKSCRTKEY))
            {

                byte[] cntrKeyByte = Convert.FromBase64String(respData[Constants.CNTRSGNWRKSCRTKEY]);
                byte[] syncKeyByte = Convert.FromBase64String(respData[Constants.SYNCWRKSCRTKEY]);
                dataMap.Add("cntrKey", Encoding.Default.GetString(cntrKeyByte));
                dataMap.Add("syncKey", Encoding.Default.GetString(syncKeyByte));

            }

            // 刷新token

            KeyStoreFactory.getInstance().DicMap = dataMap;

            return respMessage;
        }

        /// <summary>
        /// Returns false when the text parses as a JSON object with the head member at top level,
        /// and true in every other case. Text that fails to parse, or parses to null, is logged and
        /// also returns true, so it reaches decryString's own deserialization. Example: {"&lt;head
        /// name&gt;":{...}} gives false, and decryString then throws.
        /// </summary>
        public static bool isClipertText(string json)
        {
            try
            {
                Dictionary<string, object> messageMap =
                    JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
                if (messageMap.ContainsKey(Constants.TRAN_MESSAGE_HEAD_NAME))
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                log.Error("转换json格式异常", e);
            }

            return true;
        }
    }

    /// <summary>
    /// 生成错误响应。
    /// </summary>
    public class BuildErrorRespService
    {
        private static ILog log = LogManager.GetLogger("BuildErrorRespService");

        /// <summary>
        /// 构造错误响应
        /// <p>兼容老的构造方法，先调用开发者认证，返回错误时，无法生成正确的失败响应。</p>
        /// @param exception
        ///            异常信息
        /// @param approveResp
        ///            开发者认证返回信息（非必传）
        /// @return 错误响应
        /// </summary>
        public static string buildErrorResp(SDKException exception,
                String approveResp)
        {
        
            // Builds a head object and pairs it with an empty data object. When approveResp
            // parses, the info field becomes "message@desc@". desc is ERR_DESCRIPTION when the
            // transaction code is success but the system code is not, Txn_Rsp_Inf when the
            // transaction code is not success, and empty when both succeed. Example: message X
            // with a failed transaction whose info is Y gives "X@Y@".
            StringBuilder result = new StringBuilder("{");
            JsonUtil.appendField(result, Constants.Txn_Rsp_Cd_Dsc,
                    exception.ErrorCode, true);

            if (approveResp != null)
            {
                try
                {
                    // approveResp must be plain JSON whose head member is an object. ToString on
                    // the parsed head gives its JSON text, which is parsed again as
                    // string-to-string. Any missing key or parse error falls into the catch.
                    Dictionary<string, object> responseMsg =
                            JsonConvert.DeserializeObject<Dictionary<string, object>>(approveResp);
                    string approveRespHead = responseMsg[Constants.TRAN_MESSAGE_HEAD_NAME].ToString();
                    Dictionary<string, string> respHeadMap =
                            JsonConvert.DeserializeObject<Dictionary<string, string>>(approveRespHead);
                    String txnRspCdDsc = respHeadMap[Constants.Txn_Rsp_Cd_Dsc];
                    String sysErrorDesc = "";
                    if (Constants.SUCC_CODE.Equals(txnRspCdDsc))
                    {
                        String sysRespCode = respHeadMap[Constants.SYS_RESP_CODE];
                        if (!Constants.OAUTH_SUCC_COEE.Equals(sysRespCode))
                        {
                            sysErrorDesc = respHeadMap[Constants.ERR_DESCRIPTION];
                        }
                    }
                    else
                    {
                        sysErrorDesc = respHeadMap[Constants.Txn_Rsp_Inf];
                    }
                    JsonUtil.appendField(result, Constants.Txn_Rsp_Inf,
                    exception.Message + "@" + sysErrorDesc + "@", true);
                    JsonUtil.appendField(result, Constants.Rqs_Jrnl_No,
                            respHeadMap[Constants.Rqs_Jrnl_No], true);
                    JsonUtil.appendField(result, Constants.Rsp_Dt,
                            respHeadMap[Constants.Rsp_Dt], true);
                    JsonUtil.appendField(result, Constants.Rsp_Tm,
                            respHeadMap[Constants.Rsp_Tm], true);
                    JsonUtil.appendField(result, Constants.Sys_Evt_Trace_Id,
                            respHeadMap[Constants.Sys_Evt_Trace_Id], false);
                }
                catch (Exception e)
                {
                    log.Error(e);
                    // Starts the head again and builds it as if there were no reply.
                    result = new StringBuilder("{");
                    JsonUtil.appendField(result, Constants.Txn_Rsp_Cd_Dsc,
                            exception.ErrorCode, true);
                    // Setting approveResp to null sends control into the fallback block below, so
                    // the head gets the local date and time and empty journal and trace fields.
                    approveResp = null;
                }
            }
            if (approveResp == null)
            {
                JsonUtil.appendField(result, Constants.Txn_Rsp_Inf,
                    exception.Message, true);
                JsonUtil.appendField(result, Constants.Rqs_Jrnl_No, "", true);
                // Date and time come from two separate DateTime.Now reads, as eight-digit yyyyMMdd
                // and six-digit HHmmss strings, so the pair can straddle midnight.
                JsonUtil.appendField(result, Constants.Rsp_Dt,
            DateTime.Now.ToString("yyyyMMdd"), true);
                JsonUtil.appendField(result, Constants.Rsp_Tm,
                DateTime.Now.ToString("HHmmss"), true);
                JsonUtil.appendField(result, Constants.Sys_Evt_Trace_Id, "", false);
            }

            // The finished head is nested with an empty data object, and these are the only two
            // members of the result.
            string commonData = result.ToString();
            result = new StringBuilder("{");
            JsonUtil.appendStruct(
                    result, Constants.TRAN_MESSAGE_HEAD_NAME, commonData, true);
            JsonUtil.appendStruct(
                    result, Constants.TRAN_MESSAGE_DATA_NAME, "{}",
                    false);
            return result.ToString();
        }

        /// <summary>
        /// 构造错误响应
        /// </summary>
        /// <param name="exception">异常信息</param>
        /// <param name="bean">调用交易业务对象</param>
        /// <param name="approveResp">开发者认证返回信息（非必传）</param>
       public static void buildErrorResp(SDKException exception,
                AbstractBussinessBean bean, String approveResp)
        {
            // Writes into the bean's existing CommonResponse instead of returning JSON. It sets
            // txnRspInf, sysEvtTraceId and txnRspCdDsc, with the code always taken from
            // exception.ErrorCode. desc is chosen as in the string overload. On a parse failure
            // only the message is kept, and sysEvtTraceId keeps its previous value.
            CommonResponse resp = bean.getResp();
            if (approveResp != null)
            {
                try
                {
                    Dictionary<string, object> responseMsg =
                            JsonConvert.DeserializeObject<Dictionary<string, object>>(approveResp);
                    string approveRespHead = responseMsg[Constants.TRAN_MESSAGE_HEAD_NAME].ToString();
                    Dictionary<string, string> respHeadMap =
                            JsonConvert.DeserializeObject<Dictionary<string, string>>(approveRespHead);
                    String txnRspCdDsc = respHeadMap[Constants.Txn_Rsp_Cd_Dsc];
                    String sysErrorDesc = "";
                    if (Constants.SUCC_CODE.Equals(txnRspCdDsc))
                    {
                        String sysRespCode = respHeadMap[Constants.SYS_RESP_CODE];
                        if (!Constants.OAUTH_SUCC_COEE.Equals(sysRespCode))
                        {
                            sysErrorDesc = respHeadMap[Constants.ERR_DESCRIPTION];
                        }
                    }
                    else
                    {
                        sysErrorDesc = respHeadMap[Constants.Txn_Rsp_Inf];
                    }
                    resp.txnRspInf = exception.Message + "@" + sysErrorDesc + "@";
                    resp.sysEvtTraceId = respHeadMap[Constants.Sys_Evt_Trace_Id];
                }
                catch (Exception e)
                {
                    log.Error(e.Message);
                    resp.txnRspInf = exception.Message;
                }
            }
            else
            {
                resp.txnRspInf = exception.Message;
            }

            resp.txnRspCdDsc = exception.ErrorCode;
        }
    }

    /// <summary>
    /// 按公共URL的协议选择HTTPS或HTTP通讯
    /// </summary>
    public class BussinessAdapterService
    {
        private static ILog log = LogManager.GetLogger("BussinessAdapterService");

        public static byte[] post(string urlStr, byte[] reqJson, SDKRequestHead head)
        {
            // The scheme comes from ConfigFile.PUBLIC_URL, not from urlStr, so file-server paths
            // follow it too. "https" is tested first because every https URL also starts with
            // "http". Any other scheme returns null rather than an empty array.
            if (ConfigFile.PUBLIC_URL.StartsWith("https"))
            {
                return BussinessHTTPSAdapterService.post(urlStr, reqJson, head);
            }
            else if (ConfigFile.PUBLIC_URL.StartsWith("http"))
            {
                return BussinessHTTPAdapterService.post(urlStr, reqJson, head);

            }
            else
            {
                log.Info("不能识别的通讯方式，url=[" + urlStr + "]");
                return null;
            }

        }
    }

    /// <summary>
    /// HTTP通讯
    /// </summary>
    public class BussinessHTTPAdapterService
    {

        private static ILog log = LogManager.GetLogger("BussinessHTTPAdapterService");

        /// <summary>
        /// urlStr is a relative path. Paths starting with the three file-operation prefixes are
        /// joined to FILE_SERVER_URL, and all others to PUBLIC_URL, with "/" between. Head fields,
        /// the full URL, the JSON content type and a fresh trace id are sent as request headers.
        /// </summary>
        public static byte[] post(string urlStr, byte[] reqJson, SDKRequestHead head)
        {

            log.Info("url=" + urlStr);
            log.Info("请求报文:" + Encoding.UTF8.GetString(reqJson));
            if (urlStr.StartsWith("fileinfo") || urlStr.StartsWith("DownloadFile") || urlStr.StartsWith("QueryFileStatus"))
            {
                urlStr = ConfigFile.FILE_SERVER_URL + "/" + urlStr;
            }
            else {
                urlStr = ConfigFile.PUBLIC_URL + "/" + urlStr;
            }

            string output = "";

            try
            {

                // This limit is process-wide and applies to every ServicePoint created afterwards,
                // not just this request.
                ServicePointManager.DefaultConnectionLimit = 50;
                HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(urlStr);
                httpRequest.Method = "POST";

                SetHeaderValue(httpRequest.Headers, Constants.APP_Key, head.appKey);
                SetHeaderValue(httpRequest.Headers, Constants.APP_Token, head.appToken);
                SetHeaderValue(httpRequest.Headers, Constants.IP_Adr, head.ipAdr);

                SetHeaderValue(httpRequest.Headers, Constants.MAC_Adr, head.macAdr);
                SetHeaderValue(httpRequest.Headers, Constants.Eqmt_ID_No, head.eqmtIdNo);
                SetHeaderValue(httpRequest.Headers, Constants.Txn_ModDsc, head.txnModDsc);
                SetHeaderValue(httpRequest.Headers, Constants.URI, urlStr);
                SetHeaderValue(httpRequest.Headers, Constants.CONTENT_TYPE, Constants.CONTENT_JSON);
                SetHeaderValue(httpRequest.Headers, Constants.Sys_Evt_Trace_Id, DateUtil.getSysTraceId());

                // With KeepAlive off, each call opens a new connection.
                httpRequest.KeepAlive = false;
                httpRequest.ProtocolVersion = HttpVersion.Version11;


                Stream reqStream = httpRequest.GetRequestStream();
                reqStream.Write(reqJson, 0, reqJson.Length);

                // Timeout is set after the request stream is opened, so the 50-second value
                // governs GetResponse, while the stream was opened under the default timeout.
                httpRequest.Timeout = 50000;

                HttpWebResponse response = (HttpWebResponse)httpRequest.GetResponse();
                Stream respStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(respStream, Encoding.UTF8);
                output = reader.ReadToEnd();
                respStream.Dispose();

                log.Info("响应报文" + output);

            }
            catch (Exception e)
            {
                log.Info("开发者验证调用HTTPS服务失败");
                log.Info(e);
                log.Error("开发者验证调用HTTPS服务失败", e);
            }

            // A failed call leaves output as "", so the method returns a zero-length array;
            // callers can tell failure only by the empty content.
            return Encoding.UTF8.GetBytes(output);

        }


        /// <summary>
        /// Sets the value through the non-public InnerCollection property by reflection, bypassing
        /// the public Headers checks for restricted names such as Content-Type. If that property is
        /// absent on the running framework, the header is not set and nothing reports it.
        /// </summary>
        public static void SetHeaderValue(WebHeaderCollection header, string name, string value)
        {
            var property = typeof(WebHeaderCollection).GetProperty("InnerCollection", BindingFlags.Instance | BindingFlags.NonPublic);
            if (property != null)
            {
                var collection = property.GetValue(header, null) as NameValueCollection;
                collection[name] = value;
            }
        }


    }

    /// <summary>
    /// HTTPS通讯
    /// </summary>
    public class BussinessHTTPSAdapterService
    {

        private static ILog log = LogManager.GetLogger("BussinessHTTPSAdapterService");

        /// <summary>
        /// Uses the same URL resolution, headers and empty-array-on-failure result as the HTTP
        /// variant. It differs by keeping the connection alive, sending a UserAgent, and starting
        /// with a 100-second Timeout that is lowered to 50 seconds after the stream opens.
        /// </summary>
        public static byte[] post(string urlStr, byte[] reqJson, SDKRequestHead head)
        {

            log.Info("url=" + urlStr);
            log.Info("请求报文:" + Encoding.UTF8.GetString(reqJson));
            if (urlStr.StartsWith("fileinfo") || urlStr.StartsWith("DownloadFile") || urlStr.StartsWith("QueryFileStatus"))
            {
                urlStr = ConfigFile.FILE_SERVER_URL + "/" + urlStr;
            }
            else
            {
                urlStr = ConfigFile.PUBLIC_URL + "/" + urlStr;
            }

            string output = "";

            try
            {
                
                HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(urlStr);
                httpRequest.Method = "POST";

                httpRequest.UserAgent = "Client Cert Sample";
                httpRequest.Timeout = 100000;
                httpRequest.KeepAlive = true;


                SetHeaderValue(httpRequest.Headers, Constants.APP_Key, head.appKey);
                SetHeaderValue(httpRequest.Headers, Constants.APP_Token, head.appToken);
                SetHeaderValue(httpRequest.Headers, Constants.IP_Adr, head.ipAdr);

                SetHeaderValue(httpRequest.Headers, Constants.MAC_Adr, head.macAdr);
                SetHeaderValue(httpRequest.Headers, Constants.Eqmt_ID_No, head.eqmtIdNo);
                SetHeaderValue(httpRequest.Headers, Constants.Txn_ModDsc, head.txnModDsc);
                SetHeaderValue(httpRequest.Headers, Constants.URI, urlStr);
                SetHeaderValue(httpRequest.Headers, Constants.CONTENT_TYPE, Constants.CONTENT_JSON);
                SetHeaderValue(httpRequest.Headers, Constants.Sys_Evt_Trace_Id, DateUtil.getSysTraceId());

                // The handler is added to the process-wide callback on each call, so it applies to
                // every HTTPS request in the process. It accepts a certificate only when no SSL
                // policy errors are reported.
                ServicePointManager.ServerCertificateValidationCallback += RemoteCertificateValidate;

                Stream reqStream = httpRequest.GetRequestStream();
                reqStream.Write(reqJson, 0, reqJson.Length);

                httpRequest.Timeout = 50000;

                HttpWebResponse response = (HttpWebResponse)httpRequest.GetResponse();
                Stream respStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(respStream, Encoding.UTF8);
                output = reader.ReadToEnd();
                respStream.Dispose();

                log.Info("响应报文" + output);

            }
            catch (Exception e)
            {
                log.Error("开发者验证调用HTTPS服务失败", e);
            }


            return Encoding.UTF8.GetBytes(output);
        }

        public static void SetHeaderValue(WebHeaderCollection header, string name, string value)
        {
            var property = typeof(WebHeaderCollection).GetProperty("InnerCollection", BindingFlags.Instance | BindingFlags.NonPublic);
            if (property != null)
            {
                var collection = property.GetValue(header, null) as NameValueCollection;
                collection[name] = value;
            }
        }

        /// <summary>
        /// Returns true only when sslPolicyErrors is None, meaning the chain and name checks raised
        /// no error.
        /// </summary>
        public static bool RemoteCertificateValidationCallback(Object sender,
            X509Certificate certificate,
            X509Chain chain,
            SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        public bool CheckValidationResult(Object sender,
            X509Certificate certificate,
            X509Chain chain,
            SslPolicyErrors errors)
        {
            return errors == SslPolicyErrors.None;
        }

        private static bool RemoteCertificateValidate(
                object sender, X509Certificate cert,
                X509Chain chain, SslPolicyErrors error)
        {
            return error == SslPolicyErrors.None;
        }

        /// <summary>
        /// Accepts a certificate only when the reported problem code is zero.
        /// </summary>
        public class TrustAllCertificatePolicy : ICertificatePolicy
        {

            public bool CheckValidationResult(ServicePoint sp, X509Certificate cert, WebRequest req, int problem)
            {
                return problem == 0;
            }
        }


    }


    /// <summary>
    /// 接入认证
    /// </summary>
    public class CheckTokenService
    {
        /// <summary>
        /// When dev is true, calls BrarizaSDK.approveDev to run developer authentication again;
        /// when false, it does nothing.
        /// </summary>
        public static void refreshToken(bool dev)
        {
            if (dev)
            {
                // 开发者token
                BrarizaSDK.approveDev();
            }
        }
    }
}
