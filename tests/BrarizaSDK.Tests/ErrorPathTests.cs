/*
 * Runs xUnit tests against the SDK and the local bank service that the shared fixture provides.
 * They cover signature checks on replies, inline and block file transfer, empty arguments, failed
 * authentication and the building of error replies. Every constructor requires Init() to succeed.
 * The SDK collection keeps these tests from running in parallel with each other, which matters
 * because some of them change static state such as ConfigFile.PRIVATE_KEY and the key store.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Brariza.Jalneno.SDK;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Brariza.Cobp.SDK.Tests
{
    /// <summary>The checks and error paths that the jobs rest on.</summary>
    [Collection("SDK")]
    public class ErrorPathTests
    {
        private readonly StandIn standIn;

        public ErrorPathTests(StandIn standIn)
        {
            this.standIn = standIn;
            Assert.True(standIn.Init());
        }

        [Fact]
        public void ReplyWhoseSignatureDoesNotMatchFailsTheCheck()
        {
            string dek = StrUtil.CreateRandCdkeys(16), cntrKey = StrUtil.CreateRandCdkeys(16);
            byte[] json = Encoding.UTF8.GetBytes("{\"Head\":{\"Txn_Rsp_Cd_Dsc\":\"000000\"},\"Data\":{}}");
            // The data decrypts correctly, but Scrt_Sgn holds the encrypted hash of a different
            // JSON (999999 in place of 000000), so only the signature comparison can fail.
            byte[] otherHash = HashUtil.sha256("{\"Head\":{\"Txn_Rsp_Cd_Dsc\":\"999999\"},\"Data\":{}}");
            string reply = "{\"" + Constants.SCRT_TRAN_MESSAGE_DATA_NAME + "\":\"" + AESUtil.AesEncrypt(json, dek) + "\",\""
                + Constants.SCRT_TRAN_MESSAGE_SGN_NAME + "\":\"" + Convert.ToBase64String(AESUtil.AesEncryptSec(otherHash, cntrKey)) + "\"}";
            var e = Assert.Throws<SDKException>(() => CommonSecurityService.decryServiceMessage(reply, dek, cntrKey));
            Assert.Equal(SDKExceptionEnums.GetEnumDescription(SDKEnum.SDK0200011), e.ErrorCode);

            // An authentication reply signed with a key that is not the bank's.
            string merchantSign = RSAUtil.RSASign(HashUtil.sha256Sec(json), StandIn.MerchantPrivateKey);
            // This envelope encrypts the signature with the DEK rather than cntrKey, and so has
            // the authentication reply's layout, where both fields use the DEK.
            string approveReply = "{\"" + Constants.SCRT_TRAN_MESSAGE_DATA_NAME + "\":\"" + AESUtil.AesEncrypt(json, dek) + "\",\""
                + Constants.SCRT_TRAN_MESSAGE_SGN_NAME + "\":\"" + AESUtil.AesEncrypt(Encoding.UTF8.GetBytes(merchantSign), dek) + "\"}";
            Assert.Throws<SDKException>(() => ApproveDevService.decryString(approveReply, dek));

            // A plain reply has no signature to check, so it is refused like a bad one.
            string plain = "{\"Head\":{\"Txn_Rsp_Cd_Dsc\":\"000000\"},\"Data\":{\"Token\":\"t\"}}";
            e = Assert.Throws<SDKException>(() => CommonSecurityService.decryServiceMessage(plain, dek, cntrKey));
            Assert.Equal(SDKExceptionEnums.GetEnumDescription(SDKEnum.SDK0200011), e.ErrorCode);
            e = Assert.Throws<SDKException>(() => ApproveDevService.decryString(plain, dek));
            Assert.Equal(SDKExceptionEnums.GetEnumDescription(SDKEnum.SDK0200011), e.ErrorCode);
        }

        private static string DownloadReply(string retCode, string name)
        {
            // Builds the smallest inline-download reply; its originalFilename is the name the SDK
            // saves the file under.
            return "{\"Head\":{},\"Data\":{\"retCode\":\"" + retCode + "\",\"data\":{\"originalFilename\":\"" + name + "\",\"fileBytes\":\"aGk=\"}}}";
        }

        [Fact]
        public void InlineDownloadWritesOnlyAGoodReplyInsideTheFolder()
        {
            string folder = standIn.NewFolder();
            Directory.CreateDirectory(folder);
            // This name resolves outside folder, so the SDK is expected to throw IOException and
            // write nothing to the parent folder.
            Assert.Throws<IOException>(() => BrarizaSDK.handleFileDowloadRes("id", folder, DownloadReply("0000", "../escaped.txt")));
            Assert.False(File.Exists(Path.Combine(standIn.Folder, "escaped.txt")));

            // A retCode other than 0000 comes back as it is, and no file is written; the
            // empty-folder check at the end confirms this.
            Assert.Equal("1001", BrarizaSDK.handleFileDowloadRes("id", folder, DownloadReply("1001", "kept.txt")).RetCode);
            // send answers "" when the call failed without an SDKException.
            Assert.Null(BrarizaSDK.handleFileDowloadRes("id", folder, "").RetCode);
            Assert.Empty(Directory.GetFiles(folder));
        }

        [Fact]
        public void BlockTransferWithAnEmptyArgumentAnswersEmpty()
        {
            // Each empty or missing input (empty path, missing file, empty file id, empty auth
            // code) is expected to return "" rather than throw.
            Assert.Equal("", BrarizaSDK.upload(""));
            Assert.Equal("", BrarizaSDK.upload(Path.Combine(standIn.Folder, "absent.bin")));
            Assert.Equal("", BrarizaSDK.download("", "password", standIn.NewFolder()));
            Assert.Equal("", BrarizaSDK.download("fileId", "", standIn.NewFolder()));
        }

        [Fact]
        public void FailedAuthenticationGivesAnErrorReply()
        {
            // PRIVATE_KEY is static and shared by every test, so finally puts it back for the
            // tests that run later.
            string merchantKey = ConfigFile.PRIVATE_KEY;
            try
            {
                // The bank's private key makes the merchant signature fail. Nulling DicMap, which
                // holds the token and work keys, makes send authenticate again with that key.
                ConfigFile.PRIVATE_KEY = StandIn.BankPrivateKey;
                KeyStoreFactory.getInstance().DicMap = null;
                var reply = JObject.Parse(BrarizaSDK.send("prod", "P001", "echo", "{\"Data\":{}}"));
                Assert.Equal("SDK0100011", (string)reply["Head"][Constants.Txn_Rsp_Cd_Dsc]);
            }
            finally
            {
                ConfigFile.PRIVATE_KEY = merchantKey;
            }
        }

        [Fact]
        public void ErrorReplyCarriesTheBanksAuthenticationAnswer()
        {
            var e = new SDKException(SDKEnum.SDK0100011);
            string refused = "{\"Head\":{\"Txn_Rsp_Cd_Dsc\":\"000000\",\"SYS_RESP_CODE\":\"900001\",\"ERR_DESCRIPTION\":\"签名错误\","
                + "\"Rqs_Jrnl_No\":\"J1\",\"Rsp_Dt\":\"20261214\",\"Rsp_Tm\":\"120000\",\"Sys_Evt_Trace_Id\":\"T1\"},\"Data\":{}}";
            // The refused reply's ERR_DESCRIPTION is expected inside Txn_Rsp_Inf, and its
            // Sys_Evt_Trace_Id is carried over unchanged.
            var head = JObject.Parse(BuildErrorRespService.buildErrorResp(e, refused))["Head"];
            Assert.Equal("SDK0100011", (string)head[Constants.Txn_Rsp_Cd_Dsc]);
            Assert.Equal(e.Message + "@签名错误@", (string)head[Constants.Txn_Rsp_Inf]);
            Assert.Equal("T1", (string)head[Constants.Sys_Evt_Trace_Id]);

            // A reply without the fields still gives a whole error head.
            head = JObject.Parse(BuildErrorRespService.buildErrorResp(e, "{\"Head\":{\"Txn_Rsp_Cd_Dsc\":\"000000\"},\"Data\":{}}"))["Head"];
            Assert.Equal(e.Message, (string)head[Constants.Txn_Rsp_Inf]);

            // The bean overload is checked the same way; a refused reply that is not JSON is still
            // expected to set the error code.
            var bean = new JobTests.TestBean();
            BuildErrorRespService.buildErrorResp(e, bean, refused);
            Assert.Equal(e.Message + "@签名错误@", bean.getResp().txnRspInf);
            BuildErrorRespService.buildErrorResp(e, bean, "not json");
            Assert.Equal("SDK0100011", bean.getResp().txnRspCdDsc);
        }

        [Fact]
        public void FileOfAWholeNumberOfBlocksDownloadsWhole()
        {
            // 2048 bytes is exactly two full 1024-byte blocks, so this checks for missing or extra
            // bytes at a block boundary.
            string path = standIn.NewFile(2048);
            var uploaded = JObject.Parse(BrarizaSDK.upload(path))["Data"];
            string folder = standIn.NewFolder();
            var result = JObject.Parse(BrarizaSDK.download((string)uploaded[Constants.File_ID], (string)uploaded[Constants.Auth_Code], folder));
            Assert.Equal(Constants.BUSSNIESS_SUCC_CODE, (string)result["Head"][Constants.Txn_Rsp_Cd_Dsc]);
            Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(Path.Combine(folder, Path.GetFileName(path))));

            // A block that can't be read fails the merge.
            string blocks = standIn.NewFolder();
            Directory.CreateDirectory(blocks);
            File.WriteAllBytes(Path.Combine(blocks, "1"), new byte[] { 1 });
            // Block 2 does not exist, so the merge is expected to report false.
            Assert.False(FileUtil.saveMergeFile(new List<string> { Path.Combine(blocks, "1"), Path.Combine(blocks, "2") }, Path.Combine(blocks, "merged")));
            // An empty file comes in no blocks.
            Assert.True(FileUtil.saveMergeFile(new List<string>(), Path.Combine(blocks, "empty")));
            Assert.Empty(File.ReadAllBytes(Path.Combine(blocks, "empty")));
        }

        private static string FailedBlocks(string result)
        {
            var reply = JObject.Parse(result);
            // Joins the head code and the failed list, for example "SDK0100055 [4,5]".
            return (string)reply["Head"][Constants.Txn_Rsp_Cd_Dsc] + " " + (string)reply["Data"][Constants.Failed_Block_List];
        }

        [Fact]
        public void BlockTransferReportsEveryBlockThatFailed()
        {
            string path = standIn.NewFile(6000);
            TransferRequestHead head = JobTests.RequestUpload(path, out FileInformation file, out JObject data);
            string token = head.appToken, session = head.SessionID;

            // With an unknown token, every requested block is expected to fail, and both 4 and 5
            // are listed under SDK0100055.
            head.appToken = "expired";
            Assert.Equal("SDK0100055 [4,5]", FailedBlocks(TransferBlockService.uploadSpecificBlock("fileinfo/fileUpLoad", file, head, new Queue<int>(new[] { 4, 5 }))));
            head.appToken = token;
            // An unknown session id is expected to fail the same two blocks.
            head.SessionID = "gone";
            Assert.Equal("SDK0100055 [4,5]", FailedBlocks(TransferBlockService.uploadSpecificBlock("fileinfo/fileUpLoad", file, head, new Queue<int>(new[] { 4, 5 }))));
            head.SessionID = session;
            // An empty queue sends nothing and is expected to succeed with an empty list.
            Assert.Equal(Constants.BUSSNIESS_SUCC_CODE + " []", FailedBlocks(TransferBlockService.uploadSpecificBlock("fileinfo/fileUpLoad", file, head, new Queue<int>())));

            // Once the source file is missing, both the specific-block upload and the whole-file
            // upload are expected to give SDK0100007 with no blocks listed.
            file.FilePath = path + ".absent";
            Assert.Equal("SDK0100007 []", FailedBlocks(TransferBlockService.uploadSpecificBlock("fileinfo/fileUpLoad", file, head, new Queue<int>(new[] { 1 }))));
            Assert.Equal("SDK0100007 []", FailedBlocks(TransferBlockService.uploadBlock("fileinfo/fileUpLoad", file, head)));

            // The file server refuses every block of a download whose session is gone.
            var keys = KeyStoreFactory.getInstance().DicMap;
            // A 2500-byte file in 1024-byte blocks has three blocks (1024, 1024 and 452 bytes), so
            // the expected reply lists 1, 2 and 3 under DOWNLOAD_ERROR_CODE.
            var download = new FileInformation(standIn.NewFolder(), "gone.bin", "", file.FileMD5, 2500)
            {
                BlockSize = 1024, RandomKey = StrUtil.CreateRandCdkeys(16), CntrKey = keys["cntrKey"], SyncKey = keys["syncKey"],
                FileId = head.FileID, CurrentSessionId = "gone", Token = keys["token"],
            };
            Assert.Equal(Constants.DOWNLOAD_ERROR_CODE + " [1,2,3]", FailedBlocks(TransferBlockService.download("fileinfo/fileDownLoad", download.FilePath, Constants.UNDEFINED_FILE_NAME, download)));
        }
    }
}
