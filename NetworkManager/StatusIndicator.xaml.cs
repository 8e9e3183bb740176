/*
 * Shows one monitored host as a status tile: a colored indicator, the latest response time,
 * downtime figures and a line chart of response times, all read from the HostViewModel passed to
 * the constructor. Start runs the model and a DispatcherTimer whose ticks call Update, which
 * recolors the tile, adds a red band to the chart while the host is offline, rescales the chart's
 * Y axis and resets the timer to the model's Interval. Pause and Stop halt that timer, and the
 * context menu switches between Pause and Start. DisplayRange and ViewportAxesRangeRestriction pin
 * the chart's visible Y range.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Input;

using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using Microsoft.Research.DynamicDataDisplay.Charts;
using Microsoft.Research.DynamicDataDisplay.ViewportRestrictions;

namespace NetworkManager
{
    /// <summary>
    /// Interaction logic for StatusIndicator.xaml
    /// </summary>
    public sealed partial class StatusIndicator : ContentControl
    {
        public bool HostPaused
        {
            get { return _hvm.HostPaused;  }
            set { _hvm.HostPaused = value; }
        }

        public bool AlertsPaused
        {
            get { return _hvm.AlertsPaused; }
            set { _hvm.AlertsPaused = value; }
        }

        public HostViewModel HostVwModel
        {
            get { return _hvm; }
        }

        /// <summary>
        /// The view model holds all host state; every public property of this class forwards to it,
        /// and the same instance is handed to each HostStats window.
        /// </summary>
        private readonly HostViewModel                  _hvm;
        private readonly BrushConverter                 _brushconv = new BrushConverter();
        private readonly DispatcherTimer                _mytimer;
        /// <summary>
        /// One brush shared by every down highlight added to the chart.
        /// </summary>
        readonly         SolidColorBrush                _redbrush = new SolidColorBrush(Colors.Red);
        /// <summary>
        /// The restriction and its range object are created once and reused by every Update, which
        /// mutates the range in place.
        /// </summary>
        private readonly ViewportAxesRangeRestriction   _yRangeRestriction = new ViewportAxesRangeRestriction();
        private readonly DisplayRange                   _yDisplayRange = new DisplayRange(0, 0);

        public StatusIndicator(HostViewModel hostviewmodel)
        {
            this.InitializeComponent();

            _hvm = hostviewmodel;
            this.DataContext = _hvm;

            // The first tick comes 2 seconds after Start; each Update then replaces the interval
            // with the model's Interval in seconds. The timer does not run until Start is called.
            _mytimer = new DispatcherTimer { Interval = new TimeSpan(0, 0, 0, 2)};
            _mytimer.Tick += mytimer_Tick;

            this.description.Text = _hvm.Description;

            var graph = new EnumerableDataSource<ResponseTimePoint>(_hvm.Rtpc);
            graph.SetXMapping(x => dateAxis.ConvertToDouble(x.Date));
            // A missing response time is plotted as 0, so failed tests sit on the chart's
            // baseline.
            graph.SetYMapping(y => {
                if (y.ResponseTime.HasValue)
                    return y.ResponseTime.Value;
                else
                    return 0;
            });
            plotter.AddLineGraph(graph, Colors.Green, 2, "Response Time");
            plotter.LegendVisible = false;
        }

        #region STATUS VIEW
        private void Update()
        {
            // A null current response time is treated as offline; otherwise the tile is colored by
            // DisplayTime.
            if (_hvm.CurrentResponseTime != null)
            {
                // Currently Online
                DisplayTime((int)_hvm.CurrentResponseTime);
            }
            else
            {
                // Currently Offline
                this.txtTime.Text = "-";
                eliStatus.Fill = (Brush)_brushconv.ConvertFrom("#FFA3222B");
                eliStatus.Stroke = (Brush)_brushconv.ConvertFrom("#FFBE2F38");
                border.Background = (Brush)_brushconv.ConvertFrom("#FFA3222B");        // RED

                // The band spans from now to one test interval ahead, e.g. Interval 10 covers the
                // next 10 seconds, so consecutive offline ticks draw adjoining red bands.
                var highLightDown = new VerticalRange
                {
                    Value1 = dateAxis.ConvertToDouble(DateTime.Now), 
                    Value2 = dateAxis.ConvertToDouble(DateTime.Now.AddSeconds(_hvm.Interval)),
                    Fill = _redbrush,
                    Stroke = _redbrush,
                    Opacity = 1.0
                };
                AddDownHighlight(plotter, dateAxis, _hvm.Rtpc, highLightDown);

                plotter.LegendVisible = false;
            }

            // An average of exactly 0 is shown as not yet calculated rather than as 0 ms.
            if (_hvm.Average == 0)
                lbl_AveragePerf.Text = App.Languages.CurrentLanguage["NOTCALCULATED"];
            else
                lbl_AveragePerf.Text = _hvm.Average + " ms";

            try
            {
                // Max over nullable values skips nulls and returns null when the collection is
                // empty or holds no response times, which leaves the previous Y restriction in
                // place.
                int? maxY = _hvm.Rtpc.Max(y => y.ResponseTime);
                if (maxY != null)
                {
                    // The top gets 50 ms of headroom and the bottom starts at -8 so the zero
                    // baseline stays visible; e.g. a peak of 120 gives a range of -8 to 170, a
                    // height of 178.
                    double newMax = maxY.Value + 50;
                    _yDisplayRange.Start = -8;
                    _yDisplayRange.End = newMax;
                    _yRangeRestriction.YRange = _yDisplayRange;
                    // Clearing first keeps exactly one restriction on the viewport however many
                    // ticks run.
                    plotter.Viewport.Restrictions.Clear();
                    plotter.Viewport.Restrictions.Add(_yRangeRestriction);  
                }
            }
            catch (Exception)
            {
            }

            // Escaped colons produce hh:mm:ss output from the total downtime.
            lbl_timedown.Text = string.Format("{0:hh\\:mm\\:ss}", _hvm.TotalTimeDown);
            lbl_numdown.Text = _hvm.DownCount.ToString();

            this.description.Text = _hvm.Description;
            // Picks up any change to the model's Interval for the next tick.
            _mytimer.Interval = new TimeSpan(0, 0, 0, _hvm.Interval);

            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
        }
        
        private void mytimer_Tick(object sender, EventArgs e)
        {
            Update();
        }

        /// <summary>
        /// Three bands by threshold: below PerformanceWarning is acceptable, from
        /// PerformanceWarning up to but not including PerformanceFailure is a warning, anything
        /// else is critical. With warning 100 and failure 300, a time of 150 is a warning and 300
        /// is critical; if failure is not above warning, the middle band can never match.
        /// </summary>
        private void DisplayTime(int time)
        {
            // Currently Online
            if (time < _hvm.PerformanceWarning)
            {
                // Up - Acceptable Response Rate
                this.txtTime.Text = time.ToString();
                eliStatus.Fill = (Brush)_brushconv.ConvertFrom("#FF71B145");
                eliStatus.Stroke = (Brush)_brushconv.ConvertFrom("#FF78BF45");
                border.Background = (Brush)_brushconv.ConvertFrom("#FF71B145");
            }
            else if (time >= _hvm.PerformanceWarning && time < _hvm.PerformanceFailure)
            {
                // Warning Response Rate
                this.txtTime.Text = time.ToString();
                eliStatus.Fill = (Brush)_brushconv.ConvertFrom("#FFE0981F");
                eliStatus.Stroke = (Brush)_brushconv.ConvertFrom("#FFEFAA2C");
                border.Background = (Brush)_brushconv.ConvertFrom("#FFE0981F");
            }
            else
            {
                // Critical Response Rate
                this.txtTime.Text = time.ToString();
                // Critical uses the same colors as the offline state in Update.
                eliStatus.Fill = (Brush)_brushconv.ConvertFrom("#FFA3222B");
                eliStatus.Stroke = (Brush)_brushconv.ConvertFrom("#FFBE2F38");
                border.Background = (Brush)_brushconv.ConvertFrom("#FFA3222B");
            }
        }

        /// <summary>
        /// Adds a down highlight to a host's chart, first dropping the highlights that ended before the oldest
        /// point the chart keeps.
        /// </summary>
        internal static void AddDownHighlight(ChartPlotter plotter, HorizontalDateTimeAxis dateAxis, ResponseTimePointCollection points, VerticalRange highlight)
        {
            // The oldest kept point's date is the cutoff; an empty collection falls back to
            // DateTime.MinValue.
            var oldest = dateAxis.ConvertToDouble(points.FirstOrDefault()?.Date ?? DateTime.MinValue);
            // Materialized with ToList so highlights can be removed from Children while iterating
            // over the snapshot.
            foreach (var old in plotter.Children.OfType<VerticalRange>().Where(r => r.Value2 < oldest).ToList())
                plotter.Children.Remove(old);
            plotter.Children.Add(highlight);
        }
        #endregion

        #region ADMINISTRATION
        /// <summary>
        /// Reloads the fixed labels from the current language; call it after the language changes.
        /// </summary>
        public void UpdateText()
        {
            lblTestInterval.Text = App.Languages.CurrentLanguage["TESTINTERVAL"];
            lblTestMethod.Text = App.Languages.CurrentLanguage["TESTMETHOD"];
            lblAvgWindow.Text = App.Languages.CurrentLanguage["AVGWINDOW"];
            lblAvgPerf.Text = App.Languages.CurrentLanguage["AVGPERF"];
            lblkeyrt.Text = App.Languages.CurrentLanguage["CRTMS"];
            lblkeyslaf.Text = App.Languages.CurrentLanguage["CSLAFAIL"];
            lblkeyslaw.Text = App.Languages.CurrentLanguage["CSLAWARN"];
            lblkeyavg.Text = App.Languages.CurrentLanguage["CAVG"];
        }

        #endregion

        #region Target

        public int ConnectWarning
        {
            get { return _hvm.ConnectWarning; }
            set { _hvm.ConnectWarning = value; }
        }

        public int ConnectFail
        {
            get { return _hvm.ConnectFail; }
            set { _hvm.ConnectFail = value; }
        }

        public string Description
        {
            get { return _hvm.Description;  }
            set
            {
                // Writes through to the model, then refreshes the on-tile text.
                _hvm.Description = value;
                this.description.Text = _hvm.Description;
            }
        }
        #endregion

        #region HOST CONTROL INTERFACES
        public void Start()
        {
            /* START PING MANAGER */
            _hvm.Start();
            // The timer starts only after the model, so the first Update reads a running model.
            _mytimer.Start();
            // Starting or resuming the host also resumes alerts.
            AlertsPaused = false;
        }

        public void Stop()
        {
            _hvm.Stop();
            _mytimer.Stop();

            // A summary line is logged only when at least one outage occurred.
            if (_hvm.DownCount > 0)
            {
                App.SlaLog.LogError(1, this.Description + " - Number of Times Down: " + _hvm.DownCount + " , Total Time Down: " + string.Format("{0:hh\\:mm\\:ss}", _hvm.TotalTimeDown));
            }
        }

        public void Pause()
        {
            _hvm.Pause();
            _mytimer.Stop();
            AlertsPaused = true;

            // The paused colors apply only when HostPaused is already set, as the context menu
            // does before calling Pause.
            if (HostPaused)
            {
                eliStatus.Fill = (Brush)_brushconv.ConvertFrom("#FF0DB5D9");
                eliStatus.Stroke = (Brush)_brushconv.ConvertFrom("#FF0992B0");
            }
        }
        #endregion

        #region MOUSE
        private void UserControl_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Reapplies the paused colors on hover because the tile may have been recolored since
            // pausing.
            if (HostPaused)
            {
                eliStatus.Fill = (Brush)_brushconv.ConvertFrom("#FF0DB5D9");
                eliStatus.Stroke = (Brush)_brushconv.ConvertFrom("#FF0992B0");
                border.Background = (Brush)_brushconv.ConvertFrom("#FF0DB5D9");
            }

            this.lbl_Test.Text = _hvm.UseHttp ? "www (HTTP)" : "ping (ICMP)";
            this.lbl_Interval.Text = _hvm.Interval + " " + App.Languages.CurrentLanguage["SECONDS"];

            if (_hvm.Average == 0)
                this.lbl_AveragePerf.Text = App.Languages.CurrentLanguage["NOTCALCULATED"];

            // Shows the resolved address when the model has one, otherwise the host name as
            // entered.
            if (!string.IsNullOrEmpty(_hvm.HostIp))
                lblHostIP.Text = "(" + _hvm.HostIp + ")";
            else
                lblHostIP.Text = "(" + _hvm.Host + ")";

            this.lbl_AverageWindow.Text         = _hvm.SlidingWindow + " " + App.Languages.CurrentLanguage["MINUTES"];
            this.lbl_Description.Text           = Description;
        }

        private void UserControl_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
        }
        #endregion
       
        #region TEST CONTEXTMENU and FUNCTIONS
        private void mi_Ping_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                PingWindow p = new PingWindow(_hvm.Host, this.Description);
                p.Show();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Flips HostPaused before calling Pause or Start so Pause can read the new state.
        /// </summary>
        private void mi_PauseResumeHost_Click(object sender, RoutedEventArgs e)
        {
            if (!HostPaused)
            {
                HostPaused = true;
                lblPaused.Visibility = Visibility.Visible;
                this.Pause();
            }
            else
            {
                HostPaused = false;
                lblPaused.Visibility = Visibility.Hidden;
                this.Start();
            }
        }

        private void rightClickMenu_Loaded(object sender, RoutedEventArgs e)
        {
            // Headers are refreshed each time the menu loads so they match the current flags; this
            // text is fixed English, not from the language table.
            this.mi_PauseResumeHost.Header = !HostPaused ? "Pause Host" : "Resume Host";
            this.mi_PauseResumeAlerts.Header = !AlertsPaused ? "Pause Alerts" : "Resume Alerts";
        }

        private void mi_PauseResumeAlerts_Click(object sender, RoutedEventArgs e)
        {
            // Toggles only the alert flag; the timer and host testing keep running.
            AlertsPaused = !AlertsPaused;
        }
        #endregion

        #region POP OUT WINDOW
        /// <summary>
        /// Each click opens a new HostStats window sharing this tile's view model.
        /// </summary>
        private void Grid_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            HostStats h = new HostStats(_hvm);
            h.Show();
        }

        private void mi_PopOut_Click(object sender, RoutedEventArgs e)
        {
            HostStats h = new HostStats(_hvm);
            h.Show();
        }
        #endregion

    }

    /// <summary>
    /// A mutable start and end pair; the restriction reads its current values each time the
    /// viewport applies it.
    /// </summary>
    public class DisplayRange
    {
        public double Start { get; set; }
        public double End { get; set; }

        public DisplayRange(double start, double end)
        {
            Start = start;
            End = end;
        }
    }

    /// <summary>
    /// Replaces the proposed visible rectangle's extent on each axis that has a range, leaving any
    /// axis with a null range free to pan and zoom. This control sets only YRange, so the X axis
    /// stays free.
    /// </summary>
    public class ViewportAxesRangeRestriction : IViewportRestriction
    {
        public DisplayRange XRange;
        public DisplayRange YRange;
        public Rect Apply(Rect oldVisible, Rect newVisible, Viewport2D viewport)
        {
            if (XRange != null)
            {
                // Width is derived as End minus Start, so a range of 0 to 60 gives a width of 60.
                newVisible.X = XRange.Start;
                newVisible.Width = XRange.End - XRange.Start;
            }

            if (YRange != null)
            {
                // Height is derived the same way, e.g. -8 to 170 gives 178.
                newVisible.Y = YRange.Start;
                newVisible.Height = YRange.End - YRange.Start;
            }

            return newVisible;
        }

        public event EventHandler Changed;
    }
}
