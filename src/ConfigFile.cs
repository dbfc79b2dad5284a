/*
 * Loads SDK settings from a KEY=VALUE text file into public static fields that the whole process
 * shares, then sends log4net output to a file under the same folder. Lines that start with # or
 * have no key before the first = are skipped, and unknown keys are ignored. A call assigns only
 * the keys it finds, so a field missing from a later file keeps its earlier value.
 */
using System;
using System.IO;
using System.Reflection;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using log4net.Repository;

namespace Brariza.Cobp.SDK
{
    /// <summary>
    /// SDK配置：由init读取配置文件（KEY=VALUE，#开头为注释）
    /// </summary>
    public class ConfigFile
    {
        /// <summary>应用凭证</summary>
        public static String APP_KEY;
        /// <summary>银行RSA公钥（Java格式，Base64 X.509）</summary>
        public static String PUBLIC_KEY;
        /// <summary>商户RSA私钥（Java格式，Base64 PKCS#8）</summary>
        public static String PRIVATE_KEY;
        /// <summary>开放网关地址</summary>
        public static String PUBLIC_URL;
        /// <summary>文件服务器地址</summary>
        public static String FILE_SERVER_URL;
        /// <summary>客户端证书路径</summary>
        public static String KEY_PATH;
        /// <summary>根证书路径</summary>
        public static String CA_PATH;

        /// <summary>
        /// 读取path + configName；文件不存在时抛出异常。日志输出到path/log/
        /// </summary>
        public static void readConfig(String path, String configName)
        {
            // The two parts are joined by plain concatenation, so path needs its own trailing
            // separator: "conf" with "a.cfg" reads "confa.cfg". File.ReadAllLines throws when the
            // file is missing.
            String[] lines = File.ReadAllLines(path + configName);
            foreach (String raw in lines)
            {
                String line = raw.Trim();
                // index <= 0 skips lines with no = (-1) and lines that begin with = (0). Only the
                // first = splits the line, so a value such as a Base64 key with = padding stays
                // whole.
                int index = line.IndexOf('=');
                if (line.StartsWith("#") || index <= 0)
                {
                    continue;
                }
                String value = line.Substring(index + 1).Trim();
                switch (line.Substring(0, index).Trim())
                {
                    case "APP_KEY": APP_KEY = value; break;
                    case "PUBLIC_KEY": PUBLIC_KEY = value; break;
                    case "PRIVATE_KEY": PRIVATE_KEY = value; break;
                    case "PUBLIC_URL": PUBLIC_URL = value; break;
                    case "FILE_SERVER_URL": FILE_SERVER_URL = value; break;
                    case "KEY_PATH": KEY_PATH = value; break;
                    case "CA_PATH": CA_PATH = value; break;
                }
            }

            FileAppender appender = new FileAppender();
            appender.File = Path.Combine(path, "log", "sdk.log");
            appender.Layout = new PatternLayout("%date [%thread] %-5level %logger - %message%newline");
            // ActivateOptions opens the log file, so it has to run after File and Layout are set.
            appender.ActivateOptions();
            ILoggerRepository repository = LogManager.GetRepository(Assembly.GetExecutingAssembly());
            // Resetting first lets a second call to readConfig replace the appender instead of
            // adding another one that would write every line twice.
            repository.ResetConfiguration();
            BasicConfigurator.Configure(repository, appender);
        }
    }
}
