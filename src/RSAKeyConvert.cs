/*
 * Rewrites a Base64 X.509 RSA public key as the <RSAKeyValue> XML that .NET RSA classes import,
 * parsing it with BouncyCastle.
 */
using System;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;

namespace Brariza.Cobp.SDK
{
    /// <summary>
    /// Java格式RSA密钥与.NET XML格式密钥的转换
    /// </summary>
    public class RSAKeyConvert
    {
        /// <summary>
        /// Java格式公钥（Base64编码的X.509 SubjectPublicKeyInfo）转.NET的RSA XML公钥
        /// </summary>
        public static String RSAPublicKeyJava2DotNet(String publicKey)
        {
            RsaKeyParameters key = (RsaKeyParameters)PublicKeyFactory.CreateKey(Convert.FromBase64String(publicKey));
            // ToByteArrayUnsigned leaves out the sign byte, so exponent 65537 becomes the bytes 01
            // 00 01, written as AQAB.
            return String.Format("<RSAKeyValue><Modulus>{0}</Modulus><Exponent>{1}</Exponent></RSAKeyValue>",
                Convert.ToBase64String(key.Modulus.ToByteArrayUnsigned()),
                Convert.ToBase64String(key.Exponent.ToByteArrayUnsigned()));
        }
    }
}
