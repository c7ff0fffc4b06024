/*
 * Tests DalbeVan's deploy window and its helpers by calling private statics of DalbeVan.Program
 * through Payload. Rows reads the form's _lvFiles ListView as name, size and state, so every test
 * calls BuildForm before reading it. The tests cover the list with no folder chosen and after a
 * folder is chosen, writing the payload with dated backups and a soft failure of setup, pruning
 * backups to the newest, and which markers make a folder a client root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace DalbeVan.Tests
{
    public class DeployTests
    {
        static string[][] Rows()
        {
            var lv = (ListView)Payload.Field("_lvFiles");
            return lv.Items.Cast<ListViewItem>().Select(i => new[] { i.Text, i.SubItems[1].Text, i.SubItems[2].Text }).ToArray();
        }

        [Fact]
        public void WindowListsTheEightWithSizeAndState()
        {
            using (var form = (Form)Payload.Call("BuildForm"))
            {
                Assert.Equal(Payload.Names, Rows().Select(r => r[0]));
                foreach (var r in Rows())
                {
                    // The size column is the embedded resource's byte count formatted with N0 in
                    // the current culture. For example, 12345 bytes gives "12,345" under en-US.
                    Assert.Equal(Payload.Bytes(r[0]).LongLength.ToString("N0"), r[1]);
                    // With no folder chosen, every row shows the new-file state 新增.
                    Assert.Equal("新增", r[2]);
                }
            }
        }

        [Fact]
        public void ChosenFolderIsCheckedAndItsFilesShowAsOverwritten()
        {
            string dir = Payload.NewDir();
            File.WriteAllText(Path.Combine(dir, "ClientSetup.cmd"), "old");
            using (var form = (Form)Payload.Call("BuildForm"))
            {
                // What Browse does once its dialog returns a folder.
                Assert.False((bool)Payload.Call("IsClientDir", dir));
                Payload.Call("RefreshFileList", dir);
                // Only the name that already exists in the folder, ClientSetup.cmd, switches to
                // the overwrite-with-backup state. The absent ClientSetup.ps1 stays 新增.
                Assert.Equal("覆盖（原文件先备份）", Rows().Single(r => r[0] == "ClientSetup.cmd")[2]);
                Assert.Equal("新增", Rows().Single(r => r[0] == "ClientSetup.ps1")[2]);
            }
        }

        [Fact]
        public void DeployWritesThePayloadAndFailsSoftlyWithoutCmd()
        {
            // What Deploy runs after its questions: WritePayload, then StartClientSetup.
            string dir = Payload.NewDir();
            foreach (string name in Payload.Names) File.WriteAllText(Path.Combine(dir, name), "old " + name);
            var log = new List<string>();
            Action<string> add = log.Add;
            // WritePayload returns the count written, 8, one per name. The stamp "20300101-000000"
            // becomes the backup suffix, so ClientSetup.cmd is kept as
            // ClientSetup.cmd.bak-20300101-000000.
            Assert.Equal(8, Payload.Call("WritePayload", dir, "20300101-000000", add));
            Payload.AssertWritten(dir);
            foreach (string name in Payload.Names)
                Assert.Equal("old " + name, File.ReadAllText(Path.Combine(dir, name + ".bak-20300101-000000")));

            // StartClientSetup must report through the callback and must not throw. The test
            // expects a line containing 配置未执行 when cmd cannot run.
            Payload.Call("StartClientSetup", dir, add);
            Assert.Contains(log, l => l.Contains("配置未执行"));
        }

        [Fact]
        public void OnlyTheNewestBackupIsKept()
        {
            string dir = Payload.NewDir();
            foreach (string f in new[] { "a.exe.bak-20240101-000000", "a.exe.bak-20250101-000000", "a.exe.bak-20231231-235959", "a.exe.config.bak-20200101-000000" })
                File.WriteAllText(Path.Combine(dir, f), f);
            // Of the three a.exe backups only the newest, 20250101, stays, so 2 are removed.
            // a.exe.config.bak-20200101-000000 belongs to another file and is kept, even though
            // its name starts with "a.exe".
            Assert.Equal(2, Payload.Call("CleanOldBackups", dir, "a.exe", new Action<string>(m => { })));
            Assert.Equal(new[] { "a.exe.bak-20250101-000000", "a.exe.config.bak-20200101-000000" },
                Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal));
        }

        [Fact]
        public void AnyOneMarkerMakesAClientRoot()
        {
            Assert.False((bool)Payload.Call("IsClientDir", Path.Combine(Payload.NewDir(), "gone")));
            Assert.False((bool)Payload.Call("IsClientDir", Payload.NewDir()));
            // Any one marker is enough. The entry ending in "/" stands for the _classic_beta_
            // folder alone, so only that directory is created for it.
            foreach (string marker in new[] { "_classic_beta_/WowB.exe", "Wow.exe", ".build.info", "QuadeVelLauncher.exe", "_classic_beta_/" })
            {
                string dir = Payload.NewDir(), path = Path.Combine(dir, marker);
                // For "Wow.exe" the directory name is the temp folder itself. For the nested
                // markers, the subfolder is created first.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                if (!marker.EndsWith("/")) File.WriteAllText(path, "");
                Assert.True((bool)Payload.Call("IsClientDir", dir), marker);
            }
        }
    }
}
