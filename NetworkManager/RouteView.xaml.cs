using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace NetworkManager
{
    /// <summary>
    /// The route from this PC to its gateway and on through the ISP's hops, and the ARP watch of the gateway.
    /// </summary>
    public partial class RouteView : UserControl
    {
        /// <summary>
        /// Counts App.Mydata.ArpSuspendTime, in minutes, down to 0.
        /// </summary>
        public readonly DispatcherTimer MyArpSuspendTimer = new DispatcherTimer { Interval = TimeSpan.FromMinutes(1) };
        private ArpAlertWindow _arpAlert;

        public RouteView()
        {
            InitializeComponent();
            MyArpSuspendTimer.Tick += (sender, e) => App.Mydata.ArpSuspendTime = MainWindow.CountDown(MyArpSuspendTimer, App.Mydata.ArpSuspendTime);
        }

        /// <summary>
        /// Replaces the indicators with one for each of App.Rvm.IspHops, numbered as RootViewModel numbers them.
        /// </summary>
        public void ReloadIsp()
        {
            foreach (IspStatusIndicator old in spISP.Items)
                old.Stop();
            spISP.Items.Clear();
            if (App.Rvm.IspHops == null)
                return;
            var hopNumber = 2;
            foreach (var hop in App.Rvm.IspHops)
            {
                var indicator = new IspStatusIndicator
                {
                    Host = hop,
                    IpAddress = hop,
                    HopNumber = hopNumber,
                    Margin = new Thickness(5),
                    PerformanceWarning = 200,
                    PerformanceFailure = 500,
                    ConnectWarning = 10,
                    ConnectFail = 30
                };
                if (hopNumber == App.Mydata.IspGatewayHop)
                    indicator.IspDescription = App.Languages.CurrentLanguage["ISPGATEWAY"];
                else if (hopNumber == App.Rvm.IspHops.Count + 1)
                    indicator.IspDescription = App.Languages.CurrentLanguage["LASTCOMMONHOP"];
                indicator.SetInterval(App.Mydata.Interval);
                indicator.SetSlideInterval(5);
                indicator.Start();
                spISP.Items.Add(indicator);
                hopNumber++;
            }
        }

        /// <summary>
        /// Shows the PC's and the gateway's addresses. With ARP protection on, the gateway's MAC is learned
        /// when none is known, and a different one is an ARP warning: trouble set 9 and, unless suspended, the
        /// ARP alert of the protection level.
        /// </summary>
        public void CheckLan()
        {
            var rvm = App.Rvm;
            lbl_PcIp.Text = rvm.Localip;
            lbl_GwIp.Text = rvm.Localgw;
            lbl_GwMac.Text = rvm.Capturedgwmac;
            if (App.Mydata.ArpProtect != "1" || string.IsNullOrEmpty(rvm.Capturedgwmac))
                return;
            var mac = rvm.Capturedgwmac.Replace(":", "");
            if (string.IsNullOrEmpty(App.Mydata.GwMacAddress))
            {
                App.Mydata.GwMacAddress = mac;
                RootViewModel.Save();
            }
            rvm.Arpwarning = !string.Equals(App.Mydata.GwMacAddress, mac, StringComparison.OrdinalIgnoreCase);
            if (!rvm.Arpwarning)
                return;
            ((MainWindow)Application.Current.MainWindow).troubleview.SetTroubleSet(9);
            if (App.Mydata.ArpSuspendTime != 0)
                return;
            if (_arpAlert == null)
                _arpAlert = new ArpAlertWindow(Convert.ToInt32(App.Mydata.ArpProtectLevel));
            _arpAlert.Show();
            _arpAlert.Activate();
        }
    }
}
