using System.Collections.Generic;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace Garralor.Network
{
    /// <summary>
    /// One hop of a trace route: the address that answered (null when none did) and its time in ms.
    /// </summary>
    public class TraceData
    {
        public string IPaddress { get; set; }
        public long responseTime { get; set; }
    }

    public static class TraceRoute
    {
        private const int MaxHops = 30;
        private const int HopTimeout = 1000;

        /// <summary>
        /// Sends ICMP echoes to host with a time to live of 1, 2, ... up to 30, each hop answering with
        /// its address, until the host itself answers.
        /// </summary>
        public static async Task<List<TraceData>> GetTraceRouteAsync(string host, byte[] buffer)
        {
            var hops = new List<TraceData>();
            using (var ping = new Ping())
            {
                for (var ttl = 1; ttl <= MaxHops; ttl++)
                {
                    var watch = Stopwatch.StartNew();
                    var reply = await ping.SendPingAsync(host, HopTimeout, buffer, new PingOptions(ttl, true));
                    var answered = reply.Status == IPStatus.Success || reply.Status == IPStatus.TtlExpired;
                    hops.Add(new TraceData
                    {
                        IPaddress = answered ? reply.Address.ToString() : null,
                        responseTime = reply.Status == IPStatus.Success ? reply.RoundtripTime : watch.ElapsedMilliseconds
                    });
                    if (reply.Status == IPStatus.Success)
                        break;
                }
            }
            return hops;
        }
    }
}
