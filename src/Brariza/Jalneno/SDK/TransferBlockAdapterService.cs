/*
 * Sends an upload or download request through either the HTTPS or the plain-HTTP adapter. The
 * choice is made from the scheme of the configured file server URL, not from the urlStr argument.
 * urlStr is passed on unchanged and only appears in the log when neither scheme matches. A null
 * result tells the caller that no transport was chosen.
 */
using System;
using System.Collections.Generic;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using log4net;
using Brariza.Cobp.SDK;
using log4net.Core;

namespace Brariza.Jalneno.SDK
{
    /**
	 * 通讯适配器类
	 */

    public class TransferBlockAdapterService
    {
        private static ILog log = LogManager.GetLogger("TransferBlockAdapterService");


        /**
         * 文件上传
         * 
         * @param urlStr
         * @param head
         * @param b
         * @param off
         * @param len
         * @return
         */

        public static byte[] upload(String urlStr, TransferRequestHead head, byte[] b, int off, int len)
        {
            // "https" is tested first because every HTTPS URL also starts with "http"; with the
            // order swapped, HTTPS servers would go to the plain-HTTP adapter.
            if (ConfigFile.FILE_SERVER_URL.StartsWith("https"))
            {
                return TransferHTTPSAdapterService.upload(urlStr, head, b, off, len);
            }
            else if (ConfigFile.FILE_SERVER_URL.StartsWith("http"))
            {
                return TransferHTTPAdapterService.upload(urlStr, head, b, off, len);
            }
            // Any other scheme falls through to here; the caller gets null rather than an
            // exception.
            log.Error("不能识别的通讯方式,url=[" + urlStr + "]");
            return null;
        }


        /**
         * 文件下载
         * 
         * @param urlStr
         * @param reqJson
         * @param head
         * @return
         */
        public static Dictionary<String, Object> download(String urlStr, Byte[] reqJson, TransferRequestHead head)
        {
            if (ConfigFile.FILE_SERVER_URL.StartsWith("https"))
            {
                return TransferHTTPSAdapterService.download(urlStr, reqJson, head);
            }
            else if (ConfigFile.FILE_SERVER_URL.StartsWith("http"))
            {
                return TransferHTTPAdapterService.download(urlStr, reqJson, head);
            }
            // Same fallback as upload: callers must handle a null dictionary.
            log.Error("不能识别的通讯方式,url=[" + urlStr + "]");
            return null;
        }



    }
}
