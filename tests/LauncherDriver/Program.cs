// The launcher as a program for the tests that drive its windows (LaunchRoot.Step): copied into a
// test's package root, it is the launcher's file there, so the launcher's root (Setup.FindRoot) is
// the test's, and its elevated helper modes, which start this file again (FriendCert.RunElevated),
// reach the launcher's Main. "--step Class.Method [args]" runs that static method of TelroTia.Tests
// on the window's thread; when it fails, what failed goes to step-failed.txt in the working folder
// and the exit code is 1. Any other arguments go to the launcher's Main. The launcher and the
// tests' assemblies are loaded from the folder LAUNCHER_TESTS_DIR names.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

static class Program
{
    static int Main(string[] args)
    {
        string dir = Environment.GetEnvironmentVariable("LAUNCHER_TESTS_DIR");
        AppDomain.CurrentDomain.AssemblyResolve += delegate (object s, ResolveEventArgs e)
        {
            string name = Path.Combine(dir, new AssemblyName(e.Name).Name);
            return File.Exists(name + ".dll") ? Assembly.LoadFrom(name + ".dll") : File.Exists(name + ".exe") ? Assembly.LoadFrom(name + ".exe") : null;
        };
        return Run(args);
    }

    // Apart from Main, so that the launcher's assembly is first asked for once the resolver is set.
    [MethodImpl(MethodImplOptions.NoInlining)]
    static int Run(string[] args)
    {
        if (args.Length < 2 || args[0] != "--step") return TelroTia.Program.Main(args);
        int dot = args[1].LastIndexOf('.');
        object[] values = new object[args.Length - 2];
        Array.Copy(args, 2, values, 0, values.Length);
        try
        {
            Assembly.Load("TelroTia.Tests").GetType("TelroTia.Tests." + args[1].Substring(0, dot))
                .GetMethod(args[1].Substring(dot + 1), BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .Invoke(null, values);
            return 0;
        }
        catch (Exception ex)
        {
            File.WriteAllText("step-failed.txt", (ex is TargetInvocationException ? ex.InnerException : ex).ToString());
            return 1;
        }
    }
}
