// Shared by the stand-ins bnetserver.exe and worldserver.exe (stubs/): their conf files and their
// listening ports. A conf line is "Key = value" (quotes around the value are dropped, "#" starts a
// comment line, the last setting of a key wins).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

static class StubConf
{
    public static Dictionary<string, string> Read(string path)
    {
        var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        if (!File.Exists(path)) return d;
        foreach (string raw in File.ReadAllLines(path))
        {
            string ln = raw.Trim();
            int eq = ln.IndexOf('=');
            if (ln.StartsWith("#") || eq <= 0) continue;
            d[ln.Substring(0, eq).Trim()] = ln.Substring(eq + 1).Trim().Trim('"');
        }
        return d;
    }

    public static string Get(Dictionary<string, string> conf, string key, string fallback)
    {
        string v;
        return conf.TryGetValue(key, out v) && v != "" ? v : fallback;
    }

    /// <summary>Listens on ip:port (throws when the port is taken) and hands each connection to serve, then closes it.</summary>
    public static void Listen(Dictionary<string, string> conf, string portKey, int defaultPort, Action<TcpClient> serve)
    {
        int port;
        if (!int.TryParse(Get(conf, portKey, ""), out port)) port = defaultPort;
        var l = new TcpListener(IPAddress.Parse(Get(conf, "BindIP", "0.0.0.0")), port);
        l.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        l.Start();
        Console.WriteLine("listening on port " + port + " (" + portKey + ")");
        new Thread(() =>
        {
            while (true)
            {
                TcpClient c = l.AcceptTcpClient();
                ThreadPool.QueueUserWorkItem(_ => { try { serve(c); } catch { } finally { c.Close(); } });
            }
        }) { IsBackground = true }.Start();
    }
}
