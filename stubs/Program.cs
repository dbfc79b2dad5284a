// Stand-in for the bank's servers: the open-API gateway (PUBLIC_URL = http://127.0.0.1:PORT/gateway) and the
// file server (FILE_SERVER_URL = http://127.0.0.1:PORT/fileserver), for running the SDK on this machine.
// It decrypts every request, checks every signature, keeps tokens, upload sessions and files in memory and
// computes every answer from what it was sent.
//   dotnet run --project stubs -- [--port 18760] [--https-port 0] [--token-seconds 7200] [--near-share 0.1]
//                                 [--block-size 1024] [--app-key KEY]
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;
using Brariza.Cobp.SDK;

var options = new Dictionary<string, string>
{
    ["--port"] = "18760", ["--https-port"] = "0", ["--token-seconds"] = "7200", ["--near-share"] = "0.1",
    ["--block-size"] = "1024", ["--app-key"] = "76c6b7e623c900b3",
};
for (int i = 0; i + 1 < args.Length; i += 2)
{
    if (!options.ContainsKey(args[i])) { Console.Error.WriteLine("unknown option " + args[i]); return 2; }
    options[args[i]] = args[i + 1];
}
var bank = new Bank(options["--app-key"], long.Parse(options["--token-seconds"]) * 1000,
    double.Parse(options["--near-share"], System.Globalization.CultureInfo.InvariantCulture),
    int.Parse(options["--block-size"]), Path.Combine(AppContext.BaseDirectory, "keys"));

var builder = WebApplication.CreateBuilder();
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.WebHost.ConfigureKestrel(k =>
{
    k.Listen(IPAddress.Loopback, int.Parse(options["--port"]));
    int httpsPort = int.Parse(options["--https-port"]);
    if (httpsPort > 0)
    {
        var certificate = X509CertificateLoader.LoadPkcs12FromFile(Path.Combine(AppContext.BaseDirectory, "tls", "server.pfx"), "");
        k.Listen(IPAddress.Loopback, httpsPort, l => l.UseHttps(certificate));
    }
});
var app = builder.Build();
app.Run(async context =>
{
    var body = new MemoryStream();
    await context.Request.Body.CopyToAsync(body);
    Reply reply;
    try
    {
        reply = bank.Handle(context.Request.Path.Value ?? "", name => context.Request.Headers[name].ToString(), body.ToArray());
    }
    catch (Exception e)
    {
        reply = new Reply(400, Encoding.UTF8.GetBytes("bad request: " + e.Message));
    }
    context.Response.StatusCode = reply.Status;
    await context.Response.Body.WriteAsync(reply.Body);
});
app.Start();
Console.WriteLine("bank stand-in listening on " + string.Join(", ", app.Urls));
app.WaitForShutdown();
return 0;

record Reply(int Status, byte[] Body);

class Token { public string Value, CntrKey, SyncKey; public long Issued, Expires; }

class StoredFile { public string FileId, AuthCode, Name, Type, Md5, UploadTime; public byte[] Bytes; }

class Upload
{
    public string SessionId, FileId, AuthCode, Name, Type, Md5, Dek, CntrKey;
    public long Size;
    public readonly ConcurrentDictionary<int, byte[]> Blocks = new();
}

/// <summary>One decrypted gateway request: the keys of its token, its DEK and its JSON.</summary>
record Request(Token Token, string Dek, bool SignOk, JsonNode Json);

class Bank
{
    const string ERR_SIGN = "900001", ERR_TOKEN = "900002", ERR_APP_KEY = "900003", ERR_FILE = "900004",
        ERR_BLOCK = "900005", ERR_MD5 = "900006";

    readonly string appKey;
    readonly long tokenMillis;
    readonly double nearShare;
    readonly int blockSize;
    readonly RSA bankKey = RSA.Create(), merchantKey = RSA.Create();
    readonly ConcurrentDictionary<string, Token> tokens = new();
    readonly ConcurrentDictionary<string, StoredFile> files = new();
    readonly ConcurrentDictionary<string, Upload> uploads = new();
    readonly ConcurrentDictionary<string, string> downloads = new();

