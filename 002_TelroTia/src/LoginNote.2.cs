using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace TelroTia
{
    // A note drawn over the game while its window is in front. It follows the game window, hides
    // while another window is in front, and clicking it dismisses it. It closes when the game
    // exits.
    public class LoginNote : Form
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct RECT { public int Left, Top, Right, Bottom; }

        [DllImport("user32.dll")] private static extern bool GetWindowRect(IntPtr hWnd, out RECT r);
        [DllImport("user32.dll")] private static extern IntPtr GetForegroundWindow();

        private readonly Process game;
        private readonly Timer follow = new Timer();
        private string text = "";
        private Color color = Skin.Gold;
        public bool Dismissed;
        public bool Wanted;   // the note shows only while this is set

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
            // A dismissed note stays hidden for the life of this form; Wanted alone does not bring
            // it back.
            Click += delegate { Dismissed = true; Hide(); };
            // Polls about two and a half times a second; the window can move or lose focus at any
            // time.
            follow.Interval = 400;
            follow.Tick += delegate { Follow(); };
            follow.Start();
        }

        /// <summary>
        /// Showing must not take focus from the game, or the note would hide itself right away.
        /// </summary>
        protected override bool ShowWithoutActivation { get { return true; } }
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams p = base.CreateParams;
                // The last flag keeps clicks from activating the note, so the game stays in front.
                p.ExStyle |= 0x00000008 | 0x00000080 | 0x08000000;   // on top, tool window, never takes the focus
                return p;
            }
        }

        public void Say(string t, Color c)
        {
            // Skips a repaint when nothing changed, since Say may be called often.
            if (t == text && c == color) return;
            text = t;
            color = c;
            Invalidate();
        }

        // Where to put the note and whether it may show. When the window functions are not
        // available, use the primary screen and show it.
        private bool GameWindow(out Rectangle r, out bool front)
        {
            r = Rectangle.Empty; front = false;
            try
            {
                // Without Refresh, MainWindowHandle keeps the value from the first query.
                game.Refresh();
                IntPtr h = game.MainWindowHandle;
                if (h == IntPtr.Zero) return false;
                RECT rect;
                // A left edge at or below -10000 is where Windows puts a minimized window; a width
                // under 200 is too small to place the note.
                if (!GetWindowRect(h, out rect) || rect.Left <= -10000 || rect.Right - rect.Left < 200) return false;
                r = new Rectangle(rect.Left, rect.Top, rect.Right - rect.Left, rect.Bottom - rect.Top);
                IntPtr fg = GetForegroundWindow();
                // The note itself counts as in front, so clicking it does not hide it before the
                // click is handled.
                front = fg == h || fg == Handle;
                return true;
            }
            catch (EntryPointNotFoundException) { }     // GetWindowRect / GetForegroundWindow
            catch (DllNotFoundException) { }
            catch { return false; }
            r = Screen.PrimaryScreen.WorkingArea;
            front = true;
            return true;
        }

        private void Follow()
        {
            bool gone;
            // A process that can no longer be queried counts as gone.
            try { gone = game.HasExited; } catch { gone = true; }
            if (gone) { follow.Stop(); Close(); return; }
            Rectangle r = Rectangle.Empty; bool front = false;
            bool show = Wanted && !Dismissed && GameWindow(out r, out front) && front;
            if (show)
            {
                // Centered across the game window, at a ninth of its height but never nearer than
                // 32 pixels to the top: a 900-high window puts it 100 down.
                Point at = new Point(r.Left + (r.Width - Width) / 2, r.Top + Math.Max(32, r.Height / 9));
                if (Location != at) Location = at;
                if (!Visible) Show();
            }
            else if (Visible)
                Hide();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            // The sizes below are in unscaled units; Zoom.Begin maps them to the scaled form size.
            Zoom.Begin(g); 
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
            Rectangle all = new Rectangle(0, 0, 559, 73);
            using (Pen p = new Pen(color, 2))
                g.DrawRectangle(p, 1, 1, 557, 71);
            using (Pen p = new Pen(Color.FromArgb(120, 0, 0, 0)))
                g.DrawRectangle(p, all);
            using (StringFormat f = new StringFormat())
            using (Font big = Art.Ui(13), small = Art.Ui(9))
            {
                f.Alignment = StringAlignment.Center;
                f.LineAlignment = StringAlignment.Center;
                Skin.Text(g, text, big, color, new RectangleF(16, 4, 520, 66), f);
                Skin.Text(g, "x", small, Skin.Txt2, 542, 4);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) follow.Dispose();
            base.Dispose(disposing);
        }
    }
}
