/*
 * Checks LocalConf.Write, which keeps a block of settings under a marker line in the worldserver's
 * local override file. It also checks Local, which decides where that file lives. Write creates
 * the file and its section when they are missing, and otherwise replaces the block where it
 * stands. Earlier duplicate keys and a second section header are turned into comments, and Write
 * returns how many lines it turned off. Two override files in config can move the file to another
 * server folder or give it another name. When they name something unusable, the defaults are used.
 */
using System.IO;
using TelroTia;
using Xunit;

namespace TelroTia.Tests
{
    public class LocalConfTests : ConfRoot
    {
        /// <summary>
        /// The keys are paired by position with the values array passed to Write.
        /// </summary>
        static readonly string[] Xp = { "Rate.XP.Kill" };

        [Fact]
        public void WriteMakesTheSectionThenRewritesTheBlockInItsPlace()
        {
            LocalConf.Write(root, GameSettings.Mark, "", Xp, new[] { "2" });
            Assert.Equal(new[] { "[worldserver]", GameSettings.Mark, "Rate.XP.Kill = 2",
                "# Your own settings. Anything here overrides the realm settings and survives updates." }, Lines(Local));

            Conf(Path.GetFileName(Local), "[worldserver]", "A = 1", GameSettings.Mark, "Rate.XP.Kill = 2", "B = 2");
            LocalConf.Write(root, GameSettings.Mark, "", Xp, new[] { "3" });
            // Only the value in the existing block changes, and the lines before and after it stay
            // where they were.
            Assert.Equal(new[] { "[worldserver]", "A = 1", GameSettings.Mark, "Rate.XP.Kill = 3", "B = 2" }, Lines(Local));
            // The file as it was before the rewrite is kept beside it as .bak.
            Assert.Contains("Rate.XP.Kill = 2", Lines(Local + ".bak"));
        }

        [Fact]
        public void WriteTurnsOffEarlierDuplicatesAndASecondHeader()
        {
            Conf(Path.GetFileName(Local), "[worldserver]", "A = 1", "a = 2", "[worldserver]", "B = 1");
            // Two lines are turned off: "A = 1", because "a = 2" sets the same key later
            // regardless of case, and the second header. The new block goes right after the first
            // header.
            Assert.Equal(2, LocalConf.Write(root, GameSettings.Mark, "", Xp, new[] { "2" }));
            Assert.Equal(new[] { "[worldserver]", GameSettings.Mark, "Rate.XP.Kill = 2",
                "# A = 1   (set again further down; the later line is used)", "a = 2",
                "# [worldserver]   (a second one stops the server; turned off by the launcher)", "B = 1" }, Lines(Local));
        }

        [Fact]
        public void OverridesNameTheServerFolderAndTheLaunchersFile()
        {
            Directory.CreateDirectory(Path.Combine(root, "test-server"));
            Directory.CreateDirectory(Path.Combine(root, "config"));
            // The comment line is skipped, and the next line names a server folder under root.
            File.WriteAllLines(Path.Combine(root, "config", "server-dir.txt"), new[] { "# a second server", "test-server" });
            File.WriteAllLines(Path.Combine(root, "config", "local-conf-name.txt"), new[] { "mine.conf" });
            Assert.Equal(Path.Combine(root, "test-server", "worldserver.conf.d", "mine.conf"), Local);

            File.WriteAllLines(Path.Combine(root, "config", "server-dir.txt"), new[] { "gone" });
            File.WriteAllLines(Path.Combine(root, "config", "local-conf-name.txt"), new[] { "../up.conf" });
            // A server folder that does not exist and a name that climbs out of its folder both
            // fall back to the defaults.
            Assert.Equal(Path.Combine(root, "server", "worldserver.conf.d", "zz-9-local.conf"), Local);
        }
    }
}
