/*
 * Builds and opens the enveloped JSON messages exchanged with the service. For outgoing requests,
 * encryService takes JSON or serializes a head and bean, then encryString builds a three-field
 * envelope: an AES-encrypted SHA-256 digest as the signature, the AES-encrypted payload, and the
 * payload key wrapped under a second key. For incoming responses, decryString refuses any input
 * with a plain head, decrypts the payload and checks the signature before the decryService
 * variants parse the head, rewrite its response code and report whether the token-near-invalid
 * code came back. The callback pair uses the same layout but wraps the key with RSA.
 */
using Newtonsoft.Json;
using log4net;
using System;
using System.Collections.Generic;
using System.Text;

namespace Brariza.Cobp.SDK
{
    /// <summary>
    /// 安全服务
    /// 包括：加密和解密
    /// </summary>
    public class CommonSecurityService
    {
        /// <summary>
        /// 日志
        /// </summary>
        private static ILog log = LogManager.GetLogger("CommonSecurityService");

        /// <summary>
        /// 报文加密
        /// </summary>
        /// <param name="reqJson">交易报文</param>
        /// <param name="randomKey">加密密钥</param>
        /// <param name="cntrKey">签名密钥</param>
        /// <param name="syncKey">私钥</param>
        /// <returns></returns>
        public static byte[] encryService(String reqJson, String randomKey, String cntrKey, String syncKey)
        {
            // Returns the UTF-8 bytes of encryString's envelope. Any exception in encoding or
            // encryption, a null reqJson included, is logged and replaced by an SDKException for
            // SDK0100012, so the caller never sees the underlying exception type.
            byte[] reqEncry = null;
            try
            {
                byte[] reqByte = Encoding.UTF8.GetBytes(reqJson);

                reqEncry = encry(reqByte, randomKey, cntrKey, syncKey);
            }
            catch (Exception e)
            {

                log.Error("执行安全策略异常", e);
                throw new SDKException(SDKExceptionEnums.GetEnumDescription(SDKEnum.SDK0100012));
            }
            return reqEncry;
        }

        /// <summary>
        /// 报文加密
        /// </summary>
        /// <param name="bean">交易bean</param>
        /// <param name="head">公共头</param>
        /// <param name="randomKey">加密密钥</param>
        /// <param name="cntrKey">签名密钥</param>
        /// <param name="syncKey">私钥</param>
        /// <returns></returns>
        public static byte[] encryService(AbstractBussinessBean bean, SDKRequestHead head, String randomKey, String cntrKey, String syncKey)
        {
            // Same envelope as the string overload, but the plaintext is first built from the head
            // and bean as one object, with the head member ahead of the data member.
            byte[] reqEncry = null;
            try
            {
                StringBuilder requestJson = new StringBuilder("{");
                String headJson = JsonConvert.SerializeObject(head);
                String dataJson = JsonConvert.SerializeObject(bean);
                JsonUtil.appendStruct(requestJson, Constants.TRAN_MESSAGE_HEAD_NAME, headJson, true);
                JsonUtil.appendStruct(requestJson, Constants.TRAN_MESSAGE_DATA_NAME, dataJson, false);

                String reqStr = requestJson.ToString();

                byte[] reqByte = Encoding.UTF8.GetBytes(reqStr);

                reqEncry = encry(reqByte, randomKey, cntrKey, syncKey);
            }
            catch (Exception e)
            {
                log.Error("执行安全策略异常", e);
                throw new SDKException(SDKExceptionEnums.GetEnumDescription(SDKEnum.SDK0100012));
            }
            return reqEncry;
        }

        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="bean">交易bean</param>
        /// <param name="json">响应报文</param>
        /// <param name="randomKey">解密密钥</param>
        /// <param name="cntrKey">签名</param>
        /// <returns></returns>
        public static Boolean decryService(AbstractBussinessBean bean, byte[] json, String randomKey, String cntrKey)
        {
            // Nothing here is wrapped as it is in encryService. A non-envelope input or a failed
            // signature raises SDKException SDK0200011 from decryString, and a missing head or
            // data member raises the dictionary's KeyNotFoundException.
            Boolean dev = false;
            String respJson = decry(json, randomKey, cntrKey);
            // The decrypted text is read as a dictionary of dictionaries, so every top-level
            // member has to be a JSON object; a top-level string or array value makes
            // deserialization throw.
            Dictionary<String, Dictionary<String, Object>> ret = JsonConvert.DeserializeObject<Dictionary<String, Dictionary<String, Object>>>(respJson);
           
            var head = ret[Constants.TRAN_MESSAGE_HEAD_NAME];
            var data = ret[Constants.TRAN_MESSAGE_DATA_NAME];

            // Only the head goes to the bean. It is serialized again from the dictionary so that
            // parseReponseJson and the CommonResponse below read the same JSON.
            String headJson = JsonConvert.SerializeObject(head);
            bean.parseReponseJson(headJson);

            CommonResponse respHead = JsonConvert.DeserializeObject<CommonResponse>(headJson);
            CommonResponse beanHead = bean.getResp();

            string txnRspCdDsc = respHead.txnRspCdDsc;
            String txnRspInf = respHead.txnRspInf;

            // Either the success code or the token-near-invalid code counts as success, and the
            // bean then gets the system-level code and description. Any other code copies
            // txnRspCdDsc and txnRspInf through unchanged.
            if (Constants.SUCC_CODE.Equals(txnRspCdDsc) || Constants.TOKEN_NEAR_INVALID_ER_CODE.Equals(txnRspCdDsc))
            {
                beanHead.txnRspCdDsc = respHead.sysRespCode;
                beanHead.txnRspInf = respHead.sysRespDesc;
                //成功
                if (Constants.TOKEN_NEAR_INVALID_ER_CODE.Equals(txnRspCdDsc))
                {
                    // The return value is true exactly when the code is the token-near-invalid
                    // one, so it says nothing about success itself.
                    dev = true;
                }
            }
            else
            {
                //失败
                if (Constants.TOKEN_NEAR_INVALID_ER_CODE.Equals(txnRspCdDsc))
                {
                    dev = true;
                }
                beanHead.txnRspCdDsc = txnRspCdDsc;
                beanHead.txnRspInf = txnRspInf;
            }
            // These four fields are copied on every path, and setResp stores the updated response
            // back on the bean.
            beanHead.rqsJrnlNo = respHead.rqsJrnlNo;
            beanHead.rspDt = respHead.rspDt;
            beanHead.rspTm = respHead.rspTm;
            beanHead.sysEvtTraceId = respHead.sysEvtTraceId;
            bean.setResp(beanHead);

            return dev;
        }

