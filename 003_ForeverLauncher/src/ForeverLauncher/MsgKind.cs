namespace ForeverLauncher
{
    /// <summary>主窗口日志里一行的种类（决定颜色）</summary>
    public enum MsgKind
    {
        Info,   // 启停结果
        Warn,   // 配置问题
        Error,  // 异常
        Log     // 服务器日志（LogTail）
    }
}
