using System.Net;

namespace Garralor.Network
{
    public static class NsLookup
    {
        /// <summary>
        /// The addresses that the name resolves to.
        /// </summary>
        public static IPAddress[] DoLookup(string host)
        {
            return Dns.GetHostAddresses(host);
        }
    }
}
