/*
 * Posts data to a file server over HTTP for chunked upload and for download. upload and download
 * put ConfigFile.FILE_SERVER_URL in front of the relative path and both go through sendRequest.
 * sendRequest builds the request, has addRequestHead copy the TransferRequestHead fields into
 * headers through SetHeaderValue, writes the body and reads the whole response into memory. Errors
 * inside the request are logged, not thrown. The outcome comes back in a dictionary whose "status"
 * key holds BLOCK_SUCCESS or BLOCK_FAILED and whose "respValue" key holds the response bytes or
 * null.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;

namespace Brariza.Cobp.SDK
{
    public class TransferHTTPAdapterService
    {
        /// <summary>
        /// One static logger is shared by all calls.
        /// </summary>
        private static ILog log = LogManager.GetLogger("TransferHTTPAdapterService");

        /// <summary>
        /// 发送请求
        /// </summary>
        /// <param name="urlStr"></param>
        /// <param name="head"></param>
        /// <param name="b"></param>
        /// <param name="off"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        public static byte[] upload(string urlStr, TransferRequestHead head, byte[] b, int off, int len)
        {
            urlStr = ConfigFile.FILE_SERVER_URL + "/" + urlStr;
            // Only len bytes starting at off are sent, so a caller can post one block of a larger
            // buffer without copying it. When the request fails, respValue is null and so is the
            // returned array.
            byte[] resp = (byte[])(sendRequest(urlStr, b, head, off, len)["respValue"]);
            
            // This progress line is logged whether or not the block succeeded, since status is not
            // checked here.
            log.Info(string.Format("当前上传总体进度={0}/{1}", head.BLOCKINDEX, head.BlOCKNUMS));
            
            return resp;
        }


        /// <summary>
        /// 发送请求
        /// </summary>
        /// <param name="urlStr"></param>
        /// <param name="reqJson"></param>
        /// <param name="head"></param>
        /// <returns></returns>
        public static Dictionary<string, object> download(string urlStr, byte[] reqJson, TransferRequestHead head)
        {
            urlStr = ConfigFile.FILE_SERVER_URL + "/" + urlStr;
            // reqJson must not be null, because its Length is read here, outside sendRequest's
            // catch. The whole array from offset 0 is sent, and unlike upload the caller gets the
            // full status map.
            return sendRequest(urlStr, reqJson, head, 0, reqJson.Length);
        }      
        
        
        private static void addRequestHead(String urlStr, TransferRequestHead head, HttpWebRequest request)
        {
            // Header names come from Constants, and every value goes through SetHeaderValue rather
            // than the collection's own setters.
            SetHeaderValue(request.Headers, Constants.APP_Key, head.appKey);

            SetHeaderValue(request.Headers, Constants.APP_Token, head.appToken);
            SetHeaderValue(request.Headers, Constants.IP_Adr, head.ipAdr);
            SetHeaderValue(request.Headers, Constants.MAC_Adr, head.macAdr);
            SetHeaderValue(request.Headers, Constants.Eqmt_ID_No, head.eqmtIdNo);
            SetHeaderValue(request.Headers, Constants.Txn_ModDsc, head.txnModDsc);
            // URI carries the full URL including the server prefix, and a new trace id is
            // generated for each request.
            SetHeaderValue(request.Headers, Constants.URI, urlStr);
            SetHeaderValue(request.Headers, Constants.CONTENT_TYPE, Constants.CONTENT_JSON);
            SetHeaderValue(request.Headers, Constants.Sys_Evt_Trace_Id, DateUtil.getSysTraceId());

            //传输字段
            log.Info("head.BLOCKINDEX.ToString():" + head.BLOCKINDEX.ToString());
            log.Info("head.FileID:" + head.FileID);
            log.Info("head.SessionID:" + head.SessionID);
            log.Info("head.BlockSize:" + head.BlockSize);
            SetHeaderValue(request.Headers, Constants.File_Encryption, head.FileEnc);
            // Block index is an integer turned into text; the other block fields are passed on as
            // strings unchanged.
            SetHeaderValue(request.Headers, Constants.Block_Index, head.BLOCKINDEX.ToString());
            SetHeaderValue(request.Headers, Constants.File_ID, head.FileID);
            SetHeaderValue(request.Headers, Constants.Session_Id, head.SessionID);
            SetHeaderValue(request.Headers, Constants.Block_Size, head.BlockSize);
        }
        #region SetHeaderValue
        /// <summary>
        /// Sets the header value.
        /// </summary>
        /// <param name="header">The header collection.</param>
        /// <param name="name">The header name.</param>
        /// <param name="value">The header value.</param>
        public static void SetHeaderValue(WebHeaderCollection header, string name, string value)
        {
            // Reflection reaches the non-public InnerCollection, so the value is written straight
            // into the underlying NameValueCollection and skips WebHeaderCollection's own handling
            // of restricted names such as Content-Type. Setting by name replaces any earlier
            // value.
            var property = typeof(WebHeaderCollection).GetProperty("InnerCollection",
                                                            BindingFlags.Instance | BindingFlags.NonPublic);
            // If the property is not found on the running framework, the header is silently not
            // set.
            if (property != null)
            {
                var collection = property.GetValue(header, null) as NameValueCollection;
                collection[name] = value;
            }
        }

        #endregion


        /// <summary>
        /// 调用HTTP服务
        /// </summary>
        /// <param name="urlStr">请求服务地址</param>
        /// <param name="reqBytes">上传文件字节数组</param>
        /// <param name="head">HTTP请求头</param>
        /// <param name="off">reqBytes的偏移量 </param>
        /// <param name="len">上传分片文件长度 </param>
        /// <returns></returns>
        private static Dictionary<string, object> sendRequest(string urlStr, byte[] reqBytes, TransferRequestHead head, int off, int len)
        {
            Stream reqStream = null;
            HttpWebResponse resp = null;
            // Status starts as failed, so any exception leaves it BLOCK_FAILED with respByte null.
            string status = Constants.BLOCK_FAILED;
            byte[] respByte = null;
            Dictionary<string, object> resultMap = new Dictionary<string, object>();

            try
            {
                // This connection limit is process-wide and is set again on every call.
                ServicePointManager.DefaultConnectionLimit = 50;
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(urlStr);
                request.Method = "POST";
                // Adds a Range header asking for bytes 0 to 10000000.
                request.AddRange(0, 10000000);
                
                addRequestHead(urlStr, head, request);
                
                // All headers must be set before this call, because HttpWebRequest rejects header
                // changes once the request stream is opened.
                reqStream = request.GetRequestStream();
                
                reqStream.Write(reqBytes, off, len); //发送请求数据
                
                // Timeout is in milliseconds, so 50 seconds.
                request.Timeout = 50000;
                
                //请求响应头
                resp = (HttpWebResponse)request.GetResponse();
                
                 using (Stream stream = resp.GetResponseStream())
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    int readbytes = 0;

                    // Copies the body in 1024-byte chunks until Read returns 0. A 2500-byte body
                    // takes reads of 1024, 1024, 452 and a final 0, leaving 2500 bytes in ms.
                    do
                    {
                        byte[] buf = new byte[1024];
                        readbytes = stream.Read(buf, 0, buf.Length);
                        ms.Write(buf, 0, readbytes);
                    } while (stream.CanRead && readbytes > 0);
                    respByte = ms.ToArray();
                }
            }

                // Compares the name of the HttpStatusCode value, such as "OK", with the
                // BLOCK_SUCCESS_STATUS text.
                if (!Constants.BLOCK_SUCCESS_STATUS.Equals(resp.StatusCode.ToString()))
                {
                    status = Constants.BLOCK_FAILED;
                }
                else
                {
                    status = Constants.BLOCK_SUCCESS;
                }
               
            }
            catch (Exception e)
            {
                // Error statuses that make GetResponse throw a WebException also land here and
                // yield BLOCK_FAILED.
                log.Error("下载文件调用HTTP服务失败", e);
            }
            finally
            {
                //如果没有调用close函数，则程序不会返回
                if (reqStream != null)
                {
                    // Both streams are released even after an exception, so the underlying
                    // connection is not left open.
                    reqStream.Dispose();
                }
                if (resp != null)
                {
                    resp.Close();
                }

            }
            //返回信息
            resultMap.Add("status", status);
            // respByte stays null whenever the response was not read to the end.
            resultMap.Add("respValue", respByte);
            return resultMap;
        }



    }
}