    public Bank(string appKey, long tokenMillis, double nearShare, int blockSize, string keyFolder)
    {
        this.appKey = appKey;
        this.tokenMillis = tokenMillis;
        this.nearShare = nearShare;
        this.blockSize = blockSize;
        bankKey.ImportFromPem(File.ReadAllText(Path.Combine(keyFolder, "bank_private.pem")));
        merchantKey.ImportFromPem(File.ReadAllText(Path.Combine(keyFolder, "merchant_public.pem")));
    }

    public Reply Handle(string path, Func<string, string> header, byte[] body)
    {
        if (path == "/gateway/approveDev") return ApproveDev(body);
        if (path == "/fileserver/fileinfo/fileUpLoad") return FileUpLoad(header, body);
        if (path == "/fileserver/fileinfo/fileDownLoad") return FileDownLoad(header, body);
        if (!path.StartsWith("/gateway/") && !path.StartsWith("/fileserver/fileinfo/")) return Text(404, "no such service");
        if (!tokens.TryGetValue(header(Constants.APP_Token), out var token)) return Text(401, "unknown token");
        var request = Decrypt(token, body);
        JsonObject head;
        JsonNode data = new JsonObject();
        if (!request.SignOk) head = Head(ERR_SIGN, "签名验证失败", request, header);
        else if (Now() >= token.Expires) head = Head(ERR_TOKEN, "token已失效", request, header);
        else
        {
            bool near = Now() >= token.Expires - (long)(tokenMillis * nearShare);
            head = Head(near ? Constants.TOKEN_NEAR_INVALID_ER_CODE : Constants.SUCC_CODE, "成功", request, header);
            var (code, description) = Service(path.Substring(path.LastIndexOf('/') + 1), request, ref data);
            head[Constants.SYS_RESP_CODE] = code;
            head[Constants.SYS_RESP_DESC] = description;
        }
        return Encrypted(200, request.Dek, token.CntrKey, head, data);
    }

    (string, string) Service(string service, Request request, ref JsonNode data)
    {
        var input = request.Json[Constants.TRAN_MESSAGE_DATA_NAME] ?? new JsonObject();
        switch (service)
        {
            case "fileUpload":
            {
                var file = Store(Str(input, "filename"), "", Convert.FromBase64String(Str(input, "bytes")), null);
                data = new JsonObject { ["retCode"] = "0000", ["retMsg"] = "上传成功", ["data"] = new JsonObject { ["fileId"] = file.FileId } };
                return (Constants.BUSSNIESS_SUCC_CODE, "成功");
            }
            case "fileDownload":
            {
                if (!files.TryGetValue(Str(input, "fileId"), out var file))
                {
                    data = new JsonObject { ["retCode"] = "1001", ["retMsg"] = "文件不存在" };
                    return (Constants.BUSSNIESS_SUCC_CODE, "成功");
                }
                data = new JsonObject
                {
                    ["retCode"] = "0000", ["retMsg"] = "下载成功",
                    ["data"] = new JsonObject
                    {
                        ["fileId"] = file.FileId, ["uploadTime"] = file.UploadTime, ["originalFilename"] = file.Name,
                        ["fileSize"] = file.Bytes.Length.ToString(), ["fileBytes"] = Convert.ToBase64String(file.Bytes),
                    },
                };
                return (Constants.BUSSNIESS_SUCC_CODE, "成功");
            }
            case "reqUpLoad": return RequestUpload(input, request, ref data);
            case "reqDownLoad":
            {
                if (!files.TryGetValue(Str(input, Constants.File_ID), out var file) || file.AuthCode == null
                    || file.AuthCode != Str(input, Constants.Auth_Code))
                {
                    return (ERR_FILE, "文件不存在或提取码错误");
                }
                string sessionId = NewId();
                downloads[sessionId] = file.FileId;
                data = new JsonObject
                {
                    [Constants.Block_Size] = blockSize.ToString(), [Constants.File_Size] = file.Bytes.Length.ToString(),
                    [Constants.File_Name] = file.Name, [Constants.File_Type] = file.Type, [Constants.File_MD5] = file.Md5,
                    [Constants.Session_Id] = sessionId,
                };
                return (Constants.BUSSNIESS_SUCC_CODE, "成功");
            }
            default:
                data = input.DeepClone();
                return (Constants.BUSSNIESS_SUCC_CODE, "成功");
        }
    }

