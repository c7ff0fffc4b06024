/*
 * Builds the launcher's main window in code: a title, start, stop and settings buttons, one status
 * line per server, and a scrolling log pane. The constructor loads the saved config and calls
 * Rebuild, which makes the LocalServer and the LogTail. A one-second DispatcherTimer then calls
 * Refresh, which redraws the statuses, sets the buttons from the server's Can* flags and appends
 * new lines from Server.log. Start and stop run on a worker thread through Run, and their result
 * lines are posted back to the UI thread. Every message goes through Add, which keeps at most 1000
 * lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace ForeverLauncher
{
    /// <summary>主窗口：各服务器状态、一键启动 / 一键停止、参数设置，以及 worldserver 日志（与设置窗口同一套暗色风格）</summary>
    public sealed class MainWindow : Window
    {
        LocalConfig cfg;
        LocalServer server;
        /// <summary>
        /// Rebuild replaces server and tail. tail stays null when no log folder is set, and Refresh
        /// then reads no log.
        /// </summary>
        LogTail tail;
        readonly StackPanel states = new StackPanel { Margin = new Thickness(0, 0, 0, 14) };
        readonly StackPanel lines = new StackPanel();
        readonly ScrollViewer logView = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        readonly Button start, stop, settings;

        public MainWindow()
        {
            Title = L.Get("main.title");
            Width = 760; Height = 560;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Background = new SolidColorBrush(Color.FromRgb(0x05, 0x0A, 0x19));
            FontFamily = new FontFamily("Segoe UI, Microsoft YaHei");
            Foreground = SettingsWindow.Text;
            UseLayoutRounding = true;

            // 启停在后台线程里跑，结果行回到日志
            start = SettingsWindow.NeonButton(L.Get("main.start"), 132, true, (s, e) => Run(() => server.StartAll()));
            stop = SettingsWindow.NeonButton(L.Get("main.stop"), 132, false, (s, e) => Run(() => server.StopAll()));
            settings = SettingsWindow.NeonButton(L.Get("main.settings"), 108, false, (s, e) => ShowSettings());
            // Stop and settings get a 10-pixel left gap. Start comes first in the row and keeps
            // none.
            stop.Margin = settings.Margin = new Thickness(10, 0, 0, 0);

            var root = new DockPanel { Margin = new Thickness(26, 20, 26, 20) };
            var header = new TextBlock { Text = L.Get("main.title"), FontSize = 22, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 0, 14) };
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 14) };
            buttons.Children.Add(start); buttons.Children.Add(stop); buttons.Children.Add(settings);
            // Title, buttons and status list dock to the top in that order. The log Border is
            // added last without a dock, so it fills the rest, because DockPanel's LastChildFill
            // is true by default.
            foreach (UIElement top in new UIElement[] { header, buttons, states })
            {
                DockPanel.SetDock(top, Dock.Top);
                root.Children.Add(top);
            }
            logView.Content = lines;
            root.Children.Add(new Border
            {
                Padding = new Thickness(14, 10, 14, 10), CornerRadius = new CornerRadius(6),
                Background = new SolidColorBrush(Color.FromRgb(0x0A, 0x0F, 0x23)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(0x2A, 0x5A, 0x72)), BorderThickness = new Thickness(1),
                Child = logView
            });
            Content = root;

            // The config must be loaded before Rebuild, which builds LocalServer from it. A load
            // problem only adds a warning, and the window goes on with the config that came back.
            cfg = LocalConfigStore.Load();
            if (cfg.LoadProblem != "") Add(new Msg(MsgKind.Warn, cfg.LoadProblem));
            Rebuild();
            // The timer starts after Rebuild, so server is already set when Refresh first reads
            // server.All.
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            timer.Tick += (s, e) => Refresh();
            timer.Start();
        }

        /// <summary>按当前配置重建 LocalServer 与日志跟踪（启动时、保存设置后）。
        /// 有服务器在运行时保留原 LocalServer：它的程序握着本启动器启动的进程，且每次都读当前配置；
        /// 日志路径没变时保留原 LogTail，不再重读末尾</summary>
        void Rebuild()
        {
            if (server == null || !server.CanStopAll) server = new LocalServer(cfg);
            // An empty LogDir means no log. Otherwise a LogDir of C:\srv\logs gives
            // C:\srv\logs\Server.log. Two nulls compare equal, so when there is still no log
            // nothing changes.
            string log = cfg.LogDir == "" ? null : Path.Combine(cfg.LogDir, "Server.log");
            if (log != tail?.Path)
            {
                tail = log == null ? null : new LogTail(log);
                if (tail != null) Add(new Msg(MsgKind.Info, "main.log", tail.Path));
            }
            Refresh();
        }

        void ShowSettings()
        {
            var w = new SettingsWindow(cfg, this);
            w.ShowDialog();
            // ShowDialog blocks until the settings window closes. Only a save makes Rebuild run.
            if (w.Saved) Rebuild();
        }

        void Run(Func<IEnumerable<string>> job)
        {
            // All three buttons are turned off so that no second batch or settings change starts
            // from the UI while this job runs. The next Refresh sets them again from the server's
            // flags.
            start.IsEnabled = stop.IsEnabled = settings.IsEnabled = false;
            new Thread(() =>
            {
                List<Msg> result;
                // ToList enumerates the job's lines here on the worker thread, so lazily produced
                // work and its exceptions happen off the UI thread. An exception throws away any
                // lines already gathered and shows only its message.
                try { result = job().Select(line => new Msg(MsgKind.Info, line)).ToList(); }
                catch (Exception ex) { result = new List<Msg> { new Msg(MsgKind.Error, ex.Message) }; }
                // UI elements may be touched only on the dispatcher thread, so the lines are added
                // there. The Refresh that follows sets the buttons from the finished state.
                Dispatcher.BeginInvoke(new Action(() => { result.ForEach(Add); Refresh(); }));
            }) { IsBackground = true }.Start();
        }

        /// <summary>每秒：各服务器状态、按钮可用性、日志新内容</summary>
        void Refresh()
        {
            states.Children.Clear();
            foreach (var p in server.All)
            {
                // Busy wins over running, and running wins over configured. For example, a
                // configured program that is not running shows main.stopped.
                string state = p.IsBusy ? "main.busy" : p.IsRunning ? "main.running" : p.Configured ? "main.stopped" : "main.unset";
                states.Children.Add(new TextBlock
                {
                    Text = L.Get("main.state", p.Name, L.Get(state)), FontSize = 13, FontFamily = new FontFamily("Consolas, Segoe UI"),
                    Foreground = state == "main.running" ? SettingsWindow.Accent : SettingsWindow.Subtle
                });
            }
            start.IsEnabled = server.CanStartAll;
            stop.IsEnabled = server.CanStopAll;
            // Settings stay off while a batch is busy, so the config is not changed under a
            // running start or stop.
            settings.IsEnabled = !server.IsBatchBusy;
            if (tail == null) return;
            // The new text is split on '\n'. Blank lines are dropped and the '\r' of CRLF endings
            // is trimmed.
            foreach (string line in tail.ReadNew(8192).Split('\n'))
                if (line.Trim() != "") Add(new Msg(MsgKind.Log, line.TrimEnd('\r')));
        }

        void Add(Msg m)
        {
            var brush = m.Kind == MsgKind.Error ? SettingsWindow.Danger : m.Kind == MsgKind.Warn ? SettingsWindow.Amber
                : m.Kind == MsgKind.Log ? SettingsWindow.Subtle : SettingsWindow.Text;
            lines.Children.Add(new TextBlock { Text = m.ToString(), Foreground = brush, FontSize = 12, TextWrapping = TextWrapping.Wrap });
            // Past 1000 lines the oldest one is removed, so the pane never holds more than 1000.
            if (lines.Children.Count > 1000) lines.Children.RemoveAt(0);
            logView.ScrollToEnd();
        }
    }
}
