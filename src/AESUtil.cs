/*
 * Encrypts and decrypts with AES in CBC mode and PKCS7 padding through RijndaelManaged, in four
 * static variants that differ only in the form of their input and output (Base64 text or raw
 * bytes). Each call builds a new cipher from the UTF-8 bytes of the key string and a new 16-byte
 * IV array, and nothing is kept between calls. Ciphertext from either encrypt method can be read
 * by any decrypt method once the Base64 layer matches: Base64 output goes to AesDecrypt or
 * AesDecryptSec, and raw bytes go to AesDecryptThird.
 */
using System;
using System.Text;
using System.Security.Cryptography;
namespace Brariza.Cobp.SDK
{
    public class AESUtil
    {
        /// <summary>
        /// Round trip demo: text becomes bytes through Encoding.Default, is encrypted and printed
        /// as Base64, then is decrypted and printed.
        /// </summary>
        public void TestAES()
        {
            string S = "反间谍法，地方";
            // The 32-character ASCII key gives 32 UTF-8 bytes and so selects AES-256; a key whose
            // UTF-8 length is not 16, 24 or 32 bytes makes the Key setter throw.
            string EncryptS =AesEncrypt(Encoding.Default.GetBytes(S),"12345678876543211234567887654abc");
            Console.WriteLine(EncryptS);
            // AesDecrypt turns the plaintext back into text with Encoding.Default, the encoding
            // used before encryption; mixing encodings would garble non-ASCII characters.
            Console.WriteLine(AesDecrypt(EncryptS, "12345678876543211234567887654abc"));
        }

        /// <summary>
        /// AES加密
        /// </summary>
        public static string AesEncrypt(byte[] toEncryptArray, string key)
        {
            byte[] ivArray = new byte[16];

            RijndaelManaged rDel = new RijndaelManaged
            {
                Key = Encoding.UTF8.GetBytes(key),
                Mode = CipherMode.CBC,
                IV = ivArray,
                Padding = PaddingMode.PKCS7
            };

            ICryptoTransform cTransform = rDel.CreateEncryptor();
            // PKCS7 rounds the output up to the next multiple of 16 and adds a whole block when
            // the input is already aligned: 5 bytes give 16, 16 bytes give 32.
            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            return Convert.ToBase64String(resultArray);
        }

        /// <summary>
        /// AES加密
        /// </summary>
        public static byte[] AesEncryptSec(byte[] toEncryptArray, string key)
        {
            byte[] ivArray = new byte[16];

            RijndaelManaged rDel = new RijndaelManaged
            {
                Key = Encoding.UTF8.GetBytes(key),
                Mode = CipherMode.CBC,
                IV = ivArray,
                Padding = PaddingMode.PKCS7
            };

            ICryptoTransform cTransform = rDel.CreateEncryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);

            return resultArray;
        }

        /// <summary>
        /// AES解密
        /// </summary>
        public static string AesDecrypt(string str, string key)
        {
            // Null or empty input returns null before any decoding; malformed Base64 throws
            // FormatException from Convert.
            if (string.IsNullOrEmpty(str)) return null;

            Byte[] toDecryptArray = Convert.FromBase64String(str);

            RijndaelManaged rDel = new RijndaelManaged
            {
                Key = Encoding.UTF8.GetBytes(key),
                Mode = CipherMode.CBC,
                IV = new byte[16],
                Padding = PaddingMode.PKCS7
            };

            ICryptoTransform cTransform = rDel.CreateDecryptor();
            // A wrong key or a truncated ciphertext usually shows up here as a
            // CryptographicException from the padding check.
            Byte[] resultArray = cTransform.TransformFinalBlock(toDecryptArray, 0, toDecryptArray.Length);

            return Encoding.Default.GetString(resultArray);

        }

        /// <summary>
        /// AES解密
        /// </summary>
        public static byte[] AesDecryptSec(string str, string key)
        {
            // Same guard as AesDecrypt: null or empty text returns null instead of throwing.
            if (string.IsNullOrEmpty(str)) return null;
            Byte[] toDecryptArray = Convert.FromBase64String(str);

            byte[] ivArray = new byte[16];

            RijndaelManaged rDel = new RijndaelManaged
            {
                Key = Encoding.UTF8.GetBytes(key),
                Mode = CipherMode.CBC,
                IV = ivArray,
                Padding = PaddingMode.PKCS7
            };

            ICryptoTransform cTransform = rDel.CreateDecryptor();
            Byte[] resultArray = cTransform.TransformFinalBlock(toDecryptArray, 0, toDecryptArray.Length);

            return resultArray;
        }

        /// <summary>
        /// Takes raw ciphertext bytes, such as the output of AesEncryptSec, and has no null guard,
        /// so a null array throws.
        /// </summary>
        public static byte[] AesDecryptThird(byte[] toDecryptArray, string key)
        {
            byte[] ivArray = new byte[16];


            RijndaelManaged rDel = new RijndaelManaged
            {
                Key = Encoding.UTF8.GetBytes(key),
                Mode = CipherMode.CBC,
                IV = ivArray,
                Padding = PaddingMode.PKCS7
            };

            ICryptoTransform cTransform = rDel.CreateDecryptor();
            Byte[] resultArray = cTransform.TransformFinalBlock(toDecryptArray, 0, toDecryptArray.Length);

            return resultArray;
        }

    }
}