    (string, string) RequestUpload(JsonNode input, Request request, ref JsonNode data)
    {
        string md5 = Str(input, Constants.File_MD5);
        long size = long.Parse(Str(input, Constants.File_Size));
        var done = files.Values.FirstOrDefault(f => f.Md5 == md5 && f.Bytes.Length == size && f.AuthCode != null);
        if (done != null)
        {
            data = new JsonObject { [Constants.File_Option] = "01", [Constants.File_ID] = done.FileId, [Constants.Auth_Code] = done.AuthCode };
            return (Constants.BUSSNIESS_SUCC_CODE, "文件已存在");
        }
        var upload = uploads.Values.FirstOrDefault(u => u.Md5 == md5 && u.Size == size);
        if (upload != null)
        {
            // The blocks that follow are encrypted with this request's DEK.
            upload.Dek = request.Dek;
            upload.CntrKey = request.Token.CntrKey;
            int count = BlockCount(size);
            var bitmap = new byte[Math.Max(1, (count + 7) / 8)];
            foreach (int index in upload.Blocks.Keys) bitmap[(index - 1) / 8] |= (byte)(0x80 >> ((index - 1) % 8));
            data = new JsonObject
            {
                [Constants.File_Option] = "02", [Constants.Session_Id] = upload.SessionId, [Constants.File_ID] = upload.FileId,
                [Constants.Auth_Code] = upload.AuthCode, [Constants.Block_Size] = blockSize.ToString(),
                [Constants.Block_Index] = Convert.ToBase64String(bitmap),
            };
            return (Constants.BUSSNIESS_SUCC_CODE, "断点续传");
        }
        upload = new Upload
        {
            SessionId = NewId(), FileId = NewId(), AuthCode = NewId().Substring(0, 8), Name = Str(input, Constants.File_Name),
            Type = Str(input, Constants.File_Type), Md5 = md5, Size = size, Dek = request.Dek, CntrKey = request.Token.CntrKey,
        };
        uploads[upload.SessionId] = upload;
        data = new JsonObject
        {
            [Constants.File_Option] = "00", [Constants.Session_Id] = upload.SessionId, [Constants.File_ID] = upload.FileId,
            [Constants.Auth_Code] = upload.AuthCode, [Constants.Block_Size] = blockSize.ToString(),
        };
        return (Constants.BUSSNIESS_SUCC_CODE, "成功");
    }

    Reply FileUpLoad(Func<string, string> header, byte[] body)
    {
        if (!uploads.TryGetValue(header(Constants.Session_Id), out var upload) || upload.FileId != header(Constants.File_ID))
        {
            return Text(404, "no such upload session");
        }
        var none = new JsonObject();
        if (!tokens.TryGetValue(header(Constants.APP_Token), out var token) || Now() >= token.Expires)
        {
            return Encrypted(200, upload.Dek, upload.CntrKey, Head(ERR_TOKEN, "token已失效", null, header), none);
        }
        int index = int.Parse(header(Constants.Block_Index));
        int count = BlockCount(upload.Size);
        if (index < 1 || index > count)
        {
            return Encrypted(200, upload.Dek, upload.CntrKey, Head(ERR_BLOCK, "分片序号错误", null, header), none);
        }
        upload.Blocks[index] = Aes(upload.Dek, body, false);
        string code = Constants.BUSSNIESS_SUCC_CODE, message = "分片上传成功";
        if (Enumerable.Range(1, count).All(upload.Blocks.ContainsKey) && uploads.TryRemove(upload.SessionId, out _))
        {
            byte[] whole = Enumerable.Range(1, count).SelectMany(i => upload.Blocks[i]).ToArray();
            if (whole.Length == upload.Size && Md5(whole) == upload.Md5) Store(upload.Name, upload.Type, whole, upload.AuthCode, upload.FileId);
            else { code = ERR_MD5; message = "文件校验失败"; }
        }
        return Encrypted(200, upload.Dek, upload.CntrKey, Head(code, message, null, header), none);
    }

