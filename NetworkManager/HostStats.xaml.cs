/*
 * Shows a live status window for one monitored host held in a HostViewModel. The constructor fills
 * the captions in the current language and binds the view model as DataContext. It fills the
 * labels once, then starts a DispatcherTimer that calls Update every Interval seconds and plots
 * the model's Rtpc points as a response-time line. Each Update colours the border from the current
 * response time, marks a missing reply with a highlight band, pins the y-axis to the data's
 * maximum and rewrites every statistic label, showing "N/A" where a figure is null. The timer is
 * stopped when the window closes, whether by its own button or any other way.
 */
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.Charts;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace NetworkManager
{
    /// <summary>
    /// Interaction logic for HostStats.xaml
    /// </summary>
    public partial class HostStats
    {
        // Dependencies (for unit testability)
        private readonly HostViewModel _hvm;
        /// <summary>
        /// Created in the constructor from the view model's Interval, and stopped both by the
        /// Closed handler and by the close button.
        /// </summary>
        private readonly DispatcherTimer _mytimer;

        // Various & sundry
        private readonly BrushConverter _brushconv = new BrushConverter();
        private readonly SolidColorBrush _redbrush = new SolidColorBrush(Colors.Red);

        // Used to keep the y-axis from autoscaling
        // See the following article for more details:
        // http://microsoftplotterlibrary.codeplex.com/discussions/268216
        private readonly ViewportAxesRangeRestriction _yRangeRestriction = new ViewportAxesRangeRestriction();
        /// <summary>
        /// One instance reused on every Update; its bounds are rewritten in place and the
        /// restriction is re-added to the viewport.
        /// </summary>
        private readonly DisplayRange _yDisplayRange = new DisplayRange(0, 0);

        public HostStats(HostViewModel hvm)
        {
            InitializeComponent();
            // UpdateText reads only the language table, so it can run before _hvm is set, while
            // Update must wait until _hvm is assigned.
            UpdateText();

            _hvm = hvm;

            DataContext = _hvm;

            Update();
            lbl_Description.Text = _hvm.Description;

            Title = "Lanritia ICM - " + _hvm.Description;
            // The four-argument TimeSpan is days, hours, minutes, seconds, so Interval counts
            // seconds; an Interval of 30 ticks every 30 seconds.
            _mytimer = new DispatcherTimer {Interval = new TimeSpan(0, 0, 0, _hvm.Interval)};
            _mytimer.Tick += mytimer_Tick;
            _mytimer.Start();
            Closed += (sender, e) => _mytimer.Stop();

            var ds = new EnumerableDataSource<ResponseTimePoint>(_hvm.Rtpc);
            ds.SetXMapping(x => dateAxis.ConvertToDouble(x.Date));
            // A point with no response time is plotted at 0, so a failed probe draws a drop to the
            // baseline rather than a gap.
            ds.SetYMapping(y =>
                           {
                               if (y.ResponseTime != null)
                                   return (double) y.ResponseTime;
                               return 0;
                           });
            plotter.AddLineGraph(ds, Colors.Green, 2, "Response Time");
            plotter.LegendVisible = false;
        }

        private void mytimer_Tick(object sender, EventArgs e)
        {
            Update();
        }

        private void Update()
        {
            if (_hvm.CurrentResponseTime != null)
            {
                DisplayTime(_hvm.CurrentResponseTime.Value);
            }
            else
            {
                border.Background = (Brush) _brushconv.ConvertFrom("#FFA3222B");
                // The band runs from now to now plus Interval seconds, roughly one tick wide; with
                // Interval 5 it covers the next 5 seconds of the date axis.
                var highLightDown = new VerticalRange
                         {
                             Value1 = dateAxis.ConvertToDouble(DateTime.Now),
                             Value2 = dateAxis.ConvertToDouble(DateTime.Now.AddSeconds(_hvm.Interval)),
                             Fill = _redbrush,
                             Stroke = _redbrush,
                             Opacity = 1
                         };

                StatusIndicator.AddDownHighlight(plotter, dateAxis, _hvm.Rtpc, highLightDown);
                plotter.LegendVisible = false;
            }

            if (_hvm.Average == 0)
            {
                lbl_AveragePerf.Text = App.Languages.CurrentLanguage["NOTCALCULATED"];
            }
            else
            {
                lbl_AveragePerf.Text = _hvm.Average + " ms";
            }

            try
            {
                // Max over nullable ints skips null entries and returns null when Rtpc is empty or
                // holds only nulls, in which case the last restriction stays in place.
                int? max = _hvm.Rtpc.Max(y => y.ResponseTime);
                if (max != null)
                {
                    // Leaves 50 ms of headroom above the highest point, and starting at -8 keeps
                    // zero-valued points off the bottom edge; a maximum of 120 gives a visible
                    // range of -8 to 170.
                    double newMax = (double) max + 50;
                    _yDisplayRange.Start = -8;
                    _yDisplayRange.End = newMax;
                    _yRangeRestriction.YRange = _yDisplayRange;
                    // Clearing first keeps the viewport from holding the same restriction more
                    // than once as ticks repeat.
                    plotter.Viewport.Restrictions.Clear();
                    plotter.Viewport.Restrictions.Add(_yRangeRestriction);
                }
            }
            catch (Exception)
            {
                // ignore
            }

            lbl_Test.Text = _hvm.UseHttp ? "www (HTTP)" : "ping (ICMP)";
            lbl_Interval.Text = _hvm.Interval + " " + App.Languages.CurrentLanguage["SECONDS"];

            if (_hvm.Average == 0)
            {
                lbl_AveragePerf.Text = App.Languages.CurrentLanguage["NOTCALCULATED"];
            }

            if (!String.IsNullOrEmpty(_hvm.HostIp))
            {
                lblHostIP.Text = "(" + _hvm.HostIp + ")";
            }
            else
            {
                lblHostIP.Text = "(" + _hvm.Host + ")";
            }

            lbl_AverageWindow.Text = _hvm.SlidingWindow + " " + App.Languages.CurrentLanguage["MINUTES"];

            lbl_Description.Text = _hvm.Description;

            // The colons are escaped because the custom format string would otherwise treat them
            // as format characters.
            lbl_timedown.Text = string.Format("{0:hh\\:mm\\:ss}", _hvm.TotalTimeDown);
            lbl_numdown.Text = _hvm.DownCount.ToString();
            // Two decimals, so an uptime of 99.5 shows as "99.50%"; a null value shows "N/A"
            // instead.
            lbl_uptime.Text = _hvm.TotalUpTime != null ? string.Format("{0:0.00}%", _hvm.TotalUpTime) : "N/A";

            lbl_hourdown.Text = _hvm.HourlyDownCount != null ? _hvm.HourlyDownCount.ToString() : "N/A";
            lbl_houruptime.Text = _hvm.HourlyUptimePercent != null ? string.Format("{0:0.00}%", _hvm.HourlyUptimePercent) : "N/A";
            lbl_hourdowntime.Text = _hvm.HourlyDownTime != null
                               ? string.Format("{0:hh\\:mm\\:ss}", _hvm.HourlyDownTime)
                               : "N/A";

            lbl_daydown.Text = _hvm.DailyDownCount != null ? _hvm.DailyDownCount.ToString() : "N/A";
            lbl_dayuptime.Text = _hvm.DailyUptimePercent != null ? string.Format("{0:0.00}%", _hvm.DailyUptimePercent) : "N/A";
            lbl_daydowntime.Text = _hvm.DailyDownTime != null
                               ? string.Format("{0:hh\\:mm\\:ss}", _hvm.DailyDownTime)
                               : "N/A";

            lbl_weekdown.Text = _hvm.WeeklyDownCount != null ? _hvm.WeeklyDownCount.ToString() : "N/A";
            lbl_weekuptime.Text = _hvm.WeeklyUptimePercent != null ? string.Format("{0:0.00}%", _hvm.WeeklyUptimePercent) : "N/A";
            lbl_weekdowntime.Text = _hvm.WeeklyDownTime != null
                               ? string.Format("{0:hh\\:mm\\:ss}", _hvm.WeeklyDownTime)
                               : "N/A";

            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
        }

        // responsible for assigning color to the Border element
        // based on the current response time
        private void DisplayTime(int time)
        {
            // Below PerformanceWarning gets the first colour, from PerformanceWarning up to but
            // not including PerformanceFailure the second, and anything else the same brush used
            // when the host gives no reply. With warning 100 and failure 300, 150 takes the middle
            // colour and 300 the last.
            if (time < _hvm.PerformanceWarning)
            {
                border.Background = (Brush) _brushconv.ConvertFrom("#FF71B145");
            }
            else if (time >= _hvm.PerformanceWarning && time < _hvm.PerformanceFailure)
            {
                border.Background = (Brush) _brushconv.ConvertFrom("#FFE0981F");
            }
            else
            {
                border.Background = (Brush) _brushconv.ConvertFrom("#FFA3222B");
            }
        }

        // Updates the text based on the current language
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

        private void border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held down, so other buttons are filtered out here.
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Stopping the timer first means no further Tick runs Update against a closed window,
            // and clearing DataContext detaches the bindings from the view model.
            _mytimer.Stop();
            DataContext = null;
            Close();
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
        }

        private void exp_ConnectionStats_Expanded(object sender, RoutedEventArgs e)
        {
            // Expanding the statistics section grows the window to fit it, and collapsing restores
            // the smaller height below.
            Height = 450;
        }

        private void exp_ConnectionStats_Collapsed(object sender, RoutedEventArgs e)
        {
            Height = 375;
        }
    }
}
