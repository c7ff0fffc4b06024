/*
 * Lets the user paste a join code, then on a background thread reaches the realm directly (LAN,
 * main address, VPN) or through a tunnel. It fetches the certificate chain there, picks the CA
 * matching the code's hash and asks the user to trust it if it is not trusted yet. On success
 * Result holds a new or reused Server entry. The worker and the UI thread share volatile fields:
 * busy, step, error, done, and the askTrust/trustAnswer handshake. A 150 ms timer polls these
 * fields to show the trust prompt, refresh the buttons and repaint the status.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace TelroTia
{
    // Join a friend's realm: paste the join code, the realm is checked and its certificate
    // trusted, and the server entry is handed back to the caller.
    public class JoinForm : FriendFrame
    {
        readonly string root;
        readonly List<Server> servers;
        /// <summary>
        /// Set by Trust once the CA is accepted; after that Join does nothing and the close button
        /// reads as play.
        /// </summary>
        public Server Result;
        /// <summary>
        /// Set when the user picks manual entry instead, just before the form closes.
        /// </summary>
        public bool WantManual;

        readonly TextBox txtCode;
        readonly FButton btnJoin, btnManual, btnDone;
        readonly System.Windows.Forms.Timer ui;
        /// <summary>
        /// busy is written by the worker and read by the timer; wasBusy is the state Fill last
        /// applied, so Tick refreshes the buttons only on a change.
        /// </summary>
        volatile bool busy;
        bool wasBusy;
        volatile string step, error = "", done = "";

        // The trust question is asked on the UI thread; the worker waits for the answer.
        volatile bool askTrust;
        /// <summary>
        /// 0 while the question is pending, 1 for yes, 2 for no.
        /// </summary>
        volatile int trustAnswer;
        string trustName, trustFp;

        // Set by the caller: returns the game directory, or null when none is set.
        public Func<string> GameDir;
        /// <summary>
        /// True after a successful join when GameDir returns null; it switches the hint below the
        /// status to a warning.
        /// </summary>
        volatile bool noGame;

        public JoinForm(string root, List<Server> servers)
            : base(Lang.T("join.title"))
        {
            this.root = root; this.servers = servers;
            txtCode = Box(44, 270, 592, 28, false, Zoom.F("Consolas", 10.5f));
            txtCode.KeyDown += delegate(object s, KeyEventArgs e)
            {
                // Enter in the code box starts the join; SuppressKeyPress keeps the key from
                // reaching the box.
                if (e.KeyCode == Keys.Return) { Join(); e.SuppressKeyPress = true; }
            };
            btnJoin = Mk(Lang.T("join.go"), BtnKind.Small, 44, 458, 170, 40);
            btnManual = Mk(Lang.T("join.manual"), BtnKind.Small, 222, 458, 200, 40);
            btnDone = Mk(Lang.T("chat.close"), BtnKind.Small, 548, 458, 88, 40);
            btnJoin.Click += delegate { Join(); };
            btnManual.Click += delegate { WantManual = true; Close(); };
            btnDone.Click += delegate { Close(); };
            ui = new System.Windows.Forms.Timer(); ui.Interval = 150; ui.Tick += delegate { Tick(); };
            Shown += delegate
            {
                ui.Start();
                // A copied code is almost always what the person came here with.
                try
                {
                    // Reading the clipboard can throw; that is ignored. Only text that decodes as
                    // a join code is put in the box.
                    string c = Clipboard.GetText();
                    if (JoinCode.Decode(c) != null) txtCode.Text = c.Trim();
                }
                catch (Exception) { }
                txtCode.Focus();
            };
            FormClosing += delegate(object s, FormClosingEventArgs e)
            {
                // While the worker runs the form stays open; the timer stops only when closing is
                // allowed.
                if (busy) { e.Cancel = true; return; }
                ui.Stop();
            };
        }

        void Join()
        {
            // Guards against a second start during a join and against joining again after success.
            if (busy || Result != null) return;
            JoinCode c = JoinCode.Decode(txtCode.Text);
            error = ""; done = ""; step = "";
            if (c == null)
            {
                error = Lang.T(Regex.IsMatch(txtCode.Text, @"\d+\.\d+\.\d+\.\d+") ? "join.err.address" : "join.err.code");
                Invalidate();
                return;
            }
            busy = wasBusy = true;
            // Disables the buttons at once instead of waiting for the next tick, which then sees
            // only the worker's end.
            Fill();
            // Any exception from the worker becomes the error text. busy is cleared last, so when
            // Tick sees the join end, error or done is already set.
            new Thread(() =>
            {
                try { Work(c); }
                catch (Exception ex) { error = ex.Message; }
                busy = false;
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Tunnel-only codes go straight to WorkTunnel. Otherwise the order is LAN, main address,
        /// then the tunnel when AllWays is set, then VPN. Each failed Try overwrites lastErr, so
        /// the reported reason comes from the last attempt.
        /// </summary>
        void Work(JoinCode c)
        {
            if (c.Tunnel != null && !c.AllWays) { WorkTunnel(c); return; }
            string name = c.Name.Length > 0 ? c.Name : c.Address;
            step = Lang.T("join.step.find", name);
            string addr = null, portal = null;
            byte[] ca = null;
            string lastErr = null;
            bool allWays = c.AllWays && c.Tunnel != null;
            Func<string, bool> Try = delegate(string a)
            {
                // Timeout depends on the route: 700 ms for LAN, 2500 ms for VPN and 4000 ms for
                // the main address.
                if (!NetInfo.Answers(a, 1119, a == c.Lan ? 700 : a == c.Vpn ? 2500 : 4000))
                { lastErr = Lang.T("join.err.noanswer", name, a); return false; }
                List<byte[]> chain;
                try
                {
                    chain = FriendCert.FetchChain(a, 1119, "trinity.actual.battle.net", 6000);
                    // Yields the CA bytes matching CaHash and sets portal from the chain.
                    ca = FriendCert.PickCa(chain, c.CaHash, out portal);
                }
                catch (Exception ex) { lastErr = Lang.T("join.err.cert", ex.Message); ca = null; return false; }
                step = Lang.T("join.step.ports");
                List<string> bad = new List<string>();
                // Ports 8081 and 8085 must also answer within 3 s each; the ones that fail are
                // listed, e.g. "8085".
                foreach (int p in new[] { 8081, 8085 }) if (!NetInfo.Answers(a, p, 3000)) bad.Add(p.ToString());
                step = Lang.T("join.step.find", name);
                if (bad.Count == 0) { addr = a; return true; }
                lastErr = Lang.T("join.err.ports", string.Join(", ", bad.ToArray()));
                ca = null;
                return false;
            };
            if (c.Lan != null) Try(c.Lan);
            if (addr == null) Try(c.Address);
            // With AllWays the tunnel is tried before the VPN. Its success ends the work; its
            // failure is final unless a VPN address remains to try.
            if (addr == null && allWays)
            {
                try { WorkTunnel(c); return; }
                catch (Exception ex)
                {
                    lastErr = ex.Message;
                    if (c.Vpn == null) throw new Exception(Lang.T("join.err.allways", name, ex.Message));
                }
            }
            if (addr == null && c.Vpn != null) Try(c.Vpn);
            // A failed AllWays join wraps the last reason in the all-ways message.
            if (addr == null && c.AllWays) throw new Exception(Lang.T("join.err.allways", name, lastErr ?? Lang.T("join.err.noanswer", name, c.Address)));
            if (addr == null) throw new Exception(lastErr ?? Lang.T("join.err.noanswer", name, c.Address));

            // May block until the user answers the trust question, and throws if they refuse.
            Server s = Trust(c, name, ca);
            s.Address = addr;
            s.Portal = portal;
            // A reused entry loses any earlier tunnel settings here.
            s.Tunnel = "";   // reached directly, not through the tunnel
            s.Token = "";
            done = Lang.T("join.done", s.Name);
            // An exception from GameDir is ignored and noGame stays false.
            try { noGame = GameDir != null && GameDir() == null; } catch (Exception) { }
        }

        void WorkTunnel(JoinCode c)
        {
            string name = c.Name.Length > 0 ? c.Name : c.Tunnel;
            step = Lang.T("join.step.find", name);
            TunnelEndpoint ep = TunnelEndpoint.ForLabel(c.Tunnel);
            Dictionary<int, bool> ports = null;
            int udp;
            // Four tries with a pause, so a link that was just created has time to come up.
            for (int attempt = 0; attempt < 4 && ports == null; attempt++)
            {
                if (attempt > 0) Thread.Sleep(3000);
                try { ports = ep.Ping(c.Token, 8000, out udp); }
                catch (Exception) { }
            }
            if (ports == null) throw new Exception(Lang.T("tunnel.err.noanswer", name));
            List<string> bad = new List<string>();
            // A port missing from the reply counts as failing, the same as one that reports false.
            foreach (int p in TunnelBridge.Ports)
                if (!ports.TryGetValue(p, out bool pass) || !pass) bad.Add(p.ToString());
            // Every port failing means the tunnel answers but the server is not running.
            if (bad.Count == TunnelBridge.Ports.Length) throw new Exception(Lang.T("tunnel.err.serveroff", name));
            if (bad.Count > 0) throw new Exception(Lang.T("tunnel.err.ports", name, string.Join(", ", bad.ToArray())));
            // The certificate chain is fetched through the tunnel.
            byte[] ca; string portal;
            try
            {
                List<byte[]> chain;
                // The connection to port 1119 through the tunnel is disposed once the chain is
                // read.
                using (WsStream ws = ep.Connect(c.Token, 1119, 10000))
                    chain = FriendCert.FetchChain(ws, "trinity.actual.battle.net");
                ca = FriendCert.PickCa(chain, c.CaHash, out portal);
            }
            catch (Exception ex) { throw new Exception(Lang.T("join.err.cert", ex.Message)); }
            Server s = Trust(c, name, ca);
            // The entry points at the tunnel host and keeps the code's tunnel label and token.
            s.Address = ep.Host;
            s.Portal = portal;
            s.Tunnel = c.Tunnel;
            s.Token = c.Token;
            done = Lang.T("join.done", s.Name);
            try { noGame = GameDir != null && GameDir() == null; } catch (Exception) { }
        }

        /// <summary>
        /// Hashes the CA to a hex SHA-256. An untrusted CA is saved to a file and added to the
        /// store, and the Server entry is then found or created and filled.
        /// </summary>
        Server Trust(JoinCode c, string name, byte[] ca)
        {
            string sha = FriendCert.Sha256Hex(ca);
            if (!FriendCert.Trusted(sha))
            {
                // Ask on the UI thread and wait for the answer.
                trustName = name;
                // The prompt shows the first 32 hex characters of the hash, split by colons.
                trustFp = JoinCode.Colons(sha.Substring(0, 32));
                trustAnswer = 0; askTrust = true;
                while (trustAnswer == 0) Thread.Sleep(100);
                if (trustAnswer != 1) throw new Exception(Lang.T("join.err.declined"));
                step = Lang.T("join.step.trust");
                string dir = Path.Combine(Path.Combine(root, "config"), "friends");
                Directory.CreateDirectory(dir);
                // Saved as root/config/friends/<first 16 hex chars>.cer, replacing any file of
                // that name.
                string p = Path.Combine(dir, sha.Substring(0, 16) + ".cer");
                File.WriteAllBytes(p, ca);
                // Adding the certificate to the store runs elevated.
                if (!FriendCert.RunElevated("--trust-ca \"" + p + "\" " + sha))
                    if (!FriendCert.Trusted(sha)) throw new Exception(Lang.T("join.err.trust"));
            }
            Server s = null;
            // Reuses the first entry with the same CA hash unless its address is 127.0.0.1. A new
            // entry gets a free name: "Realm", then "Realm (2)", "Realm (3)".
            foreach (Server x in servers)
                if (x.CaSha256 == sha && x.Address != "127.0.0.1") { s = x; break; }
            if (s == null)
            {
                s = new Server();
                string nm = name; int i = 2;
                while (servers.Exists(x => x.Name == nm)) nm = name + " (" + i++ + ")";
                s.Name = nm;
            }
            // These fields are overwritten on a reused entry as well; a new entry is not added to
            // servers here.
            s.PublicKey = c.PublicKey;
            s.RegionGroup = c.RegionGroup;
            s.LoginPort = 1119;
            s.WorldPort = 8085;
            s.CaSha256 = sha;
            Result = s;
            return s;
        }

        void Fill()
        {
            // Join stays disabled while busy and after success, and the code box is read-only
            // during the work.
            btnJoin.Enabled = !busy && Result == null;
            btnManual.Enabled = !busy;
            btnDone.Enabled = !busy;
            btnDone.Text = Result != null ? Lang.T("join.play") : Lang.T("chat.close");
            txtCode.ReadOnly = busy;
            Invalidate();
        }

        void Tick()
        {
            // The prompt must run on the UI thread. askTrust is cleared first because timer ticks
            // keep arriving while the modal box is open, and would otherwise open a second prompt.
            if (askTrust)
            {
                askTrust = false;
                trustAnswer = MessageBox.Show(this, Lang.T("join.ask.trust", trustName, trustFp), Lang.T("app"),
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes ? 1 : 2;
            }
            if (busy != wasBusy)
            {
                wasBusy = busy;
                Fill();
            }
            // While busy only the status area is repainted each tick, so the changing step text
            // shows.
            if (busy) Invalidate(Zoom.R(new Rectangle(24, 190, 632, 260)));   // the step changes
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            PaintFrame(g, Lang.T("join.title"));
            // Heading priority: the step while busy, then the success text, then the failure
            // heading, else the default heading.
            string status = busy ? step : done.Length > 0 ? done : error.Length > 0 ? Lang.T("join.failed") : Lang.T("join.head");
            using (Font f = Art.Head(13f))
                Skin.Text(g, status, f, error.Length > 0 && !busy ? Skin.BadColor : System.Drawing.Color.White, new RectangleF(44, 198, 592, 26));
            using (Font fa = Art.Ui(10f))
            using (Font fu = Art.Ui(9f))
            {
                Skin.Text(g, Lang.T("join.what"), fa, Skin.Txt, new RectangleF(44, 228, 592, 40));
                // Detail text priority: the error, else after success the no-game warning or the
                // account hint, else the safety note.
                Skin.Text(g, error.Length > 0 && !busy ? error : done.Length > 0 ? Lang.T(noGame ? "join.nogame" : "join.account") : Lang.T("join.safety"),
                    fu, error.Length > 0 && !busy ? Skin.BadColor : done.Length > 0 && noGame ? Skin.WarnColor : Skin.Txt2,
                    new RectangleF(44, 312, 592, 130));
            }
        }
    }
}
