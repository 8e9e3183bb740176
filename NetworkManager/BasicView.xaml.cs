using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace NetworkManager
{
    /// <summary>
    /// The LAN, the ISP and the internet at a glance; a fault shows its trouble set in the troubleshooting tab.
    /// </summary>
    public partial class BasicView : UserControl
    {
        private readonly BrushConverter _brushconv = new BrushConverter();

        public BasicView()
        {
            InitializeComponent();
        }

        private static MainWindow Main => (MainWindow)Application.Current.MainWindow;

        private void SetStatus(Ellipse ellipse, TextBlock label, string color, string key)
        {
            ellipse.Fill = (Brush)_brushconv.ConvertFrom(color);
            label.Text = App.Languages.CurrentLanguage[key];
        }

        /// <summary>
        /// From the local checks: no cable, no valid address, no gateway or no local answer is trouble set 0 to 3.
        /// </summary>
        public void CheckLan()
        {
            var rvm = App.Rvm;
            lbl_LocalIp.Text = App.Languages.CurrentLanguage["IPADDRESS"] + " " + rvm.Localip;
            lbl_Gateway.Text = App.Languages.CurrentLanguage["GATEWAY"] + " " + rvm.Localgw;
            lbl_SubnetMask.Text = App.Languages.CurrentLanguage["SUBNETMASK"] + " " + rvm.Localsm;
            lbl_Dns.Text = App.Languages.CurrentLanguage["DNSSERVERS"] + " " + (rvm.Localdns == null ? null : string.Join(", ", rvm.Localdns));
            lbl_ExtIp.Text = App.Languages.CurrentLanguage["EXTERNALIP"] + " " + rvm.ExtIp;
            lbl_NetworkType.Text = App.Languages.CurrentLanguage[App.Mydata.NetworkType == 1 ? "WIRELESS" : "WIRED"];
            var fault = !rvm.Iscablein ? 0 : !rvm.Ipisvalid ? 1 : !rvm.Gtwstatus ? 2 : !rvm.Localstatus ? 3 : -1;
            if (fault < 0)
            {
                SetStatus(eli_Lan, lbl_Lan, "#FF71B145", "LANOK");
                return;
            }
            SetStatus(eli_Lan, lbl_Lan, "#FFA3222B", "LANFAULT" + fault);
            Main.troubleview.SetTroubleSet(fault);
        }

        /// <summary>
        /// From the ISP hops of the route view (set 4 when one is down), or the failover (set 5, alert 1 once).
        /// </summary>
        public void CheckIsp()
        {
            if (App.Mydata.Failedover)
            {
                SetStatus(eli_Isp, lbl_Isp, "#FFE0981F", "FAILOVER");
                Main.troubleview.SetTroubleSet(5);
                if (!App.Mydata.InFailover)
                {
                    App.Mydata.InFailover = true;
                    Main.ShowAlert(1);
                }
                return;
            }
            App.Mydata.InFailover = false;
            var hops = Main.rtview.spISP.Items.Cast<IspStatusIndicator>().ToList();
            if (App.Rvm.IspHops == null || hops.Count == 0)
                return;
            if (hops.All(h => h.AmIUp))
            {
                SetStatus(eli_Isp, lbl_Isp, "#FF71B145", "ISPOK");
                return;
            }
            SetStatus(eli_Isp, lbl_Isp, "#FFA3222B", "ISPDOWN");
            Main.troubleview.SetTroubleSet(4);
        }

        /// <summary>
        /// From the monitored hosts checked so far: all down is set 8 and alert 0 once, some down or slow set 7,
        /// all well set 6 and alert 3 after a failure; the down hosts that alert raise alert 2.
        /// </summary>
        public void CheckInet()
        {
            var hosts = App.Rvm.Hosts.Where(h => h.TotalUpTime != null).ToList();
            if (hosts.Count == 0)
                return;
            var down = hosts.Where(h => h.CurrentResponseTime == null).ToList();
            if (down.Count == hosts.Count)
            {
                SetStatus(eli_Inet, lbl_Inet, "#FFA3222B", "INETDOWN");
                Main.troubleview.SetTroubleSet(8);
                if (!App.Mydata.InFailure)
                {
                    App.Mydata.InFailure = true;
                    Main.ShowAlert(0);
                }
                return;
            }
            if (down.Count > 0 || hosts.Any(h => h.CurrentResponseTime >= h.PerformanceWarning))
            {
                SetStatus(eli_Inet, lbl_Inet, "#FFE0981F", "INETDEGRADED");
                Main.troubleview.SetTroubleSet(7);
            }
            else
            {
                SetStatus(eli_Inet, lbl_Inet, "#FF71B145", "INETOK");
                Main.troubleview.SetTroubleSet(6);
                if (App.Mydata.InFailure)
                {
                    App.Mydata.InFailure = false;
                    Main.ShowAlert(3);
                }
            }
            var alerting = down.Where(h => h.ShowAlert && !h.AlertsPaused).Select(h => h.Description).ToList();
            if (alerting.Count > 0)
                Main.ShowAlert(2, alerting);
        }
    }
}
