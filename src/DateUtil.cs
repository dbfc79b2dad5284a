/*
 * Builds transaction trace IDs by joining the safe node number, the first three characters of the
 * app key, ten digits taken from the current millisecond count and six random digits. The random
 * digits come from one shared Random that is locked for each draw.
 */
using System;
using System.Text;

namespace Brariza.Cobp.SDK
{
    public class DateUtil
    {
        private static readonly Random random = new Random();

        /// <summary>
        /// 生成交易流水号
        /// 源安全节点号+应用凭证key前3位+时间10位+6位随机数
        /// </summary>
        public static string getSysTraceId()
        {
            StringBuilder sysTraceIdSb = new StringBuilder();
            // Substring(0, 3) throws if APP_KEY is shorter than three characters.
            sysTraceIdSb.Append(Constants.Safe_Node_Num).Append(ConfigFile.APP_KEY.Substring(0, 3)).Append(getDateTime()).Append(generateRandomNum(6));
            return sysTraceIdSb.ToString();
        }

        /// <summary>
        /// 输出日期（毫秒数的后10位）
        /// </summary>
        private static string getDateTime()
        {
            //长为19位的整数，100纳秒为一个单位
            long time = DateTime.Now.Ticks;

            //1970 1-1 00：00：00 到现在的毫秒数
            DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            // Ticks count 100-nanosecond units, so dividing the difference by 10000 gives
            // milliseconds.
            Int64 realTime = (time - dt.Ticks) / 10000;
            string result = Convert.ToString(realTime);

            if (result.Length < 10)
            {
                return string.Format("%010d", result);
            }
            else
            {
                // A 13-digit millisecond count gives start 3, so only its last ten digits are
                // kept.
                int start = result.Length - 10;
                return result.Substring(start);
            }

        }

        /// <summary>
        /// 生成规定长度的随机数：数字
        /// </summary>
        public static string generateRandomNum(int n)
        {
            StringBuilder result = new StringBuilder();

            for (int i = 0; i < n; i++)
            {
                int j;
                lock (random)
                {
                    // Next(1, 10) returns 1 to 9, so no digit is ever 0; the lock is needed
                    // because the static Random is shared across threads.
                    j = random.Next(1, 10);
                }

                result.Append(j);
            }

            return result.ToString();
        }

    }
}
