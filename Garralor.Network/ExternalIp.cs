using System;
using System.Configuration;
using System.Net;

namespace Garralor.Network
{
    public static class ExternalIp
    {
        /// <summary>
        /// Asks the what's-my-IP web service at the appSettings key ExternalIpUrl for this machine's
        /// public address; null when it cannot be had or the answer is no address.
        /// </summary>
        public static string RequestExternalIp()
        {
            try
            {
                using (var client = new WebClient())
                {
                    var answer = client.DownloadString(ConfigurationManager.AppSettings["ExternalIpUrl"]).Trim();
                    IPAddress address;
                    return IPAddress.TryParse(answer, out address) ? address.ToString() : null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
