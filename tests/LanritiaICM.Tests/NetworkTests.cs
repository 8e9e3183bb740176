/*
 * Runs the Garralor.Network helpers against the loopback address and a local HTTP listener: ping,
 * trace route, name lookup, interface facts and the external address request.
 */
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;
using Garralor.Network;
using Xunit;

namespace LanritiaICM.Tests
{
    public class NetworkTests
    {
        [Fact]
        public void PingTellsWhetherTheHostAnswersAndHowFast()
        {
            var up = Pinger.PingHostData("127.0.0.1");
            Assert.True(up.AmIUp);
            Assert.InRange(up.RoundTrip, 0, Pinger.Timeout);
            Assert.True(Pinger.PingIp(IPAddress.Loopback));

            // The .invalid top-level name never resolves, so the ping reports down with a round
            // trip of 0.
            var down = Pinger.PingHostData("host.invalid");
            Assert.False(down.AmIUp);
            Assert.Equal(0, down.RoundTrip);
        }

        [Fact]
        public async Task TraceRouteEndsAtTheHost()
        {
            // A 32-byte payload; on loopback the route's last hop must be the target itself.
            var hops = await TraceRoute.GetTraceRouteAsync("127.0.0.1", Encoding.ASCII.GetBytes("aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa"));
            Assert.Equal("127.0.0.1", hops.Last().IPaddress);
        }

        [Fact]
        public void LookupResolvesAName()
        {
            Assert.Contains(IPAddress.Loopback, NsLookup.DoLookup("localhost"));
        }

        [Fact]
        public void LoopbackInterfaceFactsAndTheValidAddressRule()
        {
            var lo = NetworkInterface.GetAllNetworkInterfaces().First(n => n.NetworkInterfaceType == NetworkInterfaceType.Loopback);
            Assert.Equal(IPAddress.Loopback, Localhost.WhatsMyIp(lo));
            Assert.Equal(IPAddress.Parse("255.0.0.0"), Localhost.WhatsMySubnetMask(lo));
            // The loopback interface has no gateway, yet its address counts as valid.
            Assert.Null(Localhost.WhatsMyGateway(lo));
            Assert.True(Localhost.IsIpValid(lo));
            Assert.False(Localhost.IsIpValid(IPAddress.Parse("169.254.3.4")));
            Assert.False(Localhost.IsIpValid(IPAddress.Any));
        }

        [Fact]
        public void ExternalIpAsksTheConfiguredService()
        {
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:18731/");
                listener.Start();
                var status = 200;
                // Serves two requests, each answered with the caller's address and the current
                // status; the lambda captures status, so setting it to 500 before the second call
                // makes that answer fail.
                Task.Run(() =>
                {
                    for (var i = 0; i < 2; i++)
                    {
                        var context = listener.GetContext();
                        context.Response.StatusCode = status;
                        var body = Encoding.ASCII.GetBytes(context.Request.RemoteEndPoint.Address.ToString());
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                });

                Assert.Equal("127.0.0.1", ExternalIp.RequestExternalIp());
                status = 500;
                // A failing status gives null instead of the body.
                Assert.Null(ExternalIp.RequestExternalIp());
            }
        }
    }
}
