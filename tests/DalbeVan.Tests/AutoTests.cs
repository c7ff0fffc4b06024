/*
 * Tests DalbeVan's --auto mode end to end by running its built assembly under mono as a separate
 * process, then checking the exit code and the files left in the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace DalbeVan.Tests
{
    public class AutoTests
    {
        internal static int Run(out string output, params string[] args)
        {
            // The arguments are joined with spaces and no quoting, so callers wrap paths in quotes
            // themselves, as both tests do.
            var psi = new ProcessStartInfo("mono", "\"" + typeof(DalbeVan.Program).Assembly.Location + "\" " + string.Join(" ", args));
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            using (var p = Process.Start(psi))
            {
                // Standard output is read to the end before WaitForExit, so a full pipe cannot
                // stall the child.
                output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        [Fact]
        public void AutoGivesTwoForAMissingFolder()
        {
            string output;
            // A fresh GUID folder name in the temp directory does not exist, and --auto must then
            // exit with 2.
            Assert.Equal(2, Run(out output, "--auto", "\"" + Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + "\"", "--no-run"));
        }

        [Fact]
        public void AutoWritesThePackageKeepingOneBackup()
        {
            string dir = Payload.NewDir(), output;
            File.WriteAllText(Path.Combine(dir, "README-70938.txt"), "old");
            File.WriteAllText(Path.Combine(dir, "README-70938.txt.bak-20000101-000000"), "older");
            // The folder starts with one README and one older backup. Afterwards exactly one
            // backup must remain, and it must hold the replaced "old" text, which shows the older
            // backup was pruned.
            int code = Run(out output, "--auto", "\"" + dir + "\"", "--no-run");
            Assert.Equal(0, code);
            Payload.AssertWritten(dir);
            string bak = Assert.Single(Directory.GetFiles(dir, "README-70938.txt.bak-*"));
            Assert.Equal("old", File.ReadAllText(bak));
        }
    }
}
