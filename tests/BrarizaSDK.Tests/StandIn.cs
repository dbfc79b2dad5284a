using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Brariza.Cobp.SDK.Tests
{
    [CollectionDefinition("SDK")]
    public class SdkCollection : ICollectionFixture<StandIn>
    {
    }

    /// <summary>
    /// Starts the bank's stand-in from stubs/ on free HTTP and HTTPS ports, writes a config.ini that points at it and
    /// stops it when the tests end. The SDK's state is static, so every test runs in this one collection.
    /// </summary>
    public class StandIn : IDisposable
    {
        public static readonly string Root = FindRoot();
        public static readonly string MerchantPrivateKey = ConfigValue(File.ReadAllText(Path.Combine(Root, "src", "config.ini")), "PRIVATE_KEY");
        public static readonly string MerchantPublicKey = PemBody("merchant_public.pem");
        public static readonly string BankPrivateKey = PemBody("bank_private.pem");

        public readonly string Folder = Path.Combine(Path.GetTempPath(), "brariza-tests-" + Guid.NewGuid().ToString("N"));
        public readonly int Port = FreePort(), HttpsPort = FreePort();
        /// <summary>What init answered for a config file that is not there, asked before any other init.</summary>
        public readonly bool MissingConfigInit;
        private readonly Process process;

        public StandIn()
        {
            Directory.CreateDirectory(Folder);
            // Mono trusts the stand-in's test CA the way it trusts any CA: from its user store.
            Process.Start(new ProcessStartInfo("cert-sync", "--quiet --user \"" + Path.Combine(Root, "stubs", "tls", "ca.crt") + "\"")
            {
                UseShellExecute = false,
            }).WaitForExit();
            process = Start("--port", Port.ToString(), "--https-port", HttpsPort.ToString());
            string config = File.ReadAllText(Path.Combine(Root, "src", "config.ini")).Replace("127.0.0.1:18760", "127.0.0.1:" + Port);
            // The file's key is not the merchant's: init's privateKey argument has to replace it.
            File.WriteAllText(Path.Combine(Folder, "config.ini"), Regex.Replace(config, "PRIVATE_KEY=.*", "PRIVATE_KEY=not-a-key"));
            MissingConfigInit = BrarizaSDK.init(Folder, "/absent.ini", MerchantPrivateKey);
        }

        public bool Init()
        {
            return BrarizaSDK.init(Folder, "/config.ini", MerchantPrivateKey);
        }

        public string NewFile(int size)
        {
            var bytes = new byte[size];
            new Random().NextBytes(bytes);
            string path = Path.Combine(Folder, Guid.NewGuid().ToString("N") + ".bin");
            File.WriteAllBytes(path, bytes);
            return path;
        }

        public string NewFolder()
        {
            return Path.Combine(Folder, Guid.NewGuid().ToString("N"));
        }

        /// <summary>Starts another stand-in with these options and waits until it listens.</summary>
        public static Process Start(params string[] options)
        {
            string dll = Directory.GetFiles(Path.Combine(Root, "stubs", "bin"), "BankStandIn.dll", SearchOption.AllDirectories).First();
            var process = Process.Start(new ProcessStartInfo("dotnet", "\"" + dll + "\" " + string.Join(" ", options))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            string line = process.StandardOutput.ReadLine();
            if (line == null || !line.Contains("listening"))
            {
                throw new InvalidOperationException("the stand-in did not start: " + line);
            }
            return process;
        }

        /// <summary>Posts a cipher text the way a caller of BrarizaSDKTools does.</summary>
        public static string Post(string url, string body, DataContext context)
        {
            using (var client = new WebClient())
            {
                client.Encoding = System.Text.Encoding.UTF8;
                client.Headers["APP_Token"] = context.APPToken;
                client.Headers[HttpRequestHeader.ContentType] = context.ContentType;
                return client.UploadString(url, body);
            }
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
            Directory.Delete(Folder, true);
        }

        private static string FindRoot()
        {
            var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(folder.FullName, "stubs")))
            {
                folder = folder.Parent;
            }
            return folder.FullName;
        }

        private static string ConfigValue(string config, string key)
        {
            return Regex.Match(config, "^" + key + "=(.*)$", RegexOptions.Multiline).Groups[1].Value.Trim();
        }

        private static string PemBody(string name)
        {
            return string.Concat(File.ReadAllLines(Path.Combine(Root, "stubs", "keys", name)).SkipWhile(l => !l.StartsWith("-----BEGIN")).Skip(1).TakeWhile(l => !l.StartsWith("-----END")));
        }
    }
}
