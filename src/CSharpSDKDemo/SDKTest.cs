using System;
using System.Net.Security;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography.X509Certificates;
using Brariza.Cobp.SDK;
using System.IO;

namespace CSharpSDKDemo
{
    class SDKTest
    {
         private static log4net.ILog log = log4net.LogManager.GetLogger("Program");

        public static void Main(string[] args)
        {

            //程序所在目录路径配置，如果为空为c盘根目录；程序目录下的log输出文件路径为[$strProFolderPath$]/log/
            string strProFolderPath = Path.GetFullPath("../..");
            //配置文件路径相对路径（与程序同目录）
            string configFilePath = "/config.ini";
            //商户私钥，取自命令行第一个参数
            string privateKey = args[0];
            // init must run before sendFile; it takes the program folder, the config path relative
            // to that folder, and the merchant's private key.
            BrarizaSDK.init(strProFolderPath, configFilePath, privateKey);

           
            
            // The byte array is empty, so sendFile reads the file named by the second argument.
            var respvalue = BrarizaSDK.sendFile("","productId"
                                       , "open-filegateway", args[1], new byte[]{});
           
            Console.WriteLine("响应内容:"+respvalue);
            
            Console.WriteLine("结束");

            // This keeps the console window open until Enter is pressed.
            Console.ReadLine();

        }
    }
}
