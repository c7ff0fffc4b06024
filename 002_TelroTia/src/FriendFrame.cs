/*
 * Provides a borderless, drag-movable dialog base and a bots settings dialog built on it.
 * FriendFrame lays out a fixed 680x520 surface with minimize and close buttons and paints the
 * background and title. It also moves the window while the left button is held in the top band.
 * BotCountForm lets the user pick a bot-count preset or Off, flip a master switch and open related
 * settings dialogs. Each action writes through BotSwitch or BotCount, stores a status note and
 * sets Changed. It then calls Read, which reloads the stored state that OnPaint draws from.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;

namespace TelroTia
{
    // A borderless window with a drawn title bar.
    public class FriendFrame : Form
    {
        /// <summary>
        /// Client point where the drag began; OnMouseMove shifts Location by the offset from it,
        /// e.g. pressed at (100,50), moved to (110,48), so the window moves +10,-2.
        /// </summary>
        private Point dragFrom;
        private bool dragging;
        /// <summary>
        /// Unscaled layout size; every hard-coded position below uses this coordinate space.
        /// </summary>
        protected const int W = 680;
        protected const int H = 520;
        protected FButton btnMin, btnCloseX;

        public FriendFrame(string title)
        {
            Text = title;
            ClientSize = new Size(W, H);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.None;
            MaximizeBox = false;
            ShowInTaskbar = false;
            BackColor = Color.Black;
            DoubleBuffered = true;
            BackgroundImage = MainForm.Backdrop(W, H, "setup");
            BackgroundImageLayout = ImageLayout.None;
            // Right-aligned title buttons: 604–632 and 640–668, leaving a 12 pixel right margin
            // inside W.
            btnMin = Mk("-", BtnKind.Win, W - 76, 14, 28, 22);
            btnCloseX = Mk("x", BtnKind.Win, W - 40, 14, 28, 22);
            btnMin.Click += delegate { WindowState = FormWindowState.Minimized; };
            btnCloseX.Click += delegate { Close(); };
        }

        /// <summary>
        /// Creates, places and adds the button to Controls, so callers keep the reference only to
        /// wire Click.
        /// </summary>
        protected FButton Mk(string text, BtnKind kind, int x, int y, int w, int h)
        {
            FButton b = new FButton();
            b.Text = text; b.Kind = kind;
            b.SetBounds(x, y, w, h);
            Controls.Add(b);
            return b;
        }

        /// <summary>
        /// Builds a themed text box and adds it to this form's Controls.
        /// </summary>
        protected TextBox Box(int x, int y, int w, int h, bool readOnly, Font f)
        {
            TextBox t = new TextBox();
            t.SetBounds(x, y, w, h);
            t.ReadOnly = readOnly;
            t.BorderStyle = BorderStyle.FixedSingle;
            t.Font = f;
            t.BackColor = Skin.PanelMid;
            t.ForeColor = Skin.Txt;
            Controls.Add(t);
            return t;
        }

        /// <summary>
        /// Subclasses call this first in OnPaint; Zoom.Begin runs before any drawing so later text
        /// uses the same coordinates. The dark fill is only a fallback when BackgroundImage is
        /// null.
        /// </summary>
        protected void PaintFrame(Graphics g, string title)
        {
            Zoom.Begin(g);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
            if (BackgroundImage == null)
                using (SolidBrush dark = new SolidBrush(Color.FromArgb(24, 18, 15)))
                    g.FillRectangle(dark, 0, 0, W, H);
            using (Font t = Art.Head(10.5f))
                Skin.Text(g, title.ToUpperInvariant(), t, Skin.Gold, 62f, 175f);
        }
        // the top 148 pixels drag the window

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // The 148 limit is checked on the Zoom.Un point, while dragFrom keeps the raw location
            // because the move arithmetic works on Location directly.
            if (e.Button == MouseButtons.Left && Zoom.Un(e.Location).Y < 148)
            {
                dragging = true;
                dragFrom = e.Location;
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (dragging)
                Location = new Point(Location.X + e.X - dragFrom.X, Location.Y + e.Y - dragFrom.Y);
            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            // Any button release ends a drag.
            dragging = false;
            base.OnMouseUp(e);
        }

        protected override void OnLoad(EventArgs e)
        {
            // Runs before base.OnLoad raises the Load event, after the constructors have placed
            // all controls.
            Zoom.Apply(this);
            base.OnLoad(e);
        }
    }

    // The Bots button's window: three sizes for how many bots walk around, or Off.
    public class BotCountForm : FriendFrame
    {
        /// <summary>
        /// Slot width; SlotX steps by 152, leaving a 16 pixel gap between slots.
        /// </summary>
        const int SlotW = 136;
        readonly string root;
        readonly int ramGb, recommended;
        readonly Action<string> openFile;
        /// <summary>
        /// Set true after any successful write or when a child dialog reports a change; never reset
        /// here.
        /// </summary>
        public bool Changed;
        FButton btnFile, btnRealm, btnGame, btnDone;
        FCheck chkOn;
        string laterOn;
        /// <summary>
        /// Index from BotCount.Current: BotCount.Off, a preset index, -1 for own numbers, anything
        /// else shown as none.
        /// </summary>
        int current;
        string[] numbers;
        string later;
        /// <summary>
        /// Read loops over every entry, so the constructor must fill each preset slot and the
        /// BotCount.Off slot before Read runs.
        /// </summary>
        FButton[] pick = new FButton[BotCount.Values.Length + 1];   // to the last, the Off one
        bool on = true;
        /// <summary>
        /// An empty note makes OnPaint show the restart hint, and an empty color falls back to
        /// Skin.Txt2.
        /// </summary>
        string note = ""; Color noteColor = Color.Empty;

        public BotCountForm(string root, Action<string> openFile) : base(Lang.T("bots.title"))
        {
            this.root = root;
            this.openFile = openFile;
            // A value of 0 or less hides the memory sentence in OnPaint.
            ramGb = BotChat.RamGb();
            recommended = BotCount.Recommended(ramGb);
            chkOn = new FCheck();
            chkOn.Text = Lang.T("bots.master");
            chkOn.SetBounds(40, 196, 600, 28);
            chkOn.Click += delegate { Switch(chkOn.Checked); };
            Controls.Add(chkOn);
            for (int p = 0; p < BotCount.Values.Length; p++)
            {
                // A for loop shares one variable across iterations, so each handler captures its
                // own copy.
                int which = p;
                pick[p] = Mk(Lang.T(BotCount.NameKey(p)), BtnKind.Small, SlotX(p), 282, SlotW, 40);
                pick[p].Click += delegate { Choose(which); };
            }
            pick[BotCount.Off] = Mk(Lang.T(BotCount.NameKey(BotCount.Off)), BtnKind.Small, SlotX(BotCount.Off), 282, SlotW, 40);
            pick[BotCount.Off].Click += delegate { Choose(BotCount.Off); };
            btnFile = Mk(Lang.T("bots.file"), BtnKind.Small, 44, 458, 170, 40);
            btnFile.Click += delegate
            {
                // Opens the pending file if one was reported, else the local config, then re-reads
                // state after openFile returns.
                if (openFile != null) openFile(later ?? BotChat.LocalConf(root));
                Read();
            };
            btnRealm = Mk(Lang.T("btn.realmtype"), BtnKind.Small, 224, 458, 150, 40);
            btnRealm.Click += delegate
            {
                using (var f = new RealmTypeForm(root)) { f.ShowDialog(this); if (f.Changed) Changed = true; }
            };
            btnGame = Mk(Lang.T("btn.gamesettings"), BtnKind.Small, 384, 458, 152, 40);
            btnGame.Click += delegate
            {
                using (var f = new GameSettingsForm(root)) { f.ShowDialog(this); if (f.Changed) Changed = true; }
            };
            btnDone = Mk(Lang.T("chat.close"), BtnKind.Small, 548, 458, 88, 40);
            btnDone.Click += delegate { Close(); };
            // A failure here is caught so the dialog still opens; the message is shown in
            // BadColor.
            try
            {
                var adopted = BotCount.Adopt(root);
                if (adopted.Count > 0)
                {
                    note = Lang.T("bots.adopted", string.Join(", ", adopted.ToArray()), Path.GetFileName(BotChat.LocalConf(root)));
                    noteColor = Skin.OkColor;
                }
            }
            catch (Exception ex) { note = Lang.T("bots.failed", ex.Message); noteColor = Skin.BadColor; }
            Read();
        }

        /// <summary>
        /// Off sits at x=44; presets follow, e.g. p=0→196, p=1→348, p=2→500, whose right edge 636
        /// matches the 44+592 text width.
        /// </summary>
        static int SlotX(int p) { return 44 + (p == BotCount.Off ? 0 : p + 1) * 152; }

        void Read()
        {
            // The master switch is read first because it decides whether the preset buttons are
            // enabled.
            on = BotSwitch.IsOn(root, out laterOn);
            chkOn.Checked = on;
            chkOn.Invalidate();
            current = BotCount.Current(root, out numbers, out later);
            for (int p = 0; p < pick.Length; p++)
            {
                pick[p].Selected = p == current;
                pick[p].Enabled = on;
            }
            Invalidate();
        }

        /// <summary>
        /// Read runs even when the write throws, so the checkbox returns to the stored state.
        /// </summary>
        void Switch(bool wantOn)
        {
            try
            {
                List<string> offLater;
                // tidied and offLater only add extra clauses to the note when nonzero or
                // non-empty.
                int tidied = BotSwitch.Write(root, wantOn, out offLater);
                Changed = true;
                note = Lang.T(wantOn ? "bots.savedmasteron" : "bots.savedmasteroff")
                    + (tidied > 0 ? " " + Lang.T("bots.tidied", tidied, Path.GetFileName(BotChat.LocalConf(root))) : "")
                    + (offLater.Count > 0 ? " " + Lang.T("bots.lateroff", string.Join(", ", offLater.ToArray())) : "");
                noteColor = Skin.OkColor;
            }
            catch (Exception ex) { note = Lang.T("bots.failed", ex.Message); noteColor = Skin.BadColor; }
            Read();
        }

        void Choose(int p)
        {
            try
            {
                List<string> offLater;
                // Same flow as Switch, but the note names the chosen preset and its described
                // values, or says Off.
                int tidied = BotCount.Write(root, p, out offLater);
                Changed = true;
                note = (p == BotCount.Off
                        ? Lang.T("bots.savedoff")
                        : Lang.T("bots.saved", Lang.T(BotCount.Names[p]), BotCount.Describe(BotCount.Values[p])))
                    + (tidied > 0 ? " " + Lang.T("bots.tidied", tidied, Path.GetFileName(BotChat.LocalConf(root))) : "")
                    + (offLater.Count > 0 ? " " + Lang.T("bots.lateroff", string.Join(", ", offLater.ToArray())) : "");
                noteColor = Skin.OkColor;
            }
            catch (Exception ex) { note = Lang.T("bots.failed", ex.Message); noteColor = Skin.BadColor; }
            Read();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            PaintFrame(g, Lang.T("bots.title"));
            using (Font ui = Art.Ui(10.0f), uis = Art.Ui(9.0f))
            {
                // Recommended preset name is only mentioned when RAM was detected.
                var memory = ramGb > 0
                    ? Lang.T("bots.ram", ramGb, Lang.T(BotCount.Names[recommended]))
                    : "";
                Skin.Text(g, Lang.T("bots.what") + (memory.Length > 0 ? " " + memory : ""), ui, on ? Skin.Txt : Skin.Txt2, new RectangleF(44, 228, 592, 52), null);
                using (var sf = new StringFormat { Alignment = StringAlignment.Center })
                {
                    // Each preset's caption shows Values[i][1] and [i][2], then either the best
                    // tag in gold for the recommended slot or its own bots.ram+i line; rectangles
                    // extend 6 pixels past each side of the slot.
                    for (int i = 0; i < BotCount.Values.Length; i++)
                        Skin.Text(g, Lang.T("bots.sub", BotCount.Values[i][1], BotCount.Values[i][2]) + "\n"
                                + (i == recommended ? Lang.T("bots.best") : Lang.T("bots.ram" + i)),
                            uis, i == recommended ? Skin.Gold : Skin.Txt2, new RectangleF(SlotX(i) - 6, 326, SlotW + 12, 52), sf);
                    Skin.Text(g, Lang.T("bots.offsub"), uis, Skin.Txt2, new RectangleF(SlotX(BotCount.Off) - 6, 326, SlotW + 12, 52), sf);
                }
                // Priority: master off overrides everything, then Off, then a known preset, then
                // -1 custom numbers, else none.
                string what = !on
                    ? Lang.T("bots.nowmasteroff")
                    : current == BotCount.Off
                        ? Lang.T("bots.nowoff")
                        : current >= 0 ? Lang.T("bots.now", Lang.T(BotCount.Names[current]), BotCount.Describe(numbers))
                        : current == -1 ? Lang.T("bots.own", BotCount.Describe(numbers))
                        : Lang.T("bots.none");
                // A pending master file takes precedence; the pending count file is only mentioned
                // while bots are on.
                if (laterOn != null)
                    what += " " + Lang.T("bots.masterlater", Path.GetFileName(laterOn));
                else
                    if (on && later != null)
                        what += " " + Lang.T("bots.later", Path.GetFileName(later));
                // Full paths are compared case-insensitively; when the server directory is not
                // root/server, the full config path is appended.
                if (!string.Equals(Path.GetFullPath(DevOverrides.ServerDir(root)), Path.GetFullPath(Path.Combine(root, "server")), StringComparison.OrdinalIgnoreCase))
                    what += " " + Lang.T("bots.where", BotChat.LocalConf(root));

                // Warning color whenever one of the pending-file clauses was added.
                Skin.Text(g, what, uis,
                    laterOn != null || (on && later != null) ? Skin.WarnColor : Skin.Txt2,
                    new RectangleF(44, 380, 592, 36), null);
                Skin.Text(g, note.Length > 0 ? note : Lang.T("bots.restart"), uis,
                    noteColor == Color.Empty ? Skin.Txt2 : noteColor, new RectangleF(44, 416, 592, 40), null);
            }
        }
    }
}
