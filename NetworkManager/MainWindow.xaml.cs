using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace NetworkManager
{
    /// <summary>
    /// The monitor's window: the overview, route, details, troubleshooting and help tabs, and the alerts.
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Count App.Mydata.SuspendTime and HostSuspendTime, in minutes, down to 0.
        /// </summary>
        public readonly DispatcherTimer MySuspendTimer = new DispatcherTimer { Interval = TimeSpan.FromMinutes(1) };
        public readonly DispatcherTimer MyHostSuspendTimer = new DispatcherTimer { Interval = TimeSpan.FromMinutes(1) };

        /// <summary>
        /// One alert window for each status: 0 internet down, 1 failover, 2 hosts down, 3 restored.
        /// </summary>
        private readonly AlertWindow[] _alerts = new AlertWindow[4];

        public MainWindow()
        {
            InitializeComponent();
            Width = App.Mydata.WindowWidth;
            Height = App.Mydata.WindowHeight;
            if (App.Background != null)
                Background = new ImageBrush(new BitmapImage(new Uri(App.Background)));
            MySuspendTimer.Tick += (sender, e) => App.Mydata.SuspendTime = CountDown(MySuspendTimer, App.Mydata.SuspendTime);
            MyHostSuspendTimer.Tick += (sender, e) => App.Mydata.HostSuspendTime = CountDown(MyHostSuspendTimer, App.Mydata.HostSuspendTime);
            foreach (var host in App.Rvm.Hosts)
            {
                var indicator = new StatusIndicator(host) { Width = 260, Margin = new Thickness(5) };
                indicator.UpdateText();
                indicator.Start();
                wp_Hosts.Children.Add(indicator);
            }
        }

        /// <summary>
        /// One minute less of a suspend time; at 0 its timer stops.
        /// </summary>
        internal static int CountDown(DispatcherTimer timer, int minutes)
        {
            if (minutes > 1)
                return minutes - 1;
            timer.Stop();
            return 0;
        }

        /// <summary>
        /// Shows the alert of status when alerts are on and not suspended; sitesdown are the hosts down.
        /// </summary>
        public void ShowAlert(int status, IEnumerable<string> sitesdown = null)
        {
            var suspended = status == 2 ? App.Mydata.HostSuspendTime : App.Mydata.SuspendTime;
            if (App.Mydata.Alerts != "1" || suspended != 0)
                return;
            var alert = _alerts[status] ?? (_alerts[status] = new AlertWindow(status));
            if (sitesdown != null)
            {
                alert.Sitesdown.Clear();
                alert.Sitesdown.AddRange(sitesdown);
            }
            alert.Show();
            alert.Activate();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            App.Mysplash.Close(TimeSpan.Zero);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            foreach (var indicator in wp_Hosts.Children.OfType<StatusIndicator>())
                indicator.Stop();
            Application.Current.Shutdown();
        }
    }
}
