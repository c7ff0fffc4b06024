/*
 * Tests how the launcher finds the game folder, ranks a client build against what the realm
 * accepts, manages untested builds, remembers settings and handles PLAY NOW. Helpers write realm
 * files and a game folder under the temporary root. The PLAY tests run MainForm inside a step of
 * their own through Step and Drive and check the questions it asks. Setup's build lists are
 * static, so the fields capture them as each test instance is built and Dispose puts them back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using TelroTia;
using Xunit;

namespace TelroTia.Tests
{
    // The game folder, its build rules, untested builds and PLAY NOW. Setup's
    // build lists are shared, so they are restored after each test, and this realm gives them the
    // values other tests set or read: 70862 and 70840 first, 70862 / 70880 known, patch 10.2.7.
    public class GameTests : LaunchRoot, IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test, so these initialisers run before Realm changes the
        /// lists and hold the values to restore.
        /// </summary>
        readonly string[] accepted = Setup.AcceptedBuilds, known = Setup.KnownBuilds, latest = Setup.LatestBuilds;
        readonly string realm = Setup.RealmVersion, latestVersion = Setup.LatestVersion;

        void IDisposable.Dispose()
        {
            // Restores the shared lists first, then runs the inherited Dispose for the root's own
            // cleanup.
            Setup.AcceptedBuilds = accepted; Setup.KnownBuilds = known; Setup.LatestBuilds = latest;
            Setup.RealmVersion = realm; Setup.LatestVersion = latestVersion;
            Dispose();
        }

        /// <summary>
        /// Writes the lines to a path relative to root, creating its folders first, and returns the
        /// full path.
        /// </summary>
        static string Put(string root, string rel, params string[] lines)
        {
            string p = Path.Combine(root, rel);
            Directory.CreateDirectory(Path.GetDirectoryName(p));
            File.WriteAllLines(p, lines);
            return p;
        }

        // A realm serving 10.2.7.70862 that also accepts 70840, knows 70880 and lets 70900 in.
        static void Realm(string root)
        {
            // The SQL gives the realm build 70862 and patch 10.2.7, and bnetserver adds 70840 next
            // to an entry x that is not a number. The repack lists 70862 and 70880 as known. The
            // untested file mixes patches and a blank line, yet only 70900 is later accepted. The
            // latest file announces 10.2.9 with 70990.
            Put(root, "sql/custom/auth/2025_build.sql", "UPDATE realmlist SET gamebuild = 70862;", "INSERT INTO build_info VALUES (70862, 10, 2, 7, NULL);");
            Put(root, "server/bnetserver.conf", "Realm.AlsoAcceptBuilds = \"70840, x\"");
            Put(root, "repack/client-builds.txt", "70862", "70880", "# tested");
            Put(root, "config/untested-builds.txt", "10.2.7.70900", "", "10.2.8.70950", "10.2.7.70870");
            Put(root, "config/client-builds-latest.txt", "# 10.2.9", "70990");
            Setup.LoadAcceptedBuilds(Path.Combine(root, "repack"));
        }

        // A game folder deeper than the launcher's search looks.
        static string Game(string root, string version)
        {
            // .build.info is a pipe-separated table whose header names the columns; its one row
            // carries the version the launcher reads.
            Put(root, "a/b/game/.build.info", "Branch!STRING:0|Version!STRING:0|Product!STRING:0", "eu|" + version + "|wow_beta");
            // The executable sits in a subfolder, so ClientBase has to climb to the folder holding
            // .build.info.
            string exe = Path.Combine(root, "a/b/game/_classic_beta_/WowB.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(exe));
            File.Copy(Path.Combine(Bin, "Wow.exe"), exe);
            return Path.Combine(root, "a/b/game");
        }

        static object Call(MainForm f, string name, params object[] args)
        {
            // Invokes a non-public MainForm method by name, as the window's own controls would.
            return typeof(MainForm).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(f, args);
        }

        static FieldInfo Field(string name) { return typeof(MainForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic); }

        // The launcher's own config folder (its root is where it runs), with a saved folder so it
        // starts no search; what the test leaves there is removed.
        static MainForm Launcher(string saved)
        {
            // Saves the folder into the config of the launcher root that FindRoot finds, so the
            // MainForm built next reads it instead of searching; Clean removes it again.
            string config = Path.Combine(Setup.FindRoot(), "config");
            Setup.SaveClient(config, saved, false);
            return new MainForm();
        }

        static void Clean(MainForm f)
        {
            // Removes the files the settings test writes and resets the look to slate, so later
            // windows start the same way.
            foreach (string n in new[] { "client.txt", "launcher-look.txt", "launcher-language.txt" })
                File.Delete(Path.Combine(f.Root, "config", n));
            Skin.Set("slate");
            f.Dispose();
        }

        [Fact]
        public void RealmBuildsComeFromTheServerTheRepackAndThisPc()
        {
            Realm(root);
            // Accepted builds come in order: the realm's own, the server's extra, the repack's
            // known, then the one untested build.
            Assert.Equal(new[] { "70862", "70840", "70880", "70900" }, Setup.AcceptedBuilds);
            Assert.Equal(new[] { "70862", "70880" }, Setup.KnownBuilds);
            Assert.Equal("10.2.7", Setup.RealmVersion);
            // BuildRank is the index in AcceptedBuilds and reads dotted or comma-separated
            // versions. 170900 only ends in an accepted number, so it ranks -1.
            Assert.Equal(3, Setup.BuildRank("10.2.7.70900"));
            Assert.Equal(1, Setup.BuildRank("10, 2, 7, 70840"));
            Assert.Equal(-1, Setup.BuildRank("170900"));
            // A newer build listed as latest is told to update to 10.2.9. An unlisted newer build
            // is told to wait. No build at all is told it is older than 70862.
            Assert.Equal(Lang.T("build.newer.update", "10.2.9", "70990"), Setup.BuildAdvice("10.2.9.70990"));
            Assert.Equal(Lang.T("build.newer.wait", "71000"), Setup.BuildAdvice("71000"));
            Assert.Equal(Lang.T("build.older", "70862"), Setup.BuildAdvice(null));

            string config = Path.Combine(root, "config");
            // Removing an untested build rewrites the file without it and without the blank line,
            // keeping the rest in order; removing the last one deletes the file.
            Setup.RemoveUntested(config, "70900");
            Assert.Equal(new[] { "10.2.8.70950", "10.2.7.70870" }, Lines(Path.Combine(config, "untested-builds.txt")));
            Setup.RemoveUntested(config, "70950");
            Setup.RemoveUntested(config, "70870");
            Assert.False(File.Exists(Path.Combine(config, "untested-builds.txt")));
        }

        [Fact]
        public void ClientFolderIsTheOneWithBuildInfoAndBackupsAreNamedApart()
        {
            Realm(root);
            string game = Game(root, "10.2.7.70900");
            // The executable's subfolder and the game folder give the same base, which ranks 3 for
            // 70900. The root, from which the game lies deeper than the search goes, gives null,
            // and so does a bare drive.
            Assert.Equal(Path.GetFullPath(game), Path.GetFullPath(Setup.ClientBase(Path.Combine(game, "_classic_beta_"))));
            Assert.Equal(3, Setup.FolderRank(Setup.ClientBase(game)));
            Assert.Null(Setup.ClientBase(root));
            Assert.Null(Setup.ClientBase("C:"));
            // A path with a Backup name or an old_copy folder counts as a backup; Bold, with old
            // only inside a word, does not.
            Assert.True(Setup.IsBackupPath(@"D:\Games\WoW Backup"));
            Assert.True(Setup.IsBackupPath(@"D:\old_copy\wow"));
            Assert.False(Setup.IsBackupPath(@"D:\Bold"));
        }

        [Fact]
        public void UntestedBuildsRemovesTheOneItLetsIn()
        {
            Realm(root);
            Put(root, "config/untested-builds.txt", "10.2.7.70900");
            using (UntestedForm f = new UntestedForm(root))
            {
                // Calls the private RemoveBuild as the form's button would, on the file's only
                // entry.
                typeof(UntestedForm).GetMethod("RemoveBuild", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(f, null);
                Assert.True(f.Changed);
            }
            // With its only entry gone, the file is deleted and 70900 is no longer accepted.
            Assert.False(File.Exists(Path.Combine(root, "config", "untested-builds.txt")));
            Assert.Equal(-1, Setup.BuildRank("10.2.7.70900"));
        }

        [Fact]
        public void SettingsRememberTheChosenFolderTheLanguageAndTheLook()
        {
            string game = Game(root, "10.2.7.70862");
            MainForm f = Launcher(game);
            try
            {
                // UseFolder is given the executable's subfolder; the saved client is its base, and
                // picked is set.
                Call(f, "UseFolder", Path.Combine(game, "_classic_beta_"));
                bool picked;
                Assert.Equal(Path.GetFullPath(game), Path.GetFullPath(Setup.SavedClient(Path.Combine(f.Root, "config"), out picked)));
                Assert.True(picked);
                // A path with a non-ASCII letter must come back from saving and reading unchanged.
                string accented = Path.Combine(root, "Jörg", "game");
                Setup.SaveClient(Path.Combine(f.Root, "config"), accented, false);
                Assert.Equal(accented, Setup.SavedClient(Path.Combine(f.Root, "config"), out picked));
                // SetLook stores the look's name in launcher-look.txt, and SetLanguage stores what
                // StartForm.Language later reads.
                Call(f, "SetLook", "ember");
                Assert.Equal("ember", File.ReadAllText(Path.Combine(f.Root, "config", "launcher-look.txt")).Trim());
                Call(f, "SetLanguage", "en");
                Assert.Equal("en", StartForm.Language(f.Root));
            }
            finally { Clean(f); }
        }

        [Fact]
        public void PlayChecksTheBuildPointsTheHostsLineAsksAboutTrustAndStartsTheGameOnce()
        {
            // Binding port 0 gets a free port from the system. Stopping at once leaves a port
            // nothing listens on for the saved server.
            TcpListener gone = new TcpListener(IPAddress.Loopback, 0);
            gone.Start();
            int closed = ((IPEndPoint)gone.LocalEndpoint).Port;
            gone.Stop();
            // The saved server's CA hash and its closed login and world ports are expected to make
            // PLAY ask about an untrusted host and an offline server.
            Put(root, "config/launcher-servers.json", "[{\"Name\":\"Ann's realm\",\"Address\":\"127.0.0.1\",\"Portal\":\"trinity.actual.battle.net\","
                + "\"LoginPort\":" + closed + ",\"WorldPort\":" + closed + ",\"CaSha256\":\"" + FriendCert.Sha256Hex(new byte[1]) + "\",\"Tunnel\":\"\",\"Token\":\"\"}]");
            Put(root, "drivers/etc/hosts", "127.0.0.1 localhost");
            // After the step, the hosts file keeps its own line and gains the portal mapped to
            // loopback, with the launcher's marker comment.
            Step("GameTests.PlayAsTheButtonDoes");
            Assert.Equal(new[] { "127.0.0.1 localhost", "127.0.0.1 trinity.actual.battle.net # wow-forever-join" }, Lines(Path.Combine(root, "drivers/etc/hosts")));
        }

        // PLAY NOW with no game folder found, then with one: the build is accepted, the hosts line
        // is set through the elevated helper, the untrusted and offline server are asked about, the
        // game starts under the login note, a second PLAY finds it running, and closing asks.
        static void PlayAsTheButtonDoes()
        {
            // This first window has no saved folder; once its search ends, PLAY is expected only
            // to report that no folder was found.
            MainForm f = new MainForm();
            List<string> asked = Drive(f, delegate
            {
                if (Field("searching").GetValue(f).Equals(true)) return false;
                Call(f, "Play");
                return true;
            });
            Assert.Equal(new[] { Lang.T("err.nofolder") }, asked);

            // A folder is saved under the real launcher root, so the second window finds build
            // 70862 at once.
            Setup.SaveClient(Path.Combine(f.Root, "config"), Game(f.Root, "10.2.7.70862"), false);
            f = new MainForm();
            Process game = null;
            try
            {
                asked = Drive(f, delegate
                {
                    // The first PLAY waits until the status reads offline and keeps the game
                    // process it started. The second PLAY waits for the login note and should find
                    // the game running.
                    if (game == null && ((string[])Field("status").GetValue(f))[0] == "status.offline")
                    {
                        Call(f, "Play");
                        game = (Process)Field("game").GetValue(f);
                    }
                    if (game == null || Note() != Lang.T("note.login")) return false;
                    Call(f, "Play");
                    return true;
                });
                Assert.False(game.HasExited);
                // Expected questions, in order: untrusted host, offline server, game already
                // running, then closing the game when the window closes.
                Assert.Equal(new[] { Lang.T("ask.untrustedhost"), Lang.T("ask.serveroffline"), Lang.T("err.gamerunning"), Lang.T("ask.closegame") }, asked);
            }
            finally { if (game != null) game.Kill(); }
        }

        [Fact]
        public void PlayLetsAnUntestedBuildInByRestartingThisPcsServerThenWarnsOverTheGame()
        {
            // Build 70920 is neither accepted nor known to this realm. The saved restart script
            // only writes restarted.txt beside itself, which shows it was run.
            Realm(root);
            Setup.SaveClient(Path.Combine(root, "config"), Game(root, "10.2.7.70920"), false);
            Put(root, "restart.ps1", "Set-Content (Join-Path $PSScriptRoot 'restarted.txt') 'restarted'");
            Put(root, "config/restart-script.txt", Path.Combine(root, "restart.ps1"));
            Step("GameTests.PlayAnUntestedBuildWhileTheServerRuns");
            Assert.True(File.Exists(Path.Combine(root, "restarted.txt")));
        }

        // This PC's server running, the first PLAY lets untested build 70920 in and restarts the
        // server through the restart script instead of starting the game; the next starts it under
        // a note that warns of the build. The start's order: the builds, then the window.
        static void PlayAnUntestedBuildWhileTheServerRuns()
        {
            Setup.LoadAcceptedBuilds(Path.Combine(Setup.FindRoot(), "repack"));
            MainForm f = new MainForm();
            Process server = null, game = null;
            bool played = false, startedAtOnce = false;
            string note = null;
            try
            {
                List<string> asked = Drive(f, delegate
                {
                    // The world server comes up once the window is, after the start's own checks.
                    if (server == null)
                        server = Process.Start(new ProcessStartInfo(Path.Combine(Bin, "native", "worldserver.exe"))
                        { UseShellExecute = false, RedirectStandardInput = true, WorkingDirectory = f.Root });
                    else if (!played && ServerOps.WorldRunning())
                    {
                        // The first PLAY after the world server is up should only let the build in
                        // and restart the server, leaving the game field null.
                        Call(f, "Play");
                        played = true;
                        startedAtOnce = Field("game").GetValue(f) != null;
                    }
                    else if (played && game == null && !ServerOps.Busy)
                    {
                        // The second PLAY waits until ServerOps is no longer busy with that
                        // restart, and then starts the game.
                        Call(f, "Play");
                        game = (Process)Field("game").GetValue(f);
                    }
                    note = Note();
                    // The callback is done once the game runs and the note warns of untested build
                    // 70920.
                    return game != null && note == Lang.T("untested.playing", 70920);
                });
                Assert.False(startedAtOnce);
                Assert.Equal(Lang.T("untested.playing", 70920), note);
                // Four questions: the first names the build, then come the restart notice, and at
                // closing the game and the server.
                Assert.Equal(4, asked.Count);
                Assert.Contains("70920", asked[0]);
                Assert.Equal(new[] { Lang.T("untested.restarting", 70920), Lang.T("ask.closegame"), Lang.T("ask.closeserver") }, asked.Skip(1));
            }
            finally
            {
                if (game != null) game.Kill();
                if (server != null) server.Kill();
            }
        }

        // What the login note over the game says, while one is shown.
        static string Note()
        {
            // Reads the private text of the first open LoginNote, or null when none is shown.
            LoginNote n = Application.OpenForms.OfType<LoginNote>().FirstOrDefault();
            return n == null ? null : (string)typeof(LoginNote).GetField("text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(n);
        }
    }
}
