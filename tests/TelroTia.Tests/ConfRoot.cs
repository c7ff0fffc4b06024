using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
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

        // The tests' own folder, also from a step run in the launcher as a program (LaunchRoot.Step).
        protected static string Bin { get { return Environment.GetEnvironmentVariable("LAUNCHER_TESTS_DIR") ?? AppDomain.CurrentDomain.BaseDirectory; } }

        // Runs the form; each open message box is answered Yes and its text kept, and every 200 ms
        // step is asked whether the work is done, which closes the form (a minute at most). Two
        // timers, as Mono fires no timer again while its own Tick runs. The texts, in order.
        protected static List<string> Drive(Form form, Func<bool> step)
        {
            List<string> said = new List<string>();
            FieldInfo text = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic)
                .GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
            DateTime until = DateTime.UtcNow.AddMinutes(1);
            Timer answer = new Timer { Interval = 200 }, steps = new Timer { Interval = 200 };
            answer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                    if (f.GetType().Name == "MessageBoxForm" && f.DialogResult == DialogResult.None)
                    {
                        said.Add((string)text.GetValue(f));
                        f.DialogResult = DialogResult.Yes;
                    }
            };
            steps.Tick += delegate { if (step() || DateTime.UtcNow > until) { steps.Stop(); form.Close(); } };
            answer.Start(); steps.Start();
            Application.Run(form);
            answer.Dispose(); steps.Dispose();
            return said;
        }

        public void Dispose() { try { Directory.Delete(root, true); } catch (Exception) { } }
    }
}
