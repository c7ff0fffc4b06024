/*
 * Tests how the launcher writes game settings, realm type and bot numbers into the local config
 * under the inherited temporary root, how AI bots are turned on and removed, and how auto-restart
 * starts its watcher script. Each test seeds files through Conf, which returns the path it wrote.
 * It then drives the code under test and reads the result back with Lines or with the matching
 * reader. Forms are never shown; their buttons are pressed through reflection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using TelroTia;
using Xunit;

namespace TelroTia.Tests
{
    // Bots / settings, AI bots and auto-restart, and the rules they rest on.
    public class BotPlacesTests : ConfRoot
    {
        /// <summary>
        /// Finds the button whose text is the translated caption for key and raises its protected
        /// OnClick by reflection, so the form's handler runs as on a real click. First throws if no
        /// button carries that caption.
        /// </summary>
        static void Click(Form f, string key)
        {
            FButton b = f.Controls.OfType<FButton>().First(x => x.Text == Lang.T(key));
            typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(b, new object[] { EventArgs.Empty });
        }

        [Fact]
        public void GameSettingsSaveTheNumbersTypedAndKeepWhatIsMixedOrOwn()
        {
            // With these seeded values, the second box is expected to show the mixed text instead
            // of one number.
            Conf(Path.GetFileName(Local), "[worldserver]", "Rate.Drop.Item.Epic = 3", "SkillChance.Orange = 90");
            using (GameSettingsForm f = new GameSettingsForm(root))
            {
                TextBox[] boxes = f.Controls.OfType<TextBox>().ToArray();
                Assert.Equal(Lang.T("game.mixed"), boxes[1].Text);
                // "2,5" with a comma is accepted and later stored as 2.5. "abc" in the third box
                // makes the whole save refuse, so Changed stays false.
                boxes[0].Text = "2,5";
                boxes[2].Text = "abc";
                Click(f, "game.save");
                Assert.False(f.Changed);
                boxes[2].Text = "100";
                Click(f, "game.save");
                Assert.True(f.Changed);
                // With the backup gone and nothing newly typed, a third save is expected to leave
                // the file alone, so no backup appears.
                File.Delete(Local + ".bak");
                Click(f, "game.save");
                Assert.False(File.Exists(Local + ".bak"));
            }
            string later;
            // The first three values took 2.5 from the first box and the next four stayed 1. The
            // eighth keeps the seeded 3 because the mixed box was left as it was. Index 11 got
            // 100, and from index 19 on the seeded 90 sits among defaults.
            string[] v = LocalConf.Read(root, GameSettings.AllKeys(), out later);
            Assert.Equal(new[] { "2.5", "2.5", "2.5", "1", "1", "1", "1", "3" }, v.Take(8).ToArray());
            Assert.Equal("100", v[11]);
            Assert.Equal(new[] { "90", "75", "25", "0", GameSettings.MailNormal }, v.Skip(19).ToArray());
            // The launcher's marker line is expected right after the section header.
            Assert.Equal(GameSettings.Mark, Lines(Local)[1]);
        }

        [Fact]
        public void AiBotsTurnOnPullsTheModelAndRemoveTakesItAway()
        {
            // Starts the model server from the test output folder with its model store inside the
            // temporary root, so models pulled and removed here touch only this run.
            ProcessStartInfo si = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ollama.exe"), "serve") { UseShellExecute = false };
            si.EnvironmentVariables["OLLAMA_MODELS"] = Path.Combine(root, "models");
            using (Process ollama = Process.Start(si))
                try
                {
                    // Waits for the server to answer, with a cancel check that always returns
                    // false.
                    Assert.True(BotChat.WaitAnswering(30, () => false));
                    // An empty file at the PythonExe path is expected to let TurnOn go ahead;
                    // RemoveAll must later take it away.
                    Directory.CreateDirectory(Path.GetDirectoryName(AiBots.PythonExe(root)));
                    File.WriteAllText(AiBots.PythonExe(root), "");
                    AiWork w = new AiWork(root);
                    List<string> later;
                    // TurnOn is expected to pull the chosen model, save the choice as on and
                    // enable it in the realm config, leaving Error empty.
                    w.TurnOn(new AiChoice { Tier = "cpu", Model = "llama3.2:1b", Workers = 1 }, out later);
                    Assert.Equal("", w.Error);
                    Assert.Equal(new[] { "llama3.2:1b" }, BotChat.Models());
                    Assert.True(AiBots.Load(root).On);
                    string model;
                    Assert.True(AiBots.RealmOn(root, out model));
                    Assert.Equal("llama3.2:1b", model);

                    // RemoveAll undoes every part: no models remain, the saved choice and realm
                    // flag are off, and Python is no longer ready.
                    w.RemoveAll(AiBots.Load(root), AiBots.Tiers(root), out later);
                    Assert.Empty(BotChat.Models());
                    Assert.False(AiBots.Load(root).On);
                    Assert.False(AiBots.RealmOn(root, out model));
                    Assert.False(AiBots.PythonReady(root));
                }
                finally { ollama.Kill(); ollama.WaitForExit(5000); }
        }

        [Fact]
        public void AutoRestartStartsTheRepacksWatcherWithPowerShell()
        {
            // The script is copied into a repack folder under root; its log is expected under
            // root's logs folder, one level above the script.
            string repack = Path.Combine(root, "repack"), script = Path.Combine(repack, "AutoRestart-QuadeVel.ps1"), log = Path.Combine(root, "logs", "autorestart.log");
            Directory.CreateDirectory(repack);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AutoRestart-QuadeVel.ps1"), script);
            ServerOps.StartAutoRestart(repack);
            try
            {
                // The watcher starts in its own process, so this polls every half second, up to a
                // minute, for its log.
                for (int i = 0; i < 120 && !File.Exists(log); i++) Thread.Sleep(500);
                Assert.EndsWith(" watching the server", Lines(log)[0]);
            }
            finally
            {
                // The watcher runs until it is ended; StopAutoRestart finds it through WMI, which Mono lacks.
                foreach (string dir in Directory.GetDirectories("/proc"))
                    try { if (File.ReadAllText(Path.Combine(dir, "cmdline")).Contains(script)) using (Process p = Process.GetProcessById(int.Parse(Path.GetFileName(dir)))) p.Kill(); }
                    catch (Exception) { }
            }
        }

        [Fact]
        public void RealmTypeShowsFourAsNormalAndAnUnlistedValueAsItsOwn()
        {
            int type;
            string later;
            List<string> off;
            Conf(Path.GetFileName(Local), "[worldserver]", "GameType = 4");
            // Current maps GameType 4 to choice 0 and still reports the raw 4 through type.
            Assert.Equal(0, RealmType.Current(root, out type, out later));
            Assert.Equal(4, type);
            // Writing choice 3 stores GameType 8, so reading back gives choice 3 and raw type 8.
            RealmType.Write(root, 3, out off);
            Assert.Equal(3, RealmType.Current(root, out type, out later));
            Assert.Equal(8, type);
            Conf(Path.GetFileName(Local), "[worldserver]", "GameType = 12");
            // An unlisted number such as 12, or text that is no number, gives -1.
            Assert.Equal(-1, RealmType.Current(root, out type, out later));
            Conf(Path.GetFileName(Local), "[worldserver]", "GameType = pvp");
            Assert.Equal(-1, RealmType.Current(root, out type, out later));
        }

        [Fact]
        public void RetiredKeysAreTurnedOffInLaterFilesAndOnlyTheFirstSectionMigrates()
        {
            // The retired key sits under a second section, and MigrateOld looks only at the first,
            // so it returns -1.
            Conf(Path.GetFileName(Local), "[worldserver]", "Mine = 1", "[other]", "Playerbot.World.MaxBots = 120");
            Assert.Equal(-1, BotCount.MigrateOld(root));
            // A later file sets the same retired key. Writing any bot count is expected to comment
            // it out there with a turned-off note and to report that file in off.
            string later = Conf("zz-zz.conf", "[worldserver]", "Playerbot.World.MaxBots = 400");
            List<string> off;
            BotCount.Write(root, 0, out off);
            Assert.Equal(new[] { "zz-zz.conf" }, off);
            Assert.StartsWith("# Playerbot.World.MaxBots = 400   (turned off", Lines(later)[1]);
        }
    }
}
