/*
 * Prints the current time as milliseconds since 1970-01-01 UTC, taking DateTime.UtcNow minus a
 * DateTime set to the epoch and rounding TotalMilliseconds to a whole number.
 */
using log4net;
using System;


namespace Brariza.Cobp.SDK
{
    public class TestParseJson
    {
        private static ILog log = LogManager.GetLogger("TestParseJson");

        public static void Main(String[] args)
        {
             DateTime timeStart = DateTime.UtcNow;
            DateTime timeStop = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            TimeSpan span = timeStart - timeStop;
        Console.WriteLine("当前时间戳为："+Convert.ToInt64(span.TotalMilliseconds));

            
        }

    }
}
