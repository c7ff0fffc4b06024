using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace TelroTia
{
    // Choosing the realm's type: a PvP realm, a roleplaying realm, and so on. The server takes
    // this as GameType, one value for the whole realm, written into the launcher's own file.
    public static class RealmType
    {
        public const string Key = "GameType";
        private const string Mark = "# Realm type: ";

        // The GameType values offered: 0 normal, 1 PvP, 6 roleplaying, 8 roleplaying PvP,
        // 16 FFA PvP.
        public static readonly int[] Values = { 0, 1, 6, 8, 16 };
        public static readonly string[] Names = { "realm.normal", "realm.pvp", "realm.rp", "realm.rppvp", "realm.ffa" };

        // What the files say now: the index of a known choice, and in `later` a file read after
        // the launcher's own file that sets it. -1 when the value is not one of the choices, 0
        // when no file sets it.
        public static int Current(string root, out int gameType, out string later)
        {
            string[] have = LocalConf.Read(root, new string[] { Key }, out later);
            gameType = 0;
            if (have[0] != null && !int.TryParse(have[0], out gameType)) return -1;
            // 4 has no button of its own, so it shows as Normal.
            if (gameType == 4) return 0;   // treated as a normal realm here
            // A value not in Values gives -1; no value gives 0, Normal.
            return Array.IndexOf(Values, gameType);
        }

        public static bool OneFaction(int p)
        {
            // p must be a valid index; -1 throws.
            return Values[p] == 1 || Values[p] == 8 || Values[p] == 16;
        }

        public static int Write(string root, int p, out List<string> laterOff)
        {
            return LocalConf.Write(root, Mark, Note(p), new string[] { Key },
                new string[] { Values[p].ToString() }, out laterOff);
        }

        private static string Note(int p)
        {
            // -1 stands for a GameType not among the choices.
            return (p >= 0 ? Lang.English(Names[p]) : "your own GameType")
                + " (set by the launcher's Realm type button; choose there to change it)";
        }

        // Take a realm type set in a file read after the launcher's own file into the launcher's
        // file, and turn the later copy off. Returns the names of the files changed.
        public static List<string> Adopt(string root)
        {
            return LocalConf.Adopt(root, Mark, delegate(string[] have) {
                int g;
                // A value that is not a number still gets moved, with the general note.
                if (!int.TryParse(have[0] ?? "", out g)) return Note(-1);
                return Note(g == 4 ? 0 : Array.IndexOf(Values, g));
            }, new string[] { Key });
        }
    }

    // One screen: the current choice, and the five to choose between. Choosing writes the
    // setting; the server uses it after a restart.
    public class RealmTypeForm : FriendFrame
    {
        private readonly string root;
        private readonly FButton[] pick = new FButton[RealmType.Values.Length];
        private FButton btnDone;
        public bool Changed;
        private int current;
        private int gameType;
        private string later;
        private string note = "";
        private Color noteColor = Color.Empty;

        public RealmTypeForm(string root) : base(Lang.T("realm.title"))
        {
            this.root = root;
            for (int i = 0; i < pick.Length; i++)
            {
                // A copy per pass, so each button's delegate keeps its own index.
                int which = i;
                pick[i] = Mk(Lang.T(RealmType.Names[i]), BtnKind.Small, 44 + i * 121, 262, 108, 40);
                pick[i].Click += delegate { Choose(which); };
            }
            btnDone = Mk(Lang.T("chat.close"), BtnKind.Small, 548, 458, 88, 40);
            btnDone.Click += delegate { Close(); };
            List<string> added;
            try
            {
                // Adopting first means the screen below shows the value in effect, now in the
                // launcher's file.
                added = RealmType.Adopt(root);
                if (added.Count > 0)
                {
                    note = Lang.T("realm.adopted", string.Join(", ", added.ToArray()), Path.GetFileName(BotChat.LocalConf(root)));
                    noteColor = Skin.OkColor;
                }
            }
            catch (Exception e) { note = Lang.T("bots.failed", e.Message); noteColor = Skin.BadColor; }
            Read();
        }

        private void Read()
        {
            current = RealmType.Current(root, out gameType, out later);
            for (int i = 0; i < pick.Length; i++)
                pick[i].Selected = i == current;
            Invalidate();
        }

        private void Choose(int p)
        {
            // Choosing the current type again still writes when a later file overrides it, so that
            // copy gets turned off.
            if (p == current && later == null) return;
            try
            {
                List<string> off;
                int fixedUp = RealmType.Write(root, p, out off);
                Changed = true;
                note = Lang.T("realm.saved", Lang.T(RealmType.Names[p]))
                    + (fixedUp > 0 ? " " + Lang.T("bots.tidied", fixedUp, Path.GetFileName(BotChat.LocalConf(root))) : "")
                    + (off.Count > 0 ? " " + Lang.T("bots.lateroff", string.Join(", ", off.ToArray())) : "");
                noteColor = Skin.OkColor;
            }
            catch (Exception e) { note = Lang.T("bots.failed", e.Message); noteColor = Skin.BadColor; }
            // Rereads the files, so the display shows what the server will read, even after a
            // failed write.
            Read();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Paint0(g, Lang.T("realm.title"));
            using (Font f = Art.Ui(10))
            using (Font small = Art.Ui(9))
            {
                Skin.Text(g, Lang.T("realm.what"), f, Skin.Txt, new RectangleF(44, 198, 592, 56), null);
                string now = current >= 0
                    ? Lang.T("realm.now", Lang.T(RealmType.Names[current])) + " " + Lang.T("realm.d" + RealmType.Values[current])
                      + (RealmType.OneFaction(current) ? " " + Lang.T("realm.onefaction") : "")
                    : Lang.T("realm.own", gameType);
                // Once a later file sets GameType, the launcher's value is not the one used.
                if (later != null) now += " " + Lang.T("realm.later", Path.GetFileName(later));
                Skin.Text(g, now, small, later != null ? Skin.WarnColor : Skin.Txt2, new RectangleF(44, 314, 592, 90), null);
                Skin.Text(g, note.Length > 0 ? note : Lang.T("realm.restart"), small, noteColor == Color.Empty ? Skin.Txt2 : noteColor, new RectangleF(44, 406, 592, 48), null);
            }
        }
    }
}
