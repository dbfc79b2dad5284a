/*
 * Moves a file to and from the file server as fixed-size, AES-encrypted blocks and reports each
 * outcome as a JSON string built by generateTransferJson. Downloads fetch blocks 1..n one at a
 * time into separate block files, merge them and check the merged file's MD5. uploadNormal and
 * uploadResume copy the server-issued block size, session, file id and keys into FileInformation
 * and a request head. They then call uploadBlock, which sends every block, or uploadSpecificBlock,
 * which sends only queued indices. uploadBlock hands blocks that threw to uploadSpecificBlock for
 * one retry. One TransferRequestHead object is rewritten for each block sent, and failures are
 * counted against a tolerance that drops to 30% of the blocks once the count reaches
 * MAX_UPLOAD_FALUT_NUM.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using log4net;
using Brariza.Cobp.SDK;

namespace Brariza.Jalneno.SDK
{
    /// <summary>
    /// Stateless apart from the logger: every method is static and works only on the
    /// FileInformation, head and queues passed in.
    /// </summary>
    public class TransferBlockService
    {
        private static ILog log = LogManager.GetLogger("TransferBlockService");


        /// <summary>
        /// Used only as the cap passed to ThreadPool.SetMaxThreads; the download loop itself runs
        /// each block synchronously.
        /// </summary>
        private const int THREAD_NUM = 5;

        /// <summary>
        /// 文件下载
        /// </summary>
        /// <param name="strUrl">URL</param>
        /// <param name="filePath">文件保存路径</param>
        /// <param name="saveFileName">文件重命名</param>
        /// <param name="fileInfo">文件对象</param>
        /// <returns></returns>
        public static String download(String strUrl, String filePath,String saveFileName, FileInformation fileInfo)
        {

            // Block count is size / block size rounded up, the blocks that hold data. For example,
            // 10000 / 4096 gives 3, and 8192 / 4096 gives 2.
            int number = (int)((fileInfo.FileSize + fileInfo.BlockSize - 1) / fileInfo.BlockSize);

            // The keys and ids are copied out once, and every block task gets the same values.
            String randomKey = fileInfo.RandomKey;
            String cntrKey = fileInfo.CntrKey;
            String syncKey = fileInfo.SyncKey;
            String fileID = fileInfo.FileId;
            String traceId = fileInfo.FileOriTraceId;
            String authCode = fileInfo.AuthCode;
            String token = fileInfo.Token;
            // FileSize / 1024 is integer division, so the logged size is in whole KiB, rounded
            // down.
            log.Info("需要下载的文件:" + fileInfo.FileName + ",文件MD5:" + fileInfo.FileMD5 + ",总大小:" + fileInfo.FileSize / 1024 + ",总分片数:" + number);



            //文件下载是int类型的BlOCKINDEX下载第几块分片文件在分片线程类中设置
            string jsonstr = "{}";
            // One head is built for the whole download with an empty JSON body; each block task
            // sets its own BLOCKINDEX on this shared object before sending.
            TransferRequestHead reqHead = PackHeadService.packUploadReqHeadByJson("FileTransfer", jsonstr, token);
            reqHead.eqmtIdNo = "000000";
            reqHead.BlockSize = fileInfo.BlockSize.ToString();
            // Tells the server the total block count computed above, e.g. 3 for a 10000-byte file
            // in 4096-byte blocks.
            reqHead.BlOCKNUMS = number;
            reqHead.SessionID = fileInfo.CurrentSessionId;
            // Failed indices go into the response JSON; successful ones map index to block file
            // path for the merge.
            List<int> failedBlockList = new List<int>();
            Dictionary<int, String> retDownMap = new Dictionary<int, String>();
            //设置线程池最大线程数
            ThreadPool.SetMaxThreads(THREAD_NUM, THREAD_NUM);
            //下载准备
            for (int i = 1; i <= number; i++)
            {
                // Blocks are downloaded one after another in index order: call() runs on this
                // thread and returns before the next block starts.
                TransferDownloadBlockThread threadTask = new TransferDownloadBlockThread(filePath, strUrl, i, randomKey, cntrKey, syncKey, fileID, reqHead);
                Dictionary<String, String> retDown = threadTask.call();
                // call() always puts Block_Index in its result, so the branch is chosen by the
                // status alone. Any status other than DOWNLOAD_ERROR_CODE, including "00", counts
                // as success and must come with a File_Path entry.
                if (retDown.ContainsKey(Constants.Block_Index)
                         && Constants.DOWNLOAD_ERROR_CODE.Equals(retDown[Constants.File_Download_Status]))
                {
                    // 如果失败放至一个List
                    failedBlockList.Add(Int32.Parse(retDown[Constants.Block_Index]));
                }
                else
                {
                    //成功就把地址存到map集合中
                    retDownMap.Add(int.Parse(retDown[Constants.Block_Index]), retDown[Constants.File_Path]);
                }

            }
            // 所有分片下载完后按顺序合并文件
            List<String> blockPathList = new List<String>();
            // The merge list is filled in the dictionary's enumeration order of the saved block
            // paths.
            foreach (String item in retDownMap.Values)
            {
                blockPathList.Add(item);
            }            
            // The merge is attempted only when no block failed; a single failed block skips
            // straight to the failure JSON with the failed indices.
            if (failedBlockList.Count == 0)
            {
                String path = filePath + "/";
                // When the caller passes UNDEFINED_FILE_NAME, the file's own name from
                // FileInformation is used instead.
                if (saveFileName.Equals(Constants.UNDEFINED_FILE_NAME))
                {
                    path += fileInfo.FileName;
                }
                else
                {
                    path += saveFileName;
                }
                // 合并文件
                if (!FileUtil.saveMergeFile(blockPathList, path))
                {
                    // A failed merge is only logged; the MD5 check below then decides the outcome,
                    // so a broken merge still ends as a download failure.
                    log.Info(new SDKException(SDKEnum.SDK0100061));
                }
                // 校验文件
                if (fileInfo.FileMD5.Equals(FileUtil.getFileMD5(path)))
                {
                    // Success requires the merged file's MD5 to equal the expected FileMD5; a
                    // mismatch falls through to the failure result with an empty failed list.
                    return generateTransferJson(fileInfo, "文件下载成功", Constants.BUSSNIESS_SUCC_CODE, null, traceId, authCode);
                }
            }
            // Reached either with failed blocks or with all blocks present but a failed MD5 check,
            // in which case failedBlockList is empty.
            return generateTransferJson(fileInfo, "文件下载失败", Constants.DOWNLOAD_ERROR_CODE, failedBlockList, traceId, authCode);
        }

        /// <summary>
        /// 实体转json
        /// </summary>
        /// <param name="file"></param>
        /// <param name="resp"></param>
        /// <param name="respCode"></param>
        /// <param name="list"></param>
        /// <param name="traceID"></param>
        /// <returns></returns>
        private static string generateTransferJson(FileInformation file, string resp, string respCode, List<int> list, string traceID, string authCode)
        {
            // head
            StringBuilder head = new StringBuilder("{");
            // The head object gets trace id, response code and response text; true is passed for
            // every field except the last one of each object.
            JsonUtil.appendField(head, Constants.Sys_Evt_Trace_Id, traceID, true);
            JsonUtil.appendField(head, Constants.Txn_Rsp_Cd_Dsc, respCode, true);
            JsonUtil.appendField(head, Constants.Txn_Rsp_Inf, resp, false);
            string headStr = head.ToString();

            // body
            StringBuilder body = new StringBuilder("{");
            // The body repeats the file's identity fields from FileInformation so the caller can
            // match the result to the file.
            JsonUtil.appendField(body, Constants.SYS_RESP_DESC, "02", true);
            JsonUtil.appendField(body, Constants.File_ID, file.FileId, true);
            JsonUtil.appendField(body, Constants.File_Size, file.FileSize.ToString(), true);
            JsonUtil.appendField(body, Constants.File_Name, file.FileName, true);
            JsonUtil.appendField(body, Constants.File_MD5, file.FileMD5, true);
            JsonUtil.appendField(body, Constants.File_Type, file.FileType, true);
            JsonUtil.appendField(body, Constants.Auth_Code, file.AuthCode, true);
            StringBuilder blockListString = new StringBuilder("[");
            // Builds the list as comma-joined indices and drops the trailing comma, e.g. [3,7]. A
            // null or empty list gives [].
            if (list != null && list.Count > 0)
            {
                foreach (int blockIndex in list)
                {
                    blockListString.Append(blockIndex + ",");
                }
                blockListString.Remove(blockListString.Length - 1, 1);
            }
            blockListString.Append("]");
            JsonUtil.appendField(body, Constants.Failed_Block_List, blockListString.ToString(), false);
            string bodyStr = body.ToString();

            // 拼接上传结果Json
            StringBuilder transferJson = new StringBuilder("{");
            // Wraps the two objects as the head and data members of one outer object, which is the
            // string every transfer method returns.
            JsonUtil.appendStruct(transferJson, Constants.TRAN_MESSAGE_HEAD_NAME, headStr, true);
            JsonUtil.appendStruct(transferJson, Constants.TRAN_MESSAGE_DATA_NAME, bodyStr, false);
            return transferJson.ToString();
        }

        /// <summary>
        /// 文件上传（分片）
        /// 使用正常上传
        /// </summary>
        /// <param name="fileInformation">文件对象</param>
        /// <param name="randomKey">随机密钥</param>
        /// <param name="cntrKey">二级密钥</param>
        /// <param name="respMap">前置返回的内容</param>
        /// <returns></returns>
        public static String uploadNormal(FileInformation fileInformation, string randomKey, string cntrKey, Dictionary<String, String> respMap, string token)
        {
            // 分块大小
            String blockSize = respMap[Constants.Block_Size];
            // 流水
            String sessionId = respMap[Constants.Session_Id];
            // 文件id
            String fileID = respMap[Constants.File_ID];
            // 权限码
            String authCode = respMap[Constants.Auth_Code];
            // head头部处理
            StringBuilder reqJson = new StringBuilder("{");
            // The request body carries only the file id; packUploadReqHeadByJson builds the head
            // around it with the token.
            JsonUtil.appendField(reqJson, Constants.File_ID, fileID, false);
            string reqJsonStr = reqJson.ToString();
            TransferRequestHead reqHead = PackHeadService.packUploadReqHeadByJson("FileTransfer", reqJsonStr, token);
            reqHead.eqmtIdNo = "000000";// 设备id
            reqHead.FileID = fileID;// 瘦客户端不用
            reqHead.SessionID = sessionId;
            // New FileInformation
            fileInformation.BlockSize = Int32.Parse(blockSize);
            fileInformation.RandomKey = randomKey;
            fileInformation.CntrKey = cntrKey;
            fileInformation.FileId = fileID;
            fileInformation.AuthCode = authCode;
            // The head gets no BlockSize here: uploadBlock sets it per block to the encrypted
            // length.
            return uploadBlock("fileinfo/fileUpLoad", fileInformation, reqHead);
        }


        /// <summary>
        /// Resumes an upload by sending only the blocks the server's bitmap marks as missing.
        /// Unlike uploadNormal, it leaves fileInformation.FileId as it is, but uploadSpecificBlock
        /// copies it from head.FileID.
        /// </summary>
        public static String uploadResume(FileInformation fileInformation, string randomKey, string cntrKey, Dictionary<String, String> respMap, string token)
        {
            int blockSize = Int32.Parse(respMap[Constants.Block_Size]);
            string sessionId = respMap[Constants.Session_Id];
            // 文件id
            string fileID = respMap[Constants.File_ID];
            // 上次断点的分片bitmap
            string lastBitmap = respMap[Constants.Block_Index];

            Queue<int> uploadQueue = new Queue<int>();
            // Ceiling division gives the real number of blocks, e.g. 10000 bytes in 4096-byte
            // blocks gives 3.
            long count = (fileInformation.FileSize + blockSize - 1) / blockSize;

            // The bitmap arrives as Base64; each decoded byte holds the state of eight consecutive
            // blocks.
            byte[] arrays = Convert.FromBase64String(lastBitmap);
            //解析bitmap为二进制字符串
            StringBuilder bitmap = new StringBuilder("");
            for (int i = 0; i < arrays.Length; ++i)
            {
                // Each byte becomes eight characters, most significant bit first, zero-padded on
                // the left. For example, 5 becomes 00000101, so block 1 of that byte is the
                // leftmost character.
                String binaryString = Convert.ToString(arrays[i], 2).PadLeft(8, '0');
                bitmap.Append(binaryString);
            }

            //获取未上传的分片索引
            string blockIndex = bitmap.ToString().Substring(0, (int)count);
            int index = 1;
            foreach (char c in blockIndex)
            {
                // A 0 bit marks a block not yet stored; indices are 1-based and enqueued in
                // ascending order. With 1101, only block 3 is queued.
                if ('0'.Equals(c)) uploadQueue.Enqueue(index);
                index++;
            }

            StringBuilder reqJson = new StringBuilder("{");
            JsonUtil.appendField(reqJson, Constants.File_ID, fileID, false);
            string reqJsonStr = reqJson.ToString();
            TransferRequestHead reqHead = PackHeadService.packUploadReqHeadByJson("FileTransfer", reqJsonStr, token);
            reqHead.eqmtIdNo = "000000";// 设备id
            reqHead.FileID = fileID;// 瘦客户端不用
            reqHead.SessionID = sessionId;
            // Unlike the normal path, the head's BlockSize is set once to the plain block size,
            // because uploadSpecificBlock does not overwrite it per block.
            reqHead.BlockSize = blockSize.ToString();
            fileInformation.BlockSize = blockSize;
            fileInformation.RandomKey = randomKey;
            fileInformation.CntrKey = cntrKey;
            fileInformation.AuthCode = respMap[Constants.Auth_Code];
            // The queue is ascending, which uploadSpecificBlock needs because it reads the file
            // only once, front to back.
            return uploadSpecificBlock("fileinfo/fileUpLoad", fileInformation, reqHead, uploadQueue);
        }



        /// <summary>
        /// 正常上传
        /// </summary>
        /// <param name="strUrl">URL</param>
        /// <param name="fileInfo">文件对象</param>
        /// <param name="head">请求头</param>
        /// <returns></returns>
        public static String uploadBlock(String strUrl, FileInformation fileInfo, TransferRequestHead head)
        {
            String randomKey = fileInfo.RandomKey;
            // 三级密钥是用于加密
            String cntrKey = fileInfo.CntrKey;
            // 只涉及返回traceID
            string traceId = fileInfo.FileOriTraceId;
            string authCode  = fileInfo.AuthCode;
            // Blocks that threw locally go to uploadQueue and get one retry; blocks the server
            // rejected go to faultFeedBackQueue and are not retried, but they make the whole
            // upload fail.
            Queue<int> uploadQueue = new Queue<int>();
            Queue<int> faultFeedBackQueue = new Queue<int>();

            int indexer = 1;
            // The count is size / block size + 1, one more than the blocks when the size is a
            // whole multiple of the block size.
            int blockNum = (int)(fileInfo.FileSize / fileInfo.BlockSize) + 1;
            int faultnum = blockNum;
            int count = 0;
            // A missing file returns the SDK0100007 result at once, without contacting the server.
            if (File.Exists(fileInfo.FilePath))
            {
                int len = 0;
                byte[] b = new byte[fileInfo.BlockSize];
                //长度的30%作为可忍受的范围
                if (blockNum >= Constants.MAX_UPLOAD_FALUT_NUM)
                {
                    // Tolerance example: 20 blocks at or above the threshold give ceil(20 × 0.3) =
                    // 6. Below the threshold, the tolerance equals blockNum. No more failures than
                    // blocks can occur, so the loop then never stops early.
                    faultnum = (int)Math.Ceiling(faultnum * 0.3);
                }
                // The same head object is reused for every block; only BLOCKINDEX, SliceEncMD5 and
                // BlockSize change between sends.
                head.BlOCKNUMS = blockNum;

                using (FileStream fs = new FileStream(fileInfo.FilePath, FileMode.Open, FileAccess.Read))
                {
                    // The buffer is reused, so each chunk is copied out by its real length: the
                    // last chunk is usually shorter than BlockSize.
                    while ((len = fs.Read(b, 0, b.Length)) != 0)
                    {

                        //超过阈值则不允许继续上传
                        if(count > faultnum)
                        {
                            break;
                        }

                        try
                        {
                            byte[] newbyte = new byte[len];
                            Buffer.BlockCopy(b, 0, newbyte, 0, len);

                            // Each block is encrypted on its own, and its MD5 and length are taken
                            // from the encrypted bytes, which are what the server receives.
                            newbyte = AESUtil.AesEncryptSec(newbyte, randomKey);
                            // indexer is 1-based and advances once per chunk read, whether the
                            // send succeeded, was rejected or threw.
                            head.BLOCKINDEX = indexer;
                            head.SliceEncMD5 = FileUtil.getMd5Array(newbyte);
                            head.BlockSize = newbyte.Length.ToString();

                            byte[] rb = TransferBlockAdapterService.upload(strUrl, head, newbyte, 0, newbyte.Length);
                            // 响应报文
                            Dictionary<String, Object> retMap = CommonSecurityService.decryServiceForFile(rb, randomKey, cntrKey);
                            string respJson = retMap["respValue"].ToString();
                            Dictionary<String, Dictionary<String, String>> respMap = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(respJson);
                            Dictionary<String, String> respHead = respMap[Constants.TRAN_MESSAGE_HEAD_NAME];
                            // The limit code stops the whole upload at once and hands the server's
                            // decrypted JSON back unchanged.
                            if (respHead[Constants.Txn_Rsp_Cd_Dsc].Equals(Constants.OVER_LITMITATION))
                            {
                                return respJson;
                            }
                            // Either success code counts as success. Any other code is a server
                            // rejection, which is counted toward the tolerance but not queued for
                            // retry.
                            if (!respHead[Constants.Txn_Rsp_Cd_Dsc].Equals(Constants.BUSSNIESS_SUCC_CODE)
                                    && !respHead[Constants.Txn_Rsp_Cd_Dsc].Equals(Constants.SUCC_CODE))
                            {
                                // 记录下上传失败的分片
                                faultFeedBackQueue.Enqueue(indexer);
                                // 记录下单次失败分片总数
                                log.Info("流水号" + respHead[Constants.Sys_Evt_Trace_Id] + " 当前文件分片上传失败，错误码[" + respHead[Constants.Txn_Rsp_Cd_Dsc] + "]" + respHead[Constants.Txn_Rsp_Inf]);
                                count += 1;
                            }
                        }
                        catch (Exception e)
                        {
                            // Exceptions come from encryption, transport, decryption or parsing; a
                            // null reply from the adapter also ends here. The block is queued for
                            // retry.
                            log.Error("分片上传失败", e);
                            count += 1;
                            // 记录下上传失败的分片
                            uploadQueue.Enqueue(indexer);
                        }
                        // The tolerance check at the top of the loop runs before the next read, so
                        // the upload stops right after the failure that exceeds it.
                        indexer += 1;
                    }
                }
            }
            else
            {
                log.Info("待上传文件不存在");
                log.Info(new SDKException(SDKEnum.SDK0100007));
                return generateTransferJson(fileInfo, SDKExceptionEnums.GetEnumDescription(SDKEnum.SDK0100007), "SDK0100007", null, traceId, authCode);
            }
            // 重传失败的分片
            if (uploadQueue.Count > 0 && count <= faultnum)
            {
                // When every failed block was one that threw, and so was sent again, the retry's
                // result is the upload's. Blocks the server rejected still fail the upload below.
                String retryResult = uploadSpecificBlock(strUrl, fileInfo, head, uploadQueue);
                if (faultFeedBackQueue.Count == 0)
                {
                    return retryResult;
                }
            }
            // 出现重传失败或者排队后继续失败分片
            if (count > 0 && count <= faultnum)
            {
                // Any failure that was not cleared by a retry is reported without a failed-block
                // list, e.g. a mix of thrown and rejected blocks.
                return generateTransferJson(fileInfo, "文件上传失败", "SDK0100055", null, traceId, authCode);
            }
            else if (count > 0 && count > faultnum)
            {
                // 失败数大于设定阈值，整个文件重新上传
                return generateTransferJson(fileInfo, "文件上传失败，过多分片失败，请检查日志", "SDK0100055", null, traceId, authCode);
            }

            // Reached only when count is 0, meaning every block got a success code on the first
            // pass.
            return generateTransferJson(fileInfo, "文件上传成功", Constants.BUSSNIESS_SUCC_CODE, null, traceId, authCode);
        }

        /// <summary>
        /// 分片上传（分片）
        /// </summary>
        /// <param name="strUrl">URL</param>
        /// <param name="fileInfo">文件对象</param>
        /// <param name="head">请求头</param>
        /// <param name="uploadQueue">待上传的分片索引</param>
        /// <returns></returns>
        public static String uploadSpecificBlock(String strUrl, FileInformation fileInfo, TransferRequestHead head, Queue<int> uploadQueue)
        {
            // The file id in the result JSON is taken from the head, so the result matches the id
            // the server issued.
            fileInfo.FileId = head.FileID;
            //三级密钥是用于加密  
            String randomKey = fileInfo.RandomKey;
            String cntrKey = fileInfo.CntrKey;
            //只涉及返回traceID
            String traceId = fileInfo.FileOriTraceId;
            string authCode = fileInfo.AuthCode;
            List<int> failedBlockIndex = new List<int>();
            List<int> faultFeedBackBlockIndex = new List<int>();
            int indexer = 1;
            int count = 0;
            int len = 0;
            // The tolerance counts only the queued blocks, e.g. 10 queued at or above the
            // threshold allow ceil(10 × 0.3) = 3 failures.
            int faultnum = uploadQueue.Count;
            if (uploadQueue != null && File.Exists(fileInfo.FilePath))
            {
                try
                {
                    //长度的30%作为可忍受的范围
                    if (uploadQueue.Count >= Constants.MAX_UPLOAD_FALUT_NUM)
                    {
                        faultnum = (int)Math.Ceiling(faultnum * 0.3);
                    }
                    byte[] b = new byte[fileInfo.BlockSize];
                    // The block count sent to the server is the number of blocks in this pass,
                    // taken before the first Dequeue.
                    head.BlOCKNUMS = uploadQueue.Count;
                    // An empty queue leaves index at 0, which no chunk matches, so nothing is sent.
                    int index = uploadQueue.Count > 0 ? uploadQueue.Dequeue() : 0;
                    // The whole file is read front to back, and every chunk is read even if it is
                    // skipped; only chunks whose position equals the current queued index are
                    // sent.
                    using (FileStream fs = new FileStream(fileInfo.FilePath, FileMode.Open, FileAccess.Read))
                    {
                        while ((len = fs.Read(b, 0, b.Length)) != 0)
                        {
                            if (count > faultnum)
                            {
                                break;
                            }

                            //按顺序读取
                            byte[] newByte = new byte[len];
                            Buffer.BlockCopy(b, 0, newByte, 0, len);
                            // Matching requires the queue to be ascending. After the last queued
                            // index is sent, index keeps that value, and later chunks have larger
                            // positions, so nothing more is sent.
                            if (index == indexer)
                            {
                                try
                                {
                                    head.BLOCKINDEX = indexer;
                                    newByte = AESUtil.AesEncryptSec(newByte, randomKey);
                                    head.SliceEncMD5 = FileUtil.getMd5Array(newByte);
                                    byte[] rb = TransferBlockAdapterService.upload(strUrl, head, newByte, 0, newByte.Length);

                                    // 解密服务器响应内容,响应内容必须解密后才能解析
                                    Dictionary<String, Object> retMap = CommonSecurityService.decryServiceForFile(rb, randomKey, cntrKey);
                                    String respJson = retMap["respValue"].ToString();
                                    Dictionary<String, Dictionary<String, object>> resdMap = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(respJson);
                                    Dictionary<String, Object> respHead = resdMap[Constants.TRAN_MESSAGE_HEAD_NAME];
                                    //开通限制，则退出
                                    if (respHead[Constants.Txn_Rsp_Cd_Dsc].Equals(Constants.OVER_LITMITATION))
                                    {
                                        // As in uploadBlock, the limit code ends the pass and
                                        // returns the server's JSON unchanged.
                                        return respJson;
                                    }
                                    if (!respHead[Constants.Txn_Rsp_Cd_Dsc].Equals(Constants.BUSSNIESS_SUCC_CODE)
                                            && !respHead[Constants.Txn_Rsp_Cd_Dsc].Equals(Constants.SUCC_CODE))
                                    {
                                        // 记录下上传失败的分片
                                        faultFeedBackBlockIndex.Add(indexer);
                                        // 记录下单次失败分片总数
                                        log.Info("流水号[" + respHead[Constants.Sys_Evt_Trace_Id] + "] 当前文件分片上传失败，" + "错误码" + respHead[Constants.Txn_Rsp_Cd_Dsc] + respHead[Constants.Txn_Rsp_Inf]);
                                        count += 1;
                                    }
                                    else
                                    {
                                        log.Info("文件分片上传成功,分片ID[" + index + "]");
                                    }
                                }
                                catch (Exception e)
                                {
                                    log.Error("断点续传分片失败", e);
                                    count += 1;
                                    // 记录下上传失败的分片
                                    failedBlockIndex.Add(indexer);
                                }
                                // The next index is taken after every attempt, whether it
                                // succeeded, was rejected or threw, so each queued block is tried
                                // once.
                                if (uploadQueue.Count > 0)
                                {
                                    index = uploadQueue.Dequeue();
                                }
                            }
                            indexer += 1;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Catches failures outside a single send, such as opening or reading the file.
                    // They count as one failure at the current position.
                    log.Error("断点续传分片失败", e);
                    count += 1;
                    // 记录下上传失败的分片
                    failedBlockIndex.Add(indexer);
                }
            }
            else
            {
                log.Info("待上传/下载的文件不存在", new SDKException(SDKEnum.SDK0100007));
                return generateTransferJson(fileInfo, SDKExceptionEnums.GetEnumDescription(SDKEnum.SDK0100007), "SDK0100007", null, traceId, authCode);
            }

            // Within the tolerance, the list carries every failed block, those that threw and those
            // the server rejected. Beyond it, the list carries blocks the server rejected.
            if (count > 0 && count <= faultnum)
            {
                // 生成重传报文
                failedBlockIndex.AddRange(faultFeedBackBlockIndex);
                // Thrown blocks come first in the list, then rejected ones, so the list is not in
                // index order.
                return generateTransferJson(fileInfo, "文件上传失败", "SDK0100055", failedBlockIndex, traceId, authCode);
            }
            else if (count > 0 && count > faultnum)
            {
                // 失败数大于设定阈值，整个文件重新上传
                return generateTransferJson(fileInfo, "文件上传失败，过多分片失败，请检查日志", "SDK0100055", faultFeedBackBlockIndex, traceId, authCode);
            }
            // Success when no queued block failed, and also when the queue was empty and nothing
            // was sent.
            return generateTransferJson(fileInfo, "文件上传成功", Constants.BUSSNIESS_SUCC_CODE, null, traceId, authCode);
        }

    }
}
