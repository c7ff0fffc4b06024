// Shared by the stand-ins that make names resolve to this machine while they run (cloudflared,
// tunnelweb): their lines in /etc/hosts end with "# <tag> <pid>".
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

static class StubHosts
{
    const string HostsFile = "/etc/hosts";

    /// <summary>Drops this process's line and those of stand-ins of the tag no longer running, then adds line (null: none).</summary>
    public static void Set(string tag, string line)
    {
        string mark = "# " + tag + " " + Process.GetCurrentProcess().Id;
        var keep = new List<string>();
        foreach (string l in File.ReadAllLines(HostsFile))
        {
            Match m = Regex.Match(l, "# " + Regex.Escape(tag) + @" (\d+)$");
            if (!m.Success || (!l.EndsWith(mark) && Directory.Exists("/proc/" + m.Groups[1].Value))) keep.Add(l);
        }
        if (line != null) keep.Add(line + " " + mark);
        File.WriteAllLines(HostsFile, keep.ToArray());
    }
}
