// Stand-in for the game's world server worldserver.exe, which can't be had here. It runs no world;
// it only lets the launchers find, start, probe, save and stop a world server on this machine.
// Like the real server it reads the conf named by "-c <conf>" (worldserver.conf in the working
// folder by default): BindIP (0.0.0.0), WorldServerPort (8085) and LogsDir (the folder of
// Server.log, the working folder by default). It listens on that port and reads console commands:
// "save all" answers with a line, "server shutdown" and "server exit" end it (a leading "." or "!"
// is allowed), and so does closed input. What it says goes to its console and to Server.log.
using System;
using System.IO;
using System.Text;

static class Program
{
    static string log = "Server.log";

    static int Main(string[] args)
    {
        string confFile = "worldserver.conf";
        for (int i = 0; i + 1 < args.Length; i++) if (args[i] == "-c") confFile = args[i + 1];
        var conf = StubConf.Read(confFile);
        log = Path.Combine(StubConf.Get(conf, "LogsDir", ""), "Server.log");
        try { StubConf.Listen(conf, "WorldServerPort", 8085, c => { }); }
        catch (Exception ex)
        {
            Say("worldserver: " + ex.Message);
            return 1;
        }
        Say("worldserver (" + confFile + ") ready");
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string cmd = line.Trim().TrimStart('.', '!').ToLowerInvariant();
            if (cmd == "save all") Say("All characters saved.");
            else if (cmd.StartsWith("server shutdown") || cmd.StartsWith("server exit")) break;
            else if (cmd != "") Say("Unknown command: " + line.Trim());
        }
        Say("worldserver (" + confFile + ") shutting down");
        return 0;
    }

    static void Say(string text)
    {
        Console.WriteLine(text);
        byte[] b = Encoding.UTF8.GetBytes(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + text + Environment.NewLine);
        // Shared, so two worldservers in one folder and the launcher's LogTail can use the file at once.
        using (var f = new FileStream(log, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete)) f.Write(b, 0, b.Length);
    }
}