    Reply FileDownLoad(Func<string, string> header, byte[] body)
    {
        if (!tokens.TryGetValue(header(Constants.APP_Token), out var token)) return Text(401, "unknown token");
        var request = Decrypt(token, body);
        var input = request.Json[Constants.TRAN_MESSAGE_DATA_NAME];
        string fileId = Str(input, Constants.File_ID);
        JsonObject error = null;
        if (!request.SignOk) error = Head(ERR_SIGN, "签名验证失败", request, header);
        else if (Now() >= token.Expires) error = Head(ERR_TOKEN, "token已失效", request, header);
        else if (!downloads.TryGetValue(header(Constants.Session_Id), out var sessionFile) || sessionFile != fileId
            || !files.TryGetValue(fileId, out _))
        {
            error = Head(ERR_FILE, "文件不存在", request, header);
        }
        if (error != null) return Encrypted(404, request.Dek, token.CntrKey, error, new JsonObject());
        byte[] bytes = files[fileId].Bytes;
        long start = Math.Min(bytes.Length, (long)(int.Parse(Str(input, Constants.Block_Index)) - 1) * blockSize);
        var block = bytes.AsSpan((int)start, (int)Math.Min(blockSize, bytes.Length - start)).ToArray();
        return new Reply(200, Aes(request.Dek, block, true));
    }

