using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace TelroTia
{
    // The room's face to the launcher.
    public class HostState
    {
        private readonly string root;
        public HostState(string root) { this.root = root; Load(); }

        /// <summary>
        /// The launcher's own settings; friends.txt is only ever read here.
        /// </summary>
        private string File1 { get { return Path.Combine(Path.Combine(root, "config"), "friends-launcher.txt"); } }
        private string ScriptState { get { return Path.Combine(Path.Combine(root, "config"), "friends.txt"); } }

        // address= in the room's own words: "auto", "none", or a fixed network address.
        public string AddressSetting
        {
            get
            {
                try
                {
                    foreach (string line in File.ReadAllLines(ScriptState))
                    {
                        // The first address= line wins and its value is trimmed.
                        Match m = Regex.Match(line, @"^address=(.+)$");
                        if (m.Success) return m.Groups[1].Value.Trim();
                    }
                }
                catch (Exception) { }
                // Null when the file is missing or has no address line, and DirectOn is then
                // false.
                return null;
            }
        }

        public string Name = ""; public string Public = ""; public string Lan = ""; public string Code = ""; public string External = "";
        public List<int> Mapped = new List<int>();
        public bool Direct;       // the room is published directly rather than through the tunnel

        public bool Bound
        {
            get
            {
                try
                {
                    return Regex.IsMatch(File.ReadAllText(Path.Combine(Path.Combine(root, "server"), "bnetserver.conf")),
                        @"(?m)^\s*BindIP\s*=\s*""?0\.0\.0\.0");
                }
                catch (Exception) { return false; }
            }
        }
        // Direct hosting is on when an address is set and the server listens on all interfaces.
        public bool DirectOn { get { return AddressSetting != null && Bound; } }

        // The port-forward setup leaves its own traces; a settled room is judged by them.
        public bool DirectTraces { get { return AddressSetting != null || Bound || Mapped.Count > 0; } }

        // The tunnel's file, when there is one.
        public TunnelState Tunnel { get { return TunnelState.Load(root); } }

        // The mode that is preferred for publishing decides whether the host is up.
        public bool On
        {
            get
            {
                // In direct mode the tunnel state is ignored entirely.
                if (Direct) return DirectOn;
                TunnelState t = Tunnel;
                return t != null && t.Ready && t.Label.Length > 0;
            }
        }

        public bool Traces { get { return DirectTraces || Tunnel != null; } }

        private void Load()
        {
            try
            {
                foreach (string line in File.ReadAllLines(File1, Encoding.UTF8))
                {
                    int i = line.IndexOf('=');
                    // Lines without '=' or starting with it are skipped, and unknown keys are
                    // ignored.
                    if (i < 1) continue;
                    string key = line.Substring(0, i), val = line.Substring(i + 1).Trim();
                    if (key == "name") Name = val;
                    else if (key == "public") Public = val;
                    else if (key == "lan") Lan = val;
                    else if (key == "code") Code = val;
                    else if (key == "external") External = val;
                    else if (key == "mode") Direct = (val == "direct");
                    else if (key == "upnp") foreach (string p in val.Split(','))
                    {
                        int port;
                        // Non-numeric entries are dropped, so an empty upnp= line gives an empty
                        // list.
                        if (int.TryParse(p, out port)) Mapped.Add(port);
                    }
                }
            }
            catch (Exception) { }
            // These fallbacks come after parsing, because the mode check below reads Mapped, which
            // must already be filled.
            if (Name.Length == 0) Name = DefaultName();
            // Without a mode line, the mode follows the direct-hosting traces.
            if (!File.Exists(File1) || !Regex.IsMatch(File.ReadAllText(File1), @"(?m)^mode=")) Direct = DirectTraces;
        }

        public static string DefaultName()
        {   // The hosting account's name, possessive, then the game's name.
            string who = Environment.UserName;
            // An empty user name gives "My Forever Bots".
            return (string.IsNullOrEmpty(who) ? "My" : who + "'s") + " Forever Bots";
        }

        public void Save()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(File1));
                List<string> u = new List<string>();
                foreach (int p in Mapped) u.Add(p.ToString());
                // Written without a BOM, and a mode line is always written, so later loads skip
                // the traces fallback.
                File.WriteAllLines(File1, new string[] {
                    "name=" + Name, "public=" + Public, "lan=" + Lan,
                    "external=" + External, "upnp=" + string.Join(",", u.ToArray()), "code=" + Code,
                    "mode=" + (Direct ? "direct" : "tunnel") }, new UTF8Encoding(false));
            }
            catch (Exception) { }
        }

        // A code from this room's live state: its address or tunnel, a hash of its CA, its identity, its name.
        public string MakeCode()
        {
            string ca = FriendCert.OwnCaHex(root);
            // Without the room's CA, no code is made.
            if (ca == null) return null;
            JoinCode j = new JoinCode();
            j.Name = Name;
            if (Direct)
            {
                string a = AddressSetting;
                // "auto" or no setting uses the stored public address; any other value is taken as
                // the host as written.
                string host = (a == null || a == "auto") ? Public : a;
                if (string.IsNullOrEmpty(host)) return null;
                j.Address = host;
                // The LAN address is included only when it differs from the host.
                j.Lan = (Lan.Length > 0 && Lan != host) ? Lan : null;
            }
            else
            {
                TunnelState t = Tunnel;
                if (t == null || !t.Ready || t.Label.Length == 0) return null;
                j.Tunnel = t.Label;
                j.Token = t.Token;   // optional
            }
            j.CaHash = JoinCode.Sub(HexBytes(ca), 0, 16);
            // The room's identity reaches the guest through the code itself.
            try
            {
                string conf = Path.Combine(Path.Combine(root, "config"), "server.json");
                if (File.Exists(conf))
                {
                    // Only a 64-hex-digit key is taken, and it is stored in upper case; a file
                    // lacking either field still yields a code.
                    Match pk = Regex.Match(File.ReadAllText(conf), "\"publicKey\"\\s*:\\s*\"([0-9A-Fa-f]{64})\"");
                    Match rg = Regex.Match(File.ReadAllText(conf), "\"regionGroup\"\\s*:\\s*(\\d+)");
                    if (pk.Success) j.PublicKey = pk.Groups[1].Value.ToUpperInvariant();
                    if (rg.Success) j.RegionGroup = int.Parse(rg.Groups[1].Value);
                }
            }
            catch (Exception) { }
            return j.Encode();
        }

        public static byte[] HexBytes(string hex)
        {
            // Two hex digits make one byte, so "0aff" gives {0x0A, 0xFF}; an odd trailing digit is
            // ignored and a non-hex digit throws.
            byte[] o = new byte[hex.Length / 2];
            for (int i = 0; i < o.Length; i++) o[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return o;
        }
    }
}
