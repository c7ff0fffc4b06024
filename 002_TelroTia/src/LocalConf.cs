using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace TelroTia
{
    /// <summary>The launcher's own settings, a few lines in a [worldserver] block of its local conf file.</summary>
    public static class LocalConf
    {
        /// <summary>
        /// Header matches [worldserver] in any case and with any spacing. AnyHeader matches any
        /// section line.
        /// </summary>
        static readonly Regex Header = new Regex(@"^\s*\[\s*worldserver\s*\]\s*$", RegexOptions.IgnoreCase);
        static readonly Regex AnyHeader = new Regex(@"^\s*\[.*\]\s*$");
        /// <summary>
        /// Captures key and value without the spaces around them: "  GameType = 1 " gives GameType
        /// and "1".
        /// </summary>
        static readonly Regex Setting = new Regex(@"^\s*([A-Za-z0-9_.]+)\s*=\s*(.*?)\s*$");

        /// <summary>worldserver.conf, then every .conf under the conf folder in name order.</summary>
        static List<string> ConfFiles(string root)
        {
            // Later entries in this list are taken to win: worldserver.conf first, then every
            // .conf under the conf folder, subfolders included, sorted case-insensitively by full
            // path. If the conf folder cannot be listed, only worldserver.conf is returned.
            var files = new List<string>();
            string ws = Path.Combine(DevOverrides.ServerDir(root), "worldserver.conf");
            if (File.Exists(ws)) files.Add(ws);
            try
            {
                var confs = new List<string>(Directory.GetFiles(BotChat.ConfDir(root), "*.conf", SearchOption.AllDirectories));
                confs.Sort(StringComparer.OrdinalIgnoreCase);
                files.AddRange(confs);
            }
            catch (Exception) { }
            return files;
        }

        static bool IsMine(string root, string f)
        {
            // Full paths are compared so that two spellings of the same file match. If a path
            // cannot be resolved, the raw strings are compared.
            try { return string.Equals(Path.GetFullPath(f), Path.GetFullPath(BotChat.LocalConf(root)), StringComparison.OrdinalIgnoreCase); }
            catch (Exception) { return string.Equals(f, BotChat.LocalConf(root), StringComparison.OrdinalIgnoreCase); }
        }

        /// <summary>Files read after the launcher's own local file that set one of these keys in their first section.</summary>
        public static List<string> Later(string root, string[] keys)
        {
            var hit = new List<string>();
            bool seen = false;
            foreach (var path in ConfFiles(root))
            {
                // Only files after the launcher's own count. If that file does not exist yet,
                // nothing is ever returned.
                if (IsMine(root, path)) seen = true;
                else if (seen)
                {
                    try
                    {
                        int sections = 0;
                        foreach (var raw in File.ReadAllLines(path))
                        {
                            // Only the lines before the first header and those in the first
                            // section are looked at; the second header ends the scan.
                            if (AnyHeader.IsMatch(raw)) { if (++sections > 1) break; continue; }
                            Match m = Setting.Match(raw);
                            // One matching key is enough, and each file is listed once.
                            if (m.Success && KeyIndex(keys, m.Groups[1].Value) >= 0) { hit.Add(path); break; }
                        }
                    }
                    catch (Exception) { }
                }
            }
            return hit;
        }

        /// <summary>When a file read after the local one sets these keys, writes the values currently in effect into the launcher's block and turns the later settings off. Returns the files that were turned off, so the caller can say it.</summary>
        public static List<string> Adopt(string root, string mark, Func<string[], string> note, string[] keys)
        {
            string later;
            string[] have = Read(root, keys, out later);
            var hit = new List<string>();
            // Nothing reads later, so nothing is written and the list stays empty.
            if (later == null) return hit;
            var keysHave = new List<string>();
            var valsHave = new List<string>();
            // Keys that no file sets are left out of the block. The note still receives the whole
            // array, nulls included.
            for (int i = 0; i < keys.Length; i++) if (have[i] != null) { keysHave.Add(keys[i]); valsHave.Add(have[i]); }
            Write(root, mark, note(have), keysHave.ToArray(), valsHave.ToArray(), out hit);
            return hit;
        }

        static int KeyIndex(string[] keys, string key)
        {
            for (int i = 0; i < keys.Length; i++)
                if (string.Equals(keys[i], key, StringComparison.OrdinalIgnoreCase)) return i;
            return -1;
        }

        /// <summary>Current values, the way the server reads these files: the last line for a key counts. later is the first file after the local one that sets a key. Quotes and spacing dropped; nulls where no file says anything.</summary>
        public static string[] Read(string root, string[] keys, out string later)
        {
            // Every match overwrites the value before it, in this file and across files, so the
            // last line in read order is the one returned.
            var v = new string[keys.Length];
            later = null;
            bool seen = false;
            foreach (var path in ConfFiles(root))
            {
                bool mine = IsMine(root, path);
                try
                {
                    int sections = 0;
                    foreach (var raw in File.ReadAllLines(path))
                    {
                        if (AnyHeader.IsMatch(raw)) { if (++sections > 1) break; continue; }
                        Match m = Setting.Match(raw);
                        if (!m.Success) continue;
                        int i = KeyIndex(keys, m.Groups[1].Value);
                        if (i < 0) continue;
                        // Strips quotes and spaces: "\"1\"" gives 1.
                        v[i] = m.Groups[2].Value.Trim('"', ' ');
                        // later keeps the first file after the launcher's own that sets any key.
                        if (seen && later == null) later = path;
                    }
                }
                catch (Exception) { }
                // seen is set only after the launcher's own file is read, so its lines never count
                // as later.
                if (mine) seen = true;
            }
            return v;
        }

        /// <summary>Changes the given keys where they already stand in the [worldserver] block, backed up to .bak; keys not found there are added through Write. Settings in files read later are turned off and listed in laterOff. Returns how many lines were tidied away.</summary>
        public static int SetInPlace(string root, string mark, string[] keys, string[] values, out List<string> laterOff)
        {
            string file = BotChat.LocalConf(root);
            var lines = File.Exists(file) ? new List<string>(File.ReadAllLines(file)) : new List<string>();

            // start is the first header, end the next header or the end of the file. In-place
            // editing happens only when the first section is [worldserver].
            int start = -1, end = lines.Count;
            for (int i = 0; i < lines.Count; i++)
            {
                if (AnyHeader.IsMatch(lines[i]))
                {
                    if (start < 0)
                    {
                        if (!Header.IsMatch(lines[i])) break;             // another section comes first; leave it alone
                        start = i;
                    }
                    else { end = i; break; }
                }
            }
            if (start < 0) return Write(root, mark, "", keys, values, out laterOff);   // no block of ours here; write it the way a fresh file is made

            // A key can be set more than once inside the block; the last line counts.
            var lastLine = new int[keys.Length];
            for (int i = 0; i < keys.Length; i++) lastLine[i] = -1;
            // Each match overwrites lastLine[k], so it ends up at the last line for key k.
            for (int i = start + 1; i < end; i++)
            {
                Match m = Setting.Match(lines[i]);
                int k = m.Success ? KeyIndex(keys, m.Groups[1].Value) : -1;
                if (k >= 0) lastLine[k] = i;
            }
            int tidied = 0;
            bool changed = false;
            var added = new List<string>();
            var addedValues = new List<string>();
            for (int i = start + 1; i < end; i++)
            {
                Match m = Setting.Match(lines[i]);
                int k = m.Success ? KeyIndex(keys, m.Groups[1].Value) : -1;
                if (k < 0) continue;
                if (lastLine[k] != i)
                {
                    lines[i] = "# " + lines[i].Trim() + "   (set again further down; the later line is used)";
                    tidied++;
                }
                else lines[i] = keys[k] + " = " + values[k];
                changed = true;
            }
            for (int i = 0; i < keys.Length; i++)
                if (lastLine[i] < 0) { added.Add(keys[i]); addedValues.Add(values[i]); }
            if (changed)
            {
                // The .bak is replaced on every write and holds the file as it was just before. A
                // failed copy does not stop the write.
                try { File.Copy(file, file + ".bak", true); } catch (Exception) { }
                // UTF-8 without a byte-order mark, CRLF line endings, and a final newline.
                File.WriteAllText(file, string.Join("\r\n", lines.ToArray()) + "\r\n", new UTF8Encoding(false));
            }
            // Runs even when nothing changed locally, since a later file can still override a
            // value already in place.
            laterOff = TurnOffLater(root, keys);
            if (added.Count > 0)
            {
                List<string> moreOff;
                tidied += Write(root, mark, "", added.ToArray(), addedValues.ToArray(), out moreOff);
                foreach (string f in moreOff) if (!laterOff.Contains(f)) laterOff.Add(f);
            }
            // Counts the duplicates commented out here plus those Write tidied.
            return tidied;
        }

        /// <summary>Comments out each key's setting in the files read after the launcher's own, backed up once to .bak; returns the names of the files changed, so the caller can say it.</summary>
        static List<string> TurnOffLater(string root, string[] keys)
        {
            string mine = Path.GetFileName(BotChat.LocalConf(root));
            var hit = new List<string>();
            foreach (string path in Later(root, keys))
            {
                // Once a file is picked, every line in it that sets a key is commented out, in any
                // section.
                string[] lines = File.ReadAllLines(path);
                bool changed = false;
                for (int i = 0; i < lines.Length; i++)
                {
                    Match m = Setting.Match(lines[i]);
                    if (m.Success && KeyIndex(keys, m.Groups[1].Value) >= 0)
                    {
                        lines[i] = "# " + lines[i].Trim() + "   (turned off by the launcher: " + mine + " holds this setting; choose in the launcher)";
                        changed = true;
                    }
                }
                if (changed)
                {
                    // The first backup is kept; a file already backed up is not backed up again.
                    try { if (!File.Exists(path + ".bak")) File.Copy(path, path + ".bak"); } catch (Exception) { }
                    File.WriteAllText(path, string.Join("\r\n", lines) + "\r\n", new UTF8Encoding(false));
                    // Only file names are returned, for display.
                    hit.Add(Path.GetFileName(path));
                }
            }
            return hit;
        }

        /// <summary>Removes our block entirely; returns what it said before, null if there was none.</summary>
        public static string RemoveBlock(string root, string mark, string[] keys)
        {
            string file = BotChat.LocalConf(root);
            if (!File.Exists(file)) return null;
            var lines = new List<string>(File.ReadAllLines(file));
            // The block starts at the first line beginning with the mark.
            int start = lines.FindIndex(delegate(string l) { return l.StartsWith(mark); });
            if (start < 0) return null;
            string was = lines[start];
            int end = start + 1;
            while (end < lines.Count)
            {
                Match m = Setting.Match(lines[end]);
                // The block runs over the lines that follow and set one of the keys. Any other
                // line ends it.
                if (!m.Success || KeyIndex(keys, m.Groups[1].Value) < 0) break;
                end++;
            }
            try { File.Copy(file, file + ".bak", true); } catch (Exception) { }
            lines.RemoveRange(start, end - start);
            File.WriteAllText(file, string.Join("\r\n", lines.ToArray()) + "\r\n", new UTF8Encoding(false));
            // Returns the mark line, note included.
            return was;
        }

        /// <summary>Settings that are ours but not in the block, as "Key = value"</summary>
        public static List<string> OwnLines(string root, string mark, string[] keys)
        {
            var own = new List<string>();
            string file = BotChat.LocalConf(root);
            if (!File.Exists(file)) return own;
            bool ours = false;
            int sections = 0;
            foreach (string raw in File.ReadAllLines(file))
            {
                // Only the first section is looked at. A header ends any block.
                if (AnyHeader.IsMatch(raw)) { if (++sections > 1) break; ours = false; continue; }
                if (raw.StartsWith(mark)) { ours = true; continue; }
                Match m = Setting.Match(raw);
                // Key lines directly under the mark belong to the block and are skipped.
                if (ours && m.Success && KeyIndex(keys, m.Groups[1].Value) >= 0) continue;
                if (ours && !m.Success) { ours = false; continue; }
                ours = false;
                // Example: the mark line, GameType = 1, a blank line, then GameType = 6 gives
                // "GameType = 6".
                if (m.Success && KeyIndex(keys, m.Groups[1].Value) >= 0)
                    own.Add(m.Groups[1].Value + " = " + m.Groups[2].Value);
            }
            return own;
        }

        public static int Write(string root, string mark, string note, string[] keys, string[] values)
        {
            List<string> laterOff;
            return Write(root, mark, note, keys, values, out laterOff);
        }

        /// <summary>Returns how many other settings this tidied away, and which files read later were turned off (the caller says it).</summary>
        public static int Write(string root, string mark, string note, string[] keys, string[] values, out List<string> laterOff)
        {
            { return Write(root, mark, note, keys, values, new string[0], new string[0], out laterOff); }
        }
        /// <summary>drop: keys removed anywhere in the file, for a setting this version has retired. oldMarks: lines this launcher wrote before its mark was renamed, removed wherever this version finds them.</summary>
        public static int Write(string root, string mark, string note, string[] keys, string[] values, string[] drop, string[] oldMarks, out List<string> laterOff)
        {
            string file = BotChat.LocalConf(root);
            // The conf folder may not exist yet on a fresh install.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            var lines = new List<string>();
            if (File.Exists(file))
            {
                lines.AddRange(File.ReadAllLines(file));
                try { File.Copy(file, file + ".bak", true); } catch (Exception) { }
            }

            // Our mark and keys are removed wherever they are, along with retired keys and old marks; the block goes back where our first line was, or else where the first removed line was.
            int tidied = 0;
            int startAt = -1, oldEnd = -1;
            int i = 0;
            while (i < lines.Count)
            {
                Match m = Setting.Match(lines[i]);
                bool ours = (m.Success && KeyIndex(keys, m.Groups[1].Value) >= 0) || lines[i].StartsWith(mark);
                bool dropped = m.Success && KeyIndex(drop, m.Groups[1].Value) >= 0;
                foreach (string o in oldMarks) if (lines[i].StartsWith(o)) dropped = true;
                if (!ours && !dropped) { i++; continue; }
                if (ours && startAt < 0) startAt = i;
                if (!ours && oldEnd < 0) oldEnd = i;
                // i is not advanced, because the next line moves into position i.
                lines.RemoveAt(i);
            }
            // With no line of ours found, the block goes where the first retired line was. With
            // neither, startAt stays -1 and the block goes right under the header.
            if (startAt < 0) startAt = oldEnd;

            // Only one [worldserver] header may stay; a second one stops the server at start-up.
            int header = -1;
            for (int h = 0; h < lines.Count; h++)
            {
                if (!Header.IsMatch(lines[h])) continue;
                if (header < 0) { header = h; continue; }
                lines[h] = "# " + lines[h].Trim() + "   (a second one stops the server; turned off by the launcher)";
                tidied++;
            }
            if (header < 0)
            {
                lines.Insert(0, "[worldserver]");
                // A file that was empty, or held only our lines, gets an explanatory first
                // comment.
                if (lines.Count == 1) lines.Add("# Your own settings. Anything here overrides the realm settings and survives updates.");
                header = 0;
                // The inserted header moves every later line down by one.
                if (startAt >= 0) startAt++;
            }
            // A position at or above the header would put the block outside the section.
            if (startAt <= header) startAt = -1;
            // Another header between ours and the old place means that place is not in our section.
            for (int h = header + 1; startAt >= 0 && h < startAt && h < lines.Count; h++)
                if (AnyHeader.IsMatch(lines[h])) startAt = -1;
            // A key set more than once in the section: the last line counts, so the earlier ones are commented out.
            {
                var last = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                // Our keys were removed above, so only other settings are checked here. Keys are
                // matched case-insensitively.
                for (int j = header + 1; j < lines.Count && !AnyHeader.IsMatch(lines[j]); j++)
                { Match m = Setting.Match(lines[j]); if (m.Success) last[m.Groups[1].Value] = j; }
                for (int j = header + 1; j < lines.Count && !AnyHeader.IsMatch(lines[j]); j++)
                { Match m = Setting.Match(lines[j]); if (m.Success && last[m.Groups[1].Value] != j) { lines[j] = "# " + lines[j].Trim() + "   (set again further down; the later line is used)"; tidied++; } }
            }
            var block = new List<string>();
            block.Add(mark + note);
            for (int k = 0; k < keys.Length; k++) block.Add(keys[k] + " = " + values[k]);
            lines.InsertRange(startAt >= 0 && startAt <= lines.Count ? startAt : header + 1, block);
            File.WriteAllText(file, string.Join("\r\n", lines.ToArray()) + "\r\n", new UTF8Encoding(false));

            // Files read later that set these keys, retired ones too, would win over this block, so they are turned off.
            var offKeys = new List<string>(keys);
            offKeys.AddRange(drop);
            // Runs after the write, because Later only looks past the launcher's file once that
            // file exists.
            laterOff = TurnOffLater(root, offKeys.ToArray());
            return tidied;
        }
    }
}
