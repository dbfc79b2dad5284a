/*
 * Keeps one shared, process-wide holder for merchant keys, a token with its expiry, and a
 * string-to-string map, all plain get/set properties reached through getInstance.
 * createCCBSSLContext loads a CA certificate from disk and sets CertificateValidationCallback on
 * ServicePointManager. From then on that callback judges the server certificate of every HTTPS
 * connection in the process. It accepts a server when the chain builds and ends at that CA, a
 * second file holds the same certificate, and the request host appears in the subject; otherwise
 * it falls back to the default policy result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Net;
using log4net;
namespace Brariza.Cobp.SDK
{
    public class KeyStoreFactory
    {
        private static readonly ILog log = LogManager.GetLogger("KeyStoreFactory");
//***********非对称加密***********
        private X509Certificate2 ca;
        private string merchantPrivateKey;
//***********对称加密***********
        /**
         * 用于对数据签名
         */
        private byte[] cntrKey;
//***********对称加密***********
        /**
         * 用于通讯数据CFCA加密
         */
        private byte[] syncKey;
//***********token信息***********
        /**
         * token
         */
        private String token;
        /**
         * token到期日期
         */
        private long expireTime;
        /**
         * 请求地址
         */
        private Dictionary<String, String> dicMap;

        private static KeyStoreFactory instance = null;

        private static readonly Object instanceLock = new Object();

        private KeyStoreFactory()
        {
        }
        private void createCCBSSLContext()
        {
			// GetFullPath resolves "../.." against the current working directory, so the key file
			// is looked for two levels above wherever the process starts.
			string basePath = Path.GetFullPath("../..");//如果需要生产订单，需要替换
			string keyPath = basePath + ConfigFile.KEY_PATH;
			ca = new X509Certificate2(keyPath);

            // This setting is global: it replaces certificate validation for all
            // ServicePointManager connections, not only this class's.
            ServicePointManager.ServerCertificateValidationCallback = CertificateValidationCallback;
        }
        /// <summary>
        /// 验证服务器证书回调
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="certificate"></param>
        /// <param name="chain"></param>
        /// <param name="sslPolicyErrors"></param>
        /// <returns></returns>
        private bool CertificateValidationCallback(Object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // Without a loaded CA, every custom check is skipped and only the framework's own
            // verdict counts.
            if (ca != null)
            {
                Console.WriteLine(String.Format("Subject: {0}", certificate.Subject));
                Console.WriteLine(String.Format("Issuer: {0}", certificate.Issuer));
                //将CA证书加入验证链
                chain.ChainPolicy.ExtraStore.Add(ca);
                //关闭在线更新证书撤销列表
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                // These flags let Build succeed for a chain ending at ca even when ca is not in
                // the machine's trusted root store.
                chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;
                //验证服务器证书  
				bool verify = chain.Build(certificate as X509Certificate2);
				if (verify)
				{
					string basePath = Path.GetFullPath("../..");//如果需要生产订单，需要替换
					string rootcaPath = basePath + ConfigFile.CA_PATH;
					X509Certificate2 rootca = new X509Certificate2(rootcaPath);
					Console.WriteLine("公钥:" + ca.GetPublicKeyString());

					//实验指出 X509Certificate.Equals只仅仅判断了2个证书是否一致，并不判断证书链的结果，所以还是要通过判断信任链
					if (ca.GetPublicKeyString().Equals(rootca.GetPublicKeyString()) && ca.Thumbprint.Equals(rootca.Thumbprint) && IsAnchoredAtCa(chain))
					{
						HttpWebRequest request = sender as HttpWebRequest;
						if (request != null)
						{
							// For example, a request to host h passes only if the subject contains
							// "CN=h" and the framework reported no name-mismatch or
							// missing-certificate error.
							if ((sslPolicyErrors & (SslPolicyErrors.RemoteCertificateNameMismatch | SslPolicyErrors.RemoteCertificateNotAvailable)) == 0
								&& certificate.Subject.Contains("CN=" + request.Address.Host))
							{
								return true;

							}
						}
					}
				}

            }
            // Every path that did not return true ends here, accepting only when the framework
            // found no policy errors.
            return sslPolicyErrors == SslPolicyErrors.None;
		}

		private bool IsAnchoredAtCa(X509Chain chain)
		{
			if (chain.ChainElements.Count == 0)
			{
				return false;
			}
			// The last element is the root the build ended at; thumbprints are hex strings, hence
			// the case-insensitive compare.
			X509Certificate2 root = chain.ChainElements[chain.ChainElements.Count - 1].Certificate;
			return root != null && string.Equals(root.Thumbprint, ca.Thumbprint, StringComparison.OrdinalIgnoreCase);
		}
		public Dictionary<string, string> DicMap
		{
			get { return dicMap; }
			set { dicMap = value; }
		}

		public String Token
        {
            get { return token; }
            set { token = value; }
        }
        public long ExpireTime
        {
            get { return expireTime; }
            set { expireTime = value; }
        }
        public byte[] CntrKey
        {
            get { return cntrKey; }
            set { cntrKey = value; }
        }
        public byte[] SyncKey
        {
            get { return syncKey; }
            set { syncKey = value; }
        }

        public String MerchantPrivateKey
        {
            get { return merchantPrivateKey; }
            set { merchantPrivateKey = value; }
        }
        /// <summary>
        /// Created on the first call; the lock keeps two threads from each creating one.
        /// </summary>
        public static KeyStoreFactory getInstance()
        {
            lock (instanceLock)
            {
                if (instance == null)
                {
                    instance = new KeyStoreFactory();
                }
            }
            return instance;

        }
    }
}
