/*
 * Integration tests for LocalServer and ServerProgram on Linux with MariaDB installed.
 * MachineConfig sets up a throwaway MariaDB datadir and a server folder holding the built
 * bnetserver.exe and worldserver.exe with two realms, all on free loopback ports. The first test
 * then really starts and stops everything and checks the order and the lines reported. The other
 * tests drive a single ServerProgram with a missing exe, with /bin/sleep and a failing admin
 * command, and with a port already held by a listener. They check the error, the forced kill, and
 * that a server not started here is left alone.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using ForeverLauncher;
using Xunit;

namespace ForeverLauncher.Tests
{
    public class LocalServerTests
    {
        static int FreePort()
        {
            // Port 0 lets the system pick a free port. The port is released again at Stop, so it
            // stays free only as long as no other process takes it.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        static void Run(string exe, string args)
        {
            // Output is drained so the child cannot block on a full pipe. A nonzero exit fails the
            // test.
            using (var p = Process.Start(new ProcessStartInfo(exe, args) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
            }
        }

        /// <summary>
        /// A config of this machine: Debian's MariaDB in its own datadir with the trinity account,
        /// the stand-ins bnetserver and worldserver (two realms) in one server folder, all on free ports.
        /// </summary>
        static LocalConfig MachineConfig(string dir)
        {
            string db = Path.Combine(dir, "db"), server = Path.Combine(dir, "server");
            Directory.CreateDirectory(server);
            // When the tests run as root, both mariadb-install-db and mariadbd get --user=root.
            string root = Environment.UserName == "root" ? " --user=root" : "";
            File.WriteAllText(Path.Combine(dir, "trinity.sql"),
                "FLUSH PRIVILEGES;\nCREATE USER 'trinity'@'%' IDENTIFIED BY 'trinity';\nGRANT ALL ON *.* TO 'trinity'@'%';\n");
            // --no-defaults ignores any system my.cnf. --extra-file runs trinity.sql during
            // install, which creates the trinity account with all privileges.
            Run("mariadb-install-db", "--no-defaults --skip-test-db --datadir=\"" + db + "\" --extra-file=\"" + Path.Combine(dir, "trinity.sql") + "\"" + root);

            foreach (string exe in new[] { "bnetserver.exe", "worldserver.exe" })
                File.Copy(Path.Combine(LocalConfigTests.ExeDir, exe), Path.Combine(server, exe));
            var c = new LocalConfig { BinDir = server, MysqlExe = "/usr/sbin/mariadbd", MysqlAdminExe = "/usr/bin/mariadb-admin",
                MysqlPort = FreePort(), BnetPort = FreePort() };
            // The socket, pid file and port all belong to this test, so the server cannot clash
            // with a system MariaDB.
            c.MysqlArgs = "--no-defaults --datadir=\"" + db + "\" --socket=\"" + Path.Combine(dir, "db.sock") + "\" --pid-file=\"" +
                Path.Combine(dir, "db.pid") + "\" --bind-address=127.0.0.1 --port=" + c.MysqlPort + " --console" + root;
            File.WriteAllText(Path.Combine(server, "bnetserver.conf"),
                "BindIP = \"127.0.0.1\"\nBattlenetPort = " + c.BnetPort + "\nLoginREST.Port = " + FreePort() + "\n");
            foreach (string realm in new[] { "A", "B" })
            {
                var r = new RealmServerConfig { Name = realm, Config = realm + ".conf", Port = FreePort() };
                // Each realm's config file sets its WorldServerPort to the realm's free port.
                File.WriteAllText(Path.Combine(server, r.Config), "BindIP = \"127.0.0.1\"\nWorldServerPort = " + r.Port + "\n");
                c.Realms.Add(r);
            }
            return c;
        }

        static void WaitFor(Func<bool> done, int seconds)
        {
            // Polls every 250 ms until done or until the time runs out. A timeout does not fail by
            // itself, so the caller asserts afterwards.
            for (var until = DateTime.Now.AddSeconds(seconds); !done() && DateTime.Now < until;) Thread.Sleep(250);
        }

        [Fact]
        public void StartAllAndStopAllRunTheServersInOrder()
        {
            string dir = LocalConfigTests.TempDir();
            File.WriteAllText(Path.Combine(LocalConfigTests.ExeDir, "localservers.json"), "");
            LocalConfigStore.Save(MachineConfig(dir));
            var servers = new LocalServer(LocalConfigStore.Load());
            // SaveWaitSeconds of 1 keeps the stop short. The same 1 appears in the expected
            // srv.save lines.
            foreach (var w in servers.Worlds) w.SaveWaitSeconds = 1;
            try
            {
                Assert.True(servers.CanStartAll);
                // StartAll returns one line per server, in the order MySQL, bnetserver, realm A,
                // realm B.
                Assert.Equal(new[] { "MySQL：已启动", "bnetserver：已启动", "worldserver (A)：已启动", "worldserver (B)：已启动" }, servers.StartAll());
                // Right after StartAll the programs can still be busy, so the test waits up to 60
                // s for all of them to settle.
                WaitFor(() => !servers.All.Any(p => p.IsBusy), 60);
                Assert.All(servers.All, p => Assert.True(p.IsRunning, p.Name));

                // A launcher started again sees them on their ports.
                Assert.All(new LocalServer(LocalConfigStore.Load()).StartAll(), line => Assert.EndsWith("：已在运行，跳过", line));

                // A realm switched off while its world server runs is stopped all the same.
                servers.Config.Realms[1].Enabled = false;
                // Realm B was switched off, yet it is still stopped. The worlds stop in reverse
                // order, B before A. Each gets ".save all", then ".server shutdown 0", then
                // bnetserver, and MySQL last through mariadb-admin.
                var stopped = servers.StopAll().ToList();
                var expected = new List<string>();
                foreach (string world in new[] { "worldserver (B)", "worldserver (A)" })
                    expected.AddRange(new[] { L.Get("srv.save", world, ".save all", 1), L.Get("srv.console", world, ".server shutdown 0"), L.Get("srv.stopped", world) });
                expected.AddRange(new[] { L.Get("srv.console", "bnetserver", ".server shutdown 0"), L.Get("srv.stopped", "bnetserver"),
                    L.Get("srv.admin", "MySQL", "mariadb-admin"), L.Get("srv.stopped", "MySQL") });
                Assert.Equal(expected, stopped);
                // Both worlds write to the one Server.log in the server folder, so it must hold
                // one save message per world.
                Assert.Equal(2, Regex.Matches(File.ReadAllText(Path.Combine(dir, "server", "Server.log")), "All characters saved").Count);
                Assert.False(servers.CanStopAll);
            }
            finally
            {
                // On failure, anything still running is stopped before the folder and its database
                // are deleted.
                if (servers.CanStopAll) servers.StopAll();
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void StartWithoutTheExeThrows()
        {
            string missing = Path.Combine(LocalConfigTests.TempDir(), "worldserver.exe");
            int port = FreePort();
            foreach (string exe in new[] { "", missing })
            {
                // An empty path and a missing file both leave the program unconfigured. Start
                // throws FileNotFoundException naming the path in 「」 and leaves nothing running or
                // busy.
                var p = new ServerProgram("w", () => exe, () => "", 5, () => port);
                Assert.False(p.Configured);
                Assert.Contains("「" + exe + "」", Assert.Throws<FileNotFoundException>(() => p.Start()).Message);
                Assert.False(p.IsRunning || p.IsBusy);
            }
        }

        [Fact]
        public void StopEndsTheProcessWhenTheAdminFails()
        {
            int port = FreePort();
            var p = new ServerProgram("sleep", () => "/bin/sleep", () => "60", 1, () => port, () => "/nonexistent/admin", () => "shutdown");
            p.Start();
            // Right after Start the program counts as running and busy, even though /bin/sleep
            // never opens the port.
            Assert.True(p.IsRunning && p.IsBusy);
            var lines = p.Stop().ToList();
            // When the admin command fails, the first line reports the failure and the process is
            // then killed. The kill line carries the same 1 that was passed to the constructor.
            Assert.StartsWith("sleep：admin 失败：", lines[0]);
            Assert.Equal(L.Get("srv.killed", "sleep", 1), lines[1]);
            Assert.False(p.IsRunning || p.IsBusy);
        }

        [Fact]
        public void AServerStartedElsewhereIsSeenButNotStopped()
        {
            var other = new TcpListener(IPAddress.Loopback, 0);
            other.Start();
            try
            {
                // The exe path is empty, so nothing is started here. The port is held by the
                // listener, so IsRunning is true, and Stop only reports that the server is not its
                // own, leaving it running.
                var p = new ServerProgram("bnetserver", () => "", () => "", 1, () => ((IPEndPoint)other.LocalEndpoint).Port);
                Assert.True(p.IsRunning);
                Assert.Equal(new[] { L.Get("srv.notmine", "bnetserver") }, p.Stop());
                Assert.True(p.IsRunning);
            }
            finally { other.Stop(); }
        }
    }
}
