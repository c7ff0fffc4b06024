/*
 * Tests how LocalConfigStore loads and saves localservers.json in the program's folder. LoadJson
 * overwrites that shared file before each Load, which is why the assembly turns off parallel test
 * runs. The cases cover a save and load round trip, finding the folder that holds both servers,
 * fields wrapped one level down, falling back to a single realm, bad realms values, and MySQL
 * settings taken from my.ini. TempDir gives each test a fresh folder to point paths at.
 */
using System;
using System.IO;
using System.Linq;
using ForeverLauncher;
using Xunit;

// Every test here and in LocalServerTests uses the one localservers.json beside the program.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ForeverLauncher.Tests
{
    public class LocalConfigTests
    {
        /// <summary>The folder of the program, where LocalConfigStore looks for localservers.json first.</summary>
        internal static readonly string ExeDir = Path.GetDirectoryName(typeof(LocalConfig).Assembly.Location);

        internal static string TempDir()
        {
            string d = Path.Combine(Path.GetTempPath(), "fl-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(d);
            return d;
        }

        static LocalConfig LoadJson(string json)
        {
            File.WriteAllText(Path.Combine(ExeDir, "localservers.json"), json);
            return LocalConfigStore.Load();
        }

        [Fact]
        public void SavedConfigLoadsBack()
        {
            string dir = TempDir();
            var c = new LocalConfig { BinDir = dir, MysqlPort = 3390, BnetPort = 1200 };
            c.Realms.Add(new RealmServerConfig { Name = "A", Config = "a.conf", Port = 9001 });
            c.Realms.Add(new RealmServerConfig { Name = "B", Config = "b.conf", Port = 9002, Enabled = false });
            File.WriteAllText(Path.Combine(ExeDir, "localservers.json"), "");
            LocalConfigStore.Save(c);

            var back = LocalConfigStore.Load();
            Assert.Equal("", back.LoadProblem);
            // Only BinDir was set, yet MysqlDir, BnetDir and WorldDir all come back as that same
            // folder after Save and Load.
            Assert.Equal(new[] { dir, dir, dir, dir }, new[] { back.BinDir, back.MysqlDir, back.BnetDir, back.WorldDir });
            Assert.Equal(new[] { 3390, 1200 }, new[] { back.MysqlPort, back.BnetPort });
            // The realms keep their order, names, configs, ports and the false Enabled of B.
            Assert.Equal(new[] { "A a.conf 9001 True", "B b.conf 9002 False" },
                back.EffectiveRealms().Select(r => r.Name + " " + r.Config + " " + r.Port + " " + r.Enabled));
        }

        [Fact]
        public void AutoDetectFindsTheFolderWithBothServers()
        {
            // The stand-ins bnetserver.exe and worldserver.exe are built beside the program.
            string found = LocalConfigStore.DetectBinDir();
            Assert.Equal(Path.GetFullPath(ExeDir), found);
            var c = new LocalConfig { BinDir = found };
            c.Normalize();
            var servers = new LocalServer(c);
            // Bnet and world count as configured from BinDir alone. MySQL does not, since nothing
            // was set for it.
            Assert.True(servers.Bnet.Configured && servers.World.Configured);
            Assert.False(servers.Mysql.Configured);
        }

        [Fact]
        public void FieldsWrappedOneLevelDownAreFound()
        {
            // Every field sits under "main". mysqlPort is given as the string "3400" and must
            // still load as the number 3400. The realm has no config, so it gets "" and is enabled
            // by default.
            var c = LoadJson("{ \"main\": { \"binDir\": \"" + TempDir() + "\", \"mysqlPort\": \"3400\", \"realms\": [ { \"name\": \"A\", \"port\": 9001 } ] } }");
            Assert.Equal("", c.LoadProblem);
            Assert.Equal(3400, c.MysqlPort);
            var r = c.EffectiveRealms().Single();
            Assert.Equal(new object[] { "A", "", 9001, true }, new object[] { r.Name, r.Config, r.Port, r.Enabled });
        }

        [Fact]
        public void WithoutRealmsTheSingleRealmIsUsed()
        {
            var c = LoadJson("{ \"binDir\": \"" + TempDir() + "\", \"realmConfig\": \"w.conf\", \"realmPort\": 9100 }");
            // With no realms list, a problem is reported, and realmConfig and realmPort make up
            // one realm named Normal.
            Assert.Contains("没有 realms", c.LoadProblem);
            var r = c.EffectiveRealms().Single();
            Assert.Equal(new object[] { "Normal", "w.conf", 9100, true }, new object[] { r.Name, r.Config, r.Port, r.Enabled });
        }

        [Fact]
        public void BadRealmsAreReportedAndFallBack()
        {
            string dir = TempDir();
            // A realms value that is a string is reported as a type problem. An array with no
            // objects in it is reported separately, and both fall back to the single Normal realm.
            var notAList = LoadJson("{ \"binDir\": \"" + dir + "\", \"realms\": \"A\" }");
            Assert.StartsWith("realms 类型无法解析", notAList.LoadProblem);
            var noObjects = LoadJson("{ \"binDir\": \"" + dir + "\", \"realms\": [ 1, \"A\" ] }");
            Assert.Contains("解析不出条目", noObjects.LoadProblem);
            Assert.Equal("Normal", noObjects.EffectiveRealms().Single().Name);
        }

        [Fact]
        public void MysqlIsFilledFromMyIni()
        {
            string dir = TempDir();
            Directory.CreateDirectory(Path.Combine(dir, "mysql", "bin"));
            File.WriteAllText(Path.Combine(dir, "mysql", "bin", "mysqld.exe"), "");
            // The commented "#port=1" must be skipped, and "port = 3391" must be read despite the
            // spaces around '='.
            File.WriteAllText(Path.Combine(dir, "my.ini"), "[mysqld]\n#port=1\nport = 3391\n");
            var c = LoadJson("{ \"mysqlDir\": \"" + dir + "\", \"realms\": [ {} ] }");
            // mysqld.exe is found under mysql\bin inside mysqlDir. The arguments point
            // --defaults-file at the my.ini in mysqlDir.
            Assert.Equal(Path.Combine(dir, "mysql", "bin", "mysqld.exe"), c.MysqlExe);
            Assert.Equal("--defaults-file=\"" + Path.Combine(dir, "my.ini") + "\" --console", c.MysqlArgs);
            Assert.Equal(3391, c.MysqlPort);
            // The admin arguments carry the port read from my.ini as -P3391.
            Assert.Contains(" -P3391 ", LocalConfigStore.MysqlAdminArgs(c));
        }
    }
}
