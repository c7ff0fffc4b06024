/*
 * Starts, watches and stops one local server process. It counts as running when the process this
 * object started is alive, or when anything answers on its port on 127.0.0.1. It counts as busy
 * from Start until the port answers or the time limit passes, and for the whole of Stop. Stop
 * types an optional save command first, then uses an admin program or the console shutdown
 * command, and it kills only a process this object started itself. Settings are read through the
 * delegates on every call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;

namespace ForeverLauncher
{
    /// <summary>
    /// 一个本机服务器进程（MySQL / bnetserver / worldserver）：启动、探测、优雅关闭。
    /// exe、参数、端口、关库程序都是 Func，每次用到时才读，所以改了配置不用重建。
    /// </summary>
    public sealed class ServerProgram
    {
        /// <summary>没有 adminExe 时，在控制台里敲的关服命令（之后再关掉控制台输入）</summary>
        private const string ShutdownCommand = ".server shutdown 0";

        private readonly Func<string> exe, args, adminExe, adminArgs;
        private readonly Func<int> port;
        private readonly int seconds;
        private Process proc;                         // 本启动器启动的进程（控制台输入保持打开）
        private DateTime readyBy = DateTime.MinValue; // 启动后等端口应答的期限；MinValue = 不在启动中
        /// <summary>
        /// volatile so a read from another thread sees the latest value.
        /// </summary>
        private volatile bool stopping;

        public readonly string Name;
        /// <summary>停止前先敲进控制台的命令（如 worldserver 的 .save all），空 = 不敲</summary>
        public string SaveBeforeStop { get; set; }
        /// <summary>敲完 SaveBeforeStop 后等待的秒数</summary>
        public int SaveWaitSeconds { get; set; }

        /// <param name="seconds">启动时等端口应答、停止时等进程退出的最长秒数</param>
        public ServerProgram(string name, Func<string> exe, Func<string> args, int seconds, Func<int> port,
            Func<string> adminExe = null, Func<string> adminArgs = null)
        {
            Name = name;
            this.exe = exe;
            this.args = args;
            this.seconds = seconds;
            this.port = port;
            this.adminExe = adminExe;
            this.adminArgs = adminArgs;
        }

        /// <summary>exe 路径能解析出一个存在的文件</summary>
        public bool Configured
        {
            // exe() is read again on every check, and an empty or missing path means not
            // configured.
            get { string e = exe(); return !string.IsNullOrEmpty(e) && File.Exists(e); }
        }

        /// <summary>自己启动的进程还活着，或本机已有程序在它的端口上应答</summary>
        public bool IsRunning
        {
            get { return Alive || Answers(); }
        }

        /// <summary>启动后到端口应答之前，以及停止过程中</summary>
        public bool IsBusy
        {
            get
            {
                if (stopping) return true;
                if (readyBy == DateTime.MinValue) return false;
                // The start window ends once the process has died, the deadline has passed or the
                // port answers. With seconds 30 and a port that answers after 8 s, busy ends at 8
                // s. This getter clears readyBy itself.
                if (!Alive || DateTime.Now > readyBy || Answers()) readyBy = DateTime.MinValue;
                return readyBy != DateTime.MinValue;
            }
        }

        private bool Alive
        {
            // proc is read once so both checks see the same process.
            get { var p = proc; return p != null && !p.HasExited; }
        }

        /// <summary>在 exe 所在目录启动，保留控制台输入。exe 不存在时抛出异常（一键启动会记下原因）</summary>
        public void Start()
        {
            string path = exe();
            if (!Configured) throw new FileNotFoundException(L.Get("srv.noexe", path));
            // UseShellExecute must be false for input redirection. The open input is what lets
            // Stop type commands into the console later.
            proc = Process.Start(new ProcessStartInfo(path, args() ?? "")
            {
                WorkingDirectory = Path.GetDirectoryName(Path.GetFullPath(path)),
                UseShellExecute = false,
                RedirectStandardInput = true
            });
            // Busy lasts from now until IsBusy sees the port answer or this deadline pass.
            readyBy = DateTime.Now.AddSeconds(seconds);
        }

        /// <summary>
        /// 优雅关闭：先敲 SaveBeforeStop 并等待，再用关库程序（有 adminExe 时）或控制台关服命令，
        /// 等 seconds 秒，仍未退出才结束进程。返回每步的文字结果。
        /// </summary>
        public IEnumerable<string> Stop()
        {
            var log = new List<string>();
            // Set first so IsBusy reports busy throughout, and any start window still open is
            // cleared.
            stopping = true;
            readyBy = DateTime.MinValue;
            // The finally clears stopping even when a console write throws, so busy does not
            // stick.
            try
            {
                // Only a process started here that is still running can take console commands.
                Process p = Alive ? proc : null;
                if (p != null && !string.IsNullOrEmpty(SaveBeforeStop))
                {
                    p.StandardInput.WriteLine(SaveBeforeStop);
                    p.StandardInput.Flush();
                    log.Add(L.Get("srv.save", Name, SaveBeforeStop, SaveWaitSeconds));
                    // A timed pause that also ends early if the server exits.
                    p.WaitForExit(SaveWaitSeconds * 1000);
                }
                string admin = adminExe == null ? "" : adminExe();
                // An admin program wins even over a process started here, and it also works on one
                // started elsewhere.
                if (!string.IsNullOrEmpty(admin)) log.Add(RunAdmin(admin));
                else if (p == null)
                {
                    // 别人启动的、又没有关库程序：无从优雅关闭
                    log.Add(L.Get("srv.notmine", Name));
                    return log;
                }
                else if (!p.HasExited)
                {
                    p.StandardInput.WriteLine(ShutdownCommand);
                    p.StandardInput.Close();
                    log.Add(L.Get("srv.console", Name, ShutdownCommand));
                }
                DateTime until = DateTime.Now.AddSeconds(seconds);
                // A process started here is waited on directly. Otherwise the port is polled every
                // 250 ms until it stops answering or seconds pass.
                if (p != null) p.WaitForExit(seconds * 1000);
                else while (Answers() && DateTime.Now < until) System.Threading.Thread.Sleep(250);
                // Only a process started here is killed. One started elsewhere that keeps
                // answering gets no final line.
                if (p != null && !p.HasExited)
                {
                    p.Kill();
                    p.WaitForExit(5000);
                    log.Add(L.Get("srv.killed", Name, seconds));
                }
                else if (!IsRunning) log.Add(L.Get("srv.stopped", Name));
            }
            finally { stopping = false; }
            return log;
        }

        /// <summary>运行关库程序（如 mysqladmin … shutdown），最多等 seconds 秒</summary>
        private string RunAdmin(string admin)
        {
            try
            {
                using (var a = Process.Start(new ProcessStartInfo(admin, adminArgs == null ? "" : adminArgs())
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardError = true
                }))
                {
                    // An admin program that runs past seconds is killed and reported as failed
                    // along with its error output. Only exit code 0 counts as success.
                    if (!a.WaitForExit(seconds * 1000)) a.Kill();
                    else if (a.ExitCode == 0) return L.Get("srv.admin", Name, Path.GetFileName(admin));
                    return L.Get("srv.admin.failed", Name, Path.GetFileName(admin), a.StandardError.ReadToEnd().Trim());
                }
            }
            catch (Exception ex) { return L.Get("srv.admin.failed", Name, Path.GetFileName(admin), ex.Message); }
        }

        /// <summary>本机端口是否有程序应答</summary>
        private bool Answers()
        {
            int p = port();
            // Ports out of range, including 0, count as not answering.
            if (p <= 0 || p > 65535) return false;
            try
            {
                using (var c = new TcpClient())
                {
                    var ar = c.BeginConnect("127.0.0.1", p, null, null);
                    // A half-second limit. A refused or slow connect counts as not answering.
                    if (!ar.AsyncWaitHandle.WaitOne(500)) return false;
                    c.EndConnect(ar);
                    return true;
                }
            }
            catch { return false; }
        }
    }
}
