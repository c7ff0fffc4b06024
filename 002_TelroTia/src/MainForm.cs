/*
 * Builds the launcher's borderless main window and keeps its server list. Entries are read from a
 * JSON file under config, written back to it, and shown in a list box, and the selected entry is
 * probed on its login and world ports. The constructor lays out the tabs and pages, runs the three
 * Places hooks before the first Fill, and starts the three-second timer only once the form is
 * shown. Each probe runs on a pool thread, one at a time, and posts its three strings back through
 * BeginInvoke into the shared status array, which OnPaint and Describe read. Adding a server
 * offers to trust the CA its login port presents, and removing the last entry that uses a CA
 * untrusts it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace TelroTia
{
    // The launcher's window: a tab row over its pages, the server list on the Server tab and the
    // realm status of the selected server on the right. Further places are added in their own
    // files (partial class MainForm) through the three Places hooks, onto pageServer,
    // pageSettings and pageAi, with their own Paint, Shown and FormClosing handlers.
    public partial class MainForm : Form
    {
        public const string OwnName = "This PC (own server)";
        // The portal this PC's own server answers for; the wizard points it at 127.0.0.1.
        public const string OwnPortal = "trinity.actual.battle.net";
        /// <summary>
        /// Unscaled layout width and height. Every coordinate below is in these units, and Backdrop
        /// passes them through Zoom.I to size its bitmap.
        /// </summary>
        const int W = Zoom.MainW, H = Zoom.MainH;
        /// <summary>
        /// One key per tab. Its length sizes tabs and pages, and the index is both the tab's Icon
        /// and the page that ShowTab makes visible.
        /// </summary>
        static readonly string[] TabKeys = { "tab.server", "tab.settings", "tab.ai" };

        public readonly string Root;
        public string FirstMode;
        readonly string configDir;
        readonly List<Server> servers;
        readonly FButton[] tabs = new FButton[TabKeys.Length];
        readonly Panel[] pages = new Panel[TabKeys.Length];
        readonly Panel pageServer, pageSettings, pageAi;
        readonly ListBox list;
        readonly FButton btnAdd, btnRemove, btnMin, btnCloseX;
        readonly System.Windows.Forms.Timer timer;
        /// <summary>
        /// Set from Setup.MovedFrom at construction. When it is not null, First offers to rerun
        /// Install.cmd, and the status box and Describe each carry a warning line.
        /// </summary>
        readonly string moved;
        /// <summary>
        /// Index of the visible page. Describe brackets this tab's name and lists the server
        /// details only while it is 0.
        /// </summary>
        int tab;
        Point dragFrom;
        bool dragging;
        // The status panel: the state's key, then the login and world answers.
        string[] status = { "status.checking", "", "" };
        /// <summary>
        /// True from queuing a probe until its result is posted back on the window's thread. While
        /// it is set, timer ticks and selection changes start no new probe.
        /// </summary>
        volatile bool probing;
        /// <summary>
        /// Reset by SelectionChanged. Probe uses it to keep reporting a silent tunnel as checking
        /// during its first 15 seconds.
        /// </summary>
        DateTime selectedAt = DateTime.UtcNow;

        // Join a friend and Host for friends (MainForm.Friends.cs); Bots / settings, AI bots and
        // auto-restart (MainForm.Bots.cs); game folder, language, look, untested builds and PLAY
        // NOW (MainForm.Game.cs).
        partial void FriendPlaces();
        partial void BotPlaces();
        partial void GamePlaces();

        public MainForm()
        {
            // Root and configDir are set first because ListFile, and so LoadServers, builds its
            // path from configDir.
            Root = Setup.FindRoot();
            configDir = Path.Combine(Root, "config");
            Text = Lang.T("app");
            ClientSize = new Size(W, H);
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.None;
            BackColor = Color.Black;
            DoubleBuffered = true;
            BackgroundImage = Backdrop(W, H, "main");
            BackgroundImageLayout = ImageLayout.None;
            btnMin = Mk(this, "-", BtnKind.Win, W - 76, 14, 28, 22);
            btnCloseX = Mk(this, "x", BtnKind.Win, W - 40, 14, 28, 22);
            btnMin.Click += delegate { WindowState = FormWindowState.Minimized; };
            btnCloseX.Click += delegate { Close(); };
            // Tabs are 150 wide and 156 apart, so they start at x 24, 180 and 336. All pages share
            // one 512 by 412 box below them.
            for (int i = 0; i < TabKeys.Length; i++)
            {
                // Copies the loop index so that each Click delegate keeps its own value; the loop
                // variable itself is shared by every iteration.
                int which = i;
                tabs[i] = Mk(this, Lang.T(TabKeys[i]), BtnKind.Nav, 24 + i * 156, 52, 150, 72);
                tabs[i].Icon = i;
                tabs[i].Click += delegate { ShowTab(which); };
                pages[i] = new Panel();
                pages[i].SetBounds(24, 136, 512, 412);
                pages[i].BackColor = Color.Transparent;
                Controls.Add(pages[i]);
            }
            pageServer = pages[0]; pageSettings = pages[1]; pageAi = pages[2];

            list = new ListBox();
            list.SetBounds(0, 8, 300, 170);
            list.Font = Art.Ui(10f); list.BorderStyle = BorderStyle.FixedSingle;
            list.BackColor = Skin.PanelMid; list.ForeColor = Skin.Txt;
            list.SelectedIndexChanged += delegate { SelectionChanged(); };
            pageServer.Controls.Add(list);
            btnAdd = Mk(pageServer, Lang.T("btn.add"), BtnKind.Small, 312, 8, 200, 34);
            btnRemove = Mk(pageServer, Lang.T("btn.remove"), BtnKind.Small, 312, 48, 200, 34);
            btnAdd.Click += delegate { AddByHand(); };
            btnRemove.Click += delegate { RemoveSelected(); };
            // The server details are drawn on the page itself, below the list, and
            // Invalidate(true) in SelectionChanged repaints them.
            pageServer.Paint += delegate (object s, PaintEventArgs e) { PaintInfo(e.Graphics); };

            // The list, btnAdd and btnRemove are built before this point because Fill, called
            // below, uses list and btnRemove.
            servers = LoadServers();
            moved = Setup.MovedFrom(Root);
            FriendPlaces();
            BotPlaces();
            GamePlaces();
            // Fill selects the first entry. Its SelectionChanged starts no probe yet because the
            // form is not Visible; the first probe comes from Shown.
            Fill();
            ShowTab(0);

            timer = new System.Windows.Forms.Timer();
            timer.Interval = 3000;
            timer.Tick += delegate { ProbeInBackground(); };
            // Shown starts polling and probes once at once instead of waiting three seconds. It
            // then runs First, so First's message boxes have the shown window as their owner.
            Shown += delegate { timer.Start(); ProbeInBackground(); First(); };
            FormClosing += delegate (object s, FormClosingEventArgs e)
            {
                // The server is not stopped with the launcher, so closing only asks.
                if (!e.Cancel && (ServerOps.WorldRunning() || ServerOps.LoginRunning())
                    && MessageBox.Show(this, Lang.T("ask.closeserver"), Lang.T("app"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                    e.Cancel = true;
            };
            FormClosed += delegate { timer.Stop(); };
        }

        // The window background at Zoom scale: Art's picture for the name, else a plain dark fill.
        public static Bitmap Backdrop(int w, int h, string name)
        {
            // The bitmap is sized in zoomed pixels; the picture is stretched to fill it with
            // bicubic filtering.
            Bitmap b = new Bitmap(Zoom.I(w), Zoom.I(h));
            using (Graphics g = Graphics.FromImage(b))
            {
                Bitmap pic = Art.Pic(name);
                if (pic != null)
                {
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.DrawImage(pic, 0, 0, b.Width, b.Height);
                }
                else using (SolidBrush dark = new SolidBrush(Color.FromArgb(24, 18, 15)))
                    g.FillRectangle(dark, 0, 0, b.Width, b.Height);
            }
            return b;
        }

        FButton Mk(Control parent, string text, BtnKind kind, int x, int y, int w, int h)
        {
            FButton b = new FButton();
            b.Text = text; b.Kind = kind;
            b.SetBounds(x, y, w, h);
            parent.Controls.Add(b);
            return b;
        }

        void ShowTab(int i)
        {
            tab = i;
            for (int k = 0; k < pages.Length; k++) { pages[k].Visible = k == i; tabs[k].Selected = k == i; }
        }

        // What the first start chose, and the moved-folder question.
        void First()
        {
            if (FirstMode == "own")
            {
                Server own = servers.Find(x => x.Name == OwnName);
                // A missing own entry is inserted first and saved. Fill rebuilds the rows before
                // SelectServer looks the entry up by its index.
                if (own == null) { own = OwnServer(); servers.Insert(0, own); SaveServers(); Fill(); }
                SelectServer(own);
                MessageBox.Show(this, Lang.T("start.own.next"), Lang.T("app"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            if (moved != null && MessageBox.Show(this, Lang.T("moved.ask", moved, Root), Lang.T("app"),
                    MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
            {
                // The "runas" verb asks Windows for elevation and needs UseShellExecute. A refused
                // prompt or a missing Install.cmd throws, and the exception is ignored.
                try { Process.Start(new ProcessStartInfo(Path.Combine(Root, "Install.cmd")) { Verb = "runas", UseShellExecute = true, WorkingDirectory = Root }); }
                catch (Exception) { }
            }
        }

        static Server OwnServer()
        {
            // The fixed ports 1119 and 8085 and an empty PublicKey, the same defaults AddForm
            // uses.
            return new Server { Name = OwnName, Address = "127.0.0.1", Portal = OwnPortal, PublicKey = "", LoginPort = 1119, WorldPort = 8085 };
        }

        // ---- the server list, config/launcher-servers.json

        string ListFile { get { return Path.Combine(configDir, "launcher-servers.json"); } }

        /// <summary>
        /// An unreadable or malformed file is treated as missing, and a JSON null becomes an empty
        /// list, so callers always get a list.
        /// </summary>
        List<Server> LoadServers()
        {
            try
            {
                if (File.Exists(ListFile))
                    return new JavaScriptSerializer().Deserialize<List<Server>>(File.ReadAllText(ListFile)) ?? new List<Server>();
            }
            catch (Exception) { }
            // A list never saved starts with this PC's own server where it has one.
            List<Server> l = new List<Server>();
            if (Setup.HasOwnServer(Root)) l.Add(OwnServer());
            return l;
        }

        /// <summary>
        /// Creates the config folder when absent and writes UTF-8 without a byte-order mark. Write
        /// failures are not caught here and reach the caller.
        /// </summary>
        void SaveServers()
        {
            // Fields only: the properties are worked out from them.
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            foreach (Server s in servers)
            {
                Dictionary<string, object> d = new Dictionary<string, object>();
                foreach (FieldInfo f in typeof(Server).GetFields()) d[f.Name] = f.GetValue(s);
                rows.Add(d);
            }
            Directory.CreateDirectory(configDir);
            File.WriteAllText(ListFile, new JavaScriptSerializer().Serialize(rows), new UTF8Encoding(false));
        }

        /// <summary>
        /// Rows are added in the same order as servers, so the list index maps straight onto
        /// servers. Returns null when nothing is selected or the index is out of range.
        /// </summary>
        Server Selected { get { int i = list.SelectedIndex; return i >= 0 && i < servers.Count ? servers[i] : null; } }

        void Fill()
        {
            Server keep = Selected;
            list.Items.Clear();
            foreach (Server s in servers) list.Items.Add(s.Name);
            // Keeps the earlier selection by reference. When it is gone (IndexOf gives -1) or
            // there was none, Math.Max falls back to the first row. An empty list gets no
            // selection.
            if (servers.Count > 0) list.SelectedIndex = Math.Max(0, servers.IndexOf(keep));
            btnRemove.Enabled = servers.Count > 0;
            // Called directly because setting an unchanged index, or clearing an empty list,
            // raises no SelectedIndexChanged.
            SelectionChanged();
        }

        void SelectServer(Server s) { list.SelectedIndex = servers.IndexOf(s); }

        void SelectionChanged()
        {
            // Clears the answers at once so the previous server's results never show against the
            // new selection.
            status = new string[] { "status.checking", "", "" };
            selectedAt = DateTime.UtcNow;
            Invalidate(true);
            // Before Shown, nothing probes; the Shown handler starts the first probe.
            if (Visible) ProbeInBackground();
        }

        // Add... : the details typed by hand, then the certificate question.
        void AddByHand()
        {
            Server s;
            using (AddForm f = new AddForm()) { f.ShowDialog(this); s = f.Result; }
            if (s == null) return;
            string nm = s.Name; int i = 2;
            while (servers.Exists(x => x.Name == nm)) nm = s.Name + " (" + i++ + ")";
            s.Name = nm;
            servers.Add(s);
            // Saved before the certificate step so the entry persists even when AskCa returns
            // early, and saved again afterwards to store the CaSha256 that AskCa may set.
            SaveServers();
            Fill();
            SelectServer(s);
            AskCa(s);
            SaveServers();
        }

        // The certificate from the server's login port: its CA is offered for trust.
        void AskCa(Server s)
        {
            List<byte[]> chain;
            Cursor = Cursors.WaitCursor;
            // Waits up to 6000 ms for the login port to hand over its chain. The wait cursor is
            // reset on both paths.
            try { chain = FriendCert.FetchChain(s.Address, s.LoginPort, s.Portal, 6000); }
            catch (Exception ex)
            {
                Cursor = Cursors.Default;
                MessageBox.Show(this, Lang.T("add.ca.noanswer", s.Address, s.LoginPort, ex.Message), Lang.T("app"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            Cursor = Cursors.Default;
            byte[] ca; string portal;
            try { ca = FriendCert.PickCa(chain, new byte[0], out portal); }   // any CA of the chain
            catch (Exception ex)
            {
                MessageBox.Show(this, Lang.T("add.ca.bad", s.Name, ex.Message), Lang.T("app"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // The CA's portal must match the entry's portal, ignoring case. Otherwise nothing is
            // trusted and CaSha256 is left as it was.
            if (!string.Equals(portal, s.Portal, StringComparison.OrdinalIgnoreCase))
            {
                MessageBox.Show(this, Lang.T("add.ca.portal", portal, s.Portal), Lang.T("app"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            string sha = FriendCert.Sha256Hex(ca);
            // Stored even when the CA is already trusted or the user declines, so RemoveSelected
            // can tell which entries share this CA.
            s.CaSha256 = sha;
            if (FriendCert.Trusted(sha)) return;
            // The question shows the first 32 hex characters of the fingerprint, joined with
            // colons by JoinCode.Colons.
            if (MessageBox.Show(this, Lang.T("add.ca.ask", s.Name, JoinCode.Colons(sha.Substring(0, 32))), Lang.T("app"),
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
            string dir = Path.Combine(configDir, "friends");
            Directory.CreateDirectory(dir);
            // The file is named by the first 16 hex characters of the fingerprint; RemoveSelected
            // rebuilds the same name to delete it.
            string p = Path.Combine(dir, sha.Substring(0, 16) + ".cer");
            File.WriteAllBytes(p, ca);
            // A failed elevated run produces a warning only if the CA is still untrusted
            // afterwards.
            if (!FriendCert.RunElevated("--trust-ca \"" + p + "\" " + sha) && !FriendCert.Trusted(sha))
                MessageBox.Show(this, Lang.T("add.ca.trustfail"), Lang.T("app"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        void RemoveSelected()
        {
            Server s = Selected;
            if (s == null || MessageBox.Show(this, Lang.T("ask.remove", s.Name), Lang.T("app"),
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
            servers.Remove(s);
            SaveServers();
            // A certificate that no other entry uses leaves with it.
            if (s.CaSha256.Length > 0 && !servers.Exists(x => x.CaSha256 == s.CaSha256) && FriendCert.Trusted(s.CaSha256))
            {
                // The elevated untrust's result is not checked. The .cer file is then deleted, and
                // any failure there is ignored.
                FriendCert.RunElevated("--untrust-ca " + s.CaSha256);
                try { File.Delete(Path.Combine(Path.Combine(configDir, "friends"), s.CaSha256.Substring(0, 16) + ".cer")); }
                catch (Exception) { }
            }
            Fill();
        }

        // ---- the realm status

        // Reads the selected server's status now and shows it.
        public void RefreshStatus()
        {
            // Runs Probe on the calling thread, so it blocks for up to about two seconds per
            // silent port.
            status = Probe(Selected);
            Invalidate();
        }

        // The timer's read: off the window's thread, one at a time.
        void ProbeInBackground()
        {
            if (probing) return;
            probing = true;
            // The server is captured now. Its result is applied only if the server is still
            // selected when the result arrives, but probing is cleared and the window repainted
            // either way.
            Server s = Selected;
            ThreadPool.QueueUserWorkItem(delegate
            {
                string[] r = Probe(s);
                // BeginInvoke throws once the window's handle is gone, for example after the form
                // closed; that exception is swallowed.
                try { BeginInvoke((MethodInvoker)delegate { if (s == Selected) status = r; probing = false; Invalidate(); }); }
                catch (Exception) { }
            });
        }

        static bool Own(Server s) { return !s.IsTunnel && (s.Address == "127.0.0.1" || s.Address == "localhost"); }

        /// <summary>
        /// Returns the state key followed by the login and world answer texts. A tunnel entry asks
        /// TunnelJoin for per-port reachability and one shared time; a direct entry times a
        /// connection to each port.
        /// </summary>
        string[] Probe(Server s)
        {
            if (s == null) return new string[] { "status.offline", "", "" };
            if (s.IsTunnel)
            {
                int ms;
                Dictionary<int, bool> p = TunnelJoin.Status(s.Endpoint, s.Token, out ms);
                // The tunnel is asked in the background; until it answers it is still being checked.
                if (p == null) return new string[] { DateTime.UtcNow - selectedAt < TimeSpan.FromSeconds(15) ? "status.checking" : "status.offline", "", "" };
                bool login, world;
                p.TryGetValue(s.LoginPort, out login);
                p.TryGetValue(s.WorldPort, out world);
                // A port missing from the tunnel's map counts as silent, and the shared time is
                // shown only for ports that answered.
                return new string[] { State(login, world, false), Ms(login ? ms : -1), Ms(world ? ms : -1) };
            }
            bool own = Own(s);
            // The two ports are tried one after the other, each waiting up to 2000 ms, so an
            // unreachable server takes about four seconds to report.
            int lms = Time(s.Address, s.LoginPort), wms = Time(s.Address, s.WorldPort);
            // For this PC's own address, a running world or login process turns "offline" into
            // "starting" even while neither port answers.
            return new string[] { State(lms >= 0, wms >= 0, own && (ServerOps.WorldRunning() || ServerOps.LoginRunning())), Ms(lms), Ms(wms) };
        }

        static string State(bool login, bool world, bool running)
        {
            // Both ports answering gives online. One port answering, or neither while this PC's
            // server runs, gives starting; anything else is offline. For example, login answers
            // and world does not: starting.
            return login && world ? "status.online" : login || world || running ? "status.starting" : "status.offline";
        }

        // Milliseconds until the port answered, -1 when it did not.
        static int Time(string host, int port)
        {
            Stopwatch w = Stopwatch.StartNew();
            // The measured time covers the whole connection attempt made by NetInfo.Answers.
            return NetInfo.Answers(host, port, 2000) ? (int)w.ElapsedMilliseconds : -1;
        }

        static string Ms(int ms) { return ms >= 0 ? Lang.T("status.ms", ms) : Lang.T("status.noanswer"); }

        /// <summary>
        /// With a server selected, the state line always sits at index 1, which OnPaint colours by
        /// state. A login or world line appears only when Probe filled it in.
        /// </summary>
        string[] StatusLines()
        {
            Server s = Selected;
            List<string> l = new List<string>();
            if (s != null) l.Add(s.Name);
            l.Add(Lang.T("status.server") + "  " + Lang.T(status[0]));
            if (status[1].Length > 0) l.Add(Lang.T("status.login") + "  " + status[1]);
            if (status[2].Length > 0) l.Add(Lang.T("status.world") + "  " + status[2]);
            return l.ToArray();
        }

        string[] Info(Server s)
        {
            if (s == null) return new string[0];
            return new string[] {
                Lang.T("info.name") + ": " + s.Name,
                Lang.T("info.address") + ": " + s.Address,
                Lang.T("info.portal") + ": " + s.Portal,
                Lang.T("info.group") + ": " + s.RegionGroup,
                Lang.T("info.ports", s.LoginPort, s.WorldPort) };
        }

        // ---- drawing and --selftest

        // The form's visible state as text: the tabs, each visible control in order, the status.
        public string Describe()
        {
            StringBuilderLite b = new StringBuilderLite();
            b.Add(Lang.T("app") + " - " + Root);
            List<string> t = new List<string>();
            for (int i = 0; i < tabs.Length; i++) t.Add(i == tab ? "[" + tabs[i].Text + "]" : tabs[i].Text);
            b.Add(string.Join(" | ", t.ToArray()));
            // The tab buttons were already written as one line above, and the window buttons are
            // left out.
            foreach (Control c in Controls)
                if (Array.IndexOf(tabs, c) < 0 && c != btnMin && c != btnCloseX) Describe(b, c);
            // Server details are listed only for the Server tab, which is where PaintInfo draws
            // them.
            if (tab == 0) foreach (string l in Info(Selected)) b.Add(l);
            b.Add(Lang.T("status.title") + ": " + string.Join("; ", StatusLines()));
            if (moved != null) b.Add(Lang.T("moved.status", moved));
            return b.ToString();
        }

        /// <summary>
        /// Hidden controls are skipped along with their children, so only the visible page's
        /// contents appear. A disabled button ends in " -", and the list marks its selected row
        /// with "&gt;".
        /// </summary>
        static void Describe(StringBuilderLite b, Control c)
        {
            if (!c.Visible) return;
            FCheck k = c as FCheck;
            ListBox l = c as ListBox;
            if (c is FButton) b.Add("(" + c.Text + ")" + (c.Enabled ? "" : " -"));
            else if (k != null) b.Add((k.Checked ? "[x] " : "[ ] ") + k.Text);
            else if (l != null) for (int i = 0; i < l.Items.Count; i++) b.Add((i == l.SelectedIndex ? "> " : "  ") + l.Items[i]);
            else if (c.Text.Length > 0) b.Add(c.Text);
            foreach (Control x in c.Controls) Describe(b, x);
        }

        void PaintInfo(Graphics g)
        {
            Zoom.Begin(g);
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
            using (Font f = Art.Ui(9.5f))
            {
                // Starts at 190, just under the list, whose box ends at 178; each detail line
                // takes 20 units.
                float y = 190;
                foreach (string l in Info(Selected)) { Skin.Text(g, l, f, Skin.Txt2, 0f, y); y += 20; }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Zoom.Begin(g);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
            using (Font t = Art.Head(13f)) Skin.Text(g, Lang.T("app").ToUpperInvariant(), t, Skin.Gold, 24f, 16f);
            // The status box on the right, level with the pages; the moved warning goes below it,
            // at 344.
            PaintPanel(g, new Rectangle(552, 136, 264, 200));
            using (Font head = Art.Head(10.5f), f = Art.Ui(10f), small = Art.Ui(9f))
            {
                Skin.Text(g, Lang.T("status.title"), head, Skin.Gold, 568f, 146f);
                string[] lines = StatusLines();
                // The state line is green, amber or red for online, starting or offline;
                // "checking" falls through to Txt2.
                Color c = status[0] == "status.online" ? Skin.OkColor : status[0] == "status.starting" ? Skin.WarnColor
                        : status[0] == "status.offline" ? Skin.BadColor : Skin.Txt2;
                float y = 174;
                for (int i = 0; i < lines.Length; i++) { Skin.Text(g, lines[i], f, i == 1 ? c : Skin.Txt, 568f, y); y += 24; }
                if (moved != null)
                    Skin.Text(g, Lang.T("moved.status", moved), small, Skin.WarnColor, new RectangleF(552f, 344f, 264f, 60f), null);
            }
        }

        // A small dark panel with a gold-tinted rim, as the status box and the AI BOTS box.
        static void PaintPanel(Graphics g, Rectangle box)
        {
            using (GraphicsPath p = Skin.Round(box, 8))
            using (SolidBrush br = new SolidBrush(Skin.PanelSmall))
            using (Pen pen = new Pen(Skin.Mix(Skin.PanelSmall, Skin.Gold, 0.35f)))
            { g.FillPath(br, p); g.DrawPath(pen, p); }
        }

        // The title strip drags the window.
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Zoom.Un maps the press back to unscaled units, so the drag strip is the top 48 units
            // at any zoom. dragFrom stays in client pixels, the same units as e.X and e.Y in
            // OnMouseMove.
            if (e.Button == MouseButtons.Left && Zoom.Un(e.Location).Y < 48) { dragging = true; dragFrom = e.Location; }
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Moves the form by the pointer's offset from the press point. The client point moves
            // with the window, so dragFrom stays valid for the whole drag.
            if (dragging) Location = new Point(Location.X + e.X - dragFrom.X, Location.Y + e.Y - dragFrom.Y);
            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseEventArgs e) { dragging = false; base.OnMouseUp(e); }

        protected override void OnLoad(EventArgs e)
        {
            Zoom.Apply(this);
            base.OnLoad(e);
        }
    }

    // Add... : a server typed by hand.
    public class AddForm : FriendFrame
    {
        /// <summary>
        /// Stays null unless Done accepted the input; AddByHand treats null as cancelled.
        /// </summary>
        public Server Result;
        readonly TextBox txtName, txtAddress, txtPortal, txtGroup;
        /// <summary>
        /// Validation message shown in place of the ports hint; empty until Done rejects a field.
        /// </summary>
        string note = "";

        public AddForm() : base(Lang.T("add.title"))
        {
            txtName = Box(220, 210, 300, 26, false, Art.Ui(11f));
            txtAddress = Box(220, 250, 300, 26, false, Art.Ui(11f));
            txtPortal = Box(220, 290, 300, 26, false, Art.Ui(11f));
            txtGroup = Box(220, 330, 80, 26, false, Art.Ui(11f));
            // Prefilled with the own portal, which already matches the pattern Done requires.
            txtPortal.Text = MainForm.OwnPortal;
            txtGroup.Text = "0";
            Mk(Lang.T("add.go"), BtnKind.Small, 44, 458, 170, 40).Click += delegate { Done(); };
            Mk(Lang.T("btn.close"), BtnKind.Small, 548, 458, 88, 40).Click += delegate { Close(); };
        }

        void Done()
        {
            string name = txtName.Text.Trim(), address = txtAddress.Text.Trim(), portal = txtPortal.Text.Trim();
            // The first failing field wins, in the order name, address, portal, group. The address
            // may hold only letters, digits, dots, colons and hyphens, and the group must parse as
            // a non-negative integer.
            int group = 0;
            // The portal must be one the hosts line may carry (see Hosts.Apply).
            string bad = name.Length == 0 ? "info.name" : !Regex.IsMatch(address, @"^[A-Za-z0-9.:-]+$") ? "info.address"
                : !Regex.IsMatch(portal, @"^[A-Za-z0-9.-]+\.actual\.battle\.net$") ? "info.portal"
                : !int.TryParse(txtGroup.Text.Trim(), out group) || group < 0 ? "info.group" : null;
            // On a rejected field the form stays open and repaints with the message.
            if (bad != null) { note = Lang.T("add.bad", Lang.T(bad)); Invalidate(); return; }
            // Ports are fixed at 1119 and 8085 and are not typed in; the hint line shows them.
            Result = new Server { Name = name, Address = address, Portal = portal, PublicKey = "", RegionGroup = group, LoginPort = 1119, WorldPort = 8085 };
            Close();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            PaintFrame(g, Lang.T("add.title"));
            using (Font f = Art.Ui(10f))
            {
                string[] keys = { "info.name", "info.address", "info.portal", "info.group" };
                for (int i = 0; i < keys.Length; i++) Skin.Text(g, Lang.T(keys[i]), f, Skin.Txt, 44f, 212f + i * 40);
                Skin.Text(g, note.Length > 0 ? note : Lang.T("info.ports", 1119, 8085), f, note.Length > 0 ? Skin.BadColor : Skin.Txt2,
                    new RectangleF(44f, 380f, 592f, 60f), null);
            }
        }
    }
}
