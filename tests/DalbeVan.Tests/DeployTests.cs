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

        static string Size(string name)
        {
            byte[] b = Payload.Bytes(name);
            return b == null ? "缺失" : b.LongLength.ToString("N0");
        }

        [Fact]
        public void WindowListsTheEightWithSizeAndState()
        {
            using (var form = (Form)Payload.Call("BuildForm"))
            {
                Assert.Equal(Payload.Names, Rows().Select(r => r[0]));
                foreach (var r in Rows())
                {
                    Assert.Equal(Size(r[0]), r[1]);
                    Assert.Equal(r[1] == "缺失" ? "内嵌资源缺失" : "新增", r[2]);
                }
                foreach (string data in new[] { "ClientSetup.cmd", "ClientSetup.ps1", "forever_root_ca.crt", "README-70938.txt" })
                    Assert.NotNull(Payload.Bytes(data));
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
            if (Payload.FirstMissing == null)
                Assert.Equal(8, Payload.Call("WritePayload", dir, "20300101-000000", add));
            else
                Assert.Contains(Payload.FirstMissing, Assert.Throws<InvalidOperationException>(() => Payload.Call("WritePayload", dir, "20300101-000000", add)).Message);
            Payload.AssertWritten(dir);
            foreach (string name in Payload.Names.TakeWhile(n => n != Payload.FirstMissing))
                Assert.Equal("old " + name, File.ReadAllText(Path.Combine(dir, name + ".bak-20300101-000000")));

            Payload.Call("StartClientSetup", dir, add);
            Assert.Contains(log, l => l.Contains("配置未执行"));
        }

        [Fact]
        public void OnlyTheNewestBackupIsKept()
        {
            string dir = Payload.NewDir();
            foreach (string f in new[] { "a.exe.bak-20240101-000000", "a.exe.bak-20250101-000000", "a.exe.bak-20231231-235959", "a.exe.config.bak-20200101-000000" })
                File.WriteAllText(Path.Combine(dir, f), f);
            Assert.Equal(2, Payload.Call("CleanOldBackups", dir, "a.exe", new Action<string>(m => { })));
            Assert.Equal(new[] { "a.exe.bak-20250101-000000", "a.exe.config.bak-20200101-000000" },
                Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal));
        }

        [Fact]
        public void AnyOneMarkerMakesAClientRoot()
        {
            Assert.False((bool)Payload.Call("IsClientDir", Path.Combine(Payload.NewDir(), "gone")));
            Assert.False((bool)Payload.Call("IsClientDir", Payload.NewDir()));
            foreach (string marker in new[] { "_classic_beta_/WowB.exe", "Wow.exe", ".build.info", "QuadeVelLauncher.exe", "_classic_beta_/" })
            {
                string dir = Payload.NewDir(), path = Path.Combine(dir, marker);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                if (!marker.EndsWith("/")) File.WriteAllText(path, "");
                Assert.True((bool)Payload.Call("IsClientDir", dir), marker);
            }
        }
    }
}
