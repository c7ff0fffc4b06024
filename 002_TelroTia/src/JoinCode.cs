using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace TelroTia
{
    /// A join code: the host's address, optional LAN and VPN addresses, an optional tunnel,
    /// the realm's CA fingerprint, its key and group when not the built-in ones, and its name,
    /// packed into a short Base32 string with a checksum.
    public class JoinCode
    {
        // Crockford's Base32: no I, L, O or U, so Decode can fold those look-alikes.
        const string Alphabet = "0123456789ABCDEFGHJKMNPQRSTVWXYZ";
        /// <summary>
        /// First byte of every code: 1 for a direct address, 2 for a tunnel, 3 for all addresses.
        /// </summary>
        const byte Version = 1;
        const byte TunnelVersion = 2;
        const byte AllWaysVersion = 3;  // carries every address at once

        /// <summary>
        /// Must equal the PublicKey default below, so a fresh JoinCode counts as built-in and
        /// carries no key.
        /// </summary>
        const string BuiltInKey = "02596F0D0C061A8B30745988FD72C59E29EC367FB0F341F28E0F08D037BAFC69";
        const int BuiltInGroup = 8;

        public const int MaxName = 40;   // UTF-8 bytes kept of the realm name

        public string Address;      // the host's public IPv4 address or DNS name
        public string Lan;          // its LAN IP, or null
        public string Tunnel;       // the trycloudflare.com label of a tunnel, or null for a direct code
        public string Token;        // 20 lowercase hex characters sent with the tunnel, or null
        public string Vpn;          // v3 only: a VPN address, or null
        public bool AllWays;        // write version 3, which carries all addresses
        public byte[] CaHash;       // 16-byte fingerprint of the realm's CA
        public string Name = "";
        // The realm's public key and region group; the built-in ones are left out of the code.
        public string PublicKey = BuiltInKey;
        public int RegionGroup = BuiltInGroup;

        /// <summary>
        /// Writes version, flags, the address part and the LAN address; Finish adds the rest. Flag
        /// bits: 1 DNS name, 2 custom realm, 4 LAN, 8 tunnel. Throws ArgumentException on a bad
        /// tunnel or a name over 253 bytes.
        /// </summary>
        public string Encode()
        {
            if (AllWays) return EncodeAllWays();
            List<byte> b = new List<byte>();

            // Tunnel is checked first: when one is given, Address is not written at all.
            IPAddress ip = null, lan = null;
            bool tunnel = Tunnel != null;
            // ip is read below only when this is false, so it is then an IPv4 address.
            bool addrIsName = !tunnel && (!IPAddress.TryParse(Address, out ip) || ip.AddressFamily != AddressFamily.InterNetwork);
            // Tunnel codes never carry a LAN address; Decode rejects flag 4 together with a
            // tunnel.
            bool hasLan = !tunnel && Lan != null && IPAddress.TryParse(Lan, out lan) && lan.AddressFamily == AddressFamily.InterNetwork;
            // A custom realm is written in full; the built-in key and group are written not at all.
            bool custom = !string.Equals(PublicKey, BuiltInKey, StringComparison.OrdinalIgnoreCase)
                       || RegionGroup != BuiltInGroup;
            b.Add(tunnel ? TunnelVersion : Version);
            b.Add((byte)((addrIsName ? 1 : 0) | (custom ? 2 : 0) | (hasLan ? 4 : 0) | (tunnel ? 8 : 0)));
            if (tunnel)
            {
                // The token must be exactly 20 lowercase hex characters, written as 10 bytes.
                if (!TunnelEndpoint.ValidLabel(Tunnel) || Token == null || !Regex.IsMatch(Token, "^[0-9a-f]{20}$")) throw new ArgumentException("bad tunnel");
                byte[] nb = Encoding.ASCII.GetBytes(Tunnel);
                b.Add((byte)nb.Length);
                b.AddRange(nb);
                b.AddRange(HostState.HexBytes(Token));
            }
            else if (addrIsName)
            {
                // A DNS name rather than an IPv4 address.
                byte[] nb = Encoding.ASCII.GetBytes(Address);
                // 253 is the longest DNS name and keeps the length within one byte.
                if (nb.Length > 253) throw new ArgumentException("address too long");
                b.Add((byte)nb.Length);
                b.AddRange(nb);
            }
            else if (!tunnel) b.AddRange(ip.GetAddressBytes());
            if (hasLan) b.AddRange(lan.GetAddressBytes());
            return Finish(b, custom);
        }

        // Version 3 writes every address present, each marked by its own flag bit.
        string EncodeAllWays()
        {
            List<byte> b = new List<byte>();
            IPAddress inet, lan = null, vpn = null;
            // Anything that is not an IPv4 address, null included, is written as a name; an empty
            // name is refused.
            bool dns = !IPAddress.TryParse(Address, out inet) || inet.AddressFamily != AddressFamily.InterNetwork;
            bool hasLan = Lan != null && IPAddress.TryParse(Lan, out lan) && lan.AddressFamily == AddressFamily.InterNetwork;
            bool hasVpn = Vpn != null && IPAddress.TryParse(Vpn, out vpn) && vpn.AddressFamily == AddressFamily.InterNetwork;
            bool tunnel = Tunnel != null;
            bool custom = !string.Equals(PublicKey, BuiltInKey, StringComparison.OrdinalIgnoreCase)
                       || RegionGroup != BuiltInGroup;
            b.Add(AllWaysVersion);
            // Flag 8 is not used here; Decode rejects any bit outside 0x37.
            b.Add((byte)((dns ? 1 : 0) | (custom ? 2 : 0) | (hasLan ? 4 : 0) | (hasVpn ? 16 : 0) | (tunnel ? 32 : 0)));
            if (dns)
            {
                byte[] nb = Encoding.ASCII.GetBytes(Address ?? "");
                if (nb.Length == 0 || nb.Length > 253) throw new ArgumentException("bad address");
                b.Add((byte)nb.Length);
                b.AddRange(nb);
            }
            else b.AddRange(inet.GetAddressBytes());
            // The order main, LAN, VPN, tunnel must match the order Decode reads.
            if (hasLan) b.AddRange(lan.GetAddressBytes());
            if (hasVpn) b.AddRange(vpn.GetAddressBytes());
            if (tunnel)
            {
                if (!TunnelEndpoint.ValidLabel(Tunnel) || Token == null || !Regex.IsMatch(Token, "^[0-9a-f]{20}$")) throw new ArgumentException("bad tunnel");
                byte[] nb = Encoding.ASCII.GetBytes(Tunnel);
                b.Add((byte)nb.Length);
                b.AddRange(nb);
                b.AddRange(HostState.HexBytes(Token));
            }
            return Finish(b, custom);
        }

        /// <summary>
        /// Appends the 16-byte CA hash, the 32-byte key and group byte when custom, the name and
        /// the checksum, then renders the text. CaHash needs at least 16 bytes and PublicKey 64 hex
        /// characters, or this throws.
        /// </summary>
        string Finish(List<byte> b, bool custom)
        {
            for (int i = 0; i < 16; i++) b.Add(CaHash[i]);
            if (custom)
            {
                for (int i = 0; i < 32; i++) b.Add(Convert.ToByte(PublicKey.Substring(i * 2, 2), 16));
                b.Add((byte)RegionGroup);
            }

            // Up to 40 UTF-8 bytes cut at a character boundary, plus a length byte, so a
            // multi-byte character is never split.
            byte[] nameb = Encoding.UTF8.GetBytes(Name ?? "");
            int nl = Math.Min(nameb.Length, MaxName);
            while (nl > 0 && nl < nameb.Length && (nameb[nl] & 0xC0) == 0x80) nl--;
            b.Add((byte)nl);
            for (int i = 0; i < nl; i++) b.Add(nameb[i]);

            // The checksum covers every byte before it.
            byte[] ck = Sha256(b.ToArray());
            b.Add(ck[0]); b.Add(ck[1]);   // 16 bits: rejects a mistyped code at an honest 1-in-65536

            string body = Base32(b.ToArray());
            StringBuilder sb = new StringBuilder("WFB");
            // Dash-separated groups of five. Example: a 25-byte code is 200 bits, 40 characters,
            // so WFB plus eight groups.
            for (int i = 0; i < body.Length; i += 5) { sb.Append('-'); sb.Append(body.Substring(i, Math.Min(5, body.Length - i))); }
            return sb.ToString();
        }

        /// <summary>
        /// Returns null for anything it cannot read; a short or malformed buffer makes Sub or
        /// GetString throw, and the catch turns that into null.
        /// </summary>
        public static JoinCode Decode(string text)
        {
            try
            {
                // Spaces, dashes, underscores and dots are ignored, so the grouping can be typed
                // any way.
                string s = Regex.Replace((text ?? "").ToUpperInvariant(), @"[\s\-_.]", "");
                if (s.StartsWith("WFB")) s = s.Substring(3);
                s = s.Replace('O', '0').Replace('I', '1').Replace('L', '1');   // the common misreadings

                byte[] b = Unbase32(s);
                // Shortest code: version, flags, an IPv4 address, the CA hash, the name length
                // and the 2-byte checksum.
                if (b == null || b.Length < 25) return null;
                // p marks the two checksum bytes, which are left out of the hash.
                int p = b.Length - 2;
                byte[] ck = Sha256(Sub(b, 0, p));
                if (ck[0] != b[p] || ck[1] != b[p + 1]) return null;
                // The version is checked only after the checksum passes.
                if (b[0] != Version && b[0] != TunnelVersion && b[0] != AllWaysVersion) return null;
                int flags = b[1];
                int i = 2;
                bool tunnel = (flags & 8) != 0;
                JoinCode c = new JoinCode();
                if (b[0] == AllWaysVersion)
                {
                    // 0x37 allows only bits 1, 2, 4, 16 and 32.
                    if ((flags & ~0x37) != 0) return null;
                    c.AllWays = true;
                    if ((flags & 1) != 0)
                    {
                        int n = b[i++]; c.Address = Encoding.ASCII.GetString(b, i, n); i += n;
                        // 1 to 253 letters, digits, dots and hyphens, starting and ending with a
                        // letter or digit.
                        if (!Regex.IsMatch(c.Address, @"^[A-Za-z0-9]([A-Za-z0-9.-]{0,251}[A-Za-z0-9])?$")) return null;
                    }
                    else { c.Address = new IPAddress(Sub(b, i, 4)).ToString(); i += 4; }
                    if ((flags & 4) != 0) { c.Lan = new IPAddress(Sub(b, i, 4)).ToString(); i += 4; }
                    if ((flags & 16) != 0) { c.Vpn = new IPAddress(Sub(b, i, 4)).ToString(); i += 4; }
                    if ((flags & 32) != 0)
                    {
                        int n = b[i++]; c.Tunnel = Encoding.ASCII.GetString(b, i, n); i += n;
                        if (!TunnelEndpoint.ValidLabel(c.Tunnel)) return null;
                        c.Token = Hex(Sub(b, i, 10)).ToLowerInvariant(); i += 10;
                    }
                }
                else
                {
                    // Flag 8 must agree with the version, and a tunnel code may carry neither a
                    // name nor a LAN address (mask 5).
                    if ((tunnel != (b[0] == TunnelVersion)) || (tunnel && (flags & 5) != 0)) return null;
                    if (tunnel)
                    {
                        int n = b[i++]; c.Tunnel = Encoding.ASCII.GetString(b, i, n); i += n;
                        if (!TunnelEndpoint.ValidLabel(c.Tunnel)) return null;
                        c.Token = Hex(Sub(b, i, 10)).ToLowerInvariant(); i += 10;
                        // A tunnel code carries no address, so one is built from the label.
                        c.Address = c.Tunnel + ".trycloudflare.com";
                    }
                    else if ((flags & 1) != 0)
                    {
                        int n = b[i++]; c.Address = Encoding.ASCII.GetString(b, i, n); i += n;
                        if (!Regex.IsMatch(c.Address, @"^[A-Za-z0-9]([A-Za-z0-9.-]{0,251}[A-Za-z0-9])?$")) return null;
                    }
                    else { c.Address = new IPAddress(Sub(b, i, 4)).ToString(); i += 4; }
                }
                // Version 3 has already read its LAN address above.
                if (!c.AllWays && (flags & 4) != 0) { c.Lan = new IPAddress(Sub(b, i, 4)).ToString(); i += 4; }
                c.CaHash = Sub(b, i, 16); i += 16;
                if ((flags & 2) != 0)
                {
                    // Read back as uppercase hex; the built-in comparison ignores case, so the key
                    // still counts as built-in when re-encoded.
                    c.PublicKey = Hex(Sub(b, i, 32)); i += 32;
                    c.RegionGroup = b[i++];
                    // Groups 2 to 12 are accepted, except 9.
                    if (c.RegionGroup < 2 || c.RegionGroup > 12
                        || c.RegionGroup == 9) return null;
                }
                int nl = b[i++];
                // The name must end exactly at the checksum, so extra or missing bytes reject the
                // code.
                if (i + nl != p) return null;
                // A realm name is shown to whoever reads the code, so any control character in it is
                // stripped here at the source rather than trusted to every caller to sanitize.
                c.Name = Regex.Replace(Encoding.UTF8.GetString(b, i, nl), @"[\x00-\x1F]", "").Trim();
                return c;
            }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// Packs bits most significant first, five at a time. buf is never masked, but only its low
        /// 12 bits are read, so overflow from the shifts does not matter.
        /// </summary>
        static string Base32(byte[] data)
        {
            StringBuilder sb = new StringBuilder();
            int buf = 0, bits = 0;
            foreach (byte v in data)
            {
                buf = (buf << 8) | v;
                bits += 8;
                while (bits >= 5) { sb.Append(Alphabet[(buf >> (bits - 5)) & 31]); bits -= 5; }
            }
            // A partial last group is padded with zero bits; 26 bytes are 208 bits, 41 full
            // characters plus one padded one.
            if (bits > 0) sb.Append(Alphabet[(buf << (5 - bits)) & 31]);
            return sb.ToString();
        }

        /// <summary>
        /// Null on any character outside the alphabet. Leftover bits short of a byte are dropped,
        /// which discards the padding Base32 added.
        /// </summary>
        static byte[] Unbase32(string s)
        {
            List<byte> outBytes = new List<byte>();
            int buf = 0, bits = 0;
            foreach (char ch in s)
            {
                int v = Alphabet.IndexOf(ch);
                if (v < 0) return null;
                // bits never passes 12 here, so 16 bits of buffer are enough.
                buf = ((buf << 5) | v) & 0xFFFF;
                bits += 5;
                if (bits >= 8) { outBytes.Add((byte)((buf >> (bits - 8)) & 0xFF)); bits -= 8; }
            }
            return outBytes.ToArray();
        }

        public static byte[] Sha256(byte[] d) { using (SHA256 s = SHA256.Create()) return s.ComputeHash(d); }
        /// <summary>
        /// Throws when the range runs past the array; Decode relies on that to reject truncated
        /// codes.
        /// </summary>
        public static byte[] Sub(byte[] b, int at, int n) { byte[] r = new byte[n]; Buffer.BlockCopy(b, at, r, 0, n); return r; }
        /// <summary>
        /// Uppercase hex, two characters per byte.
        /// </summary>
        public static string Hex(byte[] b) { StringBuilder sb = new StringBuilder(); foreach (byte x in b) sb.Append(x.ToString("X2")); return sb.ToString(); }

        /// <summary>
        /// A colon between each pair: "A1B2C3" gives "A1:B2:C3".
        /// </summary>
        public static string Colons(string hex) { return Regex.Replace(hex, "(..)(?!$)", "$1:"); }
    }
}
