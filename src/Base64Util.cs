/*
 * Converts text to and from Base64, using an encoding chosen by name such as "utf-8"; a failure
 * inside the try gives back the input string unchanged.
 */
using System;
using System.Text;

namespace Brariza.Cobp.SDK
{
    public class Base64Util
    {
        public static string EncodeBase64(string code_type, string code)
        {
            string encode = "";
            // GetEncoding runs outside the try, so an unknown encoding name throws instead of
            // falling back.
            byte[] bytes = Encoding.GetEncoding(code_type).GetBytes(code);
            try
            {
                encode = Convert.ToBase64String(bytes);
            }
            catch
            {
                encode = code;
            }
            return encode;
        }

        public static string DecodeBase64(string code_type, string code)
        {
            string decode = "";
            // Base64 parsing is outside the try, so malformed input throws FormatException; only a
            // failure in the named encoding falls back.
            byte[] bytes = Convert.FromBase64String(code);
            try
            {
                decode = Encoding.GetEncoding(code_type).GetString(bytes);
            }
            catch
            {
                decode = code;
            }
            return decode;
        }

    }
}
