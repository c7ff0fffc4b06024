/*
 * Runs the launcher's bot and AI-bot controls inside the main window. BotPlaces builds the
 * controls and hooks their events. On Shown, BotsAtStart checks the bot size, AiLook takes a first
 * reading and a 200 ms timer starts. AiLook reads state on a background thread into a new AiState
 * and swaps it into ai on the window thread; the buttons, the AI box and the paint code read only
 * that snapshot. AiStart runs AiWork on its own thread, which reports back only through aiDoing
 * and aiLaterOff. AiTick then notices the finish, writes the note, may offer RestartServer, and
 * reads the state again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace TelroTia
{
    // The main window's bot places: Bots / settings and Auto-restart on the Server tab, the AI BOTS
    // box, and the AI bots tab.
    public partial class MainForm
    {
        // What the AI bots place shows, read off the window's thread.
        class AiState
        {
            /// <summary>
            /// Each AiLook builds a fresh instance on a worker thread and swaps it in whole, so the
            /// window thread never sees half of one reading.
            /// </summary>
            public AiChoice Choice = new AiChoice();
            public bool RealmOn, Running, OldChat, World, AutoRestart;
            public string RealmModel = "", OldModel = "";
            /// <summary>
            /// Non-null when AiBots.Other returns a setup. While it is set, AiButtons disables
            /// every AI control and the state lines show its model and workers.
            /// </summary>
            public AiOther Other;
            public List<string> Pulled;     // null while Ollama does not answer
        }

        FButton btnBots, btnAutoRestart, btnAiOn, btnAiOff, btnAiRemove;
        FButton[] aiPick;
        FCheck chkSwear;
        Panel aiBox;
        /// <summary>
        /// aiTiers, aiPick and the tier captions in PaintAi share one index. aiTier is the selected
        /// tier's Key, and aiSuggest is the one AiBots.Suggest picked for this card's memory.
        /// </summary>
        List<AiTier> aiTiers;
        int vramGb, ramGb;
        string aiSuggest, aiTier;
        AiState ai = new AiState();
        /// <summary>
        /// aiRead turns true once the first reading has been shown. aiLooking keeps a second AiLook
        /// from starting while one is still out.
        /// </summary>
        bool aiRead, aiLooking;
        AiWork aiWork;
        /// <summary>
        /// Written by both threads. AiStart sets it positive and the worker sets it negative when
        /// done. Only AiTick resets it to 0, and that reset is what lets a new AiStart through.
        /// </summary>
        volatile int aiDoing;           // 1 turning on, 2 off, 3 removing; negative once finished
        /// <summary>
        /// Written by the worker just before aiDoing turns negative, so AiTick finds it set when it
        /// notices the finish.
        /// </summary>
        volatile List<string> aiLaterOff;
        string aiNote = "", serverNote = "";
        Color aiNoteColor, serverNoteColor;
        /// <summary>
        /// Where the guide link was last painted, in unzoomed units. The page click converts the
        /// mouse point with Zoom.Un before testing it.
        /// </summary>
        Rectangle rcGuide;
        System.Windows.Forms.Timer aiTimer;
        /// <summary>
        /// Counts the 200 ms timer ticks. Every 15th tick (3 s) rereads the state, and PaintAi uses
        /// the count to move the indeterminate bar.
        /// </summary>
        int aiTicks;

        partial void BotPlaces()
        {
            // Bots and auto-restart work on the repack's files, so in a launcher-only install both
            // buttons stay disabled.
            bool repack = !Setup.LauncherOnly(Root);
            btnBots = Mk(pageServer, Lang.T("btn.settingsfile"), BtnKind.Small, 0, 300, 200, 34);
            btnBots.Click += delegate { OpenBots(); };
            btnAutoRestart = Mk(pageServer, Lang.T("btn.autorestart"), BtnKind.Small, 212, 300, 150, 34);
            btnAutoRestart.Click += delegate { AutoRestart(); };
            btnBots.Enabled = btnAutoRestart.Enabled = repack;
            pageServer.Paint += delegate (object s, PaintEventArgs e) { PaintServerBots(e.Graphics); };

            aiBox = new Panel();
            aiBox.SetBounds(552, 408, 264, 54);
            aiBox.BackColor = Color.Transparent;
            aiBox.Cursor = Cursors.Hand;
            aiBox.Paint += delegate (object s, PaintEventArgs e) { PaintAiBox(e.Graphics); };
            // A click on the box switches to tab 2 and refreshes the reading at once.
            aiBox.Click += delegate { ShowTab(2); AiLook(); };
            Controls.Add(aiBox);
            AiBoxText();

            ramGb = BotChat.RamGb();
            vramGb = AiBots.VramGb();
            aiTiers = AiBots.Tiers(Root);
            // The suggested tier starts selected; the first AiLook replaces it with the saved tier
            // when that tier is on.
            aiSuggest = aiTier = AiBots.Suggest(aiTiers, vramGb);
            aiPick = new FButton[aiTiers.Count];
            for (int i = 0; i < aiPick.Length; i++)
            {
                // Copied on each pass so each tier button's handler keeps its own tier key.
                string key = aiTiers[i].Key;
                aiPick[i] = Mk(pageAi, Lang.T("ai.tier." + key), BtnKind.Small, i * 130, 76, 122, 34);
                aiPick[i].Click += delegate { aiTier = key; AiButtons(); };
            }
            chkSwear = new FCheck();
            chkSwear.Text = Lang.T("ai.swear");
            chkSwear.SetBounds(0, 152, 512, 24);
            chkSwear.Click += delegate { AiButtons(); };
            pageAi.Controls.Add(chkSwear);
            btnAiOn = Mk(pageAi, Lang.T("ai.on.download"), BtnKind.Small, 0, 366, 200, 40);
            btnAiOff = Mk(pageAi, Lang.T("ai.off"), BtnKind.Small, 210, 366, 140, 40);
            btnAiRemove = Mk(pageAi, Lang.T("ai.remove"), BtnKind.Small, 360, 366, 152, 40);
            btnAiOn.Click += delegate { AiStart(1); };
            btnAiOff.Click += delegate { AiStart(2); };
            btnAiRemove.Click += delegate
            {
                if (MessageBox.Show(this, Lang.T("ai.ask.remove"), Lang.T("app"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) AiStart(3);
            };
            pageAi.Paint += delegate (object s, PaintEventArgs e) { PaintAi(e.Graphics); };
            pageAi.MouseClick += delegate (object s, MouseEventArgs e)
            {
                if (rcGuide.Contains(Zoom.Un(e.Location))) ShowFile(AiBots.Guide(Root), false);
            };
            AiButtons();

            aiTimer = new System.Windows.Forms.Timer();
            aiTimer.Interval = 200;
            aiTimer.Tick += delegate { AiTick(); };
            // Nothing runs before the window is shown: first the bot check, then the first state
            // reading, then the timer.
            Shown += delegate { BotsAtStart(); AiLook(); aiTimer.Start(); };
            FormClosing += delegate (object s, FormClosingEventArgs e)
            {
                // A running download is stopped only when the user agrees.
                if (aiDoing <= 0) return;
                // No keeps the window open; Yes aborts the running work and lets the close go on.
                if (MessageBox.Show(this, Lang.T("ai.ask.cancel"), Lang.T("app"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                    e.Cancel = true;
                else aiWork.Abort();
            };
            FormClosed += delegate { aiTimer.Stop(); };
        }

        // ---- Bots / settings, the start's bot checks and auto-restart

        void OpenBots()
        {
            // The dialog opens files through ShowFile with wait set, so it sits until the editor
            // closes. A changed bot count then restarts a running server.
            using (BotCountForm f = new BotCountForm(Root, delegate (string file) { ShowFile(file, true); }))
            {
                f.ShowDialog(this);
                if (f.Changed) RestartServer();
            }
        }

        // The file in the system's text editor; wait keeps the window until the editor is closed.
        static void ShowFile(string file, bool wait)
        {
            try
            {
                // The path is quoted so spaces survive. Any failure to start the editor is
                // ignored, and with wait the window thread blocks until the editor exits.
                using (Process p = Process.Start(new ProcessStartInfo("notepad.exe", "\"" + file + "\"") { UseShellExecute = true }))
                    if (wait && p != null) p.WaitForExit();
            }
            catch (Exception) { }
        }

        // Old bot numbers become a size, a low-memory PC gets Low when nothing is chosen, and a size
        // too big for this PC is asked about once per setting.
        void BotsAtStart()
        {
            if (Setup.LauncherOnly(Root)) return;
            string key, size;
            try
            {
                // Any failure in these steps skips the check silently. size comes back null when
                // nothing needs asking about.
                BotCount.MigrateOld(Root);
                BotCount.PickForPc(Root, ramGb);
                size = BotCount.TooMany(Root, ramGb, out key);
            }
            catch (Exception) { return; }
            // bots-toomany.txt remembers the key last asked about, and a matching key returns
            // without asking. The key is written before the question, so a No is not asked again
            // for the same setting.
            string asked = Path.Combine(configDir, "bots-toomany.txt");
            if (size == null || File.Exists(asked) && File.ReadAllText(asked).Trim() == key) return;
            Directory.CreateDirectory(configDir);
            File.WriteAllText(asked, key);
            if (MessageBox.Show(this, Lang.T("bots.toomany", ramGb, size), Lang.T("app"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return;
            List<string> laterOff;
            // Yes writes 0 through BotCount.Write and then restarts a running server.
            BotCount.Write(Root, 0, out laterOff);
            RestartServer();
        }

        // A setting the server reads at its start: a running server is restarted through the
        // restart script, with note said, where one is set; else it is said that the setting
        // waits for the next restart.
        void RestartServer(string note = null)
        {
            string script = DevOverrides.RestartScript(Root);
            // A stopped server reads the setting at its next start, so there is nothing to do
            // here.
            if (!ServerOps.WorldRunning()) return;
            if (script == null)
            {
                MessageBox.Show(this, Lang.T("ai.done.next.restart"), Lang.T("app"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // Run returning false means the script did not start, which is shown as busy. Its exit
            // callback is marshalled onto the window thread, with code 0 meaning done; a failing
            // BeginInvoke is ignored.
            if (!ServerOps.Run(Path.Combine(Root, "repack"), Lang.T("task.restart"), script, null, null, delegate (int code)
                {
                    try { BeginInvoke((MethodInvoker)delegate { ServerNote(code == 0 ? "task.done" : "task.failed", code == 0 ? Skin.OkColor : Skin.BadColor); }); }
                    catch (Exception) { }
                }))
                ServerNote("task.busy", Skin.WarnColor);
            else
            {
                ServerNote("task.restart", Skin.Txt2);
                // The extra note is shown only once the restart has actually started.
                if (note != null) MessageBox.Show(this, note, Lang.T("app"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        void ServerNote(string key, Color c) { serverNote = Lang.T(key); serverNoteColor = c; pageServer.Invalidate(); }

        void AutoRestart()
        {
            try
            {
                bool on = ServerOps.AutoRestartRunning();
                if (on) ServerOps.StopAutoRestart();
                else ServerOps.StartAutoRestart(Path.Combine(Root, "repack"));
                // The new state is stored at once so the server hint changes without waiting for
                // the next AiLook.
                ai.AutoRestart = !on;
                ServerNote(on ? "task.autorestoff" : "task.autoreston", on ? Skin.Txt2 : Skin.OkColor);
            }
            catch (Exception ex) { serverNote = ex.Message; serverNoteColor = Skin.BadColor; pageServer.Invalidate(); }
        }

        void PaintServerBots(Graphics g)
        {
            // The page's transform is set aside and Zoom is applied from scratch. It is restored
            // afterwards so other painting on the page is unaffected.
            GraphicsState st = g.Save();
            g.ResetTransform();
            Zoom.Begin(g);
            using (Font f = Art.Ui(9f))
            {
                Skin.Text(g, Lang.T("server.hint", Lang.T(ai.AutoRestart ? "server.on" : "server.off")), f, Skin.Txt2, new RectangleF(0, 340, 512, 34));
                if (serverNote.Length > 0) Skin.Text(g, serverNote, f, serverNoteColor, new RectangleF(0, 374, 512, 36));
            }
            g.Restore(st);
        }

        // ---- AI bots

        void AiLook()
        {
            // Only one reading runs at a time; aiLooking is cleared in the window-thread callback.
            if (aiLooking) return;
            aiLooking = true;
            // Ollama is asked only for the AI bots tab: at exit Mono waits for a request under way.
            bool ask = pageAi.Visible;
            // The reading runs off the window thread. Any exception leaves the remaining fields at
            // their defaults, with Pulled null.
            new Thread(delegate ()
            {
                AiState s = new AiState();
                try
                {
                    s.Choice = AiBots.Load(Root);
                    s.RealmOn = AiBots.RealmOn(Root, out s.RealmModel);
                    s.Other = AiBots.Other(Root);
                    s.Running = AiBots.IsRunning(Root);
                    s.OldChat = AiBots.OldChatOn(Root, out s.OldModel);
                    s.World = ServerOps.WorldRunning();
                    s.AutoRestart = ServerOps.AutoRestartRunning();
                    if (ask && BotChat.Answering()) s.Pulled = BotChat.Models();
                }
                catch (Exception) { }
                try
                {
                    // The new snapshot is swapped in on the window thread, where every reader of
                    // ai runs.
                    BeginInvoke((MethodInvoker)delegate
                    {
                        ai = s;
                        aiLooking = false;
                        // The first read shows the saved choice.
                        if (!aiRead && s.Choice.On && AiBots.Find(aiTiers, s.Choice.Tier) != null) aiTier = s.Choice.Tier;
                        // The swear box takes the saved value only on the first reading, so the
                        // 3-second refreshes never undo a change that has not been applied yet.
                        if (!aiRead) { chkSwear.Checked = s.Choice.Swearing; chkSwear.Invalidate(); }
                        aiRead = true;
                        AiButtons();
                        AiBoxText();
                        aiBox.Invalidate();
                        pageServer.Invalidate();
                    });
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        void AiButtons()
        {
            // can requires no job running, a repack install and no Other setup. It gates the tier
            // buttons, the swear box, Turn on and Remove.
            bool idle = aiDoing == 0, can = idle && !Setup.LauncherOnly(Root) && ai.Other == null;
            for (int i = 0; i < aiPick.Length; i++) { aiPick[i].Selected = aiTiers[i].Key == aiTier; aiPick[i].Enabled = can; aiPick[i].Invalidate(); }
            chkSwear.Enabled = can;
            AiTier t = AiBots.Find(aiTiers, aiTier);
            AiChoice c = ai.Choice;
            // Caption order: if the saved choice is already on with this tier and swear setting,
            // the caption is "again". If it is on with other settings, "change". If the model is
            // already pulled, plain "on". Otherwise, Pulled null included, "download".
            btnAiOn.Text = Lang.T(c.On && c.Tier == aiTier && c.Swearing == chkSwear.Checked ? "ai.on.again"
                : c.On ? "ai.on.change" : ai.Pulled != null && BotChat.Has(ai.Pulled, t.Model) ? "ai.on" : "ai.on.download");
            btnAiOn.Enabled = btnAiRemove.Enabled = can;
            // Off also needs something to turn off: the saved choice being on, or the realm being
            // set on.
            btnAiOff.Enabled = can && (c.On || ai.RealmOn);
            pageAi.Invalidate();
        }

        void AiStart(int what)
        {
            if (aiDoing != 0) return;
            AiTier t = AiBots.Find(aiTiers, aiTier);
            // The choice is loaded from disk. Turning on overwrites tier, model, workers and
            // swearing from the selected tier and the box; off and remove pass the choice on as
            // stored.
            AiChoice c = AiBots.Load(Root);
            if (what == 1) { c.Tier = t.Key; c.Model = t.Model; c.Workers = t.Workers; c.Swearing = chkSwear.Checked; }
            AiWork w = new AiWork(Root);
            // Stored before the thread starts, so FormClosing, PaintAi and AiTick reach this job's
            // AiWork.
            aiWork = w;
            aiLaterOff = null;
            aiNote = "";
            aiDoing = what;
            new Thread(delegate ()
            {
                List<string> later = null;
                try
                {
                    if (what == 1) w.TurnOn(c, out later);
                    else if (what == 2) w.TurnOff(c, out later);
                    else w.RemoveAll(c, aiTiers, out later);
                }
                catch (Exception e) { if (!w.Cancel) w.Error = e.Message; }
                // aiLaterOff is set before aiDoing turns negative, and AiTick reads the two in the
                // opposite order. A cancelled job leaves Error untouched so AiTick reports the
                // cancellation instead.
                aiLaterOff = later;
                aiDoing = -what;
            }) { IsBackground = true }.Start();
            // aiDoing is already set, so this disables the controls until AiTick notices the
            // finish.
            AiButtons();
        }

        void AiTick()
        {
            if (aiDoing < 0)
            {
                // was recovers the job number, so -2 gives 2, turning off.
                int was = -aiDoing;
                AiWork w = aiWork;
                // Reset before the note and any question box, so ticks that fire while the box is
                // open do not handle the same finish again.
                aiDoing = 0;
                if (w.Cancel) { aiNote = Lang.T("ai.cancelled"); aiNoteColor = Skin.WarnColor; }
                else if (w.Error.Length > 0) { aiNote = w.Error; aiNoteColor = Skin.BadColor; }
                else
                {
                    // The choice is read back from disk so the message names the model and tier
                    // actually saved.
                    AiChoice c = AiBots.Load(Root);
                    aiNote = was == 1 ? Lang.T("ai.done.on", c.Model, Lang.T("ai.tier." + c.Tier)) : Lang.T(was == 2 ? "ai.done.off" : "ai.done.removed");
                    List<string> later = aiLaterOff;
                    if (later != null && later.Count > 0) aiNote += " " + Lang.T("ai.later", string.Join(", ", later.ToArray()));
                    bool up = ServerOps.WorldRunning();
                    aiNote += " " + Lang.T(up ? "ai.done.next.restart" : "ai.done.next");
                    aiNoteColor = Skin.OkColor;
                    // With the world running, the user may restart it now; otherwise the note says
                    // the change applies at the next start.
                    if (up && MessageBox.Show(this, Lang.T("ai.ask.restart"), Lang.T("app"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                        RestartServer();
                }
                AiLook();
            }
            // While a job runs, the tab repaints every tick so Step, Detail and the bar move.
            if (aiDoing > 0 && pageAi.Visible) pageAi.Invalidate();
            if (++aiTicks % 15 == 0) AiLook();
        }

        string TierName(string key) { return Lang.T("ai.tier." + key); }

        // The state line and the one under it: what is set, and whether it runs.
        string[] AiStateLines()
        {
            AiState s = ai;
            if (s.Other != null)
                return new[] { Lang.T("ai.state.other"), s.RealmOn ? Lang.T("ai.run.other", s.Other.Model, s.Other.Workers) : Lang.T("ai.run.other.realmoff") };
            // For a saved choice, the second line gives the first reason found: running, realm
            // off, world down, then whether Python is ready.
            if (s.Choice.On)
                return new[] { Lang.T("ai.state.on", s.Choice.Model, TierName(s.Choice.Tier)),
                    Lang.T(s.Running ? "ai.run.on" : !s.RealmOn ? "ai.run.realmoff" : !s.World ? "ai.run.withserver"
                        : AiBots.PythonReady(Root) ? "ai.run.starting" : "ai.run.nopython") };
            return new[] { s.OldChat ? Lang.T("ai.state.oldchat", s.OldModel) : Lang.T("ai.state.off"), "" };
        }

        // The box's state, also its Text for Describe.
        void AiBoxText() { aiBox.Text = ai.Other != null ? Lang.T("ai.box.other") : ai.Choice.On ? Lang.T("ai.box.on", ai.Choice.Model) : Lang.T("ai.box.off"); }

        void PaintAiBox(Graphics g)
        {
            Zoom.Begin(g);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
            PaintPanel(g, new Rectangle(0, 0, 264, 54));
            using (Font head = Art.Head(10.5f), f = Art.Ui(9.5f))
            {
                Skin.Text(g, Lang.T("ai.box"), head, Skin.Gold, 16f, 6f);
                Skin.Text(g, aiBox.Text, f, ai.Choice.On || ai.Other != null ? Skin.OkColor : Skin.Txt2, 16f, 29f);
            }
        }

        void PaintAi(Graphics g)
        {
            Zoom.Begin(g);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
            AiTier t = AiBots.Find(aiTiers, aiTier);
            AiWork w = aiWork;
            using (Font f = Art.Ui(9f), small = Art.Ui(8.5f), head = Art.Head(11f))
            {
                Skin.Text(g, Lang.T("ai.what"), f, Skin.Txt, new RectangleF(0, 0, 512, 50));
                Skin.Text(g, vramGb > 0 ? Lang.T("ai.pc.card", vramGb, ramGb, TierName(aiSuggest)) : Lang.T("ai.pc.nocard", ramGb, TierName(aiSuggest)),
                    f, Skin.Txt2, new RectangleF(0, 54, 512, 18));
                using (StringFormat sf = new StringFormat { Alignment = StringAlignment.Center })
                    for (int i = 0; i < aiTiers.Count; i++)
                    {
                        AiTier x = aiTiers[i];
                        // Tiers with MinVram 0 get the no-card label.
                        string need = x.MinVram > 0 ? Lang.T("ai.need.card", x.MinVram) : Lang.T("ai.need.cpu");
                        Skin.Text(g, x.Model + ", " + x.Gb.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture) + " GB\n"
                            + need + (x.Key == aiSuggest ? ", " + Lang.T("ai.suggested") : ""),
                            small, x.Key == aiSuggest ? Skin.Gold : Skin.Txt2, new RectangleF(i * 130 - 4, 112, 130, 36), sf);
                    }
                string[] state = AiStateLines();
                Skin.Text(g, state[0], head, Color.White, new RectangleF(0, 182, 512, 22));
                Skin.Text(g, state[1], f, Skin.Txt2, new RectangleF(0, 206, 512, 18));
                if (aiDoing > 0 && w != null)
                {
                    Skin.Text(g, w.Step, f, Color.White, new RectangleF(0, 230, 512, 18));
                    Rectangle bar = new Rectangle(0, 252, 512, 16);
                    using (SolidBrush bg = new SolidBrush(Color.FromArgb(6, 4, 3))) g.FillRectangle(bg, bar);
                    using (Pen bp = new Pen(Skin.B2, 2)) g.DrawRectangle(bp, 1, bar.Y + 1, bar.Width - 2, bar.Height - 2);
                    float p = w.Progress;
                    // With a known Progress the bar fills (512 - 8) * p pixels, capped at full
                    // width, so p = 0.5 gives 252. With a negative Progress a 40-pixel block
                    // slides instead at x0 = 4 + (aiTicks * 9) % 464, so tick 60 puts it at 4 +
                    // 540 % 464 = 80.
                    int fill = p >= 0 ? (int)((bar.Width - 8) * Math.Min(1f, p)) : 40;
                    int x0 = p >= 0 ? 4 : 4 + (aiTicks * 9) % (bar.Width - 48);
                    using (SolidBrush fb = new SolidBrush(Skin.Mix(Skin.Gem2, Color.White, 0.25f))) g.FillRectangle(fb, x0, bar.Y + 4, fill, bar.Height - 8);
                    Skin.Text(g, w.Error.Length > 0 ? w.Error : w.Detail, f, w.Error.Length > 0 ? Skin.BadColor : Skin.Txt2, new RectangleF(0, 272, 512, 36));
                }
                else
                {
                    // The first note that applies is shown: repack needed, the Other setup, the
                    // last job's note, the download size when Turn on would download, or else the
                    // stays-local text.
                    string note = Setup.LauncherOnly(Root) ? Lang.T("ai.needrepack") : ai.Other != null ? Lang.T("ai.other.note")
                        : aiNote.Length > 0 ? aiNote
                        : btnAiOn.Text == Lang.T("ai.on.download") ? Lang.T("ai.download", t.Gb.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture))
                        : Lang.T("ai.kept") + " " + Lang.T("ai.local");
                    // aiNoteColor applies only when the note shown is aiNote itself.
                    Skin.Text(g, note, f, aiNote.Length > 0 && note == aiNote ? aiNoteColor : Skin.Txt2, new RectangleF(0, 230, 512, 80));
                }
                using (Font u = new Font(f, FontStyle.Underline))
                {
                    SizeF sz = g.MeasureString(Lang.T("ai.guide"), u);
                    // rcGuide is set during painting, so clicks can hit the link only after the
                    // tab has been painted once.
                    rcGuide = new Rectangle(0, 320, (int)sz.Width + 2, 18);
                    Skin.Text(g, Lang.T("ai.guide"), u, Skin.Gold, 0f, 320f);
                }
            }
        }
    }
}
