using System.IO;
using TelroTia;
using Xunit;

namespace TelroTia.Tests
{
    public class LauncherTests : ConfRoot
    {
        [Fact]
        public void LanguageGivesRussianTheChatTextsAndFallsBackToTheText()
        {
            try
            {
                Lang.Set("ru");
                Assert.Equal("Чат ботов", Lang.T("chat.title"));
                Lang.Set("RU");
                Assert.Equal("Bot chat...", Lang.T("btn.chat"));
                Assert.Equal("Now: Normal.", Lang.T("realm.now", Lang.T("realm.normal")));
                Assert.Equal("Login port {0}, world port {1}", Lang.T("info.ports", 1119));
                Assert.Equal("no.such.key", Lang.T("no.such.key"));
            }
            finally { Lang.Set("en"); }
        }

        [Fact]
        public void PackageCheckNamesTheFilesThatDidNotArriveWhole()
        {
            Directory.CreateDirectory(Path.Combine(root, "repack", "server"));
            File.WriteAllText(Path.Combine(root, "repack", "b.txt"), "abc");
            File.WriteAllText(Path.Combine(root, "repack", "server", "c.txt"), "ab");
            File.WriteAllLines(Path.Combine(root, "repack", "package-files.txt"),
                new[] { "3\trepack\\b.txt", "3\trepack\\server\\c.txt", "5\trepack\\none.txt", "not a line" });
            Assert.Equal(new[] { "repack\\server\\c.txt", "repack\\none.txt" }, Setup.MissingPackageFiles(root));

            Setup.SetLaunchMode(root, "join");
            Assert.True(Setup.NoSetup(root));
            Setup.SetLaunchMode(root, null);
            Assert.Null(Setup.LaunchMode(root));
        }

        [Fact]
        public void GameFolderRanksItsBestBuildAndKeepsThePickedMark()
        {
            string game = Path.Combine(root, "game");
            Directory.CreateDirectory(game);
            File.WriteAllLines(Path.Combine(game, ".build.info"), new[] { "Branch!STRING:0|Version!STRING:0|Product!STRING:0",
                "eu|11.1.5.70755|wow", "eu|11.1.7.70840|wow_beta", "eu|11.0.0.12345|wow_classic" });
            Assert.Equal(System.Array.IndexOf(Setup.AcceptedBuilds, "70840"), Setup.FolderRank(game));
            Assert.Equal(-1, Setup.FolderRank(root));

            string config = Path.Combine(root, "config");
            bool picked;
            Setup.SaveClient(config, game, true);
            Setup.SaveClient(config, game.ToUpperInvariant(), false);
            Assert.Equal(game.ToUpperInvariant(), Setup.SavedClient(config, out picked));
            Assert.True(picked);
            Setup.SaveClient(config, root, false);
            Setup.SavedClient(config, out picked);
            Assert.False(picked);
        }
    }
}
