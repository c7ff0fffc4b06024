/*
 * Runs a borderless dialog that switches the bot chat on or off, or removes its two local models,
 * by driving a local Ollama through its HTTP API on a worker thread. Each button calls Start,
 * which runs one job (TurnOn, TurnOff or RemoveModels) in the background. The job reports through
 * volatile fields (step, detail, progress, error, doneOk), and the UI thread polls them from the
 * 150 ms timer and paints them. Tick notices that a job has ended when work drops back to zero,
 * re-reads the saved setting and may schedule a close that asks for a server restart. Closing
 * mid-job sets cancel, aborts the request in flight and kills a running installer, so the worker
 * unwinds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace TelroTia
{
    // The bot chat: one switch for the answerer. The server reads the setting at start, so a
    // switch takes effect the next time the server comes up.
    //
    // The engine is a local Ollama. Installing it, starting it and pulling the model all happen
    // on one click; an Ollama that is already answering is used as it is.
    public class BotChatForm : Form
    {
        const int W = 680, H = 520;

        readonly string root;
        /// <summary>
        /// Whole gigabytes of RAM as BotChat.RamGb reports them; zero or less is treated as unknown
        /// in the constructor and in the note painted under the license link.
        /// </summary>
        readonly int ramGb;

        // Set when the server is running and should be restarted to pick up the change.
        public bool RestartWanted;

        volatile int work;          // 0 idle, 1 turning on, 2 turning off, 3 removing models
        volatile bool cancel;
        volatile string step = "", detail = "", error = "";
        volatile float progress = -1;
        volatile bool doneOk;
        volatile HttpWebRequest current;     // the one we abort when the window closes
        volatile Process installer;
        /// <summary>
        /// Copy of the last job code, kept on the UI thread only; Tick compares it with work to see
        /// the moment a job has finished, then clears it so the finish is handled once.
        /// </summary>
        int lastWork;

        /// <summary>
        /// The saved setting as last read from disk, first in the constructor and again after every
        /// job in Tick; it is not the choice currently shown on the model buttons, which is held in
        /// model.
        /// </summary>
        bool confOn;
        /// <summary>
        /// later holds the path from BotChat.LaterFile, or null; when it is set and nothing else
        /// needs the space, OnPaint shows its file name as a warning.
        /// </summary>
        string confModel, later;
        string model;

        volatile bool ollamaUp;
        /// <summary>
        /// Written by worker threads and read by the UI thread; null means the list is not known
        /// yet, which RefreshButtons treats as "maybe pulled" for the remove button.
        /// </summary>
        volatile List<string> pulled;

        FButton btnMin, btnClose, btnBetter, btnSmall, btnOn, btnOff, btnRemove, btnDone;
        System.Windows.Forms.Timer ui;
        int anim;
        Point dragFrom; bool dragging;
        /// <summary>
        /// Hit areas for the two links, in unzoomed form coordinates; OnPaint sets them from
        /// measured text, so clicks use the layout of the last paint.
        /// </summary>
        Rectangle rcLicense = new Rectangle(44, 0, 0, 0);
        Rectangle rcHelp = Rectangle.Empty;
        /// <summary>
        /// Set by RemoveModels when it had to switch an active chat off, so Tick knows a restart
        /// notice applies to the removal as well.
        /// </summary>
        volatile bool switchedOff;
        /// <summary>
        /// DateTime.MinValue means no close is scheduled.
        /// </summary>
        DateTime closeAt = DateTime.MinValue;

        public BotChatForm(string root)
        {
            this.root = root;
            ramGb = BotChat.RamGb();
            BotChat.Read(root, out confOn, out confModel);
            later = BotChat.LaterFile(root);
            // Any saved model other than the two known ones falls back to the better model.
            // Example: with 8 GB of RAM and the chat off, the next line picks the small model;
            // with RAM unknown (0) it keeps this choice.
            model = confModel == BotChat.Small || confModel == BotChat.Better ? confModel : BotChat.Better;
            // On a small machine start on the small model, unless the chat is already on.
            if (!confOn && ramGb > 0 && ramGb < 16) model = BotChat.Small;

            Text = Lang.T("chat.title");
            ClientSize = new Size(W, H);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.None;
            MaximizeBox = false; ShowInTaskbar = false;
            BackColor = Color.Black;
            DoubleBuffered = true;
            BackgroundImage = MainForm.Backdrop(W, H, "setup");
            BackgroundImageLayout = ImageLayout.None;

            btnMin = Mk("-", BtnKind.Win, 604, 14, 28, 22);
            btnClose = Mk("x", BtnKind.Win, 640, 14, 28, 22);
            btnMin.Click += delegate { WindowState = FormWindowState.Minimized; };
            btnClose.Click += delegate { Close(); };

            btnBetter = Mk(Lang.T("chat.better"), BtnKind.Small, 44, 362, 290, 32);
            btnSmall = Mk(Lang.T("chat.small"), BtnKind.Small, 346, 362, 290, 32);
            btnBetter.Click += delegate { model = BotChat.Better; RefreshButtons(); };
            btnSmall.Click += delegate { model = BotChat.Small; RefreshButtons(); };

            // The label of btnOn is set in RefreshButtons() - it depends on what's already pulled.
            btnOn = Mk("", BtnKind.Small, 44, 458, 210, 40);
            btnOff = Mk(Lang.T("chat.off"), BtnKind.Small, 262, 458, 120, 40);
            btnRemove = Mk(Lang.T("chat.remove"), BtnKind.Small, 390, 458, 150, 40);
            btnDone = Mk(Lang.T("chat.close"), BtnKind.Small, 548, 458, 88, 40);
            btnOn.Click += delegate { Start(1); };
            btnOff.Click += delegate { Start(2); };
            btnRemove.Click += delegate {
                if (MessageBox.Show(Lang.T("chat.ask.remove"), Lang.T("app"), MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question) == DialogResult.Yes) Start(3);
            };
            btnDone.Click += delegate { Close(); };

            // The timer only starts once the window is shown, and Look starts at the same moment,
            // so the first state is polled as soon as the user can see the window.
            ui = new System.Windows.Forms.Timer(); ui.Interval = 150; ui.Tick += delegate { Tick(); };
            Shown += delegate { ui.Start(); Look(); };
            FormClosing += OnClosing;
            RefreshButtons();
        }

        /// <summary>
        /// Creates a button at fixed unzoomed bounds and adds it to the form; Zoom.Apply in OnLoad
        /// handles the scaling afterwards.
        /// </summary>
        FButton Mk(string text, BtnKind kind, int x, int y, int w, int h)
        {
            FButton b = new FButton(); b.Text = text; b.Kind = kind; b.SetBounds(x, y, w, h);
            Controls.Add(b); return b;
        }

        // Which models are already pulled, asked of Ollama in the background.
        void Look()
        {
            // Both Ollama calls block, so they run off the UI thread. The results go into the
            // volatile fields, and the buttons are refreshed through BeginInvoke; the try swallows
            // the exception when the window is already gone.
            new Thread(delegate ()
            {
                bool up = BotChat.Answering();
                List<string> got = null;
                // A failed model listing leaves got null, so the buttons treat the pulled models
                // as unknown rather than as none.
                if (up) { try { got = BotChat.Models(); } catch (Exception) { } }
                ollamaUp = up; pulled = got;
                try { BeginInvoke((MethodInvoker)RefreshButtons); } catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        void RefreshButtons()
        {
            bool idle = work == 0;
            btnBetter.Selected = model == BotChat.Better;
            btnSmall.Selected = model == BotChat.Small;
            btnBetter.Enabled = btnSmall.Enabled = idle;

            // The "on" label has three cases. It reads "again" when this exact model is already
            // the active setting, "on" when the model is pulled, and "download" otherwise.
            bool already = confOn && confModel == model;
            List<string> list = pulled;
            bool have = list != null && BotChat.Has(list, model);
            btnOn.Text = already ? Lang.T("chat.on.again") : have ? Lang.T("chat.on") : Lang.T("chat.on.download");
            btnOn.Enabled = idle;
            btnOff.Enabled = idle && confOn;
            // Remove needs an Ollama, either found on disk or answering, and is only offered when
            // one of the two models is pulled. If the pulled list is unknown, it is offered
            // anyway.
            btnRemove.Enabled = idle && (BotChat.ExePath() != null || ollamaUp)
                && (list == null || BotChat.Has(list, BotChat.Better) || BotChat.Has(list, BotChat.Small));
            // While working, the close button cancels.
            btnDone.Text = idle ? Lang.T("chat.close") : Lang.T("chat.stop");
            Invalidate();
        }

        // ---- the two switches ----

        void Start(int what)
        {
            // Only one job may run at a time; a second click while busy does nothing.
            if (work != 0) return;
            // Every report field is reset before work is set, so the first paint of the new job
            // never shows leftovers from the last one. lastWork lets Tick spot the end of this
            // job.
            cancel = false; error = ""; doneOk = false; progress = -1; detail = ""; work = what; lastWork = what;
            // The model is copied now, because the user could change model on the UI thread while
            // the job is running.
            string m = model;
            new Thread(delegate ()
            {
                try
                {
                    if (what == 1) TurnOn(m);
                    else if (what == 2) TurnOff();
                    else RemoveModels();
                    // A job counts as done only if it left no error and was not cancelled; TurnOn
                    // and the others return early on both without throwing.
                    doneOk = error.Length == 0 && !cancel;
                }
                catch (Exception e) { error = cancel ? Lang.T("chat.cancelled") : e.Message; }
                // Cleared last, after every report field is final, because Tick treats work == 0
                // as the signal to read them.
                work = 0;
            }) { IsBackground = true }.Start();
            RefreshButtons();
        }

        /// <summary>
        /// Passed to the WaitAnswering calls so that a wait ends early once the window asks to
        /// cancel.
        /// </summary>
        bool Cancelled() { return cancel; }

        void TurnOn(string m)
        {
            step = Lang.T("chat.step.check");
            // When Ollama already answers, installing and starting are skipped and the running
            // instance is used as it is.
            if (!BotChat.Answering())
            {
                if (BotChat.ExePath() == null) Install();        // not installed - download it now
                if (cancel || error.Length > 0) return;

                // Give an Ollama that is starting by itself a moment before starting it ourselves.
                step = Lang.T("chat.step.starting"); progress = -1; detail = "";
                // The worker first waits up to 15 seconds for Ollama to come up on its own, then
                // calls StartServe and waits up to 45 more, so the job fails only after about a
                // minute without an answer.
                if (!BotChat.WaitAnswering(15, Cancelled))
                {
                    if (cancel) return;
                    BotChat.StartServe();
                    if (!BotChat.WaitAnswering(45, Cancelled))
                    {
                        if (!cancel) error = Lang.T("chat.err.noserve");
                        return;
                    }
                }
            }
            ollamaUp = true;
            // The list is fetched before and after the pull, so the buttons show the new model as
            // pulled once the job is done.
            List<string> have = BotChat.Models(); pulled = have;
            if (!BotChat.Has(have, m)) Pull(m);
            if (cancel || error.Length > 0) return;
            pulled = BotChat.Models();

            step = Lang.T("chat.step.saving"); progress = -1; detail = "";
            // The setting is saved only after the model is known to be present, so a cancelled or
            // failed pull leaves the old setting in place.
            BotChat.Write(root, true, m);
            // The server reads the setting at start; a running one picks it up on the next restart.
            Rest();
        }

        void TurnOff()
        {
            step = Lang.T("chat.step.saving");
            // Switching off keeps confModel in the setting and only changes the on flag.
            BotChat.Write(root, false, confModel);
            Rest();
        }

        // Stop an Ollama we manage when the world server isn't running.
        void Rest()
        {
            // Ollama is stopped only when BotChat.Managed(root) holds and the world server is
            // down, so a running server keeps its engine.
            if (BotChat.Managed(root) && !ServerOps.WorldRunning()) { BotChat.StopOllama(); ollamaUp = false; }
        }

        // Removes both models; a chat that is on is switched off first.
        void RemoveModels()
        {
            switchedOff = false;
            // The setting is written before any delete, so the chat is already off if the removal
            // stops partway.
            if (confOn) { step = Lang.T("chat.step.saving"); BotChat.Write(root, false, confModel); switchedOff = true; }

            step = Lang.T("chat.step.check");
            if (!BotChat.Answering())
            {
                BotChat.StartServe();
                if (!BotChat.WaitAnswering(45, Cancelled))
                {
                    if (!cancel) error = Lang.T("chat.err.noserve");
                    return;
                }
            }
            ollamaUp = true;
            List<string> have = BotChat.Models();
            foreach (string m in new string[] { BotChat.Better, BotChat.Small })
            {
                // A cancel skips the rest of the loop instead of breaking out of it; the list and
                // Rest below still run.
                if (cancel || !BotChat.Has(have, m)) continue;
                step = Lang.T("chat.step.remove", m);
                HttpWebRequest rq = BotChat.Local("/api/delete", "DELETE", 30000);
                BotChat.SendJson(rq, "{\"model\":" + BotChat.Quote(m) + "}");
                // The response is only disposed; a failed delete throws out to Start's catch and
                // ends the job there.
                using (rq.GetResponse()) { }
            }
            pulled = BotChat.Models();
            Rest();
        }

        void Tick()
        {
            anim++;
            // This runs once per finished job. The setting is re-read from disk because the worker
            // may have written it.
            if (work == 0 && lastWork != 0)
            {
                int was = lastWork; lastWork = 0;
                BotChat.Read(root, out confOn, out confModel);
                later = BotChat.LaterFile(root);
                if (doneOk)
                {
                    step = was == 2 ? Lang.T("chat.done.off") : was == 1 ? Lang.T("chat.done.on", confModel) : Lang.T("chat.done.removed");
                    // Only switching on ends with a full bar; the other jobs hide it by going back
                    // to -1.
                    progress = was == 1 ? 1 : -1;
                    detail = was == 3 ? Lang.T("chat.done.removed.note") : "";
                    // A removal that did not touch the setting gets no restart notice. Otherwise,
                    // if the world server is running, RestartWanted is set and the window closes
                    // itself 2.5 seconds later, which leaves time to read the message.
                    if (was != 3 || switchedOff)
                    {
                        bool up = ServerOps.WorldRunning();
                        detail = up ? Lang.T("chat.done.restart") : Lang.T("chat.done.next");
                        if (up) { RestartWanted = true; closeAt = DateTime.Now.AddSeconds(2.5); }
                    }
                }
                else { if (error.Length == 0) error = Lang.T("chat.cancelled"); step = ""; progress = -1; detail = ""; }
                RefreshButtons();
            }
            // The check is on the UI thread, and Close here still goes through OnClosing, where
            // work is already zero.
            if (closeAt != DateTime.MinValue && DateTime.Now >= closeAt) { closeAt = DateTime.MinValue; Close(); return; }
            // The status area repaints on every tick while a job runs, so the sliding chip moves.
            // When idle it repaints every eighth tick (about 1.2 s), and the buttons refresh every
            // twentieth tick (3 s).
            if (work != 0 || anim % 8 == 0) Invalidate(Zoom.R(new Rectangle(24, 160, 632, 290)));
            if (work == 0 && anim % 20 == 0) RefreshButtons();   // refresh the buttons now and then
        }

        void OnClosing(object sender, FormClosingEventArgs e)
        {
            // Closing while idle needs no confirmation; during a job the user must agree to cancel
            // it.
            if (work != 0)
            {
                if (MessageBox.Show(Lang.T("chat.ask.cancel"), Lang.T("app"), MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question) != DialogResult.Yes) { e.Cancel = true; return; }
                cancel = true;
                try { HttpWebRequest r = current; if (r != null) r.Abort(); } catch (Exception) { }
                // Only the handles are aborted here; the worker thread notices cancel or the
                // failure and finishes on its own.
                try { Process p = installer; if (p != null && !p.HasExited) p.Kill(); } catch (Exception) { }
                RestartWanted = false;   // the launcher must not bring the game up behind a half-done switch
            }
            // The timer stops in every case, so no Tick runs on a closing form.
            ui.Stop();
        }

        // ---- look ----

        protected override void OnPaint(PaintEventArgs e)
        {
            // All drawing below is in unzoomed coordinates; Zoom.Begin is called first so the same
            // numbers fit whatever scale Zoom.Apply set.
            Graphics g = e.Graphics; Zoom.Begin(g);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
            if (BackgroundImage == null) using (var bb = new SolidBrush(Color.FromArgb(24, 18, 15))) g.FillRectangle(bb, 0, 0, W, H);

            using (Font tf = Art.Head(10.5f)) Skin.Text(g, Lang.T("chat.title").ToUpperInvariant(), tf, Skin.Gold, 62, 175);
            using (Font hf = Art.Ui(9f))
            using (Font uf = new Font(hf, FontStyle.Underline))
            {
                SizeF sz = g.MeasureString(Lang.T("chat.help"), uf);
                // The help link is right-aligned to x = 618 from its measured width, and its hit
                // box is stored for the mouse handlers.
                rcHelp = new Rectangle(618 - (int)sz.Width, 176, (int)sz.Width + 2, 16);
                Skin.Text(g, Lang.T("chat.help"), uf, Skin.Head, rcHelp.X, 176);
            }

            // While a job runs, or after it has left a step message, that message replaces the
            // saved on/off state.
            string state = work != 0 || step.Length > 0 ? step
                : confOn ? Lang.T("chat.state.on", confModel) : Lang.T("chat.state.off");
            using (Font hf = Art.Head(13f)) Skin.Text(g, state, hf, Color.White, new RectangleF(44, 198, W - 88, 26));

            using (Font tf = Art.Ui(10f))
            using (Font sf = Art.Ui(9f))
            {
                Skin.Text(g, Lang.T("chat.what"), tf, Skin.Txt, new RectangleF(44, 230, W - 88, 56));
                Skin.Text(g, Lang.T("chat.download"), sf, Skin.Txt2, new RectangleF(44, 286, W - 88, 44));

                // Link to the model's license.
                SizeF sz = g.MeasureString(Lang.T("chat.license"), sf);
                rcLicense = new Rectangle(44, 328, (int)sz.Width + 2, 16);
                using (Font uf = new Font(sf, FontStyle.Underline))
                    Skin.Text(g, Lang.T("chat.license"), uf, Skin.Head, 44, 328);

                // Below 16 GB of RAM the note is a warning.
                string note = ramGb <= 0 ? Lang.T("chat.ram.unknown")
                    : ramGb < 16 ? Lang.T("chat.ram.low", ramGb)
                    : Lang.T("chat.ram.ok", ramGb);
                Skin.Text(g, note, sf, ramGb > 0 && ramGb < 16 ? Skin.WarnColor : Skin.Txt2, new RectangleF(44, 344, W - 88, 16));

                // The lower area shows only one thing, checked in this order: progress bar,
                // detail, error, the later-file warning, then the restart note.
                if (progress >= 0 || work != 0)
                {
                    Rectangle br = new Rectangle(44, 404, W - 88, 18);
                    using (var bg = new SolidBrush(Color.FromArgb(6, 4, 3))) g.FillRectangle(bg, br);
                    using (var bp = new Pen(Skin.B2, 2)) g.DrawRectangle(bp, br.X + 1, br.Y + 1, br.Width - 2, br.Height - 2);
                    g.DrawRectangle(Pens.Black, br.X, br.Y, br.Width - 1, br.Height - 1);
                    // progress is -1 when nothing can be counted, so it is clamped to 0..1 before
                    // the fill width is worked out. Example: 0.4 over the 584 px inner width fills
                    // 233 px.
                    float f = Math.Max(0, Math.Min(1, progress));
                    Rectangle fill = new Rectangle(br.X + 4, br.Y + 4, (int)((br.Width - 8) * f), br.Height - 8);
                    if (fill.Width > 2)
                        using (var fb = new LinearGradientBrush(fill, Skin.Mix(Skin.Gem2, Color.White, 0.25f),
                                Skin.Mix(Skin.Gem2, Color.Black, 0.45f), 90f)) g.FillRectangle(fb, fill);
                    // a step with nothing to count shows a sliding chip until it's done
                    if (work != 0 && progress < 0)
                    {
                        // The chip moves 9 px per tick and wraps within the bar's width minus 40,
                        // the chip's own width.
                        int x = br.X + 6 + ((anim * 9) % (br.Width - 40));
                        using (var cb = new SolidBrush(Color.FromArgb(90, 255, 236, 190))) g.FillRectangle(cb, x, br.Y + 5, 40, br.Height - 10);
                    }
                    Skin.Text(g, detail, sf, Skin.Txt2, new RectangleF(44, 429, W - 88, 18));
                }
                else if (detail.Length > 0) Skin.Text(g, detail, sf, Skin.Txt2, new RectangleF(44, 404, W - 88, 40));
                else if (error.Length > 0)
                {
                    Skin.Text(g, error, sf, Skin.BadColor, new RectangleF(44, 404, W - 88, 40));
                }
                else if (later != null) Skin.Text(g, Lang.T("chat.later", Path.GetFileName(later)), sf, Skin.WarnColor, new RectangleF(44, 404, W - 88, 40));
                else if (work == 0)
                    Skin.Text(g, Lang.T("chat.restartnote"), sf, Skin.Txt2, new RectangleF(44, 404, W - 88, 40));
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // A left press in the top strip (unzoomed y below 148) starts a window drag; dragFrom
            // stays in client coordinates, since the form moves with the mouse.
            if (e.Button == MouseButtons.Left && Zoom.Un(e.Location).Y < 148) { dragging = true; dragFrom = e.Location; }
            base.OnMouseDown(e);
        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (dragging) Location = new Point(Location.X + e.X - dragFrom.X, Location.Y + e.Y - dragFrom.Y);
            else Cursor = rcLicense.Contains(Zoom.Un(e.Location)) || rcHelp.Contains(Zoom.Un(e.Location)) ? Cursors.Hand : Cursors.Default;
            base.OnMouseMove(e);
        }
        protected override void OnMouseUp(MouseEventArgs e)
        {
            // A release that ends a drag is not treated as a click, so dragging over a link does
            // not open it.
            bool click = dragging; dragging = false;
            if (!click && e.Button == MouseButtons.Left && rcLicense.Contains(Zoom.Un(e.Location)))
                try { Process.Start(new ProcessStartInfo(BotChat.LicenseUrl) { UseShellExecute = true }); }
                catch (Exception) { }
            if (!click && e.Button == MouseButtons.Left && rcHelp.Contains(Zoom.Un(e.Location)))
            {
                // The help file is opened from the repack folder under root, and the Russian
                // version is used when Lang.Code is "ru".
                string doc = Path.Combine(Path.Combine(root, "repack"), Lang.Code == "ru" ? "BOT-CHAT.ru.md" : "BOT-CHAT.md");
                try { Process.Start(new ProcessStartInfo("notepad.exe", "\"" + doc + "\"") { UseShellExecute = true }); }
                catch (Exception) { }
            }
            base.OnMouseUp(e);
        }
        protected override void OnLoad(EventArgs e) { Zoom.Apply(this); base.OnLoad(e); }

        // ---- the installer and Ollama's API ----

        // Ollama's own installer, downloaded from ollama.com and run silently.
        void Install()
        {
            // The installer goes to a fixed folder under the temp path, so later runs reuse the
            // same place.
            string dir = Path.Combine(Path.GetTempPath(), "TelroTia-ollama");
            Directory.CreateDirectory(dir);
            string exe = Path.Combine(dir, "OllamaSetup.exe");
            string part = exe + ".part";

            step = Lang.T("chat.step.download"); progress = 0; detail = "";
            // This sets TLS 1.2 for the whole process before the download request is made.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            var rq = (HttpWebRequest)WebRequest.Create(BotChat.SetupUrl);
            rq.UserAgent = "wow-forever-launcher";
            rq.Timeout = 30000; rq.ReadWriteTimeout = 60000;
            current = rq;
            using (var resp = (HttpWebResponse)rq.GetResponse())
            using (var src = resp.GetResponseStream())
            using (var dst = new FileStream(part, FileMode.Create, FileAccess.Write))
            {
                // ContentLength is -1 when the server does not send one. Then the bar stays at 0
                // and the total shows "?". got >> 20 gives whole MiB, for example 52,428,800 bytes
                // gives 50.
                long total = resp.ContentLength, got = 0; byte[] buf = new byte[64 * 1024]; int n;
                while ((n = src.Read(buf, 0, buf.Length)) > 0)
                {
                    // The abort and return leave the .part file behind and do not set an error;
                    // Start then sees cancel.
                    if (cancel) { rq.Abort(); return; }
                    dst.Write(buf, 0, n); got += n;
                    if (total > 0) progress = (float)got / total;
                    detail = Lang.T("chat.mb", got >> 20, total > 0 ? (total >> 20).ToString() : "?");
                }
            }
            current = null;
            // The download is written to .part and renamed only once it is complete, so a broken
            // download never leaves a file named as the installer.
            if (File.Exists(exe)) File.Delete(exe);
            File.Move(part, exe);

            step = Lang.T("chat.step.install"); progress = -1; detail = "";
            using (var ins = Process.Start(new ProcessStartInfo(exe, "/VERYSILENT /SUPPRESSMSGBOXES /NORESTART /SP-") { UseShellExecute = false }))
            {
                installer = ins;
                // The worker polls every 500 ms so that a cancel can kill the installer instead of
                // waiting for it to finish.
                while (!ins.WaitForExit(500)) if (cancel) { try { ins.Kill(); } catch (Exception) { } return; }
                installer = null;
                if (ins.ExitCode != 0) { error = Lang.T("chat.err.install", ins.ExitCode); return; }
            }
            try { File.Delete(exe); } catch (Exception) { }

            // The install must have left an ollama executable behind.
            if (BotChat.ExePath() == null) { error = Lang.T("chat.err.install", "-"); return; }
            // This runs only after a successful install that left an ollama executable behind.
            BotChat.TakeOver(root);
        }

        void Pull(string m)
        {
            step = Lang.T("chat.step.model", m); progress = 0; detail = "";
            // Ollama streams the pull as JSON, one object per line; the 30 s timeout covers the
            // start of the request, and ReadWriteTimeout below covers the gaps between lines.
            HttpWebRequest rq = BotChat.Local("/api/pull", "POST", 30000);
            rq.ReadWriteTimeout = 300000;     // long gaps between chunks on a slow line
            current = rq;
            BotChat.SendJson(rq, "{\"model\":" + BotChat.Quote(m) + ",\"stream\":true}");

            // Progress is tracked per layer digest and summed over all layers. Example: layer a at
            // 100 of 200 MB and layer b at 0 of 50 MB give 100/250 = 0.4.
            var part = new Dictionary<string, long[]>();
            var json = new JavaScriptSerializer();
            bool ok = false;
            using (var resp = (HttpWebResponse)rq.GetResponse())
            using (var rd = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
            {
                string line;
                while ((line = rd.ReadLine()) != null)
                {
                    if (cancel) { rq.Abort(); return; }
                    if (line.Trim().Length == 0) continue;
                    var o = json.DeserializeObject(line) as Dictionary<string, object>;
                    if (o == null) continue;
                    // An error object ends the pull at once, and its message is wrapped in the
                    // pull-error text.
                    if (o.ContainsKey("error")) { error = Lang.T("chat.err.pull", Convert.ToString(o["error"])); return; }
                    string status = o.ContainsKey("status") ? Convert.ToString(o["status"]) : "";
                    if (status == "success") ok = true;
                    if (o.ContainsKey("digest") && o.ContainsKey("total"))
                    {
                        long tot = Convert.ToInt64(o["total"]);
                        long done = o.ContainsKey("completed") ? Convert.ToInt64(o["completed"]) : 0;
                        part[Convert.ToString(o["digest"])] = new long[] { done, tot };
                        long got = 0, want = 0;
                        foreach (var p in part.Values) { got += p[0]; want += p[1]; }
                        if (want > 0) { progress = (float)got / want; detail = Lang.T("chat.mb", got >> 20, (want >> 20).ToString()); }
                    }
                    else if (status.StartsWith("verifying") || status.StartsWith("writing")) detail = Lang.T("chat.step.verify");
                }
            }
            current = null;
            // A stream that ends without a "success" status counts as a failed pull, even when no
            // error object arrived.
            if (!ok && !cancel) error = Lang.T("chat.err.pull", "-");
        }
    }
}
