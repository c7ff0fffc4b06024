using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Xunit;

namespace TelroTia.Tests
{
    // These tests share the game ports (1119 and 443) and the machine's trust store.
    [CollectionDefinition("tunnel")]
    public class TunnelCollection : ICollectionFixture<TunnelFixture> { }

    // The run's setup for the tunnel and certificate tests, made with the openssl CLI: a test CA
    // that Mono's TLS trusts (it reads /usr/share/.mono/new-certs/Trust), the certificate of the
    // cloudflared and tunnelweb stand-ins from it (CLOUDFLARED_STANDIN_PFX), a package root whose
    // certs\ hold a realm CA limited to actual.battle.net, and the game's servers of that root: the
    // bnetserver stand-in on 1119 serving the realm's chain (and 8081), the worldserver one on 8085.
    public class TunnelFixture : IDisposable
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "telrotia-" + Guid.NewGuid().ToString("N"));
        public readonly string Root;
        public readonly string StandIn;
        public readonly byte[] RealmCa;
        readonly string trustFile;
        readonly Process login, world;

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

            string server = Path.Combine(Root, "server"), bin = AppDomain.CurrentDomain.BaseDirectory;
            Directory.CreateDirectory(server);
            foreach (string f in new[] { "bnetserver.exe", "BouncyCastle.Cryptography.dll", "worldserver.exe" })
                File.Copy(Path.Combine(bin, f), Path.Combine(server, f));
            File.WriteAllText(Path.Combine(server, "bnetserver.conf"),
                "BindIP = \"127.0.0.1\"\nCertificatesFile = \"../certs/chain.pem\"\nPrivateKeyFile = \"../certs/server.key\"\n");
            File.WriteAllText(Path.Combine(server, "worldserver.conf"), "BindIP = \"127.0.0.1\"\n");
            login = Server(server, "bnetserver.exe");
            world = Server(server, "worldserver.exe");
            for (int i = 0; i < 120 && !(NetInfo.Answers("127.0.0.1", 1119, 500) && NetInfo.Answers("127.0.0.1", 8085, 500)); i++) Thread.Sleep(250);
        }

        // A stand-in started in the server folder, its console input kept open.
        static Process Server(string dir, string exe)
        {
            return Process.Start(new ProcessStartInfo("mono", exe) { UseShellExecute = false, RedirectStandardInput = true, WorkingDirectory = dir });
        }

        public byte[] Der(string name) { return new X509Certificate2(Path.Combine(Dir, name + ".pem")).RawData; }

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

        // tunnelweb, killed, cannot take its own hosts line away.
        public static void DropHostsLines(string mark)
        {
            File.WriteAllLines("/etc/hosts", Array.FindAll(File.ReadAllLines("/etc/hosts"), x => !x.EndsWith(mark)));
        }

        public void Dispose()
        {
            foreach (Process p in new[] { login, world }) { p.Kill(); p.WaitForExit(); }
            File.Delete(trustFile);
            Environment.SetEnvironmentVariable("CLOUDFLARED_STANDIN_PFX", null);
            try { Directory.Delete(Dir, true); } catch (Exception) { }
        }
    }
}
