using System;
using System.IO;
using System.Text.RegularExpressions;

namespace TelroTia
{
    public static class DevOverrides
    {
        /// <summary>
        /// Returns the first line of config/name that is neither blank nor starting with #,
        /// trimmed. A missing or unreadable file, or one holding only blanks and # lines, gives
        /// null, so every caller falls back to its default.
        /// </summary>
        static string First(string root, string name)
        {
            try
            {
                string p = Path.Combine(Path.Combine(root, "config"), name);
                if (!File.Exists(p)) return null;
                foreach (var l in File.ReadAllLines(p))
                {
                    string t = l.Trim();
                    if (t.Length > 0 && !t.StartsWith("#")) return t;
                }
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>The server folder: the one named in config/server-dir.txt if it exists, otherwise server/.</summary>
        public static string ServerDir(string root)
        {
            string line = First(root, "server-dir.txt");
            if (line == null) return Path.Combine(root, "server");
            // A relative folder is taken from root, not from the working directory.
            string d = Path.IsPathRooted(line) ? line : Path.Combine(root, line);
            // A named folder that does not exist falls back to server/ instead of failing.
            return Directory.Exists(d) ? d : Path.Combine(root, "server");
        }

        /// <summary>The file the launcher writes its settings into: the name in config/local-conf-name.txt
        /// if it is a plain .conf name, otherwise zz-9-local.conf.</summary>
        public static string LocalName(string root)
        {
            string n = First(root, "local-conf-name.txt");
            // Only a bare file name ending in .conf is accepted, with no folder separators or
            // spaces. Anything else gives the default.
            return n != null && Regex.IsMatch(n, @"^[A-Za-z0-9._-]+\.conf$") ? n : "zz-9-local.conf";
        }

        /// <summary>The script named in config/restart-script.txt, if that file exists; null otherwise.</summary>
        public static string RestartScript(string root)
        {
            string p = First(root, "restart-script.txt");
            return p != null && File.Exists(p) ? p : null;
        }
    }
}
