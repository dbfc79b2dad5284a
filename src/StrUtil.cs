/*
 * Builds random strings of letters and digits from one shared cryptographic generator; each random
 * byte picks one of the 62 characters by remainder.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Brariza.Cobp.SDK
{
    /// <summary>
    /// 随机字符串：用作AES-128密钥（UTF-8下一个字符一个字节）和随机数
    /// </summary>
    public class StrUtil
    {
        private const String CHARS = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        private static readonly RandomNumberGenerator random = RandomNumberGenerator.Create();

        /// <summary>
        /// 生成n位由字母和数字组成的随机字符串
        /// </summary>
        public static String CreateRandCdkeys(int n)
        {
            byte[] bytes = new byte[n];
            // The lock lets only one caller use the shared generator at a time.
            lock (random)
            {
                random.GetBytes(bytes);
            }
            StringBuilder sb = new StringBuilder(n);
            foreach (byte b in bytes)
            {
                // For example, byte 200 gives 200 % 62 = 14, which is 'O'. An n of 0 returns an
                // empty string.
                sb.Append(CHARS[b % CHARS.Length]);
            }
            return sb.ToString();
        }

        public static String nextString(int n)
        {
            return CreateRandCdkeys(n);
        }
    }
}
