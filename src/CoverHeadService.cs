/*
 * Replaces the head of a JSON request with a serialized SDKRequestHead, keeps only its data
 * member, and returns the rebuilt text with the head first.
 */
using Newtonsoft.Json;
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace Brariza.Cobp.SDK
{
    /// <summary>
    /// 对报文的头做封装
    /// </summary>
    public class CoverHeadService
    {
        private static ILog log = LogManager.GetLogger("CoverHeadService");

        public static String cover(SDKRequestHead head, String json)
        {
            String reqHeadStr = JsonConvert.SerializeObject(head);

            // Without a data member the indexer throws KeyNotFoundException; every other top-level
            // member, the old head included, is dropped.
            Dictionary<String, Object> requestMap = JsonConvert.DeserializeObject<Dictionary<String, Object>>(json);
            Object sendValue = requestMap[Constants.TRAN_MESSAGE_DATA_NAME];

            String reqDataStr = JsonConvert.SerializeObject(sendValue, Formatting.Indented);
            StringBuilder requestJson = new StringBuilder("{");
            JsonUtil.appendStruct(requestJson, Constants.TRAN_MESSAGE_HEAD_NAME, reqHeadStr, true);
            JsonUtil.appendStruct(requestJson, Constants.TRAN_MESSAGE_DATA_NAME, reqDataStr, false);

            return requestJson.ToString();
        }
    }
}
