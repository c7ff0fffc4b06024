/*
 * A borderless WPF dialog for editing where the three server programs live and which ports they
 * use, kept in a LocalConfig that the caller passes in. The constructor copies the config into
 * text boxes, Build lays out the header, the path rows, the port columns and the buttons, and
 * every edit to a path box re-runs RefreshStates so each row shows whether its expected executable
 * is present. Save copies the boxes back into the same config object, writes it through
 * LocalConfigStore and sets Saved, which the caller reads after the window closes.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using Microsoft.Win32;
using ForeverLauncher;

/// <summary>客户端「本地路径」设置窗口，暗色赛博风格 UI。
/// 三台服务端安装目录（mysqld.exe / bnetserver.exe / worldserver.exe 各一处，可全共用一个目录）
/// + 数据库 / bnet / realm 端口；保存写入本地配置。</summary>
public sealed class SettingsWindow : Window
{
    /// <summary>
    /// The caller's own config instance; Save changes it in place, even when writing it to disk
    /// fails.
    /// </summary>
    readonly LocalConfig cfg;
    /// <summary>
    /// Becomes true only after LocalConfigStore.Save succeeds. Cancel sets it back to false.
    /// </summary>
    public bool Saved { get; private set; }

    /// <summary>
    /// Path boxes for the directories holding mysqld, bnetserver and worldserver. Their text is
    /// trimmed only when it is checked or saved.
    /// </summary>
    readonly TextBox mysqlDir = new TextBox(), bnetDir = new TextBox(), worldDir = new TextBox();
    readonly TextBox mysqlPort = new TextBox(), bnetPort = new TextBox(), worldPort = new TextBox();
    /// <summary>
    /// Status lines under each path box, rewritten by SetState.
    /// </summary>
    readonly TextBlock mysqlState = StateLine(), bnetState = StateLine(), worldState = StateLine();
    /// <summary>
    /// Holds the config-file hint text. Build copies that text once into a separate footer
    /// TextBlock, so changing this field later does not update the footer.
    /// </summary>
    readonly TextBlock fileHint = new TextBlock();

    /// <summary>
    /// The window has no system title bar, so Build makes the background draggable and the buttons
    /// close the window.
    /// </summary>
    public SettingsWindow(LocalConfig current, Window owner)
    {
        cfg = current;
        Title = L.Get("set.title");
        Width = 820; Height = 648;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        Owner = owner;
        ResizeMode = ResizeMode.NoResize;
        WindowStyle = WindowStyle.None;
        Background = new SolidColorBrush(Color.FromRgb(0x05, 0x0A, 0x19));
        FontFamily = new FontFamily("Segoe UI, Microsoft YaHei");
        Foreground = Text;
        UseLayoutRounding = true;
        TextOptions.SetTextFormattingMode(this, TextFormattingMode.Display);

        // The text is filled in before Build runs, so no TextChanged handler is attached yet and
        // no state line is computed here.
        mysqlDir.Text = current.MysqlDir; bnetDir.Text = current.BnetDir; worldDir.Text = current.WorldDir;
        mysqlPort.Text = current.MysqlPort.ToString();
        bnetPort.Text = current.BnetPort.ToString();
        worldPort.Text = current.RealmPort.ToString();
        fileHint.Text = L.Get("set.hint.file", LocalConfigStore.FilePath);
        Content = Build();
        // Needed because the text assignments above ran before Row attached the TextChanged
        // handlers; without this call the status lines would stay blank until the first edit.
        RefreshStates();
        // Puts focus in the first path box with its text selected, so typing replaces it.
        Loaded += (s, e) => { mysqlDir.Focus(); mysqlDir.SelectAll(); };
    }

    /// <summary>
    /// Builds a four-row grid: an auto-height header, a star-height scrolling body, an auto-height
    /// footer note and an auto-height button bar.
    /// </summary>
    FrameworkElement Build()
    {
        var root = new Grid { Margin = new Thickness(0) };
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });   // header
        root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }); // body
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });   // footer note
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });   // buttons
        // 细滚动条模板
        try
        {
            // Loads a scroll bar resource dictionary embedded in the assembly and copies each
            // entry into the root resources. If the stream is missing or the XAML fails to parse,
            // the empty catch keeps the default scroll bar look.
            var d = (ResourceDictionary)XamlReader.Load(typeof(SettingsWindow).Assembly.GetManifestResourceStream("ForeverLauncher.ScrollBar.xaml"));
            foreach (System.Collections.DictionaryEntry k in d) root.Resources[k.Key] = k.Value;
        }
        catch { }

        // Lets the user drag the borderless window by pressing anywhere on the background.
        // DragMove throws if the left button is no longer down, and the empty catch absorbs that.
        root.MouseLeftButtonDown += (s, e) =>
        {
            if (e.ButtonState == MouseButtonState.Pressed) { try { DragMove(); } catch { } e.Handled = true; }
        };
        root.Cursor = Cursors.SizeAll;

        // header
        var header = new StackPanel { Margin = new Thickness(26, 20, 26, 14) };
        header.Children.Add(new TextBlock { Text = "参数设置", FontSize = 22, FontWeight = FontWeights.Bold, Foreground = Text });
        header.Children.Add(new TextBlock { Text = L.Get("set.subtitle"), FontSize = 12.5, Foreground = Subtle, Margin = new Thickness(0, 4, 0, 0) });
        header.Children.Add(new Border { Height = 1, Background = HGradient(), Margin = new Thickness(0, 12, 0, 0) });
        Grid.SetRow(header, 0); root.Children.Add(header);

        // body
        var body = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Padding = new Thickness(0) };
        // A bordered card inside the ScrollViewer holds the three path rows followed by the port
        // grid.
        var card = new Border
        {
            Margin = new Thickness(26, 0, 26, 0), Padding = new Thickness(22, 18, 22, 18),
            CornerRadius = new CornerRadius(6),
            Background = new SolidColorBrush(Color.FromRgb(0x0A, 0x0F, 0x23)),
            BorderBrush = new SolidColorBrush(Color.FromRgb(0x2A, 0x5A, 0x72)), BorderThickness = new Thickness(1),
        };
        var stack = new StackPanel();
        // Each row gets its own probe path. The MySQL probe is nested, so Browse and SetState work
        // from the install root rather than from the bin folder.
        stack.Children.Add(Row(L.Get("set.mysql"), L.Get("set.mysql.hint"), mysqlDir, mysqlState, () => Browse(mysqlDir, "mysql\\bin\\mysqld.exe")));
        stack.Children.Add(Spacer(14));
        stack.Children.Add(Row(L.Get("set.bnet"), L.Get("set.bnet.hint"), bnetDir, bnetState, () => Browse(bnetDir, "bnetserver.exe")));
        stack.Children.Add(Spacer(14));
        stack.Children.Add(Row(L.Get("set.world"), L.Get("set.world.hint"), worldDir, worldState, () => Browse(worldDir, "worldserver.exe")));
        stack.Children.Add(Spacer(18));

        // Three equal-width columns hold the MySQL, bnet and world port boxes.
        var portGrid = new UniformGrid { Columns = 3 };
        portGrid.Children.Add(PortCol(L.Get("set.port.mysql"), mysqlPort));
        portGrid.Children.Add(PortCol(L.Get("set.port.bnet"), bnetPort));
        portGrid.Children.Add(PortCol(L.Get("set.port.world"), worldPort));
        stack.Children.Add(portGrid);

        card.Child = stack;
        body.Content = card;
        Grid.SetRow(body, 1); root.Children.Add(body);

        // footer note
        var footer = new StackPanel { Margin = new Thickness(28, 14, 28, 0) };
        footer.Children.Add(new TextBlock { Text = L.Get("set.hint.warn"), FontSize = 11.5, Foreground = Amber, TextWrapping = TextWrapping.Wrap });
        footer.Children.Add(new TextBlock { Text = L.Get("set.hint.empty"), FontSize = 11.5, Foreground = Subtle, Margin = new Thickness(0, 4, 0, 0) });
        // Uses fileHint's text as it stood in the constructor, shortened with an ellipsis when the
        // path is too long.
        footer.Children.Add(new TextBlock { Text = fileHint.Text, FontSize = 10.5, Foreground = new SolidColorBrush(Color.FromRgb(0x3E, 0x52, 0x66)),
            FontFamily = new FontFamily("Consolas, Segoe UI"), Margin = new Thickness(0, 4, 0, 0), TextTrimming = TextTrimming.CharacterEllipsis });
        Grid.SetRow(footer, 2); root.Children.Add(footer);

        // buttons
        var buttons = new DockPanel { Margin = new Thickness(26, 16, 26, 20) };
        var leftBtns = new StackPanel { Orientation = Orientation.Horizontal };
        // Reset only clears the form fields. Nothing is saved until Save is clicked.
        leftBtns.Children.Add(NeonButton(L.Get("set.reset"), width: 108, onClick: (s, e) => Reset()));
        // Closes without touching cfg. Edits stay in the text boxes only.
        leftBtns.Children.Add(NeonButton(L.Get("set.cancel"), width: 96, onClick: (s, e) => { Saved = false; Close(); }));
        DockPanel.SetDock(leftBtns, Dock.Left);
        buttons.Children.Add(leftBtns);
        // The primary button, which is the only path that writes the config.
        buttons.Children.Add(NeonButton(L.Get("set.save"), width: 132, primary: true, onClick: (s, e) => Save()));
        DockPanel.SetDock(buttons.Children[buttons.Children.Count - 1], Dock.Right);
        Grid.SetRow(buttons, 3); root.Children.Add(buttons);
        return root;
    }

    /// <summary>
    /// Lays out one directory setting in three rows: a title with auto-detect and same-directory
    /// links, the path box with a Browse button, and the status line.
    /// </summary>
    FrameworkElement Row(string title, string hint, TextBox box, TextBlock state, Action browse)
    {
        var grid = new Grid();
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        var header = new DockPanel { Margin = new Thickness(0, 0, 0, 7) };
        DockPanel.SetDock(header, Dock.Left);
        header.Children.Add(new TextBlock { Text = title, FontSize = 14, FontWeight = FontWeights.SemiBold, Foreground = Accent, VerticalAlignment = VerticalAlignment.Center });
        var links = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
        // AutoFill and SameDir act on all three directories at once, no matter which row's link
        // was clicked.
        links.Children.Add(SmallButton(L.Get("set.auto"), (s, e) => AutoFill()));
        links.Children.Add(SmallButton(L.Get("set.same"), (s, e) => SameDir()));
        DockPanel.SetDock(links, Dock.Right);
        header.Children.Add(links);
        grid.Children.Add(header);

        var path = new Grid();
        path.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        path.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        StyleTextBox(box);
        // Any change to any path box refreshes all three status lines, not only this row's.
        box.TextChanged += (s, e) => RefreshStates();
        Grid.SetColumn(box, 0);
        path.Children.Add(box);
        var browseBtn = NeonButton(L.Get("set.browse"), width: 86);
        browseBtn.Click += (s, e) => { if (null != browse) browse(); };
        browseBtn.Margin = new Thickness(10, 0, 0, 0);
        Grid.SetColumn(browseBtn, 1);
        path.Children.Add(browseBtn);
        grid.Children.Add(path);
        Grid.SetRow(path, 1);

        // The shared status TextBlock is styled here, not in StateLine, so it is monospaced only
        // once it has been placed in a row.
        state.Margin = new Thickness(2, 6, 0, 0);
        state.FontSize = 11.5;
        state.FontFamily = new FontFamily("Consolas, Segoe UI");
        grid.Children.Add(state);
        Grid.SetRow(state, 2);

        return grid;
    }

    /// <summary>
    /// Places a port label above a styled text box. Parse checks the value only at save time.
    /// </summary>
    FrameworkElement PortCol(string label, TextBox box)
    {
        var grid = new Grid { Margin = new Thickness(0, 0, 12, 0) };
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        grid.Children.Add(new TextBlock { Text = label, FontSize = 12, Foreground = Subtle, Margin = new Thickness(2, 0, 0, 6) });
        StyleTextBox(box);
        // Must come after StyleTextBox, which sets the size to 13.
        box.FontSize = 14;
        Grid.SetRow(box, 1);
        grid.Children.Add(box);
        return grid;
    }

    static System.Windows.UIElement Spacer(double h) { return new Border { Height = h }; }
    /// <summary>
    /// Starts with a single space so the line keeps its height before SetState fills it.
    /// </summary>
    static TextBlock StateLine() { return new TextBlock { Text = " ", Foreground = Subtle, FontSize = 11.5 }; }

    /// <summary>
    /// Gives path and port boxes the same dark, fixed-height, monospaced look.
    /// </summary>
    void StyleTextBox(TextBox box)
    {
        box.Height = 34;
        box.FontFamily = new FontFamily("Consolas, Segoe UI");
        box.FontSize = 13;
        box.Foreground = new SolidColorBrush(Color.FromRgb(0xDC, 0xF0, 0xFF));
        box.Background = new SolidColorBrush(Color.FromRgb(0x05, 0x0A, 0x19));
        box.BorderBrush = new SolidColorBrush(Color.FromRgb(0x2A, 0x5A, 0x72));
        box.BorderThickness = new Thickness(1);
        box.Padding = new Thickness(9, 0, 9, 0);
        box.VerticalContentAlignment = VerticalAlignment.Center;
        box.CaretBrush = Accent;
        box.SelectionBrush = new SolidColorBrush(Color.FromArgb(0x66, 0x00, 0xFF, 0xFF));
    }

    /// <summary>
    /// Builds the borderless link-style buttons that sit in each row header.
    /// </summary>
    Button SmallButton(string text, RoutedEventHandler onClick)
    {
        var b = new Button { Content = text, Cursor = Cursors.Hand, Margin = new Thickness(8, 0, 0, 0), Padding = new Thickness(10, 3, 10, 3) };
        StyleLink(b);
        b.Click += onClick;
        return b;
    }

    void StyleLink(Button b)
    {
        b.FontSize = 11.5;
        b.Foreground = Accent;
        b.Background = System.Windows.Media.Brushes.Transparent;
        b.Template = BuildTemplate(null, 0);
    }

    /// <summary>
    /// Builds a 36-pixel-high button. The primary style adds a cyan gradient and a glow effect; the
    /// plain style uses the card colors.
    /// </summary>
    internal static Button NeonButton(string text, double width = 0, bool primary = false, RoutedEventHandler onClick = null)
    {
        var b = new Button { Content = text, Width = width, Height = 36, Cursor = Cursors.Hand, FontSize = 13.5, FontWeight = FontWeights.SemiBold };
        if (primary)
        {
            b.Foreground = new SolidColorBrush(Color.FromRgb(0x00, 0x1A, 0x1F));
            b.Background = VGradient();
            b.BorderBrush = new SolidColorBrush(Color.FromRgb(0x00, 0xFF, 0xFF));
            b.Template = BuildTemplate(
                new System.Windows.Media.Effects.DropShadowEffect { BlurRadius = 16, ShadowDepth = 0, Color = Color.FromRgb(0x00, 0xFF, 0xFF), Opacity = 0.55 },
                1);
        }
        else
        {
            b.Foreground = Accent;
            b.Background = new SolidColorBrush(Color.FromRgb(0x0A, 0x0F, 0x23));
            b.BorderBrush = new SolidColorBrush(Color.FromRgb(0x2A, 0x5A, 0x72));
            b.Template = BuildTemplate(null, 1);
        }
        if (null != onClick) b.Click += onClick;
        return b;
    }

    /// <summary>
    /// Builds a Border that binds its background, border brush and border thickness to the button,
    /// with centered content. An optional effect is applied to that border.
    /// </summary>
    static ControlTemplate BuildTemplate(System.Windows.Media.Effects.Effect glow, double borderThickness)
    {
        var tmpl = new ControlTemplate(typeof(Button));
        var b = new FrameworkElementFactory(typeof(Border));
        var rs = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.TemplatedParent);
        // Binding to the templated parent means the hover and press triggers below, which change
        // the button's own Background, show up in the border.
        b.SetBinding(Border.BackgroundProperty, new System.Windows.Data.Binding("Background") { RelativeSource = rs });
        b.SetBinding(Border.BorderBrushProperty, new System.Windows.Data.Binding("BorderBrush") { RelativeSource = rs });
        b.SetBinding(Border.BorderThicknessProperty, new System.Windows.Data.Binding("BorderThickness") { RelativeSource = rs });
        b.SetValue(Border.CornerRadiusProperty, new CornerRadius(4));
        b.SetValue(Border.PaddingProperty, new Thickness(10, 0, 10, 0));
        if (null != glow) b.SetValue(UIElement.EffectProperty, glow);
        var content = new FrameworkElementFactory(typeof(ContentPresenter));
        content.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
        content.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
        b.AppendChild(content);
        tmpl.VisualTree = b;
        // These setters name no target, so they apply to the button itself. The disabled trigger
        // greys the Foreground, which the content presenter inherits.
        var hover = new Trigger { Property = UIElement.IsMouseOverProperty, Value = true };
        hover.Setters.Add(new Setter(Border.BackgroundProperty, new SolidColorBrush(Color.FromRgb(0x1A, 0x20, 0x40))));
        tmpl.Triggers.Add(hover);
        var press = new Trigger { Property = ButtonBase.IsPressedProperty, Value = true };
        press.Setters.Add(new Setter(Border.BackgroundProperty, new SolidColorBrush(Color.FromRgb(0x24, 0x3A, 0x52))));
        tmpl.Triggers.Add(press);
        var dis = new Trigger { Property = UIElement.IsEnabledProperty, Value = false };
        dis.Setters.Add(new Setter(Control.ForegroundProperty, new SolidColorBrush(Color.FromRgb(0x50, 0x58, 0x6E))));
        tmpl.Triggers.Add(dis);
        return tmpl;
    }

    /// <summary>
    /// A horizontal white-to-cyan-to-teal fade used for the rule under the header.
    /// </summary>
    static LinearGradientBrush HGradient()
    {
        return new LinearGradientBrush
        {
            StartPoint = new System.Windows.Point(0, 0), EndPoint = new System.Windows.Point(1, 0),
            GradientStops = {
                new GradientStop(Color.FromRgb(0xFF, 0xFF, 0xFF), 0), new GradientStop(Color.FromRgb(0x00, 0xFF, 0xFF), 0.6),
                new GradientStop(Color.FromRgb(0x00, 0x5A, 0x78), 1),
            },
        };
    }
    /// <summary>
    /// A vertical cyan fade used as the fill of the primary button.
    /// </summary>
    static LinearGradientBrush VGradient()
    {
        return new LinearGradientBrush
        {
            StartPoint = new System.Windows.Point(0, 0), EndPoint = new System.Windows.Point(0, 1),
            GradientStops = {
                new GradientStop(Color.FromRgb(0x00, 0xE5, 0xE5), 0), new GradientStop(Color.FromRgb(0x00, 0xA8, 0xC8), 1),
            },
        };
    }

    /// <summary>
    /// Opens a file picker pre-named with the probe's file name and writes the chosen file's
    /// directory into the box.
    /// </summary>
    void Browse(TextBox box, string probe)
    {
        // CheckFileExists is off, so a typed file name that does not exist is still accepted and
        // its folder is used.
        var dlg = new OpenFileDialog { Title = L.Get("set.title"), FileName = Path.GetFileName(probe), Filter = "可执行文件|*.exe|所有文件|*.*", CheckFileExists = false };
        // The picker opens in the current directory only if the box names an existing folder.
        if (box.Text != "" && Directory.Exists(box.Text)) dlg.InitialDirectory = box.Text;
        if (dlg.ShowDialog(this) == true)
        {
            var dir = Path.GetDirectoryName(dlg.FileName);
            // An exe picked in the probe's own subfolder (mysql\bin) gives the folder above it.
            var sub = Path.GetDirectoryName(probe);
            // Example: with probe "mysql\bin\mysqld.exe", picking D:\srv\mysql\bin\mysqld.exe
            // gives dir D:\srv\mysql\bin. That ends with "\mysql\bin", so the last 10 characters
            // are cut, leaving D:\srv. For bnetserver.exe the sub path is empty and the dir is
            // kept as is.
            if (sub != "" && dir != null && dir.EndsWith("\\" + sub, StringComparison.OrdinalIgnoreCase)) dir = dir.Substring(0, dir.Length - sub.Length - 1);
            // A picker result without a directory part leaves the box unchanged.
            if (!string.IsNullOrEmpty(dir)) box.Text = dir;
        }
    }

    /// <summary>
    /// Copies one existing directory into all three boxes, for installs that share a single folder.
    /// </summary>
    void SameDir()
    {
        // The world directory wins, then bnet, then MySQL, taking the first box that is not empty.
        // The text is compared untrimmed, so a box holding only spaces still counts as set.
        var d = worldDir.Text != "" ? worldDir.Text : (bnetDir.Text != "" ? bnetDir.Text : mysqlDir.Text);
        if (d == "") return;
        mysqlDir.Text = d; bnetDir.Text = d; worldDir.Text = d;
        // Each assignment raises TextChanged only when the text actually changes; this call
        // refreshes the status lines in every case.
        RefreshStates();
    }

    /// <summary>
    /// Uses LocalConfigStore.DetectBinDir to fill all three directories with one detected folder.
    /// When that returns null it warns the user and leaves the form unchanged.
    /// </summary>
    void AutoFill()
    {
        var d = LocalConfigStore.DetectBinDir();
        if (null == d)
        {
            MessageBox.Show(this, "未能自动探测到服务端 bin 目录，请手动选择。", L.Get("set.auto"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
            return;
        }
        mysqlDir.Text = d; bnetDir.Text = d; worldDir.Text = d;
        // Reads "port" from my.ini in the detected folder, with 3377 as the fallback argument. The
        // MySQL port box is set only for positive results.
        var port = LocalConfigStore.ConfGetInt(Path.Combine(d, "my.ini"), "port", 3377);
        if (port > 0) mysqlPort.Text = port.ToString();
        RefreshStates();
    }

    /// <summary>
    /// Clears the directories and puts back the same default ports that Parse uses as fallbacks.
    /// </summary>
    void Reset()
    {
        mysqlDir.Text = ""; bnetDir.Text = ""; worldDir.Text = "";
        mysqlPort.Text = "3377"; bnetPort.Text = "1119"; worldPort.Text = "8085";
        RefreshStates();
    }

    void RefreshStates()
    {
        SetState(mysqlDir, mysqlState, "mysql\\bin\\mysqld.exe");
        SetState(bnetDir, bnetState, "bnetserver.exe");
        SetState(worldDir, worldState, "worldserver.exe");
    }

    /// <summary>
    /// Shows one of four states for a row: empty (the service won't be started), missing directory,
    /// probe file found, or directory present but probe missing.
    /// </summary>
    void SetState(TextBox box, TextBlock state, string probe)
    {
        // Trimmed here and in Save, so surrounding spaces never count as a different path.
        var d = box.Text.Trim();
        if (d == "") { state.Text = "— 未设置（该服务不会被启动）"; state.Foreground = Subtle; return; }
        if (!Directory.Exists(d)) { state.Text = "✕ 目录不存在"; state.Foreground = Danger; return; }
        // The probe is joined to the directory, so for MySQL the box must hold the folder above
        // mysql\bin.
        if (File.Exists(Path.Combine(d, probe)))
        {
            state.Text = "✓ 已找到 " + probe;
            state.Foreground = new SolidColorBrush(Color.FromRgb(0x00, 0xFF, 0xA8));
        }
        else
        {
            state.Text = "⚠ 目录存在，但缺少 " + probe;
            state.Foreground = Amber;
        }
    }

    /// <summary>
    /// Copies the form into cfg, derives the MySQL launch settings, writes the config, then closes.
    /// </summary>
    void Save()
    {
        cfg.MysqlDir = mysqlDir.Text.Trim();
        cfg.BnetDir = bnetDir.Text.Trim();
        cfg.WorldDir = worldDir.Text.Trim();
        // A port that is non-numeric, zero or 65536 and above falls back to its default. For
        // example " 3306 " becomes 3306, and "70000" becomes 3377.
        cfg.MysqlPort = Parse(mysqlPort, 3377);
        cfg.BnetPort = Parse(bnetPort, 1119);
        cfg.RealmPort = Parse(worldPort, 8085);
        cfg.Normalize();
        // An empty MySQL directory clears the MySQL executable, admin path and arguments, so no
        // MySQL command is kept.
        if (cfg.MysqlDir != "")
        {
            // A positive port in cfg.MysqlDefaultsFile overrides the typed one. Example: typed
            // 3377 and the file says 3306, so 3306 is saved.
            var p = LocalConfigStore.ConfGetInt(cfg.MysqlDefaultsFile, "port", 0);
            if (p > 0 && p != cfg.MysqlPort) cfg.MysqlPort = p;
            cfg.MysqlExe = cfg.MysqlDaemonExe;
            cfg.MysqlAdminExe = cfg.MysqlAdminPath;
            // The defaults-file path is wrapped in quotes so that spaces in it survive.
            cfg.MysqlArgs = "--defaults-file=\"" + cfg.MysqlDefaultsFile + "\" --console";
        }
        else
        {
            cfg.MysqlExe = ""; cfg.MysqlAdminExe = ""; cfg.MysqlArgs = "";
        }
        // Only an IOException is reported; the window then stays open with Saved still false. Any
        // other exception type is not caught here.
        try { LocalConfigStore.Save(cfg); }
        catch (IOException ex) { MessageBox.Show(this, ex.Message, L.Get("set.save"), MessageBoxButton.OK, MessageBoxImage.Error); return; }
        Saved = true;
        Close();
    }

    /// <summary>
    /// Accepts only integers from 1 to 65535 after trimming. Anything else returns the fallback.
    /// </summary>
    static int Parse(TextBox box, int fallback)
    {
        int v;
        return int.TryParse(box.Text.Trim(), out v) && v > 0 && v < 65536 ? v : fallback;
    }

    /// <summary>
    /// Shared palette, internal so that other launcher windows can use the same colors.
    /// </summary>
    internal static readonly System.Windows.Media.Brush Accent = new SolidColorBrush(Color.FromRgb(0x00, 0xFF, 0xFF));
    internal static readonly System.Windows.Media.Brush Text = new SolidColorBrush(Color.FromRgb(0xDC, 0xF0, 0xFF));
    internal static readonly System.Windows.Media.Brush Subtle = new SolidColorBrush(Color.FromRgb(0x8F, 0xC7, 0xDC));
    static readonly System.Windows.Media.Brush Faint = new SolidColorBrush(Color.FromRgb(0x4E, 0x6A, 0x80));
    internal static readonly System.Windows.Media.Brush Amber = new SolidColorBrush(Color.FromRgb(0xFF, 0xB3, 0x00));
    internal static readonly System.Windows.Media.Brush Danger = new SolidColorBrush(Color.FromRgb(0xFF, 0x32, 0x32));
}
