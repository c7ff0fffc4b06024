using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace TelroTia.Tests
{
    // Host for friends (T7) and Join a friend (T8), their windows run here as the launcher opens
    // them, with the run's realm certificates and its login port on 1119.
    [Collection("tunnel")]
    public class FriendsTests : ConfRoot
    {
        readonly TunnelFixture fx;
        public FriendsTests(TunnelFixture fx) { this.fx = fx; }

        static object Call(object o, string name, params object[] args)
        {
            return o.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, args);
        }

        static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
        }

        // Runs the form; each open message box is answered Yes, and every 200 ms step is asked
        // whether the work is done, which closes the form (a minute at most). Two timers, as
        // Mono fires no timer again while its own Tick runs.
        static void Drive(Form form, Func<bool> step)
        {
            Stopwatch w = Stopwatch.StartNew();
            Timer answer = new Timer { Interval = 200 }, steps = new Timer { Interval = 200 };
            answer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                    if (f.GetType().Name == "MessageBoxForm") f.DialogResult = DialogResult.Yes;
            };
            steps.Tick += delegate { if (step() || w.Elapsed > TimeSpan.FromMinutes(1)) { steps.Stop(); form.Close(); } };
            answer.Start(); steps.Start();
            Application.Run(form);
            answer.Dispose(); steps.Dispose();
        }

        [Fact]
        public void HostForFriendsByPortsPutsTheScriptsAddressInTheCodeAndTurnsOffAgain()
        {
            Directory.CreateDirectory(Path.Combine(root, "certs"));
            Directory.CreateDirectory(Path.Combine(root, "server"));
            Directory.CreateDirectory(Path.Combine(root, "repack"));
            File.Copy(Path.Combine(fx.Root, "certs", "ca.pem"), Path.Combine(root, "certs", "ca.pem"));
            File.WriteAllText(Path.Combine(root, "server", "bnetserver.conf"), "BattlenetPort = 1119\nBindIP = \"127.0.0.1\"\n");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HostForOthers.ps1"), Path.Combine(root, "repack", "HostForOthers.ps1"));
            HostState on = null, off = null;
            bool wasOn = false;
            int stage = 0;
            using (HostForm f = new HostForm(root))
                Drive(f, delegate
                {
                    if (Field<int>(f, "work") != 0 || Field<int>(f, "lastWork") != 0) return false;
                    if (stage == 0) Call(f, "TurnOn", WayForm.Ports);
                    else if (stage == 1) { on = new HostState(root); wasOn = on.On; Call(f, "TurnOff"); }
                    else off = new HostState(root);
                    return ++stage > 2;
                });

            Assert.True(wasOn && on.Direct && !on.Auto && !on.Vpn, "hosting is not on: " + on.Code);
            JoinCode c = JoinCode.Decode(on.Code);
            Assert.Equal(on.Public, c.Address);
            Assert.Equal(AddressFamily.InterNetwork, IPAddress.Parse(c.Address).AddressFamily);
            Assert.Null(c.Tunnel);
            Assert.Equal(HostState.DefaultName(), c.Name);
            Assert.False(off.On || off.DirectTraces);
            Assert.Equal("", off.Code);
        }

        [Fact]
        public void JoinAFriendOnTheFirstStartAddsTheServerSavesAndPicksIt()
        {
            TcpListener rest = new TcpListener(IPAddress.Loopback, 8081), world = new TcpListener(IPAddress.Loopback, 8085);
            rest.Start(); world.Start();
            string sha = FriendCert.Sha256Hex(fx.RealmCa), cer = Path.Combine(fx.Dir, "join.cer");
            // What the elevated --trust-ca does; here the launcher is not the program that runs.
            File.WriteAllBytes(cer, fx.RealmCa);
            FriendCert.TrustElevated(cer, sha);
            string code = new JoinCode { Address = "127.0.0.1", CaHash = JoinCode.Sub(JoinCode.Sha256(fx.RealmCa), 0, 16), Name = "Ann's realm" }.Encode();
            string said = null;
            MainForm m = new MainForm();
            try
            {
                m.FirstMode = "join";
                JoinForm join = null;
                Drive(m, delegate
                {
                    JoinForm open = Application.OpenForms.OfType<JoinForm>().FirstOrDefault();
                    if (open != null && join == null)
                    {
                        join = open;
                        Field<TextBox>(join, "txtCode").Text = code;
                        Call(join, "Join");
                    }
                    else if (open != null && join.Result != null && !Field<bool>(join, "busy")) join.Close();
                    else if (open == null && join != null) said = m.Describe();
                    return said != null;
                });
                Assert.True(said != null, "no join");
                Assert.Contains("> Ann's realm", said);
                Assert.Contains(Lang.T("info.address") + ": 127.0.0.1", said);
                Assert.Contains("\"CaSha256\":\"" + sha + "\"", File.ReadAllText(Path.Combine(m.Root, "config", "launcher-servers.json")));
            }
            finally
            {
                rest.Stop(); world.Stop();
                FriendCert.UntrustElevated(sha);
                m.Dispose();
                try { Directory.Delete(Path.Combine(m.Root, "config"), true); } catch (Exception) { }
            }
        }
    }
}
