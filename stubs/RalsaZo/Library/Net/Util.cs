using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace RalsaZo.Library.Net
{
    public static class Util
    {
        /// <summary>The addresses of this machine's network interfaces.</summary>
        public static string[] GetIPAddressList(bool onlyUp, bool ipv4Only, bool skipLoopback)
        {
            var list = new List<string>();
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (onlyUp && ni.OperationalStatus != OperationalStatus.Up)
                    continue;
                if (skipLoopback && ni.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    continue;
                foreach (UnicastIPAddressInformation address in ni.GetIPProperties().UnicastAddresses)
                {
                    if (ipv4Only && address.Address.AddressFamily != AddressFamily.InterNetwork)
                        continue;
                    list.Add(address.Address.ToString());
                }
            }
            return list.Distinct().ToArray();
        }
    }
}
