/*
 * Holds two public static, non-readonly strings: an SDK version label and a platform tag.
 */
using System;


namespace Brariza.Cobp.SDK
{
    public class VersionFlag
    {
        public VersionFlag()
        {
        }
        /*
         * 版本号可根据需要修改
         */
        public static String VERSION = "CSharp-SDK-1.0.0";
        /*
         * 操作系统类型
         */
        public static String TXN_MODDSC = "csharp";
    }
}
