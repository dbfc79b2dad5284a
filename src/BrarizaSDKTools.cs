/*
 * Splits the SDK's encrypt, post and decrypt cycle into separate steps for callers who carry out
 * the HTTP exchange themselves. approveEncry or serviceEncry builds and encrypts a request and
 * returns a DataContext holding the cipher text, the DEK in RndmNum and the head values the caller
 * needs. After posting, the caller passes the reply and that same DataContext to approveDecry or
 * serviceDecry. Each step logs a failure and reports it through Status false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using log4net;

namespace Brariza.Cobp.SDK
{
    public class BrarizaSDKTools
    {
        private static ILog log = LogManager.GetLogger("CCBSDKTools");

        public static bool isInit = false;

        /// <summary>
        /// 请求参数加密
        /// </summary>
        /// <returns></returns>
        public static DataContext approveEncry()
        {
            // Developer-authentication request: a head with no product, bean or token, encrypted
            // to a string under a new DEK. The head's app key, token, IP, MAC and mode are copied
            // out for the caller.
            DataContext dataContext = new DataContext();
            /* DEK生成 */
            String dek = StrUtil.CreateRandCdkeys(16);


            SDKRequestHead head = null;
            String reqClipherMsg = "";
            try
            {
                /* 组请求头报文 */
                head = PackHeadService.packReqHeadByBean(null, null, null);

                /* 进行开发者验证加密 */
                reqClipherMsg = ApproveDevService.encryString(head, dek);
            }
            catch (Exception e)
            {
                log.Error("approveEncry error", e);
                dataContext.Status = false;
                return dataContext;
            }
            dataContext.RndmNum = dek;
            dataContext.ReqClipherMsg = reqClipherMsg;
            if (head != null)
            {
                dataContext.APPKey = head.appKey;
                dataContext.APPToken = head.appToken;
                dataContext.IPAdr = head.ipAdr;
                dataContext.MACAdr = head.macAdr;
                dataContext.TxnModDsc = head.txnModDsc;
                dataContext.ContentType = Constants.CONTENT_JSON;
                dataContext.Status = true;
            }
            else
            {
                dataContext.Status = false;
            }
            return dataContext;
        }

        /// <summary>
        /// 响应参数解密
        /// </summary>
        /// <param name="rspJson"></param>
        /// <returns></returns>
        public static DataContext approveDecry(String rspJson, DataContext dataContext)
        {
            // Needs the DataContext from approveEncry, because its RndmNum holds the DEK for the
            // reply. On failure Status is false and RespPlainMsg is left as it was.
            String dek = dataContext.RndmNum;
            String respPlainMsg = "";
            try
            {
                respPlainMsg = ApproveDevService.decryString(rspJson, dek);
            }
            catch (Exception e)
            {
                log.Error("approveDecry error", e);
                dataContext.Status = false;
                return dataContext;
            }
            dataContext.RespPlainMsg = respPlainMsg;
            dataContext.Status = true;
            return dataContext;
        }

        /// <summary>
        /// 请求参数加密
        /// </summary>
        /// <param name="reqJson"></param>
        /// <returns></returns>
        public static DataContext serviceEncry(String reqJson)
        {
            // Business request built from the key store as it stands; unlike send, this does not
            // check or refresh the token first. cntrKey is kept on the DataContext for
            // serviceDecry.
            DataContext dataContext = new DataContext();
            String dek = StrUtil.CreateRandCdkeys(16);//业务加密
            String reqClipherMsg = "";
            SDKRequestHead head = null;
            try
            {
                Dictionary<String, String> dicMap = KeyStoreFactory.getInstance().DicMap;
                String token = dicMap["token"];           //token
                String cntrKey = dicMap["cntrKey"];       //加密密钥
                String syncKey = dicMap["syncKey"];       //校验密钥

                head = PackHeadService.packReqHeadByJson("", reqJson, token);//组装报文头

                reqJson = CoverHeadService.cover(head, reqJson);

                // 请求业务所需的报文
                reqClipherMsg = Encoding.UTF8.GetString(CommonSecurityService.encryService(reqJson, dek, cntrKey, syncKey));
                dataContext.CntrKey = cntrKey;
            }
            catch (Exception e)
            {
                log.Error("serviceEncry error", e);
                dataContext.Status = false;
                return dataContext;
            }
            dataContext.RndmNum = dek;
            dataContext.ReqClipherMsg = reqClipherMsg;
            if (head != null)
            {
                dataContext.APPKey = head.appKey;
                dataContext.APPToken = head.appToken;
                dataContext.IPAdr = head.ipAdr;
                dataContext.MACAdr = head.macAdr;
                dataContext.TxnModDsc = head.txnModDsc;
                dataContext.ContentType = Constants.CONTENT_JSON;
                // Reached only when the head was built and the request encrypted.
                dataContext.Status = true;
            }
            else
            {
                dataContext.Status = false;
            }
            return dataContext;
        }

        /// <summary>
        /// 响应参数解密
        /// </summary>
        /// <param name="rspJson"></param>
        /// <returns></returns>
        public static DataContext serviceDecry(String rspJson, DataContext dataContext)
        {
            // Uses the RndmNum and CntrKey saved by serviceEncry, so it needs that same
            // DataContext; only respValue is kept from the decrypted result.
            String dek = dataContext.RndmNum;
            String respPlainMsg = "";
            try
            {
                Dictionary<String, Object> decryptResult = CommonSecurityService.decryServiceMessage(rspJson, dek, dataContext.CntrKey);
                respPlainMsg = decryptResult["respValue"].ToString();
            }
            catch (Exception e)
            {
                log.Error("serviceDecry error", e);
                dataContext.Status = false;
                return dataContext;
            }
            dataContext.RespPlainMsg = respPlainMsg;
            dataContext.Status = true;
            return dataContext;
        }
    }
}
