using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace TelroTia {
    // What the hosting player's Friends window needs to know, and have the server
    // become: the path, whether it is actually up, a fresh invite code, and the
    // server's public key.
    public class HostState {
        readonly string root;
        // direct path rather than the tunnel; without a saved mode, judged from what is left over
        public bool Direct;
        public bool Auto, Vpn;     // which direct path: plain, VPN, or every path

        public string Name = "";
        public string Public = "";
        public string Lan = "";
        public string Code = "";
        public string External = "";
        public string VpnIp = "";
        public string VpnLabel = "";
        public List<int> Mapped = new List<int>();

        public HostState(string root) {
            this.root = root;
            Load();
        }

        string LauncherState { get { return Path.Combine(Path.Combine(root, "config"), "friends-launcher.txt"); } }

        // the server scripts record their choice here, so "bound" alone never
        // proves the listener is actually exposed when auto-expose was off
        string ScriptState { get { return Path.Combine(Path.Combine(root, "config"), "friends.txt"); } }

        public string AddressSetting {
            get {
                try {
                    foreach (string line in File.ReadAllLines(ScriptState)) {
                        // The first address line wins.
                        Match m = Regex.Match(line, "^address=(.+)$");
                        if (m.Success) return m.Groups[1].Value.Trim();
                    }
                } catch (Exception) {}
                return null;
            }
        }

        public bool Bound {
            get {
                try {
                    return Regex.IsMatch(File.ReadAllText(Path.Combine(Path.Combine(root, "server"), "bnetserver.conf")),
                        @"(?m)^\s*BindIP\s*=\s*""?0\.0\.0\.0");
                } catch (Exception) { return false; }
            }
        }

        // Actually on: address recorded and the listener bound.
        public bool DirectOn { get { return AddressSetting != null && Bound; } }

        // is any direct path left over at all: enabled now or not
        public bool DirectTraces { get { return AddressSetting != null || Bound || Mapped.Count > 0; } }

        public bool On {
            get {
                if (Direct) return DirectOn;
                TunnelState t = Tunnel;
                return t != null && t.Ready && t.Label.Length > 0;
            }
        }
        public bool Traces { get { return DirectTraces || Tunnel != null; } }

        /// <summary>
        /// Each access calls TunnelState.Load again, so callers read it once into a local to keep
        /// the checks and the values consistent.
        /// </summary>
        public TunnelState Tunnel { get { return TunnelState.Load(root); } }

        void Load() {
            try {
                foreach (string line in File.ReadAllLines(LauncherState, Encoding.UTF8)) {
                    int i = line.IndexOf('=');
                    // Skips lines with no '=' or an empty key. Keys must match exactly, while
                    // values are trimmed.
                    if (i < 1) continue;
                    string k = line.Substring(0, i);
                    string v = line.Substring(i + 1).Trim();
                    if (k == "name") Name = v;
                    else if (k == "public") Public = v;
                    else if (k == "lan") Lan = v;
                    else if (k == "code") Code = v;
                    else if (k == "external") External = v;
                    else if (k == "mode") {
                        // Any other value, such as "tunnel", leaves Direct false. Auto and Vpn can
                        // never both be true.
                        Direct = v == "direct" || v == "vpn" || v == "auto";
                        Vpn = v == "vpn"; Auto = v == "auto";
                    }
                    else if (k == "vpnip") VpnIp = v;
                    else if (k == "vpnlabel") VpnLabel = v;
                    else if (k == "upnp")
                        foreach (string p in v.Split(',')) { int n; if (int.TryParse(p, out n)) Mapped.Add(n); }
                }
            } catch (Exception) {}
            if (Name.Length == 0) Name = DefaultName();
            // Only a file without any mode line falls back to leftovers. Mapped ports are loaded
            // by then, so a saved upnp list alone is enough to count as direct.
            if (!File.Exists(LauncherState) || !Regex.IsMatch(File.ReadAllText(LauncherState), "(?m)^mode="))
                Direct = DirectTraces;      // only ever judged from traces, never from the tunnel
        }

        public static string DefaultName() {
            string user = Environment.UserName;
            // An empty user name gives "My Forever Bots". Otherwise the user name gets a "'s"
            // suffix.
            return (string.IsNullOrEmpty(user) ? "My" : user + "'s") + " Forever Bots";
        }

        public void Save() {
            try {
                Directory.CreateDirectory(Path.GetDirectoryName(LauncherState));
                List<string> ports = new List<string>();
                foreach (int p in Mapped) ports.Add(p.ToString());
                File.WriteAllLines(LauncherState, new string[] {
                    "name=" + Name,
                    "public=" + Public,
                    "lan=" + Lan,
                    "external=" + External,
                    "upnp=" + string.Join(",", ports.ToArray()),
                    "code=" + Code,
                    "vpnip=" + VpnIp,
                    "vpnlabel=" + VpnLabel,
                    // every save says which mode it means, so flipping direct on or off
                    // can never leave the other path looking like the chosen one
                    "mode=" + (Direct ? (Auto ? "auto" : (Vpn ? "vpn" : "direct")) : "tunnel")
                }, new UTF8Encoding(false));
            } catch (Exception) {}
        }

        // A fresh invite code naming what this server is running right now.
        // null: no certificate or no working path available at all.
        public string MakeCode() {
            string ca = FriendCert.OwnCaHex(root);
            if (ca == null) return null;
            JoinCode code = new JoinCode();
            code.Name = Name;
            if (Direct) {
                string current = AddressSetting;
                // An address setting of "auto", or none at all, falls back to the saved public
                // address. An empty result means there is nothing to invite to.
                string pub = current == null || current == "auto" ? Public : current;
                if (string.IsNullOrEmpty(pub)) return null;
                code.Address = pub;
                // The LAN address is only added when it differs from the main one.
                code.Lan = Lan.Length > 0 && Lan != pub ? Lan : null;
                if (Auto) {
                    code.AllWays = true;
                    // The VPN address and the tunnel ride along only in all-ways mode.
                    code.Vpn = VpnIp.Length > 0 && VpnIp != pub ? VpnIp : null;
                    TunnelState t2 = Tunnel;
                    if (t2 != null && t2.Ready && t2.Label.Length > 0) { code.Tunnel = t2.Label; code.Token = t2.Token; }
                }
            } else {
                TunnelState t = Tunnel;
                if (t == null || !t.Ready || t.Label.Length == 0) return null;
                code.Tunnel = t.Label;
                code.Token = t.Token;
            }
            code.CaHash = JoinCode.Sub(HexBytes(ca), 0, 16);
            try {
                string path = Path.Combine(Path.Combine(root, "config"), "server.json");
                if (File.Exists(path)) {
                    // The key must be exactly 64 hex digits and is upper-cased. A missing or
                    // malformed server.json still yields a code, just without these fields.
                    Match m = Regex.Match(File.ReadAllText(path), @"""publicKey""\s*:\s*""([0-9A-Fa-f]{64})""");
                    Match r = Regex.Match(File.ReadAllText(path), @"""regionGroup""\s*:\s*(\d+)");
                    if (m.Success) code.PublicKey = m.Groups[1].Value.ToUpperInvariant();
                    // This is parsed after the key is set, so an overflowing region number loses
                    // only the region.
                    if (r.Success) code.RegionGroup = int.Parse(r.Groups[1].Value);
                }
            } catch (Exception) {}
            return code.Encode();
        }

        /// <summary>
        /// An odd trailing digit is dropped, so "ABC" gives one byte, 0xAB. A non-hex pair throws.
        /// </summary>
        public static byte[] HexBytes(string hex) {
            byte[] b = new byte[hex.Length / 2];
            for (int i = 0; i < b.Length; i++) b[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return b;
        }
    }
}
