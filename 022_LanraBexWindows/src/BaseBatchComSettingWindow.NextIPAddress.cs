/*
 * Computes the IPv4 address that follows a dotted-quad string by treating its four octets as a
 * base-256 counter with carry.
 */
using System;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using WelneTro.Utility.MultiLanguage;
using System.Linq.Expressions;
using System.Windows.Controls.Primitives;
using LanraBex.DataTest;
using LanraBex.DeviceAPI;
using LanraBex.Entity;
using LanraBex.Message;
using WelneTro.HelpManager;
using WelneTro.TreeView;
using LanraBex.Windows.Common;
using LanraBex.Windows;

namespace LanraBex.Windows
{
    public partial class BaseBatchComSettingWindow : BaseSettingWindow
    {
        private string GetNextIPAddress(string ip)
        {
            // Returned unchanged when the input does not split into exactly four dot-separated
            // parts, such as "10.0.1" or "1.2.3.4.5".
            string ipNext = "0.0.0.0";
            string[] ipSplit = ip.Split('.');
            if (ipSplit.Length == 4)
            {
                // Convert.ToInt32 throws FormatException on a non-numeric part such as "1x",
                // because only the part count is checked above.
                int ip1 = Convert.ToInt32(ipSplit[0]);
                int ip2 = Convert.ToInt32(ipSplit[1]);
                int ip3 = Convert.ToInt32(ipSplit[2]);
                int ip4 = Convert.ToInt32(ipSplit[3]);

                ip4++;
                if (ip4 > 255)
                {
                    ip4 = 0;
                    ip3++;
                    if (ip3 > 255)
                    {
                        ip3 = 0;
                        ip2++;
                        if (ip2 > 255)
                        {
                            ip2 = 0;
                            ip1++;
                            if (ip1 > 255)
                            {
                                ip1 = 0;
                            }
                        }
                    }
                }
                ipNext = string.Format("{0}.{1}.{2}.{3}", ip1, ip2, ip3, ip4);
            }
            return ipNext;
        }
    }
}
