/*
 * Pings a configured host on a background worker at each timer tick and paints the round-trip time
 * into the control from the UI thread. The DispatcherTimer starts a run only when the worker is
 * idle, so runs never overlap. The completion handler colours the display, appends a point to the
 * response-time history, then slides the connect and performance windows and updates the SLA
 * counters. SetInterval must be called before SetSlideInterval, because the window size is derived
 * from the interval. Start runs the first ping and starts the timer, while Stop halts it, requests
 * cancellation and disposes the control.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Garralor.Network;

namespace NetworkManager
{
    public sealed partial class IspStatusIndicator : IDisposable
    {
        private string _mIpaddress;
        private string _mIspdescription;
        private readonly DispatcherTimer _mytimer;
        /// <summary>
        /// One entry per worker run: true when the configured host answered. The public fallback
        /// result is never recorded here.
        /// </summary>
        private readonly Queue _slaconnect;
        /// <summary>
        /// Filled by the completion handler; only entries that parse as numbers feed the
        /// performance SLA.
        /// </summary>
        private readonly Queue _slaperformance;
        /// <summary>
        /// Window length in samples, set by SetSlideInterval and zero until then.
        /// </summary>
        private int _mSamplesize;
        /// <summary>
        /// Hit counters for each SLA band; each climbs by one per evaluation in its band and wraps
        /// back to zero after reaching the sample size.
        /// </summary>
        private int _slaconnwarncount;
        private int _slaconnfailcount;
        private int _slaperfwarncount;
        private int _slaperffailcount;
        private IntPtr _mHandle;
        private bool _mDisposed;
        private readonly BrushConverter _brushconv = new BrushConverter();
        private readonly ResponseTimePointCollection _rtCollection;
        private readonly BackgroundWorker _bwPing;

        public IspStatusIndicator()
        {
            AmIUp = false;
            InitializeComponent();
            _rtCollection = new ResponseTimePointCollection(18);

            // The first ping starts in Start, once the caller has assigned Host and the intervals;
            // later runs come only from timer ticks.
            _bwPing = new BackgroundWorker { WorkerSupportsCancellation = true, WorkerReportsProgress = false };
            _bwPing.DoWork += bwPing_DoWork;
            _bwPing.RunWorkerCompleted += bwPing_RunWorkerCompleted;
            _slaconnect = new Queue();
            _slaperformance = new Queue();
            // The timer has no interval until SetInterval runs.
            _mytimer = new DispatcherTimer();
            _mytimer.Tick += mytimer_Tick;
            UpdateText();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The guard makes repeated calls harmless; the worker is disposed only on the explicit
        /// path, while the handle is closed on both paths.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_mDisposed) return;
            if (disposing)
            {
                _bwPing.Dispose();
            }
            NativeMethods.CloseHandle(_mHandle);
            _mHandle = IntPtr.Zero;
            _mDisposed = true;
        }
        ~IspStatusIndicator()
        {
            Dispose(false);
        }

        private void bwPing_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                var pingdata = Pinger.PingHostData(Host);
                AmIUp = pingdata.AmIUp;
                // Only the configured host's result is queued, so an outage answered by the public
                // fallback still counts as a lost connection in the connect window.
                _slaconnect.Enqueue(pingdata.AmIUp);
                if (pingdata.AmIUp)
                {
                    e.Result = pingdata.RoundTrip;
                }
                else
                {
                    // When the host fails but the fixed public address answers, the link is
                    // reported as up; the result stays null, so the completion handler shows no
                    // time.
                    if (Pinger.PingHost("8.8.8.8"))
                    {
                        AmIUp = true;
                    }
                    e.Result = null;
                }
            }
            catch (NullReferenceException)
            {
                e.Result = null;
            }
            // Forces a full collection after every run.
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
        }

        /// <summary>
        /// Runs after each worker run and hands all control updates to the UI dispatcher; Invoke
        /// blocks until they finish.
        /// </summary>
        private void bwPing_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (e.Result != null)
                {
                    var time = Convert.ToInt32(e.Result);
                    DisplayPingTime(time);
                    _slaperformance.Enqueue(time);
                    _rtCollection.Add(new ResponseTimePoint(time, DateTime.Now));
                }
                else
                {
                    // Pings the public address again, this time on the UI thread, to choose
                    // between green with a dash and red with a dash.
                    if (Pinger.PingHost("8.8.8.8"))
                    {
                        _slaperformance.Enqueue(false);
                        txtTime.Text = @"-";
                        eliStatus.Fill = (Brush)_brushconv.ConvertFrom("#FF71B145");
                        eliStatus.Stroke = (Brush)_brushconv.ConvertFrom("#FF78BF45");
                        border.Background = (Brush)_brushconv.ConvertFrom("#FF71B145");
                        // Repeats the last recorded response time so the history keeps one point
                        // per run; -1 marks a failure before any time was recorded.
                        _rtCollection.Add(_rtCollection.Count > 0
                            ? new ResponseTimePoint(_rtCollection.Last().ResponseTime, DateTime.Now)
                            : new ResponseTimePoint(-1, DateTime.Now));
                    }
                    else
                    {
                        _slaperformance.Enqueue(false);
                        txtTime.Text = @"-";
                        eliStatus.Fill = (Brush)_brushconv.ConvertFrom("#FFA3222B");
                        eliStatus.Stroke = (Brush)_brushconv.ConvertFrom("#FFBE2F38");
                        border.Background = (Brush)_brushconv.ConvertFrom("#FFA3222B");
                        _rtCollection.Add(_rtCollection.Count > 0
                           ? new ResponseTimePoint(_rtCollection.Last().ResponseTime, DateTime.Now)
                           : new ResponseTimePoint(-1, DateTime.Now));
                    }
                }

                // The windows are slid after this run's sample is queued, so the new entry is
                // included.
                CheckWindow();
                GetAvgTime();
                lblhopnumber.Text = HopNumber.ToString();
            });
        }

        private void mytimer_Tick(object sender, EventArgs e)
        {
            if (!_bwPing.IsBusy) _bwPing.RunWorkerAsync();
        }

        /// <summary>
        /// Bands are inclusive at the top: 200 ms is green, 350 is amber and 501 is red.
        /// </summary>
        private void DisplayPingTime(int time)
        {
            if (time <= 200)
            {
                txtTime.Text = time.ToString();
                eliStatus.Fill = (Brush)_brushconv.ConvertFrom("#FF71B145");
                eliStatus.Stroke = (Brush)_brushconv.ConvertFrom("#FF78BF45");
                border.Background = (Brush)_brushconv.ConvertFrom("#FF71B145");
            }
            else if (time > 200 && time <= 500)
            {
                txtTime.Text = time.ToString();
                eliStatus.Fill = (Brush)_brushconv.ConvertFrom("#FFE0981F");
                eliStatus.Stroke = (Brush)_brushconv.ConvertFrom("#FFEFAA2C");
                border.Background = (Brush)_brushconv.ConvertFrom("#FFE0981F");
            }
            else
            {
                txtTime.Text = time.ToString();
                eliStatus.Fill = (Brush)_brushconv.ConvertFrom("#FFA3222B");
                eliStatus.Stroke = (Brush)_brushconv.ConvertFrom("#FFBE2F38");
                border.Background = (Brush)_brushconv.ConvertFrom("#FFA3222B");
            }
        }

        /// <summary>
        /// Formats the value with the invariant culture and tries to parse it as a double; for
        /// example, a boxed 45 gives true and null gives false.
        /// </summary>
        private static bool IsNumeric(object expression)
        {
            if (expression == null) return false;
            return Double.TryParse(Convert.ToString(expression, System.Globalization.CultureInfo.InvariantCulture),
                System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.InvariantInfo, out _);
        }

        /// <summary>
        /// Below the sample size nothing is computed. At exactly the size the whole queue is used,
        /// and above it the oldest entry is dropped first. Only numeric entries are cast to int and
        /// passed on; if none remain, the performance SLA is not checked.
        /// </summary>
        private void GetAvgTime()
        {
            if (_slaperformance.Count >= _mSamplesize)
            {
                if (_slaperformance.Count == _mSamplesize)
                {
                    var items = _slaperformance.Cast<object>()
                        .Where(i => IsNumeric(i))
                        .Select(i => (int)i).ToList();
                    if (items.Count > 0)
                    {
                        var perflevel = SlaCalc.CalculatePerformanceSla(items);
                        CheckPerfSla(perflevel);
                    }
                    return;
                }
                _slaperformance.Dequeue();
                var items2 = _slaperformance.Cast<object>()
                    .Where(i => IsNumeric(i))
                    .Select(i => (int)i).ToList();
                if (items2.Count > 0)
                {
                    var perflevel = SlaCalc.CalculatePerformanceSla(items2);
                    CheckPerfSla(perflevel);
                }
            }
        }

        /// <summary>
        /// Uses the same sliding rule for the connect queue. With a size of 12, a thirteenth entry
        /// causes the oldest to be dropped; the true entries among the remaining 12 are then
        /// counted and passed along with 12 as the total.
        /// </summary>
        private void CheckWindow()
        {
            var count = 0;
            if (_slaconnect.Count >= _mSamplesize)
            {
                if (_slaconnect.Count == _mSamplesize)
                {
                    count += _slaconnect.Cast<bool>().Count(b => b);
                    var eff = SlaCalc.CalculateConnectSla(count, _slaconnect.Count);
                    CheckConnSla(eff);
                    return;
                }
                _slaconnect.Dequeue();
                count += _slaconnect.Cast<bool>().Count(b => b);
                var eff2 = SlaCalc.CalculateConnectSla(count, _slaconnect.Count);
                CheckConnSla(eff2);
            }
        }

        /// <summary>
        /// A time in [PerformanceWarning, PerformanceFailure) advances the warning counter, and a
        /// time at or above PerformanceFailure advances the failure counter; below the warning
        /// level nothing changes. With a sample size of 3, successive hits give 1, 2, 3, then 0,
        /// then 1 again.
        /// </summary>
        private void CheckPerfSla(int time)
        {
            if (time >= PerformanceWarning && time < PerformanceFailure)
            {
                if (_slaperfwarncount == 0)
                {
                    _slaperfwarncount = 1;
                    return;
                }
                if (_slaperfwarncount == _mSamplesize)
                {
                    _slaperfwarncount = 0;
                    return;
                }
                _slaperfwarncount++;
                return;
            }
            if (time >= PerformanceFailure)
            {
                if (_slaperffailcount == 0)
                {
                    _slaperffailcount = 1;
                    return;
                }
                if (_slaperffailcount == _mSamplesize)
                {
                    _slaperffailcount = 0;
                    return;
                }
                _slaperffailcount++;
            }
        }

        /// <summary>
        /// Mirrors CheckPerfSla for the value from CalculateConnectSla, comparing the float against
        /// the integer ConnectWarning and ConnectFail thresholds.
        /// </summary>
        private void CheckConnSla(float loss)
        {
            if (loss >= ConnectWarning && loss < ConnectFail)
            {
                if (_slaconnwarncount == 0)
                {
                    _slaconnwarncount = 1;
                    return;
                }
                if (_slaconnwarncount == _mSamplesize)
                {
                    _slaconnwarncount = 0;
                    return;
                }
                _slaconnwarncount++;
                return;
            }
            if (loss >= ConnectFail)
            {
                if (_slaconnfailcount == 0)
                {
                    _slaconnfailcount = 1;
                    return;
                }
                if (_slaconnfailcount == _mSamplesize)
                {
                    _slaconnfailcount = 0;
                    return;
                }
                _slaconnfailcount++;
            }
        }

        /// <summary>
        /// Interval is in whole seconds, since the TimeSpan arguments are days, hours, minutes and
        /// seconds.
        /// </summary>
        public void SetInterval(int i)
        {
            Interval = i;
            _mytimer.Interval = new TimeSpan(0, 0, 0, Interval);
        }

        /// <summary>
        /// Needs SetInterval first, because an Interval of 0 throws DivideByZeroException. The
        /// division is integer: Interval 5 with SlidingInterval 10 gives 60 / 5 * 10 = 120 samples,
        /// while Interval 7 gives 8 * 10 = 80.
        /// </summary>
        public void SetSlideInterval(int i)
        {
            SlidingInterval = i;
            _mSamplesize = 60 / Interval * SlidingInterval;
        }

        /// <summary>
        /// Re-reads the label from the current language table, so it must be called again after a
        /// language change.
        /// </summary>
        public void UpdateText()
        {
            lblIPAddress.Text = App.Languages.CurrentLanguage["IPADDRESS"];
        }

        public bool AmIUp { get; private set; }
        private int SlidingInterval { get; set; }
        public int ConnectWarning { private get; set; }
        public int ConnectFail { private get; set; }
        public int PerformanceWarning { private get; set; }
        public int PerformanceFailure { private get; set; }
        private int Interval { get; set; }
        public string Host { private get; set; }
        public int HopNumber { get; set; }
        public string Description { get; set; }
        public string IpAddress
        {
            get { return _mIpaddress; }
            set
            {
                _mIpaddress = value;
                ipaddress.Text = _mIpaddress;
            }
        }

        /// <summary>
        /// Writes the same text to both the header and the label under the ellipse.
        /// </summary>
        public string IspDescription
        {
            get { return _mIspdescription; }
            set
            {
                _mIspdescription = value;
                ispdescription.Text = _mIspdescription;
                description.Text = _mIspdescription;
            }
        }

        public void Start()
        {
            _bwPing.RunWorkerAsync();
            _mytimer.Start();
        }

        /// <summary>
        /// Cancellation is only requested and DoWork never checks it, so a running ping still
        /// completes and its handler still updates the control; the control is disposed afterwards.
        /// </summary>
        public void Stop()
        {
            _mytimer.Stop();
            _bwPing.CancelAsync();
            Dispose();
        }

        /// <summary>
        /// Opens a ping window for the host, passing Host as both arguments; any exception from
        /// creating or showing it is swallowed.
        /// </summary>
        private void ISPStatusIndicator_OnMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var pingWindow = new PingWindow(Host, Host);
                pingWindow.Show();
            }
            catch (Exception)
            {
                return;
            }
        }
    }
}