        /// <summary>
        /// 解密响应报文
        /// </summary>
        /// <param name="respJsonByte">返回的交易报文</param>
        /// <param name="randomKey"></param>
        /// <param name="cntrKey"></param>
        /// <returns></returns>
        public static String decry(byte[] respJsonByte, String randomKey, String cntrKey)
        {
            // Decodes the bytes as UTF-8 and hands them to decryString, so the key roles are the
            // same: randomKey decrypts the payload and cntrKey checks the signature.
            return decryString(Encoding.UTF8.GetString(respJsonByte), randomKey, cntrKey);
        }

        private static Byte[] encry(byte[] reqByte, String randomKey, String cntrKey, String syncKey)
        {
            return Encoding.UTF8.GetBytes(encryString(reqByte, randomKey, cntrKey, syncKey));
        }

        /// <summary>
        /// Builds the same three-field envelope as encryString for callback messages. It signs the
        /// digest with randomKey itself and wraps randomKey with RSA under ConfigFile.PUBLIC_KEY,
        /// so callbackDecryMessage can open it only with the matching private key.
        /// </summary>
        public static String callbackEncryString(String reqStr, String randomKey)
        {

            byte[] reqByte = Encoding.UTF8.GetBytes(reqStr);
            StringBuilder sb = new StringBuilder("{");
            // 交易报文摘要
            byte[] reqByteSha256 = HashUtil.sha256Sec(reqByte);
            // 用客户的随机密钥把摘要加密
            byte[] reqByteSha256Aes = AESUtil.AesEncryptSec(reqByteSha256, randomKey);
            JsonUtil.appendField(sb, Constants.SCRT_TRAN_MESSAGE_SGN_NAME, Convert.ToBase64String(reqByteSha256Aes), true);


            // 交易报文
            byte[] reqByteSec = AESUtil.AesEncryptSec(reqByte, randomKey);
            JsonUtil.appendField(sb, Constants.SCRT_TRAN_MESSAGE_DATA_NAME, Convert.ToBase64String(reqByteSec), true);
            // The key bytes come from Encoding.Default, not UTF-8 as for the payload;
            // callbackDecryMessage gets the key back as a string from RSAUtil.DecryptByRSA.
            byte[] reqByteSecRSA = RSAUtil.RSAEncrypt(
                    RSAUtil.RsaPublicKeyToXml(ConfigFile.PUBLIC_KEY),
                    Encoding.Default.GetBytes(randomKey));
            JsonUtil.appendField(sb, Constants.SCRT_TRAN_MESSAGE_KEY_NAME, Convert.ToBase64String(reqByteSecRSA), false);
            return sb.ToString();
        }

