using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace TelroTia
{
    // Addresses for the friend-host flow.
    public static class NetInfo
    {
        // The address friends connect to.
        public static string LanIp()
        {
            // Real adapters are preferred because VPN adapters can hold a default route too;
            // any address still beats nothing.
            return LanIp(true) ?? LanIp(false);
        }

        // Judged by adapter type first, then by words in the adapter's name and description.
        private static bool IsVirtual(NetworkInterface ni)
        {
            // Only Ethernet and Wi-Fi adapters count as real; loopback, tunnel, PPP and every
            // other type are treated as virtual.
            if (ni.NetworkInterfaceType != NetworkInterfaceType.Ethernet
                && ni.NetworkInterfaceType != NetworkInterfaceType.Wireless80211) return true;
            string s = (ni.Description + " " + ni.Name).ToLowerInvariant();
            // Matching is by substring on the lowercased text, so any name or description
            // containing one of these words counts as virtual.
            foreach (string k in new string[] { "vpn", "tap-", "tun", "wireguard", "wintun", "virtual",
                                                "hyper-v", "vmware", "virtualbox", "radmin", "zerotier",
                                                "hamachi", "tailscale" })
                if (s.Contains(k)) return true;
            return false;
        }

        // {label, IPv4} of each VPN adapter that is up: the virtual adapters, less loopback and the
        // virtual machines' own switches.
        public static List<string[]> VpnAddresses()
        {
            List<string[]> r = new List<string[]>();
            try
            {
                foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (ni.OperationalStatus != OperationalStatus.Up || ni.NetworkInterfaceType == NetworkInterfaceType.Loopback || !IsVirtual(ni)) continue;
                    string s = (ni.Description + " " + ni.Name).ToLowerInvariant();
                    if (s.Contains("hyper-v") || s.Contains("vmware") || s.Contains("virtualbox")) continue;
                    foreach (UnicastIPAddressInformation u in ni.GetIPProperties().UnicastAddresses)
                        if (u.Address.AddressFamily == AddressFamily.InterNetwork) { r.Add(new string[] { ni.Name, u.Address.ToString() }); break; }
                }
            }
            catch (Exception) { }
            return r;
        }

        private static string LanIp(bool realOnly)
        {   // The adapter that owns a gateway is the one on the network.
            try
            {
                foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (ni.OperationalStatus != OperationalStatus.Up) continue;
                    if (realOnly && IsVirtual(ni)) continue;
                    IPInterfaceProperties ipp = ni.GetIPProperties();
                    bool gw = false;
                    foreach (GatewayIPAddressInformation g in ipp.GatewayAddresses)
                        if (g.Address.AddressFamily == AddressFamily.InterNetwork
                            && !g.Address.Equals(IPAddress.Any)) gw = true;
                    if (!gw) continue;
                    // The first IPv4 address of the first qualifying adapter, in enumeration
                    // order, is the answer.
                    foreach (UnicastIPAddressInformation u in ipp.UnicastAddresses)
                        if (u.Address.AddressFamily == AddressFamily.InterNetwork) return u.Address.ToString();
                }
            }
            catch (Exception) { }
            // Null when no adapter qualifies or enumeration throws.
            return null;
        }

        // The address as seen from the internet, asked of public services in turn.
        public static string PublicIp()
        {
            // This sets TLS 1.2 for the whole process, not just for these requests.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            foreach (string url in new string[] { "https://api.ipify.org", "https://checkip.amazonaws.com" })
                try
                {
                    HttpWebRequest rq = (HttpWebRequest)WebRequest.Create(url);
                    rq.UserAgent = "wow-forever-launcher";
                    rq.Timeout = 8000;
                    using (WebResponse rp = rq.GetResponse())
                    using (System.IO.StreamReader r = new System.IO.StreamReader(rp.GetResponseStream()))
                    {
                        string t = r.ReadToEnd().Trim();
                        IPAddress ip;
                        // Only a dotted IPv4 body is accepted; anything else, such as an error
                        // page or an IPv6 answer, moves on to the next service.
                        if (Regex.IsMatch(t, @"^\d{1,3}(\.\d{1,3}){3}$") && IPAddress.TryParse(t, out ip))
                            return t;
                    }
                }
                catch (Exception) { }
            // Null when both services fail, each after up to eight seconds.
            return null;
        }

        public static bool Private(string a)
        {   // Private, shared (carrier-grade NAT) and loopback ranges.
            IPAddress ip;
            // Null, unparsable or IPv6 input counts as not private.
            if (a == null || !IPAddress.TryParse(a, out ip) || ip.AddressFamily != AddressFamily.InterNetwork)
                return false;
            byte[] b = ip.GetAddressBytes();
            return b[0] == 10 || (b[0] == 172 && b[1] >= 16 && b[1] < 32)
                || (b[0] == 192 && b[1] == 168) || (b[0] == 100 && b[1] >= 64 && b[1] < 128)
                || b[0] == 127;
        }

        // Whether a TCP connection succeeds within the given time.
        public static bool Answers(string host, int port, int ms)
        {
            try
            {
                using (TcpClient c = new TcpClient())
                {
                    IAsyncResult ar = c.BeginConnect(host, port, null, null);
                    // On timeout the pending connect is abandoned when the client is disposed.
                    if (!ar.AsyncWaitHandle.WaitOne(ms)) return false;
                    // A refused connection throws here and is reported as false.
                    c.EndConnect(ar);
                    return true;
                }
            }
            catch (Exception) { return false; }
        }
    }
}
