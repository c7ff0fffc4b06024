/*
 * Holds the launcher's local server settings and moves them between memory and a JSON file.
 * LocalConfigStore.Load reads the file through JavaScriptSerializer into a dictionary, unwraps one
 * optional outer level and copies the keys into a LocalConfig. It then fills gaps in a fixed
 * order: DetectBinDir when no parent directory was read, then Normalize to spread directories,
 * then AutoFillMysql to derive the MySQL paths, arguments and port. Save writes the same keys
 * back, taking the realm list from EffectiveRealms. Executable paths are computed on each read
 * from the directory fields, so they follow directory changes unless a full-path override is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;

namespace ForeverLauncher
{
    /// <summary>
    /// 本地服务器的路径/启动参数（存于 localservers.json）
    /// </summary>
    public sealed class LocalConfig
    {
        /// <summary>
        /// Diagnostic text from the last Load; empty when that load reported no problem.
        /// </summary>
        public string LoadProblem = "";
        // ---- 目录 ----
        public string MysqlDir = "";   // 装着 my.ini 的目录（含 mysql\bin\mysqld.exe）
        public string BnetDir = "";    // bnetserver.exe
        public string WorldDir = "";   // worldserver.exe

        // ---- 父目录 ----
        public string BinDir = "";   // 父目录（内含可执行文件）

        /// <summary>实际 exe 路径：由所在目录推断</summary>
        public string BnetExe => In(BnetDir, "bnetserver.exe");
        public string WorldExe => In(WorldDir, "worldserver.exe");
        public string MysqlDaemonExe
        {
            get
            {
                // A non-empty MysqlExe override wins; otherwise the path is built under MysqlDir,
                // and an empty MysqlDir gives an empty path through In.
                if (MysqlExe != "") return MysqlExe;
                return In(MysqlDir, Path.Combine("mysql", "bin", "mysqld.exe"));
            }
        }
        public string MysqlAdminPath
        {
            get
            {
                if (MysqlAdminExe != "") return MysqlAdminExe;
                return In(MysqlDir, Path.Combine("mysql", "bin", "mysqladmin.exe"));
            }
        }
        public string MysqlDefaultsFile
        {
            get
            {
                // An empty MysqlDir yields an empty string, which the MySQL argument builder in
                // LocalServer treats as having no defaults file.
                return MysqlDir == "" ? "" : Path.Combine(MysqlDir, "my.ini");
            }
        }

        // ---- 可覆盖的完整路径（留空则按目录推断）----
        public string MysqlExe = "";        // mysqld.exe 的完整路径；留空 = MysqlDir\mysql\bin\mysqld.exe
        public string MysqlArgs = "";       // 如 --defaults-file="D:\MySQL\my.ini" --console
        public string MysqlAdminExe = "";   // 留空 = MysqlDir\mysql\bin\mysqladmin.exe
        /// <summary>
        /// These defaults match the fallbacks Load passes to I, so a missing or non-numeric key
        /// gives the same value as a fresh object.
        /// </summary>
        public int MysqlPort = 3377;
        public int BnetPort = 1119;

        // ---- realm（多 realm 列表）----
        public string RealmName = "Normal";
        public string RealmConfig = "";
        public int RealmPort = 8085;
        /// <summary>多 realm 列表</summary>
        public List<RealmServerConfig> Realms = new List<RealmServerConfig>();

        /// <summary>日志目录：优先 worldserver 目录，其次 bnetserver 目录，最后父目录</summary>
        public string LogDir => WorldDir != "" ? WorldDir : (BnetDir != "" ? BnetDir : BinDir);

        /// <summary>生效的 realm 列表：Realms 为空时用旧的 RealmName/RealmConfig/RealmPort 单 realm 回退</summary>
        public List<RealmServerConfig> EffectiveRealms()
        {
            // Null entries are dropped; a list holding only nulls falls through to the
            // single-realm fallback, as does a null Realms.
            if (Realms != null && Realms.Count > 0)
            {
                var list = new List<RealmServerConfig>();
                foreach (var r in Realms)
                    if (r != null) list.Add(r);
                if (list.Count > 0) return list;
            }
            return new List<RealmServerConfig>
            {
                new RealmServerConfig
                {
                    // The fallback realm is always enabled and is named Normal when RealmName is
                    // null or empty.
                    Name = string.IsNullOrEmpty(RealmName) ? "Normal" : RealmName,
                    Config = RealmConfig,
                    Port = RealmPort,
                    Enabled = true
                }
            };
        }

        /// <summary>
        /// Order matters: the specific directories copy BinDir first, and only then is an empty
        /// BinDir derived from WorldDir or else BnetDir; MysqlDir never feeds BinDir. Example: with
        /// only WorldDir set, BinDir becomes WorldDir, while MysqlDir and BnetDir stay empty
        /// because the copy step already ran.
        /// </summary>
        public void Normalize()
        {
            // 未填细粒度时回落到父目录
            if (MysqlDir == "" && BinDir != "") MysqlDir = BinDir;
            if (BnetDir == "" && BinDir != "") BnetDir = BinDir;
            if (WorldDir == "" && BinDir != "") WorldDir = BinDir;
            // 自动推断父目录
            if (BinDir == "")
            {
                if (WorldDir != "") BinDir = WorldDir;
                else if (BnetDir != "") BinDir = BnetDir;
            }
        }

        private static string In(string dir, string file)
        {
            return string.IsNullOrEmpty(dir) ? "" : Path.Combine(dir, file);
        }
    }

    /// <summary>
    /// 本地配置的读写、保存（存于 EXE 同目录 localservers.json，或 %APPDATA%\ForeverLauncher\localservers.json）
    /// </summary>
    public static class LocalConfigStore
    {
        /// <summary>
        /// Uses a localservers.json next to the executable only if that file already exists;
        /// otherwise it points into the user's application-data folder, so a first Save creates the
        /// file there and not beside the exe.
        /// </summary>
        public static string FilePath
        {
            get
            {
                string beside = Path.Combine(ExeDir, "localservers.json");
                if (File.Exists(beside)) return beside;
                // 否则用用户目录下的路径（首次保存时创建）
                return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "ForeverLauncher", "localservers.json");
            }
        }

        private static string ExeDir
        {
            get
            {
                return Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            }
        }

        /// <summary>
        /// Read and parse failures do not propagate: the exception becomes the problem text, and
        /// fields copied before it keep their values. The gap-filling steps after the try still
        /// run, so a missing file still yields a config with detected directories.
        /// </summary>
        public static LocalConfig Load(out string problem)
        {
            problem = "";
            var c = new LocalConfig();
            try
            {
                string raw = File.ReadAllText(FilePath, Encoding.UTF8);
                var deser = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(raw);
                // A JSON null document returns here, which also skips DetectBinDir, Normalize and
                // AutoFillMysql, since they come after the try.
                if (deser == null) return c;
                // 可能被 { "main": { ...字段... } } 之类包了一层——剥到真正装字段的那层
                var d = Unwrap(deser);
                if (d == null) return c;
                c.BinDir = S(d, "binDir");
                c.MysqlExe = S(d, "mysqlExe");
                c.MysqlArgs = S(d, "mysqlArgs");
                c.MysqlAdminExe = S(d, "mysqlAdminExe");
                c.MysqlPort = I(d, "mysqlPort", 3377);
                c.BnetPort = I(d, "bnetPort", 1119);
                c.RealmName = S(d, "realmName") == "" ? "Normal" : S(d, "realmName");
                c.RealmConfig = S(d, "realmConfig");
                c.RealmPort = I(d, "realmPort", 8085);
                c.MysqlDir = S(d, "mysqlDir");
                c.BnetDir = S(d, "bnetDir");
                c.WorldDir = S(d, "worldDir");
                object realmsObj;
                if (d.TryGetValue("realms", out realmsObj))
                {
                    IEnumerable coll = realmsObj as IEnumerable;
                    // A string is also IEnumerable, so it is excluded explicitly; each array
                    // element that is not a JSON object is skipped.
                    if (coll != null && !(realmsObj is string))
                    {
                        var list = new List<RealmServerConfig>();
                        foreach (var item in coll)
                        {
                            var r = item as Dictionary<string, object>;
                            // Enabled is false only when the value parses as a boolean false; a
                            // missing or unparseable value gives true. Example: "enabled": false
                            // becomes the string False, TryParse succeeds with false, and the
                            // realm is disabled. An empty name becomes Realm and a missing port
                            // becomes 8085.
                            if (r != null) list.Add(new RealmServerConfig
                            {
                                Name = S(r, "name") == "" ? "Realm" : S(r, "name"),
                                Config = S(r, "config"),
                                Port = I(r, "port", 8085),
                                Enabled = !bool.TryParse(S(r, "enabled"), out bool e) || e
                            });
                        }
                        // An array with no usable entries leaves Realms as the empty default list,
                        // so EffectiveRealms falls back to the single realm.
                        if (list.Count > 0) c.Realms = list;
                        else problem = "localservers.json 的 realms 存在但解析不出条目";
                    }
                    else problem = "realms 类型无法解析（实际类型 " + realmsObj.GetType().Name + "）";
                }
                else problem = "localservers.json 里没有 realms —— 将回落到单 realm（worldserver 只会有 1 个）";
            }
            catch (Exception ex)
            {
                problem = "localservers.json 读取失败：" + ex.Message;
            }
            // Detection runs only when the file gave no BinDir, and before Normalize so the
            // detected folder can spread to the other directories.
            if (string.IsNullOrEmpty(c.BinDir))
                c.BinDir = DetectBinDir() ?? "";
            c.Normalize();
            // Auto-fill runs only when no mysqld path is stored; when it finds the executable it
            // replaces MysqlArgs, MysqlAdminExe and MysqlPort even if the file held values for
            // them.
            if (string.IsNullOrEmpty(c.MysqlExe) && c.MysqlDir != "") AutoFillMysql(c);
            c.LoadProblem = problem;
            return c;
        }

        // 旧签名兼容（无诊断输出）
        public static LocalConfig Load()
        {
            string p;
            return Load(out p);
        }

        /// <summary>把当前的配置写回磁盘（编辑 realm 列表、换目录探测等操作之后调用）</summary>
        public static void Save(LocalConfig c)
        {
            // A failure is raised with the file's path, so the caller can tell the user.
            try
            {
                // Needed for the application-data location, whose folder may not exist before the
                // first save.
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                // The realms entry comes from EffectiveRealms, so a config without a list is saved
                // with the one fallback realm, and the next Load reads it back as a real list.
                var d = new Dictionary<string, object>
                {
                    { "binDir", c.BinDir }, { "mysqlExe", c.MysqlExe }, { "mysqlArgs", c.MysqlArgs },
                    { "mysqlAdminExe", c.MysqlAdminExe }, { "mysqlPort", c.MysqlPort }, { "bnetPort", c.BnetPort },
                    { "realmName", c.RealmName }, { "realmConfig", c.RealmConfig }, { "realmPort", c.RealmPort },
                    { "mysqlDir", c.MysqlDir }, { "bnetDir", c.BnetDir }, { "worldDir", c.WorldDir },
                    { "realms", c.EffectiveRealms().Select(r => new Dictionary<string, object> {
                        { "name", r.Name }, { "config", r.Config }, { "port", r.Port }, { "enabled", r.Enabled } }).ToArray() }
                };
                // Written as UTF-8 without a byte-order mark; Load reads it back as UTF-8.
                File.WriteAllText(FilePath, new JavaScriptSerializer().Serialize(d), new UTF8Encoding(false));
            }
            catch (Exception ex) { throw new IOException("保存失败：" + FilePath + "：" + ex.Message, ex); }
        }

        /// <summary>MysqlDir 下有 mysql\bin\mysqld.exe 时，把 MySQL 的路径、参数与端口一次性配好</summary>
        private static void AutoFillMysql(LocalConfig c)
        {
            string exe = Path.Combine(c.MysqlDir, "mysql", "bin", "mysqld.exe");
            if (File.Exists(exe))
            {
                c.MysqlExe = exe;
                // The my.ini path is quoted so that a directory containing spaces stays one
                // argument.
                c.MysqlArgs = "--defaults-file=\"" + Path.Combine(c.MysqlDir, "my.ini") + "\" --console";
                c.MysqlAdminExe = Path.Combine(c.MysqlDir, "mysql", "bin", "mysqladmin.exe");
                // 端口从 my.ini 抓，避免 mysqladmin 关库时连错
                c.MysqlPort = ConfGetInt(Path.Combine(c.MysqlDir, "my.ini"), "port", 3377);
            }
        }

        // 给 mysqladmin 用的关库参数

        public static string MysqlAdminArgs(LocalConfig c)
        {
            // Builds the mysqladmin shutdown command from fixed credentials and the local host,
            // using MysqlPort, which AutoFillMysql may have read from my.ini.
            return "-utrinity -ptrinity -P" + c.MysqlPort + " -h127.0.0.1 shutdown";
        }

        /// <summary>从 key=value 配置文件里读一个整数（忽略行首与等号两侧的空白）</summary>
        public static int ConfGetInt(string path, string key, int fallback)
        {
            // A missing file, an unreadable file, or a number too large for int.Parse all end in
            // the fallback.
            try
            {
                foreach (string ln in File.ReadAllLines(path))
                {
                    // The key must start the line after optional whitespace and be followed by =
                    // and digits, so commented-out lines do not match, and the first matching line
                    // wins whatever section it is in. Example: the line "  port = 3306" yields
                    // 3306.
                    var m = Regex.Match(ln, @"^\s*" + Regex.Escape(key) + @"\s*=\s*(\d+)");
                    if (m.Success) return int.Parse(m.Groups[1].Value);
                }
            }
            catch { }
            return fallback;
        }

        private static string S(Dictionary<string, object> d, string k)
        {
            object v;
            // A missing key or a null value becomes the empty string; any other value goes through
            // ToString, so numbers and booleans arrive as text.
            return d.TryGetValue(k, out v) && v != null ? v.ToString() : "";
        }
        private static int I(Dictionary<string, object> d, string k, int fallback)
        {
            int v;
            // A missing, null or non-integer value gives the fallback.
            return int.TryParse(S(d, k), out v) ? v : fallback;
        }

        /// <summary>剥掉可能包在最外层的一层字典：如 { "main": { ...字段... } }</summary>
        private static Dictionary<string, object> Unwrap(Dictionary<string, object> d)
        {
            if (d == null) return null;
            // Any one of these three marker keys means this level already holds the fields.
            if (d.ContainsKey("binDir") || d.ContainsKey("realms") || d.ContainsKey("mysqlPort")) return d;
            // Looks only one level deep; the first nested dictionary in enumeration order that has
            // a marker key is returned.
            foreach (var kv in d)
            {
                var sub = kv.Value as Dictionary<string, object>;
                if (sub != null && (sub.ContainsKey("binDir") || sub.ContainsKey("realms") || sub.ContainsKey("mysqlPort"))) return sub;
            }
            // 实在找不到，就原样返回
            return d;
        }

        /// <summary>
        /// 从 exe 所在目录向上查找 bin 目录（内含 worldserver.exe + bnetserver.exe 即定）
        /// </summary>
        public static string DetectBinDir()
        {
            const string relative = @"SourceAndBuild\ForeverBuild\bin\RelWithDebInfo";
            var seen = new List<string>();
            string start = ExeDir;
            var candidates = new List<string>();
            // Walks upward from the exe folder and stops at paths of three characters or fewer,
            // such as a drive root. It also stops after 13 levels, when the candidate count passes
            // 24. Each level adds the folder itself and the build output beneath it.
            for (string d = start; !string.IsNullOrEmpty(d) && d.Length > 3; d = Path.GetDirectoryName(d))
            {
                candidates.Add(d);
                candidates.Add(Path.Combine(d, relative));
                if (candidates.Count > 24) break;
            }
            // Two extra candidates follow: the build output two levels above the exe folder, and a
            // fixed absolute location.
            candidates.Add(Path.GetFullPath(Path.Combine(start, "..", "..", relative)));
            candidates.Add(@"E:\1.Forever\" + relative);
            foreach (string cand in candidates)
            {
                // Duplicates are skipped by exact string comparison. The first folder holding both
                // worldserver.exe and bnetserver.exe is returned as a full path, and null means no
                // candidate matched.
                if (string.IsNullOrEmpty(cand) || seen.Contains(cand)) continue;
                seen.Add(cand);
                if (File.Exists(Path.Combine(cand, "worldserver.exe")) &&
                    File.Exists(Path.Combine(cand, "bnetserver.exe")))
                    return Path.GetFullPath(cand);
            }
            return null;
        }
    }
}
