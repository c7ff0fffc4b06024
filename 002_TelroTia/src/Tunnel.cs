/*
 * Lets a friend reach this PC's game ports through a Cloudflare quick tunnel. On the host, a
 * TunnelBridge listens on a loopback port that cloudflared serves, and TunnelState records process
 * ids, token, public label, readiness and error in a key=value file that the launcher and the host
 * process both read. A stop file asks the host to end. On the joining side, TunnelEndpoint opens
 * TLS to the label's trycloudflare.com name, then either pings for the ports that answer or
 * upgrades to a WebSocket wrapped in WsStream. Both ends carry the shared token in the request
 * path and agree on the handshake hash from TunnelBridge.Accept.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace TelroTia
{
    // The tunnel host's state, kept in config\ so the launcher and the --tunnel-host process
    // both read it.
    public class TunnelState
    {
        /// <summary>
        /// Process id of the tunnel host, while CfPid holds that of its cloudflared. Zero means
        /// none, which Alive treats as not running.
        /// </summary>
        public int Pid;
        public int CfPid;
        public string Token = "";
        public string Label = "";
        public bool Ready;
        public string Error = "";

        static string StateFile(string root) { return Path.Combine(Path.Combine(root, "config"), "tunnel.txt"); }

        // The file whose presence asks the host to stop.
        public static string StopFile(string root) { return Path.Combine(Path.Combine(root, "config"), "tunnel.stop"); }

        public void Save(string root)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(StateFile(root)));
            // Newlines in Error are folded to spaces so the message stays on its single error=
            // line and Load reads it back whole. The file is UTF-8 without a byte order mark.
            File.WriteAllLines(StateFile(root), new string[] {
                "pid=" + Pid, "cfpid=" + CfPid, "token=" + Token, "label=" + Label,
                "ready=" + (Ready ? "1" : "0"), "error=" + Regex.Replace(Error ?? "", @"[\r\n]+", " ") }, new UTF8Encoding(false));
        }

        // Null when no host has written its state.
        public static TunnelState Load(string root)
        {
            // Any read error is reported as null, the same as a missing file.
            try
            {
                if (!File.Exists(StateFile(root))) return null;
                TunnelState st = new TunnelState();
                foreach (string line in File.ReadAllLines(StateFile(root), Encoding.UTF8))
                {
                    int i = line.IndexOf('=');
                    // Lines with no '=' or with an empty key are skipped and unknown keys are
                    // ignored. A number that fails to parse leaves its field at 0.
                    if (i < 1) continue;
                    // Only the first '=' splits the line, so "token=a=b" gives the value "a=b".
                    string k = line.Substring(0, i), v = line.Substring(i + 1);
                    if (k == "pid") int.TryParse(v, out st.Pid);
                    else if (k == "cfpid") int.TryParse(v, out st.CfPid);
                    else if (k == "token") st.Token = v;
                    else if (k == "label") st.Label = v;
                    else if (k == "ready") st.Ready = v == "1";
                    else if (k == "error") st.Error = v;
                }
                return st;
            }
            catch (Exception) { return null; }
        }

        public static void Remove(string root)
        {
            try { File.Delete(StateFile(root)); } catch (Exception) { }
        }

        // True while pid runs from that program file. Its main module's file is compared, not the
        // process name: under Mono a process names itself after its program, but another Mono
        // process is named after the runtime, whose file is the main module of both.
        public static bool Alive(int pid, string program)
        {
            if (pid <= 0) return false;
            try
            {
                // A process that is gone, or whose module cannot be read, throws, and that reads
                // as not alive.
                using (Process p = Process.GetProcessById(pid))
                    return !p.HasExited && string.Equals(p.MainModule.FileName, program, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception) { return false; }
        }
    }

    // The local end that cloudflared's --url serves, on 127.0.0.1. Each request names the token:
    // GET /<token>/ping answers which game ports answer on this PC, and a WebSocket to
    // /<token>/<port> is piped to that game port here. Anything else is refused.
    public class TunnelBridge
    {
        /// <summary>
        /// These are the only ports a WebSocket may be piped to, and the ping reports them in this
        /// order.
        /// </summary>
        public static readonly int[] Ports = { 1119, 8081, 8085 };
        /// <summary>
        /// The fixed GUID that the WebSocket handshake appends to the client's key before hashing.
        /// </summary>
        const string WsGuid = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";

        readonly string token;
        TcpListener listener;
        public int Port;

        public TunnelBridge(string token) { this.token = token; }

        // 20 lowercase hex characters, as a join code carries them.
        public static string NewToken()
        {
            // Drawn from a cryptographic generator. A request whose path lacks this token is
            // answered 403.
            byte[] b = new byte[10];
            using (RandomNumberGenerator r = RandomNumberGenerator.Create()) r.GetBytes(b);
            return JoinCode.Hex(b).ToLowerInvariant();
        }

        public void Start()
        {
            // Port 0 lets the system choose a free loopback port, which is read back into Port
            // after the listener starts.
            listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            TcpListener l = listener;
            new Thread(delegate ()
            {
                while (true)
                {
                    TcpClient c;
                    // Throws once Stop closes the listener, which ends the loop.
                    try { c = l.AcceptTcpClient(); }
                    catch (Exception) { break; }
                    // Each connection gets its own background thread, so a long-lived pipe never
                    // holds up later accepts. Background threads do not keep the process running.
                    new Thread(delegate () { Serve(c); }) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            try { if (listener != null) listener.Stop(); } catch (Exception) { }
        }

        void Serve(TcpClient c)
        {
            try
            {
                NetworkStream s = c.GetStream();
                // 15 seconds to send the request head. The limit is lifted once the socket becomes
                // a pipe.
                s.ReadTimeout = 15000;
                string head = ReadHead(s);
                // Only the request line is used: "GET /tok/ping HTTP/1.1" yields the path
                // "/tok/ping".
                string[] first = head.Split(new char[] { '\r', '\n' }, 2)[0].Split(' ');
                string[] path = first.Length > 1 ? first[1].Split('/') : new string[0];
                // "/tok/1119" splits into "", "tok" and "1119", so exactly three parts means one
                // segment after the token. An extra segment or a trailing slash gives more parts
                // and a 403.
                if (path.Length != 3 || path[1] != token) { Answer(s, "403 Forbidden", ""); return; }
                if (path[2] == "ping")
                {
                    StringBuilder sb = new StringBuilder();
                    // The body reads like "1119=1\n8081=0\n8085=1\n", with 1 where NetInfo.Answers
                    // reported the port open.
                    foreach (int p in Ports) sb.Append(p + "=" + (NetInfo.Answers("127.0.0.1", p, 1500) ? "1" : "0") + "\n");
                    Answer(s, "200 OK", sb.ToString());
                    return;
                }
                int port;
                // Any other number, or a segment that is not a number (such as "ping?x"), gets
                // 404.
                if (!int.TryParse(path[2], out port) || Array.IndexOf(Ports, port) < 0) { Answer(s, "404 Not Found", ""); return; }
                Match key = Regex.Match(head, @"(?im)^Sec-WebSocket-Key:\s*(\S+)");
                // Without a key there is no accept hash to answer with, so the upgrade is refused.
                if (!key.Success) { Answer(s, "400 Bad Request", ""); return; }
                TcpClient game = new TcpClient();
                // The game port is connected before 101 is sent. A closed port therefore gives the
                // client a 502 rather than a WebSocket that dies at once.
                try { game.Connect(IPAddress.Loopback, port); }
                catch (Exception) { game.Close(); Answer(s, "502 Bad Gateway", ""); return; }
                game.NoDelay = true;
                byte[] ok = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\n"
                    + "Sec-WebSocket-Accept: " + Accept(key.Groups[1].Value) + "\r\n\r\n");
                s.Write(ok, 0, ok.Length);
                // From here on the connection stays open for as long as the game traffic flows.
                s.ReadTimeout = Timeout.Infinite;
                // The bridge is the server end, so its frames go out unmasked. Pipe.Both returns
                // once either side ends, and the finally then closes the client socket.
                using (game) Pipe.Both(new WsStream(s, false), game.GetStream());
            }
            catch (Exception) { }
            finally { c.Close(); }
        }

        static void Answer(Stream s, string status, string body)
        {
            byte[] b = Encoding.UTF8.GetBytes(body);
            // Connection: close tells the client that nothing follows on this socket. Serve's
            // finally closes it right after.
            byte[] h = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: text/plain\r\nContent-Length: " + b.Length + "\r\nConnection: close\r\n\r\n");
            s.Write(h, 0, h.Length);
            s.Write(b, 0, b.Length);
        }

        internal static string Accept(string key)
        {
            // SHA-1 of the key joined to the GUID, Base64 encoded. The bridge sends it in its 101
            // answer, and TunnelEndpoint.Connect recomputes it to check that answer.
            using (SHA1 sha = SHA1.Create()) return Convert.ToBase64String(sha.ComputeHash(Encoding.ASCII.GetBytes(key + WsGuid)));
        }

        // The request or response head, read a byte at a time so nothing after it is taken.
        internal static string ReadHead(Stream s)
        {
            StringBuilder sb = new StringBuilder();
            // At most 16384 characters are read. A longer head throws.
            while (sb.Length < 16384)
            {
                int b = s.ReadByte();
                if (b < 0) throw new IOException("connection closed");
                // Each byte is cast to one char, which keeps an ASCII head as it is.
                sb.Append((char)b);
                // A head ends in \r\n\r\n, and the last three characters \n\r\n are what is
                // checked. WebSocket frames that follow stay unread in the stream.
                if (b == '\n' && sb.Length >= 4 && sb[sb.Length - 2] == '\r' && sb[sb.Length - 3] == '\n') return sb.ToString();
            }
            throw new IOException("head too long");
        }
    }

    // A tunnel's public name, as friends reach it through Cloudflare.
    public class TunnelEndpoint
    {
        public string Host;
        public int Port;

        public static TunnelEndpoint ForLabel(string label)
        {
            TunnelEndpoint e = new TunnelEndpoint();
            // A label such as "abc-def" becomes "abc-def.trycloudflare.com" on HTTPS port 443.
            e.Host = label + ".trycloudflare.com";
            e.Port = 443;
            return e;
        }

        // One DNS label of the kind a quick tunnel gets: lowercase letters, digits and inner hyphens.
        public static bool ValidLabel(string label)
        {
            // Up to 63 characters that start and end with a letter or digit. "a-1" passes, while
            // "-a", "a-" and "A" fail.
            return label != null && Regex.IsMatch(label, "^[a-z0-9]([a-z0-9-]{0,61}[a-z0-9])?$");
        }

        // TLS to the tunnel with the usual certificate checks, then the request head.
        SslStream Open(string path, string extra, int ms)
        {
            TcpClient c = new TcpClient();
            try
            {
                // The wait caps the connect at ms. On timeout, or on any later failure, the catch
                // closes the client before the error goes on.
                IAsyncResult ar = c.BeginConnect(Host, Port, null, null);
                if (!ar.AsyncWaitHandle.WaitOne(ms)) throw new TimeoutException(Host + " did not answer");
                c.EndConnect(ar);
                c.NoDelay = true;
                SslStream s = new SslStream(c.GetStream(), false);
                s.ReadTimeout = ms;
                s.WriteTimeout = ms;
                // The certificate is checked against Host, with TLS 1.2 only and no revocation
                // check.
                s.AuthenticateAsClient(Host, null, SslProtocols.Tls12, false);
                // Each line in extra must end in \r\n. The final \r\n closes the head.
                byte[] h = Encoding.ASCII.GetBytes("GET " + path + " HTTP/1.1\r\nHost: " + Host + "\r\nUser-Agent: wow-forever-launcher\r\n" + extra + "\r\n");
                s.Write(h, 0, h.Length);
                s.Flush();
                return s;
            }
            catch (Exception) { c.Close(); throw; }
        }

        static string Status(string head)
        {
            // The status code is the second word of the status line: "HTTP/1.1 101 Switching
            // Protocols" gives "101".
            string[] f = head.Split(new char[] { '\r', '\n' }, 2)[0].Split(' ');
            return f.Length > 1 ? f[1] : "";
        }

        // A WebSocket through the tunnel to one game port of the host's PC.
        public WsStream Connect(string token, int port, int ms)
        {
            // 16 random bytes, Base64 encoded, make the key that the bridge must hash back.
            byte[] k = new byte[16];
            using (RandomNumberGenerator r = RandomNumberGenerator.Create()) r.GetBytes(k);
            string key = Convert.ToBase64String(k);
            SslStream s = Open("/" + token + "/" + port, "Upgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Key: " + key
                + "\r\nSec-WebSocket-Version: 13\r\n", ms);
            // On any failure from here the TLS stream is disposed before the error is passed on.
            try
            {
                string head = TunnelBridge.ReadHead(s);
                if (Status(head) != "101") throw new IOException(Host + " refused port " + port + " (" + Status(head) + ")");
                // The accept header must match this key's own hash, so an answer made for another
                // key is rejected.
                if (!Regex.IsMatch(head, @"(?im)^Sec-WebSocket-Accept:\s*" + Regex.Escape(TunnelBridge.Accept(key)) + @"\s*$"))
                    throw new IOException(Host + " gave a wrong WebSocket answer");
                // The limits set in Open cover only the handshake. The returned stream then waits
                // as long as needed for data.
                s.ReadTimeout = Timeout.Infinite;
                s.WriteTimeout = Timeout.Infinite;
                // true because frames from this client end must be masked.
                return new WsStream(s, true);
            }
            catch (Exception) { s.Dispose(); throw; }
        }

        // Which game ports answer on the host's PC, and the round trip in ms.
        public Dictionary<int, bool> Ping(string token, int ms, out int roundTrip)
        {
            Stopwatch sw = Stopwatch.StartNew();
            using (SslStream s = Open("/" + token + "/ping", "Connection: close\r\n", ms))
            {
                string head = TunnelBridge.ReadHead(s);
                // Measured from before the connect to the end of the response head. It therefore
                // includes the TCP and TLS setup and the bridge's own port probes.
                roundTrip = (int)sw.ElapsedMilliseconds;
                if (Status(head) != "200") throw new IOException(Host + " refused the ping (" + Status(head) + ")");
                Match len = Regex.Match(head, @"(?im)^Content-Length:\s*(\d+)");
                // A missing Content-Length reads as an empty body, which gives an empty result.
                byte[] body = new byte[len.Success ? int.Parse(len.Groups[1].Value) : 0];
                // Reads until the body is full. A connection that closes before then throws.
                for (int got = 0, n; got < body.Length; got += n)
                    if ((n = s.Read(body, got, body.Length - got)) <= 0) throw new IOException(Host + " cut the ping short");
                Dictionary<int, bool> r = new Dictionary<int, bool>();
                foreach (Match m in Regex.Matches(Encoding.ASCII.GetString(body), @"(\d+)=([01])"))
                    r[int.Parse(m.Groups[1].Value)] = m.Groups[2].Value == "1";
                return r;
            }
        }
    }

    // The tunnel program, cloudflared, kept in the package and downloaded once.
    public static class Cloudflared
    {
        /// <summary>
        /// Always the latest release of the Windows amd64 build.
        /// </summary>
        const string Url = "https://github.com/cloudflare/cloudflared/releases/latest/download/cloudflared-windows-amd64.exe";

        public static string Dir(string root) { return Path.Combine(root, "cloudflared"); }
        public static string Exe(string root) { return Path.Combine(Dir(root), "cloudflared.exe"); }
        public static bool Ready(string root) { return File.Exists(Exe(root)); }

        // Quick tunnels are asked for at api.trycloudflare.com; where that is blocked none opens.
        public static bool Reachable() { return NetInfo.Answers("api.trycloudflare.com", 443, 8000); }

        // Downloads the Windows program, reporting percent done.
        public static void Ensure(string root, Action<int> percent)
        {
            // The download goes to a .part file, and only a finished download is moved to the
            // program path.
            string part = Exe(root) + ".part";
            try
            {
                Directory.CreateDirectory(Dir(root));
                // This is a process-wide setting and also applies to later web requests.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                HttpWebRequest rq = (HttpWebRequest)WebRequest.Create(Url);
                rq.UserAgent = "wow-forever-launcher";
                rq.Timeout = 30000;
                using (WebResponse rp = rq.GetResponse())
                using (Stream src = rp.GetResponseStream())
                using (FileStream dst = File.Create(part))
                {
                    long total = rp.ContentLength, done = 0;
                    byte[] buf = new byte[65536];
                    int n, shown = -1;
                    while ((n = src.Read(buf, 0, buf.Length)) > 0)
                    {
                        dst.Write(buf, 0, n);
                        done += n;
                        // With no Content-Length (total is -1) the percent stays 0. Otherwise
                        // 3276800 of 32768000 bytes gives 10.
                        int pc = total > 0 ? (int)(done * 100 / total) : 0;
                        // The callback fires only when the whole percent changes.
                        if (pc != shown) { shown = pc; percent(pc); }
                    }
                    // A known length that was not reached means the stream ended early.
                    if (total > 0 && done != total) throw new IOException("the download broke off");
                }
                // File.Delete does nothing when the program is absent. File.Move would throw if
                // the target still existed.
                File.Delete(Exe(root));
                File.Move(part, Exe(root));
            }
            catch (Exception ex)
            {
                // The .part file is removed, and the cause is passed on inside a localized
                // message.
                try { File.Delete(part); } catch (Exception) { }
                throw new Exception(Lang.T("tunnel.err.download", ex.Message));
            }
        }
    }
}
