/*
 * Shows and saves the realm's rates as a dialog. The constructor lays out one box per
 * GameSettings.Num (Left column, then Right), the skill preset buttons and the mail check, and
 * then Read loads the stored values. Every value list here is flat and in AllKeys order: each
 * Num's keys in turn, then the skill keys, then the mail key last. ShowValues spreads such a list
 * over the controls. Save rebuilds one from them, compares it with shown and writes only when they
 * differ, then reads the file back so shown again matches what is stored.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace TelroTia
{
    // The Game settings window of the Bots window: the realm's rates, saved in the launcher's own
    // conf file under GameSettings.Mark.
    public class GameSettingsForm : FriendFrame
    {
        /// <summary>
        /// Layout grid: Row is the pixel step between rows and Y0 is the first row's top. OnPaint
        /// places the labels on the same grid, so the boxes and labels must change together.
        /// </summary>
        const int Row = 27, Y0 = 228;
        readonly string root;
        /// <summary>
        /// Left's entries followed by Right's. boxes[i] and the labels in OnPaint follow this
        /// index, and a row whose index reaches Left.Length goes in the right column.
        /// </summary>
        readonly GameSettings.Num[] nums;
        readonly TextBox[] boxes;
        readonly FButton[] skillPick = new FButton[GameSettings.SkillNames.Length];
        readonly FCheck chkMail;
        // The values in effect, one per GameSettings.AllKeys(), unset keys as their standard value.
        string[] shown;
        /// <summary>
        /// Set by ShowValues when the stored skill values equal a preset, or directly by a preset
        /// button. Save writes the preset's values whenever this is not -1.
        /// </summary>
        int skill;      // the preset in effect, -1 for other values
        /// <summary>
        /// note replaces the restart hint at the bottom of the window; Color.Empty draws it in the
        /// secondary text colour.
        /// </summary>
        string note = ""; Color noteColor = Color.Empty;
        /// <summary>
        /// Set once LocalConf.Write has succeeded, so code that opens the dialog can see that a
        /// write happened.
        /// </summary>
        public bool Changed;

        public GameSettingsForm(string root) : base(Lang.T("game.title"))
        {
            this.root = root;
            var all = new List<GameSettings.Num>(GameSettings.Left);
            all.AddRange(GameSettings.Right);
            nums = all.ToArray();
            boxes = new TextBox[nums.Length];
            for (int i = 0; i < nums.Length; i++)
            {
                bool left = i < GameSettings.Left.Length;
                int row = left ? i : i - GameSettings.Left.Length;
                // Row i sits Row pixels below row i-1, so the third left box (i = 2) has its top
                // at 228 + 2 * 27 = 282.
                boxes[i] = Box(left ? 256 : 576, Y0 + row * Row, 60, 24, false, Art.Ui(9.5f));
            }
            for (int p = 0; p < skillPick.Length; p++)
            {
                // Copied on each pass so each Click handler keeps its own preset index rather than
                // the loop variable's last value.
                int which = p;
                skillPick[p] = Mk(Lang.T(GameSettings.SkillNames[p]), BtnKind.Small, 344 + p * 98, Y0 + 5 * Row, 92, 26);
                skillPick[p].Click += delegate { skill = which; ShowSkill(); };
            }
            chkMail = new FCheck();
            chkMail.Text = Lang.T("game.mail");
            chkMail.SetBounds(40, Y0 + 6 * Row + 4, 596, 24);
            Controls.Add(chkMail);
            Mk(Lang.T("game.save"), BtnKind.Small, 44, 458, 130, 40).Click += delegate { Save(); };
            Mk(Lang.T("game.standard"), BtnKind.Small, 184, 458, 180, 40).Click += delegate { Standard(); };
            Mk(Lang.T("chat.close"), BtnKind.Small, 548, 458, 88, 40).Click += delegate { Close(); };
            Read();
        }

        /// <summary>
        /// Standard values in AllKeys order: a Num's Default repeated once per key, preset 0's
        /// skill values, then MailNormal. Read indexes this list in step with the file's values, so
        /// its order must follow AllKeys.
        /// </summary>
        static string[] StandardValues()
        {
            var v = new List<string>();
            foreach (GameSettings.Num n in GameSettings.Left) foreach (string k in n.Keys) v.Add(GameSettings.Fmt(n.Default));
            foreach (GameSettings.Num n in GameSettings.Right) foreach (string k in n.Keys) v.Add(GameSettings.Fmt(n.Default));
            v.AddRange(GameSettings.SkillValues[0]);
            v.Add(GameSettings.MailNormal);
            return v.ToArray();
        }

        // A number in the one form Fmt writes, so "1.0" and "1" are the same value.
        static string Norm(string v)
        {
            float f;
            // Commas count as decimal points, so "1,5" parses to 1.5 and comes back in Fmt's form.
            // Text that is not a number is only trimmed.
            return float.TryParse(v.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? GameSettings.Fmt(f) : v.Trim();
        }

        void Read()
        {
            string later;
            // have holds one entry per key of AllKeys, null where the file sets none.
            string[] have = LocalConf.Read(root, GameSettings.AllKeys(), out later);
            string[] std = StandardValues();
            shown = new string[have.Length];
            // Stored values are normalised so that ShowValues and Save do not treat "2.0" against
            // "2" as a difference.
            for (int i = 0; i < have.Length; i++) shown[i] = have[i] != null ? Norm(have[i]) : std[i];
            ShowValues(shown);
        }

        // Puts values (in the order of AllKeys) into the boxes, the presets and the mail box.
        void ShowValues(string[] v)
        {
            // at walks v across the keys: a Num with three keys takes v[at] to v[at+2]. After the
            // loop at points at the first skill key.
            int at = 0;
            for (int i = 0; i < nums.Length; i++)
            {
                string first = v[at];
                bool mixed = false;
                // A row whose keys disagree, say "2" and "3", shows the mixed label instead of
                // either value, and Save then keeps each key as stored.
                foreach (string k in nums[i].Keys) mixed |= v[at++] != first;
                boxes[i].Text = mixed ? Lang.T("game.mixed") : first;
            }
            skill = -1;
            // The first preset whose every normalised skill value equals the shown one wins. With
            // none equal, skill stays -1 and OnPaint lists the values themselves.
            for (int p = 0; p < GameSettings.SkillValues.Length && skill < 0; p++)
            {
                bool eq = true;
                for (int k = 0; k < GameSettings.SkillKeys.Length; k++) eq &= Norm(GameSettings.SkillValues[p][k]) == v[at + k];
                if (eq) skill = p;
            }
            // The mail key follows the skill keys; the box is ticked only when that value is "0".
            chkMail.Checked = v[at + GameSettings.SkillKeys.Length] == "0";
            chkMail.Invalidate();
            ShowSkill();
        }

        void ShowSkill()
        {
            for (int p = 0; p < skillPick.Length; p++) skillPick[p].Selected = p == skill;
            foreach (FButton b in skillPick) b.Invalidate();
            // The whole window repaints too, since OnPaint's skill line depends on skill.
            Invalidate();
        }

        void Standard()
        {
            // Only the controls change. shown keeps the stored values, so Save compares against
            // the file and writes the standard ones.
            ShowValues(StandardValues());
            note = Lang.T("game.standard.note"); noteColor = Skin.OkColor;
            Invalidate();
        }

        void Save()
        {
            var values = new List<string>();
            int at = 0;
            for (int i = 0; i < nums.Length; i++)
            {
                float f;
                string text = boxes[i].Text;
                // A row left mixed keeps each of its keys as it is.
                if (text == Lang.T("game.mixed")) { for (int k = 0; k < nums[i].Keys.Length; k++) values.Add(shown[at + k]); }
                else if (!GameSettings.TryNumber(text, nums[i].Min, out f))
                {
                    // A bad entry stops the whole save before anything is written. The note names
                    // the row, its Min and GameSettings.Max, and the box takes focus.
                    note = Lang.T("game.bad", Lang.T(nums[i].Label), GameSettings.Fmt(nums[i].Min), GameSettings.Fmt(GameSettings.Max));
                    noteColor = Skin.BadColor;
                    boxes[i].Focus();
                    Invalidate();
                    return;
                }
                else foreach (string k in nums[i].Keys) values.Add(GameSettings.Fmt(f));
                // Advanced after every row, mixed or not, so shown[at + k] stays aligned with this
                // row's keys.
                at += nums[i].Keys.Length;
            }
            // A chosen preset writes its normalised values; with skill -1 the stored values are
            // written back unchanged.
            for (int k = 0; k < GameSettings.SkillKeys.Length; k++)
                values.Add(skill >= 0 ? Norm(GameSettings.SkillValues[skill][k]) : shown[at + k]);
            values.Add(chkMail.Checked ? "0" : GameSettings.MailNormal);
            // Joined with "|", the two lists match only when every value matches, so an unchanged
            // window writes nothing and just says so.
            if (string.Join("|", values.ToArray()) == string.Join("|", shown))
            {
                note = Lang.T("game.nothing"); noteColor = Color.Empty;
                Invalidate();
                return;
            }
            try
            {
                List<string> laterOff;
                // tidied and laterOff only extend the note: a count of entries tidied and the
                // names the write reports back.
                int tidied = LocalConf.Write(root, GameSettings.Mark, "", GameSettings.AllKeys(), values.ToArray(), out laterOff);
                Changed = true;
                string file = Path.GetFileName(BotChat.LocalConf(root));
                note = Lang.T("game.saved", file)
                    + (tidied > 0 ? " " + Lang.T("bots.tidied", tidied, file) : "")
                    + (laterOff.Count > 0 ? " " + Lang.T("bots.lateroff", string.Join(", ", laterOff.ToArray())) : "");
                noteColor = Skin.OkColor;
            }
            catch (Exception ex) { note = Lang.T("bots.failed", ex.Message); noteColor = Skin.BadColor; }
            // Runs after success and failure alike, so shown and the boxes always reflect what the
            // file now holds.
            Read();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            PaintFrame(g, Lang.T("game.title"));
            using (Font ui = Art.Ui(9.5f), small = Art.Ui(9f))
            {
                Skin.Text(g, Lang.T("game.what"), small, Skin.Txt2, new RectangleF(44, 196, 592, 30));
                for (int i = 0; i < nums.Length; i++)
                {
                    bool left = i < GameSettings.Left.Length;
                    int row = left ? i : i - GameSettings.Left.Length;
                    Skin.Text(g, Lang.T(nums[i].Label), ui, Skin.Txt, new RectangleF(left ? 44 : 336, Y0 + row * Row + 3, left ? 208 : 238, 22));
                }
                // With skill -1 the custom values come from shown. Mail is the last entry and the
                // skill keys sit just before it, so with 20 entries and 3 skill keys the slice
                // starts at 20 - 1 - 3 = 16 and joins entries 16 to 18 with "/".
                string sk = Lang.T("game.skill") + (skill < 0 ? ": " + Lang.T("game.skill.own", string.Join("/", shown, shown.Length - 1 - GameSettings.SkillKeys.Length, GameSettings.SkillKeys.Length)) : "");
                Skin.Text(g, sk, ui, Skin.Txt, new RectangleF(336, Y0 + 4 * Row + 3, 292, 22));
                // Without a note the restart hint shows; an Empty note colour means the secondary
                // text colour.
                Skin.Text(g, note.Length > 0 ? note : Lang.T("game.restart"), small,
                    noteColor == Color.Empty ? Skin.Txt2 : noteColor, new RectangleF(44, 420, 592, 36));
            }
        }
    }
}
