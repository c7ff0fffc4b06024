/*
 * Gives the launcher's Chinese interface texts by key and fills their {0}-style placeholders from
 * the arguments. The settings window, the main window and the start/stop results all draw their
 * wording from this one table.
 */
using System.Collections.Generic;

namespace ForeverLauncher
{
    /// <summary>界面文字：按 key 取文本并用参数格式化；未知 key 原样返回</summary>
    public static class L
    {
        /// <summary>
        /// Keys are grouped by prefix: set. for the settings window, main. for the main window and
        /// srv. for start and stop results.
        /// </summary>
        private static readonly Dictionary<string, string> Texts = new Dictionary<string, string>
        {
            // 设置窗口
            { "set.title", "参数设置" },
            { "set.subtitle", "本地服务端的安装目录与端口" },
            { "set.mysql", "MySQL 目录" },
            { "set.mysql.hint", "装着 my.ini 的目录（含 mysql\\bin\\mysqld.exe）" },
            { "set.bnet", "bnetserver 目录" },
            { "set.bnet.hint", "含 bnetserver.exe 的目录" },
            { "set.world", "worldserver 目录" },
            { "set.world.hint", "含 worldserver.exe 的目录" },
            { "set.port.mysql", "数据库端口" },
            { "set.port.bnet", "bnet 端口" },
            { "set.port.world", "realm 端口" },
            { "set.hint.warn", "端口须与服务端配置文件（my.ini / bnetserver.conf / worldserver.conf）一致，否则无法判断运行状态。" },
            { "set.hint.empty", "目录留空的服务不会被启动。" },
            { "set.hint.file", "配置文件：{0}" },
            { "set.reset", "恢复默认" },
            { "set.cancel", "取消" },
            { "set.save", "保存" },
            { "set.auto", "自动探测" },
            { "set.same", "全用同一目录" },
            { "set.browse", "浏览…" },
            // 主窗口
            { "main.title", "Forever 本地服务器" },
            { "main.start", "一键启动" },
            { "main.stop", "一键停止" },
            { "main.settings", "参数设置" },
            { "main.state", "{0}：{1}" },
            { "main.running", "运行中" },
            { "main.busy", "操作中…" },
            { "main.stopped", "未运行" },
            { "main.unset", "未配置" },
            { "main.log", "服务器日志：{0}" },
            // 启停结果
            { "srv.noexe", "找不到可执行文件「{0}」" },
            { "srv.save", "{0}：已发送 {1}，等待 {2} 秒" },
            { "srv.console", "{0}：已发送 {1}" },
            { "srv.admin", "{0}：已通过 {1} 关闭" },
            { "srv.admin.failed", "{0}：{1} 失败：{2}" },
            { "srv.notmine", "{0}：不是本启动器启动的，无法关闭" },
            { "srv.killed", "{0}：{1} 秒内未退出，已强制结束" },
            { "srv.stopped", "{0}：已停止" },
        };

        public static string Get(string key, params object[] args)
        {
            string text;
            // A null or unknown key comes back unchanged (null for null), so a missing text shows
            // its key instead of failing.
            if (key == null || !Texts.TryGetValue(key, out text)) return key;
            // With no arguments the text is returned as is and its braces are not parsed.
            // Get("main.state", "worldserver", "运行中") gives "worldserver：运行中". A text with more
            // placeholders than arguments throws FormatException.
            return args == null || args.Length == 0 ? text : string.Format(text, args);
        }
    }
}
