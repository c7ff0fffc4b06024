using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace TelroTia
{
    public static class BotSwitch
    {
        public const string Key = "Playerbot.Enable";
        const string Mark = "# Bots on or off: the launcher's Bots window changes this";
        public const string OffMark = "# Bots off: plain server, no auction house bot, stock pathing (the launcher's Bots window takes these out when the bots are on)";
        const string Yours = " | yours before: ";
        const string BackMark = "# Your own lines, back after the bots were turned on again in the launcher";

        public static readonly string[] OffKeys = new string[] {
            "AuctionHouseBot.Seller.Enabled",
            "AuctionHouseBot.Buyer.Enabled",
            "AuctionHouseBot.Account",
            "Pathfinding.SlopeCoefficient", "HandcraftedRoads.Enable", "RoadGraph.Enable"
    };
        /// <summary>
        /// Parallel to OffKeys: same length and order, one stock value per key.
        /// </summary>
        static readonly string[] OffStock = new string[] { "0", "0", "0", "0.0", "0", "0" };

        public static bool IsOffValue(string v)
        {
            if (v == null) return false;
            // Surrounding spaces and quotes are stripped and case is ignored, so "\"Off\"" counts
            // as off.
            string s = v.Trim().Trim('"').Trim().ToLowerInvariant();
            return s == "0" || s == "n" || s == "no" || s == "off" || s == "false";
        }

        public static bool IsOn(string root, out string later)
        {
            // A missing key reads as null, which is not an off value, so bots count as on.
            return !IsOffValue(LocalConf.Read(root, new string[] { Key }, out later)[0]);
        }

        public static bool IsOn(string root) { string later; return IsOn(root, out later); }

        // The lines a note says were the user's own before the bots were turned off.
        static List<string> Kept(string note)
        {
            var all = new List<string>();
            if (note == null) return all;
            int at = note.IndexOf(Yours, StringComparison.Ordinal);
            if (at < 0) return all;
            foreach (string part in note.Substring(at + Yours.Length).Split(';'))
                if (part.Trim().Length > 0)
                    all.Add(part.Trim());
            return all;
        }

        public static int Write(string root, bool on, out List<string> laterOff)
        {
            int changed = LocalConf.SetInPlace(root, Mark, new[] { Key }, new[] { on ? "1" : "0" }, out laterOff);
            if (on)
            {
                // Removing the off block returns its note; the user lines it listed are restored.
                var kept = Kept(LocalConf.RemoveBlock(root, OffMark, OffKeys));
                if (kept.Count > 0)
                {
                    var keys = new string[kept.Count];
                    var vals = new string[kept.Count];
                    // Each kept part is split at its first '=' into key and value, to be written
                    // back under BackMark.
                    for (int n = 0; n < kept.Count; n++)
                    {
                        int eq = kept[n].IndexOf('=');
                        keys[n] = kept[n].Substring(0, eq).Trim();
                        vals[n] = kept[n].Substring(eq + 1).Trim();
                    }
                    List<string> ignored;
                    changed += LocalConf.Write(root, BackMark, "", keys, vals, out ignored);
                }
            }
            else
            {
                string path = BotChat.LocalConf(root);
                string oldNote = null;
                // The old OffMark note is read before Write replaces that line; without it, lines
                // kept by an earlier switch-off would be lost on a second one.
                if (File.Exists(path))
                    foreach (string line in File.ReadAllLines(path))
                        if (line.StartsWith(OffMark))
                        { oldNote = line; break; }
                var kept = Kept(oldNote);
                foreach (string line in LocalConf.OwnLines(root, OffMark, OffKeys))
                    if (!kept.Contains(line)) kept.Add(line);
                // The parts are joined with "; " and Kept splits them back on ';', so the two must
                // keep the same separator.
                string note = kept.Count > 0 ? Yours + string.Join("; ", kept.ToArray()) : "";
                List<string> later;
                changed += LocalConf.Write(root, OffMark, note, OffKeys, OffStock, out later);
                // Merged without duplicates, so the caller sees each later key once.
                foreach (string lineKey in later)
                    if (!laterOff.Contains(lineKey)) laterOff.Add(lineKey);
            }
            return changed;
        }
    }

    public static class BotCount
    {
        public const string SizeKey = "Bots.Size";

        public static readonly string[] Keys = new string[] {
        "Bots.Reserve", "Bots.ActiveCap", "Bots.PerZone", "Bots.InCity" };

        /// <summary>
        /// One row per size, indexed like Names; each row is parallel to Keys.
        /// </summary>
        public static readonly string[][] Values = new string[][] {
        new string[] { "600", "120", "15-25", "50" },
            new string[] { "1500", "250", "30-45", "80" },
            new string[] { "3000", "500", "50-70", "120" },
        };

        public static readonly string[] Names = new string[] { "bots.low", "bots.normal", "bots.high" };

        public static readonly string[] OldKeys = new string[] {
        "Playerbot.World.MaxBots", "Playerbot.World.BotsPerPlayer", "Playerbot.World.CityBots",
        "Playerbot.World.ZoneBots", "Playerbot.World.PoolMax", "Playerbot.World.RssBudgetMb" };
        static readonly string[] OldMarks = new string[] { "# Bot numbers: " };
        /// <summary>
        /// One row per size (low, normal, high), parallel to OldKeys; the matched row index is
        /// written as a size.
        /// </summary>
        static readonly int[][] OldValues = new int[][] {
        new int[] { 120, 60, 60, 20, 300, 3500 },
            new int[] { 250, 150, 120, 32, 700, 6000 },
            new int[] { 450, 300, 250, 56, 1500, 9000 },
        };

        /// <summary>
        /// Equals Values.Length, so Off never clashes with a size index and is the last slot of the
        /// form's pick array.
        /// </summary>
        public const int Off = 3;
        public const string OffWord = "Off";
        const string Mark = "# Bots (";

        public static string NameKey(int p) { return p != Off ? Names[p] : "bots.off"; }

        public static bool IsOff(string v)
        {
            if (v == null) return false;
            string s = v.Trim().Trim('"').Trim().ToLowerInvariant();
            return s == "off" || s == "none" || s == "0" || s == "zero";
        }

        /// <summary>
        /// Unknown memory (0 or less) gives normal. 8 GB gives low, 16 gives normal, 32 gives high.
        /// </summary>
        public static int Recommended(int ramGb) { return ramGb <= 0 ? 1 : ramGb < 16 ? 0 : ramGb < 30 ? 1 : 2; }

        static int SizeIndex(string v)
        {
            if (v == null) return -1;
            for (int p = 0; p < Names.Length; p++)
                if (string.Equals(v.Trim(), Lang.English(Names[p]), StringComparison.OrdinalIgnoreCase)) return p;
            return -1;
        }

        static string[] InUse(string[] have)
        {
            int p = SizeIndex(have[0]);
            if (p < 0) p = 1;
            var r = new string[Keys.Length];
            for (int i = 0; i < Keys.Length; i++)
                r[i] = have[i + 1] != null ? have[i + 1].Replace(" ", "") : Values[p][i];
            return r;
        }

        static string[] AllKeys()
        {
            var all = new string[Keys.Length + 1];
            all[0] = SizeKey;
            Keys.CopyTo(all, 1);
            return all;
        }

        // 0-2 a size, Off, -1 other numbers, -2 nothing stated.
        public static int Current(string root, out string[] numbers, out string later)
        {
            string[] have = LocalConf.Read(root, AllKeys(), out later);
            numbers = new string[Keys.Length];
            bool any = false;
            foreach (string v in have)
                if (v != null) any = true;
            // -2 only when none of the five keys is set; numbers is then all nulls.
            if (!any) return -2;
            numbers = InUse(have);
            // The Off word is checked on the size key before the numbers, so leftover numbers
            // never turn Off into a size.
            if (IsOff(have[0])) return Off;
            for (int p = 0; p < Values.Length; p++)
            {
                bool eq = true;
                for (int i = 0; i < Keys.Length && eq; i++) eq = numbers[i] == Values[p][i];
                if (eq) return p;
            }
            return -1;
        }

        public static string Describe(string[] numbers)
        {
            // Shows ActiveCap, PerZone and InCity; Reserve is left out, and a missing value shows
            // as "?".
            return Lang.T("bots.numbers", numbers[1] ?? "?", numbers[2] ?? "?", numbers[3] ?? "?");
        }

        public static int Write(string root, int p, out List<string> laterOff)
        {
            if (p == Off)
            {
                var drop = new List<string>(Keys);
                drop.AddRange(OldKeys);
                return LocalConf.Write(root, Mark, Note(Off), new string[] { SizeKey }, new string[] { OffWord }, drop.ToArray(), OldMarks, out laterOff);
            }
            var old = new string[OldKeys.Length + 1];
            old[0] = SizeKey;
            OldKeys.CopyTo(old, 1);
            // The Off branch writes only SizeKey and passes the four numbers in the other list; a
            // size writes the four numbers and passes SizeKey there. Each choice sets one form and
            // lists the other.
            return LocalConf.Write(root, Mark, Note(p), Keys, Values[p], old, OldMarks, out laterOff);
        }

        public static int MigrateOld(string root)
        {
            string path = BotChat.LocalConf(root);
            if (!File.Exists(path)) return -1;
            string[] lines = File.ReadAllLines(path);
            var oldVals = new int[OldKeys.Length];
            bool found = false;
            // -1 marks an old key that is absent or not an integer, so a partial set never matches
            // a row exactly.
            for (int n = 0; n < oldVals.Length; n++) oldVals[n] = -1;
            int sec = 0;
            foreach (string raw in lines)
            {
                string t = raw.Trim();
                if (t.StartsWith("["))
                {
                    // Only lines before the second section header are scanned; the first header is
                    // skipped and reading goes on.
                    if (++sec > 1)
                        break;
                    continue;
                }
                if (t.StartsWith("#")) continue;
                int eq = t.IndexOf('=');
                if (eq <= 0) continue;
                string key = t.Substring(0, eq).Trim();
                // A Bots.* key means the new format is already there, so nothing is migrated, even
                // if old keys were seen above.
                if (key.StartsWith("Bots.", StringComparison.OrdinalIgnoreCase)) return -1;
                int k = Array.FindIndex(OldKeys, x => string.Equals(x, key, StringComparison.OrdinalIgnoreCase));
                if (k < 0) continue;
                found = true;
                int num;
                if (int.TryParse(t.Substring(eq + 1).Trim().Trim('"'), out num))
                    oldVals[k] = num;
            }
            if (!found) return -1;
            int match = -1;
            for (int n = 0; n < OldValues.Length && match < 0; n++)
            {
                bool eq = true;
                for (int i = 0; i < OldKeys.Length && eq; i++) eq = oldVals[i] == OldValues[n][i];
                if (eq) match = n;
            }
            if (match < 0)
            {
                match = 1;
                // No exact match, so pick the size whose MaxBots is nearest, starting from normal.
                // Ties keep the earlier pick because of the strict "<": 185 is 65 from both 120
                // and 250, so normal stays; 400 gives high. A missing or unparsed MaxBots (-1)
                // gives normal.
                if (oldVals[0] >= 0)
                    for (int n = 0; n < OldValues.Length; n++)
                        if (Math.Abs(OldValues[n][0] - oldVals[0]) < Math.Abs(OldValues[match][0] - oldVals[0]))
                            match = n;
            }
            List<string> ignored;
            Write(root, match, out ignored);
            return match;
        }

        public static bool PickForPc(string root, int ramGb)
        {
            // Only for a known, low-memory PC, and only when the config file exists.
            if (ramGb <= 0 || Recommended(ramGb) != 0) return false;
            if (!File.Exists(BotChat.LocalConf(root))) return false;
            string[] numbers; string later;
            // Any size, number or old key already present means the user has a choice, so nothing
            // is written.
            if (Current(root, out numbers, out later) != -2) return false;
            string oldLater;
            foreach (string v in LocalConf.Read(root, OldKeys, out oldLater))
                if (v != null) return false;
            List<string> ignored;
            Write(root, 0, out ignored);
            return true;
        }

        public static string TooMany(string root, int ramGb, out string key)
        {
            key = null;
            if (ramGb <= 0 || Recommended(ramGb) != 0) return null;
            // No warning when memory is unknown or enough, when the bots are switched off, or when
            // the size is low or off.
            if (!BotSwitch.IsOn(root)) return null;
            string[] numbers; string later;
            int p = Current(root, out numbers, out later);
            if (p == 0 || p == Off) return null;
            if (p == 1 || p == 2)
            {
                key = Lang.English(Names[p]);
                return Lang.T(Names[p]);
            }
            if (p == -2)
            {
                key = "default";
                return Lang.T("bots.default");
            }
            int cap;
            // For the user's own numbers, warn only when ActiveCap parses and is above low's cap:
            // 200 gives key "own200".
            if (!int.TryParse(numbers[1], out cap) || cap <= int.Parse(Values[0][1])) return null;
            key = "own" + cap;
            return Lang.T("bots.ownsize", cap);
        }

        public static List<string> Adopt(string root)
        {
            // The delegate repeats Current's matching, so the two must stay in step.
            return LocalConf.Adopt(root, Mark, delegate(string[] have)
            {
                if (IsOff(have[0])) return Note(Off);
                string[] numbers = InUse(have);
                for (int p = 0; p < Values.Length; p++)
                {
                    bool eq = true;
                    for (int i = 0; i < Keys.Length && eq; i++) eq = numbers[i] == Values[p][i];
                    if (eq) return Note(p);
                }
                return Note(-1);
            }, AllKeys());
        }

        static string Note(int p)
        {
            // Follows Mark, so the line reads "# Bots (" plus a name or "Off" and then "): ...".
            return p == Off
                ? "Off): no world bots; your own, dungeon and battleground bots still come; the launcher's Bots button changes this"
                : (p >= 0 ? Lang.English(Names[p]) : "your own numbers") + "): the launcher's Bots button changes these four";
        }
    }

    public class FriendFrame : Form
    {
        protected const int W = 680, H = 520;
        Point dragFrom; bool dragging;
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
            BackgroundImage = MainForm.Backdrop(W, H, "setup"); BackgroundImageLayout = ImageLayout.None;
            btnMin = Mk("-", BtnKind.Win, 604, 14, 28, 22);
            btnCloseX = Mk("x", BtnKind.Win, 640, 14, 28, 22);
            btnMin.Click += delegate { WindowState = FormWindowState.Minimized; };
            btnCloseX.Click += delegate { Close(); };
        }
        protected FButton Mk(string text, BtnKind kind, int x, int y, int w, int h)
        {
            var b = new FButton();
            b.Text = text; b.Kind = kind; b.SetBounds(x, y, w, h);
            Controls.Add(b);
            return b;
        }
        protected TextBox Box(int x, int y, int w, int h, bool readOnly, Font f)
        {
            var t = new TextBox();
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
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
            if (BackgroundImage == null)
                using (var b = new SolidBrush(Color.FromArgb(24, 18, 15))) g.FillRectangle(b, 0, 0, W, H);
            using (var f = Art.Head(10.5f))
                Skin.Text(g, title.ToUpperInvariant(), f, Skin.Gold, 62, 175);
        }
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Dragging starts only from the top band, measured in unzoomed coordinates.
            if (e.Button == MouseButtons.Left && Zoom.Un(e.Location).Y < 148)
            {
                dragging = true; dragFrom = e.Location;
            }
            base.OnMouseDown(e);
        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            // dragFrom is in client coordinates. The form moves with the pointer, so the press
            // point keeps its client position and each offset is the step still left.
            if (dragging) Location = new Point(Location.X + e.X - dragFrom.X, Location.Y + e.Y - dragFrom.Y);
            base.OnMouseMove(e);
        }
        protected override void OnMouseUp(MouseEventArgs e)
        {
            dragging = false;
            base.OnMouseUp(e);
        }
        protected override void OnLoad(EventArgs e)
        {
            Zoom.Apply(this);
            base.OnLoad(e);
        }
    }

    public class BotCountForm : FriendFrame
    {
        const int SlotW = 136;
        readonly string root;
        readonly int ramGb, recommended;
        readonly Action<string> openFile;
        public bool Changed;
        FButton btnFile, btnRealm, btnGame, btnDone;
        FCheck chkOn;
        string laterOn;
        int current;
        string[] numbers;
        string later;
        FButton[] pick = new FButton[BotCount.Values.Length + 1];   // to the last, the Off one
        bool on = true;
        string note = ""; Color noteColor = Color.Empty;

        public BotCountForm(string root, Action<string> openFile) : base(Lang.T("bots.title"))
        {
            this.root = root;
            this.openFile = openFile;
            ramGb = BotChat.RamGb();
            recommended = BotCount.Recommended(ramGb);
            chkOn = new FCheck();
            chkOn.Text = Lang.T("bots.master");
            chkOn.SetBounds(40, 196, 600, 28);
            chkOn.Click += delegate { Switch(chkOn.Checked); };
            Controls.Add(chkOn);
            for (int p = 0; p < BotCount.Values.Length; p++)
            {
                int which = p;
                pick[p] = Mk(Lang.T(BotCount.NameKey(p)), BtnKind.Small, SlotX(p), 282, SlotW, 40);
                pick[p].Click += delegate { Choose(which); };
            }
            pick[BotCount.Off] = Mk(Lang.T(BotCount.NameKey(BotCount.Off)), BtnKind.Small, SlotX(BotCount.Off), 282, SlotW, 40);
            pick[BotCount.Off].Click += delegate { Choose(BotCount.Off); };
            btnFile = Mk(Lang.T("bots.file"), BtnKind.Small, 44, 458, 170, 40);
            btnFile.Click += delegate
            {
                // Opens the file that sets the value later when there is one, and rereads once
                // openFile returns.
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
            try
            {
                // Adopt runs before the first Read so the buttons show the adopted state. A
                // failure goes to the note instead of stopping the window.
                var done = BotCount.Adopt(root);
                if (done.Count > 0)
                {
                    note = Lang.T("bots.adopted", string.Join(", ", done.ToArray()), Path.GetFileName(BotChat.LocalConf(root)));
                    noteColor = Skin.OkColor;
                }
            }
            catch (Exception ex) { note = Lang.T("bots.failed", ex.Message); noteColor = Skin.BadColor; }
            Read();
        }

        /// <summary>
        /// Off takes the first slot at x=44, and the sizes move one slot right: 196, 348, 500. The
        /// step is 152, which is SlotW plus a 16 gap.
        /// </summary>
        static int SlotX(int p) { return 44 + (p == BotCount.Off ? 0 : p + 1) * 152; }

        void Read()
        {
            on = BotSwitch.IsOn(root, out laterOn);
            chkOn.Checked = on;
            chkOn.Invalidate();
            current = BotCount.Current(root, out numbers, out later);
            for (int p = 0; p < pick.Length; p++)
            {
                pick[p].Selected = p == current;
                // With the master switch off, every size button is disabled. A current of -1 or -2
                // selects none.
                pick[p].Enabled = on;
            }
            Invalidate();
        }

        void Switch(bool wantOn)
        {
            try
            {
                List<string> offLater;
                int done = BotSwitch.Write(root, wantOn, out offLater);
                Changed = true;
                note = Lang.T(wantOn ? "bots.savedmasteron" : "bots.savedmasteroff")
                    + (done > 0 ? " " + Lang.T("bots.tidied", done, Path.GetFileName(BotChat.LocalConf(root))) : "")
                    + (offLater.Count > 0 ? " " + Lang.T("bots.lateroff", string.Join(", ", offLater.ToArray())) : "");
                noteColor = Skin.OkColor;
            }
            catch (Exception ex) { note = Lang.T("bots.failed", ex.Message); noteColor = Skin.BadColor; }
            // Read runs even after a failure, so the display matches the file.
            Read();
        }

        void Choose(int p)
        {
            try
            {
                List<string> offLater;
                int done = BotCount.Write(root, p, out offLater);
                Changed = true;
                note = (p == BotCount.Off
                        ? Lang.T("bots.savedoff")
                        : Lang.T("bots.saved", Lang.T(BotCount.Names[p]), BotCount.Describe(BotCount.Values[p])))
                    + (done > 0 ? " " + Lang.T("bots.tidied", done, Path.GetFileName(BotChat.LocalConf(root))) : "")
                    + (offLater.Count > 0 ? " " + Lang.T("bots.lateroff", string.Join(", ", offLater.ToArray())) : "");
                noteColor = Skin.OkColor;
            }
            catch (Exception ex) { note = Lang.T("bots.failed", ex.Message); noteColor = Skin.BadColor; }
            // Changed is set only when the write returned. Read resyncs either way.
            Read();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Paint0(g, Lang.T("bots.title"));
            using (Font ui = Art.Ui(10.0f), uis = Art.Ui(9.0f))
            {
                var memory = ramGb > 0
                    ? Lang.T("bots.ram", ramGb, Lang.T(BotCount.Names[recommended]))
                    : "";
                Skin.Text(g, Lang.T("bots.what") + (memory.Length > 0 ? " " + memory : ""), ui, on ? Skin.Txt : Skin.Txt2, new RectangleF(44, 228, 592, 52), null);
                using (var sf = new StringFormat { Alignment = StringAlignment.Center })
                {
                    for (int i = 0; i < BotCount.Values.Length; i++)
                        Skin.Text(g, Lang.T("bots.sub", BotCount.Values[i][1], BotCount.Values[i][2]) + "\n"
                                + (i == recommended ? Lang.T("bots.best") : Lang.T("bots.ram" + i)),
                            uis, i == recommended ? Skin.Gold : Skin.Txt2, new RectangleF(SlotX(i) - 6, 326, SlotW + 12, 52), sf);
                    Skin.Text(g, Lang.T("bots.offsub"), uis, Skin.Txt2, new RectangleF(SlotX(BotCount.Off) - 6, 326, SlotW + 12, 52), sf);
                }
                string what = !on
                    ? Lang.T("bots.nowmasteroff")
                    : current == BotCount.Off
                        ? Lang.T("bots.nowoff")
                        : current >= 0 ? Lang.T("bots.now", Lang.T(BotCount.Names[current]), BotCount.Describe(numbers))
                        : current == -1 ? Lang.T("bots.own", BotCount.Describe(numbers))
                        : Lang.T("bots.none");
                // The master-switch file takes priority; the size file is mentioned only while the
                // bots are on.
                if (laterOn != null)
                    what += " " + Lang.T("bots.masterlater", Path.GetFileName(laterOn));
                else
                    if (on && later != null)
                        what += " " + Lang.T("bots.later", Path.GetFileName(later));
                // Paths are compared in full and without case; the file location is shown only
                // when the server folder is not root\server.
                if (!string.Equals(Path.GetFullPath(DevOverrides.ServerDir(root)), Path.GetFullPath(Path.Combine(root, "server")), StringComparison.OrdinalIgnoreCase))
                    what += " " + Lang.T("bots.where", BotChat.LocalConf(root));

                Skin.Text(g, what, uis,
                    laterOn != null || (on && later != null) ? Skin.WarnColor : Skin.Txt2,
                    new RectangleF(44, 380, 592, 36), null);
                Skin.Text(g, note.Length > 0 ? note : Lang.T("bots.restart"), uis,
                    noteColor == Color.Empty ? Skin.Txt2 : noteColor, new RectangleF(44, 416, 592, 40), null);
            }
        }
    }
}
