using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using TelroTia;
using Xunit;

namespace TelroTia.Tests
{
    // The game folder, its build rules, untested builds and PLAY NOW (T11, T12, T13). Setup's
    // build lists are shared, so they are restored after each test, and this realm gives them the
    // values other tests set or read: 70862 and 70840 first, 70862 / 70880 known, patch 10.2.7.
    public class GameTests : ConfRoot, IDisposable
    {
        readonly string[] accepted = Setup.AcceptedBuilds, known = Setup.KnownBuilds, latest = Setup.LatestBuilds;
        readonly string realm = Setup.RealmVersion, latestVersion = Setup.LatestVersion;

        void IDisposable.Dispose()
        {
            Setup.AcceptedBuilds = accepted; Setup.KnownBuilds = known; Setup.LatestBuilds = latest;
            Setup.RealmVersion = realm; Setup.LatestVersion = latestVersion;
            Dispose();
        }

        string Put(string rel, params string[] lines)
        {
            string p = Path.Combine(root, rel);
            Directory.CreateDirectory(Path.GetDirectoryName(p));
            File.WriteAllLines(p, lines);
            return p;
        }

        // A realm serving 10.2.7.70862 that also accepts 70840, knows 70880 and lets 70900 in.
        void Realm()
        {
            Put("sql/custom/auth/2025_build.sql", "UPDATE realmlist SET gamebuild = 70862;", "INSERT INTO build_info VALUES (70862, 10, 2, 7, NULL);");
            Put("server/bnetserver.conf", "Realm.AlsoAcceptBuilds = \"70840, x\"");
            Put("repack/client-builds.txt", "70862", "70880", "# tested");
            Put("config/untested-builds.txt", "10.2.7.70900", "", "10.2.8.70950", "10.2.7.70870");
            Put("config/client-builds-latest.txt", "# 10.2.9", "70990");
            Setup.LoadAcceptedBuilds(Path.Combine(root, "repack"));
        }

        // A game folder deeper than the launcher's search looks.
        string Game(string version)
        {
            Put("a/b/game/.build.info", "Branch!STRING:0|Version!STRING:0|Product!STRING:0", "eu|" + version + "|wow_beta");
            string exe = Path.Combine(root, "a/b/game/_classic_beta_/WowB.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(exe));
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Wow.exe"), exe);
            return Path.Combine(root, "a/b/game");
        }

        static object Call(MainForm f, string name, params object[] args)
        {
            return typeof(MainForm).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(f, args);
        }

        static FieldInfo Field(string name) { return typeof(MainForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic); }

        // The launcher's own config folder (its root is where it runs), with a saved folder so it
        // starts no search; what the test leaves there is removed.
        static MainForm Launcher(string saved)
        {
            string config = Path.Combine(Setup.FindRoot(), "config");
            Setup.SaveClient(config, saved, false);
            return new MainForm();
        }

        static void Clean(MainForm f)
        {
            foreach (string n in new[] { "client.txt", "launcher-look.txt", "launcher-language.txt" })
                File.Delete(Path.Combine(f.Root, "config", n));
            Skin.Set("slate");
            f.Dispose();
        }

        [Fact]
        public void RealmBuildsComeFromTheServerTheRepackAndThisPc()
        {
            Realm();
            Assert.Equal(new[] { "70862", "70840", "70880", "70900" }, Setup.AcceptedBuilds);
            Assert.Equal(new[] { "70862", "70880" }, Setup.KnownBuilds);
            Assert.Equal("10.2.7", Setup.RealmVersion);
            Assert.Equal(3, Setup.BuildRank("10.2.7.70900"));
            Assert.Equal(1, Setup.BuildRank("10, 2, 7, 70840"));
            Assert.Equal(-1, Setup.BuildRank("170900"));
            Assert.Equal(Lang.T("build.newer.update", "10.2.9", "70990"), Setup.BuildAdvice("10.2.9.70990"));
            Assert.Equal(Lang.T("build.newer.wait", "71000"), Setup.BuildAdvice("71000"));
            Assert.Equal(Lang.T("build.older", "70862"), Setup.BuildAdvice(null));

            string config = Path.Combine(root, "config");
            Setup.RemoveUntested(config, "70900");
            Assert.Equal(new[] { "10.2.8.70950", "10.2.7.70870" }, Lines(Path.Combine(config, "untested-builds.txt")));
            Setup.RemoveUntested(config, "70950");
            Setup.RemoveUntested(config, "70870");
            Assert.False(File.Exists(Path.Combine(config, "untested-builds.txt")));
        }

        [Fact]
        public void ClientFolderIsTheOneWithBuildInfoAndBackupsAreNamedApart()
        {
            Realm();
            string game = Game("10.2.7.70900");
            Assert.Equal(Path.GetFullPath(game), Path.GetFullPath(Setup.ClientBase(Path.Combine(game, "_classic_beta_"))));
            Assert.Equal(3, Setup.FolderRank(Setup.ClientBase(game)));
            Assert.Null(Setup.ClientBase(root));
            Assert.Null(Setup.ClientBase("C:"));
            Assert.True(Setup.IsBackupPath(@"D:\Games\WoW Backup"));
            Assert.True(Setup.IsBackupPath(@"D:\old_copy\wow"));
            Assert.False(Setup.IsBackupPath(@"D:\Bold"));
        }

        [Fact]
        public void UntestedBuildsRemovesTheOneItLetsIn()
        {
            Realm();
            Put("config/untested-builds.txt", "10.2.7.70900");
            using (UntestedForm f = new UntestedForm(root))
            {
                typeof(UntestedForm).GetMethod("RemoveBuild", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(f, null);
                Assert.True(f.Changed);
            }
            Assert.False(File.Exists(Path.Combine(root, "config", "untested-builds.txt")));
            Assert.Equal(-1, Setup.BuildRank("10.2.7.70900"));
        }

        [Fact]
        public void SettingsRememberTheChosenFolderTheLanguageAndTheLook()
        {
            string game = Game("10.2.7.70862");
            MainForm f = Launcher(game);
            try
            {
                Call(f, "UseFolder", Path.Combine(game, "_classic_beta_"));
                bool picked;
                Assert.Equal(Path.GetFullPath(game), Path.GetFullPath(Setup.SavedClient(Path.Combine(f.Root, "config"), out picked)));
                Assert.True(picked);
                Call(f, "SetLook", "ember");
                Assert.Equal("ember", File.ReadAllText(Path.Combine(f.Root, "config", "launcher-look.txt")).Trim());
                Call(f, "SetLanguage", "en");
                Assert.Equal("en", StartForm.Language(f.Root));
            }
            finally { Clean(f); }
        }

        [Fact]
        public void PlayStartsTheGameOnceAndNeedsAFolder()
        {
            string game = Game("10.2.7.70862");
            MainForm f = Launcher(game);
            Process p = null;
            try
            {
                Field("gameDir").SetValue(f, null);
                Field("searching").SetValue(f, true);
                Assert.Equal("err.searching", Call(f, "Blocked"));
                Field("searching").SetValue(f, false);
                Assert.Equal("err.nofolder", Call(f, "Blocked"));
                Field("gameDir").SetValue(f, Setup.ClientBase(game));
                Call(f, "StartGame", Field("gameDir").GetValue(f));
                p = (Process)Field("game").GetValue(f);
                Assert.False(p.HasExited);
                Assert.Equal("err.gamerunning", Call(f, "Blocked"));
            }
            finally
            {
                if (p != null) p.Kill();
                Clean(f);
            }
        }
    }
}
