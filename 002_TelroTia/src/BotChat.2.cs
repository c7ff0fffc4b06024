using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Win32;
using System.Web.Script.Serialization;

namespace TelroTia
{
    // The bots' chat model, apart from the window code: finding, starting and stopping the local
    // Ollama service, asking it which models it has, and reading and writing the chat setting in the
    // server's configuration. Everything here is pure logic and system calls: no form, no window.
    //
    // The setting is "Playerbot.ChatModel.Enable = 1" and "Playerbot.ChatModel.Model = ..." in
    // worldserver.conf.d, which worldserver reads in order with the last setting winning; the
    // launcher only ever writes its own file there.
    public static class BotChat
    {
        public const string Api = "http://127.0.0.1:11434";
        public const string SetupUrl = "https://ollama.com/download/OllamaSetup.exe";
        public const string LicenseUrl = "https://www.llama.com/llama3_2/license/";

        public const string Better = "llama3.2:3b"; // the better model
        public const string Small = "llama3.2:1b";  // the small one, for a machine that would not cope with the bigger

        public static string ExePath()
        {
            // Ollama's own installer puts it in %LOCALAPPDATA%\Programs\Ollama or Program Files, and
            // on PATH; its uninstall entry carries the directory too. Checked in that order, the first
            // that exists.
            var dirs = new List<string>();
            dirs.Add(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs\\Ollama"));
            dirs.Add(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Ollama"));
            // A hive without an uninstall key, or one that cannot be read, is skipped, and the
            // search goes on with the next hive; an error partway through keeps whatever was
            // already found.
            foreach (RegistryKey hive in new RegistryKey[] { Registry.CurrentUser, Registry.LocalMachine }) try
            {
                using (var uninstall = hive.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall"))
                {
                    if (uninstall == null) continue;
                    foreach (string id in uninstall.GetSubKeyNames())
                    {
                        using (var app = uninstall.OpenSubKey(id))
                        {
                            string name = app == null ? null : app.GetValue("DisplayName") as string;
                            string where = app == null ? null : app.GetValue("InstallLocation") as string;
                            if (name != null && where != null && name.StartsWith("Ollama", StringComparison.OrdinalIgnoreCase))
                                dirs.Add(where);
                        }
                    }
                }
            }
            catch (Exception) { }
            {
                string path = Environment.GetEnvironmentVariable("PATH");
                if (path != null) dirs.AddRange(path.Split(';'));
            }
            foreach (string dir in dirs) try
            {
                // PATH entries may be quoted or padded with spaces. An empty or malformed entry
                // throws in Path.Combine and is skipped, not fatal.
                string exe = Path.Combine(dir.Trim().Trim('"'), "ollama.exe");
                if (File.Exists(exe)) return exe;
            }
            catch (Exception) { }
            return null;
        }

        // A marker file of the launcher's own: Ollama was installed by it and runs with the server.
        public static string ManagedFile(string root) { return Path.Combine(Path.Combine(root, "config"), "bot-chat.txt"); }

        public static bool Managed(string root)
        {
            try
            {
                foreach (string line in File.ReadAllLines(ManagedFile(root)))
                    if (Regex.IsMatch(line, @"^\s*managed\s*=\s*1")) return true;
            }
            catch (Exception) { }
            return false;
        }

        public static void TakeOver(string root)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ManagedFile(root)));
            File.WriteAllText(ManagedFile(root),
                "# Ollama was installed by the launcher's Bot chat button: it runs only while the server runs.\r\n" +
                "managed=1\r\n", Encoding.ASCII);
            // Ollama's startup shortcuts go, so it no longer starts with Windows.
            try
            {
                foreach (string shortcut in Directory.GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.Startup), "Ollama*.lnk"))
                    File.Delete(shortcut);
            }
            catch (Exception) { }
        }

        // The tray app, the service and the model runner, whichever are running.
        public static void StopOllama()
        {
            // The tray app goes first, so it cannot restart the service once that has been killed.
            // A process that exits or is refused access stops the rest of that name's list, but
            // not the other names.
            foreach (string name in new string[] { "ollama app", "ollama", "ollama_llama_server" }) try
            {
                foreach (Process process in Process.GetProcessesByName(name))
                    using (process) process.Kill();
            }
            catch (Exception) { }
        }

        // One call against the local service, past any proxy Windows has configured.
        public static HttpWebRequest Local(string path, string method, int timeoutMs)
        {
            var request = (HttpWebRequest)WebRequest.Create(Api + path);
            request.Method = method;
            request.Timeout = timeoutMs;
            request.ReadWriteTimeout = timeoutMs;
            // Leaving Proxy null stops a system proxy from catching or refusing loopback calls.
            request.Proxy = null;
            return request;
        }

        public static void SendJson(HttpWebRequest rq, string json)
        {
            byte[] body = Encoding.UTF8.GetBytes(json);
            rq.ContentType = "application/json";
            // ContentLength has to be set before GetRequestStream, and it counts the UTF-8 bytes,
            // not the characters.
            rq.ContentLength = body.Length;
            using (var stream = rq.GetRequestStream()) stream.Write(body, 0, body.Length);
        }

        // A string as a quoted JSON literal.
        public static string Quote(string s)
        {
            return new JavaScriptSerializer().Serialize(s);
        }

        // Whether the local service answers.
        public static bool Answering()
        {
            try
            {
                var request = Local("/api/version", "GET", 1500);
                using (var response = (HttpWebResponse)request.GetResponse()) return response.StatusCode == HttpStatusCode.OK;
            }
            catch (Exception) { return false; }
        }

        // Models the service already has (the tags a pull names, e.g. "llama3.2:1b").
        public static List<string> Models()
        {
            var models = new List<string>();
            // A failed request or an error status throws to the caller, unlike Answering. A body
            // that is not the expected shape gives an empty list.
            var request = Local("/api/tags", "GET", 5000);
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                var json = new JavaScriptSerializer().DeserializeObject(reader.ReadToEnd())
                    as System.Collections.Generic.Dictionary<string, object>;
                object found;
                if (json != null && json.TryGetValue("models", out found) && found is System.Collections.IEnumerable)
                    foreach (object entry in (System.Collections.IEnumerable)found)
                    {
                        var model = entry as System.Collections.Generic.Dictionary<string, object>;
                        object name;
                        if (model != null && model.TryGetValue("name", out name) && name != null) models.Add(Convert.ToString(name));
                    }
            }
            return models;
        }

        public static bool Has(List<string> models, string model)
        {
            foreach (string name in models)
                if (string.Equals(name, model, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        // The service alone: "ollama serve", without the tray app, hidden.
        public static void StartServe()
        {
            string exe = ExePath();
            if (exe == null) return;
            // UseShellExecute has to be false for CreateNoWindow to apply.
            Process.Start(new ProcessStartInfo(exe, "serve") { UseShellExecute = false, CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden, WorkingDirectory = Path.GetDirectoryName(exe) });
        }

        public static bool WaitAnswering(int seconds, Func<bool> cancelled)
        {
            DateTime until = DateTime.Now.AddSeconds(seconds);
            // Cancellation is checked before each try, so it takes effect within about a second
            // plus the 1.5 s timeout. After the deadline there is one last check, so a service
            // that has just come up still counts.
            while (DateTime.Now < until) { if (cancelled()) return false; if (Answering()) return true; Thread.Sleep(1000); }
            return Answering();
        }

        // Working memory in whole gigabytes; 0 when it cannot be told.
        public static int RamGb()
        {
            try
            {
                var status = new MemStatus();
                // Total is in bytes; for example 17,179,869,184 bytes is 16 GB. Rounding means
                // 15.6 GB reports as 16.
                if (GlobalMemoryStatusEx(status)) return (int)Math.Round(status.Total / (1024.0 * 1024.0 * 1024.0));
            }
            catch (Exception) { }
            try
            {
                // This is the fallback when the Windows call is missing or fails, for example
                // under a compatibility layer. MemTotal is in kB, so 16,384,000 kB divided by
                // 1,048,576 is about 15.6 and reports as 16.
                foreach (string line in File.ReadAllLines("/proc/meminfo"))
                {
                    var m = Regex.Match(line, @"^MemTotal:\s+(\d+)\s+kB");
                    if (m.Success) return (int)Math.Round(long.Parse(m.Groups[1].Value) / (1024.0 * 1024.0));
                }
            }
            catch (Exception) { }
            return 0;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool GlobalMemoryStatusEx([In, Out] MemStatus m);
        [StructLayout(LayoutKind.Sequential)] class MemStatus
        {
            /// <summary>
            /// Length must hold the structure's own size before the call, or GlobalMemoryStatusEx
            /// rejects it.
            /// </summary>
            public uint Length = (uint)Marshal.SizeOf(typeof(MemStatus));
            public uint Load; public ulong Total, Avail, PageTotal, PageAvail, VirtualTotal, VirtualAvail, ExtVirtual;
        }

        // worldserver.conf, then the conf.d files in name order -- the order worldserver reads them.
        public static string ConfDir(string root) { return Path.Combine(DevOverrides.ServerDir(root), "worldserver.conf.d"); }
        public static string LocalConf(string root) { return Path.Combine(ConfDir(root), DevOverrides.LocalName(root)); }

        static List<string> ConfFiles(string root)
        {
            var files = new List<string>();
            string main = Path.Combine(DevOverrides.ServerDir(root), "worldserver.conf");
            if (File.Exists(main)) files.Add(main);
            try
            {
                var found = new List<string>(Directory.GetFiles(ConfDir(root), "*.conf", SearchOption.AllDirectories));
                // The order is ordinal and ignores case, so for example "10-x.conf" sorts before
                // "9-x.conf".
                found.Sort(StringComparer.OrdinalIgnoreCase);
                files.AddRange(found);
            }
            catch (Exception) { }
            return files;
        }

        static readonly Regex EnableLine = new Regex(@"^\s*Playerbot\.ChatModel\.Enable\s*=\s*""?(\w+)""?", RegexOptions.IgnoreCase);
        static readonly Regex ModelLine = new Regex(@"^\s*Playerbot\.ChatModel\.Model\s*=\s*""?([^""#\s]+)""?", RegexOptions.IgnoreCase);

        // Each file's last say wins, and files are read in order -- so the effective setting is what
        // worldserver ends up with.
        public static void Read(string root, out bool on, out string model)
        {
            on = false;
            // These are the values used when no file sets them: chat off, larger model.
            model = Better;
            Match m;
            foreach (string file in ConfFiles(root)) try
            {
                foreach (string line in File.ReadAllLines(file))
                {
                    // Only "1" or "true" in any case turns chat on; any other word, such as "0",
                    // "false" or "yes", turns it off. A later match in the same file or a later
                    // file overrides it, so the last setting worldserver reads decides.
                    if ((m = EnableLine.Match(line)).Success) on = m.Groups[1].Value == "1" || m.Groups[1].Value.ToLowerInvariant() == "true";
                    if ((m = ModelLine.Match(line)).Success) model = m.Groups[1].Value;
                }
            }
            catch (Exception) { }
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
