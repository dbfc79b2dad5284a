/*
 * Holds what is needed to fetch one block of a file and turns the outcome into a small result
 * dictionary for TransferBlockService.download. call fetches the block, saves it and reports its
 * index, a status and, on success, its path. downloadBlock builds a request naming the file and
 * block, encrypts it with three keys, sends it through the adapter and decrypts the reply. Each
 * failure on the way yields an empty array, which call reports as DOWNLOAD_ERROR_CODE.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;
using log4net;
using Brariza.Cobp.SDK;

namespace Brariza.Jalneno.SDK
{
    public class TransferDownloadBlockThread
    {
        private static ILog log = LogManager.GetLogger("TransferDownloadBlockThread");

        /// <summary>
        /// This head is the one object the caller passes to every block, so downloadBlock sets its
        /// BLOCKINDEX just before sending.
        /// </summary>
        private TransferRequestHead blockHead;
        // URL
        private String strUrl;
        private int blockIndex;
        private String randomKey;
        private String cntrKey;
        private String syncKey;
        private String fileID;
        private String filePath;
        /// <summary>
        /// 线程构造函数
        /// </summary>
        /// <param name="strUrl">URL</param>
        /// <param name="blockIndex">已传文件分片在服务器的ID</param>
        /// <param name="randomKey">随机密钥</param>
        /// <param name="cntrKey"></param>
        /// <param name="syncKey">受控器密钥备份，之前登录的返回结果</param>
        /// <param name="fileID">文件ID</param>
        /// <param name="blockHead"></param>
        public TransferDownloadBlockThread(string filePath, String strUrl, int blockIndex, String randomKey, String cntrKey, String syncKey, string fileID,
                TransferRequestHead blockHead)
        {
            this.strUrl = strUrl;
            this.blockIndex = blockIndex;
            this.randomKey = randomKey;
            this.cntrKey = cntrKey;
            this.syncKey = syncKey;
            this.fileID = fileID;
            this.blockHead = blockHead;
            this.filePath = filePath;
        }
        /// <summary>
        /// The result always holds Block_Index and File_Download_Status; File_Path is added only on
        /// success, with status "00".
        /// </summary>
        public Dictionary<String, String> call()
        {
            Dictionary<String, String> output = new Dictionary<String, String>();
            log.Info("开始下载分片ID = " + blockIndex);
            // 下载
            byte[] retDownload = downloadBlock();
            // 保存文件
            if (retDownload == null || retDownload.Length == 0)
            {
                // An empty or null block is reported as failed without writing anything to disk.
                output.Add(Constants.Block_Index, blockIndex.ToString());
                output.Add(Constants.File_Download_Status, Constants.DOWNLOAD_ERROR_CODE);
                return output;
            }
            // 分片文件路径 filePath/fileID/blockIndex
            String fileblockSectionPath = filePath + "/" + fileID + "/" + blockIndex;
            log.Info(fileblockSectionPath);
            try
            {
                // saveBolckFile is given the folder, file id and index; the path logged and
                // returned is built from the same three parts.
                if (FileUtil.saveBolckFile(filePath, fileID, blockIndex, retDownload))
                {
                    output.Add(Constants.Block_Index, blockIndex.ToString());
                    output.Add(Constants.File_Path, fileblockSectionPath);
                    output.Add(Constants.File_Download_Status, "00");
                    return output;
                }
            }
            catch (SDKException e)
            {
                // Only SDKException is caught here; a false return and a caught exception both
                // fall through to the failure result.
                log.Error(e);
            }
            output.Add(Constants.Block_Index, blockIndex.ToString());
            output.Add(Constants.File_Download_Status, Constants.DOWNLOAD_ERROR_CODE);
            return output;
        }

        /// <summary>
        /// 下载文件
        /// </summary>
        /// <returns>返回文件字节码</returns>
        private byte[] downloadBlock()
        {
            // Setting the index on the shared head must come before the download call, which sends
            // this head with the request.
            blockHead.BLOCKINDEX = blockIndex;

            // 创建文件下载请求的内容
            StringBuilder reqJson = new StringBuilder("{");
            JsonUtil.appendField(reqJson, Constants.File_ID, fileID, true);
            JsonUtil.appendField(reqJson, Constants.Block_Index, blockIndex.ToString(), false);
            String reqJsonStr = reqJson.ToString();

            // 包装为json文本
            StringBuilder transferJsonBuilder = new StringBuilder("{");
            // The inner head is an empty object; the data part names the file and the 1-based
            // block index.
            JsonUtil.appendStruct(transferJsonBuilder, Constants.TRAN_MESSAGE_HEAD_NAME, "{}", true);
            JsonUtil.appendStruct(transferJsonBuilder, Constants.TRAN_MESSAGE_DATA_NAME, reqJsonStr, false);
            String transferStr = transferJsonBuilder.ToString();
            byte[] body = new byte[0];
            try
            {
                // When encryption fails, no request is sent and the block counts as failed.
                body = CommonSecurityService.encryService(transferStr, randomKey, cntrKey, syncKey);
            }
            catch (SDKException e)
            {
                log.Error(e);
                return new byte[0];
            }
            byte[] ret = new byte[0];

            try
            {
                log.Info("strUrl:" + strUrl);
                Dictionary<string, object> downloadResult = TransferBlockAdapterService.download(strUrl, body, blockHead);
                // The raw reply bytes are kept before the status check because a failed reply
                // carries an encrypted error message instead of block data.
                ret = (Byte[])downloadResult["respValue"];
                string state = downloadResult["status"].ToString();
                //文件服务器返回的报文是由content-length指定的，无法通过长度判断响应报文是否正常
                if (Constants.BLOCK_FAILED.Equals(state))
                {
                    // The error body is decrypted with decryService, not AesDecryptThird, so its
                    // message can be logged. The block is then treated as failed.
                    Dictionary<string, object> errorResult = CommonSecurityService.decryService(ret, randomKey, cntrKey);
                    string errorMessage = errorResult["respValue"].ToString();
                    log.Error("文件服务器异常错误报文为:" + errorMessage);
                    //置为空
                    ret = new byte[0];
                    throw new SDKException(SDKEnum.SDK0100055);
                }
            }
            catch (Exception e)
            {
                // Also an error reply that came with no body, which leaves ret null.
                log.Error(e);
                ret = new byte[0];
            }
            //文件分片的日志打印
            log.Info($"[文件分片:{blockIndex}] 收到加密分片,大小为[{ret.Length}] Byte");
            try
            {
                // Block data is decrypted with the random key alone; an exception here is logged
                // and ends as an empty result.
                return AESUtil.AesDecryptThird(ret, randomKey);
            }
            catch (Exception e)
            {
                log.Error("文件解密失败", e);
            }
            // Reached only after a decryption exception; call then reports this block as failed.
            return new byte[0];
        }

    }
}
