using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace DalbeVan.Tests
{
    public class AutoTests
    {
        internal static int Run(params string[] args)
        {
            var psi = new ProcessStartInfo("mono", "\"" + typeof(DalbeVan.Program).Assembly.Location + "\" " + string.Join(" ", args));
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            using (var p = Process.Start(psi))
            {
                p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        [Fact]
        public void AutoGivesTwoForAMissingFolder()
        {
            Assert.Equal(2, Run("--auto", "\"" + Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + "\"", "--no-run"));
        }
    }
}