        /// <summary>
        /// 测试用
        /// </summary>
        /// <param name="reqStr">交易报文</param>
        /// <param name="randomKey">加密密钥</param>
        /// <param name="pubKey">公钥</param>
        /// <returns></returns>
        public static String callbackEncryString4Test(String reqStr, String randomKey, String pubKey)
        {
            // Same steps as callbackEncryString, except that the RSA public key is a parameter and
            // the plaintext is logged first.
            log.Info("交易加密前的请求报文:" + reqStr);

            byte[] reqByte = Encoding.UTF8.GetBytes(reqStr);
            StringBuilder sb = new StringBuilder("{");
            // 交易报文摘要
            byte[] reqByteSha256 = HashUtil.sha256Sec(reqByte);
            // 用客户的随机密钥把摘要加密
            byte[] reqByteSha256Aes = AESUtil.AesEncryptSec(reqByteSha256, randomKey);
            JsonUtil.appendField(sb, Constants.SCRT_TRAN_MESSAGE_SGN_NAME, Convert.ToBase64String(reqByteSha256Aes), true);


            // 交易报文
            byte[] reqByteSec = AESUtil.AesEncryptSec(reqByte, randomKey);
            JsonUtil.appendField(sb, Constants.SCRT_TRAN_MESSAGE_DATA_NAME, Convert.ToBase64String(reqByteSec), true);
            byte[] reqByteSecRSA = RSAUtil.RSAEncrypt(
                    RSAUtil.RsaPublicKeyToXml(pubKey),
                    Encoding.Default.GetBytes(randomKey));
            JsonUtil.appendField(sb, Constants.SCRT_TRAN_MESSAGE_KEY_NAME, Convert.ToBase64String(reqByteSecRSA), false);
            return sb.ToString();
        }

        /// <summary>
        /// Fields are appended in this order: signature, data, key, each Base64-encoded. The
        /// signature is the plaintext's SHA-256 encrypted with cntrKey, the data is the plaintext
        /// encrypted with randomKey, and the key field is randomKey encrypted with syncKey.
        /// decryString recomputes the same signature with cntrKey.
        /// </summary>
        private static String encryString(byte[] reqByte, String randomKey, String cntrKey, String syncKey)
        {

            log.Info("交易加密前的请求报文:" + Encoding.UTF8.GetString(reqByte));

            StringBuilder sb = new StringBuilder("{");
            // 交易报文摘要
            byte[] reqByteSha256 = HashUtil.sha256Sec(reqByte);
            // 统一存中的加密密钥把摘要加密
            byte[] reqByteSha256Aes = AESUtil.AesEncryptSec(reqByteSha256, cntrKey);
            JsonUtil.appendField(sb, Constants.SCRT_TRAN_MESSAGE_SGN_NAME, Convert.ToBase64String(reqByteSha256Aes), true);


            // 交易报文
            byte[] reqByteSec = AESUtil.AesEncryptSec(reqByte, randomKey);
            JsonUtil.appendField(sb, Constants.SCRT_TRAN_MESSAGE_DATA_NAME, Convert.ToBase64String(reqByteSec), true);
            // The per-message key travels inside the envelope encrypted with syncKey, so
            // recovering randomKey from the message takes syncKey.
            byte[] reqByteSecSync = AESUtil
                    .AesEncryptSec(Encoding.Default.GetBytes(randomKey), syncKey);

            JsonUtil.appendField(sb, Constants.SCRT_TRAN_MESSAGE_KEY_NAME, Convert.ToBase64String(reqByteSecSync), false);
            return sb.ToString();
        }

        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="json"></param>
        /// <param name="randomKey"></param>
        /// <param name="cntrKey"></param>
        /// <returns></returns>
        public static Dictionary<String, Object> decryService(byte[] json, String randomKey, String cntrKey)
        {
            // Decodes the bytes as UTF-8 and returns decryServiceMessage's dictionary, which holds
            // respValue and dev.
            return decryServiceMessage(Encoding.UTF8.GetString(json), randomKey, cntrKey);
        }

