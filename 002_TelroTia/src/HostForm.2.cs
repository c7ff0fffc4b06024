using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Management;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace TelroTia
{
    /// <summary>The Host a Server window: name box, code box, buttons and a message area.</summary>
    public class HostForm : FriendFrame
    {
        private readonly string root;
        private readonly HostState st;
        public bool RestartWanted;

        private TextBox txtName, txtCode;
        private FButton btnOn, btnOff, btnCopy, btnDone, btnBuilds, btnMode;
        private int ticks;
        private System.Windows.Forms.Timer ui;
        /// <summary>
        /// Written by the worker thread and read by the UI timer and paint code without locks. Run
        /// only starts a job while it is 0, so only one job runs at a time.
        /// </summary>
        private volatile int work;      // 0 idle, 1 turning on, 2 turning off, 3 refreshing
        private volatile string step = "";
        private volatile string error = "";
        private string note = "";
        private Color noteColor = Color.Empty;
        private int lastWork;

        public HostForm(string root) : base(Lang.T("host.title"))
        {
            this.root = root;
            st = new HostState(root);

            txtName = Box(44, 248, 360, 26, false, Art.Ui(11f));
            txtName.MaxLength = 30;
            txtName.Text = st.Name;
            txtName.Leave += delegate { SaveName(); };
            txtName.KeyDown += delegate(object s, KeyEventArgs e)
            {
                if (e.KeyCode == Keys.Return) { SaveName(); e.SuppressKeyPress = true; }
            };
            txtCode = Box(44, 316, 470, 60, true, Zoom.F("Consolas", 10f));
            txtCode.Multiline = true;
            txtCode.WordWrap = true;
            btnCopy = Mk(Lang.T("host.copy"), BtnKind.Small, 524, 322, 112, 32);
            btnCopy.Click += delegate
            {
                if (txtCode.Text.Length == 0) return;
                try
                {
                    Clipboard.SetText(txtCode.Text);
                    note = Lang.T("host.copied");
                    noteColor = Skin.OkColor;
                }
                catch (Exception) { }
                Invalidate();
            };
            btnOn  = Mk(Lang.T("host.on"),  BtnKind.Small, 44, 458, 124, 40);
            btnOff = Mk(Lang.T("host.off"), BtnKind.Small, 176, 458, 116, 40);
            btnDone = Mk(Lang.T("chat.close"), BtnKind.Small, 560, 458, 76, 40);
            btnMode  = Mk(Lang.T("host.mode.direct"), BtnKind.Small, 300, 458, 126, 40);
            btnMode.Visible = false;
            btnOn.Click  += delegate { TurnOn(); };
            btnOff.Click += delegate { TurnOff(); };
            btnDone.Click += delegate { Close(); };
            btnBuilds = Mk(Lang.T("host.builds"), BtnKind.Small, 434, 458, 118, 40);
            btnBuilds.Click += delegate
            {
                using (UntestedForm f = new UntestedForm(root))
                {
                    f.ShowDialog(this);
                    if (f.Changed && (ServerOps.WorldRunning() || ServerOps.LoginRunning())) RestartWanted = true;
                }
                if (RestartWanted) { note = Lang.T("host.restart"); noteColor = Skin.WarnColor; }
                Invalidate();
            };

            ui = new System.Windows.Forms.Timer();
            ui.Interval = 200;
            ui.Tick += delegate { Tick(); };
            Shown += delegate
            {
                ui.Start();
                // A tunnel that was up must really still be there.
                if (!st.Direct && st.Code.Length > 0 && st.Tunnel == null)
                {
                    st.Code = "";
                    st.Save();
                    Fill();
                }
                if (st.On) Refresh0();
            };
            FormClosing += delegate(object s, FormClosingEventArgs e)
            {
                // Closing is refused while a job runs, so the worker never writes to state or
                // fields of a form that is gone.
                if (work != 0) { e.Cancel = true; return; }
                SaveName();
                ui.Stop();
            };
            Fill();
        }

        private void SaveName()
        {
            // Control characters are removed before trimming. An empty result falls back to the
            // default name, so the stored name is never blank.
            string n = Regex.Replace(txtName.Text, @"[\x00-\x1f]", "").Trim();
            if (n.Length == 0) n = HostState.DefaultName();
            if (n == st.Name) return;
            st.Name = n;
            // The code is rebuilt only when hosting is on. If MakeCode returns null, the old code
            // is kept instead of being cleared.
            if (st.On)
            {
                string c = st.MakeCode();
                if (c != null) st.Code = c;
            }
            st.Save();
            Fill();
        }

        private void Fill()
        {
            bool idle = work == 0;
            bool on = st.On;
            btnOn.Enabled  = idle && !on && !ServerOps.Busy;
            btnOff.Enabled = idle && st.Traces && !ServerOps.Busy;
            // The way of hosting can only change when nothing from a previous turn-on is left
            // behind.
            btnMode.Enabled = idle && !st.Traces; // no changing your mind in the middle of it
            btnMode.Selected = st.Direct;
            txtName.Enabled = idle;
            btnBuilds.Enabled = idle && !ServerOps.Busy;
            txtCode.Text = on ? st.Code : "";
            // The code box and copy button appear only when hosting is on and there is a code to
            // show.
            txtCode.Visible = btnCopy.Visible = on && st.Code.Length > 0;
            btnDone.Enabled = idle;
            Invalidate();
        }

        /// <summary>Bring the code up to date when the address behind it may have changed.</summary>
        private void Refresh0()
        {
            // In tunnel mode the address comes from the tunnel, not from a public IP lookup.
            if (!st.Direct) { CheckTunnel(); return; }
            if (st.AddressSetting != "auto") return;   // pinned by hand, trust that
            Run(3, delegate
            {
                step = Lang.T("host.step.address");
                string ip = NetInfo.PublicIp();
                // A null result means the lookup failed. In that case the stored address and code
                // stay as they are.
                if (ip != null && ip != st.Public)
                {
                    st.Public = ip;
                    string c = st.MakeCode();
                    if (c != null && c != st.Code) { st.Code = c; note = Lang.T("host.newaddress"); noteColor = Skin.WarnColor; }
                    st.Save();
                }
            });
        }

        private void Run(int what, ThreadStart job)
        {
            if (work != 0) return;
            work = what;
            // The UI thread keeps its own copy of the job kind. When work is back at 0 but
            // lastWork is not, Tick knows a job has just ended and which kind it was.
            lastWork = what;
            error = "";
            step = "";
            Thread t = new Thread(delegate()
            {
                try { job(); }
                catch (Exception e) { error = e.Message; }
                // Reset after both success and failure, because the catch swallows the exception.
                // Tick shows the outcome from error being empty or not.
                work = 0;
            });
            t.IsBackground = true;
            t.Start();
            Fill();
        }

        private Dictionary<string, string> Script(string args)
        {
            Dictionary<string, string> res = new Dictionary<string, string>();
            List<string> lines = new List<string>();
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                int code = -1;
                bool ok = ServerOps.Run(Path.Combine(root, "repack"), "HostForOthers.ps1",
                    "HostForOthers.ps1", args,
                    delegate(string l)
                    {
                        lock (lines) lines.Add(l);
                        Match m = Regex.Match(l ?? "", @"^HOST_([A-Z]+)=(.*)$");
                        if (m.Success) lock (res) res[m.Groups[1].Value] = m.Groups[2].Value.Trim();
                    },
                    delegate(int c) { code = c; done.Set(); });
                if (!ok) throw new Exception(Lang.T("task.busy"));
                // This blocks the calling thread until the exit callback fires. It is only called
                // from Run jobs, so it never blocks the UI thread.
                done.WaitOne();
                // A run that exits 0 but never printed HOST_STATE still counts as a failure.
                if (code != 0 || !res.ContainsKey("STATE"))
                {
                    string msg = "";
                    // The last non-blank line that is not a HOST_ line is taken as the reason,
                    // since the error usually comes last.
                    lock (lines) for (int i = lines.Count - 1; i >= 0; i--)
                        if (lines[i] != null && lines[i].Trim().Length > 0 && !lines[i].StartsWith("HOST_"))
                        { msg = lines[i].Trim(); break; }
                    throw new Exception(Lang.T("host.err.script", msg));
                }
                return res;
            }
        }

        /// <summary>Keep the code right if the tunnel has come back with another address, and
        /// clear it when the tunnel is gone.</summary>
        private void CheckTunnel()
        {
            if (st.Direct || work != 0 || st.Code.Length == 0) return;
            string c = st.MakeCode();
            // A null code with the tunnel still present is taken as temporary and left alone. Only
            // a tunnel that is truly gone clears the code.
            if (c == null)
            {
                if (st.Tunnel == null)
                {
                    st.Code = "";
                    st.Save();
                    error = Lang.T("tunnel.err.ended");
                    Fill();
                }
                return;
            }
            if (c != st.Code)
            {
                st.Code = c;
                st.Save();
                note = Lang.T("tunnel.newcode");
                noteColor = Skin.WarnColor;
                Fill();
            }
        }

        private void TurnOn()
        {
            SaveName();
            if (!st.Traces)
            {
                bool portForward = File.Exists(Path.Combine(Path.Combine(root, "server"), "bnetserver.conf"));
                DialogResult dr = MessageBox.Show(Lang.T(portForward ? "host.ask.way" : "host.ask.way.tunnelonly"),
                    Lang.T("app"), portForward ? MessageBoxButtons.YesNoCancel : MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
                if (dr == DialogResult.Cancel) return;
                // Yes picks the tunnel and No picks direct. Without bnetserver.conf the dialog has
                // only OK/Cancel, so direct can never be chosen.
                st.Direct = portForward && dr == DialogResult.No;
                st.Save();
            }
            if (!st.Direct) { TurnOnTunnel(); return; }
            // Ask before the server is opened to the internet.
            if (MessageBox.Show(Lang.T("host.ask.on"), Lang.T("app"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return;
            note = ""; noteColor = Color.Empty;
            Run(1, delegate
            {
                step = Lang.T("host.step.script");
                Dictionary<string, string> r = Script("-On -Address auto -NoRestart");
                st.Public = r.ContainsKey("PUBLIC") ? r["PUBLIC"] : "";
                st.Lan = r.ContainsKey("LAN") ? r["LAN"] : "";
                step = Lang.T("host.step.router");
                string ext = null;
                // Mapping is skipped without a LAN address, which leaves an empty list. That list
                // then differs from the port count, so the manual-forward note is shown.
                st.Mapped = st.Lan.Length > 0 ? Upnp.Map(st.Lan, out ext) : new List<int>();
                st.External = ext ?? "";
                // State is saved before the empty-code check, so what the script and router did is
                // recorded even when this step throws.
                st.Code = st.MakeCode() ?? "";
                st.Save();
                if (st.Code.Length == 0) throw new Exception(Lang.T("host.err.nocode"));
                // Every port in Upnp.Ports has to be mapped before the router is reported as done.
                if (st.Mapped.Count == Upnp.Ports.Length)
                {
                    if (st.External.Length > 0 && NetInfo.Private(st.External))
                    { note = Lang.T("host.cgnat"); noteColor = Skin.BadColor; }
                    else { note = Lang.T("host.router.ok"); noteColor = Skin.OkColor; }
                }
                else { note = Lang.T("host.router.manual", st.Lan); noteColor = Skin.WarnColor; }
                // A private public address overrides whichever router note was set above.
                if (NetInfo.Private(st.Public)) { note = Lang.T("host.cgnat"); noteColor = Skin.BadColor; }
                RestartWanted = ServerOps.WorldRunning() || ServerOps.LoginRunning();
            });
        }

        /// <summary>Turning on by tunnel. Nothing is asked of the router; the code carries the
        /// tunnel's address.</summary>
        private void TurnOnTunnel()
        {
            if (MessageBox.Show(Lang.T("tunnel.ask.on"), Lang.T("app"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
            note = ""; noteColor = Color.Empty;
            Run(1, delegate
            {
                RestartWanted = false;
                // A port forward left from direct hosting is undone before the tunnel comes up.
                if (st.DirectTraces)
                {
                    step = Lang.T("host.step.script");
                    UndoDirect();
                    // This is set only when direct hosting was undone; a tunnel alone asks for no
                    // restart.
                    RestartWanted = ServerOps.WorldRunning() || ServerOps.LoginRunning();
                }
                step = Lang.T("tunnel.step.check");
                if (!Cloudflared.Reachable()) throw new Exception(Lang.T("tunnel.err.blocked"));
                if (!Cloudflared.Ready(root))
                {
                    step = Lang.T("tunnel.step.download", 0);
                    Cloudflared.Ensure(root, delegate(int pc) { step = Lang.T("tunnel.step.download", pc); });
                }
                step = Lang.T("tunnel.step.open");
                TunnelHost.Start(root);
                // Wait for the tunnel to be ready before the code is made.
                TunnelHost.WaitReady(root, 60);
                // An empty code here means the tunnel gave no usable address after the wait. That
                // is reported as a failure.
                st.Code = st.MakeCode() ?? "";
                st.Save();
                if (st.Code.Length == 0) throw new Exception(Lang.T("host.err.nocode"));
                note = Lang.T("tunnel.ok"); noteColor = Skin.OkColor;
            });
        }

        /// <summary>Undo the port forward: run the script's off step and remove the router
        /// mappings. Problems the script reports are thrown after the state is saved.</summary>
        private void UndoDirect()
        {
            Dictionary<string, string> r = Script("-Off -NoRestart");
            // Mappings are only removed when some were made. With no LAN address, null is passed
            // to Unmap.
            if (st.Mapped.Count > 0)
            {
                step = Lang.T("host.step.router");
                Upnp.Unmap(st.Lan.Length > 0 ? st.Lan : null, st.Mapped);
            }
            // Local records are cleared and saved even when the script reports problems, so
            // nothing is thought to be still forwarded.
            st.Mapped.Clear();
            st.Public = "";
            st.External = "";
            st.Save();
            string problems;
            if (r.TryGetValue("PROBLEMS", out problems) && problems.Length > 0)
                throw new Exception(Lang.T("host.err.script", problems));
        }

        private void TurnOff()
        {
            note = ""; noteColor = Color.Empty;
            // Without direct-hosting traces only the tunnel needs closing.
            if (!st.DirectTraces) { Run(2, delegate
            {
                step = Lang.T("tunnel.step.close");
                TunnelHost.Stop(root);
                st.Code = "";
                st.Save();
                note = Lang.T("tunnel.done.off"); noteColor = Skin.OkColor;
                RestartWanted = false;
            }); return; }
            Run(2, delegate
            {
                if (st.Tunnel != null) TunnelHost.Stop(root);   // belt and braces
                step = Lang.T("host.step.script");
                // The code is cleared before UndoDirect, so if that throws, the saved state no
                // longer shows a code.
                st.Code = "";
                UndoDirect();
                note = Lang.T("host.done.off"); noteColor = Skin.OkColor;
                RestartWanted = ServerOps.WorldRunning() || ServerOps.LoginRunning();
            });
        }

        private void Tick()
        {
            if (work == 0 && lastWork != 0)
            {
                int was = lastWork;
                lastWork = 0;
                // A finished turn-on shows its done message. A finished turn-off clears the step
                // line. A refresh (3) is handled below and never touches the restart or start
                // notes.
                if (error.Length == 0 && was != 3) step = was == 1 ? Lang.T("host.done.on") : "";
                // Notes are appended after the job's own note with a newline, so a router or
                // tunnel message stays visible above them.
                if (error.Length == 0 && RestartWanted && was != 3)
                    note = (note.Length > 0 ? note + "\n" : "") + Lang.T("host.restart");
                else if (error.Length == 0 && was == 1)
                    note = (note.Length > 0 ? note + "\n" : "") + Lang.T("host.start");
                if (was == 3) step = "";
                Fill();
            }
            // While a job runs, only the status band is repainted, five times a second, so step
            // text such as download percentages keeps up.
            if (work != 0) { Invalidate(Zoom.R(new Rectangle(24, 190, 632, 40))); return; }
            // At a 200 ms interval, every 25th tick is about every 5 seconds. The tunnel check
            // only happens while idle; CheckTunnel also returns if a job is running.
            if (++ticks % 25 == 0) CheckTunnel();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Paint0(g, Lang.T("host.title"));
            bool on = st.On;
            // Priority order is: the running step, then failure, then the last finished step, then
            // the on/off state.
            string line = work != 0 ? step
                : error.Length > 0 ? Lang.T("host.failed")
                : step.Length > 0 ? step
                : on ? Lang.T("host.state.on", st.Name) : Lang.T("host.state.off");
            using (Font f = Art.Head(13f))
                Skin.Text(g, line, f, error.Length > 0 ? Skin.BadColor : Color.White, new RectangleF(44, 198, 592, 26));

            using (Font f = Art.Ui(10f))
            using (Font fs = Art.Ui(9f))
            {
                Skin.Text(g, Lang.T("host.name"), fs, Skin.Txt2, 44, 230);
                Skin.Text(g, Lang.T("host.name.note"), fs, Skin.Txt2, new RectangleF(414, 246, 222, 34));
                if (on && st.Code.Length > 0)
                {
                    Skin.Text(g, Lang.T("host.code"), fs, Skin.Txt2, 44, 297);
                    // Say what the code points at.
                    string at = st.AddressSetting == "auto" || st.AddressSetting == null ? st.Public : st.AddressSetting;
                    TunnelState tun = st.Direct ? null : st.Tunnel;
                    string how = st.Direct ? Lang.T("host.where", at, st.Lan)
                        : Lang.T("tunnel.where", tun != null ? tun.Label + ".trycloudflare.com" : "");
                    Skin.Text(g, how, fs, Skin.Txt2, new RectangleF(44, 380, 592, 18));
                }
                else
                {
                    Skin.Text(g, Lang.T(st.Direct ? "host.what" : "tunnel.what"), f, Skin.Txt, new RectangleF(44, 292, 592, 74));
                }
                string msg = error.Length > 0 ? error : note;
                Color c = error.Length > 0 ? Skin.BadColor : noteColor == Color.Empty ? Skin.Txt2 : noteColor;
                // With no error or note, this space shows a standing hint that depends on whether
                // hosting is on and which way is chosen.
                if (msg.Length == 0) { msg = on ? Lang.T("host.accounts") : Lang.T(st.Direct ? "host.safety" : "tunnel.safety"); c = Skin.Txt2; }
                Skin.Text(g, msg, fs, c, new RectangleF(44, 400, 592, 56));
            }
        }
    }
}
