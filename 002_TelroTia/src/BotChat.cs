/*
 * Finds the Ollama executable, records whether the launcher manages it, starts and kills its
 * processes, and talks to its HTTP API on the loopback port. A caller can locate the executable
 * with ExePath, launch "serve" through StartServe, poll WaitAnswering until /api/version replies,
 * then list installed models with Models and check them with Has. TakeOver writes the marker file
 * that Managed reads back. Read scans the worldserver config files in a fixed order, so a later
 * setting overrides an earlier one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Microsoft.Win32;

namespace TelroTia
{
    /// Bot chat: finds, starts and stops the local Ollama server that the bots talk through.
    public static partial class BotChat
    {
        /// <summary>
        /// Base address for every request built by Local; requests go to this loopback port only.
        /// </summary>
        public const string Api = "http://127.0.0.1:11434";
        public const string SetupUrl = "https://ollama.com/download/OllamaSetup.exe";
        /// <summary>
        /// Default model that Read reports when no config line names one.
        /// </summary>
        public const string Better = "llama3.2:3b";
        public const string Small = "llama3.2:1b";

        // ---------------------------------------------------------------- find ollama

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool GlobalMemoryStatusEx([In, Out] MemStatus m);

        /// <summary>
        /// A class rather than a struct, so the [In, Out] parameter passes it by reference; the
        /// sequential field order has to match the native layout, and Total is read as physical
        /// memory in bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        class MemStatus
        {
            /// <summary>
            /// The native call expects the structure's size here before it fills anything in.
            /// </summary>
            public uint Length = (uint)Marshal.SizeOf(typeof(MemStatus));
            public uint Load;
            public ulong Total, Avail, PageTotal, PageAvail, VirtualTotal, VirtualAvail, ExtVirtual;
        }

        /// Look where Ollama puts itself: its per-user install dir, Program Files,
        /// every registered uninstall location, then PATH.
        public static string ExePath()
        {
            // List order is search order: the first root that holds ollama.exe wins, so install
            // folders take priority over PATH.
            List<string> roots = new List<string>();
            roots.Add(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs\\Ollama"));
            roots.Add(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Ollama"));
            // An exception while reading one hive is swallowed, so the other hive and the later
            // roots are still searched.
            foreach (RegistryKey hive in new[] {Registry.CurrentUser, Registry.LocalMachine})
            {
                try
                {
                    using (RegistryKey list = hive.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall"))
                    {
                        if (list == null) continue;
                        foreach (string app in list.GetSubKeyNames())
                        {
                            using (RegistryKey key = list.OpenSubKey(app))
                            {
                                string name = key == null ? null : key.GetValue("DisplayName") as string;
                                string where = key == null ? null : key.GetValue("InstallLocation") as string;
                                // An uninstall entry is used only when its DisplayName starts with
                                // "Ollama", in any case, and it has an InstallLocation.
                                if (name != null && where != null && name.StartsWith("Ollama", StringComparison.OrdinalIgnoreCase))
                                    roots.Add(where);
                            }
                        }
                    }
                }
                catch (Exception) { }
            }
            string path = Environment.GetEnvironmentVariable("PATH");
            // Splitting on ';' can produce empty entries, which then point to the working
            // directory.
            if (path != null) roots.AddRange(path.Split(';'));
            foreach (string root in roots)
            {
                try
                {
                    // PATH entries can be wrapped in quotes. A root with invalid path characters
                    // makes Combine throw, and that root is skipped.
                    string exe = System.IO.Path.Combine(root.Trim().Trim('"'), "ollama.exe");
                    if (System.IO.File.Exists(exe)) return exe;
                }
                catch (Exception) { }
            }
            // Null when nothing was found; StartServe then returns without starting anything.
            return null;
        }

        // ---------------------------------------------------------------- ownership

        /// Marker file recording that the launcher manages Ollama.
        public static string ManagedFile(string root) { return System.IO.Path.Combine(System.IO.Path.Combine(root, "config"), "bot-chat.txt"); }

        /// <summary>
        /// True if any line reads managed=1, with optional spaces around the '='. A missing or
        /// unreadable marker file counts as not managed.
        /// </summary>
        public static bool Managed(string root)
        {
            try
            {
                foreach (string line in System.IO.File.ReadAllLines(ManagedFile(root)))
                    if (Regex.IsMatch(line, @"^\s*managed\s*=\s*1")) return true;
            }
            catch (Exception) { }
            return false;
        }

        /// Take over an existing Ollama: write the marker and remove its shortcuts from the
        /// user's Startup folder so the server, not the login, decides when it runs.
        public static void TakeOver(string root)
        {
            // The config folder may not exist yet. WriteAllText replaces any earlier marker.
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(ManagedFile(root)));
            System.IO.File.WriteAllText(ManagedFile(root),
                "# Ollama was installed by the launcher's Bot chat button: it runs only while the server runs.\r\n" +
                "managed=1\r\n", Encoding.ASCII);
            try
            {
                // The marker is already written, so a failure while deleting shortcuts still
                // leaves Ollama marked as managed.
                foreach (string link in System.IO.Directory.GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.Startup), "Ollama*.lnk"))
                    System.IO.File.Delete(link);
            }
            catch (Exception) { }
        }

        // ---------------------------------------------------------------- control

        /// Stops the tray app and the model runners along with the server.
        public static void StopOllama()
        {
            // Every process with each name is killed; a failure on one process does not stop the
            // others.
            foreach (string name in new[] {"ollama app", "ollama", "ollama_llama_server"})
            {
                try
                {
                    // Process names are given without ".exe", as GetProcessesByName expects.
                    foreach (Process p in Process.GetProcessesByName(name))
                        using (p) { try { p.Kill(); } catch (Exception) { } }
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// The same timeout covers getting the response and reading or writing the body stream.
        /// With Proxy set to null, a system proxy cannot intercept the loopback call.
        /// </summary>
        public static HttpWebRequest Local(string path, string method, int timeoutMs)
        {
            HttpWebRequest rq = (HttpWebRequest)WebRequest.Create(Api + path);
            rq.Method = method;
            rq.Timeout = timeoutMs;
            rq.ReadWriteTimeout = timeoutMs;
            rq.Proxy = null;
            return rq;
        }

        /// <summary>
        /// Call this before GetResponse. ContentLength counts UTF-8 bytes, not characters, so
        /// multi-byte text still matches its header.
        /// </summary>
        public static void SendJson(HttpWebRequest rq, string json)
        {
            byte[] body = Encoding.UTF8.GetBytes(json);
            rq.ContentType = "application/json";
            rq.ContentLength = body.Length;
            using (Stream s = rq.GetRequestStream()) s.Write(body, 0, body.Length);
        }

        /// <summary>
        /// Returns a JSON string literal, quotes and escapes included, that can be pasted into a
        /// hand-built JSON body.
        /// </summary>
        public static string Quote(string s) { return new JavaScriptSerializer().Serialize(s); }

        /// <summary>
        /// Gives up after 1.5 s. A refused connection, a timeout or an error status all yield false
        /// instead of throwing.
        /// </summary>
        public static bool Answering()
        {
            try
            {
                using (HttpWebResponse r = (HttpWebResponse)Local("/api/version", "GET", 1500).GetResponse())
                    return r.StatusCode == HttpStatusCode.OK;
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// Expects {"models":[{"name":...},...]}; entries without a name are skipped. Unlike
        /// Answering, a failed request throws to the caller.
        /// </summary>
        public static List<string> Models()
        {
            List<string> names = new List<string>();
            using (HttpWebResponse r = (HttpWebResponse)Local("/api/tags", "GET", 5000).GetResponse())
            using (StreamReader reader = new StreamReader(r.GetResponseStream(), Encoding.UTF8))
            {
                Dictionary<string, object> tags = new JavaScriptSerializer().DeserializeObject(reader.ReadToEnd()) as Dictionary<string, object>;
                object list;
                if (tags != null && tags.TryGetValue("models", out list) && list is System.Collections.IEnumerable)
                    foreach (object o in (System.Collections.IEnumerable)list)
                    {
                        Dictionary<string, object> m = o as Dictionary<string, object>;
                        object name;
                        if (m != null && m.TryGetValue("name", out name) && name != null) names.Add(Convert.ToString(name));
                    }
            }
            return names;
        }

        /// <summary>
        /// Exact match ignoring case, so "llama3.2" does not match "llama3.2:3b".
        /// </summary>
        public static bool Has(List<string> models, string model)
        {
            foreach (string m in models) if (String.Equals(m, model, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        /// <summary>
        /// Returns right away without waiting for the server; use WaitAnswering to know when it is
        /// up.
        /// </summary>
        public static void StartServe(int parallel)
        {
            string exe = ExePath();
            if (exe == null) return;
            ProcessStartInfo psi = new ProcessStartInfo(exe, "serve");
            // Must be false for EnvironmentVariables and CreateNoWindow to take effect. The child
            // starts from a copy of this process's environment.
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;
            psi.WindowStyle = ProcessWindowStyle.Hidden;
            psi.WorkingDirectory = System.IO.Path.GetDirectoryName(exe);
            // For example, parallel 2 sets OLLAMA_NUM_PARALLEL=2. Zero or a negative value leaves
            // the server's own default.
            if (parallel > 0) psi.EnvironmentVariables["OLLAMA_NUM_PARALLEL"] = parallel.ToString();
            // Keep the model loaded between replies.
            psi.EnvironmentVariables["OLLAMA_KEEP_ALIVE"] = "30m";
            Process.Start(psi);
        }

        /// <summary>
        /// Checks for cancellation and then probes about once a second. Each probe can take up to
        /// 1.5 s, so the total wait can run past the given number of seconds.
        /// </summary>
        public static bool WaitAnswering(int seconds, Func<bool> cancelled)
        {
            DateTime until = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < until)
            {
                if (cancelled()) return false;
                if (Answering()) return true;
                System.Threading.Thread.Sleep(1000);
            }
            // A last probe after the deadline means even seconds = 0 checks once.
            return Answering();
        }

        /// <summary>
        /// Rounds total memory to the nearest gigabyte, for example 17070727168 bytes / 1073741824
        /// = 15.9, which gives 16. If the Windows call is unavailable it falls back to
        /// /proc/meminfo, where 16303480 kB / 1048576 = 15.5, which also gives 16. Returns 0 if
        /// both fail.
        /// </summary>
        public static int RamGb()
        {
            try
            {
                MemStatus m = new MemStatus();
                if (GlobalMemoryStatusEx(m)) return (int)Math.Round(m.Total / 1073741824.0);
            }
            catch (Exception) { }
            try
            {
                foreach (string line in File.ReadAllLines("/proc/meminfo"))
                {
                    Match m = Regex.Match(line, @"^MemTotal:\s+(\d+)\s+kB");
                    if (m.Success) return (int)Math.Round(long.Parse(m.Groups[1].Value) / 1048576.0);
                }
            }
            catch (Exception) { }
            return 0;
        }

        // ---------------------------------------------------------------- config files

        public static string ConfDir(string root) { return System.IO.Path.Combine(DevOverrides.ServerDir(root), "worldserver.conf.d"); }
        public static string LocalConf(string root) { return System.IO.Path.Combine(ConfDir(root), DevOverrides.LocalName(root)); }

        /// <summary>
        /// The main worldserver.conf comes first, then every *.conf under the .d folder, searched
        /// recursively and sorted by full path ignoring case. A missing folder leaves only the main
        /// file.
        /// </summary>
        static List<string> ConfFiles(string root)
        {
            List<string> files = new List<string>();
            string main = System.IO.Path.Combine(DevOverrides.ServerDir(root), "worldserver.conf");
            if (File.Exists(main)) files.Add(main);
            try
            {
                List<string> extra = new List<string>(Directory.GetFiles(ConfDir(root), "*.conf", SearchOption.AllDirectories));
                extra.Sort(StringComparer.OrdinalIgnoreCase);
                files.AddRange(extra);
            }
            catch (Exception) { }
            return files;
        }

        /// <summary>
        /// The value can be quoted and must be made of word characters.
        /// </summary>
        static readonly Regex EnableLine = new Regex(@"^\s*Playerbot\.ChatModel\.Enable\s*=\s*""?(\w+)""?", RegexOptions.IgnoreCase);
        /// <summary>
        /// The value ends at a quote, '#' or whitespace, so 'Playerbot.ChatModel.Model =
        /// "llama3.2:1b" # small' yields llama3.2:1b.
        /// </summary>
        static readonly Regex ModelLine = new Regex(@"^\s*Playerbot\.ChatModel\.Model\s*=\s*""?([^""#\s]+)""?", RegexOptions.IgnoreCase);

        /// <summary>
        /// Starts as off with Better. Every matching line overwrites the result, so the last match
        /// in the last file wins. Unreadable files are skipped.
        /// </summary>
        public static void Read(string root, out bool on, out string model)
        {
            on = false;
            model = Better;
            foreach (string f in ConfFiles(root))
            {
                try
                {
                    foreach (string line in File.ReadAllLines(f))
                    {
                        Match m = EnableLine.Match(line);
                        // "1" or "true" in any case turns it on; any other word, such as "0" or
                        // "yes", turns it off again.
                        if (m.Success) on = m.Groups[1].Value == "1" || m.Groups[1].Value.ToLowerInvariant() == "true";
                        m = ModelLine.Match(line);
                        if (m.Success) model = m.Groups[1].Value;
                    }
                }
                catch (Exception) { }
            }
        }
    }
}
