using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;
using Garralor.Network;

namespace NetworkManager
{
    /// <summary>
    /// One monitored target. Start checks it every App.Mydata.Interval seconds on a background worker, by
    /// ping or, with UseHttp, by HTTP, and each check updates its figures: the current and average response
    /// time, how often and how long it was down, and its uptime, in all and over the last hour, day and week.
    /// </summary>
    public class HostViewModel
    {
        /// <summary>
        /// The checks of the last week, oldest first; a response time of null means down.
        /// </summary>
        private readonly List<ResponseTimePoint> _checks = new List<ResponseTimePoint>();
        private readonly ResponseTimePointCollection _rtpc = new ResponseTimePointCollection(60);
        private BackgroundWorker _bw;
        private DispatcherTimer _timer;
        private int _checkCount;
        private int _upCount;

        public string Host { get; set; }
        public string Description { get; set; }
        public int Sensitivity { get; set; }
        public bool UseHttp { get; set; }
        public bool ShowAlert { get; set; }
        public bool HostPaused { get; set; }
        public bool AlertsPaused { get; set; }

        /// <summary>
        /// Seconds between two checks.
        /// </summary>
        public int Interval => App.Mydata.Interval;

        /// <summary>
        /// Response times in ms from which a check is a warning or a failure.
        /// </summary>
        public int PerformanceWarning { get; set; }
        public int PerformanceFailure { get; set; }

        /// <summary>
        /// Shares of lost checks, in percent, from which the connection is a warning or a failure.
        /// </summary>
        public int ConnectWarning { get; set; }
        public int ConnectFail { get; set; }

        /// <summary>
        /// Minutes of checks that Average covers.
        /// </summary>
        public int SlidingWindow { get; set; }

        public string HostIp { get; private set; }
        public int? CurrentResponseTime { get; private set; }
        public int Average { get; private set; }
        public int DownCount { get; private set; }
        public TimeSpan TotalTimeDown { get; private set; }
        public double? TotalUpTime { get; private set; }
        public int? HourlyDownCount { get; private set; }
        public TimeSpan? HourlyDownTime { get; private set; }
        public double? HourlyUptimePercent { get; private set; }
        public int? DailyDownCount { get; private set; }
        public TimeSpan? DailyDownTime { get; private set; }
        public double? DailyUptimePercent { get; private set; }
        public int? WeeklyDownCount { get; private set; }
        public TimeSpan? WeeklyDownTime { get; private set; }
        public double? WeeklyUptimePercent { get; private set; }

        public ResponseTimePointCollection Rtpc => _rtpc;

        /// <summary>
        /// 0 low, 1 medium, 2 high; any other level is medium.
        /// </summary>
        public void SetSensitivity(int level)
        {
            switch (level)
            {
                case 0:
                    SetThresholds(500, 1000, 20, 50, 10);
                    break;
                case 2:
                    SetThresholds(100, 200, 5, 15, 2);
                    break;
                default:
                    SetThresholds(200, 500, 10, 30, 5);
                    break;
            }
        }

        private void SetThresholds(int performanceWarning, int performanceFailure, int connectWarning, int connectFail, int slidingWindow)
        {
            PerformanceWarning = performanceWarning;
            PerformanceFailure = performanceFailure;
            ConnectWarning = connectWarning;
            ConnectFail = connectFail;
            SlidingWindow = slidingWindow;
        }

        /// <summary>
        /// Checks now, then every Interval seconds; after Pause or Stop, checking goes on at the next interval.
        /// </summary>
        public void Start()
        {
            if (_timer == null)
            {
                _bw = new BackgroundWorker();
                _bw.DoWork += (sender, e) => e.Result = Check();
                _bw.RunWorkerCompleted += (sender, e) => _timer.Dispatcher.Invoke(new Action(() => Record((PingData)e.Result, DateTime.Now)));
                _timer = new DispatcherTimer { Interval = new TimeSpan(0, 0, 0, Interval) };
                _timer.Tick += (sender, e) =>
                {
                    if (!_bw.IsBusy) _bw.RunWorkerAsync();
                };
                _bw.RunWorkerAsync();
            }
            _timer.Start();
        }

        /// <summary>
        /// Stops checking; the figures stay.
        /// </summary>
        public void Pause()
        {
            _timer?.Stop();
        }

        /// <summary>
        /// Stops checking; a check under way still counts.
        /// </summary>
        public void Stop()
        {
            Pause();
        }

        /// <summary>
        /// Looks the host's address up, then pings it or requests its page.
        /// </summary>
        internal PingData Check()
        {
            try
            {
                HostIp = NsLookup.DoLookup(Host).FirstOrDefault()?.ToString();
            }
            catch (Exception)
            {
                // the check tells
            }
            return UseHttp ? Pinger.HttpHostData(Host) : Pinger.PingHostData(Host);
        }

        /// <summary>
        /// Adds a check made at time to the figures. The host goes down at a down check after an up one (or at
        /// the first), and a down check counts as down time until the next check.
        /// </summary>
        internal void Record(PingData result, DateTime time)
        {
            var previous = _checks.LastOrDefault();
            var check = new ResponseTimePoint(result.AmIUp ? (int?)result.RoundTrip : null, time);
            if (previous != null && previous.ResponseTime == null)
                TotalTimeDown += time - previous.Date;
            if (check.ResponseTime == null && (previous == null || previous.ResponseTime != null))
                DownCount++;
            _checkCount++;
            if (result.AmIUp)
                _upCount++;
            TotalUpTime = _upCount * 100.0 / _checkCount;
            CurrentResponseTime = check.ResponseTime;

            _checks.Add(check);
            _checks.RemoveAll(c => c.Date < time.AddDays(-7));
            _rtpc.Add(check);

            var times = _checks.Where(c => c.Date >= time.AddMinutes(-SlidingWindow) && c.ResponseTime != null)
                .Select(c => c.ResponseTime.Value).ToList();
            Average = times.Count > 0 ? SlaCalc.CalculatePerformanceSla(times) : 0;
            (HourlyDownCount, HourlyDownTime, HourlyUptimePercent) = Figures(time.AddHours(-1));
            (DailyDownCount, DailyDownTime, DailyUptimePercent) = Figures(time.AddDays(-1));
            (WeeklyDownCount, WeeklyDownTime, WeeklyUptimePercent) = Figures(time.AddDays(-7));
        }

        /// <summary>
        /// How often the host went down, how long it was down and the share of checks up, in percent, over the
        /// checks made since the given time.
        /// </summary>
        private (int, TimeSpan, double) Figures(DateTime since)
        {
            var downCount = 0;
            var downTime = TimeSpan.Zero;
            var checks = 0;
            var up = 0;
            for (var i = 0; i < _checks.Count; i++)
            {
                var check = _checks[i];
                if (check.Date < since)
                    continue;
                checks++;
                if (check.ResponseTime != null)
                {
                    up++;
                    continue;
                }
                if (i == 0 || _checks[i - 1].ResponseTime != null)
                    downCount++;
                if (i + 1 < _checks.Count)
                    downTime += _checks[i + 1].Date - check.Date;
            }
            return (downCount, downTime, up * 100.0 / checks);
        }
    }
}
