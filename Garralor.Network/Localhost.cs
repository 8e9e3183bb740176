using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace Garralor.Network
{
    /// <summary>
    /// Facts of this machine's network interfaces (IPv4).
    /// </summary>
    public static class Localhost
    {
        [DllImport("iphlpapi.dll", ExactSpelling = true)]
        private static extern int SendARP(int destIp, int srcIp, byte[] macAddr, ref uint physicalAddrLen);

        /// <summary>
        /// The interface that is up and carries the default gateway, or null.
        /// </summary>
        public static NetworkInterface GetMyInterface()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .FirstOrDefault(ni => ni.OperationalStatus == OperationalStatus.Up && WhatsMyGateway(ni) != null);
        }

        public static bool IsNetworkConnected()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        public static bool IsMediaConnected(NetworkInterface ni)
        {
            return ni != null && ni.OperationalStatus == OperationalStatus.Up;
        }

        public static IPAddress WhatsMyIp(NetworkInterface ni)
        {
            return UnicastIPv4(ni)?.Address;
        }

        public static IPAddress WhatsMySubnetMask(NetworkInterface ni)
        {
            return UnicastIPv4(ni)?.IPv4Mask;
        }

        public static IPAddress WhatsMyGateway(NetworkInterface ni)
        {
            return ni?.GetIPProperties().GatewayAddresses.Select(g => g.Address)
                .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork && !a.Equals(IPAddress.Any));
        }

        public static List<IPAddress> WhatsMyDnsServers(NetworkInterface ni)
        {
            return ni.GetIPProperties().DnsAddresses.ToList();
        }

        /// <summary>
        /// False without an address, and for 0.0.0.0 and the link-local 169.254.x.x that Windows gives
        /// when DHCP does not answer.
        /// </summary>
        public static bool IsIpValid(NetworkInterface ni)
        {
            return IsIpValid(WhatsMyIp(ni));
        }

        internal static bool IsIpValid(IPAddress ip)
        {
            if (ip == null || ip.Equals(IPAddress.Any))
                return false;
            var bytes = ip.GetAddressBytes();
            return !(bytes[0] == 169 && bytes[1] == 254);
        }

        /// <summary>
        /// The default gateway's MAC address as "aa:bb:cc:dd:ee:ff", asked with Windows' SendARP; empty when
        /// there is no gateway or no answer.
        /// </summary>
        public static string GetDefaultGatewayMac(NetworkInterface ni)
        {
            var gateway = WhatsMyGateway(ni);
            if (gateway == null)
                return "";
            var mac = new byte[6];
            var length = (uint)mac.Length;
            if (SendARP(BitConverter.ToInt32(gateway.GetAddressBytes(), 0), 0, mac, ref length) != 0)
                return "";
            return string.Join(":", mac.Take((int)length).Select(b => b.ToString("x2")));
        }

        private static UnicastIPAddressInformation UnicastIPv4(NetworkInterface ni)
        {
            return ni?.GetIPProperties().UnicastAddresses
                .FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
        }
    }
}
