/*
 * Wraps RSACryptoServiceProvider for PKCS#1 v1.5 encryption, decryption and SHA256withRSA signing.
 * Keys are passed in .NET XML form, except in RSASign, which takes the Java-form PKCS#8 key and
 * converts it on every call. Each method builds and disposes its own provider, so calls share no
 * key state.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;

namespace Brariza.Cobp.SDK
{
    /// <summary>
    /// RSA加密、解密与签名（PKCS#1 v1.5）
    /// </summary>
    public class RSAUtil
    {
        /// <summary>
        /// Java格式公钥转XML
        /// </summary>
        public static String RsaPublicKeyToXml(String publicKey)
        {
            return RSAKeyConvert.RSAPublicKeyJava2DotNet(publicKey);
        }

        /// <summary>
        /// Java格式私钥（Base64编码的PKCS#8）转XML
        /// </summary>
        public static String RsaPrivateKeyToXml(String privateKey)
        {
            // The cast only succeeds for an RSA key that carries CRT parameters; DotNetUtilities
            // then maps those parameters to RSAParameters.
            RsaPrivateCrtKeyParameters key = (RsaPrivateCrtKeyParameters)PrivateKeyFactory.CreateKey(Convert.FromBase64String(privateKey));
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.ImportParameters(DotNetUtilities.ToRSAParameters(key));
                // Passing true also exports the private parameters, so the returned XML holds the
                // whole private key.
                return rsa.ToXmlString(true);
            }
        }

        /// <summary>
        /// 公钥加密
        /// </summary>
        public static byte[] RSAEncrypt(String xmlPublicKey, byte[] content)
        {
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(xmlPublicKey);
                // false selects PKCS#1 v1.5 padding instead of OAEP. With it, content can be at
                // most the key size in bytes minus 11, for example 245 bytes for a 2048-bit key.
                return rsa.Encrypt(content, false);
            }
        }

        /// <summary>
        /// 私钥解密Base64密文
        /// </summary>
        public static String DecryptByRSA(String xmlPrivateKey, String content)
        {
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(xmlPrivateKey);
                return Encoding.Default.GetString(rsa.Decrypt(Convert.FromBase64String(content), false));
            }
        }

        /// <summary>
        /// SHA256withRSA签名：对SHA-256摘要用Java格式私钥签名，返回Base64
        /// </summary>
        public static String RSASign(byte[] hash, String privateKey)
        {
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(RsaPrivateKeyToXml(privateKey));
                // SignHash signs a digest that is already computed, so hash must be exactly the 32
                // SHA-256 bytes of the data.
                return Convert.ToBase64String(rsa.SignHash(hash, CryptoConfig.MapNameToOID("SHA256")));
            }
        }
    }
}
