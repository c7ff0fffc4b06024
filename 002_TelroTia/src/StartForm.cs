/*
 * Shows the first-start window: three buttons, each with a note painted to its right, and it
 * reports the user's pick through Choice. Picking join or own only records that pick and closes
 * the window. Picking install does one of two things. If Setup reports that only the launcher is
 * present, it offers the download page. Otherwise, after a yes, it hides the window and runs
 * setup: in-process when already admin, or through Setup.Elevate when not.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace TelroTia
{
    // The first start: how this launcher is meant to be used. Choice is "join" or "own"; it stays
    // null when the window is closed or the repack's install was chosen instead.
    public class StartForm : FriendFrame
    {
        /// <summary>
        /// The order matters. Index 0 is install, and 1 and 2 become join and own in Choose.
        /// OnPaint uses the same order to place the notes.
        /// </summary>
        static readonly string[] Keys = { "start.install", "start.join", "start.own" };
        readonly string root;
        public string Choice;

        public StartForm(string root) : base(Lang.T("start.title"))
        {
            this.root = root;
            ShowInTaskbar = true;
            for (int i = 0; i < Keys.Length; i++)
            {
                // Copied on each pass so every handler keeps its own index instead of the loop's
                // final value. Button i sits at y = 236 + 74i, so the three buttons land at 236,
                // 310 and 384.
                int pick = i;
                Mk(Lang.T(Keys[i]), BtnKind.Small, 44, 236 + i * 74, 200, 40).Click += delegate { Choose(pick); };
            }
        }

        // The language the launcher saved, else the guess from the server folder.
        public static string Language(string root)
        {
            try
            {
                string l = File.ReadAllText(Path.Combine(root, "config", "launcher-language.txt")).Trim();
                // Any other saved text, or a missing or unreadable file, falls through to the
                // guess.
                if (l == "en" || l == "ru") return l;
            }
            catch (Exception) { }
            return Lang.Guess(DevOverrides.ServerDir(root));
        }

        void Choose(int pick)
        {
            if (pick > 0) { Choice = pick == 1 ? "join" : "own"; Close(); return; }
            // With only the launcher present there is nothing to install. The user is offered the
            // download page and the window stays open, whatever the answer.
            if (Setup.LauncherOnly(root))
            {
                if (Ask("start.getrepack"))
                    try { Process.Start(Setup.DownloadPage(root)); } catch (Exception) { }
                return;
            }
            if (!Ask("start.askinstall")) return;
            // The window stays hidden while setup runs, and it closes afterwards on either path,
            // so Choice stays null.
            Hide();
            if (Setup.IsAdmin()) using (SetupForm f = new SetupForm()) f.ShowDialog();
            else Setup.Elevate(root);
            Close();
        }

        bool Ask(string key)
        {
            return MessageBox.Show(this, Lang.T(key), Lang.T("app"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            PaintFrame(g, Lang.T("start.title"));
            using (Font f = Art.Head(13f)) Skin.Text(g, Lang.T("start.head"), f, Color.White, new RectangleF(44, 198, 592, 26), null);
            using (Font f = Art.Ui(9f))
            {
                // Each note is drawn at y = 230 + 74i, 6 pixels above its button, in the column
                // that starts at x 256, just past the buttons' right edge at 244.
                string[] notes = { Setup.LauncherOnly(root) ? "start.install.download" : "start.install.what", "start.join.what", "start.own.what" };
                for (int i = 0; i < notes.Length; i++)
                    Skin.Text(g, Lang.T(notes[i]), f, Skin.Txt, new RectangleF(256, 230 + i * 74, 380, 62), null);
            }
        }
    }
}
