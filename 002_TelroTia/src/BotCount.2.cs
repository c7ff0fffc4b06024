using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.IO;
using System.Management;
using System.Security.Cryptography;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace TelroTia
{
    // How many bots walk around: a size name and four numbers in the local conf file.
    public static class BotCount
    {
        /// <summary>
        /// Holds the size's English name or the off word, so the file shows which size the four
        /// numbers were written as.
        /// </summary>
        public const string SizeKey = "Bots.Size";  // which size these numbers were written as, or "Off"
        /// <summary>
        /// Doubles as the fourth button's index, so Names has no entry for it and NameKey maps it
        /// separately.
        /// </summary>
        public const int Off = 3;  // the index after the three sizes: no world bots
        public const string OffWord = "Off";
        private const string Mark = "# Bots (";

        /// <summary>
        /// Order matters: the same position is used in Values, in the numbers from Current, and in
        /// Describe, which reads positions 1 to 3.
        /// </summary>
        public static readonly string[] Keys = { "Bots.Reserve", "Bots.ActiveCap", "Bots.PerZone", "Bots.InCity" };
        // Low / Normal / High.
        public static readonly string[][] Values =
        {
            new[] { "600", "120", "15-25", "50" },   // Low
            new[] { "1500", "250", "30-45", "80" },  // Normal
            new[] { "3000", "500", "50-70", "120" }, // High
        };
        /// <summary>
        /// Compared against the file through Lang.English, so the file matches the same size
        /// whatever language the launcher shows.
        /// </summary>
        public static readonly string[] Names = { "bots.low", "bots.normal", "bots.high" };
        public static string NameKey(int p) { return p == Off ? "bots.off" : Names[p]; }

        public static bool IsOff(string v)
        {
            if (v == null) return false;
            // Quotes and surrounding spaces are stripped first, so a value written as " \"Off\" "
            // still counts as off.
            string t = v.Trim().Trim('"').Trim().ToLowerInvariant();
            return t == "off" || t == "none" || t == "0" || t == "zero";
        }

        // The size recommended for a RAM size.
        public static int Recommended(int ramGb)
        {
            // A RAM size that could not be read gets Normal rather than Low.
            if (ramGb <= 0) return 1;  // unknown: Normal
            if (ramGb >= 30) return 2;  // 30 GB and up
            if (ramGb >= 16) return 1;  // 16 to 29 GB
            return 0;  // under 16 GB
        }

        // The index of the size name written under SizeKey; -1 where it names none.
        private static int SizeIndex(string v)
        {
            if (v == null) return -1;
            for (int i = 0; i < Names.Length; i++)
                if (string.Equals(v.Trim(), Lang.English(Names[i]), StringComparison.OrdinalIgnoreCase)) return i;
            return -1;
        }

        /// <summary>
        /// have is laid out as SizeKey first and then the four Keys, as AllKeys builds it. An
        /// unreadable size name falls back to Normal's numbers; spaces are removed, so "30 - 45"
        /// compares equal to "30-45".
        /// </summary>
        private static string[] InUse(string[] have)  // four positions; the written numbers win, the size's own fill the rest
        {
            int chosen = SizeIndex(have[0]);
            if (chosen < 0) chosen = 1;
            string[] n = new string[Keys.Length];
            for (int i = 0; i < Keys.Length; i++)
                n[i] = have[i + 1] != null ? have[i + 1].Replace(" ", "") : Values[chosen][i];
            return n;
        }

        private static string[] AllKeys()
        {
            string[] keys = new string[Keys.Length + 1];
            keys[0] = SizeKey;
            Keys.CopyTo(keys, 1);
            return keys;
        }

        // The size whose numbers are in the file; Off when switched off, -1 where nothing
        // matches, -2 where none of the keys is there
        public static int Current(string root, out string[] numbers, out string later)
        {
            // later is passed through from LocalConf.Read. The form shows it as a second file's
            // name in the warning colour.
            string[] have = LocalConf.Read(root, AllKeys(), out later);
            numbers = new string[Keys.Length];
            bool any = false;
            foreach (string h in have) if (h != null) any = true;
            // numbers stays an array of four nulls here, so Describe shows "?" for each.
            if (!any) return -2;  // nothing we write yet
            numbers = InUse(have);
            // Off wins even when the four numbers match a size, because an off file may still hold
            // numbers.
            if (IsOff(have[0])) return Off;
            for (int i = 0; i < Values.Length; i++)
            {
                bool match = true;
                for (int k = 0; k < Keys.Length && match; k++) match = numbers[k] == Values[i][k];
                if (match) return i;
            }
            // Numbers that were hand-edited, or that were filled in from a size the file does not
            // name, end up here.
            return -1;  // their own numbers
        }

        public static string Describe(string[] numbers)
        {
            return Lang.T("bots.numbers", numbers[1] ?? "?", numbers[2] ?? "?", numbers[3] ?? "?");
        }

        public static int Write(string root, int p, out List<string> laterOff)
        {
            // Off writes only the size key and clears both the new and the old keys. A size writes
            // its four numbers and clears only the old keys and any leftover size key.
            if (p == Off)
            {
                List<string> keys = new List<string>(Keys);
                keys.AddRange(OldKeys);
                return LocalConf.Write(root, Mark, Note(Off), new[] { SizeKey }, new[] { OffWord },
                    keys.ToArray(), OldMarks, out laterOff);
            }
            // SizeKey is cleared here even though a size is being written; the four numbers are
            // what is written in its place.
            string[] all = new string[OldKeys.Length + 1];
            all[0] = SizeKey;
            OldKeys.CopyTo(all, 1);
            return LocalConf.Write(root, Mark, Note(p), Keys, Values[p], all, OldMarks, out laterOff);
        }

        private static string Note(int p)
        {
            return p == Off
                ? "Off): no world bots; your own, dungeon and battleground bots still come; the launcher's Bots button changes this"
                : (p >= 0 ? Lang.English(Names[p]) : "your own numbers") + "): the launcher's Bots button changes these four";
        }

        // The keys and block mark older launchers wrote.
        public static readonly string[] OldKeys = { "Playerbot.World.MaxBots", "Playerbot.World.BotsPerPlayer", "Playerbot.World.CityBots",
            "Playerbot.World.ZoneBots", "Playerbot.World.PoolMax", "Playerbot.World.RssBudgetMb" };
        private static readonly string[] OldMarks = { "# Bot numbers: " };
        private static readonly int[][] OldValues =  // MaxBots / BotsPerPlayer / CityBots / ZoneBots / PoolMax / RssBudgetMb
        {
            new[] { 120, 60, 60, 20, 300, 3500 },
            new[] { 250, 150, 120, 32, 700, 6000 },
            new[] { 450, 300, 250, 56, 1500, 9000 },
        };

        // -1 when there is nothing to migrate; otherwise the size written in place of the old keys.
        public static int MigrateOld(string root)
        {
            // Only the first section is read. A second "[" header stops the scan, so keys in later
            // sections are never migrated.
            string file = BotChat.LocalConf(root);
            if (!File.Exists(file)) return -1;
            string[] lines = File.ReadAllLines(file);
            int[] v = new int[OldKeys.Length];
            bool any = false;
            for (int i = 0; i < v.Length; i++) v[i] = -1;
            int section = 0;
            foreach (string raw in lines)
            {
                string line = raw.Trim();
                if (line.StartsWith("[")) { if (++section > 1) break; continue; }
                if (line.StartsWith("#") || line.Length == 0) continue;
                int eq = line.IndexOf('=');
                if (eq <= 0) continue;
                string key = line.Substring(0, eq).Trim();
                // Any new-style key means migration has already happened, so the file is left as
                // it is.
                if (key.StartsWith("Bots.", StringComparison.OrdinalIgnoreCase)) return -1;
                int idx = Array.FindIndex(OldKeys, x => string.Equals(x, key, StringComparison.OrdinalIgnoreCase));
                if (idx < 0) continue;
                any = true;
                int n;
                // A key that is present but has no number still counts as present, but it keeps -1
                // and so cannot match a size exactly.
                if (int.TryParse(line.Substring(eq + 1).Trim().Trim('"'), out n)) v[idx] = n;
            }
            if (!any) return -1;
            int chosen = -1;
            for (int i = 0; i < OldValues.Length && chosen < 0; i++)
            {
                bool match = true;
                for (int k = 0; k < OldKeys.Length && match; k++) match = v[k] == OldValues[i][k];
                if (match) chosen = i;
            }
            if (chosen < 0)
            {
                // Only MaxBots decides the size. For example, 300 is 50 from Normal's 250 and 150
                // from High's 450, so it becomes Normal. A tie keeps the earlier size.
                chosen = 1;  // Normal, unless MaxBots is closer to another size
                if (v[0] >= 0)
                    for (int i = 0; i < OldValues.Length; i++)
                        if (Math.Abs(OldValues[i][0] - v[0]) < Math.Abs(OldValues[chosen][0] - v[0])) chosen = i;
            }
            List<string> later;
            // The number of keys tidied and laterOff are dropped; only the chosen size goes back
            // to the caller.
            Write(root, chosen, out later);
            return chosen;
        }

        // On a PC that is recommended Low, a file with none of the new or old keys gets Low.
        public static bool PickForPc(string root, int ramGb)
        {
            // This only ever writes Low, so on any other PC, or when the RAM size is unknown, it
            // does nothing.
            if (ramGb <= 0 || Recommended(ramGb) != 0) return false;  // not wanted
            if (!File.Exists(BotChat.LocalConf(root))) return false;
            string[] n; string later;
            if (Current(root, out n, out later) != -2) return false;  // a block exists
            // Old keys without a new block will be handled by MigrateOld, so they are not
            // overwritten with Low here.
            foreach (string h in LocalConf.Read(root, OldKeys, out later)) if (h != null) return false;  // a tuned install keeps its hand
            List<string> laterOff;
            Write(root, 0, out laterOff);
            return true;
        }

        // Non-null on a PC recommended Low when the file asks for more than Low; key tells
        // which setting it was.
        public static string TooMany(string root, int ramGb, out string key)
        {
            key = null;
            if (ramGb <= 0 || Recommended(ramGb) != 0) return null;
            string[] n; string later;
            int k = Current(root, out n, out later);
            // -1 falls through to the cap check below; -2 means the server's defaults are in use,
            // and those are reported as more than Low.
            if (k == 0 || k == Off) return null;  // Low, or world bots switched off
            if (k == 1 || k == 2) { key = Lang.English(Names[k]); return Lang.T(Names[k]); }
            if (k == -2) { key = "default"; return Lang.T("bots.default"); }
            int cap;
            // Own numbers count as too many only when ActiveCap exceeds Low's, which is 120. An
            // unreadable cap is let pass.
            if (!int.TryParse(n[1], out cap) || cap <= int.Parse(Values[0][1])) return null;
            key = "own" + cap;
            return Lang.T("bots.ownsize", cap);
        }

        // Marks the file's numbers with the size they match
        public static List<string> Adopt(string root)
        {
            // Reads the same keys as Current, so the note it writes agrees with what Current
            // reports.
            return LocalConf.Adopt(root, Mark, delegate(string[] have)
            {
                if (IsOff(have[0])) return Note(Off);
                string[] n = InUse(have);
                for (int i = 0; i < Values.Length; i++)
                {
                    bool match = true;
                    for (int k = 0; k < Keys.Length && match; k++) match = n[k] == Values[i][k];
                    if (match) return Note(i);
                }
                return Note(-1);
            }, AllKeys());
        }
    }
}
