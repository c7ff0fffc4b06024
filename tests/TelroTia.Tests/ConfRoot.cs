using System;
using System.IO;
using TelroTia;
using Xunit;

// Setup's build lists, Lang and Skin are the program's statics, and the game ports are this
// machine's: the tests of this part run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TelroTia.Tests
{
    // A package root of its own for each test, deleted afterwards.
    public abstract class ConfRoot : IDisposable
    {
        protected readonly string root = Path.Combine(Path.GetTempPath(), "telrotia-" + Guid.NewGuid().ToString("N"));
        protected string Local { get { return BotChat.LocalConf(root); } }

        // Writes a .conf beside the launcher's own file (or the launcher's own, by its name).
        protected string Conf(string name, params string[] lines)
        {
            string path = Path.Combine(BotChat.ConfDir(root), name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, lines);
            return path;
        }

        protected static string[] Lines(string path) { return File.ReadAllLines(path); }

        public void Dispose() { try { Directory.Delete(root, true); } catch (Exception) { } }
    }
}
