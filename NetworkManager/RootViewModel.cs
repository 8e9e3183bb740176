/*
 * Runs three background workers on a repeating dispatcher timer and turns their results into
 * public status fields that the main window's views read back. The local worker finds the active
 * interface, checks its address and gateway, and clears the shared hop list when either check
 * fails. The trace worker routes to three sites, keeps only the hops all three share, and decides
 * whether the provider's path changed. The failover worker compares the external address, or else
 * the provider gateway shown in the route view, with configured values. Completion handlers run on
 * the UI dispatcher to refresh views and write log entries, and a timer tick restarts only idle
 * workers, so runs of one worker never overlap.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using Garralor.Network;

namespace NetworkManager
{
    public sealed class RootViewModel : IDisposable
    {
        #region Fields
        /// <summary>
        /// Monitored hosts built from App.Mydata.Targets; each is started when added and stopped
        /// before it is removed.
        /// </summary>
        private readonly ObservableCollection<HostViewModel> _hosts = new ObservableCollection<HostViewModel>();
        /// <summary>
        /// Fires every App.Mydata.Interval seconds to relaunch whichever workers are idle.
        /// </summary>
        private readonly DispatcherTimer _sitecheck;
        /// <summary>
        /// Interface picked by the local worker on each run; CheckIp and CheckGateway query it, so
        /// they rely on that worker having set it first in the same run.
        /// </summary>
        private NetworkInterface _ni;
        /// <summary>
        /// Fixed text whose ASCII bytes become _tracePayload, sent with every trace route.
        /// </summary>
        private static string TraceText = "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa";
        public bool Localstatus;
        public bool Gtwstatus;
        public bool Arpwarning;
        public bool Ipisvalid;
        public bool Iscablein;
        public string ExtIp;
        public string Localip;
        public string Localgw;
        public string Localsm;
        /// <summary>
        /// ISPGateway and LastCommonHop keep their values between runs so the next trace can be
        /// compared against them to detect a change.
        /// </summary>
        public string ISPGateway;
        public string LastCommonHop;
        public List<IPAddress> Localdns;
        public List<String> IspHops;
        public bool ISPChanged;
        /// <summary>
        /// Hops of the latest trace to each site; the trace worker appends to them and its
        /// completion handler clears them, so each run starts from empty lists.
        /// </summary>
        private List<TraceData> site1 = new List<TraceData>();
        private List<TraceData> site2 = new List<TraceData>();
        private List<TraceData> site3 = new List<TraceData>();
        private readonly BackgroundWorker _bwTrace;
        private readonly BackgroundWorker _bwFailover;
        private readonly BackgroundWorker _bwLocal;
        /// <summary>
        /// Encoded once per instance from TraceText and reused for all three traces.
        /// </summary>
        private byte[] _tracePayload = Encoding.ASCII.GetBytes(TraceText);
        #endregion Fields

        #region Constructor

        public RootViewModel()
        {
            // A missing language falls back to "en" and is written back into the shared settings
            // before the language is applied.
            if (string.IsNullOrEmpty(App.Mydata.Language))
            {
                App.Mydata.Language = "en";
            }
            App.Languages.SetLanguage(App.Mydata.Language);

            // Hosts load first, so their own checks start alongside the workers.
            LoadInetHosts();
            _bwLocal = new BackgroundWorker { WorkerSupportsCancellation = true, WorkerReportsProgress = false };
            _bwLocal.DoWork += bwLocal_DoWork;
            _bwLocal.RunWorkerCompleted += bwLocal_RunWorkerCompleted;
            // Each worker is launched once right away so status appears without waiting a full
            // timer interval.
            _bwLocal.RunWorkerAsync();
            _bwTrace = new BackgroundWorker { WorkerSupportsCancellation = true, WorkerReportsProgress = false };
            _bwTrace.DoWork += bwTrace_DoWork;
            _bwTrace.RunWorkerCompleted += bwTrace_RunWorkerCompleted;
            _bwTrace.RunWorkerAsync();
            _bwFailover = new BackgroundWorker { WorkerSupportsCancellation = true, WorkerReportsProgress = false };
            _bwFailover.DoWork += bwFailover_DoWork;
            _bwFailover.RunWorkerCompleted += bwFailover_RunWorkerCompleted;
            _bwFailover.RunWorkerAsync();
            // TimeSpan(days, hours, minutes, seconds) reads the configured interval as seconds,
            // e.g. 30 gives a tick every 30 s.
            _sitecheck = new DispatcherTimer { Interval = new TimeSpan(0, 0, 0, App.Mydata.Interval) };
            _sitecheck.Tick += sitecheck_Tick;
            _sitecheck.Start();
        }

        #endregion Constructor

        #region Public Methods

        public HostViewModel FindHostByName(string name)
        {
            // Matches on Description rather than Host and returns the first match, or null when
            // none matches.
            return _hosts.FirstOrDefault(host => host.Description == name);
        }

        public void RemoveHost(HostViewModel host)
        {
            // Stops the host before dropping it from the collection; a null argument does nothing.
            host?.Stop();
            if (host != null) _hosts.Remove(host);
        }

        #endregion Public Methods

        #region Private Methods
        private void LoadInetHosts()
        {
            foreach (var target in App.Mydata.Targets)
            {
                var host = new HostViewModel
                {
                    Host = target.Host,
                    Description = target.Description,
                    Sensitivity = target.Sensitivity,
                    UseHttp = target.UseHttp,
                    ShowAlert = target.ShowAlert
                };
                
                host.SetSensitivity(target.Sensitivity);
                _hosts.Add(host);
                // Each host begins its own checking as soon as it joins the collection.
                host.Start();
            }
        }

        #region External IP worker
        /// <summary>
        /// Runs only in failover mode (Failover equal to "1"); in other modes the local worker
        /// fetches the external address instead. A null or empty reply leaves e.Result unset, which
        /// the completion handler treats as a failed lookup.
        /// </summary>
        private void bwFailover_DoWork(object sender, DoWorkEventArgs e)
        {
            if (App.Mydata.Failover != "1") return;
            string externalIp = ExternalIp.RequestExternalIp();
            if (!string.IsNullOrEmpty(externalIp))
            {
                ExtIp = externalIp;
                e.Result = ExtIp;
            }
        }

        private void bwFailover_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // The mode is read again on the UI thread, so switching failover off between the
                // two steps skips the comparison.
                if (App.Mydata.Failover != "1") return;
                // Without an external address, failover is judged from the provider indicators in
                // the route view: Failedover becomes true when none has FailoverGwip as its
                // address. If that list is missing or empty, Failedover keeps its previous value.
                if (e.Result is null)
                {
                    var mymain = (MainWindow)Application.Current.MainWindow;
                    if (mymain == null) return;
                    if (mymain.rtview.spISP?.Items.Count > 0)
                    {

                        var foundGateway = mymain.rtview.spISP.Items.Cast<IspStatusIndicator>().Count(si => si.IpAddress == App.Mydata.FailoverGwip);

                        App.Mydata.Failedover = foundGateway <= 0;
                        if (App.Mydata.Failedover)
                        {
                            App.SlaLog.LogWarning(0, "Failover detected due to change in ISP Gateway.");
                        }
                    }

                    return;
                }

                App.Mydata.Failedover = (string)e.Result != App.Mydata.FailoverIp;
                if (App.Mydata.Failedover)
                {
                    App.SlaLog.LogWarning(0, "Failover detected due to change in External IP Address.  IP Detected is " + (string)e.Result);
                }
            }));
        }
        #endregion External IP worker

        #region IDisposable members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // The flag makes repeated calls do nothing.
            if (!_mDisposed)
            {
                // The workers are touched only on an explicit Dispose, not from the finalizer.
                if (disposing)
                {
                    _sitecheck.Stop();
                    _bwTrace.CancelAsync();
                    _bwLocal.CancelAsync();
                    _bwFailover.CancelAsync();
                    _bwTrace.Dispose();
                    _bwLocal.Dispose();
                    _bwFailover.Dispose();
                }
                NativeMethods.CloseHandle(_mHandle);
                _mHandle = IntPtr.Zero;

                _mDisposed = true;
            }
        }

        // Unmanaged resources would be freed here
        ~RootViewModel()
        {
            Dispose(false);
        }

        private nint _mHandle;
        private bool _mDisposed;

        #endregion IDisposable members

        /// <summary>
        /// Persists the shared App.Mydata settings; it reads no instance state.
        /// </summary>
        public static void Save()
        {
            NetMonStorage.SaveNetMonData(App.Mydata);
        }

        #endregion Private Methods
        /// <summary>
        /// MAC of the default gateway, refreshed by CheckGateway on each run that finds a gateway.
        /// </summary>
        public string Capturedgwmac;
        private IPAddress site1Address, site2Address, site3Address;

        #region Trace worker
        /// <summary>
        /// Traces run one after another and append to site1 to site3; an exception stops the
        /// remaining traces but keeps hops already collected, and the DNS lookup, hop comparison
        /// and change detection still run.
        /// </summary>
        private void bwTrace_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {               
                site1.AddRange(TraceRoute.GetTraceRouteAsync("www.bing.com", _tracePayload).Result);
                site2.AddRange(TraceRoute.GetTraceRouteAsync("www.apple.com", _tracePayload).Result);
                site3.AddRange(TraceRoute.GetTraceRouteAsync("www.twitter.com", _tracePayload).Result);
            }
            catch (Exception)
            {
                // ignored
            }

            // The resolved addresses only label the trace log entries written on completion.
            GetDNS();

            // Shared hops must be computed before GetISPFLHops, which reads IspHops to set
            // ISPGateway, LastCommonHop and ISPChanged.
            IspHops = GetIspHops(site1, site2, site3);
            GetISPFLHops();
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
        }
        /// <summary>
        /// Resolves the same three names the worker traces and keeps the first address of each; an
        /// ArgumentNullException leaves the values from the previous run in place.
        /// </summary>
        private void GetDNS()
        {
            try
            {
                var bingAddresses = NsLookup.DoLookup("www.bing.com");
                var appleAddresses = NsLookup.DoLookup("www.apple.com");
                var twitterAddresses = NsLookup.DoLookup("www.twitter.com");
                site1Address = bingAddresses.FirstOrDefault();
                site2Address = appleAddresses.FirstOrDefault();
                site3Address = twitterAddresses.FirstOrDefault();
            }
            catch (ArgumentNullException)
            {
                return;
            }
        }
        private void bwTrace_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                
                try
                {                   
                    if (IspHops != null && IspHops.Count >= 2)
                    {
                        if (ISPChanged)
                        {
                            var mymain = (MainWindow)Application.Current.MainWindow;
                            if (mymain == null) return;
                            mymain.rtview.Dispatcher.Invoke(new Action (() =>
                            {
                                mymain.rtview.ReloadIsp();
                            }));
                            
                            mymain.basicview.Dispatcher.Invoke(new Action (() =>
                            {
                                mymain.basicview.CheckIsp();
                                mymain.basicview.CheckInet();
                            }));
                            mymain.rtview.Dispatcher.Invoke(new Action(() =>
                            {
                                try
                                {
                                    // A trace is logged only when its site resolved, since the
                                    // header shows the resolved address.
                                    if (site1Address != null)
                                    {
                                        App.SlaLog.LogInformation(0, "Trace route to Bing (" + site1Address + ")\n\n" + site1.Aggregate("", (current, hop) => current + ("~" + hop.IPaddress + "~" + hop.responseTime)));
                                    }

                                    if (site2Address != null)
                                    {
                                        App.SlaLog.LogInformation(0, "Trace route to Apple (" + site2Address + ")\n\n" + site2.Aggregate("", (current, hop) => current + ("~" + hop.IPaddress + "~" + hop.responseTime)));
                                    }

                                    if (site3Address != null)
                                    {
                                        App.SlaLog.LogInformation(0, "Trace route to Twitter (" + site3Address + ")\n\n" + site3.Aggregate("", (current, hop) => current + ("~" + hop.IPaddress + "~" + hop.responseTime)));
                                    }
                                }
                                catch (Exception)
                                {
                                    // ignored
                                }
                            }));
                        }
                        else
                        {
                            var mymain = (MainWindow)Application.Current.MainWindow;
                            if (mymain == null) return;
                            mymain.basicview.Dispatcher.Invoke(new Action(() =>
                            {
                                mymain.basicview.CheckIsp();
                                mymain.basicview.CheckInet();
                            }));
                        }
                    }
                    else
                    {
                        var mymain = (MainWindow) Application.Current.MainWindow;
                        if (mymain == null) return;
                        mymain.basicview.Dispatcher.Invoke(new Action(() =>
                        {
                            mymain.basicview.CheckIsp();
                            mymain.basicview.CheckInet();
                        }));
                    }
                }
                catch (Exception)
                {
                    // ignored
                }
            }));
            // Invoke blocks until the UI work finishes, so the lists are cleared only after the
            // log entries have read them; the next trace run then appends to empty lists.
            site1.Clear();
            site2.Clear();
            site3.Clear();
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
        }
        #endregion Trace worker

        #region Local Network
        private void bwLocal_DoWork(object sender, DoWorkEventArgs e)
        {
            // Ethernet maps to NetworkType 0 and Wi-Fi to 1; any other type leaves NetworkType
            // unchanged, and a null interface skips the mapping while CheckIp and CheckGateway
            // still run.
            _ni = Localhost.GetMyInterface();
            if (_ni != null)
            {
                switch (_ni.NetworkInterfaceType)
                {
                    case NetworkInterfaceType.Ethernet:
                        App.Mydata.NetworkType = 0;
                        break;
                    case NetworkInterfaceType.Wireless80211:
                        App.Mydata.NetworkType = 1;
                        break;
                }
            }
            // CheckIp runs before CheckGateway, and CheckGateway overwrites Localgw again.
            CheckIp();
            CheckGateway();

            // Outside failover mode this is the only place ExtIp is refreshed; a failed lookup
            // keeps the last known address.
            if (App.Mydata.Failover != "1")
            {
                string externalIp = ExternalIp.RequestExternalIp();
                if (!string.IsNullOrEmpty(externalIp))
                {
                    ExtIp = externalIp;
                }
            }
        }
        private void bwLocal_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    var mymain = (MainWindow)Application.Current.MainWindow;
                    // Clearing IspHops when the local or gateway check fails makes the trace
                    // completion skip provider-path handling until a new trace fills it again.
                    if (!Gtwstatus || !Localstatus)
                    {
                        IspHops = null;
                    }

                    // The null check comes after the reset, so IspHops is cleared even without a
                    // main window.
                    if (mymain == null) return;
                    mymain.basicview.CheckLan();
                    mymain.rtview.CheckLan();
                }));

                GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
            }
            catch (Exception)
            {
                // ignored
            }
        }
        /// <summary>
        /// RunWorkerAsync throws while a worker is busy, so each worker is restarted only when
        /// idle; a slow worker simply misses ticks.
        /// </summary>
        private void sitecheck_Tick(object sender, EventArgs e)
        {
            if (!_bwLocal.IsBusy)
                _bwLocal.RunWorkerAsync();
            
            if (!_bwTrace.IsBusy)
                _bwTrace.RunWorkerAsync();
            
            if (!_bwFailover.IsBusy)
                _bwFailover.RunWorkerAsync();
        }
        /// <summary>
        /// Compares the three traces position by position up to the shortest one, skipping index 0,
        /// and keeps an address only when all three agree there. Example: traces of 8, 6 and 7 hops
        /// are compared at indices 1 to 5; if indices 1, 2 and 4 agree, those three addresses are
        /// returned in that order. The extra Int32.MaxValue entry never lowers the minimum.
        /// </summary>
        private static List<string> GetIspHops(List<TraceData> site1, List<TraceData> site2, List<TraceData> site3)
        {
            var result = new List<string>();
            try
            {
                var smallest = (new int[] { site1.Count, site2.Count, site3.Count, Int32.MaxValue }).Min();
                for (int i = 1; i < smallest; i++)
                {
                    if (site1[i].IPaddress.Equals(site2[i].IPaddress) && site1[i].IPaddress.Equals(site3[i].IPaddress))
                    {
                        result.Add(site1[i].IPaddress);
                    }
                }
                return result;
            }
            catch (Exception)
            {
                // Any exception, such as a null hop address, returns null, which callers treat as
                // no shared hops.
                return null;
            }
        }
        private void GetISPFLHops()
        {
            // The local worker's completion may clear IspHops meanwhile, so this run keeps its own
            // reference. ISPChanged is reset first; with fewer than two shared hops it stays so, while
            // ISPGateway and LastCommonHop keep their old values.
            ISPChanged = false;
            var ispHops = IspHops;
            if (ispHops == null || ispHops.Count <= 1)
                return;
            // The counter starts at 2, so the first shared hop is position 2 when compared with
            // IspGatewayHop; e.g. IspGatewayHop 3 selects the second shared hop.
            var i = 2;
            foreach (var hop in ispHops)
            {
                if (i == App.Mydata.IspGatewayHop)
                {
                    // The first gateway seen is stored and marked as a change; later runs flag a
                    // change only when the address differs.
                    if (ISPGateway == null)
                    {
                        ISPGateway = hop;
                        ISPChanged = true;
                    }
                    else
                    {
                        if (hop != ISPGateway)
                        {
                            ISPGateway = hop;
                            ISPChanged = true;
                        }
                    }
                }

                // Position Count + 1 matches the last entry, e.g. 4 hops give position 5, and it is
                // tracked only if it is not also the gateway position. ISPChanged ends up true when
                // either the gateway or the last common hop changed.
                if (i == ispHops.Count + 1 && i != App.Mydata.IspGatewayHop)
                {
                    if (LastCommonHop == null)
                    {
                        LastCommonHop = hop;
                        ISPChanged = true;
                    }
                    else
                    {
                        if (hop != LastCommonHop)
                        {
                            LastCommonHop = hop;
                            ISPChanged = true;
                        }
                    }
                }
                i++;
            }
        }

        /// <summary>
        /// Sets Iscablein, Ipisvalid and Localstatus for three cases: network connected, link up
        /// only, or neither. Localstatus is true only for a valid address that answers a ping. If
        /// any lookup throws, Localstatus ends false while fields already set keep their new
        /// values.
        /// </summary>
        private void CheckIp()
        {
            try
            {
                if (Localhost.IsNetworkConnected())
                {
                    Iscablein = true;
                    var ip = Localhost.WhatsMyIp(_ni);
                    if (ip != null)
                    {
                        Localip = ip.ToString();
                        Localgw = Localhost.WhatsMyGateway(_ni).ToString();
                        Localsm = Localhost.WhatsMySubnetMask(_ni).ToString();
                        Localdns = Localhost.WhatsMyDnsServers(_ni);
                        if (Localhost.IsIpValid(_ni))
                        {
                            Ipisvalid = true;
                            Localstatus = Pinger.PingIp(Localhost.WhatsMyIp(_ni));
                        }
                        else
                        {
                            Ipisvalid = false;
                            Localstatus = false;
                        }
                    }
                    else
                    {
                        Localstatus = false;
                    }

                }
                else if (Localhost.IsMediaConnected(_ni))
                {
                    Iscablein = true;
                    Ipisvalid = false;
                    Localstatus = false;
                }
                else
                {
                    Iscablein = false;
                    Localstatus = false;
                }
            }
            catch (Exception)
            {
                Localstatus = false;
            }
        }
        private void CheckGateway()
        {
            try
            {
                var gateway = Localhost.WhatsMyGateway(_ni);
                if (gateway != null)
                {
                    Gtwstatus = Pinger.PingIp(gateway);
                    if (!Gtwstatus) Gtwstatus = Pinger.PingHost("1.1.1.1");
                    Localgw = gateway.ToString();
                    Capturedgwmac = Localhost.GetDefaultGatewayMac(_ni);
                }
                else
                {
                    Gtwstatus = false;
                }
            }
            catch (Exception)
            {
                Gtwstatus = false;
            }
        }
        #endregion Local Network
        /// <summary>
        /// Stops only the timer; workers already running finish and their completion handlers still
        /// fire.
        /// </summary>
        public void Stop()
        {
            _sitecheck.Stop();
        }

        /// <summary>
        /// Resumes ticks, so the first run after a restart comes one full interval later.
        /// </summary>
        public void Restart()
        {
            _sitecheck.Start();
        }

        #region Properties
        /// <summary>
        /// Null until the local worker has found an interface.
        /// </summary>
        public NetworkInterface networkInterface => _ni;

        public ObservableCollection<HostViewModel> Hosts => _hosts;
        #endregion Properties
    }
}
