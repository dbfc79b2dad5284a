/*
 * Static entry points of a client SDK. init loads configuration and the key store, which the other
 * calls then read. Each business send first makes sure a token is current through
 * validateAndGenerateToken, which calls approveDev when needed. It then reads token, cntrKey and
 * syncKey from KeyStoreFactory's DicMap, builds a head, wraps head and data, encrypts them under a
 * fresh 16-character DEK, posts, decrypts the reply with the same DEK and hands the reply's dev
 * flag to CheckTokenService.refreshToken. sendFile and sendFileDownload go through send. upload
 * and download open with a sendTransfer request and pass the keys it returns on to
 * TransferBlockService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using System.IO;
using log4net;
using Brariza.Jalneno.SDK;

namespace Brariza.Cobp.SDK
{
    public class BrarizaSDK
    {
        /// <summary>
        /// Shared logger for the class; callBackEncrypt, callBackDecrypt and the JSON send variants
        /// write request bodies here in full.
        /// </summary>
        private static ILog log = LogManager.GetLogger("NBCBSDK");

        /// <summary>
        /// Set only after configuration and key store both load; once true, init returns at once
        /// and ignores any new arguments.
        /// </summary>
        private static bool isInit = false;

        /// <summary>
        /// Lock that serialises the loading work inside init.
        /// </summary>
        private static Object thisLock = new Object();

        /// <summary>
        /// Encrypts a callback response under a 16-character DEK made for this call only, never
        /// kept or returned; both the plain and the encrypted text are logged.
        /// </summary>
        public static String callBackEncrypt(String data)
        {
            /* 交易加密前的响应报文 */
            log.Info("交易加密前的响应报文:" + data);
            /* DEK生成 */
            String dek = StrUtil.CreateRandCdkeys(16);
            /* 报文加密 */
            String resData = CommonSecurityService.callbackEncryString(data, dek);
            log.Info("交易加密后的响应报文：" + resData);
            return resData;

        }

        /// <summary>
        /// Decrypts a callback request with the caller's private key; only the length of the plain
        /// text is logged, not its content.
        /// </summary>
        public static String callBackDecrypt(String data, String privateKey)
        {
            /* 交易加密前的请求报文 */
            log.Info("交易加密前的请求报文:" + data);
            /* 报文解密 */
            string m2 = CommonSecurityService.callbackDecryMessage(data, privateKey);
            log.Info("交易解密后的请求报文长度：" + m2.Length);
            return m2;
        }


        /// <summary>
        /// 初始化SDK
        /// </summary>
        /// <param name="path">配置文件根路径</param>
        /// <param name="configName">配置文件名</param>
        /// <returns></returns>
        public static bool init(String path,String configName, String privateKey)
        {
            // Reads the configuration file first, so a non-blank privateKey then overrides the
            // file's PRIVATE_KEY before the KeyStoreFactory instance is created. Any exception is
            // logged and gives false with isInit still false, so a later call tries again; success
            // returns true.
            if (!isInit)
            {
                lock (thisLock)
                {
                    try
                    {
                        ConfigFile.readConfig(path, configName);
                        if (!String.IsNullOrWhiteSpace(privateKey))
                        {
                            ConfigFile.PRIVATE_KEY = privateKey;
                        }
                        KeyStoreFactory.getInstance();
                        isInit = true;
                    }
                    catch (Exception e)
                    {
                        log.Error("初始化失败", e);
                        return false;
                    }
                    log.Info("初始化成功");
                }
            }
            return isInit;
        }
        /// <summary>
        /// 开发者身份认证
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, object> approveDev()
        {
            // Developer authentication: a head with no product, bean or token is encrypted under a
            // new DEK, posted to approveDev and decrypted with the same DEK. Success gives
            // whatever ApproveDevService.decry returns; any exception gives a map holding only
            // status 1, with no respValue.
            Dictionary<string, object> resMap = null;
            try
            {
                /* DEK生成 */
                string dek = StrUtil.CreateRandCdkeys(16);

                /* 组请求头报文 */
                SDKRequestHead head = PackHeadService.packReqHeadByBean(null, null, null);

                /* 进行开发者验证加密 */
                byte[] post = ApproveDevService.encry(head, dek);

                /* 调用业务接口 */
                byte[] res = BussinessAdapterService.post("approveDev", post, head);

                /* 响应解密 */
                resMap = ApproveDevService.decry(res, dek);
            }
            catch (Exception e)
            {
                resMap = new Dictionary<string, object>();
                resMap.Add("status", 1);
                log.Error("开发者验证异常",e);
            }

            return resMap;
        }

        /// <summary>
        /// 验证开发者、token刷新
        /// </summary>
        public static void validateAndGenerateToken(int approveStatus, String approveResp)
        {
            // Ensures the key store holds a usable token before a business call. A null, empty or
            // expired token triggers approveDev, and if the stored expiry still reads as past
            // afterwards approveDev runs once more. A non-zero approval status throws SDKException
            // SDK0100011 to the caller.
            Dictionary<String,String> dicMap = KeyStoreFactory.getInstance().DicMap;

            // A DicMap lacking the token or expirein key makes the indexer throw
            // KeyNotFoundException rather than give null; only a null DicMap leads to the null
            // path.
            String token = dicMap==null?null:dicMap["token"];
            String expirein =dicMap==null?null: dicMap["expirein"];
            long currentTime = getCurrentTimeStamp();

            // expirein is compared with getCurrentTimeStamp as epoch milliseconds: expirein 5000
            // against now 4000 gives 1000 > 0, so not expired. Equal or smaller values count as
            // expired, as does a missing value, and a non-numeric one makes long.Parse throw.
            bool expireTag = expirein == null ? true : long.Parse(expirein) - currentTime > 0 ? false : true;

            /*判断token是否过期，token为空或者已过期进行开发者身份认证*/
            if (token == null || "".Equals(token) || expireTag)
            {
                if (token == null || "".Equals(token))
                {
                    log.Warn("token初始化,开始验证开发者阶段");
                }
                if (token != null && !"".Equals(token))
                {
                    if (expireTag)
                    {
                        log.Warn("token失效,开始验证开发者阶段");
                    }
                }
                Dictionary<String, Object> devResMap = approveDev();
                // Throws SDKException SDK0100011 on any status other than 0; an approveDev failure
                // yields status 1 and no respValue, so it ends here before respValue is read.
                approveStatus = Convert.ToInt32(devResMap["status"].ToString());
                if (approveStatus != 0)
                {
                    throw new SDKException(SDKEnum.SDK0100011);
                }
                approveResp = devResMap["respValue"].ToString();

                // DicMap is fetched anew after approval, so this check sees the key store as it
                // stands once approveDev has run.
                Dictionary<String, String> tokenDicMap = KeyStoreFactory.getInstance().DicMap;
                String tokenExpireTag = tokenDicMap["expirein"];

                long tokenCurrentTime = getCurrentTimeStamp();

                bool tokenExpire = tokenExpireTag == null ? true : long.Parse(tokenExpireTag) - tokenCurrentTime > 0 ? false : true;

                // Second and last attempt: if the expiry still reads as past, approval runs once
                // more and its result is not checked for expiry again.
                if (tokenExpire)
                {
                    devResMap = approveDev();
                    approveStatus = Convert.ToInt32(devResMap["status"].ToString());
                    if (approveStatus != 0)
                    {
                        throw new SDKException(SDKEnum.SDK0100011);
                    }
                    approveResp = devResMap["respValue"].ToString();
                }
            }
        }

        /// <summary>
        /// 获取当前时间戳
        /// </summary>
        /// <returns></returns>
        private static long getCurrentTimeStamp()
        {
            // Milliseconds since the Unix epoch taken from UtcNow; 1.5 seconds after the epoch
            // gives 1500. expirein is compared on this scale.
            TimeSpan ts = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);
            return Convert.ToInt64(ts.TotalMilliseconds);
        }

        /// <summary>
        /// 调用业务接口
        /// </summary>
        /// <param name="productID"></param>
        /// <param name="bean"></param>
        /// <returns></returns>
        public static int send(String productID, AbstractBussinessBean bean)
        {
            // Returns 0 when the whole round trip succeeds and 1 on any exception. The reply
            // itself is handled through bean, which decryService receives and, for an
            // SDKException, buildErrorResp too.
            int status = 0;
            int approveStatus = 0;
            string approveResp = null;
            try
            {
                // Runs before any key is read, so the token, cntrKey and syncKey below come after
                // any approval it triggers; an SDKException it throws lands in the catch like any
                // other failure.
                validateAndGenerateToken(approveStatus,approveResp);

                /*进行必输域检查*/
                FieldCheckoutService.check(bean);

                // A new DEK per request; the same value is handed to decryService, which needs it
                // to open the reply.
                String dek = StrUtil.CreateRandCdkeys(16);//业务加密
                Dictionary<String, String> dicMap = KeyStoreFactory.getInstance().DicMap;
                String token = dicMap["token"];           //token
                String cntrKey = dicMap["cntrKey"];       //加密密钥
                String syncKey = dicMap["syncKey"];       //校验密钥

                SDKRequestHead head = PackHeadService.packReqHeadByBean(productID, bean, token);//组装报文头

                // 请求业务所需的报文
                byte[] post = CommonSecurityService.encryService(bean, head, dek, cntrKey, syncKey);

                //调用接口，得到响应报文
                byte[] response = BussinessAdapterService.post(bean.getUrl(productID), post, head);

                //请求http业务解析和加解密协调
                bool devTag = CommonSecurityService.decryService(bean, response, dek, cntrKey);
                //token处理
                CheckTokenService.refreshToken(devTag);
            }
            catch (Exception e)
            {
                status = 1;
                log.Error("执行业务调用异常", e);
                if (e is SDKException)
                {
                    BuildErrorRespService.buildErrorResp((SDKException)e, bean, approveResp);
                }
            }
            return status;
        }

        /// <summary>
        /// b.发送报文（sdk外部使用，业务处理）(SDK)
        /// </summary>
        /// <param name="productType"></param>
        /// <param name="productID"></param>
        /// <param name="serviceID"></param>
        /// <param name="json"></param>
        /// <returns></returns>
        public static String send(String productType, String productID, String serviceID, String json)
        {
            // Returns the decrypted respValue of the reply. An SDKException gives an error
            // response from buildErrorResp, and any other exception gives an empty string.
            log.Info("开始处理: productType=" + productType + "\nproductID=" + productID + "\nserviceID=" + serviceID + "\ndata=" + json);

            String respData = "";
            int approveStatus = 0;
            string approveResp = null;
            try
            {
                validateAndGenerateToken(approveStatus, approveResp);

                String dek = StrUtil.CreateRandCdkeys(16);//业务加密
                Dictionary<String, String> dicMap = KeyStoreFactory.getInstance().DicMap;
                String token = dicMap["token"];           //token
                String cntrKey = dicMap["cntrKey"];       //加密密钥
                String syncKey = dicMap["syncKey"];       //校验密钥

                SDKRequestHead head = PackHeadService.packReqHeadByJson(productID, json, token);//组装报文头

                // Head and caller data are merged into one message, which replaces json and is
                // what gets encrypted.
                json = CoverHeadService.cover(head, json);

                // 请求业务所需的报文
                byte[] post = CommonSecurityService.encryService(json, dek, cntrKey, syncKey);

                //调用接口，得到响应报文
                String url_post = productType + "/" + productID + "/" + serviceID;
                // The URL is productType/productID/serviceID; for example a, b and c give a/b/c.
                byte[] response = BussinessAdapterService.post(url_post, post, head);


                //请求http业务解析和加解密协调
                Dictionary<String, Object> respServiceMap = CommonSecurityService.decryService(response, dek, cntrKey);

                // A reply missing respValue throws KeyNotFoundException, which the catch turns
                // into an empty string.
                respData = respServiceMap["respValue"].ToString();
                // Convert.ToBoolean accepts either a bool or a string such as "true" for the dev
                // flag passed to refreshToken.
                bool devTag = Convert.ToBoolean(respServiceMap["dev"]);
                //token处理
                CheckTokenService.refreshToken(devTag);
            }
            catch (Exception e)
            {
                log.Error("执行业务调用异常", e);
                if (e is SDKException)
                {
                    respData = BuildErrorRespService.buildErrorResp((SDKException)e, approveResp);
                }
                else
                {
                    respData = "";
                }
            }
            return respData;
        }

        /// <summary>
        /// Serialises the request from getFileUploadRequest and sends it with service fileUpload.
        /// That builder runs before send and outside its catch, so a bad channelNo or a missing
        /// file throws SDKException to the caller instead of giving an error response.
        /// </summary>
        public static String sendFile(String productType, String productID, String channelNo, String filename, params byte[] bytes)
        {

            return send(productType, productID, "fileUpload", JsonConvert.SerializeObject(getFileUploadRequest(channelNo, filename, bytes)));
        }

        /// <summary>
        /// 文件上传请求封装
        /// </summary>
        /// <param name="channelNo"></param>
        /// <param name="filename"></param>
        /// <param name="bytes"></param>
        /// <returns></returns>
        private static Dictionary<String, FileUploadRequest> getFileUploadRequest(String channelNo, String filename, params byte[] bytes)
        {
            // Bytes passed in are used as given, with filename kept unchanged; only when none are
            // given is filename read from disk.
            if (channelNo == null || channelNo.Trim().Length == 0)
            {
                throw new SDKException("channelNo 不合法");
            }
            if (bytes == null || bytes.Length <= 0)
            {
                // For a missing file, a message goes to the console and SDK0100050 is thrown.
                if (!File.Exists(filename))
                {
                    Console.WriteLine(filename + ": 文件不存在");
                    throw new SDKException(SDKEnum.SDK0100050);
                }
                bytes = readAllBytes(new FileStream(filename, FileMode.Open, FileAccess.Read));
                // Keeps only the part after the last / or \ so both separator styles work.
                // "a/b\c.txt" gives max(1, 3) + 1 = 4 and the name c.txt; a name with no separator
                // gives -1, hence 0, and stays whole.
                int s = Math.Max(filename.LastIndexOf('/'), filename.LastIndexOf('\\'));
                s = s >= 0 ? s + 1 : 0;
                filename = filename.Substring(s);
            }

            Dictionary<String, FileUploadRequest> requestMap = new Dictionary<String, FileUploadRequest>();
            FileUploadRequest child = new FileUploadRequest();
            child.ChannelNo = channelNo;
            child.Filename = filename;
            // Content travels as Base64 inside the JSON, so three bytes become four characters.
            child.Bytes = Convert.ToBase64String(bytes);
            // The request sits under the data section name, the same layout getFileDownloadRequest
            // uses.
            requestMap.Add(Constants.TRAN_MESSAGE_DATA_NAME, child);
            return requestMap;
        }

        /// <summary>
        /// Reads fs to its end in chunks of up to 1,024,000 bytes, stopping when Read returns 0.
        /// Any failure prints its message to the console and is replaced by a plain IOException. fs
        /// is closed in every case, success included.
        /// </summary>
        private static byte[] readAllBytes(FileStream fs)
        {
            MemoryStream ms = new MemoryStream();
            try
            {

                byte[] bytes = new byte[1024000];
                int r = fs.Read(bytes, 0, bytes.Length);
                while (r > 0)
                {
                    ms.Write(bytes, 0, r);
                    r = fs.Read(bytes, 0, bytes.Length);
                }
                byte[] results = ms.ToArray();
                ms.Close();
                fs.Close();
                return results;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                throw new IOException();
            }
            finally
            {
                ms.Close();
                fs.Close();
            }
        }


        /// <summary>
        /// Sends a fileDownload request through the JSON send, with appKey in the productType slot
        /// of the URL, then passes the reply text to handleFileDowloadRes. If send failed with a
        /// non-SDK exception the reply is empty and an empty response comes back.
        /// </summary>
        public static FileDownloadResponse sendFileDownload(String appKey, String productID, String channelNo, String fileId, String dirPath)
        {
            var res = send(appKey, productID, "fileDownload", getFileDownloadRequest(fileId, channelNo));
            return handleFileDowloadRes(fileId, dirPath, res);
        }

        /// <summary>
        /// Builds JSON whose only top-level entry is the data section with fileId and channelNo;
        /// send's cover step later merges it with the head.
        /// </summary>
        public static String getFileDownloadRequest(String fileId, String channelNo)
        {
            Dictionary<String, Object> map = new Dictionary<String, Object>();
            Dictionary<String, Object> data = new Dictionary<String, Object>();
            map.Add(Constants.TRAN_MESSAGE_DATA_NAME, data);
            data.Add("fileId", fileId);
            data.Add("channelNo", channelNo);
            return JsonConvert.SerializeObject(map);
        }

        /// <summary>
        /// The reply is written to disk only when RetCode is "0000" and dirPath is not null; in
        /// every other case the parsed response is returned as is, and an empty reply gives an
        /// empty response.
        /// </summary>
        public static FileDownloadResponse handleFileDowloadRes(String fileId, String dirPath, String res)
        {
            // The reply is read in head-and-data form, and only its Data part is used after this.
            FileDownloadHeadAndData headAndData = JsonConvert.DeserializeObject<FileDownloadHeadAndData>(res);

            FileDownloadResponse response = headAndData == null ? new FileDownloadResponse() : headAndData.Data;
            FileDownloadResponseBody body = response.Data;
            if (!"0000".Equals(response.RetCode))
            {
                return response;
            }
            if (dirPath == null)
            {
                return response;
            }
            // The server-given OriginalFilename names the file; the check below keeps it inside
            // dirPath.
            String fileName = body.OriginalFilename;
            // dirPath is created when missing, even if the file name is then rejected.
            if (!Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }
            var file = dirPath + Path.DirectorySeparatorChar + fileName;
            // Names that resolve outside dirPath, such as ../x, or to dirPath itself are rejected
            // with IOException before any file is opened.
            if (!isInsideDirectory(dirPath, file))
            {
                throw new IOException(fileName + ": 文件名不合法");
            }

            // FileMode.Create replaces an existing file of the same name; copy closes the file
            // stream when done.
            copy(Convert.FromBase64String(response.Data.FileBytes), new FileStream(file, FileMode.Create, FileAccess.Write));
            return response;
        }

        /// <summary>
        /// Compares full paths. The base gets a trailing separator, so /d/out becomes /d/out/ and
        /// does not accept /d/outer/f. The file path must be strictly longer than the base, so the
        /// base itself fails. Case is ignored.
        /// </summary>
        private static bool isInsideDirectory(String dirPath, String filePath)
        {
            String baseDir = Path.GetFullPath(dirPath);
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()) && !baseDir.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            {
                baseDir += Path.DirectorySeparatorChar;
            }
            String fullPath = Path.GetFullPath(filePath);
            return fullPath.Length > baseDir.Length && fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The BufferedStream buffers writes to the file, and closing it in copy also closes the
        /// FileStream beneath it.
        /// </summary>
        public static void copy(byte[] inStream, FileStream outStream)
        {
            copy(new MemoryStream(inStream), new BufferedStream(outStream));
        }

        /// <summary>
        /// Copies, then closes both streams, ignoring an IOException from either Close; returns the
        /// byte count from copyStream.
        /// </summary>
        public static int copy(Stream inS, Stream outS)
        {
            try
            {
                return copyStream(inS, outS);
            }
            finally
            {
                try
                {
                    inS.Close();
                }
                catch (IOException)
                {
                }
                try
                {
                    outS.Close();
                }
                catch (IOException)
                {
                }
            }
        }

        /// <summary>
        /// Copies in 4096-byte chunks until Read returns 0, flushes and returns the total; 10000
        /// bytes take writes of 4096, 4096 and 1808. Any failure is printed and rethrown as a plain
        /// IOException, and both streams are closed here as well.
        /// </summary>
        public static int copyStream(Stream inStream, Stream outStream)
        {
            try
            {
                int i = 0;
                byte[] bb = new byte[4096];
                int r;
                while ((r = inStream.Read(bb, 0, bb.Length)) > 0)
                {
                    outStream.Write(bb, 0, r);
                    i += r;
                }
                outStream.Flush();

                return i;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                throw new IOException();
            }
            finally
            {
                outStream.Close();
                inStream.Close();
            }

        }
        #region 全报文上送
        /// <summary>
        /// Variant where the caller supplies head fields in headJson and data in dataJson
        /// separately. The three route parts are checked before the try, so an empty one throws
        /// SDK0100004 to the caller. Later failures give an error response for an SDKException or
        /// an empty string otherwise.
        /// </summary>
        public static String send(
                String productType, String productID, String serviceID, String headJson, String dataJson)
        {
            //发送报文
            log.Info("开始处理: productType=" + productType + "\nproductID=" + productID + "\nserviceID=" + serviceID + "\ndata="
                    + dataJson);
            checking(productType, "productType");
            checking(productID, "productID");
            checking(serviceID, "serviceID");

            String respData = "";
            int approveStatus = 0;
            string approveResp = null;
            try
            {
                validateAndGenerateToken(approveStatus, approveResp);
                //业务加密
                String dek = StrUtil.CreateRandCdkeys(16);
                Dictionary<String, String> dicMap = KeyStoreFactory.getInstance().DicMap;
                String token = dicMap["token"];           //token
                String cntrKey = dicMap["cntrKey"];       //加密密钥
                String syncKey = dicMap["syncKey"];       //校验密钥

                // Uses this class's packReqHeadByJson, which takes head fields from headJson,
                // rather than PackHeadService.
                SDKRequestHead head = packReqHeadByJson(productID, headJson, token);//组装报文头

                // The local cover embeds dataJson without parsing it.
                String dataStr = cover(head, dataJson);
                // 请求业务所需的报文
                byte[] post = CommonSecurityService.encryService(dataStr, dek, cntrKey, syncKey);

                //调用接口，得到响应报文
                String url_post = productType + "/" + productID + "/" + serviceID;
                byte[] response = BussinessAdapterService.post(url_post, post, head);


                //请求http业务解析和加解密协调
                Dictionary<String, Object> respServiceMap = CommonSecurityService.decryService(response, dek, cntrKey);
                respData = respServiceMap["respValue"].ToString();
                bool devTag = Convert.ToBoolean(respServiceMap["dev"]);
                //token处理
                CheckTokenService.refreshToken(devTag);
            }
            catch (Exception e)
            {
                log.Error("执行业务调用异常", e);
                if (e is SDKException)
                {
                    respData = BuildErrorRespService.buildErrorResp((SDKException)e, approveResp);
                }
            }
            return respData;
        }

        /// <summary>
        /// 检查
        /// </summary>
        /// <param name="value"></param>
        /// <param name="fieldName"></param>
        public static void checking(String value, String fieldName)
        {
            // Null or empty fails with SDK0100004; a value made only of spaces passes.
            if (value == null || "".Equals(value))
            {
                throw new SDKException(SDKEnum.SDK0100004);
            }
        }

        /// <summary>
        /// 传入json组报文头
        /// </summary>
        /// <param name="productID"></param>
        /// <param name="headJson"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public static SDKRequestHead packReqHeadByJson(String productID, String headJson, String token)
        {
            // Copies only the listed keys from headJson into the head and ignores the rest.
            // headJson must be a JSON object whose values convert to strings, and the JSON literal
            // null leaves all of those fields unset. The other fields come from configuration, a
            // new 16-character random number, the token, the local network adapter and the local
            // clock, with rqsDt eight digits and rqsTm six.
            if (headJson == null || "".Equals(headJson))
            {
                throw new SDKException(SDKEnum.SDK0100004);
            }
            SDKRequestHead head = new SDKRequestHead();
            Dictionary<String, String> headMap = JsonConvert.DeserializeObject<Dictionary<String, String>>(headJson);
            if (headMap != null)
            {
                if (headMap.ContainsKey(Constants.API_VNo))
                {
                    head.apiVNo = headMap[Constants.API_VNo];
                }
                if (headMap.ContainsKey(Constants.Mrch_ID))
                {
                    head.mrchID = headMap[Constants.Mrch_ID];
                }
                if (headMap.ContainsKey(Constants.RcvPrt_AccNo))
                {
                    head.rcvPrtAccNo = headMap[Constants.RcvPrt_AccNo];
                }
                if (headMap.ContainsKey(Constants.PD_VNo))
                {
                    head.pdVNo = headMap[Constants.PD_VNo];
                }
                if (headMap.ContainsKey(Constants.Pyr_AccNo))
                {
                    head.pyrAccNo = headMap[Constants.Pyr_AccNo];
                }
                if (headMap.ContainsKey(Constants.RcvPy_Amt))
                {
                    head.rcvPyAmt = headMap[Constants.RcvPy_Amt].ToString();
                }
                if (headMap.ContainsKey(Constants.Rqs_Jrnl_No))
                {
                    head.rqsJrnlNo = headMap[Constants.Rqs_Jrnl_No].ToString();
                }
            }
            head.appKey = ConfigFile.APP_KEY;
            head.rndmNum = StrUtil.CreateRandCdkeys(16);
            head.appToken = token;
            head.macAdr = LocalAddressUtil.GetNetworkAdpaterID();
            head.ipAdr = LocalAddressUtil.GetLocalIP();
            head.txnModDsc = VersionFlag.TXN_MODDSC;
            head.sdkVNo = VersionFlag.VERSION;
            head.rqsDt = DateTime.Now.ToString("yyyyMMdd");
            head.rqsTm = DateTime.Now.ToString("HHmmss");
            return head;
        }

        /// <summary>
        /// head,data组报文
        /// </summary>
        /// <param name="head"></param>
        /// <param name="dataJson"></param>
        public static String cover(SDKRequestHead head, String dataJson)
        {
            // Null or empty dataJson fails with SDK0100004. The head is serialised with Newtonsoft
            // and written under the head name, then dataJson goes in as given under the data name.
            if (dataJson == null || "".Equals(dataJson))
            {
                throw new SDKException(SDKEnum.SDK0100004);
            }
            String headJson = JsonConvert.SerializeObject(head);
            StringBuilder sb = new StringBuilder("{");
            JsonUtil.appendStruct(sb, Constants.TRAN_MESSAGE_HEAD_NAME, headJson, true);
            JsonUtil.appendStruct(sb, Constants.TRAN_MESSAGE_DATA_NAME, dataJson, false);

            return sb.ToString();
        }
        #endregion

        #region 文件上传下载
        /// <summary>
        /// 文件上传
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static String upload(String filePath)
        {
            // Upload runs in two stages: a reqUpLoad request through sendTransfer describes the
            // file, and the reply's File_Option decides the next step. An empty path, missing file
            // information or a failed request each give an empty string after logging.
            if (filePath == null || filePath.Equals(""))
            {
                log.Error(new SDKException(SDKEnum.SDK0000070));
                return "";
            }
            FileInformation fileInfo = FileUtil.getFileInformation(filePath);
            // getFileInformation has logged a missing file.
            if (fileInfo == null)
            {
                return "";
            }

            /* 组Body数据 */
            StringBuilder messageBuilder = new StringBuilder("{");
            // The body describes the file by name, type, MD5 and size, plus three fixed code
            // values.
            JsonUtil.appendField(messageBuilder, Constants.File_Name, fileInfo.FileName, true);
            JsonUtil.appendField(messageBuilder, Constants.File_Type, fileInfo.FileType, true);
            JsonUtil.appendField(messageBuilder, Constants.File_MD5, fileInfo.FileMD5, true);
            JsonUtil.appendField(messageBuilder, Constants.File_Size, fileInfo.FileSize.ToString(), true);
            JsonUtil.appendField(messageBuilder, Constants.File_Request_Type, "01", true);
            JsonUtil.appendField(messageBuilder, Constants.File_Option, "00", true);
            JsonUtil.appendField(messageBuilder, Constants.File_Encryption, "01", false);
            String bodyJSON = messageBuilder.ToString();


            /* 组head数据 */
            messageBuilder = new StringBuilder("{");
            // The head section is left as an empty object here.
            JsonUtil.appendStruct(messageBuilder, Constants.TRAN_MESSAGE_HEAD_NAME, "{}", true);

            JsonUtil.appendStruct(messageBuilder, Constants.TRAN_MESSAGE_DATA_NAME, bodyJSON, false);
            String reqJSON = messageBuilder.ToString();

            // sendTransfer returns null when the request fails; the answer is then empty, as for an
            // empty argument.
            Dictionary<String, String> returnMap = sendTransfer("", "", "reqUpLoad", reqJSON);

            if (returnMap == null)
            {
                log.Error(new SDKException(SDKEnum.SDK0000053));
                return "";
            }

            // randomKey is the DEK sendTransfer used and token the one it sent; both go with
            // cntrKey to TransferBlockService.
            String reqResp = returnMap["respValue"];
            String randomKey = returnMap["randomKey"];
            String cntrKey = returnMap["cntrKey"];
            String token = returnMap["token"];

            Dictionary<String, Dictionary<String, String>> headAndData = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<String, String>>>(reqResp);
            Dictionary<String, String> head = headAndData[Constants.TRAN_MESSAGE_HEAD_NAME];
            // Only a reply whose response code equals one of the two success codes goes on; any
            // other reply is returned unchanged.
            if (!head[Constants.Txn_Rsp_Cd_Dsc].Equals(Constants.BUSSNIESS_SUCC_CODE) && !head[Constants.Txn_Rsp_Cd_Dsc].Equals(Constants.SUCC_CODE))
            {
                return reqResp;
            }

            String sysEvtTrace_Id = head[Constants.Sys_Evt_Trace_Id];
            // The server's trace ID is stored on fileInfo before the block transfer starts.
            fileInfo.FileOriTraceId = sysEvtTrace_Id;


            Dictionary<String, String> data = headAndData[Constants.TRAN_MESSAGE_DATA_NAME];

            log.Info("需要上传的文件:" + fileInfo.FileName + ",文件MD5: " + fileInfo.FileMD5 + ",总大小: " + fileInfo.FileSize / 1024 + " KB");

            // 00 uploads from the start, 01 returns the reply, 02 resumes, and any other value
            // also returns the reply.
            String fileOption = data[Constants.File_Option];
            //分块上传
            if ("00".Equals(fileOption))
            {
                return TransferBlockService.uploadNormal(fileInfo, randomKey, cntrKey, data, token);

            }
            else if ("01".Equals(fileOption))
            {
                /* 文件已存在直接返回 */
                return reqResp;
            }
            else if ("02".Equals(fileOption))
            {
                return TransferBlockService.uploadResume(fileInfo, randomKey, cntrKey, data, token);

            }
            return reqResp;
        }

        /// <summary>
        /// 文件下载
        /// </summary>
        /// <param name="fileId"></param>
        /// <param name="password"></param>
        /// <param name="saveFolderPath"></param>
        /// <returns></returns>
        public static String download(String fileId, String password, String saveFolderPath)
        {
            // Saves under Constants.UNDEFINED_FILE_NAME when no name is given.
            return download(fileId, password, saveFolderPath, Constants.UNDEFINED_FILE_NAME);
        }

        /// <summary>
        /// 另存为文件
        /// </summary>
        /// <param name="fileId"></param>
        /// <param name="password"></param>
        /// <param name="saveFolderPath"></param>
        /// <param name="saveFileName"></param>
        /// <returns></returns>
        public static String download(String fileId, String password, String saveFolderPath, String saveFileName)
        {
            // fileId, password and saveFolderPath are all required; saveFileName is not checked
            // here. The request asks for the file by ID with password as its auth code, and the
            // reply's data gives the block size, size, name, type, MD5 and session ID used to set
            // up fileInfo.
            if (fileId == null || saveFolderPath == null || password == null || fileId.Equals("") || saveFolderPath.Equals("") || password.Equals(""))
            {
                log.Error(new SDKException(SDKEnum.SDK0000070));
                return "";
            }
            /* 组Body数据 */
            StringBuilder messageBuilder = new StringBuilder("{");
            JsonUtil.appendField(messageBuilder, Constants.File_Request_Type, "02", true);
            JsonUtil.appendField(messageBuilder, Constants.File_ID, fileId, true);
            JsonUtil.appendField(messageBuilder, Constants.Auth_Code, password, false);
            String bodyJSON = messageBuilder.ToString();

            /* 组head数据 */
            messageBuilder = new StringBuilder("{");
            JsonUtil.appendStruct(messageBuilder, Constants.TRAN_MESSAGE_HEAD_NAME, "{}", true);

            JsonUtil.appendStruct(messageBuilder, Constants.TRAN_MESSAGE_DATA_NAME, bodyJSON, false);

            String reqJSON = messageBuilder.ToString();
            Dictionary<String, String> returnMap = sendTransfer("", "", "reqDownLoad", reqJSON);
            if (returnMap == null)
            {
                log.Error(new SDKException(SDKEnum.SDK0000053));
                return "";
            }

            String reqResp = returnMap["respValue"];
            String randomKey = returnMap["randomKey"];
            String cntrKey = returnMap["cntrKey"];
            String syncKey = returnMap["syncKey"];
            String token = returnMap["token"];

            // Values are read as objects so numbers and strings both fit. Missing keys or
            // non-numeric sizes below throw out of download, since no catch wraps them.
            Dictionary<String, Dictionary<String, Object>> headAndData = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<String, Object>>>(reqResp);
            Dictionary<String, Object> head = headAndData[Constants.TRAN_MESSAGE_HEAD_NAME];
            Dictionary<String, Object> data = headAndData[Constants.TRAN_MESSAGE_DATA_NAME];
            if (!head[Constants.Txn_Rsp_Cd_Dsc].Equals(Constants.BUSSNIESS_SUCC_CODE) && !head[Constants.Txn_Rsp_Cd_Dsc].Equals(Constants.SUCC_CODE))
            {
                return reqResp;
            }

            String sysEvtTrace_Id = head[Constants.Sys_Evt_Trace_Id].ToString();
            int blockSize = int.Parse(data[Constants.Block_Size].ToString());
            long fileSize = long.Parse(data[Constants.File_Size].ToString());
            String fileName = data[Constants.File_Name].ToString();
            String fileType = data[Constants.File_Type].ToString();
            String fileMD5 = data[Constants.File_MD5].ToString();
            String currentSessionId = data[Constants.Session_Id].ToString();

            FileInformation fileInfo = new FileInformation(saveFolderPath, fileName, fileType, fileMD5, fileSize);
            fileInfo.BlockSize = blockSize;

            // The DEK and keys from sendTransfer go onto fileInfo, so TransferBlockService works
            // with the same DEK, cntrKey, syncKey and token as the opening request.
            fileInfo.RandomKey = randomKey;
            fileInfo.CntrKey = cntrKey;
            fileInfo.SyncKey = syncKey;

            fileInfo.FileId = fileId;
            fileInfo.CurrentSessionId = currentSessionId;
            fileInfo.FileOriTraceId = sysEvtTrace_Id;
            fileInfo.Token = token;

            //下载文件，并请求文件摘要
            String qFileData = "fileinfo/fileDownLoad";

            return TransferBlockService.download(qFileData, saveFolderPath, saveFileName, fileInfo);
        }

        /// <summary>
        /// 文件传输交易
        /// </summary>
        /// <param name="productType"></param>
        /// <param name="productID"></param>
        /// <param name="serviceID"></param>
        /// <param name="json"></param>
        /// <returns></returns>
        /// <exception cref="Brariza.Cobp.SDK.SDKException"></exception>
        private static Dictionary<String, String> sendTransfer(String productType, String productID, String serviceID, String json)
        {
            // Request stage shared by upload and download. serviceID picks the path: reqUpLoad and
            // reqDownLoad each have one, and anything else gets fileinfo/noUrl. It then runs the
            // same encrypt, post, decrypt and refreshToken chain as send, but through
            // TransferRequestAdapterService, and returns the reply with the DEK and keys used, or
            // null when anything in the try fails.
            String respData = "";
            int approveStatus = 0;
            string approveResp = "";
            String serviceCode = "fileinfo/noUrl";
            Dictionary<String, String> tranResp = new Dictionary<String, String>();

            if ("reqUpLoad".Equals(serviceID))
            {
                serviceCode = "fileinfo/reqUpLoad";
            }
            if ("reqDownLoad".Equals(serviceID))
            {
                serviceCode = "fileinfo/reqDownLoad";
            }

            // Outside the try, so an SDKException from token validation is not turned into null
            // and escapes through upload or download to their caller.
            validateAndGenerateToken(approveStatus, approveResp);

            try
            {

                String dek = StrUtil.CreateRandCdkeys(16);//业务加密
                Dictionary<String, String> dicMap = KeyStoreFactory.getInstance().DicMap;
                String token = dicMap["token"];           //token
                String cntrKey = dicMap["cntrKey"];       //加密密钥
                String syncKey = dicMap["syncKey"];       //校验密钥
                SDKRequestHead head = PackHeadService.packReqHeadByJson("", json, token);//组装报文头
                head.eqmtIdNo = "000000";
                json = CoverHeadService.cover(head, json);

                // 请求业务所需的报文
                byte[] post = CommonSecurityService.encryService(json, dek, cntrKey, syncKey);

                //调用接口，得到响应报文
                byte[] response = TransferRequestAdapterService.post(serviceCode, post, head);


                //请求http业务解析和加解密协调
                Dictionary<String, Object> respServiceMap = CommonSecurityService.decryService(response, dek, cntrKey);

                respData = respServiceMap["respValue"].ToString();
                // A direct cast: dev must be a boxed bool here, otherwise the InvalidCastException
                // is caught and null is returned.
                bool devTag = (bool)respServiceMap["dev"];

                //token处理
                CheckTokenService.refreshToken(devTag);
                // The DEK goes back under randomKey so the later block stage can reuse it.
                tranResp.Add("randomKey", dek);
                tranResp.Add("cntrKey", cntrKey);
                tranResp.Add("syncKey", syncKey);
                tranResp.Add("respValue", respData);
                tranResp.Add("token", token);
            }
            catch (Exception e)
            {
                log.Error("请求上传/下载失败", e);
                return null;
            }
            return tranResp;
        }

        #endregion

    }
}
