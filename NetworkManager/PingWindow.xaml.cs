/*
 * Shows a running ping log for one host. Each tick stops the timer, pings on a worker thread, adds
 * the reply line and restarts the timer only while the window is open. Pings therefore never
 * overlap, and each comes about one second after the previous one ends.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Threading;
using Garralor.Network;

namespace NetworkManager
{
    /// <summary>
    /// Pings a host each second and lists each reply's time, or a time-out, until it is closed.
    /// </summary>
    public partial class PingWindow
    {
        private readonly string _host;
        private readonly DispatcherTimer _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        private bool _closed;

        public PingWindow(string host, string description)
        {
            InitializeComponent();
            _host = host;
            Title = "Ping " + description + " (" + host + ")";
            _timer.Tick += Timer_Tick;
            _timer.Start();
        }

        private async void Timer_Tick(object sender, EventArgs e)
        {
            _timer.Stop();
            var reply = await Task.Run(() => Pinger.PingHostData(_host));
            var line = reply.AmIUp ? "Reply from " + _host + ": time=" + reply.RoundTrip + "ms" : "Request timed out.";
            lb_Replies.Items.Add(line);
            lb_Replies.ScrollIntoView(line);
            // _closed covers a close during the ping, after Window_Closed has already stopped the
            // timer.
            if (!_closed)
                _timer.Start();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            _closed = true;
            _timer.Stop();
        }
    }
}
