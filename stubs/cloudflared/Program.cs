// Stand-in for cloudflared, Cloudflare's tunnel program; not the real one. It plays Cloudflare's
// part on this machine for `cloudflared tunnel --url http://127.0.0.1:P`: it names a quick tunnel,
// makes <label>.trycloudflare.com resolve to 127.0.0.1 through /etc/hosts while it runs, serves
// that name on port 443 with TLS and forwards each connection to P, WebSocket upgrades included.
// The TLS certificate (for *.trycloudflare.com, from a test CA the run trusts) is the PKCS#12 file
// that CLOUDFLARED_STANDIN_PFX names.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Threading;

namespace CloudflaredStandIn
{
    static class Program
    {
        // The tag of its line in /etc/hosts (StubHosts).
        const string Tag = "cloudflared-standin";

        static int Main(string[] args)
        {
            // The keeper that each stand-in starts (below): once that stand-in has gone, even by a
            // kill, which runs no ProcessExit, it drops the stand-in's line.
            if (args.Length == 2 && args[0] == "--keeper")
            {
                while (Directory.Exists("/proc/" + args[1])) Thread.Sleep(500);
                StubHosts.Set(Tag, null);
                return 0;
            }
            int u = Array.IndexOf(args, "--url");
            Match url = Regex.Match(u >= 0 && u + 1 < args.Length ? args[u + 1] : "", @"^https?://([^:/]+):(\d+)/?$");
            if (args.Length == 0 || args[0] != "tunnel" || !url.Success)
            {
                Console.Error.WriteLine("usage: cloudflared tunnel [--no-autoupdate] --url http://127.0.0.1:PORT");
                return 2;
            }
            X509Certificate2 cert;
            try { cert = new X509Certificate2(Environment.GetEnvironmentVariable("CLOUDFLARED_STANDIN_PFX") ?? "", ""); }
            catch (Exception ex) { Log("ERR no certificate in CLOUDFLARED_STANDIN_PFX: " + ex.Message); return 1; }
            TcpListener l = new TcpListener(IPAddress.Loopback, 443);
            l.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            try { l.Start(); }
            catch (Exception ex) { Log("ERR cannot serve port 443: " + ex.Message); return 1; }

            byte[] r = new byte[5];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create()) rng.GetBytes(r);
            string label = "standin-" + BitConverter.ToString(r).Replace("-", "").ToLowerInvariant();
            Log("INF Requesting new quick Tunnel on trycloudflare.com...");
            StubHosts.Set(Tag, "127.0.0.1 " + label + ".trycloudflare.com");
            AppDomain.CurrentDomain.ProcessExit += delegate { StubHosts.Set(Tag, null); };
            Process.Start(new ProcessStartInfo(Assembly.GetEntryAssembly().Location, "--keeper " + Process.GetCurrentProcess().Id)
                { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true }).Dispose();
            new Thread(WatchParent) { IsBackground = true }.Start();
            Log("INF Your quick Tunnel has been created! Visit it at: https://" + label + ".trycloudflare.com");
            Log("INF Registered tunnel connection connIndex=0 location=this-machine protocol=tcp");

            string host = url.Groups[1].Value;
            int port = int.Parse(url.Groups[2].Value);
            while (true)
            {
                TcpClient c = l.AcceptTcpClient();
                new Thread(delegate () { Serve(c, cert, host, port); }) { IsBackground = true }.Start();
            }
        }

        static void Log(string line) { Console.Error.WriteLine(DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ") + " " + line); }

        // Ends TLS here and hands the bytes on to the origin, both ways, until one side closes.
        static void Serve(TcpClient c, X509Certificate2 cert, string host, int port)
        {
            TcpClient o = new TcpClient();
            try
            {
                SslStream s = new SslStream(c.GetStream(), false);
                s.AuthenticateAsServer(cert, false, SslProtocols.Tls12, false);
                o.Connect(host, port);
                o.NoDelay = true;
                NetworkStream os = o.GetStream();
                Thread back = new Thread(delegate () { Copy(os, s); c.Close(); o.Close(); }) { IsBackground = true };
                back.Start();
                Copy(s, os);
                back.Join();
            }
            catch (Exception) { }
            finally { c.Close(); o.Close(); }
        }

        static void Copy(Stream from, Stream to)
        {
            byte[] buf = new byte[16384];
            try
            {
                int n;
                while ((n = from.Read(buf, 0, buf.Length)) > 0) { to.Write(buf, 0, n); to.Flush(); }
            }
            catch (Exception) { }
            try { to.Close(); } catch (Exception) { }
        }

        // The launcher kills cloudflared by pid; under Mono it may miss it, so the stand-in also
        // ends when the process that started it has gone.
        static void WatchParent()
        {
            string stat = File.ReadAllText("/proc/self/stat");
            string parent = stat.Substring(stat.LastIndexOf(')') + 2).Split(' ')[1];
            while (Directory.Exists("/proc/" + parent)) Thread.Sleep(1000);
            Environment.Exit(0);
        }
    }
}
