/*
 * Shows a small borderless note centred near the top of a game process's window, repositioned
 * every 400 ms by a timer. The caller sets Wanted and calls Say to change the text and colour. On
 * each tick, Follow closes the note if the process has exited. Otherwise it asks GameWindow for
 * the window's rectangle and whether the game window or the note is in front. It shows the note
 * only when Wanted is set, Dismissed is not, and that check says front. Once clicked, Dismissed
 * keeps the note hidden until something clears it.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace TelroTia
{
    /// <summary>A borderless note shown over the game window while the game's window is in front; it follows the window, hides when clicked and closes when the game exits.</summary>
    public class LoginNote : Form
    {
        /// <summary>
        /// The process whose main window is followed; once it has exited, or HasExited throws, the
        /// note stops its timer and closes.
        /// </summary>
        readonly Process game;
        readonly Timer follow = new Timer();
        string text = "";
        Color color = Skin.Gold;
        /// <summary>
        /// Set by a click. While true, Follow hides the note regardless of Wanted.
        /// </summary>
        public bool Dismissed;
        /// <summary>Set by the caller while the note should be shown.</summary>
        public bool Wanted;

        public LoginNote(Process game)
        {
            this.game = game;
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.Manual;
            BackColor = Color.FromArgb(20, 14, 10);
            Size = new Size(Zoom.I(560), Zoom.I(74));
            DoubleBuffered = true;
            Cursor = Cursors.Hand;
            Click += delegate { Dismissed = true; Hide(); };
            // The timer starts here, before the form is ever shown; Follow calls Show itself the
            // first time its conditions hold.
            follow.Interval = 400;
            follow.Tick += delegate { Follow(); };
            follow.Start();
        }

        protected override bool ShowWithoutActivation { get { return true; } }

        protected override CreateParams CreateParams
        {
            get { CreateParams p = base.CreateParams; p.ExStyle |= 0x08000000 | 0x00000080 | 0x00000008; return p; }   // NOACTIVATE | TOOLWINDOW | TOPMOST
        }

        /// <summary>
        /// Only an actual change of text or colour triggers a repaint, so calling this on every
        /// update with the same values costs nothing.
        /// </summary>
        public void Say(string t, Color c) { if (t == text && c == color) return; text = t; color = c; Invalidate(); }

        [StructLayout(LayoutKind.Sequential)]
        struct RECT { public int Left, Top, Right, Bottom; }
        [DllImport("user32.dll")] static extern bool GetWindowRect(IntPtr hWnd, out RECT r);
        [DllImport("user32.dll")] static extern IntPtr GetForegroundWindow();

        /// <summary>The game's window; front says whether that window, or this note, is in front. Where the window calls are missing, the main screen instead, in front.</summary>
        bool GameWindow(out Rectangle r, out bool front)
        {
            r = Rectangle.Empty;
            front = false;
            IntPtr h;
            RECT rc;
            try
            {
                // Asked first: where the window calls are missing (Mono), MainWindowHandle stays
                // zero too.
                IntPtr fg = GetForegroundWindow();
                game.Refresh();
                h = game.MainWindowHandle;
                if (h == IntPtr.Zero) return false;
                // A left edge at or below -10000, or a width under 200 pixels, is taken as
                // minimised; returning false hides the note.
                if (!GetWindowRect(h, out rc) || rc.Left <= -10000 || rc.Right - rc.Left < 200) return false;   // minimised
                r = new Rectangle(rc.Left, rc.Top, rc.Right - rc.Left, rc.Bottom - rc.Top);
                // The note counts as in front too, so the note being foreground does not make
                // Follow hide it.
                front = fg == h || fg == Handle;
                return true;
            }
            catch (EntryPointNotFoundException) { }
            catch (DllNotFoundException) { }
            catch (Exception) { return false; }
            // Reached only after EntryPointNotFoundException or DllNotFoundException; any other
            // exception already returned false above.
            r = Screen.PrimaryScreen.WorkingArea;
            front = true;
            return true;
        }

        void Follow()
        {
            bool exited;
            try { exited = game.HasExited; } catch (Exception) { exited = true; }
            if (exited) { follow.Stop(); Close(); return; }
            Rectangle gw = Rectangle.Empty;
            bool gfront = false;
            bool show = Wanted && !Dismissed && GameWindow(out gw, out gfront) && gfront;
            if (show)
            {
                // Centred horizontally, and placed a ninth of the window height down but at least
                // 32 pixels. For example, a 1280x720 window at (100, 50) with a 560-wide note
                // gives x = 100 + 360 = 460 and y = 50 + 80 = 130.
                var p = new Point(gw.Left + (gw.Width - Width) / 2, gw.Top + Math.Max(32, gw.Height / 9));
                if (Location != p) Location = p;
                if (!Visible) Show();
            }
            else if (Visible) Hide();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Zoom.Begin(g);
            g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
            // Painting uses the 560x74 design size also passed to Zoom.I in the constructor.
            var body = new Rectangle(0, 0, 559, 73);
            using (var p = new Pen(color, 2f)) g.DrawRectangle(p, 1, 1, 557, 71);
            using (var p = new Pen(Color.FromArgb(120, 0, 0, 0))) g.DrawRectangle(p, body);
            using (var sf = new StringFormat())
            using (var f = Art.Ui(13f))
            using (var small = Art.Ui(9f))
            {
                sf.Alignment = StringAlignment.Center;
                sf.LineAlignment = StringAlignment.Center;
                Skin.Text(g, text, f, color, new RectangleF(16, 4, 520, 66), sf);
                Skin.Text(g, "x", small, Skin.Txt2, 542, 4);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The timer is disposed with the form, so no tick reaches a disposed note.
            if (disposing) follow.Dispose();
            base.Dispose(disposing);
        }
    }
}
