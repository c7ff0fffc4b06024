using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace TelroTia
{
    // The setting is "Playerbot.ChatModel.Enable = 1" and "Playerbot.ChatModel.Model = ..." in
    // worldserver.conf.d, which worldserver reads in order with the last setting winning; the
    // launcher only ever writes its own file there.
    public static partial class BotChat
    {
        public const string LicenseUrl = "https://www.llama.com/llama3_2/license/";

        // The service alone: "ollama serve", without the tray app, hidden.
        public static void StartServe()
        {
            string exe = ExePath();
            if (exe == null) return;
            // UseShellExecute has to be false for CreateNoWindow to apply.
            Process.Start(new ProcessStartInfo(exe, "serve") { UseShellExecute = false, CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden, WorkingDirectory = Path.GetDirectoryName(exe) });
        }

        // A conf file read after ours that also sets the chat switch, and so would win over it;
        // null if there is none.
        public static string LaterFile(string root)
        {
            string ours = LocalConf(root);
            bool afterOurs = false;
            foreach (string file in ConfFiles(root))
            {
                if (string.Equals(file, ours, StringComparison.OrdinalIgnoreCase)) { afterOurs = true; continue; }
                // Files that sort before ours are skipped; files with the same name but from a
                // subdirectory, which sort after ours, are kept. Once ours has been passed, every
                // file is checked, whatever its name.
                if (!afterOurs && string.Compare(file, ours, StringComparison.OrdinalIgnoreCase) < 0) continue;
                try
                {
                    foreach (string line in File.ReadAllLines(file))
                        if (EnableLine.IsMatch(line)) return file;
                }
                catch (Exception) { }
            }
            return null;
        }

        // Into the launcher's own file in conf.d (given a "[worldserver]" header if it lacks one),
        // replacing whatever settings it already says.
        public static void Write(string root, bool on, string model)
        {
            string file = LocalConf(root);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            var lines = new List<string>();
            if (File.Exists(file)) lines.AddRange(File.ReadAllLines(file));
            string enable = "Playerbot.ChatModel.Enable = " + (on ? "1" : "0");
            // The model is written in quotes as it is, so a quote in it would break the line.
            string modelLine = "Playerbot.ChatModel.Model = \"" + model + "\"";
            bool foundEnable = false, foundModel = false;
            for (int i = 0; i < lines.Count; i++)
            {
                // A line may match both patterns only in theory, since their keys differ; "else"
                // keeps one rewrite per line. Every matching line is rewritten, so duplicates all
                // end up with the same value.
                if (EnableLine.IsMatch(lines[i])) { lines[i] = enable; foundEnable = true; }
                else if (ModelLine.IsMatch(lines[i])) { lines[i] = modelLine; foundModel = true; }
            }
            int header = -1;
            for (int i = 0; i < lines.Count && header < 0; i++)
                if (Regex.IsMatch(lines[i], @"^\s*\[worldserver\]\s*$", RegexOptions.IgnoreCase)) header = i;
            // A file with no header gets one at the top, so lines that were already there come to
            // sit under it. A file that was empty or new also gets a note, so it is never just a
            // bare header.
            if (header < 0) { lines.Insert(0, "[worldserver]"); if (lines.Count == 1) lines.Add("# Your own settings. Anything here overrides the realm settings and survives updates."); header = 0; }
            var missing = new List<string>();
            if (!foundEnable || !foundModel) missing.Add("# Bot chat (set by the launcher's Bot chat button)");
            if (!foundEnable) missing.Add(enable);
            if (!foundModel) missing.Add(modelLine);
            // The header is never counted here: this is more than one only when the comment plus
            // at least one setting are missing. When both settings were already present, nothing
            // is added. The lines go straight under the first "[worldserver]" header, so the
            // settings stay inside that section.
            if (missing.Count > 1) lines.InsertRange(header + 1, missing);
            // The file is UTF-8 without a byte-order mark, since a BOM in front of the header
            // could keep it from matching.
            File.WriteAllText(file, string.Join("\r\n", lines.ToArray()) + "\r\n", new UTF8Encoding(false));
        }
    }
}
