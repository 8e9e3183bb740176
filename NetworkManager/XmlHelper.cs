/*
 * Converts a NetMonData settings object and its targets to and from an XML tree. Save builds a
 * NetMonData root element that carries each setting as an attribute and holds a Targets child with
 * one Target element per target, then writes it out. Load parses the reader into an element and
 * reads the same attribute names back, so a name changed on one side must be changed on the other.
 * Every value is stored as a string from ToString, except DateTime, which is stored as its tick
 * count.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace NetworkManager
{
    public static class XmlHelper
    {
        /// <summary>
        /// The caller keeps ownership of the writer; the whole tree is built in memory before
        /// anything is written.
        /// </summary>
        public static void Save(NetMonData data, XmlWriter writer)
        {
            data.NetMonDataToXml().Save(writer);
        }

        /// <summary>
        /// The whole document is loaded into memory first; its root element must have a Targets
        /// child, or GetNetMonData fails when it reads the targets.
        /// </summary>
        public static NetMonData Load(XmlReader reader)
        {
            return XElement.Load(reader).GetNetMonData();
        }

        /// <summary>
        /// A missing attribute gives false and a null value, so callers can tell an absent
        /// attribute from one that is present but empty.
        /// </summary>
        private static bool TryGetAttributeValue(XElement element, XName attributeName, out string value)
        {
            value = null;
            var attribute = element.Attribute(attributeName);
            if (attribute == null)
                return false;
            value = attribute.Value;
            return true;
        }

        /// <summary>
        /// Null values add no attribute, so a setting that was null comes back as null after
        /// loading. A bool is written as "True" or "False", which is the exact text GetTarget
        /// compares against; a DateTime becomes its Ticks count written as a plain integer.
        /// </summary>
        private static void WriteAttribute(XContainer parent, string name, object value)
        {
            if (value == null)
                return;
            if (value is System.DateTime)
                value = ((System.DateTime)value).Ticks;
            parent.Add(new XAttribute(name, value.ToString()));
        }

        /// <summary>
        /// The Targets child is added before the attributes, but readers look both up by name, so
        /// neither order nor position matters. The RunMinimized property is stored under the
        /// attribute name "StartMinimized", which GetNetMonData reads back.
        /// </summary>
        private static XElement NetMonDataToXml(this NetMonData netmondata)
        {
            var data = netmondata.Targets.TargetsToXml();

            var xml = new XElement("NetMonData");
            xml.Add(data);
            WriteAttribute(xml, "Language", netmondata.Language);
            WriteAttribute(xml, "AutoUpdate", netmondata.AutoUpdate);
            WriteAttribute(xml, "ARPProtect", netmondata.ArpProtect);
            WriteAttribute(xml, "ARPProtectLevel", netmondata.ArpProtectLevel);
            WriteAttribute(xml, "ARPPinCode", netmondata.ArpPinCode);
            WriteAttribute(xml, "GwMACAddress", netmondata.GwMacAddress);
            WriteAttribute(xml, "RunAtStart", netmondata.RunAtStart);
            WriteAttribute(xml, "StartMinimized", netmondata.RunMinimized);
            WriteAttribute(xml, "ShowMinAlert", netmondata.ShowMinAlert);
            WriteAttribute(xml, "ShowSLALog", netmondata.ShowSlaLog);
            WriteAttribute(xml, "PinCode", netmondata.PinCode);
            WriteAttribute(xml, "HideSettings", netmondata.HideSettings);
            WriteAttribute(xml, "SLAReporting", netmondata.SlaReporting);
            WriteAttribute(xml, "Interval", netmondata.Interval);
            WriteAttribute(xml, "Alerts", netmondata.Alerts);
            WriteAttribute(xml, "ToastSuspend", netmondata.ToastSuspendTime);
            WriteAttribute(xml, "PrimaryType", netmondata.PrimaryType);
            WriteAttribute(xml, "Failover", netmondata.Failover);
            WriteAttribute(xml, "FailoverType", netmondata.FailoverType);
            WriteAttribute(xml, "FailoverIP", netmondata.FailoverIp);
            WriteAttribute(xml, "FailoverGWIP", netmondata.FailoverGwip);
            WriteAttribute(xml, "FailoverAppEnabled", netmondata.FailoverAppEnabled);
            WriteAttribute(xml, "FailoverAppPath", netmondata.FailoverAppPath);
            WriteAttribute(xml, "FailbackAppEnabled", netmondata.FailbackAppEnabled);
            WriteAttribute(xml, "FailbackAppPath", netmondata.FailbackAppPath);
            WriteAttribute(xml, "ISPGatewayHop", netmondata.IspGatewayHop);
            WriteAttribute(xml, "WindowHeight", netmondata.WindowHeight);
            WriteAttribute(xml, "WindowWidth", netmondata.WindowWidth);
            return xml;
        }

        /// <summary>
        /// Children appear in enumeration order; an empty sequence still gives an empty Targets
        /// element, which loads back as zero targets.
        /// </summary>
        private static XElement TargetsToXml(this IEnumerable<Target> targets)
        {
            var xml = new XElement("Targets");
            foreach (Target target in targets)
                xml.Add(target.TargetToXml());
            return xml;
        }

        /// <summary>
        /// Any attribute whose value is null is left out, and GetTarget then keeps the new Target's
        /// default for it.
        /// </summary>
        private static XElement TargetToXml(this Target target)
        {
            var xml = new XElement("Target");
            
            WriteAttribute(xml, "Description", target.Description);
            WriteAttribute(xml, "Host", target.Host);
            WriteAttribute(xml, "Sensitivity", target.Sensitivity);
            WriteAttribute(xml, "ShowAlert", target.ShowAlert);
            WriteAttribute(xml, "UseHTTP", target.UseHttp);
            
            return xml;
        }

        /// <summary>
        /// Element returns null when there is no Targets child, and calling Elements on that null
        /// throws a NullReferenceException. Each setting is handed to the constructor as raw text,
        /// and a missing one is passed as null. The return values of TryGetAttributeValue are
        /// ignored because the out value is already null when the attribute is absent.
        /// </summary>
        private static NetMonData GetNetMonData(this XElement element)
        {
            var targets = element.Element("Targets").GetTargets();

            //General
            string language;
            TryGetAttributeValue(element, "Language", out language);
            string autoupdate;
            TryGetAttributeValue(element, "AutoUpdate", out autoupdate);
            string arpprotect;
            TryGetAttributeValue(element, "ARPProtect", out arpprotect);
            string arpprotectlevel;
            TryGetAttributeValue(element, "ARPProtectLevel", out arpprotectlevel);
            string arppincode;
            TryGetAttributeValue(element, "ARPPinCode", out arppincode);
            string gwmacaddress;
            TryGetAttributeValue(element, "GwMACAddress", out gwmacaddress);
            string runatstart;
            TryGetAttributeValue(element, "RunAtStart", out runatstart);
            string startminimized;
            TryGetAttributeValue(element, "StartMinimized", out startminimized);
            string showminalert;
            TryGetAttributeValue(element, "ShowMinAlert", out showminalert);
            string hidesettings;
            TryGetAttributeValue(element, "HideSettings", out hidesettings);
            string showsla;
            TryGetAttributeValue(element, "ShowSLALog", out showsla);
            string pincode;
            TryGetAttributeValue(element, "PinCode", out pincode);

            //Monitoring
            string reporting;
            TryGetAttributeValue(element, "SLAReporting", out reporting);
            string interval;
            TryGetAttributeValue(element, "Interval", out interval);
            string alerts;
            TryGetAttributeValue(element, "Alerts", out alerts);
            string toastsuspend;
            TryGetAttributeValue(element, "ToastSuspend", out toastsuspend);
            string primarytype;
            TryGetAttributeValue(element, "PrimaryType", out primarytype);

            //Failover
            string failover;
            TryGetAttributeValue(element, "Failover", out failover);
            string failovertype;
            TryGetAttributeValue(element, "FailoverType", out failovertype);
            string failoverip;
            TryGetAttributeValue(element, "FailoverIP", out failoverip);
            string failovergwip;
            TryGetAttributeValue(element, "FailoverGWIP", out failovergwip);
            string failoverappenabled;
            TryGetAttributeValue(element, "FailoverAppEnabled", out failoverappenabled);
            string failoverapppath;
            TryGetAttributeValue(element, "FailoverAppPath", out failoverapppath);
            string failbackappenabled;
            TryGetAttributeValue(element, "FailbackAppEnabled", out failbackappenabled);
            string failbackapppath;
            TryGetAttributeValue(element, "FailbackAppPath", out failbackapppath);

            string ispgatewayhop;
            TryGetAttributeValue(element, "ISPGatewayHop", out ispgatewayhop);

            //Window size
            string windowheight;
            TryGetAttributeValue(element, "WindowHeight", out windowheight);
            string windowwidth;
            TryGetAttributeValue(element, "WindowWidth", out windowwidth);

            // The arguments are positional, so their order must follow the constructor's parameter
            // list rather than the order in which the values are read above. For example,
            // failbackappenabled comes before failoverapppath here.
            return new NetMonData(
                      language, targets, autoupdate, arpprotect,
                      arpprotectlevel, arppincode, gwmacaddress,
                      reporting, runatstart, startminimized,
                      showminalert, hidesettings, interval,
                      alerts, showsla, pincode,
                      primarytype, failover, failovertype,
                      failoverip, failovergwip, failoverappenabled,
                      failbackappenabled, failoverapppath, failbackapppath,
                      toastsuspend, ispgatewayhop,
                      windowheight, windowwidth
                      );
        }

        /// <summary>
        /// Select is lazy, so the elements are parsed again each time the sequence is enumerated.
        /// Every child is treated as a Target whatever its element name is.
        /// </summary>
        private static IEnumerable<Target> GetTargets(this XElement element)
        {
            return element.Elements().Select(e => e.GetTarget());
        }

        /// <summary>
        /// Attributes that are absent leave the Target's defaults in place. One value variable is
        /// reused because each successful lookup is consumed at once.
        /// </summary>
        private static Target GetTarget(this XElement element)
        {
            var target = new Target();
            string value;
            if (TryGetAttributeValue(element, "Description", out value))
                target.Description = value;
            if (TryGetAttributeValue(element, "Host", out value))
                target.Host = value;
            // Convert.ToInt32 throws a FormatException for non-numeric text, such as "high", and
            // an OverflowException for values outside the int range.
            if (TryGetAttributeValue(element, "Sensitivity", out value))
                target.Sensitivity = System.Convert.ToInt32(value);
            // The match is exact and case-sensitive: "True" gives true, while "true" or "1" gives
            // false.
            if (TryGetAttributeValue(element, "UseHTTP", out value))
                target.UseHttp = value == "True";
            if (TryGetAttributeValue(element, "ShowAlert", out value))
                target.ShowAlert = value == "True";
            return target;
        }
    }
}
