using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace TelroTia
{
    // Reading and writing of the launcher's own settings file among the server's settings files.
    public static class LocalConf
    {
        // Every settings file the server is given, in the order it is read: the realm's own file
        // first, then the rest sorted by path.
        private static List<string> ConfFiles(string root)
        {
            List<string> files = new List<string>();
            // The realm's file comes from the server folder in use, so a second server folder set
            // in server-dir.txt changes which file is read first.
            string realm = Path.Combine(DevOverrides.ServerDir(root), "worldserver.conf");
            if (File.Exists(realm)) files.Add(realm);
            try
            {
                List<string> rest = new List<string>(
                    Directory.GetFiles(BotChat.ConfDir(root), "*.conf", SearchOption.AllDirectories));
                // Ordinal order ignoring case: "a.conf" comes before "B.conf", and
                // "zz-9-local.conf" sorts near the end.
                rest.Sort(StringComparer.OrdinalIgnoreCase);
                files.AddRange(rest);
            }
            catch { }
            return files;
        }

        private static bool IsMine(string root, string f)
        {
            // Full paths are compared so that the same file reached by a different spelling still
            // matches; if a path cannot be expanded, the raw strings are compared.
            try { return string.Equals(Path.GetFullPath(f), Path.GetFullPath(BotChat.LocalConf(root)), StringComparison.OrdinalIgnoreCase); }
            catch { return string.Equals(f, BotChat.LocalConf(root), StringComparison.OrdinalIgnoreCase); }
        }

        // The other files that are read AFTER the launcher's file and hold one of the given
        // settings in their first section: the last one read wins.
        public static List<string> Later(string root, string[] keys)
        {
            List<string> found = new List<string>();
            bool after = false;
            foreach (string f in ConfFiles(root))
            {
                // The launcher's own file is never listed; only files after it in the reading
                // order count.
                if (IsMine(root, f)) { after = true; continue; }
                if (!after) continue;
                try
                {
                    int headers = 0;
                    foreach (string line in File.ReadAllLines(f))
                    {
                        // Lines before the first header count as part of the first section.
                        if (AnyHeader.IsMatch(line))
                        {
                            if (++headers > 1) break;   // only the first section is looked at
                            continue;
                        }
                        Match m = Setting.Match(line);
                        // Only the first matching line is needed to list the file.
                        if (m.Success && KeyIndex(keys, m.Groups[1].Value) >= 0)
                        {
                            found.Add(f);
                            break;
                        }
                    }
                }
                catch { }
            }
            return found;
        }

        // Turn off, in every file that is read AFTER the launcher's own file, a setting the
        // launcher is writing, so the launcher's value is the one used. Returns the names of the
        // files changed.
        private static List<string> TurnOffLater(string root, string[] keys)
        {
            string ours = Path.GetFileName(BotChat.LocalConf(root));
            List<string> changed = new List<string>();
            foreach (string f in Later(root, keys))
            {
                string[] lines = File.ReadAllLines(f);
                bool done = false;
                for (int i = 0; i < lines.Length; i++)
                {
                    Match m = Setting.Match(lines[i]);
                    if (m.Success && KeyIndex(keys, m.Groups[1].Value) >= 0)
                    {
                        // Every matching line in the whole file is commented out, not only those
                        // in the first section.
                        lines[i] = "# " + lines[i].Trim()
                            + "   (turned off by the launcher: " + ours
                            + " holds this setting; choose in the launcher)";
                        done = true;
                    }
                }
                // A file whose matches were already comments is left untouched.
                if (!done) continue;
                // The first backup is kept and never overwritten, so it keeps the file as it was
                // before the launcher first changed it.
                try { if (!File.Exists(f + ".bak")) File.Copy(f, f + ".bak"); } catch { }
                File.WriteAllText(f, string.Join("\r\n", lines) + "\r\n", new UTF8Encoding(false));
                changed.Add(Path.GetFileName(f));
            }
            return changed;
        }

        // When a file read after the launcher's file holds one of these settings, take the values
        // that are in effect into the launcher's own file and turn the later copies off. Nothing
        // is written when no later file holds them; returns the names of the files changed.
        public static List<string> Adopt(string root, string mark, Func<string[], string> note, string[] keys)
        {
            string later;
            string[] have = Read(root, keys, out later);
            List<string> added = new List<string>();
            // later is null when no file after the launcher's file sets a key; then nothing is
            // written.
            if (later == null) return added;
            List<string> ks = new List<string>();
            List<string> vs = new List<string>();
            // Keys that no file sets are left out, so the launcher's file never gets an empty
            // value.
            for (int i = 0; i < keys.Length; i++) if (have[i] != null) { ks.Add(keys[i]); vs.Add(have[i]); }
            // The note sees all values, including nulls, in the order of keys.
            Write(root, mark, note(have), ks.ToArray(), vs.ToArray(), out added);
            return added;
        }

        // Position of a key in the keys array, ignoring upper and lower case, or -1 when it is
        // not one of them.
        private static int KeyIndex(string[] keys, string key)
        {
            for (int i = 0; i < keys.Length; i++)
                if (string.Equals(keys[i], key, StringComparison.OrdinalIgnoreCase)) return i;
            return -1;
        }

        // Read the values in effect; a key not found comes back null. Files are read in the
        // server's order and the last value read wins. `later` names the first file read after
        // the launcher's own file that sets one of the keys.
        public static string[] Read(string root, string[] keys, out string later)
        {
            string[] found = new string[keys.Length];
            later = null;
            bool after = false;
            foreach (string f in ConfFiles(root))
            {
                // mine is checked before reading, but after is set only once the whole file is
                // read, so the launcher's own lines never count as later.
                bool mine = IsMine(root, f);
            try
            {
                int headers = 0;
                foreach (string line in File.ReadAllLines(f))
                {
                    if (AnyHeader.IsMatch(line))
                    {
                        if (++headers > 1) break;
                        continue;
                    }
                    Match m = Setting.Match(line);
                    if (!m.Success) continue;
                    int k = KeyIndex(keys, m.Groups[1].Value);
                    if (k >= 0)
                    {
                        // Quotes and spaces are trimmed from both ends: "\"1\"" becomes 1.
                        found[k] = m.Groups[2].Value.Trim(new char[] {'"', ' '});
                        if (after && later == null) later = f;
                    }
                }
            }
            catch { }
            if (mine) after = true;
            }
            return found;
        }

        // Write the key = value lines, replacing any of the launcher's earlier settings.
        // `mark` starts the first line of the block so the launcher's own settings can be found
        // again later, followed by `note`. Only one [worldserver] section is kept in the file;
        // further ones are turned off. Returns the number of lines turned off.
        public static int Write(string root, string mark, string note, string[] keys, string[] values)
        {
            List<string> laterOff;
            return Write(root, mark, note, keys, values, out laterOff);
        }

        // As above, and also turns off these settings in files read after the launcher's file;
        // `laterOff` names those files.
        public static int Write(string root, string mark, string note, string[] keys, string[] values, out List<string> laterOff)
        {
            return Write(root, mark, note, keys, values, new string[0], new string[0], out laterOff);
        }

        // As above, and also removes the settings in `drop` and lines starting with one of
        // `oldMarks`.
        public static int Write(string root, string mark, string note, string[] keys, string[] values, string[] drop, string[] oldMarks, out List<string> laterOff)
        {
            string file = BotChat.LocalConf(root);
            // Creates the config folder on first use.
            Directory.CreateDirectory(Path.GetDirectoryName(file));

            List<string> lines = new List<string>();
            if (File.Exists(file))
            {
                lines.AddRange(File.ReadAllLines(file));
                // Unlike the later files' backup, this one is replaced on each write, keeping only
                // the previous version.
                try { File.Copy(file, file + ".bak", true); } catch { }
            }

            int fixedUp = 0;
            // Where our lines currently sit, so the new block goes back to the same place.
            int ours = -1, first = -1;
            int i = 0;
            while (i < lines.Count)
            {
                Match m = Setting.Match(lines[i]);
                bool ourKey = (m.Success && KeyIndex(keys, m.Groups[1].Value) >= 0)
                    || lines[i].StartsWith(mark);
                bool stale = m.Success && KeyIndex(drop, m.Groups[1].Value) >= 0;
                foreach (string old in oldMarks) if (lines[i].StartsWith(old)) stale = true;
                // Lines that do not belong to us and are not stale are kept; removed lines do not
                // advance i.
                if (!ourKey && !stale) { i++; continue; }
                // ours is the index in the list after earlier removals, so it is still right once
                // those lines are gone.
                if (ourKey && ours < 0) ours = i;
                if (!ourKey && first < 0) first = i;
                lines.RemoveAt(i);
            }
            // With none of our lines, the block goes where the first stale line was.
            if (ours < 0) ours = first;

            // One [worldserver] section per file: later copies are turned off, and one is created
            // if the file has none.
            int worldAt = -1;
            for (int w = 0; w < lines.Count; w++)
            {
                if (!Header.IsMatch(lines[w])) continue;
                if (worldAt < 0) worldAt = w;
                else { lines[w] = "# " + lines[w].Trim() + "   (a second one stops the server; turned off by the launcher)"; fixedUp++; }
            }
            if (worldAt < 0)
            {
                lines.Insert(0, "[worldserver]");
                if (lines.Count == 1) lines.Add("# Your own settings. Anything here overrides the realm settings and survives updates.");
                worldAt = 0;
                // The inserted header moves every later line down by one.
                if (ours >= 0) ours++;
            }
            // A block before or at the header would fall outside the section, so it goes just
            // after the header.
            if (ours <= worldAt) ours = -1;

            // Only the [worldserver] section is looked at from here: the next section header ends
            // it. The block goes back to its old place only when that is inside this section.
            for (int a = worldAt + 1; ours >= 0 && a < ours && a < lines.Count; a++)
                if (AnyHeader.IsMatch(lines[a])) ours = -1;
            Dictionary<string, int> seen = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            for (int a = worldAt + 1; a < lines.Count; a++)
            {
                if (AnyHeader.IsMatch(lines[a])) break;
                Match m = Setting.Match(lines[a]);
                // Keeps the last index of each key, the one the server uses.
                if (m.Success) seen[m.Groups[1].Value] = a;
            }
            for (int a = worldAt + 1; a < lines.Count; a++)
            {
                if (AnyHeader.IsMatch(lines[a])) break;
                Match m = Setting.Match(lines[a]);
                // Our keys were already removed, so only the user's own duplicates are turned off
                // here.
                if (!m.Success || seen[m.Groups[1].Value] == a) continue;
                lines[a] = "# " + lines[a].Trim() + "   (set again further down; the later line is used)";
                fixedUp++;
            }

            List<string> block = new List<string>();
            block.Add(mark + note);
            // keys and values are paired by index, so values must be at least as long as keys.
            for (int k = 0; k < keys.Length; k++) block.Add(keys[k] + " = " + values[k]);

            // ours can point one past the end when the block was last, which InsertRange accepts.
            lines.InsertRange(ours >= 0 && ours <= lines.Count ? ours : worldAt + 1, block);
            File.WriteAllText(file, string.Join("\r\n", lines.ToArray()) + "\r\n", new UTF8Encoding(false));
            List<string> all = new List<string>(keys);
            all.AddRange(drop);
            // Dropped settings are also turned off in later files, not only the ones written.
            laterOff = TurnOffLater(root, all.ToArray());
            return fixedUp;
        }

        private static readonly Regex Header = new Regex(@"^\s*\[\s*worldserver\s*\]\s*$", RegexOptions.IgnoreCase);
        private static readonly Regex AnyHeader = new Regex(@"^\s*\[.*\]\s*$");
        private static readonly Regex Setting = new Regex(@"^\s*([A-Za-z0-9_.]+)\s*=\s*(.*?)\s*$");
    }
}
