/*
 * Traces LogTail over one log. The first ReadNew(4) on "0123456789" gives only the last four
 * characters, "6789". Later reads give everything appended, even seven characters, so the limit
 * applies only to the first read.
 */
using System.IO;
using ForeverLauncher;
using Xunit;

namespace ForeverLauncher.Tests
{
    public class LogTailTests
    {
        [Fact]
        public void FollowsAGrowingLogThroughItsRotation()
        {
            string log = Path.Combine(LocalConfigTests.TempDir(), "Server.log");
            File.WriteAllText(log, "0123456789");
            var tail = new LogTail(log);
            Assert.Equal("6789", tail.ReadNew(4));
            File.AppendAllText(log, "\nsaved\n");
            Assert.Equal("\nsaved\n", tail.ReadNew(4));
            Assert.Equal("", tail.ReadNew(4));

            // The file is rewritten shorter, then deleted, then recreated longer. Each time the
            // new file is read whole from its start, and a missing file reads as empty instead of
            // failing.
            File.WriteAllText(log, "new\n");
            Assert.Equal("new\n", tail.ReadNew(4));
            File.Delete(log);
            Assert.Equal("", tail.ReadNew(4));
            File.WriteAllText(log, "a longer new log\n");
            Assert.Equal("a longer new log\n", tail.ReadNew(4));
        }
    }
}
