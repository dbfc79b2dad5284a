/*
 * Encrypts a fixed test message through CommonSecurityService.callbackEncryString4Test, using a
 * 16-length key from StrUtil.CreateRandCdkeys and a hard-coded public key, and prints the result.
 */
using System;

namespace Brariza.Cobp.SDK.test
{
    class TestCallBackEncry 
    {
        private static void Main(string[] args)
        {
            //失败返回包加密的时候用正确的交易公钥验签，否则将不能加密（会抛异常）

            string publicKey  = "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAojadYu1dVrIw7eyUMEZYTo8qMbixxkz29mn37O8Lz4p8JJ6vIUeSVRSJPQByUHukJmOItEA5AeAoY4Spow//51rkJ0lJY6bQTm7TxDKAan1auLS//lqIGql0obryz8WqLw3uYdDIxKqtovFkOk6u+ixfS/Azr6a9oAkJJcSnKGbIKZOZhKNvdR6Z3l3Rhe93uvR6oHZZ8IYaR6swpgNhuGFnHDHVoWbjcg9mi0JzOEipu67VmoCjj91ELQd+Icmg9i3Ze3tp+Dl/qwwtFrAGKhJmNpG9CELCY4TOiKZ4RTiG0+jusXN9vPfg/x9ZY4hSUZAaJqHPtcxbSTKorL21tQIDAQAB";
              string sdkSessionKey=StrUtil.CreateRandCdkeys(16);
            string cleardata="Hello god alex";      
      
            // An exception thrown here is not caught, so it ends the program.
            string encryData= CommonSecurityService.callbackEncryString4Test(cleardata, sdkSessionKey,publicKey);
            Console.WriteLine("加密后的报文为"+encryData);
        }
    }
}
