/*
 * Computes SHA-256 digests, either of a string's UTF-8 bytes or of raw bytes, and returns the
 * 32-byte hash; a new SHA256 instance is created for each call.
 */
using System.Security.Cryptography;
using System.Text;

namespace Brariza.Cobp.SDK
{
    public class HashUtil
    {
        /// <summary>
        /// SHA256算法：字符串类型
        /// </summary>
        public static byte[] sha256(string data)
        {
            byte[] utf8 = Encoding.UTF8.GetBytes(data);
            
            //创建SHA256对象
            return SHA256.Create().ComputeHash(utf8);
        }

        /// <summary>
        /// SHA256算法：字节数组类型
        /// </summary>
        public static byte[] sha256Sec(byte[] bytes)
        {            
            //创建SHA256对象
            return SHA256.Create().ComputeHash(bytes);
        }


    }
}
