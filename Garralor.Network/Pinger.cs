using System;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;

namespace Garralor.Network
{
    /// <summary>
    /// The result of one check of a host: whether it answered, and in how many milliseconds.
    /// </summary>
    public class PingData
    {
        public bool AmIUp { get; set; }
        public long RoundTrip { get; set; }
    }

    public static class Pinger
    {
        /// <summary>
        /// Milliseconds to wait for an answer.
        /// </summary>
        public const int Timeout = 3000;

        /// <summary>
        /// Sends one ICMP echo; a host that cannot be reached or resolved is down, with a round trip of 0.
        /// </summary>
        public static PingData PingHostData(string host)
        {
            var data = new PingData();
            try
            {
                using (var ping = new Ping())
                {
                    var reply = ping.Send(host, Timeout);
                    if (reply != null && reply.Status == IPStatus.Success)
                    {
                        data.AmIUp = true;
                        data.RoundTrip = reply.RoundtripTime;
                    }
                }
            }
            catch (Exception)
            {
                // not sent: down
            }
            return data;
        }

        /// <summary>
        /// Requests the host's page over HTTP (host names get "http://" in front); up when it answers with
        /// success, the round trip being the time to the answer.
        /// </summary>
        public static PingData HttpHostData(string host)
        {
            var data = new PingData();
            try
            {
                var request = WebRequest.Create(host.Contains("://") ? host : "http://" + host);
                request.Timeout = Timeout;
                var watch = Stopwatch.StartNew();
                using (request.GetResponse())
                {
                    data.AmIUp = true;
                    data.RoundTrip = watch.ElapsedMilliseconds;
                }
            }
            catch (Exception)
            {
                // no answer, or an error status: down
            }
            return data;
        }

        public static bool PingHost(string host)
        {
            return PingHostData(host).AmIUp;
        }

        public static bool PingIp(IPAddress ip)
        {
            return PingHostData(ip.ToString()).AmIUp;
        }
    }
}
