using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace TelroTia
{
    // The setup wizard, run elevated (--setup): the game client and its build, the package's own
    // certificate, its portal pointed at this PC, then repack\install.ps1 with its lines shown.
    public class SetupForm : FriendFrame
    {
        readonly string root, configDir;
        readonly TextBox log;
        readonly ListBox list;
        readonly FButton btnUse, btnBrowse, btnDone;
        /// <summary>
        /// Written by the search thread and read on the window's thread only after BeginInvoke
        /// hands control back.
        /// </summary>
        List<string> found = new List<string>();
        string step = "";
        /// <summary>
        /// True while the search or the install runs. It blocks closing and disables the Close
        /// button through Picking.
        /// </summary>
        bool busy;
        // The client's untested build, dropped from untested-builds.txt once the install finished.
        int untested = -1;

        public SetupForm() : base(Lang.T("setup.title"))
        {
            root = Setup.FindRoot();
            configDir = Path.Combine(root, "config");
            ShowInTaskbar = true;
            // The log and the list occupy the same area; Picking shows one of them at a time.
            log = Box(44, 252, 592, 196, true, Zoom.F("Consolas", 9f));
            log.Multiline = true; log.ScrollBars = ScrollBars.Vertical;
            list = new ListBox();
            list.SetBounds(44, 252, 592, 140);
            list.Font = Art.Ui(10f); list.BorderStyle = BorderStyle.FixedSingle;
            list.BackColor = Skin.PanelMid; list.ForeColor = Skin.Txt;
            Controls.Add(list);
            btnUse = Mk(Lang.T("setup.use"), BtnKind.Small, 44, 404, 200, 36);
            btnBrowse = Mk(Lang.T("btn.browse"), BtnKind.Small, 252, 404, 160, 36);
            btnDone = Mk(Lang.T("btn.close"), BtnKind.Small, 548, 458, 88, 40);
            btnUse.Click += delegate { if (list.SelectedItem != null) Use(list.SelectedItem.ToString(), true); };
            btnBrowse.Click += delegate { Browse(); };
            btnDone.Click += delegate { Close(); };
            // While busy, the close is cancelled, so neither the search nor the install is left
            // without its window.
            FormClosing += delegate (object s, FormClosingEventArgs e) { if (busy) e.Cancel = true; };
            Shown += delegate { Find(); };
            Picking(false);
        }

        void Picking(bool on)
        {
            list.Visible = btnUse.Visible = btnBrowse.Visible = on;
            log.Visible = !on;
            // btnDone follows busy, so each change to busy is followed by a Picking call.
            btnDone.Enabled = !busy;
            Invalidate();
        }

        /// <summary>
        /// The step becomes the heading drawn in OnPaint and is also added to the log.
        /// </summary>
        void Say(string s) { step = s; Line(s); Invalidate(); }
        void Line(string l) { log.AppendText(l + "\r\n"); }

        // A better folder than the saved one, the saved one, else the search.
        void Find()
        {
            busy = true;
            Say(Lang.T("setup.find"));
            Picking(false);
            new Thread(delegate ()
            {
                bool picked;
                string better = Setup.BetterThanSaved(configDir);
                string saved = Setup.ClientBase(Setup.SavedClient(configDir, out picked));
                // The full search runs only when there is neither a better folder nor a saved one.
                // A non-empty result from Ties replaces the found list.
                if (better == null && saved == null)
                {
                    List<string> registered = Setup.BattleNetClients();
                    found = Setup.FindClients(registered);
                    List<string> ties = Setup.Ties(found, registered);
                    if (ties.Count > 0) found = ties;
                }
                BeginInvoke((MethodInvoker)delegate
                {
                    busy = false;
                    // Order of preference: the better folder, then the saved one with its picked
                    // flag, then a single found folder; otherwise the user chooses.
                    if (better != null) Use(better, false);
                    else if (saved != null) Use(saved, picked);
                    else if (found.Count == 1) Use(found[0], false);
                    else Pick();
                });
            }) { IsBackground = true }.Start();
        }

        void Pick()
        {
            list.Items.Clear();
            foreach (string d in found) list.Items.Add(d);
            if (found.Count > 0) list.SelectedIndex = 0;
            Say(Lang.T(found.Count > 0 ? "setup.pick" : "setup.none"));
            Picking(true);
        }

        void Browse()
        {
            using (FolderBrowserDialog d = new FolderBrowserDialog())
            {
                if (d.ShowDialog(this) != DialogResult.OK) return;
                string dir = Setup.ClientBase(d.SelectedPath);
                if (dir != null) Use(dir, true);
                else MessageBox.Show(this, Setup.InstallHint, Lang.T("app"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        // The folder's build is checked, asking where it is not one this server accepts.
        public static bool CheckFolder(IWin32Window owner, string root, string dir, string ask = "build.ask.folder")
        {
            // A ranked build passes at once, and an untested one goes to AskUntested. Any other
            // build asks with No as the default button, naming the first version found, if any.
            if (Setup.FolderRank(dir) >= 0) return true;
            int u = Setup.FolderUntested(dir);
            if (u >= 0) return Setup.AskUntested(owner, Path.Combine(root, "config"), dir, u);
            List<string> versions = Setup.FolderVersions(dir);
            return MessageBox.Show(owner, Setup.AskOtherBuild(dir, versions.Count > 0 ? versions[0] : null, Lang.T(ask)), Lang.T("app"),
                MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.Yes;
        }

        void Use(string dir, bool picked)
        {
            // A rejected folder sends the user back to the list of found folders.
            if (!CheckFolder(this, root, dir)) { Pick(); return; }
            Setup.SaveClient(configDir, dir, picked);
            // Remembered only for builds without a rank; Finished drops it from the untested list
            // after a successful install.
            untested = Setup.FolderRank(dir) < 0 ? Setup.FolderUntested(dir) : -1;
            Picking(false);
            Line(Lang.T("set.folder") + ": " + dir);

            string sha = FriendCert.OwnCaHex(root);
            // -1 means there is no package certificate, 0 means it was already trusted or has just
            // been trusted, and any other value is TrustElevated's failure code.
            int r = sha == null ? -1 : FriendCert.Trusted(sha) ? 0 : FriendCert.TrustElevated(Path.Combine(root, "certs", "ca.pem"), sha);
            Line(sha == null ? Lang.T("setup.nocert") : r == 0 ? Lang.T("setup.cert") : Lang.T("setup.cert.fail", r));
            r = Hosts.Apply(MainForm.OwnPortal, "127.0.0.1");
            Line(r == 0 ? Lang.T("setup.hosts", MainForm.OwnPortal) : Lang.T("setup.hosts.fail", r));

            busy = true;
            Say(Lang.T("setup.install"));
            Picking(false);
            // Output lines and the exit code are marshalled onto the window's thread with
            // BeginInvoke. A false return means the script was not started, so busy is cleared at
            // once.
            if (!ServerOps.Run(Path.Combine(root, "repack"), "install.ps1", "install.ps1", null,
                    delegate (string l) { BeginInvoke((MethodInvoker)delegate { Line(l); }); },
                    delegate (int code) { BeginInvoke((MethodInvoker)delegate { Finished(code); }); }))
            { busy = false; Say(Lang.T("task.busy")); Picking(false); }
        }

        void Finished(int code)
        {
            busy = false;
            // Only an install with exit code 0 removes the untested build from the list.
            if (code == 0 && untested >= 0) Setup.RemoveUntested(configDir, untested.ToString());
            Say(code == 0 ? Lang.T("task.done") : Lang.T("task.failed"));
            Picking(false);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            PaintFrame(g, Lang.T("setup.title"));
            // Two lines: the longest step wraps.
            using (Font f = Art.Head(13f)) Skin.Text(g, step, f, Color.White, new RectangleF(44, 198, 592, 52), null);
        }
    }
}
