/*
 * Maps the server's GameType setting to one of five realm types and lets the user pick one.
 * RealmType reads the value through LocalConf, turning it into an index into Values and Names; -1
 * means a value not in the list. Writing replaces the launcher's block and comments out GameType
 * in files read later. RealmTypeForm first adopts any later GameType and then reads the current
 * one to select a button. Each button press writes and re-reads.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace TelroTia
{
    /// <summary>The realm's type, one setting in the file where the launcher's writes live.</summary>
    public static class RealmType
    {
        public const string Key = "GameType";
        /// <summary>
        /// Lines starting with this text open the launcher's block; LocalConf uses it to find and
        /// replace the block, and Note is appended after it.
        /// </summary>
        const string Mark = "# Realm type: ";

        /// <summary>The realm-type settings this launcher writes, in the same order as Names.</summary>
        public static readonly int[] Values = new int[] { 0, 1, 6, 8, 16 };
        /// <summary>
        /// Text keys for Lang. An index p is shared by Values, Names and the form's buttons.
        /// </summary>
        public static readonly string[] Names = new string[] { "realm.normal", "realm.pvp", "realm.rp", "realm.rppvp", "realm.ffa" };

        /// <summary>
        /// gameType gets the parsed number, or 0 when no file sets the key or it is not a number.
        /// For example, "6" gives index 2, an unlisted 3 gives -1, and no setting gives 0 (Normal).
        /// </summary>
        public static int Current(string root, out int gameType, out string later)
        {
            string[] v = LocalConf.Read(root, new string[] { Key }, out later);
            gameType = 0;
            if (v[0] != null && !int.TryParse(v[0], out gameType)) return -1;
            if (gameType == 4) return 0;   // 4 is shown as Normal
            return Array.IndexOf(Values, gameType);
        }

        /// <summary>True for the types 1, 8 and 16.</summary>
        public static bool OneFaction(int p)
        {
            // p must be a valid index into Values; the form calls this only when current is not
            // -1.
            return Values[p] == 1 || Values[p] == 8 || Values[p] == 16;
        }

        public static int Write(string root, int p, out List<string> laterOff)
        {
            // p indexes Values here, so only a listed realm type can be written.
            return LocalConf.Write(root, Mark, Note(p), new string[] { Key }, new string[] { Values[p].ToString() }, out laterOff);
        }

        static string Note(int p)
        {
            // Note(-1) gives the generic text used when an adopted value is not one of Values.
            return (p >= 0 ? Lang.English(Names[p]) : "your own GameType") + " (set by the launcher's Realm type button; choose there to change it)";
        }

        /// <summary>Takes over a GameType set in a file read after the launcher's own, writing it into the launcher's block; returns the files turned off.</summary>
        public static List<string> Adopt(string root)
        {
            return LocalConf.Adopt(root, Mark, delegate(string[] have)
            {
                int v;
                // have[0] is the value in effect before the takeover; a missing or non-numeric one
                // gets the generic note, and 4 is shown as Normal as in Current.
                if (!int.TryParse(have[0] ?? "", out v)) return Note(-1);
                return Note(v == 4 ? 0 : Array.IndexOf(Values, v));
            }, new string[] { Key });
        }
    }

    public class RealmTypeForm : FriendFrame
    {
        readonly string root;
        /// <summary>
        /// One button per entry in Values, laid out 121 pixels apart.
        /// </summary>
        FButton[] pick = new FButton[RealmType.Values.Length];
        FButton btnDone;
        /// <summary>
        /// -1 when the GameType in effect is not in Values; gameType then holds the raw number.
        /// </summary>
        int current;
        int gameType;
        /// <summary>
        /// The first file read after the launcher's own that still sets GameType, or null.
        /// </summary>
        string later;
        string note = "";
        Color noteColor = Color.Empty;
        /// <summary>
        /// Set true after any successful write; this form never clears it.
        /// </summary>
        public bool Changed;

        public RealmTypeForm(string root) : base(Lang.T("realm.title"))
        {
            this.root = root;
            for (int i = 0; i < pick.Length; i++)
            {
                // Copies the loop index, so each handler captures its own value rather than the
                // shared loop variable.
                int which = i;
                pick[i] = Mk(Lang.T(RealmType.Names[i]), BtnKind.Small, 44 + i * 121, 262, 108, 40);
                pick[i].Click += delegate { Choose(which); };
            }
            btnDone = Mk(Lang.T("chat.close"), BtnKind.Small, 548, 458, 88, 40);
            btnDone.Click += delegate { Close(); };
            // A setting in a file read later is taken over and the files turned off are noted in the panel.
            try
            {
                // Runs before Read, so the buttons and later already reflect the takeover.
                List<string> adopted = RealmType.Adopt(root);
                if (adopted.Count > 0) { note = Lang.T("realm.adopted", string.Join(", ", adopted.ToArray()), System.IO.Path.GetFileName(BotChat.LocalConf(root))); noteColor = Skin.OkColor; }
            }
            catch (Exception ex) { note = Lang.T("bots.failed", ex.Message); noteColor = Skin.BadColor; }
            Read();
        }

        void Read()
        {
            current = RealmType.Current(root, out gameType, out later);
            for (int i = 0; i < pick.Length; i++) pick[i].Selected = (i == current);
            Invalidate();
        }

        void Choose(int p)
        {
            // Rewriting the same choice still happens while a later file sets GameType, because
            // the write also turns that file's setting off.
            if (p == current && later == null) return;
            try
            {
                List<string> laterOff;
                int tidied = RealmType.Write(root, p, out laterOff);
                Changed = true;
                note = Lang.T("realm.saved", Lang.T(RealmType.Names[p])) + (tidied > 0 ? " " + Lang.T("bots.tidied", tidied, System.IO.Path.GetFileName(BotChat.LocalConf(root))) : "")
                    + (laterOff.Count > 0 ? " " + Lang.T("bots.lateroff", string.Join(", ", laterOff.ToArray())) : "");
                noteColor = Skin.OkColor;
            }
            catch (Exception ex) { note = Lang.T("bots.failed", ex.Message); noteColor = Skin.BadColor; }
            // Re-read after success or failure, so the panel shows what the files now say.
            Read();
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            PaintFrame(g, Lang.T("realm.title"));
            using (var ui = Art.Ui(10)) using (var small = Art.Ui(9))
            {
                Skin.Text(g, Lang.T("realm.what"), ui, Skin.Txt, new RectangleF(44, 198, 592, 56));
                string now;
                if (current >= 0)
                {
                    now = Lang.T("realm.now", Lang.T(RealmType.Names[current])) + " " + Lang.T("realm.d" + RealmType.Values[current]);
                    if (RealmType.OneFaction(current)) now += " " + Lang.T("realm.onefaction");
                }
                else now = Lang.T("realm.own", gameType);
                // A GameType still set in a later file overrides the launcher's block, so it is
                // named and drawn in the warning colour.
                if (later != null) now += " " + Lang.T("realm.later", System.IO.Path.GetFileName(later));
                Skin.Text(g, now, small, later != null ? Skin.WarnColor : Skin.Txt2, new RectangleF(44, 314, 592, 90));
                // With no message from a write or takeover, the restart reminder is shown.
                Skin.Text(g, note.Length > 0 ? note : Lang.T("realm.restart"), small,
                    noteColor == Color.Empty ? Skin.Txt2 : noteColor, new RectangleF(44, 406, 592, 48));
            }
        }
    }
}
