/*
 * Tests the monitor's settings storage, SLA arithmetic, response-time buffer and HostViewModel's
 * checks, figures and sensitivity levels. The Data folder collection keeps these from running at
 * the same time as ProgramTests, which also writes under the shared CommonApplicationData folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Garralor.Network;
using NetworkManager;
using Xunit;

namespace LanritiaICM.Tests
{
    [Collection("Data folder")]
    public class MonitorTests
    {
        [Fact]
        public void SettingsRoundTripThroughTheDataFolder()
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Lanritia", "LanritiaICM");
            // Removing the folder makes LoadNetMonData fall back to the defaults that the next
            // asserts pin down.
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            var data = NetMonStorage.LoadNetMonData();
            Assert.Empty(data.Targets);
            Assert.Equal("en", data.Language);
            Assert.Equal(60, data.Interval);
            Assert.Equal(2, data.IspGatewayHop);
            Assert.Equal("1", data.Alerts);

            data.Targets.Add(new Target { Host = "127.0.0.1", Description = "Loopback", Sensitivity = 2, UseHttp = true, ShowAlert = true });
            data.GwMacAddress = "aabbccddeeff";
            data.WindowWidth = 800;
            NetMonStorage.SaveNetMonData(data);
            var loaded = NetMonStorage.LoadNetMonData();
            Directory.Delete(folder, true);

            var target = Assert.Single(loaded.Targets);
            Assert.Equal(("127.0.0.1", "Loopback", 2, true, true), (target.Host, target.Description, target.Sensitivity, target.UseHttp, target.ShowAlert));
            Assert.Equal("aabbccddeeff", loaded.GwMacAddress);
            Assert.Equal(800, loaded.WindowWidth);
            // WindowHeight was never set, so 710 is the default surviving the save and load.
            Assert.Equal(710, loaded.WindowHeight);
        }

        [Fact]
        public void SlaFiguresAreTheAverageTimeAndTheShareLost()
        {
            // (100 + 201) / 2 = 150.5, cut to 150 by the int cast; (12 - 9) * 100 / 12 = 25
            // percent lost.
            Assert.Equal(150, SlaCalc.CalculatePerformanceSla(new List<int> { 100, 201 }));
            Assert.Equal(25f, SlaCalc.CalculateConnectSla(9, 12));
        }

        [Fact]
        public void ResponseTimesKeepTheNewestPoints()
        {
            // Capacity 3: after adding 1 to 5 the two oldest points are gone.
            var points = new ResponseTimePointCollection(3);
            for (var i = 1; i <= 5; i++)
                points.Add(new ResponseTimePoint(i, DateTime.Now));
            Assert.Equal(new int?[] { 3, 4, 5 }, points.Select(p => p.ResponseTime));
        }

        [Fact]
        public void HostIsCheckedByPingOrHttp()
        {
            var host = new HostViewModel { Host = "127.0.0.1" };
            // Record takes what Check returned; a loopback ping must give a response time, and a
            // host given as an address reports itself as HostIp.
            host.Record(host.Check(), DateTime.Now);
            Assert.NotNull(host.CurrentResponseTime);
            Assert.Equal("127.0.0.1", host.HostIp);

            var web = new HostViewModel { Host = "127.0.0.1:18732", UseHttp = true };
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:18732/");
                listener.Start();
                // The listener answers one request, so the first HTTP check succeeds and the
                // second, after the listener is disposed, gets no response time.
                Task.Run(() => listener.GetContext().Response.Close());
                web.Record(web.Check(), DateTime.Now);
            }
            Assert.NotNull(web.CurrentResponseTime);
            web.Record(web.Check(), DateTime.Now);
            Assert.Null(web.CurrentResponseTime);
        }

        [Fact]
        public void HostFiguresFollowItsChecks()
        {
            var host = new HostViewModel();
            host.SetSensitivity(1);
            // No checks yet, so the hourly count is null rather than 0.
            Assert.Null(host.HourlyDownCount);
            var start = DateTime.Now.AddHours(-2);
            // Checks at minutes 0 to 118 from two hours ago, -1 marking a down check; the outages
            // run from 50 to 90 and from 100 to 115.
            foreach (var (minute, time) in new[] { (0, 100), (50, -1), (70, -1), (90, 40), (100, -1), (115, 20), (118, 30) })
                host.Record(new PingData { AmIUp = time >= 0, RoundTrip = time }, start.AddMinutes(minute));

            Assert.Equal(30, host.CurrentResponseTime);
            Assert.Equal(25, host.Average);
            Assert.Equal(2, host.DownCount);
            // Down time is 40 + 15 = 55 minutes over 2 outages; 4 of 7 checks up gives 400/7
            // percent.
            Assert.Equal(TimeSpan.FromMinutes(55), host.TotalTimeDown);
            Assert.Equal(400.0 / 7, host.TotalUpTime.Value, 6);
            // The last hour starts at minute 60: 5 checks with 3 up give 60 percent; 35 minutes is
            // 70 to 90 plus 100 to 115, and only the outage begun inside the hour is counted.
            Assert.Equal((1, TimeSpan.FromMinutes(35), 60.0), (host.HourlyDownCount, host.HourlyDownTime, host.HourlyUptimePercent));
            Assert.Equal((2, TimeSpan.FromMinutes(55)), (host.DailyDownCount, host.DailyDownTime));
            // Every check lies within the last day, so the daily and weekly percentages agree.
            Assert.Equal(host.DailyUptimePercent, host.WeeklyUptimePercent);
        }

        [Fact]
        public void SensitivitySetsTheThresholds()
        {
            var host = new HostViewModel();
            var levels = new[] { 0, 1, 2, 7 }.Select(level =>
            {
                host.SetSensitivity(level);
                return (host.PerformanceWarning, host.PerformanceFailure, host.ConnectWarning, host.ConnectFail, host.SlidingWindow);
            });
            // Level 7 lies outside 0 to 2 and gets the same thresholds as level 1.
            Assert.Equal(new[] { (500, 1000, 20, 50, 10), (200, 500, 10, 30, 5), (100, 200, 5, 15, 2), (200, 500, 10, 30, 5) }, levels);
        }
    }
}
