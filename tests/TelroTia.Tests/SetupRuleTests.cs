/*
 * Checks the rules the start and the setup wizard rest on. These are: which package problems block
 * a start, when the user must pick how to play, which client builds count as untested, how found
 * clients are ranked, and where a moved package came from. Put writes a file under root, making
 * its folder, and returns its full path. Client fakes a client folder whose .build.info gives a
 * version ending in the build it is given. Tests that change Setup's static build lists put them
 * back in finally, because other tests read them.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace TelroTia.Tests
{
    // The rules the start and the setup wizard rest on.
    public class SetupRuleTests : ConfRoot
    {
        string Put(string rel, string text = "")
        {
            string f = Path.Combine(root, rel);
            Directory.CreateDirectory(Path.GetDirectoryName(f));
            File.WriteAllText(f, text);
            return f;
        }

        [Fact]
        public void PackageProblemNamesAtMostThreeMissingFilesUntilTheFirstLogin()
        {
            Put("repack/package-files.txt", "1\ta.txt\n1\tb.txt\n1\tc.txt\n1\td.txt\n");
            Put("a.txt", "ab");
            string p = Setup.PackageProblem(root);
            // Only the first three listed files are named, and the fourth is left out.
            Assert.Contains("    a.txt\n    b.txt\n    c.txt", p);
            Assert.DoesNotContain("d.txt", p);
            Put("secrets/first-login.txt");
            // Once secrets/first-login.txt exists, no package problem is reported at all.
            Assert.Null(Setup.PackageProblem(root));
        }

        [Fact]
        public void PackageProblemRefusesASpaceOnlyWhileTheInstallIsAhead()
        {
            string spaced = Path.Combine(root, "my games");
            Directory.CreateDirectory(Path.Combine(spaced, "repack"));
            // A space in the path is fine while nothing is left to install.
            Assert.Null(Setup.PackageProblem(spaced));
            File.WriteAllText(Path.Combine(spaced, "repack", "install.ps1"), "");
            Directory.CreateDirectory(Path.Combine(spaced, "mysql", "bin"));
            File.WriteAllText(Path.Combine(spaced, "mysql", "bin", "mysqld.exe"), "");
            // With the installer and mysqld.exe both present, the install is still ahead, and the
            // problem names the spaced path.
            Assert.Contains(spaced, Setup.PackageProblem(spaced));
        }

        [Fact]
        public void NeedsChoiceAsksAnUnmadeInstallOrAListlessLauncherUntilAModeIsSaved()
        {
            // An empty root has neither a server list nor a saved mode, so the user must choose.
            Assert.True(Setup.NeedsChoice(root));
            Put("config/launcher-servers.json", "[]");
            // A server list alone reads as a launcher-only copy and needs no choice.
            Assert.False(Setup.NeedsChoice(root));
            Put("repack/install.ps1");
            Put("mysql/bin/mysqld.exe");
            // Install files make the root an unmade install, which asks again.
            Assert.True(Setup.NeedsChoice(root));
            Put("config/launcher-mode.txt", "other\r\n");
            // An unknown mode reads as none, so the question stays.
            Assert.Null(Setup.LaunchMode(root));
            Assert.True(Setup.NeedsChoice(root));
            Put("config/launcher-mode.txt", " own \r\n");
            // The saved mode is trimmed of spaces and line ends.
            Assert.Equal("own", Setup.LaunchMode(root));
            Assert.False(Setup.NeedsChoice(root));
        }

        [Fact]
        public void UntestedBuildsAreNewerThanEveryKnownOneAndOfTheRealmsPatch()
        {
            string[] known = Setup.KnownBuilds;
            string realm = Setup.RealmVersion;
            try
            {
                Setup.KnownBuilds = new[] { "70862", "70880" };
                Setup.RealmVersion = "10.2.7";
                // Commas and spaces count as separators, and the build is returned when the
                // version matches RealmVersion and the build is newer than every known build.
                Assert.Equal(70900, Setup.UntestedCandidate("10,2,7, 70900"));
                Assert.Equal(-1, Setup.UntestedCandidate("10.2.7.70880"));
                Assert.Equal(-1, Setup.UntestedCandidate("10.2.8.70900"));
                // -1 for a known build, another patch, or a bare build with no version.
                Assert.Equal(-1, Setup.UntestedCandidate("70900"));
                Put("config/untested-builds.txt", "10.2.7.70900\n10.2.7.70870\n10.2.6.70950\njunk\n10.2.7.70900\n10.2.7.70910\n");
                // Junk lines, other patches and builds not newer than every known one are dropped,
                // and a duplicate is kept once, in file order.
                Assert.Equal(new List<string> { "70900", "70910" }, Setup.UntestedBuilds(Path.Combine(root, "config")));
            }
            finally { Setup.KnownBuilds = known; Setup.RealmVersion = realm; }
        }

        string Client(string name, string build)
        {
            // A header row and a data row separated by '|', with the version in the second column.
            return Path.GetDirectoryName(Put(name + "/.build.info", "Branch!STRING:0|Version!STRING:0\neu|10.2.7." + build + "\n"));
        }

        [Fact]
        public void ClientsSortByBuildThenRegistrationThenBackupAndTieOnAllThree()
        {
            string best = Setup.AcceptedBuilds[0], older = Setup.AcceptedBuilds[1];
            string old = Client("old", older), none = Client("none", "1"), copy = Client("wow-backup", best),
                a = Client("a", best), b = Client("b", best), reg = Client("reg", best);
            List<string> found = new List<string> { old, none, copy, a, b, reg }, registered = new List<string> { reg };
            List<string> sorted = Setup.SortClients(found, registered);
            // The best accepted build comes first, and among those the registered client leads.
            // Other clients follow by path, then the backup copy, then the older accepted build,
            // and the unknown build comes last.
            Assert.Equal(new List<string> { reg, a, b, copy, old, none }, sorted);
            // Ties are the clients equal to the first on build, registration and backup, so a
            // registered leader stands alone.
            Assert.Equal(new List<string> { reg }, Setup.Ties(sorted, registered));
            // With none registered, a, b and reg tie, and the backup copy does not.
            Assert.Equal(new List<string> { a, b, reg }, Setup.Ties(Setup.SortClients(found, new List<string>()), new List<string>()));
            // A list holding only a client with an unaccepted build gives no ties.
            Assert.Empty(Setup.Ties(new List<string> { none }, registered));
        }

        [Fact]
        public void MovedFromTakesTheMarkerElseTheOldRootOfTheServersOwnPaths()
        {
            Put("server/bnetserver.conf", "DataDir = \"./data\"\nCertificatesFile = \"C:/wow/certs/chain.pem\"\n");
            // An absolute certificate path gives the old root, the folder above certs, with
            // backslashes; the relative DataDir is passed over.
            Assert.Equal("C:\\wow", Setup.MovedFrom(root));
            Put("config/moved-from.txt", "\n  D:\\old  \n");
            // The marker file wins over the config, trimmed and with blank lines skipped.
            Assert.Equal("D:\\old", Setup.MovedFrom(root));
            File.Delete(Path.Combine(root, "config", "moved-from.txt"));
            Put("server/bnetserver.conf", "PrivateKeyFile = \"C:/wow/certs/other.key\"\n");
            // A private key path alone does not reveal the old root.
            Assert.Null(Setup.MovedFrom(root));
        }
    }
}
