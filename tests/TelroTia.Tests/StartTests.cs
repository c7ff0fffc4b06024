/*
 * Runs the launcher as a separate Mono process in a root of its own, and checks what its
 * command-line modes leave on disk and in exit codes. The modes checked are editing the hosts
 * file, the self-test dump of the window, the tunnel host's life, and trusting a CA. LaunchRoot
 * copies the program into the root once, and Run waits up to two minutes for it. Step runs a
 * static method of these tests inside the driver, so code such as TurnOff acts from another
 * process as the launcher would. StartTunnelTests share one TunnelFixture through the "tunnel"
 * collection, which xUnit does not run in parallel with itself.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace TelroTia.Tests
{
    // The launcher's start (Program.Main) run as a program: a copy of QuadeVelLauncher.exe (or of
    // the launcher driver, tests/LauncherDriver) in a package root of its own, under Mono with
    // MONO_IOMAP=all as the README starts it.
    public abstract class LaunchRoot : ConfRoot
    {
        // Starts the copy in root, working in dir; the process, to wait for or stop.
        protected static Process Start(string root, string dir, string args, string program = "QuadeVelLauncher.exe")
        {
            string exe = Path.Combine(root, program);
            Directory.CreateDirectory(root);
            // The copy is made only once, so later starts in the same root reuse it.
            if (!File.Exists(exe)) File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, program), exe);
            // The program path is quoted, since a root may contain spaces.
            ProcessStartInfo si = new ProcessStartInfo("mono", "\"" + exe + "\" " + args) { UseShellExecute = false, WorkingDirectory = dir };
            si.EnvironmentVariables["MONO_IOMAP"] = "all";
            // Passes this test run's base folder on to the started program.
            si.EnvironmentVariables["LAUNCHER_TESTS_DIR"] = AppDomain.CurrentDomain.BaseDirectory;
            return Process.Start(si);
        }

        protected static int Run(string root, string dir, string args, string program = "QuadeVelLauncher.exe")
        {
            using (Process p = Start(root, dir, args, program))
            {
                // A hung mode is killed, and the timeout carries its arguments, so the failure
                // names the mode that hung.
                if (!p.WaitForExit(120000)) { p.Kill(); throw new TimeoutException(args); }
                return p.ExitCode;
            }
        }

        // Runs a static step of these tests in the launcher as a program, this test's root being
        // its package root and working folder; it fails as the step failed.
        protected void Step(string step, params string[] args)
        {
            int code = Run(root, root, "--step " + step + " " + string.Join(" ", args), "LauncherDriver.exe");
            string failed = Path.Combine(root, "step-failed.txt");
            // The step's own message, if it wrote step-failed.txt, is better than a bare exit
            // code.
            Assert.True(code == 0, File.Exists(failed) ? File.ReadAllText(failed) : step + " ended with " + code);
        }
    }

    public class StartTests : LaunchRoot
    {
        // Mono has no system folder: Hosts finds drivers\etc\hosts under the working folder.
        string Hosts(params string[] lines)
        {
            string f = Path.Combine(root, "drivers", "etc", "hosts");
            Directory.CreateDirectory(Path.GetDirectoryName(f));
            File.WriteAllLines(f, lines);
            return f;
        }

        [Fact]
        public void ApplyHostsPointsThePortalAtTheAddressKeepingOneBackup()
        {
            string f = Hosts("127.0.0.1 localhost", "1.2.3.4 trinity.actual.battle.net");
            Assert.Equal(0, Run(root, root, "--apply-hosts trinity.actual.battle.net 10.0.0.7"));
            // The line for the portal is replaced in place and marked, and other lines stay as
            // they were.
            Assert.Equal(new[] { "127.0.0.1 localhost", "10.0.0.7 trinity.actual.battle.net # wow-forever-join" }, Lines(f));
            Assert.Equal(0, Run(root, root, "--apply-hosts trinity.actual.battle.net 127.0.0.1"));
            Assert.Equal("127.0.0.1 trinity.actual.battle.net # wow-forever-join", Lines(f)[1]);
            // A second run rewrites the marked line, but the backup still holds the file from
            // before the first run.
            Assert.Equal(new[] { "127.0.0.1 localhost", "1.2.3.4 trinity.actual.battle.net" }, Lines(f + ".quadevel.bak"));

            Assert.Equal(2, Run(root, root, "--apply-hosts example.com 127.0.0.1"));
            Assert.Equal(2, Run(root, root, "--apply-hosts eu.actual.battle.net not-an-address"));
            // A name it does not accept, or a bad address, ends with exit code 2 and leaves the
            // file as it was.
            Assert.Equal(2, Lines(f).Length);
        }

        [Fact]
        public void HostsLineNamesThePortalOnlyAsAWholeFieldBeforeAComment()
        {
            string f = Hosts("5.5.5.5 other.example # trinity.actual.battle.net", "6.6.6.6 trinity.actual.battle.net.example",
                "7.7.7.7\tlocal TRINITY.Actual.Battle.Net # old");
            Assert.Equal(0, Run(root, root, "--apply-hosts trinity.actual.battle.net 127.0.0.1"));
            Assert.Equal(new[] { "5.5.5.5 other.example # trinity.actual.battle.net", "6.6.6.6 trinity.actual.battle.net.example",
                "127.0.0.1 trinity.actual.battle.net # wow-forever-join" }, Lines(f));
        }

        [Fact]
        public void SelftestWritesTheWindowWithoutAskingHowToPlay()
        {
            // A launcher-only copy with no server list would ask on a normal start.
            Assert.True(Setup.NeedsChoice(root));
            Assert.Equal(0, Run(root, root, "--selftest"));
            string[] said = Lines(Path.Combine(root, "launcher-selftest.txt"));
            // The second line of the dump is the tab row, with the selected tab in brackets.
            Assert.Equal("[Server] | Settings | AI bots", said[1]);
            Assert.Contains("(Add...)", said);
            Assert.Contains("(Remove) -", said);
            // The self-test never saves a launch mode.
            Assert.Null(Setup.LaunchMode(root));
        }

        [Fact]
        public void TunnelHostThatCannotStartCloudflaredLeavesItsErrorForWaitReady()
        {
            // No cloudflared in the package: the host saves why it could not start it, and ends.
            using (Process host = Start(root, root, "--tunnel-host"))
                Assert.True(host.WaitForExit(60000));
            TunnelState kept = TunnelState.Load(root);
            // The saved error must be text that WaitReady can report.
            Assert.NotEqual("", kept.Error);
            // The ended host's pid now belongs to another program, which stopping the host leaves running.
            using (Process other = Process.Start("sleep", "30"))
            {
                kept.Pid = other.Id;
                kept.Save(root);
                // WaitReady throws with the saved error rather than waiting for a tunnel that will
                // never come.
                Assert.Equal(kept.Error, Assert.ThrowsAny<Exception>(() => TunnelHost.WaitReady(root, 1)).Message);
                // The process now holding the old pid must not be killed.
                Assert.False(other.HasExited);
                other.Kill();
            }
            // WaitReady removes the saved state of a host that has ended.
            Assert.Null(TunnelState.Load(root));
        }

        [Fact]
        public void ServerListShowsWhetherTheSelectedServerAnswers()
        {
            TcpListener login = new TcpListener(IPAddress.Loopback, 0), world = new TcpListener(IPAddress.Loopback, 0), gone = new TcpListener(IPAddress.Loopback, 0);
            login.Start(); world.Start(); gone.Start();
            int lp = ((IPEndPoint)login.LocalEndpoint).Port, wp = ((IPEndPoint)world.LocalEndpoint).Port, closed = ((IPEndPoint)gone.LocalEndpoint).Port;
            // Stopping the third listener leaves its port with nothing listening, so the "Down"
            // entry gets no answer.
            gone.Stop();
            string up = "{\"Name\":\"Up\",\"Address\":\"127.0.0.1\",\"Portal\":\"eu.actual.battle.net\",\"LoginPort\":" + lp + ",\"WorldPort\":" + wp + ",\"CaSha256\":\"\",\"Tunnel\":\"\",\"Token\":\"\"}";
            string down = "{\"Name\":\"Down\",\"Address\":\"127.0.0.2\",\"Portal\":\"eu.actual.battle.net\",\"LoginPort\":" + closed + ",\"WorldPort\":" + closed + ",\"CaSha256\":\"\",\"Tunnel\":\"\",\"Token\":\"\"}";
            string list = Path.Combine(root, "config", "launcher-servers.json");
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(list));
                File.WriteAllText(list, "[" + up + "," + down + "]");
                Assert.Equal(0, Run(root, root, "--selftest"));
                string said = File.ReadAllText(Path.Combine(root, "launcher-selftest.txt"));
                // The first entry is selected, shown by "> ", and the dump uses CRLF line ends.
                Assert.Contains("> Up\r\n  Down\r\n", said);
                Assert.Contains("Address: 127.0.0.1", said);
                Assert.Matches("REALM STATUS: Up; SERVER  Online; Login  \\d+ ms; World  \\d+ ms", said);

                File.WriteAllText(list, "[" + down + "," + up + "]");
                Assert.Equal(0, Run(root, root, "--selftest"));
                // Moving "Down" to the front makes it the selected server, and both its ports
                // report no answer.
                Assert.Contains("REALM STATUS: Down; SERVER  Offline; Login  no answer; World  no answer",
                    File.ReadAllText(Path.Combine(root, "launcher-selftest.txt")));
            }
            finally { login.Stop(); world.Stop(); }
        }
    }

    // The helper modes that need the run's certificates, the cloudflared stand-in and port 443.
    [Collection("tunnel")]
    public class StartTunnelTests : LaunchRoot
    {
        readonly TunnelFixture fx;
        public StartTunnelTests(TunnelFixture fx) { this.fx = fx; }

        [Fact]
        public void TrustCaAndUntrustCaChangeTheMachinesRootStore()
        {
            string file = Path.Combine(root, "free.cer");
            Directory.CreateDirectory(root);
            File.WriteAllBytes(file, fx.Der("free"));
            string sha = FriendCert.Sha256Hex(fx.Der("free"));
            // A hash that does not match the file gives exit code 2, and nothing is trusted.
            Assert.Equal(2, Run(root, root, "--trust-ca \"" + file + "\" " + FriendCert.Sha256Hex(new byte[1])));
            Assert.False(FriendCert.Trusted(sha));
            Assert.Equal(0, Run(root, root, "--trust-ca \"" + file + "\" " + sha));
            Assert.True(FriendCert.Trusted(sha));
            Assert.Equal(0, Run(root, root, "--untrust-ca " + sha));
            Assert.False(FriendCert.Trusted(sha));
        }

        [Fact]
        public void TunnelHostRestartsCloudflaredBehindTheBridgeUntilTurnedOff()
        {
            Directory.CreateDirectory(Cloudflared.Dir(root));
            File.Copy(fx.StandIn, Cloudflared.Exe(root));
            using (Process host = Start(root, root, "--tunnel-host"))
            {
                try
                {
                    TunnelState st = Ready(root, 0);
                    // The host's tunnel answers a ping through the label's endpoint for port 1119,
                    // using the state's token.
                    Assert.True(TunnelEndpoint.ForLabel(st.Label).Ping(st.Token, 8000, out int ms)[1119]);
                    using (Process cf = Process.GetProcessById(st.CfPid)) cf.Kill();
                    // After its cloudflared is killed, the host starts another one, which Ready
                    // tells apart by its pid.
                    int last = Ready(root, st.CfPid).CfPid;
                    // Turning off runs in the driver process, not here, as it would from the
                    // launcher.
                    Step("StartTunnelTests.TurnOff");
                    Assert.True(host.WaitForExit(20000));
                    Assert.Equal(0, host.ExitCode);
                    Assert.Null(TunnelState.Load(root));
                    for (int i = 0; i < 20 && !Exited(last); i++) Thread.Sleep(250);
                    // The last cloudflared is given about five seconds to exit after the host has
                    // ended.
                    Assert.True(Exited(last));
                }
                finally
                {
                    // A host still running after a failed assertion is killed, so it does not
                    // outlive the test.
                    if (!host.HasExited) host.Kill();
                }
            }
        }

        // Turn off, as Host for friends does it in the launcher.
        static void TurnOff() { TunnelHost.Stop(Setup.FindRoot()); }

        static bool Exited(int pid)
        {
            // GetProcessById throws ArgumentException when no process has that id, which counts as
            // exited.
            try { using (Process p = Process.GetProcessById(pid)) return p.HasExited; }
            catch (ArgumentException) { return true; }
        }

        // The host's state once a cloudflared other than the one before has a ready tunnel.
        static TunnelState Ready(string root, int before)
        {
            // Polls 120 times at 250 ms, about 30 seconds, before giving up.
            for (int i = 0; i < 120; i++)
            {
                TunnelState st = TunnelState.Load(root);
                if (st != null && st.Ready && st.CfPid != before) return st;
                Thread.Sleep(250);
            }
            throw new TimeoutException("no tunnel");
        }
    }
}
