using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Xunit;

namespace TelroTia.Tests
{
    // These tests share the game ports (1119 and 443) and the machine's trust store.
    [CollectionDefinition("tunnel")]
    public class TunnelCollection : ICollectionFixture<TunnelFixture> { }

    // The run's setup for the tunnel and certificate tests, made with the openssl CLI: a test CA
    // that Mono's TLS trusts (it reads /usr/share/.mono/new-certs/Trust), the cloudflared
    // stand-in's certificate from it (CLOUDFLARED_STANDIN_PFX), a package root whose certs\ hold a
    // realm CA limited to actual.battle.net, and a TLS login port on 1119 serving that realm's
    // chain, standing where the shared login server stand-in will.
    public class TunnelFixture : IDisposable
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "telrotia-" + Guid.NewGuid().ToString("N"));
        public readonly string Root;
        public readonly string StandIn;
        public readonly byte[] RealmCa;
        readonly string trustFile;
        readonly TlsServer login;

        public TunnelFixture()
        {
            Root = Path.Combine(Dir, "pkg");
            Directory.CreateDirectory(Path.Combine(Root, "certs"));
            Ca("run", "");
            Leaf("tls", "run", "DNS:*.trycloudflare.com,DNS:api.trycloudflare.com,DNS:github.com");
            Ca("realm", " -addext nameConstraints=critical,permitted;DNS:actual.battle.net");
            Leaf("server", "realm", "DNS:trinity.actual.battle.net");
            Ca("free", "");
            Leaf("freeleaf", "free", "DNS:trinity.actual.battle.net");
            File.Copy(Path.Combine(Dir, "realm.pem"), Path.Combine(Root, "certs", "ca.pem"));
            File.WriteAllText(Path.Combine(Root, "certs", "chain.pem"), File.ReadAllText(Path.Combine(Dir, "server.pem")) + File.ReadAllText(Path.Combine(Dir, "realm.pem")));
            File.Copy(Path.Combine(Dir, "server.key"), Path.Combine(Root, "certs", "server.key"));
            RealmCa = Der("realm");

            Directory.CreateDirectory("/usr/share/.mono/new-certs/Trust");
            string trust = "/usr/share/.mono/new-certs/Trust/" + OpenSsl("x509 -subject_hash -noout -in run.pem").Trim() + ".";
            int n = 0;
            while (File.Exists(trust + n)) n++;
            trustFile = trust + n;
            File.Copy(Path.Combine(Dir, "run.pem"), trustFile);
            Environment.SetEnvironmentVariable("CLOUDFLARED_STANDIN_PFX", Path.Combine(Dir, "tls.pfx"));

            // Copied beside the tests (Directory.Build.targets).
            StandIn = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cloudflared.exe");

            login = new TlsServer(1119, Pfx("server"), delegate (Stream s) { s.Read(new byte[1], 0, 1); });
        }

        public byte[] Der(string name) { return new X509Certificate2(Path.Combine(Dir, name + ".pem")).RawData; }
        public string Pfx(string name) { return Path.Combine(Dir, name + ".pfx"); }

        string OpenSsl(string args)
        {
            ProcessStartInfo si = new ProcessStartInfo("openssl", args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = Dir };
            using (Process p = Process.Start(si))
            {
                string o = p.StandardOutput.ReadToEnd(), e = p.StandardError.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0) throw new Exception("openssl " + args + ": " + e);
                return o;
            }
        }

        void Ca(string name, string extra)
        {
            OpenSsl("req -x509 -newkey rsa:2048 -nodes -days 2 -keyout " + name + ".key -out " + name + ".pem -subj /CN=test-" + name
                + " -addext basicConstraints=critical,CA:TRUE -addext keyUsage=critical,keyCertSign,cRLSign" + extra);
        }

        // A server certificate with its CA in a PKCS#12 that Mono reads (3DES, SHA-1 MAC).
        void Leaf(string name, string ca, string names)
        {
            OpenSsl("req -newkey rsa:2048 -nodes -keyout " + name + ".key -out " + name + ".csr -subj /CN=" + name);
            File.WriteAllText(Path.Combine(Dir, name + ".ext"), "subjectAltName=" + names + "\nextendedKeyUsage=serverAuth\n");
            OpenSsl("x509 -req -days 2 -in " + name + ".csr -CA " + ca + ".pem -CAkey " + ca + ".key -CAcreateserial -out " + name + ".pem -extfile " + name + ".ext");
            OpenSsl("pkcs12 -export -out " + name + ".pfx -inkey " + name + ".key -in " + name + ".pem -certfile " + ca + ".pem -passout pass: -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1");
        }

        // The stand-in, killed, cannot take its own hosts line away.
        public static void DropHostsLines(string mark)
        {
            File.WriteAllLines("/etc/hosts", Array.FindAll(File.ReadAllLines("/etc/hosts"), x => !x.EndsWith(mark)));
        }

        public void Dispose()
        {
            login.Dispose();
            File.Delete(trustFile);
            Environment.SetEnvironmentVariable("CLOUDFLARED_STANDIN_PFX", null);
            try { Directory.Delete(Dir, true); } catch (Exception) { }
        }
    }

    // A TLS server on 127.0.0.1 that hands each connection, once its handshake is done, to serve.
    public sealed class TlsServer : IDisposable
    {
        readonly TcpListener listener;

        public TlsServer(int port, string pfx, Action<Stream> serve)
        {
            X509Certificate2 cert = new X509Certificate2(pfx, "");
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            new Thread(delegate ()
            {
                while (true)
                {
                    TcpClient c;
                    try { c = listener.AcceptTcpClient(); } catch (Exception) { return; }
                    new Thread(delegate ()
                    {
                        try
                        {
                            using (SslStream s = new SslStream(c.GetStream()))
                            {
                                s.AuthenticateAsServer(cert, false, SslProtocols.Tls12, false);
                                serve(s);
                            }
                        }
                        catch (Exception) { }
                        c.Close();
                    }) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose() { listener.Stop(); }
    }
}
