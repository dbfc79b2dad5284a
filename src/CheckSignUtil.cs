/*
 * Checks a Base64 SHA256withRSA signature over text encoded in the named charset, using an RSA
 * public key in .NET XML form.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Brariza.Cobp.SDK
{
    /// <summary>
    /// 验签
    /// </summary>
    public class CheckSignUtil
    {
        /// <summary>
        /// 验证sign是否为content（按charset编码）的SHA256withRSA签名
        /// </summary>
        public static bool SignCheck(String content, String sign, String xmlPublicKey, String charset)
        {
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(xmlPublicKey);
                // Convert.FromBase64String throws FormatException on a malformed sign, so that
                // case throws rather than returning false.
                return rsa.VerifyData(Encoding.GetEncoding(charset).GetBytes(content), CryptoConfig.MapNameToOID("SHA256"), Convert.FromBase64String(sign));
            }
        }
    }
}
