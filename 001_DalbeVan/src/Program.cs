using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;

namespace DalbeVan {
    internal static class Program {
        const string AppTitle = "Forever 客户端一键部署";

        static TextBox _txtDir;
        static TextBox _txtLog;
        static ListView _lvFiles;
        static Button _btnDeploy;

        static readonly string[] PayloadNames = new string[] {
            "ForeverLauncherClient.exe",
            "ForeverLauncherClient.exe.config",
            "ForeverLauncherClient.pdb",
            "QuadeVelLauncher.exe",
            "ClientSetup.cmd",
            "ClientSetup.ps1",
            "forever_root_ca.crt",
            "README-70938.txt"
        };

        static readonly Color C_BG   = Color.FromArgb(10, 15, 35);
        static readonly Color C_CARD = Color.FromArgb(17, 23, 45);
        static readonly Color C_FG   = Color.FromArgb(220, 240, 255);
        static readonly Color C_DIM  = Color.FromArgb(124, 138, 160);
        static readonly Color C_NEON = Color.FromArgb(0, 180, 220);
        static readonly Color C_GOLD = Color.FromArgb(240, 168, 30);
        static readonly Color C_OK   = Color.FromArgb(0, 210, 120);

        [STAThread]
        static void Main(string[] args) {
            // Silent mode: --auto <ClientDir> [--no-run]
            if (args != null && args.Length >= 2 && string.Equals(args[0], "--auto", StringComparison.OrdinalIgnoreCase)) {
                // --no-run is only recognised as the third argument. Any further arguments are
                // ignored.
                bool autoNoRun = args.Length >= 3 && string.Equals(args[2], "--no-run", StringComparison.OrdinalIgnoreCase);
                // Silent mode never creates a form. The result is reported only through the exit
                // code and console output.
                Environment.ExitCode = RunAuto(args[1], autoNoRun);
                return;
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            try { Application.Run(BuildForm()); }
            catch (Exception ex) {
                MessageBox.Show("启动失败：\r\n\r\n" + ex.ToString(), AppTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        static Form BuildForm() {
            var f = new Form();
            f.Text = AppTitle;
            f.ClientSize = new Size(690, 628);
            f.FormBorderStyle = FormBorderStyle.FixedSingle;
            f.MaximizeBox = false;
            f.StartPosition = FormStartPosition.CenterScreen;
            f.BackColor = C_BG; f.ForeColor = C_FG;
            f.Font = new Font("Microsoft YaHei UI", 9f);

            f.Controls.Add(MkLabel(AppTitle, 18, 14, 660, 30, 15f, C_GOLD, true));
            f.Controls.Add(MkLabel(
                "本工具会把最新的启动器与配置脚本部署到你的客户端根目录（含 _classic_beta_ 的那一层），\r\n然后自动运行 ClientSetup.cmd，完成 hosts、根证书、portproxy 与 Config.wtf 的配置。",
                18, 48, 656, 44, 9f, C_FG, false));

            f.Controls.Add(MkLabel("客户端根目录：", 18, 100, 200, 20, 9f, C_DIM, false));
            _txtDir = new TextBox();
            _txtDir.Location = new Point(18, 122); _txtDir.Size = new Size(530, 26); _txtDir.ReadOnly = true;
            _txtDir.BackColor = C_CARD; _txtDir.ForeColor = C_FG; _txtDir.BorderStyle = BorderStyle.FixedSingle;
            f.Controls.Add(_txtDir);
            var btnBrowse = MkButton("选择目录…", 556, 121, 116, 28, C_NEON);
            btnBrowse.Click += delegate { Browse(); };
            f.Controls.Add(btnBrowse);

            f.Controls.Add(MkLabel("将替换 / 新增以下文件（同名原文件会先自动备份）：", 18, 160, 400, 20, 9f, C_DIM, false));
            _lvFiles = new ListView();
            _lvFiles.Location = new Point(18, 182); _lvFiles.Size = new Size(654, 182);
            _lvFiles.View = View.Details; _lvFiles.FullRowSelect = true; _lvFiles.GridLines = false;
            _lvFiles.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            _lvFiles.BackColor = C_CARD; _lvFiles.ForeColor = C_FG; _lvFiles.BorderStyle = BorderStyle.FixedSingle;
            _lvFiles.Columns.Add("文件", 300);
            _lvFiles.Columns.Add("大小", 110, HorizontalAlignment.Right);
            _lvFiles.Columns.Add("目标状态", 220);
            f.Controls.Add(_lvFiles);

            f.Controls.Add(MkLabel("日志：", 18, 372, 200, 20, 9f, C_DIM, false));
            _txtLog = new TextBox();
            _txtLog.Location = new Point(18, 394); _txtLog.Size = new Size(654, 158);
            _txtLog.Multiline = true; _txtLog.ReadOnly = true; _txtLog.ScrollBars = ScrollBars.Vertical;
            _txtLog.BackColor = C_CARD; _txtLog.ForeColor = C_FG; _txtLog.BorderStyle = BorderStyle.FixedSingle;
            _txtLog.Font = new Font("Consolas", 9f);
            f.Controls.Add(_txtLog);

            _btnDeploy = MkButton("开始部署", 428, 570, 126, 38, C_OK);
            _btnDeploy.Font = new Font("Microsoft YaHei UI", 10.5f, FontStyle.Bold);
            _btnDeploy.Click += delegate { Deploy(); };
            f.Controls.Add(_btnDeploy);
            var btnClose = MkButton("关闭", 562, 570, 110, 38, C_DIM);
            btnClose.Click += delegate { f.Close(); };
            f.Controls.Add(btnClose);

            // With no directory every present resource is listed as new. The list is refreshed
            // below once a root is known.
            RefreshFileList(null);
            string guess = GuessClientDir();
            if (guess != null) {
                _txtDir.Text = guess;
                Log("已自动定位客户端根目录：" + guess);
                RefreshFileList(guess);
            } else {
                Log("请点击「选择目录…」指定客户端根目录（含 _classic_beta_ 的那一层）。");
            }
            return f;
        }

        static Label MkLabel(string text, int x, int y, int w, int h, float size, Color color, bool bold) {
            return new Label {
                Text = text, Location = new Point(x, y), Size = new Size(w, h),
                ForeColor = color, BackColor = Color.Transparent,
                Font = new Font("Microsoft YaHei UI", size, bold ? FontStyle.Bold : FontStyle.Regular),
                AutoSize = false
            };
        }

        static Button MkButton(string text, int x, int y, int w, int h, Color border) {
            return new Button {
                Text = text, Location = new Point(x, y), Size = new Size(w, h),
                FlatStyle = FlatStyle.Flat,
                FlatAppearance = { BorderColor = border, MouseOverBackColor = Color.FromArgb(30, border) },
                BackColor = C_CARD, ForeColor = C_FG, Cursor = Cursors.Hand
            };
        }

        static void Browse() {
            using (var dlg = new FolderBrowserDialog()) {
                dlg.Description = "请选择 Forever 客户端根目录（含 _classic_beta_ 文件夹的那一层）";
                dlg.ShowNewFolderButton = false;
                string cur = _txtDir.Text.Trim();
                // The current path is preselected only if it still exists, so the dialog does not
                // open on a stale path.
                if (cur.Length > 0 && Directory.Exists(cur)) dlg.SelectedPath = cur;
                if (dlg.ShowDialog() != DialogResult.OK) return;
                string dir = dlg.SelectedPath;
                _txtDir.Text = dir;
                if (IsClientDir(dir))
                    Log("已选择客户端根目录：" + dir);
                else {
                    Log("⚠ 警告：该目录里没找到 _classic_beta_\\WowB.exe，可能不是客户端根目录。");
                    Log("  如果确实要部署到这里，仍可点击「开始部署」（会再确认一次）。");
                }
                RefreshFileList(dir);
            }
        }

        static void RefreshFileList(string dir) {
            _lvFiles.BeginUpdate();
            _lvFiles.Items.Clear();
            var asm = Assembly.GetExecutingAssembly();
            foreach (string name in PayloadNames) {
                long size = -1;
                // A size of -1 marks a resource that is not embedded. It is shown as missing and
                // never as overwrite/new.
                using (var s = OpenPayload(asm, name)) { if (s != null) size = s.Length; }
                var item = new ListViewItem(name);
                item.SubItems.Add(size >= 0 ? size.ToString("N0") : "缺失");
                string status;
                if (size < 0) status = "内嵌资源缺失";
                else if (dir != null && File.Exists(Path.Combine(dir, name))) status = "覆盖（原文件先备份）";
                else status = "新增";
                item.SubItems.Add(status);
                _lvFiles.Items.Add(item);
            }
            _lvFiles.EndUpdate();
        }

        static void Deploy() {
            string dir = _txtDir.Text.Trim();
            if (dir.Length == 0 || !Directory.Exists(dir)) {
                MessageBox.Show("请先选择客户端根目录。", AppTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (!IsClientDir(dir)) {
                var conf = MessageBox.Show(
                    "该目录里没有找到 _classic_beta_\\WowB.exe：\r\n\r\n" + dir + "\r\n\r\n它可能不是客户端根目录。仍要继续吗？",
                    AppTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (conf != DialogResult.Yes) return;
            }
            if (MessageBox.Show(
                "即将强制写入以下文件：\r\n\r\n" + dir + "\r\n\r\n原有同名文件会先自动备份为  <文件名>.bak-<时间戳>。\r\n是否继续？",
                AppTitle, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
                return;

            // Log pumps messages via DoEvents, so without this the button could be clicked again
            // mid-deploy and start a second run.
            _btnDeploy.Enabled = false;
            try {
                // One stamp per run, so every backup from this deploy shares the same suffix.
                string stamp = DateTime.Now.ToString("yyyyMMdd-HHmmss");
                WritePayload(dir, stamp, Log);
                RefreshFileList(dir);
                StartClientSetup(dir, Log);
            } catch (Exception ex) {
                Log("✗ 出错：" + ex.Message);
                MessageBox.Show("部署过程中出错：\r\n\r\n" + ex.Message, AppTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            } finally {
                _btnDeploy.Enabled = true;
            }
        }

        // Overwrite the deploy files in <dir>; old ones are backed up (<name>.bak-<stamp>) first.
        static int WritePayload(string dir, string stamp, Action<string> log) {
            var asm = Assembly.GetExecutingAssembly();
            int n = 0;
            foreach (string name in PayloadNames) {
                string path = Path.Combine(dir, name);
                // Copy rather than move, so the original stays intact until the payload overwrites
                // it.
                if (File.Exists(path)) {
                    string bak = path + ".bak-" + stamp;
                    // Two runs in the same second share a stamp, so the earlier backup from that
                    // second is replaced.
                    if (File.Exists(bak)) File.Delete(bak);
                    File.Copy(path, bak, true);
                    log("已备份 " + name + " → " + Path.GetFileName(bak));
                }
                // Runs after the backup above, so the backup just made is the newest and survives.
                // Each file keeps at most one .bak-* copy.
                CleanOldBackups(dir, name, log);
                using (var s = OpenPayload(asm, name)) {
                    // A missing resource aborts the whole run instead of skipping the file. That
                    // is why n always equals PayloadNames.Length when this method returns.
                    if (s == null) throw new InvalidOperationException("内嵌资源缺失：" + name);
                    // FileMode.Create truncates an existing target. FileShare.None makes the open
                    // fail if the file is in use, for example by a running launcher. The exception
                    // stops the loop, and files written before it stay in place.
                    using (var fs = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None)) {
                        s.CopyTo(fs);
                    }
                }
                log("已写入 " + name + "（" + new FileInfo(path).Length.ToString("N0") + " 字节）");
                n++;
            }
            log("全部完成：" + n + " 个文件已部署。");
            return n;
        }

        // Delete old <file>.bak-* backups, keeping only the most recent one.
        static int CleanOldBackups(string dir, string fileName, Action<string> log) {
            int removed = 0;
            try {
                string[] all = Directory.GetFiles(dir, fileName + ".bak-*");
                // Zero or one backup means there is nothing to prune.
                if (all == null || all.Length <= 1) return 0;
                // The stamp is fixed-width zero-padded digits, so descending ordinal order is
                // newest-first; all[0] is kept and every later entry is deleted.
                Array.Sort(all, delegate(string a, string b) { return string.CompareOrdinal(b, a); }); // newest first
                for (int i = 1; i < all.Length; i++) {
                    try { File.Delete(all[i]); removed++; log("已清理旧备份 " + Path.GetFileName(all[i])); }
                    catch { }
                }
            } catch { }
            return removed;
        }

        // Launch ClientSetup.cmd with UAC elevation; it runs elevated against this client root.
        static void StartClientSetup(string dir, Action<string> log) {
            string cmd = Path.Combine(dir, "ClientSetup.cmd");
            if (!File.Exists(cmd)) { log("⚠ 未找到 ClientSetup.cmd，无法自动继续。"); return; }
            log("正在启动 ClientSetup.cmd，并请求管理员权限（UAC 请点「是」）…");
            try {
                var psi = new ProcessStartInfo();
                psi.FileName = "cmd.exe";
                // cmd /c strips the outer quote pair and leaves the path quoted, so a client root
                // with spaces still works.
                psi.Arguments = "/c \"\"" + cmd + "\"\"";
                psi.WorkingDirectory = dir;
                // The "runas" verb only takes effect through the shell, so UseShellExecute must be
                // true. The process is not awaited, and deploy finishes while the script is still
                // running.
                psi.UseShellExecute = true;
                psi.Verb = "runas";
                Process.Start(psi);
                log("已启动配置脚本，请在弹出的窗口中按提示完成配置。");
            } catch (System.ComponentModel.Win32Exception) {
                log("⚠ 管理员授权被取消（UAC 被拒绝），配置未执行。");
                log("  可稍后手动双击客户端目录下的 ClientSetup.cmd 重试。");
            }
        }

        // Silent/headless deploy: write files + backups, optionally skip running ClientSetup.
        // Returns 0 on success, non-zero on failure.
        static int RunAuto(string dir, bool noRun) {
            // Console failures are swallowed so logging can never change the exit code.
            Action<string> log = delegate(string m) { try { Console.WriteLine(m); } catch { } };
            try {
                if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir)) { log("错误：目录不存在：" + dir); return 2; }
                log("静默部署到：" + dir);
                string stamp = DateTime.Now.ToString("yyyyMMdd-HHmmss");
                int n = WritePayload(dir, stamp, log);
                if (!noRun) StartClientSetup(dir, log); else log("（--no-run：跳过 ClientSetup.cmd）");
                // A missing resource throws instead of returning, so exit code 1 here only happens
                // when PayloadNames is empty. Exit code 2 means the directory is bad, and 1 means
                // any other failure.
                return n > 0 ? 0 : 1;
            } catch (Exception ex) {
                log("错误：" + ex.Message);
                return 1;
            }
        }

        static Stream OpenPayload(Assembly asm, string fileName) {
            string res = asm.GetManifestResourceNames()
                .FirstOrDefault(n => n.Equals(fileName, StringComparison.OrdinalIgnoreCase)
                                  || n.EndsWith("." + fileName, StringComparison.OrdinalIgnoreCase));
            return res == null ? null : asm.GetManifestResourceStream(res);
        }

        /// <summary>
        /// Any single marker is enough. A bare _classic_beta_ folder alone also qualifies, even
        /// without WowB.exe.
        /// </summary>
        static bool IsClientDir(string dir) {
            if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir)) return false;
            if (File.Exists(Path.Combine(dir, "_classic_beta_", "WowB.exe"))) return true;
            if (File.Exists(Path.Combine(dir, "Wow.exe"))) return true;
            if (File.Exists(Path.Combine(dir, "_forever_"))) return true;
            if (File.Exists(Path.Combine(dir, ".build.info"))) return true;
            if (File.Exists(Path.Combine(dir, "QuadeVelLauncher.exe"))) return true;
            return Directory.Exists(Path.Combine(dir, "_classic_beta_"));
        }

        static string GuessClientDir() {
            foreach (var d in DriveInfo.GetDrives()) {
                // Only <drive>:\game on fixed or removable drives is searched. Network and optical
                // drives are skipped.
                if (d.DriveType != DriveType.Fixed && d.DriveType != DriveType.Removable) continue;
                string candidate;
                // RootDirectory can throw for a drive that is not ready; such drives are skipped.
                try { candidate = Path.Combine(d.RootDirectory.FullName, "game"); } catch { continue; }
                if (!Directory.Exists(candidate)) continue;
                // Depth 3 checks the candidate and up to three levels of subfolders below it. The
                // first hit in enumeration order wins.
                string found = ScanForClient(candidate, 3);
                if (found != null) return found;
            }
            return null;
        }

        static string ScanForClient(string dir, int depth) {
            // Negative depth ends the recursion, so depth 0 still checks the current folder.
            if (depth < 0) return null;
            try {
                if (File.Exists(Path.Combine(dir, "_classic_beta_", "WowB.exe"))) return dir;
                foreach (string sub in Directory.GetDirectories(dir)) {
                    string name = Path.GetFileName(sub).ToLowerInvariant();
                    // Names are lower-cased first, so these skips are case-insensitive.
                    if (name == "data" || name == "mysql" || name == "logs" || name == "cache" || name == "$recycle.bin" || name == "system volume information") continue;
                    string r = ScanForClient(sub, depth - 1);
                    if (r != null) return r;
                }
            } catch { }
            return null;
        }

        static void Log(string msg) {
            // No-op until the log box exists. The file list is built before the first log line,
            // and RefreshFileList does not log.
            if (_txtLog == null) return;
            _txtLog.AppendText(DateTime.Now.ToString("HH:mm:ss") + "  " + msg + "\r\n");
            _txtLog.SelectionStart = _txtLog.TextLength;
            _txtLog.ScrollToCaret();
            // Pumps pending messages so log lines appear while deploy runs synchronously on the UI
            // thread. This also lets other UI events run in between.
            Application.DoEvents();
        }
    }
}
