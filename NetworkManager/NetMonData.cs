/*
 * Holds a network monitor's settings and its list of targets, built from raw string values. The
 * constructor replaces each null or empty setting with a fixed default, parses the numeric ones
 * with Convert, and starts the runtime failover and failure flags at false. Targets live in one
 * observable collection that callers read through Targets and change directly or through
 * FindTargetByName and RemoveTarget.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace NetworkManager
{
    public class NetMonData
    {
        /// <summary>
        /// Created once and never reassigned, so anything bound to Targets keeps observing the same
        /// instance for the object's lifetime.
        /// </summary>
        private readonly ObservableCollection<Target> _mTargets = new ObservableCollection<Target>();

        public NetMonData(string language, IEnumerable<Target> targets, string autoupdate, string arpprotect, string arpprotectlevel, string arppincode, string gwmacaddress, string reporting, string runstart, string runmin, string showminalert, string hidesettings, string interval, string alerts, string showslalog, string pincode, string primarytype, string failover, string failovertype, string failoverip, string failovergwip, string failoverappenabled, string failbackappenabled, string failoverapppath, string failbackapppath, string toastsuspend, string ispgatewayhop, string height, string width)
        {
            // A null or empty language falls back to "en".
            Language = !string.IsNullOrEmpty(language) ? language : "en";
            // Any exception from AddTargets is swallowed. If targets is null, the foreach throws,
            // nothing is added and construction continues with an empty list. If the enumeration
            // fails partway, the targets added before the failure stay in the list.
            try
            {
                AddTargets(targets);
            }
            catch (Exception)
            {
            }
            // Each string setting takes its literal default when the argument is null or empty.
            // For example, runstart null gives RunAtStart "1".
            AutoUpdate = !string.IsNullOrEmpty(autoupdate) ? autoupdate : "0";
            ArpProtect = !string.IsNullOrEmpty(arpprotect) ? arpprotect : "0";
            ArpProtectLevel = !string.IsNullOrEmpty(arpprotectlevel) ? arpprotectlevel : "0";
            ArpPinCode = !string.IsNullOrEmpty(arppincode) ? arppincode : "";
            GwMacAddress = !string.IsNullOrEmpty(gwmacaddress) ? gwmacaddress : "";
            RunAtStart = !string.IsNullOrEmpty(runstart) ? runstart : "1";
            RunMinimized = !string.IsNullOrEmpty(runmin) ? runmin : "1";
            ShowMinAlert = !string.IsNullOrEmpty(showminalert) ? showminalert : "1";
            HideSettings = !string.IsNullOrEmpty(hidesettings) ? hidesettings : "0";
            ShowSlaLog = !string.IsNullOrEmpty(showslalog) ? showslalog : "1";
            PinCode = !string.IsNullOrEmpty(pincode) ? pincode : "";
            Alerts = !string.IsNullOrEmpty(alerts) ? alerts : "1";
            PrimaryType = !string.IsNullOrEmpty(primarytype) ? primarytype : "0";
            // Numeric settings are parsed with Convert, for example interval "30" gives 30 and
            // null gives 60. Unlike AddTargets, these calls are not guarded, so a non-numeric
            // value such as "abc" throws FormatException out of the constructor.
            Interval = !string.IsNullOrEmpty(interval) ? Convert.ToInt32(interval) : 60;
            SlaReporting = !string.IsNullOrEmpty(reporting) ? Convert.ToInt32(reporting) : 1;
            Failover = !string.IsNullOrEmpty(failover) ? failover : "0";
            FailoverType = !string.IsNullOrEmpty(failovertype) ? failovertype : "0";
            FailoverAppEnabled = !string.IsNullOrEmpty(failoverappenabled) ? failoverappenabled : "0";
            if (!string.IsNullOrEmpty(failbackappenabled))
            {
                FailbackAppEnabled = failbackappenabled;
            }
            else
            {
                FailbackAppEnabled = "0";
            }
            ToastSuspendTime = !string.IsNullOrEmpty(toastsuspend) ? Convert.ToInt32(toastsuspend) : 0;
            IspGatewayHop = !string.IsNullOrEmpty(ispgatewayhop) ? Convert.ToInt32(ispgatewayhop) : 2;
            WindowWidth = !string.IsNullOrEmpty(width) ? Convert.ToDouble(width) : 985.0;
            WindowHeight = !string.IsNullOrEmpty(height) ? Convert.ToDouble(height) : 710.0;
            // The runtime state flags always start false, whatever the inputs are.
            InFailover = false;
            Failedover = false;
            InFailure = false;
            // The failover addresses and the app paths have no defaults and are stored exactly as
            // passed, including null.
            FailoverIp = failoverip;
            FailoverGwip = failovergwip;
            FailoverAppPath = failoverapppath;
            FailbackAppPath = failbackapppath;
        }

        /// <summary>
        /// Appends in enumeration order with no duplicate check.
        /// </summary>
        private void AddTargets(IEnumerable<Target> targets)
        {
            foreach (var t in targets)
            {
                _mTargets.Add(t);
            }
        }

        public double WindowHeight { get; set; }
        public double WindowWidth { get; set; }
        public string Language { get; set; }
        public string PinCode { get; set; }
        public int NetworkType { get; set; }
        public bool InFailover { get; set; }
        public bool InFailure { get; set; }
        public bool Failedover { get; set; }
        public int SuspendTime { get; set; }
        public int ToastSuspendTime { get; set; }
        public int HostSuspendTime { get; set; }
        public int ArpSuspendTime { get; set; }
        public string AutoUpdate { get; set; }
        public string ArpProtect { get; set; }
        public string ArpProtectLevel { get; set; }
        public string ArpPinCode { get; set; }
        public string GwMacAddress { get; set; }
        public string RunAtStart { get; set; }
        public string ShowMinAlert { get; set; }
        public string RunMinimized { get; set; }
        public string StatusCloud { get; set; }
        public string HideSettings { get; set; }
        public string ShowSlaLog { get; set; }
        public string Alerts { get; set; }
        public string FailoverIp { get; set; }
        public string FailoverGwip { get; set; }
        /// <summary>
        /// Interval, SlaReporting and the failover app fields have private setters, so within this
        /// class only the constructor assigns them.
        /// </summary>
        public int Interval { get; private set; }
        public int IspGatewayHop { get; set; }
        public int SlaReporting { get; private set; }
        public string Failover { get; set; }
        public string FailoverType { get; set; }
        public string PrimaryType { get; set; }
        public string FailoverAppEnabled { get; private set; }
        public string FailbackAppEnabled { get; private set; }
        public string FailoverAppPath { get; private set; }
        public string FailbackAppPath { get; private set; }

        /// <summary>
        /// Returns the live collection rather than a copy. Adding or removing items through it
        /// raises change notifications for any observers.
        /// </summary>
        public ObservableCollection<Target> Targets
        {
            get
            {
                return _mTargets;
            }
        }

        public Target FindTargetByName(string name)
        {
            // Scans the list in order and returns the first target whose Description equals name
            // by ordinal comparison, or null if none matches.
            return Targets.FirstOrDefault(t => t.Description == name);
        }

        public void RemoveTarget(Target t)
        {
            // A null argument is ignored. Otherwise Remove deletes only the first matching
            // occurrence and does nothing if the target is not present.
            if (t != null)
            {
                Targets.Remove(t);
            }
        }
    }
}