        /// <summary>
        /// Decodes the bytes as UTF-8 for decryServiceMessageForFile. That method judges success
        /// against BUSSNIESS_SUCC_CODE and returns the head unchanged.
        /// </summary>
        public static Dictionary<String, Object> decryServiceForFile(byte[] json, String randomKey, String cntrKey)
        {
            return decryServiceMessageForFile(Encoding.UTF8.GetString(json), randomKey, cntrKey);
        }

        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="json"></param>
        /// <param name="randomKey"></param>
        /// <param name="cntrKey"></param>
        /// <returns></returns>
        public static Dictionary<String, Object> decryServiceMessage(String json, String randomKey, String cntrKey)
        {
            // Same decryption and code rules as the bean overload of decryService, but it edits
            // the raw head dictionary and returns rebuilt JSON instead of filling a bean.
            bool dev = false;
            Dictionary<String, Object> retValue = new Dictionary<String, Object>();
            String respJson = decryString(json, randomKey, cntrKey);
            Dictionary<String, Dictionary<String, Object>> respMap = JsonConvert.DeserializeObject<Dictionary<String, Dictionary<String, Object>>>(respJson);
          
            var head = respMap[Constants.TRAN_MESSAGE_HEAD_NAME];
            var data = respMap[Constants.TRAN_MESSAGE_DATA_NAME];

            // A head without this key throws KeyNotFoundException, and a null value throws on
            // ToString. The code is read before the head is rewritten, so both the branch and dev
            // follow the server's original code.
            string txnRspCdDsc = head[Constants.Txn_Rsp_Cd_Dsc].ToString();
             log.Info("ircd:" + txnRspCdDsc);
            if (Constants.SUCC_CODE.Equals(txnRspCdDsc) || Constants.TOKEN_NEAR_INVALID_ER_CODE.Equals(txnRspCdDsc))
            {
                // 成功
                 log.Info("进入成功分支");
                // On success each system field that is present overwrites its transaction
                // counterpart. For example, a head holding the success code and only SYS_RESP_DESC
                // keeps its code but has its text replaced.
                if (head.ContainsKey(Constants.SYS_RESP_CODE))
                {
                    head[Constants.Txn_Rsp_Cd_Dsc] = head[Constants.SYS_RESP_CODE].ToString();
                }

                if (head.ContainsKey(Constants.SYS_RESP_DESC))
                {
                    head[Constants.Txn_Rsp_Inf] = head[Constants.SYS_RESP_DESC].ToString();
                }
                
                if (Constants.TOKEN_NEAR_INVALID_ER_CODE.Equals(txnRspCdDsc))
                {
                    dev = true;
                }
            }
            else
            {
                //失败
                log.Info("进入失败分支");
                if (Constants.TOKEN_NEAR_INVALID_ER_CODE.Equals(txnRspCdDsc))
                {
                    dev = true;
                }
            }

            // The system fields are removed on both paths, so the returned head never holds them;
            // on failure their values are discarded without being copied.
            if (head.ContainsKey(Constants.SYS_RESP_CODE))
            {
                head.Remove(Constants.SYS_RESP_CODE);
            }

            if (head.ContainsKey(Constants.SYS_RESP_DESC))
            {
                head.Remove(Constants.SYS_RESP_DESC);
            }
            
            // The head and data are rebuilt into one envelope, head first, and returned under
            // respValue, with dev true only for the token-near-invalid code.
            String retHead = JsonConvert.SerializeObject(head);
            String retData = JsonConvert.SerializeObject(data);
            StringBuilder ret = new StringBuilder("{");
            JsonUtil.appendStruct(ret, Constants.TRAN_MESSAGE_HEAD_NAME, retHead, true);
            JsonUtil.appendStruct(ret, Constants.TRAN_MESSAGE_DATA_NAME, retData, false);

            log.Info("SDK返回给调用者的报文头:" + retHead);

            retValue.Add("respValue", ret.ToString());
            retValue.Add("dev", dev);
            return retValue;
        }

        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="json"></param>
        /// <param name="randomKey"></param>
        /// <param name="cntrKey"></param>
        /// <returns></returns>
        public static Dictionary<String, Object> decryServiceMessageForFile(String json, String randomKey, String cntrKey)
        {
            // Same decryption and dev rule as decryServiceMessage, but success is judged against
            // BUSSNIESS_SUCC_CODE and the head goes back exactly as received, system fields
            // included.
            Boolean dev = false;
            Dictionary<String, Object> retValue = new Dictionary<String, Object>();
            String respJson = decryString(json, randomKey, cntrKey);
            Dictionary<String, Dictionary<String, Object>> respMap = JsonConvert.DeserializeObject<Dictionary<String, Dictionary<String, Object>>>(respJson);
           
            var head = respMap[Constants.TRAN_MESSAGE_HEAD_NAME];
            var data = respMap[Constants.TRAN_MESSAGE_DATA_NAME];

            string txnRspCdDsc = head[Constants.Txn_Rsp_Cd_Dsc].ToString();
            if (Constants.BUSSNIESS_SUCC_CODE.Equals(txnRspCdDsc) || Constants.TOKEN_NEAR_INVALID_ER_CODE.Equals(txnRspCdDsc))
            {
                //成功
                if (Constants.TOKEN_NEAR_INVALID_ER_CODE.Equals(txnRspCdDsc))
                {
                    dev = true;
                }
            }
            else
            {
                //失败
                if (Constants.TOKEN_NEAR_INVALID_ER_CODE.Equals(txnRspCdDsc))
                {
                    dev = true;
                }
            }

            String retHead = JsonConvert.SerializeObject(head);
            String retData = JsonConvert.SerializeObject(data);
            StringBuilder ret = new StringBuilder("{");
            JsonUtil.appendStruct(ret, Constants.TRAN_MESSAGE_HEAD_NAME, retHead, true);
            JsonUtil.appendStruct(ret, Constants.TRAN_MESSAGE_DATA_NAME, retData, false);

            log.Info("SDK返回给调用者的报文头:" + retHead);

            retValue.Add("respValue", ret.ToString());
            retValue.Add("dev", dev);
            return retValue;
        }

