/*
 * Starts the WPF application on an STA thread with the main window open.
 */
using System;
using System.Windows;

namespace ForeverLauncher
{
    /// <summary>程序入口：打开主窗口</summary>
    public sealed class App : Application
    {
        [STAThread]
        public static void Main()
        {
            new App().Run(new MainWindow());
        }
    }
}
