/*
 * Keeps the AI bots settings for a local model program and runs the bridge script that connects it
 * to the server. The choice is a small key=value file under config that Load and Save read and
 * write. Tiers starts from built-in model tiers and applies overrides from models.txt. WriteRealm
 * and RealmOn mirror the choice into the server's playerbots.conf through LocalConf. VramGb reads
 * graphics memory from the registry so Suggest can pick a tier. The bridge runs under the
 * launcher's own Python in ai-bots/python; Running, IsRunning and Stop recognise only that
 * executable by its path, while Other finds a copy started from any other Python through WMI.
 * Start reloads the saved choice, so Save has to come first for a change to reach a new bridge.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Management;
using System.Text.RegularExpressions;

namespace TelroTia
{
    // One selectable model: the smallest is `cpu`, the others are the three GPU sizes.
    public class AiTier
    {
        /// <summary>
        /// Key is one of TierKeys; Find and Suggest look tiers up by it.
        /// </summary>
        public string Key;
        public string Model;
        public double Gb;
        public int MinVram;     // the smallest video memory (VRAM, in gigabytes) it suggests itself for, 0 = any
        /// <summary>
        /// The recommended bot count; values from models.txt are clamped to 1..16.
        /// </summary>
        public int Workers;
        public AiTier(string key, string model, double gb, int minVram, int workers)
        {
            Key = key;
            Model = model;
            Gb = gb;
            MinVram = minVram;
            Workers = workers;
        }
    }

    // A bridge that is running but was not started from this launcher's own Python.
    public class AiOther
    {
        public int Pid;
        /// <summary>
        /// Model stays empty and Workers stays 0 when the command line has no --model or --workers.
        /// </summary>
        public string Model = "";
        public int Workers;
    }

    // What the AI BOTS tab holds: on/off, the size, the model, the bot count and whether swearing is allowed.
    public class AiChoice
    {
        public bool On;
        /// <summary>
        /// "low" remains when the file has no tier line or names a key outside TierKeys.
        /// </summary>
        public string Tier = "low";
        public string Model = "";
        /// <summary>
        /// Used when the file has no valid workers line; read values are clamped to 1..16.
        /// </summary>
        public int Workers = 2;
        public bool Swearing;
    }

    // The AI bots: a local program that lets the bots talk and act. Holds the AI BOTS tab's settings,
    // writes them into the server's config, suggests a size from the graphics card's memory and
    // starts or stops the bridge.
    public static class AiBots
    {
        private const string Mark = "# AI bots: ";  // the line in the server's own playerbots.conf, after the bot module's block

        /// <summary>
        /// The shipped bridge files live here, and Start also uses this folder as the bridge's
        /// working directory.
        /// </summary>
        public static string BridgeTools(string root) { return Path.Combine(Path.Combine(root, "repack"), "bot-bridge"); }
        public static string BridgeScript(string root) { return Path.Combine(BridgeTools(root), "bot_bridge_ollama.py"); }
        public static string ModelsFile(string root)  { return Path.Combine(BridgeTools(root), "models.txt"); }
        public static string Guide(string root)       { return Path.Combine(BridgeTools(root), "README.txt"); }

        // The server's folder for the bridge (next to the server), and the local program's own space.
        public static string BridgeDir(string root) { return Path.Combine(DevOverrides.ServerDir(root), "BotBridge"); }
        /// <summary>
        /// Holds the launcher's own Python and the bridge log; Start creates it before launching.
        /// </summary>
        public static string Home(string root)        { return Path.Combine(root, "ai-bots"); }
        public static string PythonExe(string root)   { return Path.Combine(Path.Combine(Home(root), "python"), "python.exe"); }
        public static string LogFile(string root)     { return Path.Combine(Home(root), "program.log"); }
        private static string ChoiceFile(string root) { return Path.Combine(Path.Combine(root, "config"), "ai-bots.txt"); }

        /// <summary>
        /// The only tier values Load accepts from the choice file.
        /// </summary>
        public static readonly string[] TierKeys = {"cpu", "low", "med", "high"};
        // the Python 3.12 release index and the embedded package's id
        public const  string PythonIndex = "https://www.python.org/ftp/python/3.12.10/windows-3.12.10.json";
        public const  string PythonId    = "pythonembed-3.12-64";

        /// <summary>
        /// Listed from smallest to largest MinVram; Suggest keeps the last tier that fits, so this
        /// order decides its pick, and models.txt can change the numbers but not the order.
        /// </summary>
        private static readonly AiTier[] Defaults =
        {
            new AiTier("cpu", "llama3.2:1b", 1.3, 0, 1),
            new AiTier("low", "lfm3:1.7b", 1.7, 4, 2),
            new AiTier("med", "llama3.1:8b", 4.9, 8, 2),
            new AiTier("high", "qwen2.5:14b", 9.0, 16, 4)
        };

        /// <summary>
        /// Positions matter: WriteRealm builds its values in this order and RealmOn reads indices 0
        /// and 4 by position.
        /// </summary>
        private static readonly string[] Keys =
        {
            "Playerbot.Bridge.Enable",
            "Playerbot.Bridge.Actions.Enable",
            "Playerbot.Bridge.Swearing",
            "Playerbot.ChatModel.Enable",
            "Playerbot.ChatModel.Model"
        };

        private static readonly string[] OldMarks = { "# Bot chat (set by the launcher's Bot chat button)" };

        // models, sizes and recommended bot counts, read from repack/bot-bridge/models.txt
        public static List<AiTier> Tiers(string root)
        {
            // Copies are made on every call, so changing a returned tier never alters Defaults.
            var tiers = new List<AiTier>();
            foreach (var d in Defaults)
            {
                tiers.Add(new AiTier(d.Key, d.Model, d.Gb, d.MinVram, d.Workers));
            }
            try
            {
                if (File.Exists(ModelsFile(root)))
                {
                    foreach (var line in File.ReadAllLines(ModelsFile(root)))
                    {
                        // Matches lines such as "med = example:8b | 5.2 | 8 | 3" with an optional
                        // trailing # comment; the model part cannot contain |, # or whitespace.
                        Match m = Regex.Match(line, @"^\s*(\w+)\s*=\s*([^|#\s]+)\s*\|\s*([\d.]+)\s*\|\s*(\d+)\s*\|\s*(\d+)\s*(#.*)?$");
                        if (!m.Success)
                        {
                            continue;
                        }
                        // Keys are lowercased before lookup; a key with no built-in tier, such as
                        // "ultra", is skipped, so the file cannot add tiers.
                        AiTier t = Find(tiers, m.Groups[1].Value.ToLowerInvariant());
                        if (t != null)
                        {
                            t.Model = m.Groups[2].Value;
                            // Invariant culture reads "4.9" the same way under decimal-comma
                            // locales. A value like "1.2.3" matches the pattern but throws here,
                            // and the catch then ends reading with earlier lines already applied.
                            t.Gb = double.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture);
                            t.MinVram = int.Parse(m.Groups[4].Value);
                            // For example, 40 becomes 16 and 0 becomes 1.
                            t.Workers = Math.Max(1, Math.Min(16, int.Parse(m.Groups[5].Value)));
                        }
                    }
                }
            }
            catch
            {
            }
            return tiers;
        }

        public static AiTier Find(List<AiTier> tiers, string key)
        {
            foreach (var t in tiers)
            {
                if (t.Key == key)
                {
                    return t;
                }
            }
            return null;
        }

        public static AiChoice Load(string root)
        {
            // A missing or unreadable file is caught below and leaves these defaults; when a key
            // appears twice, the later line wins.
            var c = new AiChoice();
            try
            {
                foreach (var line in File.ReadAllLines(ChoiceFile(root)))
                {
                    // Comment lines starting with # fail the \w+ at the start and are skipped.
                    Match m = Regex.Match(line, @"^\s*(\w+)\s*=\s*(.*?)\s*$");
                    if (!m.Success)
                    {
                        continue;
                    }
                    string k = m.Groups[1].Value.ToLowerInvariant();
                    string v = m.Groups[2].Value;
                    if (k == "on")
                    {
                        // Only exactly "1" turns it on; "true" reads as off.
                        c.On = v == "1";
                    }
                    else if (k == "tier" && Array.IndexOf(TierKeys, v) >= 0)
                    {
                        c.Tier = v;
                    }
                    else if (k == "model" && Regex.IsMatch(v, @"^[A-Za-z0-9._:/-]+$"))
                    {
                        // Reached only for values made of letters, digits and . _ : / -; anything
                        // else leaves the model as it was, which keeps spaces and quotes out of
                        // the bridge's command line and the conf line.
                        c.Model = v;
                    }
                    else if (k == "workers")
                    {
                        int w;
                        if (int.TryParse(v, out w))
                        {
                            // A non-numeric value is ignored, and numbers are clamped, so
                            // "workers=0" gives 1.
                            c.Workers = Math.Max(1, Math.Min(16, w));
                        }
                    }
                    else if (k == "swearing")
                    {
                        c.Swearing = v == "1";
                    }
                }
            }
            catch
            {
            }
            return c;
        }

        public static void Save(string root, AiChoice c)
        {
            // Creates the config folder first so the write does not fail on a fresh install.
            Directory.CreateDirectory(Path.GetDirectoryName(ChoiceFile(root)));
            string text =
                "# AI bots, set by the launcher's AI BOTS tab (change it there).\r\n" +
                "on=" + (c.On ? "1" : "0") + "\r\n" +
                "tier=" + c.Tier + "\r\n" +
                "model=" + c.Model + "\r\n" +
                "workers=" + c.Workers + "\r\n" +
                "swearing=" + (c.Swearing ? "1" : "0") + "\r\n";
            // The keys are written in the order Load reads them; with ASCII encoding, any
            // non-ASCII character in the model becomes '?', which Load's model check then rejects.
            File.WriteAllText(ChoiceFile(root), text, System.Text.Encoding.ASCII);
        }

        // the server's playerbots.conf: the bridge and chat model lines stand after the playerbot block,
        // and the note says where they are set
        public static List<string> WriteRealm(string root, AiChoice c)
        {
            // Values follow the order of Keys: bridge, actions, swearing, chat model switch,
            // quoted model name. When off, every switch is 0 but a model line is still written,
            // using BotChat.Better if none is saved.
            string[] values = c.On
                ? new string[] { "1", "1", c.Swearing ? "1" : "0", "1", "\"" + c.Model + "\"" }
                : new string[] { "0", "0", "0", "0", "\"" + (c.Model.Length > 0 ? c.Model : BotChat.Better) + "\"" };
            string note = c.On
                ? "on, " + c.Model + (c.Swearing ? ", swearing allowed" : "") + " (set by the launcher's AI BOTS tab; change it there)"
                : "off (set by the launcher's AI BOTS tab; change it there)";
            List<string> laterOff;
            // LocalConf.Write's laterOff list is handed back to the caller unchanged.
            LocalConf.Write(root, Mark, note, Keys, values, new string[0], OldMarks, out laterOff);
            return laterOff;
        }

        public static bool RealmOn(string root, out string model)
        {
            string later;
            // The values come back in the order of Keys: index 0 is the bridge switch and index 4
            // is the model.
            string[] values = LocalConf.Read(root, Keys, out later);
            model = values[4] ?? "";
            // "1" or "true" in any casing counts as on; a missing line (null) counts as off.
            return values[0] == "1" || (values[0] ?? "").ToLowerInvariant() == "true";
        }

        // whether the modules config that was in use before had the bot chat on (to leave a note)
        public static bool OldChatOn(string root, out string model)
        {
            bool on;
            BotChat.Read(root, out on, out model);
            return on;
        }

        // the graphics card's own memory from the registry's display adapter records, in binary
        // gigabytes rounded to the nearest: 6, 8, 10, 12, 16...
        public static int VramGb()
        {
            long best = 0;		// the biggest one found; a machine can have more than one card
            try
            {
                // The whole lookup is wrapped, so a missing key or denied access gives 0.
                using (Microsoft.Win32.RegistryKey adapters = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
                           @"SYSTEM\CurrentControlSet\Control\Class\{4d36e968-e325-11ce-bfc1-08002be10318}"))
                {
                    if (adapters != null)
                    {
                        foreach (string name in adapters.GetSubKeyNames())
                        {
                            // the card records are the 0000, 0001, ... folders; one that cannot be opened is passed over
                            if (!Regex.IsMatch(name, @"^\d{4}$"))
                            {
                                continue;
                            }
                            try
                            {
                                using (Microsoft.Win32.RegistryKey card = adapters.OpenSubKey(name))
                                {
                                    if (card == null)
                                    {
                                        continue;
                                    }
                                    // The 64-bit value is tried first because it can hold sizes
                                    // above 4 GB; it may be stored as a QWORD or as raw bytes.
                                    object v = card.GetValue("HardwareInformation.qwMemorySize");
                                    long bytes = 0;
                                    if (v is long)
                                    {
                                        bytes = (long) v;
                                    }
                                    else if (v is byte[] && ((byte[]) v).Length >= 8)
                                    {
                                        bytes = BitConverter.ToInt64((byte[]) v, 0);
                                    }
                                    // The 32-bit MemorySize is consulted only when the 64-bit
                                    // value gave nothing.
                                    if (bytes == 0)
                                    {
                                        object w = card.GetValue("HardwareInformation.MemorySize");
                                        if (w is int)
                                        {
                                            // A DWORD comes back as int; going through uint keeps
                                            // sizes above 2 GB positive, so 3 GB stored as
                                            // -1073741824 becomes 3221225472.
                                            bytes = (uint) (int) w;
                                        }
                                        else if (w is byte[] && ((byte[]) w).Length >= 4)
                                        {
                                            bytes = BitConverter.ToUInt32((byte[]) w, 0);
                                        }
                                    }
                                    if (bytes > best)
                                    {
                                        best = bytes;
                                    }
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            // For example, 8589934592 bytes gives 8 and 6442450944 gives 6; no card found gives 0,
            // which Suggest treats as unknown.
            return (int) Math.Round(best / 1073741824.0);
        }

        // the biggest model's size whose video memory (VRAM) is less than or equal to the card's,
        // cpu when the card is unknown or too small
        public static string Suggest(List<AiTier> tiers, int vramGb)
        {
            // With MinVram 4, 8 and 16, vramGb 10 passes low and then med and skips high, giving
            // "med"; vramGb 3 or 0 stays "cpu".
            string suggest = "cpu";
            if (vramGb > 0)
            {
                foreach (var t in tiers)
                {
                    if (t.Key != "cpu" && t.MinVram <= vramGb)
                    {
                        suggest = t.Key;
                    }
                }
            }
            return suggest;
        }

        private static string Quote(string s)
        {
            // A trailing backslash is dropped so it does not escape the closing quote when Windows
            // splits the command line.
            return "\"" + s.TrimEnd('\\') + "\"";
        }

        /// <summary>
        /// Builds: "script" "bridge dir" --model "m" --workers N [--no-swearing] --log "log". The
        /// script comes first because python.exe runs its first argument, and swearing being
        /// allowed simply omits the flag.
        /// </summary>
        public static string Arguments(string root, AiChoice c)
        {
            var parts = new List<string>();
            parts.Add(Quote(BridgeScript(root)));
            parts.Add(Quote(BridgeDir(root)));
            parts.Add("--model " + Quote(c.Model));
            parts.Add("--workers " + c.Workers);
            if (!c.Swearing)
            {
                parts.Add("--no-swearing");
            }
            parts.Add("--log " + Quote(LogFile(root)));
            return string.Join(" ", parts.ToArray());
        }

        // the bridge running out of the program's own folder (the others might be the server)
        public static List<Process> Running(string root)
        {
            var found = new List<Process>();
            // Full paths on both sides make the comparison independent of how root was written.
            string exe = Path.GetFullPath(PythonExe(root));
            foreach (var p in Process.GetProcessesByName("python"))
            {
                bool ours = false;
                try
                {
                    // MainModule throws for processes this one cannot inspect, and those count as
                    // not ours.
                    ours = string.Equals(Path.GetFullPath(p.MainModule.FileName), exe, StringComparison.OrdinalIgnoreCase);
                }
                catch
                {
                }
                if (ours)
                {
                    // The caller owns the returned processes and must dispose them; the others are
                    // disposed here.
                    found.Add(p);
                }
                else
                {
                    p.Dispose();
                }
            }
            return found;
        }

        public static bool IsRunning(string root)
        {
            // Only the count is needed, so every handle is released right away.
            var procs = Running(root);
            foreach (var p in procs)
            {
                p.Dispose();
            }
            return procs.Count > 0;
        }

        // a bridge that runs the bridge program (its name in the command line) but not from the
        // program's own Python; returns its process id, model and bot count, or null
        public static AiOther Other(string root)
        {
            // If the path cannot be built, ours stays empty and no Python is excluded below.
            string ours = "";
            try
            {
                ours = Path.GetFullPath(PythonExe(root));
            }
            catch
            {
            }
            try
            {
                // In WQL LIKE, [_] matches a literal underscore rather than any single character.
                using (var searcher = new ManagementObjectSearcher(
                           "SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process WHERE CommandLine LIKE '%bot[_]bridge[_]ollama%'"))
                using (ManagementObjectCollection found = searcher.Get())
                {
                    foreach (ManagementBaseObject p in found)
                    {
                        using (p)
                        {
                            string exe = p["ExecutablePath"] as string ?? "";
                            string cmd = p["CommandLine"] as string ?? "";
                            string prog = Path.GetFileName(exe).ToLowerInvariant();
                            // Only Python executables count, so an editor or shell with the script
                            // name in its command line is skipped.
                            if (!prog.StartsWith("python"))
                            {
                                continue;
                            }
                            // The launcher's own Python is left to Running; the path is compared
                            // as WMI reports it.
                            if (ours.Length > 0 && string.Equals(exe, ours, StringComparison.OrdinalIgnoreCase))
                            {
                                continue;
                            }
                            var o = new AiOther();
                            o.Pid = Convert.ToInt32(p["ProcessId"]);
                            // Accepts --model=x or --model x, with the model either quoted or
                            // bare.
                            Match m = Regex.Match(cmd, @"--model[= ]+(?:""([^""]+)""|(\S+))");
                            if (m.Success)
                            {
                                o.Model = m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value;
                            }
                            m = Regex.Match(cmd, @"--workers[= ]+(\d+)");
                            if (m.Success)
                            {
                                int.TryParse(m.Groups[1].Value, out o.Workers);
                            }
                            // Only the first match is returned, even if several are running.
                            return o;
                        }
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        // starts the bridge if the setting has it on (and there is a program and a model); returns whether it is running
        public static bool Start(string root)
        {
            // The choice is reloaded from disk, so only saved settings are used.
            AiChoice c = Load(root);
            if (!c.On || c.Model.Length == 0 ||
                !File.Exists(PythonExe(root)) || !File.Exists(BridgeScript(root)))
            {
                return false;
            }
            // A bridge already running from our Python is reported as running, not started twice.
            if (IsRunning(root))
            {
                return true;
            }
            Directory.CreateDirectory(Home(root));
            Directory.CreateDirectory(BridgeDir(root));
            var info = new ProcessStartInfo(PythonExe(root), Arguments(root, c));
            // CreateNoWindow only takes effect when UseShellExecute is false.
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            info.WindowStyle = ProcessWindowStyle.Hidden;
            info.WorkingDirectory = BridgeTools(root);
            // Disposing releases only the handle and the bridge keeps running; true is returned
            // without checking that it stayed up.
            using (Process.Start(info))
            {
            }
            return true;
        }

        // stops the bridge, if that is what this launcher started
        public static void Stop(string root)
        {
            // Only bridges running from our own Python are stopped; one found by Other is left
            // alone.
            foreach (var p in Running(root))
            {
                using (p)
                {
                    try
                    {
                        p.Kill();
                        // Waits up to 3000 ms; errors such as the process having already exited
                        // are ignored, and Stop returns without confirming an exit.
                        p.WaitForExit(3000);
                    }
                    catch
                    {
                    }
                }
            }
        }

        // whether the program's own Python is on the disk
        public static bool PythonReady(string root)
        {
            // Only checks that the file exists; Start checks the same file along with the script.
            return File.Exists(PythonExe(root));
        }
    }
}