        /// <summary>
        /// Opens a callback envelope made by callbackEncryString. The key field is RSA-decrypted
        /// with privateKey, and the recovered key then decrypts the data and re-signs it for
        /// comparison with the sent signature. A mismatch throws SDKException SDK0200011; Base64,
        /// RSA or AES failures propagate as their own exceptions.
        /// </summary>
        public static String callbackDecryMessage(String respJson, String privateKey)
        {

            // A plain message carries no signature to check, so it is refused.
            if (!isClipertText(respJson))
            {
                throw new SDKException(SDKExceptionEnums.GetEnumDescription(SDKEnum.SDK0200011));
            }
            // Every member is read as a string, and a missing key, data or signature field raises
            // KeyNotFoundException.
            Dictionary<String, String> ret = JsonConvert.DeserializeObject<Dictionary<String, String>>(respJson);
           
            String key = ret[Constants.SCRT_TRAN_MESSAGE_KEY_NAME];
            var decryptkey = RSAUtil.DecryptByRSA(RSAUtil.RsaPrivateKeyToXml(privateKey), key);

            String data = ret[Constants.SCRT_TRAN_MESSAGE_DATA_NAME];
            String sgn = ret[Constants.SCRT_TRAN_MESSAGE_SGN_NAME];
            byte[] respbyte =  AESUtil.AesDecryptThird(Convert.FromBase64String(data), decryptkey);
            var callbackMessage = Encoding.UTF8.GetString(respbyte);
            log.Info("解密后的响应报文长度:" + respbyte.Length);
            // The payload is decrypted before the signature is checked, so a tampered message is
            // decrypted first and only then refused.
            byte[] respbyteSha256 = HashUtil.sha256Sec(respbyte);
            byte[] respByteSha256Aes = AESUtil.AesEncryptSec(respbyteSha256, decryptkey);
            String newSign = Convert.ToBase64String(respByteSha256Aes);
            Boolean signCheck = signEquals(newSign, sgn);
            if (!signCheck)
            {
                throw new SDKException(SDKExceptionEnums.GetEnumDescription(SDKEnum.SDK0200011));
            }
            return callbackMessage;
        }

