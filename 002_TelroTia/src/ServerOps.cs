/*
 * Checks whether the world, login and MySQL server processes exist, finds and ends copies of the
 * auto-restart PowerShell watcher, and runs other PowerShell scripts from the repack folder. Run
 * starts one script on a background thread with no window, passes each output line to a callback,
 * then reports the exit code. The static current field is the only guard against overlap, and it
 * is cleared in a finally block so a failed start still frees it. StartAutoRestart is not tracked
 * by current, so it can run alongside a task.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Text;
using System.Threading;

namespace TelroTia
{
    // Server management scripts run as separate processes; one task at a time, its output
    // passed on line by line.
    public static class ServerOps
    {
        [System.Runtime.InteropServices.DllImport("kernel32.dll")] private static extern uint GetOEMCP();

        public static bool WorldRunning() { return Running("worldserver"); }
        public static bool LoginRunning() { return Running("bnetserver"); }
        public static bool MySqlRunning() { return Running("mysqld"); }

        /// <summary>
        /// Names are given without ".exe"; any error while listing processes counts as not running.
        /// </summary>
        private static bool Running(string name)
        {
            try { return Process.GetProcessesByName(name).Length > 0; }
            catch { return false; }
        }

        // Whether a copy of the auto-restart watcher script is running, so the screens can offer
        // to end it.
        public static bool AutoRestartRunning() { return AutoRestartIds().Count > 0; }

        /// <summary>
        /// Asks WMI for every powershell.exe process and keeps the IDs whose command line contains
        /// the watcher's file name, ignoring case. Null command lines are skipped, and any WMI
        /// failure gives an empty list instead of an exception.
        /// </summary>
        public static System.Collections.Generic.List<int> AutoRestartIds()
        {
            System.Collections.Generic.List<int> ids = new System.Collections.Generic.List<int>();
            try
            {
                using (ManagementObjectSearcher s = new ManagementObjectSearcher(
                    "SELECT ProcessId, CommandLine FROM Win32_Process WHERE Name = 'powershell.exe'"))
                foreach (ManagementObject p in s.Get())
                {
                    object line = p["CommandLine"];
                    if (line != null && Convert.ToString(line).IndexOf("AutoRestart-QuadeVel.ps1", StringComparison.OrdinalIgnoreCase) >= 0)
                        ids.Add(Convert.ToInt32(p["ProcessId"]));
                }
            }
            catch { }
            return ids;
        }

        public static void StopAutoRestart()
        {
            foreach (int id in AutoRestartIds())
            {
                // A process that has already exited or cannot be killed is skipped, so the
                // remaining IDs are still tried.
                try { using (Process p = Process.GetProcessById(id)) p.Kill(); }
                catch { }
            }
        }

        /// <summary>
        /// Proc stays null until the process has started, and stays null if starting throws.
        /// </summary>
        public class Task { public Process Proc; public string Name; public volatile bool Cancelled; }
        private static Task current;
        public static bool Busy { get { return current != null; } }

        public static bool Run(string repackDir, string name, string script, string args, Action<string> onLine, Action<int> onDone)
        {
            // When a task is already running nothing starts, and neither callback is ever called.
            if (Busy) return false;
            string file = Path.Combine(repackDir, script);
            Task t = new Task { Name = name };
            current = t;
            new Thread(delegate()
            {
                int code = -1;
                try
                {
                    // The script path is quoted so spaces survive, but args is appended as given,
                    // so callers must quote their own values.
                    using (Process p = Process.Start(new ProcessStartInfo("powershell.exe",
                        "-NoProfile -ExecutionPolicy Bypass -File \"" + file + "\"" + (string.IsNullOrEmpty(args) ? "" : " " + args))
                        { UseShellExecute = false, CreateNoWindow = true, RedirectStandardOutput = true,
                          RedirectStandardError = true, StandardOutputEncoding = ConsoleEncoding(),
                          StandardErrorEncoding = ConsoleEncoding(), WorkingDirectory = repackDir }))
                    {
                        t.Proc = p;
                        // Both streams feed the same onLine, so stdout and stderr lines can
                        // interleave, and the callbacks run on worker threads rather than the
                        // caller's.
                        p.OutputDataReceived += delegate(object s, DataReceivedEventArgs e) {
                            if (e.Data != null && onLine != null) onLine(e.Data); };
                        p.ErrorDataReceived += delegate(object s, DataReceivedEventArgs e) {
                            if (e.Data != null && onLine != null) onLine(e.Data); };
                        p.BeginOutputReadLine();
                        p.BeginErrorReadLine();
                        // Once asynchronous reading has begun, this overload also waits for the
                        // redirected streams to end, so every line is delivered before onDone.
                        p.WaitForExit();
                        code = p.ExitCode;
                    }
                }
                catch (Exception e)
                {
                    // A start failure, such as powershell.exe not being found, is reported as a
                    // line and then exit code -1.
                    if (onLine != null) onLine(e.Message);
                    code = -1;
                }
                finally
                {
                    // Cleared before onDone so that onDone can start the next task.
                    current = null;
                    if (onDone != null) onDone(code);
                }
            }) { IsBackground = true }.Start();
            return true;
        }

        // powershell.exe writes its output in the console's code page, so decode it in that code
        // page rather than as UTF-8.
        private static Encoding ConsoleEncoding()
        {
            // Falls back to UTF-8 when no Encoding exists for the returned code page number.
            try { return Encoding.GetEncoding((int)GetOEMCP()); }
            catch { return Encoding.UTF8; }
        }

        // Starts the auto-restart watcher in its own minimized window.
        public static void StartAutoRestart(string repackDir)
        {
            Process.Start(new ProcessStartInfo("powershell.exe",
                "-NoProfile -ExecutionPolicy Bypass -File \"" + Path.Combine(repackDir, "AutoRestart-QuadeVel.ps1") + "\"")
                { UseShellExecute = true, WindowStyle = ProcessWindowStyle.Minimized, WorkingDirectory = repackDir });
        }
    }
}