    Reply ApproveDev(byte[] body)
    {
        var envelope = JsonNode.Parse(body);
        string dek = Encoding.UTF8.GetString(bankKey.Decrypt(Convert.FromBase64String(Str(envelope, Constants.SCRT_TRAN_MESSAGE_KEY_NAME)), RSAEncryptionPadding.Pkcs1));
        var json = JsonNode.Parse(Aes(dek, Convert.FromBase64String(Str(envelope, Constants.SCRT_TRAN_MESSAGE_DATA_NAME)), false));
        var head = json[Constants.TRAN_MESSAGE_HEAD_NAME];
        string signed = Str(head, Constants.APP_Key) + Str(head, "Rndm_Num") + Str(head, Constants.MAC_Adr) + Str(head, Constants.IP_Adr);
        bool signOk;
        try
        {
            signOk = merchantKey.VerifyData(Encoding.UTF8.GetBytes(signed), Convert.FromBase64String(Str(head, "Sgn")), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }
        catch (FormatException)
        {
            signOk = false;
        }
        var request = new Request(null, dek, signOk, json);
        var replyHead = Head(Constants.SUCC_CODE, "成功", request, _ => "");
        var data = new JsonObject();
        string error = Str(head, Constants.APP_Key) != appKey ? "APP_Key不存在" : !signOk ? "商户签名验证失败" : null;
        if (error != null)
        {
            replyHead[Constants.SYS_RESP_CODE] = Str(head, Constants.APP_Key) != appKey ? ERR_APP_KEY : ERR_SIGN;
            replyHead[Constants.SYS_RESP_DESC] = error;
            replyHead[Constants.ERR_DESCRIPTION] = error;
        }
        else
        {
            var token = new Token { Value = NewId(), CntrKey = RandomKey(), SyncKey = RandomKey(), Issued = Now() };
            token.Expires = token.Issued + tokenMillis;
            tokens[token.Value] = token;
            replyHead[Constants.SYS_RESP_CODE] = Constants.OAUTH_SUCC_COEE;
            replyHead[Constants.SYS_RESP_DESC] = "开发者认证成功";
            data[Constants.TOKEN_FIELD_NAME] = token.Value;
            data[Constants.TOKEN_EXPIREIN] = token.Expires.ToString();
            data[Constants.CNTRSGNWRKSCRTKEY] = Convert.ToBase64String(Encoding.UTF8.GetBytes(token.CntrKey));
            data[Constants.SYNCWRKSCRTKEY] = Convert.ToBase64String(Encoding.UTF8.GetBytes(token.SyncKey));
        }
        byte[] reply = Encoding.UTF8.GetBytes(new JsonObject { [Constants.TRAN_MESSAGE_HEAD_NAME] = replyHead, [Constants.TRAN_MESSAGE_DATA_NAME] = data }.ToJsonString());
        string sign = Convert.ToBase64String(bankKey.SignData(reply, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        return Json(200, new JsonObject
        {
            [Constants.SCRT_TRAN_MESSAGE_DATA_NAME] = Convert.ToBase64String(Aes(dek, reply, true)),
            [Constants.SCRT_TRAN_MESSAGE_SGN_NAME] = Convert.ToBase64String(Aes(dek, Encoding.UTF8.GetBytes(sign), true)),
        });
    }

    /// <summary>Opens a gateway envelope: the DEK under the token's syncKey, the JSON under the DEK, its SHA-256 under cntrKey.</summary>
    Request Decrypt(Token token, byte[] body)
    {
        var envelope = JsonNode.Parse(body);
        string dek = Encoding.UTF8.GetString(Aes(token.SyncKey, Convert.FromBase64String(Str(envelope, Constants.SCRT_TRAN_MESSAGE_KEY_NAME)), false));
        byte[] plain = Aes(dek, Convert.FromBase64String(Str(envelope, Constants.SCRT_TRAN_MESSAGE_DATA_NAME)), false);
        bool signOk = Str(envelope, Constants.SCRT_TRAN_MESSAGE_SGN_NAME) == Convert.ToBase64String(Aes(token.CntrKey, SHA256.HashData(plain), true));
        return new Request(token, dek, signOk, JsonNode.Parse(plain));
    }

    static Reply Encrypted(int status, string dek, string cntrKey, JsonObject head, JsonNode data)
    {
        byte[] reply = Encoding.UTF8.GetBytes(new JsonObject { [Constants.TRAN_MESSAGE_HEAD_NAME] = head, [Constants.TRAN_MESSAGE_DATA_NAME] = data }.ToJsonString());
        return Json(status, new JsonObject
        {
            [Constants.SCRT_TRAN_MESSAGE_DATA_NAME] = Convert.ToBase64String(Aes(dek, reply, true)),
            [Constants.SCRT_TRAN_MESSAGE_SGN_NAME] = Convert.ToBase64String(Aes(cntrKey, SHA256.HashData(reply), true)),
        });
    }

    static JsonObject Head(string code, string message, Request request, Func<string, string> header)
    {
        var head = request?.Json[Constants.TRAN_MESSAGE_HEAD_NAME];
        string journal = Str(head, "rqsJrnlNo");
        string trace = header(Constants.Sys_Evt_Trace_Id);
        return new JsonObject
        {
            [Constants.Txn_Rsp_Cd_Dsc] = code, [Constants.Txn_Rsp_Inf] = message,
            [Constants.SYS_RESP_CODE] = code, [Constants.SYS_RESP_DESC] = message,
            [Constants.Rqs_Jrnl_No] = journal != "" ? journal : NewId(),
            [Constants.Rsp_Dt] = DateTime.Now.ToString("yyyyMMdd"), [Constants.Rsp_Tm] = DateTime.Now.ToString("HHmmss"),
            [Constants.Sys_Evt_Trace_Id] = trace != "" ? trace : NewId(),
        };
    }

    StoredFile Store(string name, string type, byte[] bytes, string authCode, string fileId = null)
    {
        var file = new StoredFile
        {
            FileId = fileId ?? NewId(), AuthCode = authCode, Name = name, Type = type, Md5 = Md5(bytes), Bytes = bytes,
            UploadTime = DateTime.Now.ToString("yyyyMMddHHmmss"),
        };
        files[file.FileId] = file;
        return file;
    }

    int BlockCount(long size) => (int)((size + blockSize - 1) / blockSize);

    static byte[] Aes(string key, byte[] data, bool encrypt)
    {
        using var aes = System.Security.Cryptography.Aes.Create();
        aes.Key = Encoding.UTF8.GetBytes(key);
        var iv = new byte[16];
        return encrypt ? aes.EncryptCbc(data, iv) : aes.DecryptCbc(data, iv);
    }

    static string Md5(byte[] bytes) => Convert.ToHexStringLower(MD5.HashData(bytes));

    static string Str(JsonNode node, string name) => node?[name]?.ToString() ?? "";

    static long Now() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

    static string NewId() => Guid.NewGuid().ToString("N");

    static string RandomKey() => RandomNumberGenerator.GetString("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789", 16);

    static Reply Json(int status, JsonObject json) => new(status, Encoding.UTF8.GetBytes(json.ToJsonString()));

    static Reply Text(int status, string text) => new(status, Encoding.UTF8.GetBytes(text));
}