        /// <summary>
        /// Same steps as callbackDecryMessage.
        /// </summary>
        public static String callbackDecryMessage4Test(String respJson, String privateKey)
        {

            // A plain message carries no signature to check, so it is refused.
            if (!isClipertText(respJson))
            {
                throw new SDKException(SDKExceptionEnums.GetEnumDescription(SDKEnum.SDK0200011));
            }
            Dictionary<String, String> ret = JsonConvert.DeserializeObject<Dictionary<String, String>>(respJson);
            
            String key = ret[Constants.SCRT_TRAN_MESSAGE_KEY_NAME];
            String decryptkey = RSAUtil.DecryptByRSA(RSAUtil.RsaPrivateKeyToXml(privateKey), key);

            String data = ret[Constants.SCRT_TRAN_MESSAGE_DATA_NAME];
            String sgn = ret[Constants.SCRT_TRAN_MESSAGE_SGN_NAME];
            byte[] respbyte = AESUtil.AesDecryptThird(Convert.FromBase64String(data), decryptkey);
            string callbackMessage = Encoding.UTF8.GetString(respbyte);
            log.Info("解密后的响应报文长度:" + respbyte.Length);
            byte[] respbyteSha256 = HashUtil.sha256Sec(respbyte);
            byte[] respByteSha256Aes = AESUtil.AesEncryptSec(respbyteSha256, decryptkey);
            String newSign = Convert.ToBase64String(respByteSha256Aes);
            Boolean signCheck = signEquals(newSign, sgn);
            if (!signCheck)
            {
                throw new SDKException(SDKExceptionEnums.GetEnumDescription(SDKEnum.SDK0200011));
            }
            return callbackMessage;
        }

        /// <summary>
        /// Opens a request-style envelope: the payload is decrypted with randomKey, and the
        /// signature is recomputed as its SHA-256 encrypted under cntrKey and compared with the one
        /// sent. The key field is never read, because randomKey is passed in.
        /// </summary>
        public static String decryString(String respJson, String randomKey, String cntrKey)
        {

            // A plain message carries no signature to check, so it is refused.
            if (!isClipertText(respJson))
            {
                throw new SDKException(SDKExceptionEnums.GetEnumDescription(SDKEnum.SDK0200011));
            }
            Dictionary<String, String> ret = JsonConvert.DeserializeObject<Dictionary<String, String>>(respJson);
           
            String data = ret[Constants.SCRT_TRAN_MESSAGE_DATA_NAME];
            String sgn = ret[Constants.SCRT_TRAN_MESSAGE_SGN_NAME];
            byte[] respbyte = AESUtil.AesDecryptThird(Convert.FromBase64String(data), randomKey);
            var retResp = Encoding.UTF8.GetString(respbyte);
            log.Info("解密后的响应报文长度:" + respbyte.Length);
            byte[] respbyteSha256 = HashUtil.sha256Sec(respbyte);
            byte[] respByteSha256Aes = AESUtil.AesEncryptSec(respbyteSha256, cntrKey);
            String newSign = Convert.ToBase64String(respByteSha256Aes);
            Boolean signCheck = signEquals(newSign, sgn);
            if (!signCheck)
            {
                throw new SDKException(SDKExceptionEnums.GetEnumDescription(SDKEnum.SDK0200011));
            }
            return retResp;
        }

        /// <summary>
        /// Keeps comparing after the first difference: the length XOR starts the accumulator, and
        /// each shared position ORs in its character XOR. For "abc" and "abd" the lengths give 0
        /// but the last position does not, so the result is false; for "ab" and "abc" the length
        /// term is 2^3=1, so false. Null on either side returns false.
        /// </summary>
        private static bool signEquals(String expected, String actual)
        {
            if (expected == null || actual == null)
            {
                return false;
            }
            int diff = expected.Length ^ actual.Length;
            for (int i = 0; i < expected.Length && i < actual.Length; i++)
            {
                diff |= expected[i] ^ actual[i];
            }
            return diff == 0;
        }

        /// <summary>
        /// Returns false only when the text parses as a JSON object with a head member. Everything
        /// else counts as cipher text: unparsable text, null input, or a JSON null, which leaves
        /// ret null so ContainsKey throws inside the try. The whole input is logged first.
        /// </summary>
        public static bool isClipertText(String json)
        {
            try
            {
                log.Info("isClipertText:" + json);
                Dictionary<String, Object> ret = JsonConvert.DeserializeObject<Dictionary<String, Object>>(json);
                
                if (ret.ContainsKey(Constants.TRAN_MESSAGE_HEAD_NAME))
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                log.Error("转换json格式异常", e);
            }
            //装换json异常则认为是密文报文
            return true;
        }
    }
}
