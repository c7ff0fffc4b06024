using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace TelroTia
{
    // A friend's realm certificate: read from its login port, checked against the join code's
    // hash, and trusted in the machine's root store only when it is limited to actual.battle.net.
    public static class FriendCert
    {
        // The SHA-256 of this package's own CA (certs\ca.pem), or null without one.
        public static string OwnCaHex(string root)
        {
            try
            {
                Match m = Regex.Match(File.ReadAllText(Path.Combine(Path.Combine(root, "certs"), "ca.pem")),
                    "-----BEGIN CERTIFICATE-----(.+?)-----END CERTIFICATE-----", RegexOptions.Singleline);
                return m.Success ? Sha256Hex(Convert.FromBase64String(m.Groups[1].Value)) : null;
            }
            catch (Exception) { return null; }
        }

        public static List<byte[]> FetchChain(string host, int port, string sni, int ms)
        {
            using (TcpClient c = new TcpClient())
            {
                IAsyncResult ar = c.BeginConnect(host, port, null, null);
                if (!ar.AsyncWaitHandle.WaitOne(ms)) throw new TimeoutException(host + ":" + port + " did not answer");
                c.EndConnect(ar);
                NetworkStream s = c.GetStream();
                s.ReadTimeout = ms;
                s.WriteTimeout = ms;
                return FetchChain(s, sni);
            }
        }

        // The TLS handshake under the name sni; the server's chain comes back as DER, server
        // certificate first. Nothing is trusted by reading it.
        public static List<byte[]> FetchChain(Stream stream, string sni)
        {
            List<byte[]> chain = new List<byte[]>();
            RemoteCertificateValidationCallback read = delegate (object o, X509Certificate cert, X509Chain ch, SslPolicyErrors e)
            {
                foreach (X509ChainElement el in ch.ChainElements) chain.Add(el.Certificate.RawData);
                if (chain.Count == 0 && cert != null) chain.Add(cert.GetRawCertData());
                return true;
            };
            using (SslStream ssl = new SslStream(stream, true, read))
                ssl.AuthenticateAsClient(sni, null, SslProtocols.Tls12, false);
            return chain;
        }

        // The CA of the chain whose SHA-256 begins with caHash, once it is a CA limited to
        // actual.battle.net that signed the server's certificate; portal is the name that
        // certificate is for.
        public static byte[] PickCa(List<byte[]> chain, byte[] caHash, out string portal)
        {
            portal = null;
            if (chain == null || chain.Count < 2) throw new Exception(Lang.T("join.err.nochain"));
            byte[] ca = null;
            for (int i = 1; i < chain.Count && ca == null; i++)
                if (Sha256Hex(chain[i]).StartsWith(JoinCode.Hex(caHash))) ca = chain[i];
            if (ca == null) throw new Exception(Lang.T("join.err.otherca"));
            X509Certificate2 caCert, leaf;
            try { caCert = new X509Certificate2(ca); leaf = new X509Certificate2(chain[0]); }
            catch (Exception) { throw new Exception(Lang.T("join.err.badcert")); }
            X509BasicConstraintsExtension bc = caCert.Extensions["2.5.29.19"] as X509BasicConstraintsExtension;
            if (bc == null || !bc.CertificateAuthority) throw new Exception(Lang.T("join.err.notca"));
            if (!Limited(caCert.Extensions["2.5.29.30"])) throw new Exception(Lang.T("join.err.unlimited"));
            if (!SignedBy(leaf, caCert)) throw new Exception(Lang.T("join.err.notsigned"));
            string name = leaf.GetNameInfo(X509NameType.DnsName, false) ?? "";
            if (!name.EndsWith(".actual.battle.net", StringComparison.OrdinalIgnoreCase)) throw new Exception(Lang.T("join.err.leafname"));
            portal = name.ToLowerInvariant();
            return ca;
        }

        // Name constraints whose permitted names are all DNS names under actual.battle.net.
        static bool Limited(X509Extension nc)
        {
            if (nc == null) return false;
            byte[] d = nc.RawData;
            int i = 0;
            if (d[i++] != 0x30) return false;
            int end = Len(d, ref i) + i;
            bool permitted = false;
            while (i < end)
            {
                byte tag = d[i++];
                int n = Len(d, ref i), stop = i + n;
                if (tag != 0xA0) { i = stop; continue; }   // excluded names only narrow it further
                while (i < stop)
                {
                    // GeneralSubtree: SEQUENCE { base GeneralName, ... }; dNSName is [2].
                    if (d[i++] != 0x30) return false;
                    int sn = Len(d, ref i), next = i + sn;
                    if (d[i++] != 0x82) return false;
                    int bn = Len(d, ref i);
                    string dns = System.Text.Encoding.ASCII.GetString(d, i, bn).TrimStart('.').ToLowerInvariant();
                    if (dns != "actual.battle.net" && !dns.EndsWith(".actual.battle.net")) return false;
                    permitted = true;
                    i = next;
                }
            }
            return permitted;
        }

        static int Len(byte[] d, ref int i)
        {
            int n = d[i++];
            if (n < 0x80) return n;
            int v = 0;
            for (int k = n & 0x7F; k > 0; k--) v = (v << 8) | d[i++];
            return v;
        }

        // Checks the server certificate's signature with the CA's key (RSA or ECDSA).
        static bool SignedBy(X509Certificate2 leaf, X509Certificate2 ca)
        {
            try
            {
                // Certificate: SEQUENCE { tbsCertificate, signatureAlgorithm, signature BIT STRING }.
                byte[] d = leaf.RawData;
                int i = 1;
                Len(d, ref i);
                int tbsAt = i++;
                int n = Len(d, ref i);
                i += n;
                byte[] tbs = new byte[i - tbsAt];
                Buffer.BlockCopy(d, tbsAt, tbs, 0, tbs.Length);
                i++;
                n = Len(d, ref i);
                i += n;
                if (d[i++] != 0x03) return false;
                int sl = Len(d, ref i) - 1;
                byte[] sig = new byte[sl];
                Buffer.BlockCopy(d, i + 1, sig, 0, sl);
                string alg = leaf.SignatureAlgorithm.Value;
                HashAlgorithmName h = alg.EndsWith(".11") || alg.EndsWith("4.3.2") ? HashAlgorithmName.SHA256
                    : alg.EndsWith(".12") || alg.EndsWith("4.3.3") ? HashAlgorithmName.SHA384
                    : alg.EndsWith(".13") || alg.EndsWith("4.3.4") ? HashAlgorithmName.SHA512 : HashAlgorithmName.SHA1;
                using (RSA rsa = ca.GetRSAPublicKey())
                    if (rsa != null) return rsa.VerifyData(tbs, sig, h, RSASignaturePadding.Pkcs1);
                using (ECDsa ec = ca.GetECDsaPublicKey())
                    return ec != null && ec.VerifyData(tbs, EcRaw(sig, (ec.KeySize + 7) / 8), h);
            }
            catch (Exception) { return false; }
        }

        // An ECDSA signature as DER SEQUENCE { r, s } turned into r and s of size bytes each.
        static byte[] EcRaw(byte[] der, int size)
        {
            byte[] r = new byte[size * 2];
            int i = 1;
            Len(der, ref i);
            for (int part = 0; part < 2; part++)
            {
                i++;
                int n = Len(der, ref i);
                int skip = Math.Max(0, n - size);
                Buffer.BlockCopy(der, i + skip, r, part * size + size - (n - skip), n - skip);
                i += n;
            }
            return r;
        }

        public static string Sha256Hex(byte[] data) { return JoinCode.Hex(JoinCode.Sha256(data)); }

        // Whether the machine's root store holds the certificate with this SHA-256.
        public static bool Trusted(string sha)
        {
            try
            {
                using (X509Store st = new X509Store(StoreName.Root, StoreLocation.LocalMachine))
                {
                    st.Open(OpenFlags.ReadOnly);
                    foreach (X509Certificate2 c in st.Certificates)
                        if (string.Equals(Sha256Hex(c.RawData), sha, StringComparison.OrdinalIgnoreCase)) return true;
                }
            }
            catch (Exception) { }
            return false;
        }

        // This program again with the runas verb; true when it ended with 0.
        public static bool RunElevated(string args)
        {
            try
            {
                using (Process p = Process.Start(new ProcessStartInfo(Application.ExecutablePath, args) { Verb = "runas", UseShellExecute = true }))
                {
                    p.WaitForExit();
                    return p.ExitCode == 0;
                }
            }
            catch (Exception) { return false; }
        }

        // Runs elevated (--trust-ca): adds the certificate in file to the root store, only when its
        // SHA-256 is sha. Exit codes as Hosts.Apply: 2 refused, 1 failed, 0 done.
        public static int TrustElevated(string file, string sha)
        {
            try
            {
                X509Certificate2 c = new X509Certificate2(File.ReadAllBytes(file));
                if (!string.Equals(Sha256Hex(c.RawData), sha, StringComparison.OrdinalIgnoreCase)) return 2;
                using (X509Store st = new X509Store(StoreName.Root, StoreLocation.LocalMachine))
                {
                    st.Open(OpenFlags.ReadWrite);
                    st.Add(c);
                }
                return 0;
            }
            catch (Exception) { return 1; }
        }

        // Runs elevated (--untrust-ca): removes the certificate with this SHA-256 from the root store.
        public static int UntrustElevated(string sha)
        {
            try
            {
                using (X509Store st = new X509Store(StoreName.Root, StoreLocation.LocalMachine))
                {
                    st.Open(OpenFlags.ReadWrite);
                    List<X509Certificate2> found = new List<X509Certificate2>();
                    foreach (X509Certificate2 c in st.Certificates)
                        if (string.Equals(Sha256Hex(c.RawData), sha, StringComparison.OrdinalIgnoreCase)) found.Add(c);
                    foreach (X509Certificate2 c in found) st.Remove(c);
                }
                return 0;
            }
            catch (Exception) { return 1; }
        }
    }
}
