using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace TelroTia {

// Everything the launcher does to a computer lives here: the setup that runs from the launcher, the check that stops
// a too-new client, and finding the WoW client.
public static class Setup {
    public static string[] AcceptedBuilds = new string[] { "70862", "70840", "70790", "70755", "70707", "70685", "70658", "70634", "70630", "70532" };
    public static string[] KnownBuilds = new string[0];   // the build the realm serves plus the ones listed in the repack's client-builds.txt
    public static string RealmVersion = null;             // N.N.N - the patch this realm serves, from the auth SQL scripts
    public static string[] LatestBuilds = new string[0];  // the builds listed in client-builds-latest.txt
    public static string LatestVersion = null;            // the version named in the header of client-builds-latest.txt
    public static string InstalledVersion = null;         // the version of the installed server package
    public static string InstallHint { get { return Lang.T("build.hint"); } }
    public static void LoadAcceptedBuilds(string repackDir) {
        // What the server folder already accepts, plus the builds listed in the repack.
        List<string> accepted = new List<string>();
        try {
            DirectoryInfo parent = Directory.GetParent(repackDir.TrimEnd('\\', '/'));
            if (parent != null) foreach (string b in ServerBuilds(parent.FullName)) if (!accepted.Contains(b)) accepted.Add(b);
        } catch (Exception) { }
        // The build the realm serves and the ones people have tested.
        List<string> known = new List<string>();
        // RealmVersion is only set when a server folder exists above the repack folder. The
        // realm's build goes first, before the listed builds, so it is the first known build.
        try { DirectoryInfo root = Directory.GetParent(repackDir.TrimEnd('\\', '/')); string realmBuild = root == null ? null : RealmBuild(root.FullName); if (realmBuild != null) known.Add(realmBuild); if (root != null) RealmVersion = RealmVersionOf(root.FullName, realmBuild); } catch (Exception) { }
        try {
            foreach (string line in File.ReadAllLines(Path.Combine(repackDir, "client-builds.txt"))) {
                // One digits-only line feeds both lists: accepted decides what a client may run,
                // known sets the limit for untested builds.
                if (Regex.IsMatch(line.Trim(), @"^\d+$") && !accepted.Contains(line.Trim())) accepted.Add(line.Trim());
                if (Regex.IsMatch(line.Trim(), @"^\d+$") && !known.Contains(line.Trim())) known.Add(line.Trim());
            }
        } catch (Exception) { }
        KnownBuilds = known.ToArray();
        string serverConfig = Path.Combine(Path.GetDirectoryName(repackDir.TrimEnd('\\', '/')), "config");
        // What this realm has accepted for itself, without waiting for a new setup.
        foreach (string build in UntestedBuilds(serverConfig)) if (!accepted.Contains(build)) accepted.Add(build);
        // With nothing found, the built-in list stays in place.
        if (accepted.Count > 0) AcceptedBuilds = accepted.ToArray();
        LoadLatestBuilds(serverConfig);
    }

    // The build the realm serves: the last gamebuild the auth SQL scripts set.
    static string RealmBuild(string root) {
        string build = null;
        // Sort by path, not by modification time: updating a file changes its time and the sort would change with it.
        List<string> scripts = new List<string>(Directory.GetFiles(Path.Combine(root, "sql", "custom", "auth"), "*.sql"));
        scripts.Sort(StringComparer.OrdinalIgnoreCase);
        foreach (string script in scripts) {
            // Within one script the last SET wins; since every script is read in order, the last
            // script that sets it wins overall.
            MatchCollection found = Regex.Matches(File.ReadAllText(script), @"(?i)SET\s+`?gamebuild`?\s*=\s*(\d+)");
            if (found.Count > 0) build = found[found.Count - 1].Groups[1].Value;
        }
        return build;
    }
    static string RealmVersionOf(string root, string realm) {
        if (realm == null) return null;
        string version = null;
        List<string> scripts = new List<string>(Directory.GetFiles(Path.Combine(root, "sql", "custom", "auth"), "*.sql"));
        scripts.Sort(StringComparer.OrdinalIgnoreCase);
        foreach (string script in scripts) {
            // The row is found by the build it names.
            MatchCollection found = Regex.Matches(File.ReadAllText(script), @"\(\s*" + realm + @"\s*,\s*(\d+)\s*,\s*(\d+)\s*,\s*(\d+)\s*,");
            if (found.Count > 0) { GroupCollection m = found[found.Count - 1].Groups; version = m[1].Value + "." + m[2].Value + "." + m[3].Value; }
        }
        return version;
    }
    static int KnownMax() { int max = 0; int n; foreach (string build in KnownBuilds) if (int.TryParse(build, out n) && n > max) max = n; return max; }

    // The builds this computer has accepted before: each line of untested-builds.txt is N.N.N.build, and only builds
    // newer than every known one and of the patch the realm serves count.
    public static List<string> UntestedBuilds(string configDir) {
        List<string> untested = new List<string>();
        try {
            string file = Path.Combine(configDir, "untested-builds.txt");
            if (!File.Exists(file)) return untested;
            // KnownMax is 0 when no build is known, so every listed build is then above it.
            int max = KnownMax();   // at the highest known build or below there is nothing the realm does not accept yet
            foreach (string line in File.ReadAllLines(file)) {
                Match m = Regex.Match(line.Trim(), @"^(\d+\.\d+\.\d+)\.(\d+)$");
                int build;
                // Only lines of the form N.N.N.build count. A build at or below the highest known
                // one is already covered, and while RealmVersion is unknown a line of any patch is
                // taken.
                if (m.Success && int.TryParse(m.Groups[2].Value, out build) && build > max && (RealmVersion == null || m.Groups[1].Value == RealmVersion) && !untested.Contains(m.Groups[2].Value)) untested.Add(m.Groups[2].Value);   // a registration from another patch never stretches this realm
            }
        } catch (Exception) { }
        return untested;
    }
    // The build number of a version of the realm's patch that is newer than anything known, -1 otherwise.
    public static int UntestedCandidate(string version) {
        if (string.IsNullOrEmpty(version)) return -1;
        // Commas and spaces are normalized first, so "10,2,7,70900" and "10.2.7. 70900" read the
        // same as "10.2.7.70900".
        Match m = Regex.Match(version.Replace(',', '.').Replace(" ", ""), @"^(\d+\.\d+\.\d+)\.(\d+)$");
        int build;
        // With "10.2.7.70900", the realm on 10.2.7 and 70862 as the highest known build, this
        // returns 70900; with the realm on another patch it returns -1.
        if (!m.Success || !int.TryParse(m.Groups[2].Value, out build) || RealmVersion == null || m.Groups[1].Value != RealmVersion || build <= KnownMax()) return -1;
        return build;
    }
    // Asks whether to accept an untested build; accepting records it in untested-builds.txt.
    public static bool AskUntested(System.Windows.Forms.IWin32Window owner, string configDir, string gameDir, int build) {
        string question = gameDir == null ? Lang.T("build.untested.host", new object[] { build, string.Join(" / ", KnownBuilds) }) : Lang.T("build.untested", new object[] { gameDir, build, string.Join(" / ", KnownBuilds) });
        // No is the default button, so pressing Enter does not accept an untested build.
        if (MessageBox.Show(owner, question, Lang.T("build.untested.title"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) != DialogResult.Yes) return false;
        try {
            System.IO.Directory.CreateDirectory(configDir);
            // Written as RealmVersion.build, the form UntestedBuilds reads back. With RealmVersion
            // still null the line starts with just "." and UntestedBuilds will not match it.
            System.IO.File.AppendAllText(System.IO.Path.Combine(configDir, "untested-builds.txt"), RealmVersion + "." + build + "\r\n");
        } catch (Exception ex) { MessageBox.Show(owner, ex.Message, Lang.T("app")); return false; }
        return true;
    }
    // A setup that actually finished accepts this build; its registration is no longer needed.
    public static void RemoveUntested(string configDir, string build) {
        try {
            string file = Path.Combine(configDir, "untested-builds.txt");
            if (!File.Exists(file)) return;
            List<string> rest = new List<string>();
            // Drops every line ending in "." plus the build, whatever patch it names, and drops
            // blank lines too. When nothing is left the file is deleted rather than left empty.
            foreach (string line in File.ReadAllLines(file)) if (line.Trim().Length > 0 && !line.Trim().EndsWith("." + build)) rest.Add(line.Trim());
            if (rest.Count > 0) File.WriteAllLines(file, rest.ToArray()); else File.Delete(file);
        } catch (Exception) { }
    }
    // The builds this server is already set up for: the build the realm serves and the Realm.AlsoAcceptBuilds
    // of the server folder's bnetserver.conf.
    public static List<string> ServerBuilds(string root) {
        List<string> builds = new List<string>();
        try { string build = RealmBuild(root); if (build != null) builds.Add(build); } catch (Exception) { }
        try {
            foreach (string line in File.ReadAllLines(Path.Combine(root, "server", "bnetserver.conf"))) {
                Match m = Regex.Match(line, "^\\s*Realm\\.AlsoAcceptBuilds\\s*=\\s*\"?([\\d,\\s]*)\"?");
                if (m.Success) foreach (string b in m.Groups[1].Value.Split(',')) if (Regex.IsMatch(b.Trim(), @"^\d+$") && !builds.Contains(b.Trim())) builds.Add(b.Trim());
            }
        } catch (Exception) { }
        return builds;
    }
    public static void LoadLatestBuilds(string configDir) {
        // The newest published version and the builds it was published on. Without the file the current values stay.
        try {
            List<string> builds = new List<string>(); string version = null;
            foreach (string raw in File.ReadAllLines(Path.Combine(configDir, "client-builds-latest.txt"))) {
                string line = raw.Trim();
                // Only the first line starting with '#' counts as the header; later '#' lines are
                // ignored. Leading '#' and space characters are removed, so "# 10.2.7" gives
                // "10.2.7".
                if (version == null && line.StartsWith("#")) { version = line.TrimStart('#',' '); continue; }
                if (Regex.IsMatch(line, @"^\d+$")) builds.Add(line);
            }
            // Both values are replaced together and only after the whole file was read, so a read
            // error keeps the old pair.
            LatestBuilds = builds.ToArray(); LatestVersion = version;
        } catch (Exception) { }
    }
    // A third indication beneath the two text lines: whether this client was left behind, moved ahead, or is maintained here.
    public static string BuildAdvice(string build) {
        // Only the trailing digits are taken, so "10.2.7.70862" and "70862" give the same build; a
        // missing build gives an empty string, which parses as no number.
        string n = build == null ? "" : Regex.Match(build, @"(\d+)$").Groups[1].Value;
        // A build that the newest published package lists, while the installed package is older,
        // means that package is the answer.
        if (LatestVersion != null && LatestVersion != InstalledVersion) foreach (string b in LatestBuilds) if (b == n) return Lang.T("build.newer.update", new object[] { LatestVersion, n });
        // The newest build the realm accepts, compared numerically.
        int max = 0; foreach (string b in AcceptedBuilds) { int v; if (int.TryParse(b, out v) && v > max) max = v; }
        int num; if (int.TryParse(n, out num) && num > max) return Lang.T("build.newer.wait", new object[] { n });
        // The first accepted build is named as the one to use.
        return Lang.T("build.older", new object[] { AcceptedBuilds.Length > 0 ? AcceptedBuilds[0] : "" });
    }
    public static string AskOtherBuild(string gameDir, string build, string question) {
        return Lang.T("build.ask", new object[] { gameDir, build == null ? "?" : build, string.Join(" / ", AcceptedBuilds), BuildAdvice(build), question });
    }
    public static int BuildRank(string version) {
        // Returns the index in AcceptedBuilds. -1 when not recognized.
        if (string.IsNullOrEmpty(version)) return -1;
        string v = version.Replace(',', '.').Replace(" ", "");
        for (int i = 0; i < AcceptedBuilds.Length; i++)
            if (v == AcceptedBuilds[i] || v.EndsWith("." + AcceptedBuilds[i])) return i;
        return -1;
    }
    // The Version of each product .build.info lists; empty when it cannot be read.
    public static List<string> FolderVersions(string dir) {
        List<string> versions = new List<string>();
        try {
            string[] lines = File.ReadAllLines(Path.Combine(dir, ".build.info"));
            string[] header = lines[0].Split('|');
            int col = -1;
            // The header names each column as Name!Type, so only the part before '!' is compared.
            // The last Version column found is the one used.
            for (int i = 0; i < header.Length; i++) if (header[i].Split('!')[0] == "Version") col = i;
            if (col < 0) return versions;
            for (int l = 1; l < lines.Length; l++) {
                string[] f = lines[l].Split('|');
                if (f.Length > col) versions.Add(f[col].Trim());
            }
        } catch (Exception) { }
        return versions;
    }
    public static int FolderRank(string dir) {
        // The best build this folder has accepted. .build.info lists several products, so every Version column is looked at.
        int best = -1;
        foreach (string version in FolderVersions(dir)) {
            int r = BuildRank(version);
            // The lowest index wins, because earlier entries in AcceptedBuilds rank higher.
            if (r >= 0 && (best < 0 || r < best)) best = r;
        }
        return best;   // -1 for "does not match"
    }
    // The largest untested build of the realm's patch that this client holds, -1 when there is none.
    public static int FolderUntested(string dir) {
        int best = -1;
        foreach (string version in FolderVersions(dir)) {
            int build = UntestedCandidate(version);
            if (build > best) best = build;
        }
        return best;
    }

    public static string FindRoot() {
        string here = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\');
        if (Directory.Exists(Path.Combine(here, "repack"))) return here;
        // Started from inside the repack folder itself, the package root is its parent.
        if (string.Equals(Path.GetFileName(here), "repack", StringComparison.OrdinalIgnoreCase) && Directory.GetParent(here) != null)
            return Directory.GetParent(here).FullName;
        return here;
    }

    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    static extern bool DeleteFileW(string path);

    // Files that came through a download carry an NTFS Zone.Identifier stream (Mark of the Web), which keeps their
    // scripts from running under a restrictive execution policy. The stream is deleted from scripts and programs of the package.
    public static int UnblockPackage(string root) {
        int done = 0;
        foreach (string dirToScan in new string[] { root, Path.Combine(root, "repack"), Path.Combine(root, "mysql\\bin"), Path.Combine(root, "server") }) {
            try {
                if (!Directory.Exists(dirToScan)) continue;
                foreach (string f in Directory.GetFiles(dirToScan)) {
                    string ext = Path.GetExtension(f).ToLowerInvariant();
                    if (ext != ".ps1" && ext != ".cmd" && ext != ".bat" && ext != ".exe" && ext != ".dll") continue;
                    // DeleteFileW on the ":Zone.Identifier" stream removes only that stream, not
                    // the file, and returns false when the file has no such stream. Only true
                    // deletions are counted.
                    try { if (DeleteFileW(f + ":Zone.Identifier")) done++; }
                    catch (Exception) { }   // no mark on this file - the normal case
                }
            } catch (Exception) { }
        }
        return done;
    }

    public static string PackageProblem(string root) {
        // Running from inside the temp folder: a zip opened without extracting it.
        try {
            // The trailing separator keeps a sibling folder whose name starts with the temp
            // folder's name from matching.
            string tempRoot = Path.GetFullPath(Path.GetTempPath()).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            string baseDir = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory);
            if (baseDir.StartsWith(tempRoot, StringComparison.OrdinalIgnoreCase))
                return Lang.T("pkg.temp", new object[] { baseDir.TrimEnd('\\', '/') });
        } catch (Exception) { }
        // A package that did not arrive whole - named by what is missing.
        if (LauncherOnly(root) || NoSetup(root) || File.Exists(Path.Combine(root, "secrets", "first-login.txt"))) return null;
        List<string> missing = MissingPackageFiles(root);
        if (missing.Count > 0) {
            // At most three names are shown, while the count still reports all of them.
            List<string> show = missing.GetRange(0, Math.Min(3, missing.Count));
            return Lang.T("pkg.missing", new object[] { missing.Count, "    " + string.Join("\n    ", show.ToArray()) });
        }
        if (NeedsInstall(root) && Regex.IsMatch(root, @"\s")) return Lang.T("pkg.spaces", new object[] { root });
        return null;
    }

    // The package against the manifest packaging wrote: every listed file, and the size it must have arrived with.
    public static List<string> MissingPackageFiles(string root) {
        List<string> missing = new List<string>();
        try {
            string manifest = Path.Combine(root, "repack", "package-files.txt");
            // Once mysql-data exists, setup has run and files may have changed, so the manifest is
            // no longer checked.
            if (!File.Exists(manifest) || Directory.Exists(Path.Combine(root, "mysql-data"))) return missing;
            foreach (string line in File.ReadAllLines(manifest)) {
                string[] p = line.Split(new char[] { '\t' }, 2);
                // Each line is size, a tab, then the relative path; lines that do not fit that
                // form are skipped.
                long size; if (p.Length != 2 || !long.TryParse(p[0], out size) || p[1].Trim().Length == 0) continue;
                string rel = p[1].Trim();
                FileInfo f = new FileInfo(Path.Combine(root, rel.Replace('\\', Path.DirectorySeparatorChar)));
                if (!f.Exists || f.Length != size) missing.Add(rel);
            }
        } catch (Exception) { }
        return missing;
    }

    public static bool NeedsInstall(string root) {
        // The package's setup script and database are there, but the first setup has not finished yet.
        return File.Exists(Path.Combine(root, "repack\\install.ps1")) && File.Exists(Path.Combine(root, "mysql\\bin\\mysqld.exe")) && !File.Exists(Path.Combine(root, "secrets", "first-login.txt"));
    }
    public static string LaunchMode(string root) {
        // Only "join" or "own" count; any other content or an unreadable file means no mode.
        try { string m = File.ReadAllText(Path.Combine(root, "config", "launcher-mode.txt")).Trim(); return m == "join" || m == "own" ? m : null; } catch (Exception) { return null; }
    }
    public static bool NoSetup(string root) { return LaunchMode(root) != null; }
    public static void SetLaunchMode(string root, string mode) {
        string path = Path.Combine(root, "config", "launcher-mode.txt");
        // A null mode deletes the file, which returns the launcher to asking.
        try { if (mode != null) { Directory.CreateDirectory(Path.GetDirectoryName(path)); File.WriteAllText(path, mode + "\r\n", Encoding.ASCII); } else File.Delete(path); } catch (Exception) { }
    }
    public static bool LauncherOnly(string root) { return !Directory.Exists(Path.Combine(root, "repack")); }   // downloaded release: no repack setup around it
    public static bool HasOwnServer(string root) {
        // server + database together, not the mere presence of some folder
        return File.Exists(Path.Combine(root, "secrets", "first-login.txt")) || (File.Exists(Path.Combine(root, "server", "worldserver.exe")) && File.Exists(Path.Combine(root, "server", "worldserver.conf")) && File.Exists(Path.Combine(root, "server", "bnetserver.conf")) && Directory.Exists(Path.Combine(root, "mysql-data", "auth")) && File.Exists(Path.Combine(root, "certs", "chain.pem")));
    }

    // A server folder that was copied to another place still carries the old absolute paths in its configuration.
    // The source folder is read from config/moved-from.txt, otherwise from those paths.
    static readonly string[,] InstallPathEndings = { { "CertificatesFile", @"/certs/chain.pem" }, { "PrivateKeyFile", @"/certs/server.key" }, { "DataDir", @"/server/data" }, { "MySQLExecutable", @"/mysql/bin/mysql.exe" }, { "SourceDirectory", "" } };
    static readonly Regex ConfLine = new System.Text.RegularExpressions.Regex("^\\s*(\\w+)\\s*=\\s*\"?(.*?)\"?\\s*$");
    // Paths are slash-normalized before comparing
    static string Fwd(string path) { return path.Replace('\\', '/').TrimEnd('/'); }
    public static string MovedFrom(string root) {
        string here = Fwd(Path.GetFullPath(root));
        try {
            string marker = Path.Combine(root, "config", "moved-from.txt");
            // The first line that is not blank in the marker file wins over anything read from the
            // configuration.
            if (File.Exists(marker)) foreach (string line in File.ReadAllLines(marker)) if (line.Trim().Length > 0) return line.Trim();
        } catch (Exception) { }
        foreach (string conf in new string[] { "bnetserver.conf", "worldserver.conf" }) {
            string path = Path.Combine(root, "server", conf);
            string[] lines;
            try { if (!File.Exists(path)) continue; lines = File.ReadAllLines(path); } catch (Exception) { continue; }
            foreach (string line in lines) {
                Match m = ConfLine.Match(line);
                if (!m.Success) continue;
                for (int i = 0; i < InstallPathEndings.GetLength(0); i++) {
                    if (m.Groups[1].Value != InstallPathEndings[i, 0]) continue;
                    string value = m.Groups[2].Value.Replace('\\', '/');
                    string ending = InstallPathEndings[i, 1];
                    // Only absolute drive paths ending in the expected suffix are used, and the
                    // first key that matches ends the search for that line either way.
                    if (!Regex.IsMatch(value, "^[A-Za-z]:/") || !value.EndsWith(ending, StringComparison.OrdinalIgnoreCase)) break;
                    // The suffix is cut off to leave the old package root, for example
                    // C:/wow/certs/chain.pem gives C:/wow. SourceDirectory has an empty suffix and
                    // is taken whole.
                    string candidate = Fwd(value.Substring(0, value.Length - ending.Length));
                    // A path that still points at this folder means nothing was moved.
                    if (candidate.Length > 0 && !string.Equals(candidate, here, StringComparison.OrdinalIgnoreCase)) return candidate.Replace('/', '\\');
                    break;
                }
            }
        }
        return null;
    }
    public static bool NeedsChoice(string root) {
        // Whether the launcher has to ask how it is meant to be used
        if (NoSetup(root)) return false;
        if (NeedsInstall(root)) return true;
        return LauncherOnly(root) && !File.Exists(Path.Combine(root, "config", "launcher-servers.json"));
    }
    public static string DownloadPage(string root) {
        string repo = "example-user/example-playerbots";
        try { string r = File.ReadAllLines(Path.Combine(root, "repack", "release-source.txt"))[0].Trim(); if (r.Length > 0) repo = r; } catch (Exception) { }
        return "https://github.com/" + repo + "/releases/latest";
    }
    public static bool IsAdmin() {
        using (WindowsIdentity id = System.Security.Principal.WindowsIdentity.GetCurrent()) return new WindowsPrincipal(id).IsInRole(WindowsBuiltInRole.Administrator);
    }
    public static void Elevate(string root) {
        // A root that contains whitespace is not relaunched; the user is shown the same message as
        // the package check gives.
        if (Regex.IsMatch(root, @"\s")) {
            MessageBox.Show(Lang.T("pkg.spaces", new object[] { root }), Lang.T("app"));
            return;
        }
        // Relaunched with --setup: the launcher runs elevated and does the configuring itself.
        try { Process.Start(new ProcessStartInfo(Application.ExecutablePath, "--setup") { Verb = "runas", UseShellExecute = true }); }
        catch (System.ComponentModel.Win32Exception) { MessageBox.Show("Setup needs your permission to continue (it trusts the local server certificate and adds one line to the hosts file).\n\nOpen the launcher again and press Yes.", "WoW Forever Bots"); }
    }

    /// <summary>
    /// Each word must stand apart from other letters, so "Backups" and "old_copy" match but "Bold"
    /// does not.
    /// </summary>
    static readonly Regex BackupName = new Regex(@"(^|[^a-z])(backups?|bak|old|copy|kopie|sicherung)([^a-z]|$)", RegexOptions.IgnoreCase);
    public static bool IsBackupPath(string dir) { return !string.IsNullOrEmpty(dir) && BackupName.IsMatch(dir); }

    // The client folder is the one holding .build.info: the given folder or its parent.
    public static string ClientBase(string dir) {
        try {
            if (string.IsNullOrEmpty(dir)) return null;
            dir = dir.Replace('/', '\\').TrimEnd('\\');
            // Anything shorter than "C:\" is not a client folder.
            if (dir.Length < 3) return null;
            if (File.Exists(Path.Combine(dir, ".build.info"))) return dir;
            string parent = Path.GetDirectoryName(dir);
            if (!string.IsNullOrEmpty(parent) && File.Exists(Path.Combine(parent, ".build.info"))) return parent;
        } catch (Exception) { }
        return null;
    }

    static bool SameDir(string a, string b) { return a != null && b != null && string.Equals(a.TrimEnd('\\'), b.TrimEnd('\\'), StringComparison.OrdinalIgnoreCase); }
    static bool ListHas(List<string> list, string d) { foreach (string a in list) if (SameDir(a, d)) return true; return false; }

    // Battle.net remembers installations in its product.db and in the uninstall registry. Both can be stale,
    // so a folder has to prove itself (.build.info) before it counts.
    public static List<string> BattleNetClients() {
        List<string> candidates = new List<string>();
        try {
            byte[] db = File.ReadAllBytes(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Battle.net\Agent\product.db"));
            // A drive path starts with a letter, a colon and a slash, and the byte before it holds
            // its length. Index 1 onward leaves room for that byte, and stopping two short keeps
            // the colon and slash reads inside the array.
            for (int i = 1; i < db.Length - 2; i++) {
                byte ch = db[i];
                if (!((ch >= 'A' && ch <= 'Z') || (ch >= 'a' && ch <= 'z'))) continue;
                if (db[i + 1] != ':' || (db[i + 2] != '/' && db[i + 2] != '\\')) continue;
                // A single length byte must stay below 128; a larger one is not counted as a
                // length here.
                int len = db[i - 1];
                if (len >= 128) continue;
                // A length of 128 or more spans two bytes: the earlier byte holds the low seven
                // bits and this byte the high ones, so bytes 0x85 then 0x02 give 5 + (2 << 7) =
                // 261.
                if (i >= 2 && db[i - 2] >= 128) len = (db[i - 2] & 127) + (len << 7);
                // Shorter than three bytes cannot hold even the drive prefix, and a length
                // reaching past the end of the file is dropped rather than read.
                if (len < 3 || i + len > db.Length) continue;
                candidates.Add(Encoding.UTF8.GetString(db, i, len));
                // Skips past the accepted path so its characters are not scanned again; the loop's
                // own increment adds the last one.
                i += len - 1;
            }
        } catch (Exception) { }
        string[] roots = new string[] { @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall", @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall" };
        foreach (RegistryKey hive in new RegistryKey[] { Registry.LocalMachine, Registry.CurrentUser }) {
            foreach (string root in roots) {
                try {
                    using (RegistryKey uninstall = hive.OpenSubKey(root)) {
                        if (uninstall == null) continue;
                        foreach (string name in uninstall.GetSubKeyNames()) {
                            using (RegistryKey product = uninstall.OpenSubKey(name)) {
                                if (product == null) continue;
                                string display = Convert.ToString(product.GetValue("DisplayName"));
                                string location = Convert.ToString(product.GetValue("InstallLocation"));
                                if (!string.IsNullOrEmpty(location) && display != null && display.IndexOf("World of Warcraft", StringComparison.OrdinalIgnoreCase) >= 0) candidates.Add(location);
                            }
                        }
                    }
                } catch (Exception) { }
            }
        }
        List<string> clients = new List<string>();
        foreach (string dir in candidates) {
            string client = ClientBase(dir);
            if (client != null && !ListHas(clients, client)) clients.Add(client);
        }
        return clients;
    }

    public static List<string> SortClients(List<string> dirs, List<string> registered) {
        // Accepted build first (newest first), then what Battle.net registered, then the genuine installation path before a backup copy, then where it was found.
        List<KeyValuePair<string, int[]>> ranked = new List<KeyValuePair<string, int[]>>();
        for (int i = 0; i < dirs.Count; i++) {
            int rank = FolderRank(dirs[i]);
            // An unrecognized build gets 99 so it sorts after every accepted rank; ranks are
            // indexes into AcceptedBuilds, where a lower index comes first.
            ranked.Add(new KeyValuePair<string, int[]>(dirs[i], new int[] { rank < 0 ? 99 : rank, ListHas(registered, dirs[i]) ? 0 : 1, IsBackupPath(dirs[i]) ? 1 : 0, i }));
        }
        // Compares the four keys in order and stops at the first that differs. The last key is the
        // original index, so equal folders keep the order they were found in.
        ranked.Sort(delegate(KeyValuePair<string, int[]> a, KeyValuePair<string, int[]> b) { for (int k = 0; k < 4; k++) if (a.Value[k] != b.Value[k]) return a.Value[k].CompareTo(b.Value[k]); return 0; });
        List<string> sorted = new List<string>();
        foreach (KeyValuePair<string, int[]> r in ranked) sorted.Add(r.Key);
        return sorted;
    }

    public static List<string> Ties(List<string> sorted, List<string> registered) {
        List<string> tied = new List<string>();
        // FolderRank is -1 for a first folder with no accepted build, and then no folder at all is
        // returned.
        if (sorted.Count == 0 || FolderRank(sorted[0]) < 0) return tied;   // nothing accepted at all - there is no best candidate
        int rank = FolderRank(sorted[0]);
        bool reg = ListHas(registered, sorted[0]);
        bool backup = IsBackupPath(sorted[0]);
        // Collects every folder that equals the first on the first three sort keys; only the
        // position where it was found sets them apart.
        foreach (string dir in sorted) if (FolderRank(dir) == rank && ListHas(registered, dir) == reg && IsBackupPath(dir) == backup) tied.Add(dir);
        return tied;
    }

    // The client a previous launcher setup recorded, with a note when the technician already confirmed it himself.
    public static string SavedClient(string configDir, out bool picked) {
        picked = false;
        try {
            string[] lines = File.ReadAllLines(Path.Combine(configDir, "client.txt"));
            if (lines.Length == 0 || lines[0].Trim().Length == 0) return null;
            picked = lines.Length > 1 && lines[1].Trim() == "picked";
            return lines[0].Trim();
        } catch (Exception) { return null; }
    }

    public static void SaveClient(string configDir, string dir, bool picked) {
        // Keeps the note the technician already wrote for the same folder.
        bool wasPicked;
        string saved = SavedClient(configDir, out wasPicked);
        // Once a folder was marked as picked, saving that same folder again keeps the mark.
        if (wasPicked && SameDir(saved, dir)) picked = true;
        Directory.CreateDirectory(configDir);
        File.WriteAllText(Path.Combine(configDir, "client.txt"), dir + (picked ? "\r\npicked" : "") + "\r\n", Encoding.UTF8);
    }

    // A remembered backup folder is replaced once a registered folder with an accepted build that is no backup appears.
    public static string BetterThanSaved(string configDir) {
        bool picked;
        string saved = SavedClient(configDir, out picked);
        // A folder the technician picked, or one that is no backup, is never replaced.
        if (saved == null || picked || !IsBackupPath(saved)) return null;
        List<string> registered = BattleNetClients();
        // A backup folder that Battle.net itself registered stays.
        if (ListHas(registered, ClientBase(saved))) return null;
        foreach (string dir in SortClients(registered, registered)) if (FolderRank(dir) >= 0 && !IsBackupPath(dir)) return dir;
        return null;
    }

    public static List<string> FindClients(List<string> registered) {
        // Searches the usual places and every fixed drive, three levels deep and at most 25 seconds.
        List<string> roots = new List<string>();
        roots.Add(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
        roots.Add(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads"));
        roots.Add(Environment.GetFolderPath(Environment.SpecialFolder.Personal));
        roots.Add(Path.Combine(Environment.GetEnvironmentVariable("PUBLIC") ?? @"C:\Users\Public", "Games"));
        roots.Add(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles));
        roots.Add(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86));
        foreach (DriveInfo drive in DriveInfo.GetDrives()) {
            try { if (drive.DriveType == DriveType.Fixed && drive.IsReady) roots.Add(drive.RootDirectory.FullName); } catch (Exception) { }
        }
        List<string> candidates = new List<string>();
        // Registered folders go first, so a search that runs out of time still returns them.
        foreach (string r in registered) if (!ListHas(candidates, r)) candidates.Add(r);
        Stopwatch clock = Stopwatch.StartNew();
        string[] skip = new string[] { "Windows", "$Recycle.Bin", "System Volume Information", "ProgramData", "node_modules", ".git" };
        foreach (string root in roots) {
            if (string.IsNullOrEmpty(root) || !Directory.Exists(root)) continue;
            Stack<KeyValuePair<string, int>> pending = new Stack<KeyValuePair<string, int>>();
            pending.Push(new KeyValuePair<string, int>(root, 0));
            // The 25 seconds cover every root together, not each one, so the later roots may not
            // be searched at all.
            while (pending.Count > 0 && clock.Elapsed.TotalSeconds < 25) {
                KeyValuePair<string, int> entry = pending.Pop();
                string dir = entry.Key;
                try {
                    if (File.Exists(Path.Combine(dir, ".build.info"))) {
                        // A client folder holds a _forever_ or _classic_beta_ folder or a Wow*.exe.
                        if (Directory.Exists(Path.Combine(dir, "_forever_")) || Directory.Exists(Path.Combine(dir, "_classic_beta_")) || Directory.GetFiles(dir, "Wow*.exe").Length > 0) {
                            if (!ListHas(candidates, dir)) candidates.Add(dir);
                            // Nothing below a client folder is searched.
                            continue;   // a client folder has no WoW client folder hidden inside it
                        }
                    }
                    // Depth 3 is still checked for .build.info but not opened further.
                    if (entry.Value >= 3) continue;   // do not descend too deep
                    foreach (string sub in Directory.GetDirectories(dir)) {
                        string name = Path.GetFileName(sub);
                        if (Array.IndexOf(skip, name) >= 0) continue;
                        pending.Push(new KeyValuePair<string, int>(sub, entry.Value + 1));
                    }
                } catch (Exception) { continue; }
            }
        }
        return SortClients(candidates, registered);
    }

}   // static class Setup
}   // namespace TelroTia
