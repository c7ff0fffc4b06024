/*
 * Reads and changes the bot settings in the server's local config file through LocalConf.
 * BotSwitch turns the bots on or off. Turning them off puts the auction house and pathing keys to
 * stock values in a marked block, and writes the user's earlier lines for those keys into that
 * block's note, so turning the bots on again can remove the block and write those lines back.
 * BotCount sets one of three bot sizes or Off, and it tells a size apart only by comparing the
 * four numbers in use with each preset. It also moves old-format keys to the nearest size and
 * gives advice based on RAM.
 */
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
        /// <summary>
        /// The whole note line starts with this text, and Write(false) finds an earlier note by
        /// this prefix.
        /// </summary>
        public const string OffMark = "# Bots off: plain server, no auction house bot, stock pathing (the launcher's Bots window takes these out when the bots are on)";
        /// <summary>
        /// The user's earlier lines follow this separator in the note, joined by "; ", so none of
        /// them may contain a semicolon.
        /// </summary>
        const string Yours = " | yours before: ";
        const string BackMark = "# Your own lines, back after the bots were turned on again in the launcher";

        public static readonly string[] OffKeys = new string[] {
            "AuctionHouseBot.Seller.Enabled",
            "AuctionHouseBot.Buyer.Enabled",
            "AuctionHouseBot.Account",
            "Pathfinding.SlopeCoefficient", "HandcraftedRoads.Enable", "RoadGraph.Enable"
    };
        /// <summary>
        /// These stock values pair with OffKeys by index: the three auction house keys get 0, the
        /// slope gets 0.0, and both road switches get 0.
        /// </summary>
        static readonly string[] OffStock = new string[] { "0", "0", "0", "0.0", "0", "0" };

        public static bool IsOffValue(string v)
        {
            // A missing value is not counted as off, so IsOn reports on when Playerbot.Enable is
            // absent.
            if (v == null) return false;
            // Quotes and case are ignored, so "\"False\"" and " OFF " both count as off.
            string s = v.Trim().Trim('"').Trim().ToLowerInvariant();
            return s == "0" || s == "n" || s == "no" || s == "off" || s == "false";
        }

        public static bool IsOn(string root, out string later)
        {
            return !IsOffValue(LocalConf.Read(root, new string[] { Key }, out later)[0]);
        }

        public static bool IsOn(string root) { string later; return IsOn(root, out later); }

        // The lines a note says were the user's own before the bots were turned off.
        static List<string> Kept(string note)
        {
            var all = new List<string>();
            if (note == null) return all;
            int at = note.IndexOf(Yours, StringComparison.Ordinal);
            // A note without the separator, such as an empty one, yields no lines.
            if (at < 0) return all;
            foreach (string part in note.Substring(at + Yours.Length).Split(';'))
                if (part.Trim().Length > 0)
                    all.Add(part.Trim());
            return all;
        }

        /// <summary>
        /// Returns how many changes the LocalConf calls report, added together. laterOff collects
        /// the keys that LocalConf reports for both the switch and the off block, with no
        /// duplicates.
        /// </summary>
        public static int Write(string root, bool on, out List<string> laterOff)
        {
            int changed = LocalConf.SetInPlace(root, Mark, new[] { Key }, new[] { on ? "1" : "0" }, out laterOff);
            if (on)
            {
                // RemoveBlock's result is read as the old note, so the lines it names come back
                // once the block is gone.
                var kept = Kept(LocalConf.RemoveBlock(root, OffMark, OffKeys));
                if (kept.Count > 0)
                {
                    var keys = new string[kept.Count];
                    var vals = new string[kept.Count];
                    for (int n = 0; n < kept.Count; n++)
                    {
                        // Each kept entry is split at its first '=', so "RoadGraph.Enable = 1"
                        // becomes the key "RoadGraph.Enable" and the value "1".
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
                // An off block may already be present from an earlier turn-off. Its note is read
                // first so that the user's first values are not replaced by the stock ones the
                // block wrote.
                string oldNote = null;
                if (File.Exists(path))
                    foreach (string line in File.ReadAllLines(path))
                        if (line.StartsWith(OffMark))
                        { oldNote = line; break; }
                var kept = Kept(oldNote);
                // These are merged with any earlier ones and skip duplicates, so turning the bots
                // off twice keeps one copy of each user line.
                foreach (string line in LocalConf.OwnLines(root, OffMark, OffKeys))
                    if (!kept.Contains(line)) kept.Add(line);
                string note = kept.Count > 0 ? Yours + string.Join("; ", kept.ToArray()) : "";
                List<string> later;
                changed += LocalConf.Write(root, OffMark, note, OffKeys, OffStock, out later);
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
        /// The rows follow Names (low, normal, high) and the columns follow Keys. For example,
        /// Values[2][1] is "500", the ActiveCap for high.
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
        /// The rows are the old sizes low, normal and high, and the columns follow OldKeys. Only
        /// exact matches and the first column (MaxBots) are used to pick a size.
        /// </summary>
        static readonly int[][] OldValues = new int[][] {
        new int[] { 120, 60, 60, 20, 300, 3500 },
            new int[] { 250, 150, 120, 32, 700, 6000 },
            new int[] { 450, 300, 250, 56, 1500, 9000 },
        };

        public const int Off = 3;
        public const string OffWord = "Off";
        const string Mark = "# Bots (";

        /// <summary>
        /// Off is 3, one past the last preset, so it needs its own name key.
        /// </summary>
        public static string NameKey(int p) { return p != Off ? Names[p] : "bots.off"; }

        public static bool IsOff(string v)
        {
            if (v == null) return false;
            string s = v.Trim().Trim('"').Trim().ToLowerInvariant();
            return s == "off" || s == "none" || s == "0" || s == "zero";
        }

        /// <summary>
        /// An unknown RAM size (0 or less) gives normal (1). Below 16 GB gives low, below 30 gives
        /// normal, and 30 or more gives high. For example, 24 gives 1.
        /// </summary>
        public static int Recommended(int ramGb) { return ramGb <= 0 ? 1 : ramGb < 16 ? 0 : ramGb < 30 ? 1 : 2; }

        static int SizeIndex(string v)
        {
            if (v == null) return -1;
            for (int p = 0; p < Names.Length; p++)
                if (string.Equals(v.Trim(), Lang.English(Names[p]), StringComparison.OrdinalIgnoreCase)) return p;
            return -1;
        }

        /// <summary>
        /// have holds SizeKey first and then the four Keys, in AllKeys order. A number that is not
        /// set comes from the stated size, or from normal when the size is not recognised. Spaces
        /// are removed, so "15 - 25" matches "15-25".
        /// </summary>
        static string[] InUse(string[] have)
        {
            int p = SizeIndex(have[0]);
            if (p < 0) p = 1;
            var r = new string[Keys.Length];
            for (int i = 0; i < Keys.Length; i++)
                r[i] = have[i + 1] != null ? have[i + 1].Replace(" ", "") : Values[p][i];
            return r;
        }

        /// <summary>
        /// This order (size, then the four numbers) is the layout that InUse, Current and Adopt
        /// expect in the values they read.
        /// </summary>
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
            // With nothing set, numbers stays all null, which Describe shows as "?".
            if (!any) return -2;
            numbers = InUse(have);
            if (IsOff(have[0])) return Off;
            // The size name alone does not decide the result. Low with ActiveCap changed to 200
            // matches no row and returns -1.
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
            // This shows ActiveCap, PerZone and InCity. Bots.Reserve at index 0 is left out.
            return Lang.T("bots.numbers", numbers[1] ?? "?", numbers[2] ?? "?", numbers[3] ?? "?");
        }

        public static int Write(string root, int p, out List<string> laterOff)
        {
            // Off writes only the size key as "Off" and passes the four number keys and every old
            // key in drop.
            if (p == Off)
            {
                var drop = new List<string>(Keys);
                drop.AddRange(OldKeys);
                return LocalConf.Write(root, Mark, Note(Off), new string[] { SizeKey }, new string[] { OffWord }, drop.ToArray(), OldMarks, out laterOff);
            }
            // A chosen size writes the four numbers and passes SizeKey with the old keys in old,
            // so a size is later known only from its numbers.
            var old = new string[OldKeys.Length + 1];
            old[0] = SizeKey;
            OldKeys.CopyTo(old, 1);
            return LocalConf.Write(root, Mark, Note(p), Keys, Values[p], old, OldMarks, out laterOff);
        }

        public static int MigrateOld(string root)
        {
            string path = BotChat.LocalConf(root);
            if (!File.Exists(path)) return -1;
            string[] lines = File.ReadAllLines(path);
            var oldVals = new int[OldKeys.Length];
            bool found = false;
            for (int n = 0; n < oldVals.Length; n++) oldVals[n] = -1;
            int sec = 0;
            foreach (string raw in lines)
            {
                string t = raw.Trim();
                // Only the lines before the second section header are read.
                if (t.StartsWith("["))
                {
                    if (++sec > 1)
                        break;
                    continue;
                }
                if (t.StartsWith("#")) continue;
                int eq = t.IndexOf('=');
                if (eq <= 0) continue;
                string key = t.Substring(0, eq).Trim();
                // A key that starts with "Bots." means the file already uses the new format, so
                // nothing is moved.
                if (key.StartsWith("Bots.", StringComparison.OrdinalIgnoreCase)) return -1;
                int k = Array.FindIndex(OldKeys, x => string.Equals(x, key, StringComparison.OrdinalIgnoreCase));
                if (k < 0) continue;
                found = true;
                int num;
                // A value that is not a whole number stays -1, which can never equal a preset row.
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
                // With no exact row, the pick falls to the row whose MaxBots is nearest, and
                // starts from normal. For MaxBots 400 the distances are 280, 150 and 50, so high
                // is picked. A tie such as 185 keeps normal, because only a strictly smaller
                // distance wins.
                match = 1;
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
            // Only a PC with 1 to 15 GB of RAM qualifies, and only when its config file exists and
            // sets neither the new keys nor any old key. In that case low is written and true is
            // returned.
            if (ramGb <= 0 || Recommended(ramGb) != 0) return false;
            if (!File.Exists(BotChat.LocalConf(root))) return false;
            string[] numbers; string later;
            if (Current(root, out numbers, out later) != -2) return false;
            string oldLater;
            foreach (string v in LocalConf.Read(root, OldKeys, out oldLater))
                if (v != null) return false;
            List<string> ignored;
            Write(root, 0, out ignored);
            return true;
        }

        /// <summary>
        /// Returns a localised label for a setting larger than low on a PC with under 16 GB of RAM,
        /// and returns null when the bots are off or the size is already low or Off. key gets a
        /// non-localised word, for example "own200" when the numbers are custom with ActiveCap 200.
        /// </summary>
        public static string TooMany(string root, int ramGb, out string key)
        {
            key = null;
            if (ramGb <= 0 || Recommended(ramGb) != 0) return null;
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
            // Custom numbers count as too many only when ActiveCap is numeric and above the low
            // preset's 120.
            if (!int.TryParse(numbers[1], out cap) || cap <= int.Parse(Values[0][1])) return null;
            key = "own" + cap;
            return Lang.T("bots.ownsize", cap);
        }

        public static List<string> Adopt(string root)
        {
            // The callback returns the note that matches the current values. It uses the same
            // matching as Current, and Note(-1) covers custom numbers.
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
            // The text continues the open parenthesis in Mark, so each variant starts with the
            // size label and ")".
            return p == Off
                ? "Off): no world bots; your own, dungeon and battleground bots still come; the launcher's Bots button changes this"
                : (p >= 0 ? Lang.English(Names[p]) : "your own numbers") + "): the launcher's Bots button changes these four";
        }
    }
}
