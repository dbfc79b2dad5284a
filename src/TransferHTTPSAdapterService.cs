/*
 * Sends file blocks to and from the file server over HTTPS with a client certificate. upload and
 * download prefix the path with ConfigFile.FILE_SERVER_URL and both go through sendRequest.
 * sendRequest posts the bytes, copies headers from a TransferRequestHead through addRequestHead
 * and SetHeaderValue, reads the whole response body, and returns a dictionary with "status" and
 * "respValue" keys. Each call to sendRequest also resets process-wide ServicePointManager
 * settings, including the server certificate check in RemoteCertificateValidationCallback.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Reflection;
using System.Collections.Specialized;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Brariza.Cobp.SDK
{
    /// <summary>
    /// 文件传输HTTPS适配器服务接口
    /// </summary>
    public class TransferHTTPSAdapterService
    {
        private static ILog log = LogManager.GetLogger("TransferHTTPSAdapterService");
        /// <summary>
        /// 文件分块上传
        /// </summary>
        /// <param name="urlStr">urlStr</param>
        /// <param name="head">文件传输heads</param>
        /// <param name="b">字节数组</param>
        /// <param name="off">起始位置</param>
        /// <param name="len">长度</param>
        /// <returns>服务响应</returns>
        public static byte[] upload(string urlStr, TransferRequestHead head, byte[] b, int off, int len)
        {
            //拼接文件服务URL
            urlStr = ConfigFile.FILE_SERVER_URL + "/" + urlStr;
            //读取返回体
            byte[] respValue = (byte[])sendRequest(urlStr, b, head, off, len)["respValue"];
            //返回信息以byte[]方式给客户度
            log.Info("当前上传总体进度=" + head.BLOCKINDEX + "/" + head.BlOCKNUMS);
            // respValue is null when sendRequest caught an error, and the status entry is dropped,
            // so the null is all the caller sees. The log reads "3/10" when BLOCKINDEX is 3 and
            // BlOCKNUMS is 10.
            return respValue;
        }

        /// <summary>
        /// 文件分块下载
        /// </summary>
        /// <param name="urlStr">url</param>
        /// <param name="reqJson">request参数</param>
        /// <param name="head">请求头</param>
        /// <returns>download_Dict</returns>
        public static Dictionary<string, Object> download(String urlStr, Byte[] reqJson, TransferRequestHead head)
        {
            //拼接文件服务URL
            urlStr = string.Format("{0}/{1}", ConfigFile.FILE_SERVER_URL, urlStr);
            // A null reqJson throws at reqJson.Length here, outside sendRequest's catch. The whole
            // dictionary is returned so callers can check "status" as well as "respValue".
            return sendRequest(urlStr, reqJson, head, 0, reqJson.Length);
        }

        /// <summary>
        /// 设置请求头
        /// </summary>
        /// <param name="urlStr">url</param>
        /// <param name="head">请求头</param>
        /// <param name="request">httpwebrequest</param>
        private static void addRequestHead(String urlStr, TransferRequestHead head, HttpWebRequest request) {

            // Add Head

            SetHeaderValue(request.Headers, Constants.APP_Key, head.appKey);

            SetHeaderValue(request.Headers, Constants.APP_Token, head.appToken);

            SetHeaderValue(request.Headers, Constants.IP_Adr, head.ipAdr);

            SetHeaderValue(request.Headers, Constants.MAC_Adr, head.macAdr);

            SetHeaderValue(request.Headers, Constants.Eqmt_ID_No, head.eqmtIdNo);

            SetHeaderValue(request.Headers, Constants.Txn_ModDsc, head.txnModDsc);

            // URI carries the full URL, already prefixed with FILE_SERVER_URL by upload or
            // download.
            SetHeaderValue(request.Headers, Constants.URI, urlStr);

            SetHeaderValue(request.Headers, Constants.CONTENT_TYPE, Constants.CONTENT_JSON);

            // Each call generates a fresh trace id, so a resent block gets a different id.
            SetHeaderValue(request.Headers, Constants.Sys_Evt_Trace_Id, DateUtil.getSysTraceId());

            SetHeaderValue(request.Headers, Constants.File_Encryption, head.FileEnc);

            SetHeaderValue(request.Headers, Constants.Block_Index, head.BLOCKINDEX.ToString());

            SetHeaderValue(request.Headers, Constants.File_ID, head.FileID);

            SetHeaderValue(request.Headers, Constants.Session_Id, head.SessionID);

            SetHeaderValue(request.Headers, Constants.Block_Size, head.BlockSize);
           
        }

        /// <summary>
        /// 设置请求头里面的属性
        /// </summary>
        /// <param name="header">请求头</param>
        /// <param name="name">name</param>
        /// <param name="value">value</param>
        public static void SetHeaderValue(WebHeaderCollection header, string name, string value) {

            // Writing through the non-public InnerCollection property lets names that
            // WebHeaderCollection restricts, such as Content-Type, be set without the
            // ArgumentException the public setters throw. The NameValueCollection indexer replaces
            // any existing value for the name.
            PropertyInfo pi = typeof(WebHeaderCollection).GetProperty("InnerCollection",

            BindingFlags.Instance | BindingFlags.NonPublic);

            // If the runtime has no such property, pi is null and the header is silently left
            // unset.
            if (pi != null) {

                NameValueCollection baseHeader = pi.GetValue(header, null) as NameValueCollection;

                baseHeader[name] = value;

            }

        }

        /// <summary>
        /// 发送请求
        /// </summary>
        /// <param name="urlStr">urlstr</param>
        /// <param name="reqBytes">reqbytes</param>
        /// <param name="head">请求头</param>
        /// <param name="off">起始位置</param>
        /// <param name="len">长度</param>
        /// <returns>resp</returns>
        private static Dictionary<string, Object> sendRequest(string urlStr, byte[] reqBytes, TransferRequestHead head, int off, int len)
        {
            Stream reqestStream = null;
            HttpWebResponse response = null;
            // Starts as failure, so any exception leaves status failed and respValue null in the
            // returned dictionary.
            string status = Constants.BLOCK_FAILED;
            byte[] respValue = null;
            Dictionary<string, Object> result = new Dictionary<string, object>();

            try
            {
                //发送请求
                ServicePointManager.ServerCertificateValidationCallback = RemoteCertificateValidationCallback;//注册服务器证书验证回调
                // Both settings are process-wide and are reassigned on every call, so they apply
                // to all other HTTP connections in the process too.
                ServicePointManager.DefaultConnectionLimit = 50;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(urlStr);
                // The client certificate is loaded from ConfigFile.KEY_PATH on each call. A
                // missing or unreadable file throws and ends in the catch below.
                X509Certificate clientCertificate = new X509Certificate(ConfigFile.KEY_PATH);
                request.ClientCertificates.Add(clientCertificate);
                request.Method = "POST";
                // Adds a Range header of bytes=0-10000000 to the POST.
                request.AddRange(0, 10000000);
                addRequestHead(urlStr, head, request);//添加请求头

                //获取请求输出流  
                reqestStream = request.GetRequestStream();
                // Only len bytes from off are written; a null reqBytes throws here and is caught below.
                reqestStream.Write(reqBytes, off, len);
                // Set after the body is written, so it bounds GetResponse at 50 seconds but not
                // the GetRequestStream call above.
                request.Timeout = 50000;
                //获取响应数据
                response = (HttpWebResponse)request.GetResponse();
                using (Stream responseStream = response.GetResponseStream())
                {
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        int length = 0;
                        // Copies the body in 1024-byte chunks until Read returns 0. A 2500-byte
                        // body reads 1024, 1024, 452, then 0, and the last zero-length Write adds
                        // nothing.
                        do
                        {
                            byte[] cache = new byte[1024];
                            length = responseStream.Read(cache, 0, cache.Length);
                            memoryStream.Write(cache, 0, length);
                        } while (responseStream.CanRead && length > 0);
                        //转换格式
                        respValue = memoryStream.ToArray();
                    }
                }
                {
                    // StatusCode.ToString() yields the enum name, for example "OK" for 200.
                    // GetResponse throws WebException for 4xx and 5xx replies, so those reach the
                    // catch rather than this branch.
                    if (!Constants.BLOCK_SUCCESS_STATUS.Equals(response.StatusCode.ToString()))
                    {
                        status = Constants.BLOCK_FAILED;
                    }
                    else
                    {
                        status = Constants.BLOCK_SUCCESS;
                    }
                }
            }
            catch (Exception e)
            {
                // The exception is logged and swallowed, so callers only see the failed status and
                // a null respValue.
                log.Error("下载文件调用HTTPS服务失败", e);
            }
            finally
            {
                if (reqestStream != null)
                {
                    reqestStream.Dispose();
                }
                if (response != null)
                {
                    response.Close();
                }
            }
            // upload reads only "respValue", and download hands both entries back to its caller.
            result.Add("status", status);
            result.Add("respValue", respValue);
            return result;
        }

        /// <summary>
        /// 服务器证书验证回调
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="certificate">certificate</param>
        /// <param name="chain">chain</param>
        /// <param name="sslPolicyErrors">sslPolicyErrors</param>
        /// <returns>无错误时为true，否则为false</returns>
        public static bool RemoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // Accepts the server certificate only when default validation found no error at all. A
            // name mismatch, chain error or missing certificate returns false, which fails the TLS
            // handshake and surfaces as an exception in sendRequest.
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
