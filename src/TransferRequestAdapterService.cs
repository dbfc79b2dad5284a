/*
 * Picks the transport for a business request from the scheme of ConfigFile.FILE_SERVER_URL, not of
 * urlStr, and forwards the call unchanged to the HTTPS or HTTP adapter.
 */
using log4net;
using System;

namespace Brariza.Cobp.SDK
{
    /// <summary>
    /// 传输请求适配器服务接口
    /// </summary>
    public class TransferRequestAdapterService
    {
        private static ILog log = LogManager.GetLogger("TransferRequestAdapterService");

        /// <summary>
        /// 按通讯方式发送数据
        /// </summary>
        /// <param name="urlStr">urlStr</param>
        /// <param name="reqJson">reqJson</param>
        /// <param name="head">SDKRequestHead</param>
        /// <returns>resp</returns>
        public static Byte[] post(string urlStr, Byte[] reqJson, SDKRequestHead head)
        {
           
            // "https" is tested first because every https URL also starts with "http". The test is
            // case-sensitive, and any other prefix is logged and yields null.
            if (ConfigFile.FILE_SERVER_URL.StartsWith("https"))
            {
                return BussinessHTTPSAdapterService.post(urlStr, reqJson, head);
            }
            else if (ConfigFile.FILE_SERVER_URL.StartsWith("http"))
            {
                return BussinessHTTPAdapterService.post(urlStr, reqJson, head);
            }
            else
                log.Error("不能识别的通讯方式,url=[" + urlStr + "]");
            return null;
        }
    }
}
