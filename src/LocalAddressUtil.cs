/*
 * Reads local machine identifiers: the MAC address of a network adapter through the WMI class
 * Win32_NetworkAdapterConfiguration, and an IPv4 address from a DNS lookup of the host name.
 * Neither method throws; each returns a fixed string or "" when lookup fails.
 */
using log4net;
using System;
using System.Net;
using System.Net.Sockets;
using System.Management;

namespace Brariza.Cobp.SDK
{
    public class LocalAddressUtil
    {
        public static string GetNetworkAdpaterID()
        {
            string macAddress;
            try
            {
                macAddress = "";
                using (ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration"))
                using (ManagementObjectCollection moc = mc.GetInstances())
                foreach (ManagementObject mo in moc)
                {
                    // Only the first adapter with IPEnabled true is used; if none has it, the
                    // result is "".
                    if ((bool)mo["IPEnabled"])
                    {
                        //获得本地服务器硬件地址                 
                        macAddress += mo["MacAddress"].ToString();
                        break;
                    }
                }
                // Colons become hyphens, so "AA:BB" is returned as "AA-BB".
                macAddress = macAddress.Replace(":", "-");
                return macAddress.Trim();
            }
            catch (Exception)
            {
                // Any WMI failure returns this fixed string instead of an empty one.
                return "uMnIk";
            }
        }

        /// <summary>
        /// 获取ip
        /// </summary>
        public static string GetLocalIP()
        {
            try
            {
                //获取本地电脑的ip地址 传入本地DNS地址
                string hostName = Dns.GetHostName();
                IPHostEntry localhost = Dns.GetHostEntry(hostName);
                for (int i = 0; i < localhost.AddressList.Length; i++)
                {
                    //判断是否是IPv4地址
                    if (localhost.AddressList[i].AddressFamily == AddressFamily.InterNetwork)
                    {
                        // Returns the first IPv4 address in resolver order and skips IPv6 entries;
                        // if no IPv4 address is listed, the result is "".
                        return localhost.AddressList[i].ToString();
                    }
                }
                return "";
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
