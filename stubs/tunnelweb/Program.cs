// Stand-in for the two web hosts the launcher asks for a quick tunnel, which can't be had here:
// api.trycloudflare.com (Cloudflared.Reachable asks only that it answers on 443) and github.com
// (Cloudflared.Ensure downloads cloudflared's Windows program from its releases there). While it
// runs, /etc/hosts points both names at 127.0.0.2, a loopback address of its own, so that it does
// not clash with the cloudflared stand-in on 127.0.0.1:443. There it serves HTTPS with the PKCS#12
// file that CLOUDFLARED_STANDIN_PFX names (a certificate for *.trycloudflare.com and github.com from
// a CA the run trusts). The download is the cloudflared stand-in built beside it; any other path
// answers 404.
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

static class Program
{
    const string Tag = "tunnelweb-standin";
    const string Download = "/cloudflare/cloudflared/releases/latest/download/cloudflared-windows-amd64.exe";

    static int Main()
    {
        X509Certificate2 cert;
        byte[] program;
        TcpListener l = new TcpListener(IPAddress.Parse("127.0.0.2"), 443);
        try
        {
            cert = new X509Certificate2(Environment.GetEnvironmentVariable("CLOUDFLARED_STANDIN_PFX") ?? "", "");
            program = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cloudflared.exe"));
            l.Start();
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine("tunnelweb: " + ex.Message);
            return 1;
        }
        StubHosts.Set(Tag, "127.0.0.2 api.trycloudflare.com github.com");
        AppDomain.CurrentDomain.ProcessExit += delegate { StubHosts.Set(Tag, null); };
        Console.WriteLine("serving api.trycloudflare.com and github.com on 127.0.0.2:443");
        while (true)
        {
            TcpClient c = l.AcceptTcpClient();
            new Thread(delegate () { Serve(c, cert, program); }) { IsBackground = true }.Start();
        }
    }

    // One request: the request line and headers are read, then the answer is sent and the connection closed.
    static void Serve(TcpClient c, X509Certificate2 cert, byte[] program)
    {
        try
        {
            using (SslStream s = new SslStream(c.GetStream()))
            {
                s.AuthenticateAsServer(cert, false, SslProtocols.Tls12, false);
                StreamReader r = new StreamReader(s, Encoding.ASCII);
                string first = r.ReadLine() ?? "", l;
                while (!string.IsNullOrEmpty(l = r.ReadLine())) { }
                bool known = first == "GET " + Download + " HTTP/1.1";
                byte[] body = known ? program : new byte[0];
                byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + (known ? "200 OK" : "404 Not Found")
                    + "\r\nContent-Type: application/octet-stream\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                s.Write(head, 0, head.Length);
                s.Write(body, 0, body.Length);
            }
        }
        catch (Exception) { }
        c.Close();
    }
}
