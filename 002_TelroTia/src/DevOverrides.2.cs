using System;
using System.IO;
using System.Text.RegularExpressions;

namespace TelroTia
{
    // Settings a developer can keep OUTSIDE the program. Each one is a small text file in the
    // repack's config folder; without it the launcher uses its defaults.
    public static class DevOverrides
    {
        // The first real line of one of those files, or null when there is nothing to use.
        private static string First(string root, string name)
        {
            try
            {
                // The folder is always root\config, whichever server folder is in use.
                string file = Path.Combine(Path.Combine(root, "config"), name);
                if (!File.Exists(file)) return null;
                foreach (string line in File.ReadAllLines(file))
                {
                    string t = line.Trim();
                    // Blank lines and lines starting with # are skipped, so a file holding only
                    // comments counts as no setting.
                    if (t.Length > 0 && !t.StartsWith("#")) return t;
                }
            }
            catch { }
            return null;
        }

        // A second server folder, for testing a newer build beside the one in use. The value may
        // be a folder name inside the root folder or a full path. Ignored when it does not point
        // at a folder that exists.
        public static string ServerDir(string root)
        {
            string text = First(root, "server-dir.txt");
            if (text == null) return Path.Combine(root, "server");
            string dir = Path.IsPathRooted(text) ? text : Path.Combine(root, text);
            return Directory.Exists(dir) ? dir : Path.Combine(root, "server");
        }

        // The name of the launcher's own settings file. A name that could point outside its
        // folder is refused and the default name is used.
        public static string LocalName(string root)
        {
            string name = First(root, "local-conf-name.txt");
            // Only a bare file name ending in .conf passes; slashes, backslashes and colons are
            // not in the allowed set.
            return name != null && Regex.IsMatch(name, @"^[A-Za-z0-9._-]+\.conf$")
                ? name : "zz-9-local.conf";
        }

        // A restart script of your own, or null when none is set or the file does not exist.
        public static string RestartScript(string root)
        {
            string file = First(root, "restart-script.txt");
            // A relative path is checked against the current directory, not the root folder.
            return file != null && File.Exists(file) ? file : null;
        }

    }
}
