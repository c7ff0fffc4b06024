/*
 * Builds one process wrapper for MySQL, one for bnetserver and one per effective realm, then runs
 * batch start and stop over them. Paths, arguments and ports are supplied as lambdas over the
 * LocalConfig passed to the constructor, so they are read at use time, while the set of
 * worldserver wrappers is fixed at construction. StartAll goes MySQL, bnetserver, then the enabled
 * worlds; StopAll stops worlds in reverse, then bnetserver and MySQL. The batchBusy flag makes an
 * overlapping batch call return a wait message instead of running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ForeverLauncher
{
    /// <summary>
    /// 本机的 MySQL / bnetserver / worldserver 三个进程，外加批量启停（固定顺序 M→B→W / 一键停）
    /// </summary>
    public sealed class LocalServer
    {
        /// <summary>
        /// Replacing Config changes which realms EnabledWorlds reads, but the wrappers' lambdas
        /// keep reading the object given to the constructor.
        /// </summary>
        public LocalConfig Config;

        public readonly ServerProgram Mysql;
        public readonly ServerProgram Bnet;
        public readonly List<ServerProgram> Worlds = new List<ServerProgram>();
        public readonly ServerProgram World;

        public IEnumerable<ServerProgram> All
        {
            // 稳定顺序，多次循环快照用
            get { return new[] { Mysql, Bnet }.Concat(Worlds).ToArray(); }
        }

        /// <summary>启用的 worldserver（按 Config.Realms 过滤，下标对应）</summary>
        private IEnumerable<ServerProgram> EnabledWorlds
        {
            get
            {
                var realms = Config.EffectiveRealms();
                var list = new List<ServerProgram>();
                // Pairs wrappers with realms by index and stops at the shorter list, so the
                // pairing is correct only while the realm list matches the one the constructor
                // used.
                for (int i = 0; i < Worlds.Count && i < realms.Count; i++)
                    if (realms[i].Enabled) list.Add(Worlds[i]);
                return list;
            }
        }

        public LocalServer(LocalConfig c)
        {
            Config = c;
            // Arguments are MysqlArgs when set, else a defaults-file option for MysqlDir's my.ini
            // with --console, else empty.
            Mysql = new ServerProgram("MySQL",
                () => c.MysqlDaemonExe,
                () => !string.IsNullOrEmpty(c.MysqlArgs) ? c.MysqlArgs
                      : (c.MysqlDefaultsFile != "" ? "--defaults-file=\"" + c.MysqlDefaultsFile + "\" --console" : c.MysqlArgs),
                60, () => c.MysqlPort,
                () => c.MysqlAdminPath, () => LocalConfigStore.MysqlAdminArgs(c));
            Bnet = new ServerProgram("bnetserver",
                () => c.BnetExe,
                () => "",
                20, () => c.BnetPort);

            // 每个 realm 一个 worldserver（进程名相同）
            Worlds.Clear();
            foreach (var r in c.EffectiveRealms())
            {
                // Each iteration captures its own r, so every wrapper reads its own realm's config
                // file and port; an empty config name becomes worldserver.conf.
                Worlds.Add(new ServerProgram("worldserver (" + r.Name + ")",
                    () => c.WorldExe,
                    () => "-c \"" + (string.IsNullOrEmpty(r.Config) ? "worldserver.conf" : r.Config) + "\"",
                    90, () => r.Port)
                { SaveBeforeStop = ".save all", SaveWaitSeconds = 20 });
            }
            // World is the first realm's wrapper, or null when there are none.
            World = Worlds.Count > 0 ? Worlds[0] : null;
        }

        private volatile bool batchBusy;

        public bool IsBatchBusy { get { return batchBusy; } }

        /// <summary>一键启动可用：没有正在运行/操作中的进程，且至少有一个 exe 路径能解析出来</summary>
        public bool CanStartAll
        {
            get
            {
                if (batchBusy) return false;
                // Start is blocked while anything is running or busy, and it needs at least one
                // wrapper whose Configured is true.
                if (All.Any(p => p.IsRunning || p.IsBusy)) return false;
                return All.Any(p => p.Configured);
            }
        }
        /// <summary>一键停止可用：有正在运行或操作中的进程</summary>
        public bool CanStopAll
        {
            get
            {
                if (batchBusy) return false;
                return All.Any(p => p.IsRunning || p.IsBusy);
            }
        }

        /// <summary>启动顺序：MySQL → bnetserver → worldserver 们（只启配置齐全的；已在运行的不会启）</summary>
        public IEnumerable<ServerProgram> StartOrder
        {
            // MySQL and bnetserver are always listed; only the worlds are filtered, first by
            // Enabled and then by Configured.
            get { return new[] { Mysql, Bnet }.Concat(EnabledWorlds.Where(p => p.Configured)).ToArray(); }
        }

        /// <summary>一键启动三个（MySQL → bnetserver → worldserver）。返回每步的文字结果（供界面提示）</summary>
        public IEnumerable<string> StartAll()
        {
            var log = new List<string>();
            if (batchBusy)
            {
                log.Add("正在启停中，请稍候");
                return log;
            }
            batchBusy = true;
            try
            {
                foreach (var p in StartOrder)
                {
                    // A failed start is logged and the batch goes on; the 600 ms pause follows
                    // each attempted start but not a skip.
                    if (p.IsRunning) { log.Add(p.Name + "：已在运行，跳过"); continue; }
                    try { p.Start(); log.Add(p.Name + "：已启动"); }
                    catch (Exception ex) { log.Add(p.Name + "：" + ex.Message); }
                    Thread.Sleep(600); // 刚起的几秒别急着看健康
                }
                return log;
            }
            finally { batchBusy = false; }
        }

        /// <summary>
        /// 一键停止：逆序优雅关闭（world → bnet → mysql）。返回每步的文字结果。
        /// </summary>
        public IEnumerable<string> StopAll()
        {
            var log = new List<string>();
            if (batchBusy)
            {
                log.Add("正在启停中，请稍候");
                return log;
            }
            batchBusy = true;
            // Reverse of the start order. A disabled world is stopped too while it still runs.
            ServerProgram[] stopOrder = Worlds.Where(p => p.IsRunning || EnabledWorlds.Contains(p)).Reverse().Concat(new[] { Bnet, Mysql }).ToArray();
            try
            {
                foreach (var p in stopOrder)
                {
                    // The messages for each stopped process come from Stop; a process that is not
                    // running only gets a note.
                    if (!p.IsRunning) { log.Add(p.Name + "：未在运行"); continue; }
                    try { log.AddRange(p.Stop()); }
                    catch (Exception ex) { log.Add(p.Name + "：" + ex.Message); }
                }
            }
            finally { batchBusy = false; }
            // 最后再扫一遍确认：仍在运行的逐个提示
            var still = Worlds.Concat(new[] { Bnet, Mysql }).Where(p => p.IsRunning).ToArray();
            // This check runs after the flag is cleared and covers every world, enabled or not.
            if (still.Length > 0)
                foreach (var p in still) log.Add(p.Name + "：**仍未停止**，请检查该进程（可能需要管理员权限）");
            return log;
        }
    }
}
