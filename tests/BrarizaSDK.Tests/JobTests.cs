using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Brariza.Jalneno.SDK;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Brariza.Cobp.SDK.Tests
{
    /// <summary>One test a job of shared/JOBS.md, each through the SDK as a caller uses it.</summary>
    [Collection("SDK")]
    public class JobTests
    {
        private readonly StandIn standIn;

        public JobTests(StandIn standIn)
        {
            this.standIn = standIn;
            // Re-reads Folder/config.ini with the merchant key on every test, which undoes config
            // changes that earlier tests made without restoring them.
            Assert.True(standIn.Init());
        }

        /// <summary>
        /// Every JSON call in these tests goes to the "prod" environment and product P001; the
        /// reply text is parsed so fields can be read by path.
        /// </summary>
        private static JObject Send(string serviceID, string json)
        {
            return JObject.Parse(BrarizaSDK.send("prod", "P001", serviceID, json));
        }

        [Fact]
        public void InitReadsTheConfigAndTheGivenPrivateKey()
        {
            // This value was taken in the StandIn constructor for "/absent.ini" before any other
            // init ran, so it shows that init answers false for a missing file.
            Assert.False(standIn.MissingConfigInit);
            Assert.True(standIn.Init());
            Assert.Equal("http://127.0.0.1:" + standIn.Port + "/gateway", ConfigFile.PUBLIC_URL);
            // The written config holds PRIVATE_KEY=not-a-key, so equality here proves that the
            // privateKey argument replaced the file's value.
            Assert.Equal(StandIn.MerchantPrivateKey, ConfigFile.PRIVATE_KEY);
            Assert.True(File.Exists(Path.Combine(standIn.Folder, "log", "sdk.log")));
        }

        [Fact]
        public void AuthenticatesFirstAfterExpiryAndWhenTheTokenIsNearItsEnd()
        {
            var keyStore = KeyStoreFactory.getInstance();
            // With no key map, the first send must authenticate before calling echo, which fills
            // token, cntrKey and syncKey.
            keyStore.DicMap = null;
            Send("echo", "{\"Data\":{}}");
            string first = keyStore.DicMap["token"];
            Assert.NotEmpty(first);
            Assert.Equal(16, keyStore.DicMap["cntrKey"].Length);
            Assert.Equal(16, keyStore.DicMap["syncKey"].Length);

            // An expirein of "0" makes the stored token count as expired, so the next send
            // authenticates again and the token changes.
            keyStore.DicMap["expirein"] = "0";
            Send("echo", "{\"Data\":{}}");
            Assert.NotEqual(first, keyStore.DicMap["token"]);

            string gateway = ConfigFile.PUBLIC_URL;
            int port = StandIn.FreePort();
            var near = StandIn.Start("--port", port.ToString(), "--near-share", "1");
            try
            {
                ConfigFile.PUBLIC_URL = "http://127.0.0.1:" + port + "/gateway";
                keyStore.DicMap = null;
                Send("echo", "{\"Data\":{}}");
                string before = keyStore.DicMap["token"];
                var reply = Send("echo", "{\"Data\":{\"n\":\"1\"}}");
                Assert.Equal(Constants.BUSSNIESS_SUCC_CODE, (string)reply["Head"][Constants.Txn_Rsp_Cd_Dsc]);
                Assert.NotEqual(before, keyStore.DicMap["token"]);
            }
            finally
            {
                near.Kill();
                ConfigFile.PUBLIC_URL = gateway;
                keyStore.DicMap = null;
            }
        }

        [Fact]
        public void SendJsonGetsTheEchoedDataBack()
        {
            // The Chinese memo, decimal string and array check that encryption and decryption keep
            // UTF-8 text and JSON types on the round trip.
            var reply = Send("echo", "{\"Data\":{\"amount\":\"12.50\",\"memo\":\"测试\",\"items\":[1,2]}}");
            Assert.Equal(Constants.BUSSNIESS_SUCC_CODE, (string)reply["Head"][Constants.Txn_Rsp_Cd_Dsc]);
            Assert.Equal("12.50", (string)reply["Data"]["amount"]);
            Assert.Equal("测试", (string)reply["Data"]["memo"]);
            Assert.Equal(new[] { 1, 2 }, reply["Data"]["items"].ToObject<int[]>());
        }

        [Fact]
        public void SendHeadAndDataTakesTheHeadFields()
        {
            // The five-argument send takes the head and the data as separate JSON; the journal
            // number given in the head comes back in the reply head.
            var reply = JObject.Parse(BrarizaSDK.send("prod", "P001", "echo", "{\"Rqs_Jrnl_No\":\"J20261214\"}", "{\"memo\":\"full\"}"));
            Assert.Equal("full", (string)reply["Data"]["memo"]);
            Assert.Equal("J20261214", (string)reply["Head"][Constants.Rqs_Jrnl_No]);

            // On this overload an empty first argument is refused before sending, with code
            // SDK0100004.
            var e = Assert.Throws<SDKException>(() => BrarizaSDK.send("", "P001", "echo", "{}", "{\"memo\":\"x\"}"));
            Assert.Equal("SDK0100004", e.ErrorCode);
        }

        /// <summary>
        /// A bean with the fewest overrides that send needs; for product P001, getUrl yields
        /// "bean/P001/pay".
        /// </summary>
        internal class TestBean : AbstractBussinessBean
        {
            /// <summary>
            /// It starts non-null so getResp works before a send; setResp swaps in the reply's
            /// response.
            /// </summary>
            private CommonResponse resp = new CommonResponse();

            public string Amount { get; set; }

            public override CommonRequest getReq() { return new CommonRequest(); }

            public override CommonResponse getResp() { return resp; }

            public override void setResp(CommonResponse resp) { this.resp = resp; }

            public override string getUrl(string productID) { return "bean/" + productID + "/pay"; }

            public override SDKRequestHead getRequestHead() { return new SDKRequestHead(); }
        }

        [Fact]
        public void SendBeanPutsTheReplyHeadInTheBean()
        {
            var bean = new TestBean { Amount = "3.00" };
            // A return of 0 and a reply head stored through setResp, with success code and a trace
            // id, are what this job expects.
            Assert.Equal(0, BrarizaSDK.send("P001", bean));
            Assert.Equal(Constants.BUSSNIESS_SUCC_CODE, bean.getResp().txnRspCdDsc);
            Assert.False(string.IsNullOrEmpty(bean.getResp().sysEvtTraceId));
        }

        [Fact]
        public void SendFileInlineAndDownloadIt()
        {
            string path = standIn.NewFile(3000);
            byte[] bytes = File.ReadAllBytes(path);
            // With an empty byte array the file is read from path; the call at 134 passes three
            // bytes, so only the name "bytes.txt" is taken from the path.
            var fromDisk = JObject.Parse(BrarizaSDK.sendFile("", "P001", "open-filegateway", path, new byte[] { }));
            // The decrypted reply is not written to the log.
            using (var log = new StreamReader(new FileStream(Path.Combine(standIn.Folder, "log", "sdk.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                // The log is opened with FileShare.ReadWrite because the SDK's logger may still
                // hold it open for writing.
                Assert.DoesNotContain((string)fromDisk["Data"]["data"]["fileId"], log.ReadToEnd());
            }
            var fromBytes = JObject.Parse(BrarizaSDK.sendFile("", "P001", "open-filegateway", "bytes.txt", new byte[] { 1, 2, 3 }));

            string folder = standIn.NewFolder();
            // The downloaded file is written under its uploaded name, so each source can be
            // compared byte for byte in the same folder.
            var down = BrarizaSDK.sendFileDownload(ConfigFile.APP_KEY, "P001", "open-filegateway", (string)fromDisk["Data"]["data"]["fileId"], folder);
            Assert.Equal("0000", down.RetCode);
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(folder, Path.GetFileName(path))));
            BrarizaSDK.sendFileDownload(ConfigFile.APP_KEY, "P001", "open-filegateway", (string)fromBytes["Data"]["data"]["fileId"], folder);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(folder, "bytes.txt")));

            // A blank service id throws; a missing file throws with SDK0100050.
            Assert.Throws<SDKException>(() => BrarizaSDK.sendFile("", "P001", " ", path, new byte[] { }));
            var missing = Assert.Throws<SDKException>(() => BrarizaSDK.sendFile("", "P001", "open-filegateway", path + ".absent", new byte[] { }));
            Assert.Equal("SDK0100050", missing.ErrorCode);
        }

        /// <summary>
        /// File_Option reads "00" when the server starts a new upload (see RequestUpload) and "01"
        /// when the file is already there.
        /// </summary>
        private static string Option(string reply)
        {
            return (string)JObject.Parse(reply)["Data"][Constants.File_Option];
        }

        [Fact]
        public void UploadInBlocksThenFindsTheFileThere()
        {
            // A quote in the file's name goes into the request's JSON.
            string path = Path.Combine(standIn.Folder, "report \"final\".bin");
            // The space and quotes in this name reach the JSON that upload builds, and the reply
            // still has to parse.
            File.Move(standIn.NewFile(3000), path);
            JObject result;
            // Another reader holds the file open; the upload only reads it.
            using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                result = JObject.Parse(BrarizaSDK.upload(path));
            }
            Assert.Equal(Constants.BUSSNIESS_SUCC_CODE, (string)result["Head"][Constants.Txn_Rsp_Cd_Dsc]);
            Assert.NotEmpty((string)result["Data"][Constants.File_ID]);
            Assert.NotEmpty((string)result["Data"][Constants.Auth_Code]);

            // Uploading the same file again is expected to report "01" and give back the same
            // File_ID.
            string again = BrarizaSDK.upload(path);
            Assert.Equal("01", Option(again));
            Assert.Equal((string)result["Data"][Constants.File_ID], (string)JObject.Parse(again)["Data"][Constants.File_ID]);
        }

        /// <summary>
        /// Asks the file server for a new upload of path the way a caller of BrarizaSDKTools does, and gives the
        /// head and file information that block uploads take.
        /// </summary>
        internal static TransferRequestHead RequestUpload(string path, out FileInformation file, out JObject data)
        {
            // Name, type, MD5 and size go into the reqUpLoad request below.
            file = FileUtil.getFileInformation(path);
            // Makes sure a valid token is in the key store before serviceEncry builds its context
            // from it.
            BrarizaSDK.validateAndGenerateToken(0, null);
            string request = "{\"Head\":{},\"Data\":{\"File_Name\":\"" + file.FileName + "\",\"File_Type\":\"" + file.FileType
                + "\",\"File_MD5\":\"" + file.FileMD5 + "\",\"File_Size\":\"" + file.FileSize + "\"}}";
            DataContext context = BrarizaSDKTools.serviceEncry(request);
            // The caller posts the cipher text itself, with the context's APP_Token and content
            // type, then decrypts the reply with the same context.
            string reply = StandIn.Post(ConfigFile.FILE_SERVER_URL + "/fileinfo/reqUpLoad", context.ReqClipherMsg, context);
            data = (JObject)JObject.Parse(BrarizaSDKTools.serviceDecry(reply, context).RespPlainMsg)["Data"];
            // "00" shows this request opened a new upload; ResumeUpload relies on this File_ID and
            // Auth_Code staying the same once upload takes over.
            Assert.Equal("00", (string)data[Constants.File_Option]);

            // A head that gives only some of its fields.
            TransferRequestHead head = PackHeadService.packUploadReqHeadByJson("FileTransfer", "{\"Head\":{\"Mrch_ID\":\"M1\"}}", context.APPToken);
            Assert.Equal("M1", head.mrchID);
            head.FileID = (string)data[Constants.File_ID];
            head.SessionID = (string)data[Constants.Session_Id];
            head.BlockSize = (string)data[Constants.Block_Size];
            // Block uploads encrypt and size each block from file, so it takes the server's block
            // size and the context's random and counter keys.
            file.BlockSize = int.Parse(head.BlockSize);
            file.RandomKey = context.RndmNum;
            file.CntrKey = context.CntrKey;
            return head;
        }

        /// <summary>Sends blocks 1 and 2, then block 3 as a slice of a larger buffer, then lets upload send the rest.</summary>
        private void ResumeUpload()
        {
            string path = standIn.NewFile(6000);
            TransferRequestHead head = RequestUpload(path, out FileInformation file, out JObject data);
            // Blocks are numbered from 1; only 1 and 2 are sent here, leaving the rest for the
            // later upload.
            TransferBlockService.uploadSpecificBlock("fileinfo/fileUpLoad", file, head, new Queue<int>(new[] { 1, 2 }));

            // With one-based indexes, block 3 starts at 2 * BlockSize; for a BlockSize of 1024
            // that is bytes 2048 to 3071, encrypted with the random key.
            byte[] block = AESUtil.AesEncryptSec(File.ReadAllBytes(path).Skip(2 * file.BlockSize).Take(file.BlockSize).ToArray(), file.RandomKey);
            // The 16 spare bytes on each side mean the adapter passes only if it sends the slice
            // at offset 16 and length block.Length, not the whole buffer.
            byte[] buffer = new byte[block.Length + 32];
            Buffer.BlockCopy(block, 0, buffer, 16, block.Length);
            head.BLOCKINDEX = 3;
            byte[] reply = TransferBlockAdapterService.upload("fileinfo/fileUpLoad", head, buffer, 16, block.Length);
            // The block reply is decrypted with the file's random and counter keys, and its
            // respValue must hold the success code.
            Assert.Contains(Constants.BUSSNIESS_SUCC_CODE, (string)CommonSecurityService.decryServiceForFile(reply, file.RandomKey, file.CntrKey)["respValue"]);

            // The upload must resume the started file: it keeps the same File_ID and Auth_Code,
            // and a further upload then finds the file complete.
            var result = JObject.Parse(BrarizaSDK.upload(path));
            Assert.Equal(Constants.BUSSNIESS_SUCC_CODE, (string)result["Head"][Constants.Txn_Rsp_Cd_Dsc]);
            Assert.Equal(head.FileID, (string)result["Data"][Constants.File_ID]);
            Assert.Equal((string)data[Constants.Auth_Code], (string)result["Data"][Constants.Auth_Code]);
            Assert.Equal("01", Option(BrarizaSDK.upload(path)));
        }

        [Fact]
        public void UploadResumesAfterTheBlocksAlreadySent()
        {
            ResumeUpload();
        }

        [Fact]
        public void DownloadInBlocksUnderItsOwnNameOrAnother()
        {
            string path = standIn.NewFile(2500);
            // The upload's Auth_Code is the password that download takes.
            var uploaded = JObject.Parse(BrarizaSDK.upload(path))["Data"];
            string fileId = (string)uploaded[Constants.File_ID], password = (string)uploaded[Constants.Auth_Code];

            string folder = standIn.NewFolder(), other = standIn.NewFolder(), refused = standIn.NewFolder();
            var result = JObject.Parse(BrarizaSDK.download(fileId, password, folder));
            Assert.Equal(Constants.BUSSNIESS_SUCC_CODE, (string)result["Head"][Constants.Txn_Rsp_Cd_Dsc]);
            Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(Path.Combine(folder, Path.GetFileName(path))));
            // A fourth argument saves the file under that name in place of the uploaded one.
            BrarizaSDK.download(fileId, password, other, "copy.bin");
            Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(Path.Combine(other, "copy.bin")));

            // NewFolder only returns a path, so an absent folder shows that a refused download
            // creates nothing.
            var wrong = JObject.Parse(BrarizaSDK.download(fileId, "wrong-password", refused));
            Assert.NotEqual(Constants.BUSSNIESS_SUCC_CODE, (string)wrong["Head"][Constants.Txn_Rsp_Cd_Dsc]);
            Assert.False(Directory.Exists(refused));
        }

        [Fact]
        public void CallbackEncryptsForTheBankAndDecryptsForTheMerchant()
        {
            // The bank side is simulated with a test helper and the bank's private key to read
            // what callBackEncrypt produced.
            string reply = BrarizaSDK.callBackEncrypt("{\"result\":\"已收到\"}");
            Assert.Equal("{\"result\":\"已收到\"}", CommonSecurityService.callbackDecryMessage4Test(reply, StandIn.BankPrivateKey));

            // The incoming message is built as the bank would send it: a random 16-character key,
            // encrypted for the merchant's public key.
            string incoming = CommonSecurityService.callbackEncryString4Test("{\"notice\":\"支付成功\"}", StrUtil.CreateRandCdkeys(16), StandIn.MerchantPublicKey);
            Assert.Equal("{\"notice\":\"支付成功\"}", BrarizaSDK.callBackDecrypt(incoming, StandIn.MerchantPrivateKey));

            var message = JObject.Parse(incoming);
            string sign = (string)message[Constants.SCRT_TRAN_MESSAGE_SGN_NAME];
            // Changing the first character of the signature between A and B makes the message fail
            // verification with SDK0200011; a plain message with no signature fails the same way.
            message[Constants.SCRT_TRAN_MESSAGE_SGN_NAME] = (sign[0] == 'A' ? "B" : "A") + sign.Substring(1);
            var e = Assert.Throws<SDKException>(() => BrarizaSDK.callBackDecrypt(message.ToString(), StandIn.MerchantPrivateKey));
            Assert.Equal(SDKExceptionEnums.GetEnumDescription(SDKEnum.SDK0200011), e.ErrorCode);
            e = Assert.Throws<SDKException>(() => BrarizaSDK.callBackDecrypt("{\"Head\":{},\"Data\":{\"notice\":\"支付成功\"}}", StandIn.MerchantPrivateKey));
            Assert.Equal(SDKExceptionEnums.GetEnumDescription(SDKEnum.SDK0200011), e.ErrorCode);
        }

        [Fact]
        public void ToolsEncryptAndDecryptWhileTheCallerPosts()
        {
            // In this mode the SDK only encrypts and decrypts; the caller posts to /approveDev
            // itself.
            DataContext approve = BrarizaSDKTools.approveEncry();
            Assert.True(approve.Status);
            string approveReply = StandIn.Post(ConfigFile.PUBLIC_URL + "/approveDev", approve.ReqClipherMsg, approve);
            approve = BrarizaSDKTools.approveDecry(approveReply, approve);
            Assert.True(approve.Status);
            // After approveDecry, the token in the key store equals the one in the reply's Data.
            Assert.Equal(KeyStoreFactory.getInstance().DicMap["token"], (string)JObject.Parse(approve.RespPlainMsg)["Data"][Constants.TOKEN_FIELD_NAME]);

            DataContext service = BrarizaSDKTools.serviceEncry("{\"Data\":{\"order\":\"A-1\"}}");
            Assert.True(service.Status);
            string reply = StandIn.Post(ConfigFile.PUBLIC_URL + "/prod/P001/echo", service.ReqClipherMsg, service);
            service = BrarizaSDKTools.serviceDecry(reply, service);
            Assert.True(service.Status);
            Assert.Equal("A-1", (string)JObject.Parse(service.RespPlainMsg)["Data"]["order"]);

            // A reply decrypted with a fresh context, a request with no Data, and an approval
            // reply read with another context each give Status false rather than throwing.
            Assert.False(BrarizaSDKTools.serviceDecry(reply, BrarizaSDKTools.serviceEncry("{\"Data\":{}}")).Status);
            Assert.False(BrarizaSDKTools.serviceEncry("{}").Status);
            Assert.False(BrarizaSDKTools.approveDecry(approveReply, BrarizaSDKTools.approveEncry()).Status);
        }

        [Fact]
        public void HttpsAdaptersCarryCallsAndBlockTransfers()
        {
            // These static settings are saved so that finally can point later tests back at HTTP.
            string gateway = ConfigFile.PUBLIC_URL, fileServer = ConfigFile.FILE_SERVER_URL, keyPath = ConfigFile.KEY_PATH;
            try
            {
                ConfigFile.PUBLIC_URL = "https://127.0.0.1:" + standIn.HttpsPort + "/gateway";
                ConfigFile.FILE_SERVER_URL = "https://127.0.0.1:" + standIn.HttpsPort + "/fileserver";
                // KEY_PATH names the client certificate from stubs/tls that the HTTPS adapters
                // use.
                ConfigFile.KEY_PATH = Path.Combine(StandIn.Root, "stubs", "tls", "client.cer");
                // Clearing the token makes authentication itself run over HTTPS too.
                KeyStoreFactory.getInstance().DicMap = null;
                Assert.Equal("tls", (string)Send("echo", "{\"Data\":{\"over\":\"tls\"}}")["Data"]["over"]);

                string path = standIn.NewFile(3000), folder = standIn.NewFolder();
                var uploaded = JObject.Parse(BrarizaSDK.upload(path))["Data"];
                var result = JObject.Parse(BrarizaSDK.download((string)uploaded[Constants.File_ID], (string)uploaded[Constants.Auth_Code], folder));
                Assert.Equal(Constants.BUSSNIESS_SUCC_CODE, (string)result["Head"][Constants.Txn_Rsp_Cd_Dsc]);
                Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(Path.Combine(folder, Path.GetFileName(path))));
                // Repeats the partial block upload and resume against the HTTPS file server.
                ResumeUpload();
            }
            finally
            {
                ConfigFile.PUBLIC_URL = gateway;
                ConfigFile.FILE_SERVER_URL = fileServer;
                ConfigFile.KEY_PATH = keyPath;
                KeyStoreFactory.getInstance().DicMap = null;
            }
        }

        /// <summary>
        /// Runs a Main found by reflection, the assembly entry point when typeName is null, and
        /// returns everything it printed.
        /// </summary>
        private static string RunMain(string typeName, params string[] args)
        {
            Assembly sdk = typeof(BrarizaSDK).Assembly;
            MethodInfo main = typeName == null ? sdk.EntryPoint : sdk.GetType(typeName).GetMethod("Main", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            // An empty input makes any console read in a Main get end of input instead of waiting.
            Console.SetIn(new StringReader(""));
            try
            {
                // The args array is wrapped so that it arrives as Main's single string[]
                // parameter.
                main.Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        [Fact]
        public void ExampleProgramSendsTheFileAndPrintsTheReply()
        {
            string output = RunMain(null, StandIn.MerchantPrivateKey, standIn.NewFile(100));
            // The example prints its reply after the "响应内容:" label; the rest of that line is the
            // JSON reply.
            string reply = output.Split('\n').First(l => l.StartsWith("响应内容:")).Substring("响应内容:".Length);
            Assert.Equal("0000", (string)JObject.Parse(reply)["Data"]["retCode"]);
            Assert.NotEmpty((string)JObject.Parse(reply)["Data"]["data"]["fileId"]);
        }

        [Fact]
        public void OtherMainsPrintTheirResults()
        {
            string encrypted = RunMain("Brariza.Cobp.SDK.test.TestCallBackEncry").Trim();
            var message = JObject.Parse(encrypted.Substring(encrypted.IndexOf('{')));
            // The printed message is expected to have exactly three fields, each a non-empty
            // Base64 value.
            Assert.Equal(3, message.Properties().Count(p => Convert.FromBase64String((string)p.Value).Length > 0));

            long before = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            string time = RunMain("Brariza.Cobp.SDK.TestParseJson");
            // The number after the full-width colon is read as Unix milliseconds and must fall
            // within the run's start and end, with 1 ms of slack.
            long printed = long.Parse(time.Substring(time.IndexOf('：') + 1).Trim());
            Assert.InRange(printed, before - 1, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + 1);

            // This Main is expected to print nothing at all.
            Assert.Equal("", RunMain("Brariza.Cobp.SDK.TestSDKBean"));
        }
    }
}
