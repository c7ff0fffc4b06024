/*
 * Keeps a cloudflared quick tunnel running behind a local bridge, forwards loopback game ports to
 * a friend's tunnel, lets the user manage accepted untested builds, dispatches the program's
 * helper modes at startup, and edits the hosts file. The tunnel host runs as a separate copy of
 * this program and talks to its launcher only through the saved TunnelState and a stop file. Start
 * relaunches the program with --tunnel-host. WaitReady polls the saved state until a label and a
 * registered connection appear. Stop writes the stop file, waits, and then kills whatever is still
 * running. Main handles elevated and helper arguments before any window setup, so those runs
 * return an exit code without opening a window.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace TelroTia
{
    // Runs cloudflared behind a local bridge and restarts it when it ends,
    // until the stop file appears. Requests carry the token so only friends get through.
    public static class TunnelHost
    {
        /// <summary>
        /// Returns 1 only when the bridge cannot start, after saving that error, and 0 once the
        /// loop ends. The loop ends on the stop file, after too many restarts, or when cloudflared
        /// cannot be launched at all.
        /// </summary>
        public static int Run(string root)
        {
            string stopFile = TunnelState.StopFile(root);
            // A stop file left from an earlier run would end the loop below at once, so it is
            // cleared first.
            try { File.Delete(stopFile); } catch (Exception) { }

            TunnelState st = new TunnelState();
            st.Pid = Process.GetCurrentProcess().Id;
            // The bridge gets the same token the saved state carries, so whoever reads the state
            // can build requests for this bridge.
            st.Token = TunnelBridge.NewToken();

            TunnelBridge bridge = new TunnelBridge(st.Token);
            try { bridge.Start(); }
            catch (Exception ex) { st.Error = ex.Message; st.Save(root); return 1; }
            // The state is saved before cloudflared starts, so pollers see a live Pid with Ready
            // false and no Label yet.
            st.Save(root);

            // failures counts launches inside the current 10-minute window. Launches happen with
            // failures at 0, 1, 2, 3 and 4, so that is five launches including the first one. When
            // it reaches 5, the host gives up.
            int failures = 0;
            DateTime window = DateTime.UtcNow;
            Process cf = null;
            try
            {
                while (!File.Exists(stopFile))
                {
                    if (cf == null || cf.HasExited)
                    {
                        if (cf != null)
                        {
                            // The lock is needed because OnLine runs on output-reader threads and
                            // writes to the same object. Label and Ready are cleared because the
                            // next cloudflared reports a new hostname.
                            lock (st) { st.Ready = false; st.Label = ""; st.Error = "cloudflared ended (" + cf.ExitCode + ")"; st.Save(root); }
                            cf.Dispose(); cf = null;
                        }
                        // The window restarts only when more than 10 minutes have passed since its
                        // last reset. For example, five crashes within 3 minutes hit the limit,
                        // while crashes 11 minutes apart keep resetting the count.
                        if (DateTime.UtcNow - window > TimeSpan.FromMinutes(10)) { failures = 0; window = DateTime.UtcNow; }
                        if (failures >= 5)
                        {
                            // break leaves the loop while Error is set, so the finally block keeps
                            // the state for WaitReady to read.
                            lock (st) { st.Error = Lang.T("tunnel.err.gaveup"); st.Save(root); break; }
                        }
                        // Every launch after the first waits 5 s, so a crashing cloudflared cannot
                        // respawn in a tight loop.
                        if (failures++ > 0) Thread.Sleep(5000);
                        cf = StartCloudflared(root, bridge.Port, st);
                        // A null result means Process.Start threw and the error is already saved.
                        // Retrying would fail the same way, so the loop ends.
                        if (cf == null) break;
                    }
                    Thread.Sleep(500);
                }
            }
            finally
            {
                // This runs on every exit path, including exceptions, so the bridge and a
                // still-running cloudflared never outlive the host.
                bridge.Stop();
                if (cf != null)
                {
                    try { if (!cf.HasExited) cf.Kill(); }
                    catch (Exception) { }
                }
                // A saved error stays for WaitReady to read; it stops the host and clears the state.
                if (st.Error.Length == 0) TunnelState.Remove(root);
                try { File.Delete(stopFile); } catch (Exception) { }
            }
            return 0;
        }

        /// <summary>
        /// Points a quick tunnel at the bridge's loopback port. Both output streams are redirected
        /// so that OnLine can read the assigned hostname and connection events. CfPid is saved so
        /// that Stop can kill cloudflared even if the host is gone. Error is cleared on a
        /// successful launch, so an earlier "ended" message does not linger.
        /// </summary>
        static Process StartCloudflared(string root, int port, TunnelState st)
        {
            ProcessStartInfo si = new ProcessStartInfo(Cloudflared.Exe(root),
                "tunnel --no-autoupdate --url http://127.0.0.1:" + port);
            si.UseShellExecute = false;
            si.CreateNoWindow = true;
            si.RedirectStandardError = true;
            si.RedirectStandardOutput = true;
            si.WorkingDirectory = Cloudflared.Dir(root);
            Process p;
            try { p = Process.Start(si); }
            catch (Exception ex) { lock (st) { st.Error = ex.Message; st.Save(root); } return null; }
            lock (st) { st.CfPid = p.Id; st.Error = ""; st.Save(root); }
            // Both streams share one handler. The handlers are attached before BeginErrorReadLine
            // and BeginOutputReadLine start reading, so no line arrives without a handler.
            DataReceivedEventHandler h = delegate (object s, DataReceivedEventArgs e) { OnLine(root, st, e.Data); };
            p.ErrorDataReceived += h;
            p.OutputDataReceived += h;
            p.BeginErrorReadLine();
            p.BeginOutputReadLine();
            return p;
        }

        static void OnLine(string root, TunnelState st, string l)
        {
            // A null line marks the end of that stream.
            if (l == null) return;
            lock (st)
            {
                Match m = Regex.Match(l, @"https://([a-z0-9-]+)\.trycloudflare\.com");
                if (m.Success && TunnelEndpoint.ValidLabel(m.Groups[1].Value)
                    && m.Groups[1].Value != st.Label)
                {
                    st.Label = m.Groups[1].Value;
                    st.Ready = false;
                    st.Save(root);
                }
                else if (l.Contains("Registered tunnel connection") && st.Label.Length > 0 && !st.Ready)
                {
                    st.Ready = true;
                    st.Save(root);
                }
            }
        }

        /// <summary>
        /// Any earlier host is stopped first, so only one host owns the state file. The new copy is
        /// started hidden and not waited on; disposing the handle leaves the child running. Callers
        /// follow this with WaitReady.
        /// </summary>
        public static void Start(string root)
        {
            Stop(root);
            ProcessStartInfo si = new ProcessStartInfo(Application.ExecutablePath, "--tunnel-host");
            si.UseShellExecute = false;
            si.CreateNoWindow = true;
            Process.Start(si).Dispose();
        }

        /// <summary>
        /// Polls every 250 ms for seconds × 4 rounds, so 30 seconds gives 120 polls. On timeout it
        /// stops the host, which also removes the state, and throws the saved error or a generic
        /// message.
        /// </summary>
        public static TunnelState WaitReady(string root, int seconds)
        {
            for (int i = 0; i < seconds * 4; i++)
            {
                Thread.Sleep(250);
                TunnelState st = TunnelState.Load(root);
                if (st != null && st.Ready && st.Label.Length > 0) return st;
                // Host never wrote its state: give up.
                if (st == null && i > 20) break;
            }
            // The state is read once more so the saved error, if any, becomes the exception text.
            TunnelState dead = TunnelState.Load(root);
            string why = dead != null && dead.Error.Length > 0 ? dead.Error : Lang.T("tunnel.err.noname");
            Stop(root);
            throw new Exception(why);
        }

        /// <summary>
        /// With no saved state there is nothing to signal, so only leftover files are removed.
        /// Otherwise it writes the stop file, waits for the host's loop to notice it (that loop
        /// checks every 500 ms), then kills the host and cloudflared if they still run. Last, it
        /// deletes the state and the stop file.
        /// </summary>
        public static void Stop(string root)
        {
            TunnelState st = TunnelState.Load(root);
            if (st == null) { TunnelState.Remove(root); return; }
            try { File.WriteAllText(TunnelState.StopFile(root), "stop"); }
            catch (Exception) { }
            // Stop waits up to 40 × 250 ms = 10 s for the host to see the stop file. A pid only
            // counts as the host while it runs from this process's program file.
            string program = Process.GetCurrentProcess().MainModule.FileName;
            for (int i = 0; i < 40 && TunnelState.Alive(st.Pid, program); i++)
                Thread.Sleep(250);
            // A CfPid of 0, which means cloudflared was never started, is skipped by the check
            // below.
            foreach (int pid in new int[] { st.Pid, st.CfPid })
            {
                if (pid <= 0) continue;
                try
                {
                    using (Process p = Process.GetProcessById(pid))
                    {
                        if (p.HasExited) continue;
                        // Each is killed only while its pid still runs its program (the host this
                        // process's file, cloudflared its own name), since a pid may have been reused.
                        if (pid == st.Pid ? TunnelState.Alive(pid, program) : p.ProcessName.StartsWith("cloudflared")) p.Kill();
                    }
                }
                catch (Exception) { }
            }
            // The state is removed even when it holds an error, because WaitReady reads that error
            // before calling Stop.
            TunnelState.Remove(root);
            try { File.Delete(TunnelState.StopFile(root)); } catch (Exception) { }
        }
    }

    // Forwards the game ports to a friend's shared tunnel.
    public static class TunnelJoin
    {
        /// <summary>
        /// Guards listeners, runningFor, ep and token. Start, Stop and every accept read them from
        /// different threads.
        /// </summary>
        static readonly object gate = new object();
        static List<TcpListener> listeners = new List<TcpListener>();
        /// <summary>
        /// Holds the key of the active forward, or null when nothing is listening.
        /// </summary>
        static string runningFor = null;
        // The endpoint and invite token read by each new connection.
        static TunnelEndpoint ep;
        static string token;
        /// <summary>
        /// Lets callers skip restarting a forward that already serves this endpoint and token.
        /// </summary>
        public static bool RunningFor(string key) { lock (gate) return runningFor == key; }

        /// <summary>
        /// The key is host:port/token, so repeating the same call changes nothing. Otherwise the
        /// old listeners are stopped and every port in TunnelBridge.Ports is bound on loopback.
        /// This is all or nothing: if any bind fails, the ports already bound are released and the
        /// exception is rethrown, which leaves nothing running.
        /// </summary>
        public static void Start(TunnelEndpoint endpoint, string tok)
        {
            string key = endpoint.Host + ":" + endpoint.Port + "/" + tok;
            lock (gate)
            {
                if (runningFor == key) return;
                StopLocked();
                List<TcpListener> made = new List<TcpListener>();
                try
                {
                    foreach (int port in TunnelBridge.Ports)
                    {
                        TcpListener l = new TcpListener(IPAddress.Loopback, port);
                        // Exclusive on purpose: with both flags true, .NET sets
                        // SO_REUSEADDR, and a stale process quitting could close
                        // a port out from under a running tunnel.
                        l.ExclusiveAddressUse = true;
                        try { l.Start(); }
                        catch (SocketException sx) { throw new PortBusyException(port, sx.SocketErrorCode == SocketError.AccessDenied); }
                        made.Add(l);
                    }
                }
                catch (Exception)
                {
                    foreach (TcpListener l in made) { try { l.Stop(); } catch (Exception) { } }
                    throw;
                }
                // The shared fields change only after every port bound, so a failed Start never
                // leaves a half-set key.
                listeners = made;
                runningFor = key;
                ep = endpoint;
                token = tok;
                foreach (TcpListener l in made)
                {
                    // C# gives each foreach iteration a fresh l, so each thread serves its own
                    // listener.
                    new Thread(delegate () { AcceptLoop(l); }) { IsBackground = true }.Start();
                }
            }
        }

        public static void Stop()
        {
            lock (gate) StopLocked();
        }

        /// <summary>
        /// Must be called with gate held. Stopping a listener makes its AcceptTcpClient throw,
        /// which ends that AcceptLoop. Connections already accepted keep running on their own
        /// threads.
        /// </summary>
        static void StopLocked()
        {
            foreach (TcpListener l in listeners)
            {
                try { l.Stop(); } catch (Exception) { }
            }
            listeners = new List<TcpListener>();
            runningFor = null;
        }

        /// <summary>
        /// The local port number is passed to Connect along with the token. The endpoint and token
        /// are read under gate at each accept, so a connection uses whatever the latest Start set.
        /// </summary>
        static void AcceptLoop(TcpListener l)
        {
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            while (true)
            {
                TcpClient c;
                try { c = l.AcceptTcpClient(); }
                catch (Exception) { break; }
                TunnelEndpoint dest;
                string tok;
                lock (gate) { dest = ep; tok = token; }
                new Thread(delegate ()
                {
                    // A dead tunnel would otherwise leave this thread and its
                    // socket around forever for every client that tried.
                    try
                    {
                        try
                        {
                            c.NoDelay = true;
                            // Pipe.Both runs on this thread; when it returns or throws, the
                            // websocket is disposed and the finally block closes the client.
                            using (WsStream w = dest.Connect(tok, port, 10000))
                                Pipe.Both(c.GetStream(), w);
                        }
                        catch (Exception) { }
                    }
                    finally { c.Close(); }
                })
                { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Holds the cached probe result for one host and token. At is when the last probe
        /// finished, Ports is its result (null if it failed or none finished), Asking marks a
        /// queued probe, and Ms is Ping's number, or -1 when the probe failed.
        /// </summary>
        sealed class Probe { public DateTime At = DateTime.MinValue; public Dictionary<int, bool> Ports; public bool Asking; public int Ms = -1; }
        static readonly Dictionary<string, Probe> probes = new Dictionary<string, Probe>();

        /// <summary>
        /// Returns at once with whatever is cached, so the first call gives null and -1. It queues
        /// a Ping only when none is running and the last one finished more than 5 s ago. For
        /// example, calls made during an 8 s probe keep returning the older result.
        /// </summary>
        public static Dictionary<int, bool> Status(TunnelEndpoint e, string tok, out int ms)
        {
            string key = e.Host + "/" + tok;
            Probe pr;
            lock (probes)
            {
                if (!probes.TryGetValue(key, out pr)) { pr = new Probe(); probes[key] = pr; }
                // Never blocks the drawing thread: one probe at a time.
                if (!pr.Asking && DateTime.UtcNow - pr.At > TimeSpan.FromSeconds(5))
                {
                    pr.Asking = true;
                    Probe me = pr;
                    ThreadPool.QueueUserWorkItem(delegate
                    {
                        int m = -1;
                        Dictionary<int, bool> r = null;
                        try { r = e.Ping(tok, 8000, out m); }
                        catch (Exception) { }
                        // At is set when the probe finishes, so the 5 s gap counts from
                        // completion, and a failed probe clears both Ports and Ms.
                        lock (probes) { me.Ms = r != null ? m : -1; me.Ports = r; me.At = DateTime.UtcNow; me.Asking = false; }
                    });
                }
                ms = pr.Ms; return pr.Ports;
            }
        }
    }

    // Phrased for whoever is trying to fix it: which port is busy and, when
    // known, who holds it.
    public class PortBusyException : Exception
    {
        public readonly int Port;
        public readonly bool Reserved;
        /// <summary>
        /// The message is built before the fields are set, because the base constructor needs it.
        /// </summary>
        public PortBusyException(int port, bool reserved) : base(Text(port, reserved)) { Port = port; Reserved = reserved; }

        static string Text(int port, bool reserved)
        {
            if (reserved) return Lang.T("tunnel.err.portreserved", new object[] { port });
            // Returns null when no owner is found, and the message then just says the port is
            // busy.
            string who = PortOwner.Name(port);
            return who == null ? Lang.T("tunnel.err.port", new object[] { port }) : Lang.T("tunnel.err.portby", new object[] { port, who });
        }
    }

    public static class PortOwner
    {
        // Who holds the port, so the error can name it instead of just
        // saying "in use". Only TCP: that is all these ports are.
        public static string Name(int port)
        {
            try
            {
                ProcessStartInfo si = new ProcessStartInfo("netstat.exe", "-ano -p TCP");
                si.UseShellExecute = false;
                si.RedirectStandardOutput = true;
                si.CreateNoWindow = true;
                string outp;
                using (Process p = Process.Start(si))
                {
                    // The output is read to the end before waiting, so a full pipe cannot block
                    // netstat.
                    outp = p.StandardOutput.ReadToEnd();
                    p.WaitForExit(5000);
                }
                Match m = Regex.Match(outp, @"^\s*TCP\s+\S+:" + port + @"\s+(?:0\.0\.0\.0|\[::\]):0\s+\S+\s+(\d+)\s*$", RegexOptions.Multiline);
                if (!m.Success) return null;
                int pid = int.Parse(m.Groups[1].Value);
                // Pid 4 is the Windows System process, which owns kernel-held ports and has no
                // useful process name.
                if (pid == 4) return "Windows (System)";
                using (Process p = Process.GetProcessById(pid)) return p.ProcessName + ".exe";
            }
            catch (Exception) { return null; }
        }
    }

    // The untested-build question, asked outside the wizard too: lists the
    // builds accepted on this machine and lets them be added or removed.
    public class UntestedForm : FriendFrame
    {
        /// <summary>
        /// configDir is root\config and holds the untested-build list that Setup reads and writes.
        /// </summary>
        readonly string root;
        readonly string configDir;
        /// <summary>
        /// Set after any add or remove, for the caller to check once the form closes.
        /// </summary>
        public bool Changed;
        ListBox list;
        TextBox txtBuild;
        FButton btnAdd, btnRemove, btnDone;
        /// <summary>
        /// note is shown under the list. An empty noteColor means the default secondary text color.
        /// </summary>
        string note = "";
        Color noteColor = Color.Empty;

        public UntestedForm(string root) : base(Lang.T("untested.title"))
        {
            this.root = root;
            configDir = Path.Combine(root, "config");
            // Read it here: its help line may name the accepted release.
            Setup.LoadAcceptedBuilds(Path.Combine(root, "repack"));
            list = new ListBox();
            list.SetBounds(44, 300, 360, 110);
            list.Font = Art.Ui(10f); list.BorderStyle = BorderStyle.FixedSingle;
            list.BackColor = Skin.PanelMid; list.ForeColor = Skin.Txt;
            Controls.Add(list);
            txtBuild = Box(414, 300, 110, 26, false, Art.Ui(11f));
            txtBuild.MaxLength = 7;
            btnAdd = Mk(Lang.T("untested.add"), BtnKind.Small, 532, 297, 104, 32);
            btnRemove = Mk(Lang.T("untested.remove"), BtnKind.Small, 414, 378, 222, 32);
            btnDone = Mk(Lang.T("chat.close"), BtnKind.Small, 548, 458, 88, 40);
            btnAdd.Click += delegate { AddBuild(); };
            // Enter adds the build, and SuppressKeyPress keeps the key from reaching the text box.
            txtBuild.KeyDown += delegate (object s, KeyEventArgs e) { if (e.KeyCode == Keys.Return) { AddBuild(); e.SuppressKeyPress = true; } };
            btnRemove.Click += delegate { RemoveBuild(); };
            btnDone.Click += delegate { Close(); };
            Fill();
        }

        /// <summary>
        /// Each entry is shown as RealmVersion, a dot, and the build number. Remove is disabled
        /// when the list is empty. Invalidate repaints the label that switches between the list
        /// caption and the "none" text.
        /// </summary>
        void Fill()
        {
            list.Items.Clear();
            foreach (string b in Setup.UntestedBuilds(configDir))
                list.Items.Add(Setup.RealmVersion + "." + b);
            btnRemove.Enabled = list.Items.Count > 0;
            Invalidate();
        }

        /// <summary>
        /// The checks run in order: the input must be numeric and RealmVersion must be known, then
        /// the build must not already be accepted, then Setup must allow it, and finally the user
        /// must confirm. A rejection at any step leaves a colored note and keeps the typed text.
        /// Declining the confirmation changes nothing.
        /// </summary>
        void AddBuild()
        {
            string txt = txtBuild.Text.Trim();
            int b;
            if (!int.TryParse(txt, out b) || Setup.RealmVersion == null)
            {
                note = Lang.T("untested.bad", new object[] { txt });
                noteColor = Skin.BadColor; Invalidate(); return;
            }
            string full = Setup.RealmVersion + "." + b;
            if (Setup.BuildRank(full) >= 0)
            {
                note = Lang.T("untested.have", new object[] { b });
                noteColor = Skin.OkColor; Invalidate(); return;
            }
            // Only one place decides what may be added: Setup.
            if (Setup.UntestedCandidate(full) < 0)
            {
                note = Lang.T("untested.notnewer", new object[] { b, Setup.RealmVersion, string.Join(" / ", Setup.KnownBuilds) });
                noteColor = Skin.BadColor; Invalidate(); return;
            }
            if (!Setup.AskUntested(this, configDir, null, b))
                return;
            Changed = true; txtBuild.Text = "";
            note = Lang.T("untested.added", new object[] { b });
            noteColor = Skin.WarnColor;
            // Accepted builds are reloaded so BuildRank and the help text include the new build.
            Setup.LoadAcceptedBuilds(Path.Combine(root, "repack"));
            Fill();
        }

        /// <summary>
        /// With a single entry and nothing selected, that entry is chosen. The build number is the
        /// trailing digits of the shown text, which is the part Fill appended after the dot.
        /// </summary>
        void RemoveBuild()
        {
            if (list.SelectedItem == null && list.Items.Count == 1) list.SelectedIndex = 0;
            if (list.SelectedItem == null) return;
            Match m = Regex.Match(list.SelectedItem.ToString(), @"(\d+)$");
            if (!m.Success) return;
            Setup.RemoveUntested(configDir, m.Groups[1].Value);
            Changed = true;
            note = Lang.T("untested.removed", new object[] { m.Groups[1].Value });
            noteColor = Skin.OkColor;
            Setup.LoadAcceptedBuilds(Path.Combine(root, "repack"));
            Fill();
        }

        /// <summary>
        /// Draws the explanatory text above the list, the list and field captions, and the note.
        /// When no note is set, the restart hint is shown in its place.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            PaintFrame(g, Lang.T("untested.title"));
            using (Font f = Art.Ui(10f))
            using (Font small = Art.Ui(9f))
            {
                Skin.Text(g, Lang.T("untested.what", new object[] { Setup.RealmVersion ?? "?", string.Join(" / ", Setup.KnownBuilds) }),
                    f, Skin.Txt, new RectangleF(44f, 198f, 592f, 74f), null);
                Skin.Text(g, list.Items.Count > 0 ? Lang.T("untested.list") : Lang.T("untested.none"), small, Skin.Txt2, 44f, 280f);
                Skin.Text(g, Lang.T("untested.build"), small, Skin.Txt2, 414f, 280f);
                Skin.Text(g, note.Length > 0 ? note : Lang.T("untested.restart"), small,
                    noteColor == Color.Empty ? Skin.Txt2 : noteColor, new RectangleF(44f, 416f, 592f, 38f), null);
            }
        }
    }

    /// <summary>
    /// Holds one server entry. A non-empty Tunnel makes it a tunnel server whose Endpoint is
    /// rebuilt from the label each time it is read.
    /// </summary>
    public class Server
    {
        public string Name;
        public string Address;
        public string Portal;
        public string PublicKey;
        public int RegionGroup;
        public int LoginPort;
        public int WorldPort;
        public bool IsTunnel { get { return Tunnel.Length > 0; } }
        public TunnelEndpoint Endpoint { get { return TunnelEndpoint.ForLabel(Tunnel); } }
        public string CaSha256 = "";
        // A tunnel label; empty for servers that only list an address.
        public string Tunnel = "";
        public string Token = "";
    }

    public static class Program
    {
        public const string DefaultKey = "YOUR_DEFAULT_KEY_HEX";

        /// <summary>
        /// Helper modes are checked first and return their own exit codes to the process that
        /// launched them. --selftest skips the language, package, choice and install steps, shows
        /// the main window, writes its description to launcher-selftest.txt and exits. Any
        /// exception in the normal path ends in an error box and exit code 1.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            // Internal helper mode: relaunched elevated to edit the system
            // hosts file.
            if (args.Length >= 3 && args[0] == "--apply-hosts")
                return Hosts.Apply(args[1], args[2]);
            // Elevated relaunches: install or remove the friend's trusted root.
            if (args.Length >= 3 && args[0] == "--trust-ca")
                return FriendCert.TrustElevated(args[1], args[2]);
            if (args.Length >= 2 && args[0] == "--untrust-ca")
                return FriendCert.UntrustElevated(args[1]);
            if (args.Length >= 1 && args[0] == "--tunnel-host")
                return TunnelHost.Run(Setup.FindRoot());
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Zoom.Init();
            bool self = args.Length > 0 && args[0] == "--selftest";
            try
            {
                string root = Setup.FindRoot();
                if (!Setup.LauncherOnly(root))
                {
                    // A failed unblock is ignored so that launching can go on.
                    try { Setup.UnblockPackage(root); }
                    catch (Exception) { }
                }
                if (!self)
                {
                    // The language is set before the package check so that its message is
                    // localized.
                    Lang.Set(StartForm.Language(root));
                    // Stop before any window opens when the copy is missing parts:
                    // a broken QuadeVel fails late and points at the client.
                    string missing = Setup.PackageProblem(root);
                    if (missing != null)
                    {
                        MessageBox.Show(missing, Lang.T("app"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return 1;
                    }
                }
                Setup.LoadAcceptedBuilds(Path.Combine(root, "repack"));
                // --setup opens the wizard directly, skipping the launch-mode and install checks.
                if (!self && args.Length > 0 && args[0] == "--setup")
                {
                        Application.Run(new SetupForm());
                        return 0;
                }
                string firstMode = null;
                if (!self && Setup.NeedsChoice(root))
                {
                    Lang.Set(StartForm.Language(root));
                    StartForm start = new StartForm(root);
                    Application.Run(start);
                    // A null Choice means the start window closed without a pick, so the program
                    // exits. Otherwise the pick is saved and handed to MainForm as FirstMode.
                    if (start.Choice == null) return 0;
                    Setup.SetLaunchMode(root, start.Choice);
                    firstMode = start.Choice;
                }
                else if (!self && Setup.NeedsInstall(root) && !Setup.NoSetup(root))
                {
                    // Anything unconfigured gets the wizard once, elevated:
                    // server match, hosts, realmlist.
                    if (Setup.IsAdmin()) Application.Run(new SetupForm());
                    else Setup.Elevate(root);
                    // The non-admin path exits right after Elevate, leaving the wizard to the
                    // elevated copy.
                    return 0;
                }
                using (MainForm form = new MainForm())
                {
                    form.FirstMode = firstMode;
                    if (self)
                    {
                        form.Show();
                        form.RefreshStatus();
                        File.WriteAllText(Path.Combine(form.Root, "launcher-selftest.txt"), form.Describe());
                        return 0;
                    }
                    Application.Run(form);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "WoW Forever Bots", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return 1;
            }
            return 0;
        }
    }

    // hosts-file edits that point a login portal at an address.
    public static class Hosts
    {
        // Made absolute: where there is no system folder (Mono) it lies under the working folder,
        // and Mono's File.Exists misses a relative path written with backslashes.
        static string HostsFile { get { return Path.GetFullPath(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System),
            @"drivers\etc\hosts")); } }

        // A hosts line redirects only when the portal is a whole FIELD on it,
        // before any `#`: `5.5.5.5 x.actual.battle.net # portal` does not
        // name the portal.
        static bool NamesPortal(string line, string portal)
        {
            string s = line;
            int h = s.IndexOf('#');
            if (h >= 0) s = s.Substring(0, h);
            string[] f = s.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 1; i < f.Length; i++)   // f[0] is the address
                if (string.Equals(f[i], portal, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        // The address this machine redirects the portal to, else null.
        public static string Current(string portal)
        {
            // The last matching line wins, because cur is overwritten on each match. An unreadable
            // file gives null, or whatever was found before the error.
            string cur = null;
            try
            {
                foreach (string line in File.ReadAllLines(HostsFile))
                {
                    if (NamesPortal(line, portal))
                    {
                        string[] p = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                        cur = p[0];
                    }
                }
            }
            catch (Exception) { }
            return cur;
        }

        // Runs elevated: swaps this portal's line to point at address.
        // The portal line is always written back; only the address changes.
        public static int Apply(string portal, string address)
        {
            try
            {
                // Returns 2 for a portal outside the fixed domain pattern or an address that is
                // not an IP, 1 for a file error, and 0 on success. These become the elevated
                // process's exit code.
                if (!Regex.IsMatch(portal, @"^[A-Za-z0-9.-]+\.actual\.battle\.net$")) return 2;
                IPAddress ip;
                if (!IPAddress.TryParse(address, out ip)) return 2;
                string path = HostsFile;
                string bak = path + ".quadevel.bak";
                // The backup is made only once, so it keeps the file as it was before the first
                // edit.
                if (!File.Exists(bak)) File.Copy(path, bak);
                List<string> keep = new List<string>();
                // Every line naming the portal is dropped, and one new line goes at the end. The
                // address is written as IPAddress.ToString() gives it, not as typed.
                foreach (string line in File.ReadAllLines(path))
                    if (!NamesPortal(line, portal)) keep.Add(line);
                keep.Add(ip.ToString() + " " + portal + " # wow-forever-join");
                File.WriteAllLines(path, keep.ToArray(), Encoding.ASCII);
                return 0;
            }
            catch (Exception) { return 1; }
        }
    }
}
