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
        /// Screen-space offset of the press. Each move then shifts the window by the cursor's
        /// movement from that point.
        /// </summary>
        private Point dragFrom;
        private bool dragging;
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
            // The backdrop is drawn at the unzoomed size; Zoom.Apply in OnLoad scales the form
            // afterwards.
            BackgroundImage = MainForm.Backdrop(W, H, "setup");
            BackgroundImageLayout = ImageLayout.None;
            // The minimise and close buttons are drawn in place of the system title bar, because
            // the form has no border.
            btnMin = Mk("-", BtnKind.Win, W - 76, 14, 28, 22);
            btnCloseX = Mk("x", BtnKind.Win, W - 40, 14, 28, 22);
            btnMin.Click += delegate { WindowState = FormWindowState.Minimized; };
            btnCloseX.Click += delegate { Close(); };
        }

        protected FButton Mk(string text, BtnKind kind, int x, int y, int w, int h)
        {
            FButton b = new FButton();
            b.Text = text; b.Kind = kind;
            b.SetBounds(x, y, w, h);
            Controls.Add(b);
            return b;
        }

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

        protected void Paint0(Graphics g, string title)
        {
            Zoom.Begin(g);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
            // Only a fallback for when the backdrop could not be made; otherwise the image already
            // fills the window.
            if (BackgroundImage == null)
                using (SolidBrush dark = new SolidBrush(Color.FromArgb(24, 18, 15)))
                    g.FillRectangle(dark, 0, 0, W, H);
            using (Font t = Art.Head(10.5f))
                Skin.Text(g, title.ToUpperInvariant(), t, Skin.Gold, 62f, 175f);
        }
        // the top 148 pixels drag the window

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // The drag strip is checked in unzoomed coordinates, so it keeps its height whatever
            // the zoom.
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
            dragging = false;
            base.OnMouseUp(e);
        }

        protected override void OnLoad(EventArgs e)
        {
            // Zoom is applied before base.OnLoad, so the Load handlers see controls that are
            // already scaled.
            Zoom.Apply(this);
            base.OnLoad(e);
        }
    }

    // The Bots button's window: three sizes for how many bots walk around, or Off.
    public class BotCountForm : FriendFrame
    {
        private const int SlotW = 136;

        private readonly string root;
        private readonly int ramGb, recommended;
        private readonly Action<string> openFile;
        public bool Changed;  // whether anything was written
        /// <summary>
        /// Four buttons: indices 0 to 2 are the sizes and 3 is BotCount.Off, the same numbers that
        /// Current returns.
        /// </summary>
        private FButton[] pick = new FButton[4];
        private FButton btnFile, btnRealm, btnDone;
        private int current;
        private string[] numbers;
        private string later, note = "";
        private Color noteColor = Color.Empty;

        /// <summary>
        /// Off takes the leftmost slot and the sizes follow it. With 152 per slot, Off sits at 44,
        /// Low at 196, Normal at 348 and High at 500.
        /// </summary>
        private static int SlotX(int p) { return 44 + (p == BotCount.Off ? 0 : p + 1) * 152; }

        public BotCountForm(string root, Action<string> openFile)
            : base(Lang.T("bots.title"))
        {
            this.root = root;
            this.openFile = openFile;
            ramGb = BotChat.RamGb();
            recommended = BotCount.Recommended(ramGb);
            for (int i = 0; i < 4; i++)
            {
                // Copied into a loop-local variable so that each handler keeps its own index
                // rather than the loop's final value.
                int which = i;
                pick[i] = Mk(Lang.T(BotCount.NameKey(i)), BtnKind.Small, SlotX(i), 282, SlotW, 40);
                pick[i].Click += delegate { Choose(which); };
            }
            btnFile = Mk(Lang.T("bots.file"), BtnKind.Small, 44, 458, 220, 40);
            btnFile.Click += delegate
            {
                if (openFile != null) openFile(later ?? BotChat.LocalConf(root));
                // Runs after openFile returns; if the editor opens without blocking, the file is
                // re-read before any edits are saved.
                Read();  // re-read what the file says
            };
            btnRealm = Mk(Lang.T("btn.realmtype"), BtnKind.Small, 276, 458, 180, 40);
            btnRealm.Click += delegate
            {
                using (RealmTypeForm f = new RealmTypeForm(root))
                {
                    f.ShowDialog(this);
                    if (f.Changed) Changed = true;
                }
            };
            btnDone = Mk(Lang.T("chat.close"), BtnKind.Small, 548, 458, 88, 40);
            btnDone.Click += delegate { Close(); };

            try
            {
                // Adopt runs before the first Read, so the first display already shows any size
                // note it wrote.
                List<string> adopted = BotCount.Adopt(root);
                if (adopted.Count > 0)
                {
                    note = Lang.T("bots.adopted", string.Join(", ", adopted.ToArray()), Path.GetFileName(BotChat.LocalConf(root)));
                    noteColor = Skin.OkColor;
                }
            }
            catch (Exception ex) { note = Lang.T("bots.failed", ex.Message); noteColor = Skin.BadColor; }
            Read();
        }

        private void Read()
        {
            current = BotCount.Current(root, out numbers, out later);
            // A -1 or -2 result leaves no button selected.
            for (int i = 0; i < 4; i++) pick[i].Selected = i == current;
            Invalidate();
        }

        private void Choose(int p)
        {
            try
            {
                List<string> laterOff;
                int migrated = BotCount.Write(root, p, out laterOff);
                Changed = true;
                // migrated is the number of old keys cleared, used only for the tidied note.
                // laterOff lists what was switched off in the second file.
                note = (p == BotCount.Off ? Lang.T("bots.savedoff") : Lang.T("bots.saved", Lang.T(BotCount.Names[p]), BotCount.Describe(BotCount.Values[p])))
                    + (migrated > 0 ? " " + Lang.T("bots.tidied", migrated, Path.GetFileName(BotChat.LocalConf(root))) : "")
                    + (laterOff.Count > 0 ? " " + Lang.T("bots.lateroff", string.Join(", ", laterOff.ToArray())) : "");
                noteColor = Skin.OkColor;
            }
            catch (Exception ex) { note = Lang.T("bots.failed", ex.Message); noteColor = Skin.BadColor; }
            Read();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Paint0(g, Lang.T("bots.title"));
            using (Font big = Art.Ui(10.0f), small = Art.Ui(9.0f))
            {
                // recommended is always 0 to 2 here, because Recommended never returns Off.
                string ram = ramGb > 0 ? Lang.T("bots.ram", ramGb, Lang.T(BotCount.Names[recommended])) : "";
                Skin.Text(g, Lang.T("bots.what") + (ram.Length > 0 ? " " + ram : ""), big, Skin.Txt,
                    new RectangleF(44, 198, W - 88, 74), null);
                using (StringFormat fmt = new StringFormat())
                {
                    fmt.Alignment = StringAlignment.Center;
                    for (int i = 0; i < 3; i++)  // Low/Normal/High under their slots
                    {
                        Skin.Text(g, Lang.T("bots.sub", BotCount.Values[i][1], BotCount.Values[i][2]) + "\n"
                            + (i == recommended ? Lang.T("bots.best") : Lang.T("bots.ram" + i)),
                            small, i == recommended ? Skin.Gold : Skin.Txt2, new RectangleF(SlotX(i) - 6, 326, SlotW + 12, 52), fmt);
                    }
                    Skin.Text(g, Lang.T("bots.offsub"), small, Skin.Txt2, new RectangleF(SlotX(BotCount.Off) - 6, 326, SlotW + 12, 52), fmt);
                }
                string now = current == BotCount.Off ? Lang.T("bots.nowoff")
                           : current >= 0 ? Lang.T("bots.now", Lang.T(BotCount.Names[current]), BotCount.Describe(numbers))
                           : current == -1 ? Lang.T("bots.own", BotCount.Describe(numbers))
                           : Lang.T("bots.none");
                if (later != null) now += " " + Lang.T("bots.later", Path.GetFileName(later));
                // Shows the config's path only when the server folder has been moved from
                // root\server, so the player can see which file is being edited.
                if (!string.Equals(Path.GetFullPath(DevOverrides.ServerDir(root)), Path.GetFullPath(Path.Combine(root, "server")), StringComparison.OrdinalIgnoreCase))
                    now += " " + Lang.T("bots.where", BotChat.LocalConf(root));
                Skin.Text(g, now, small, later != null ? Skin.WarnColor : Skin.Txt2, new RectangleF(44, 380, W - 88, 36), null);
                Skin.Text(g, note.Length > 0 ? note : Lang.T("bots.restart"), small, noteColor == Color.Empty ? Skin.Txt2 : noteColor,
                    new RectangleF(44, 416, W - 88, 40), null);
            }
        }
    }
}
