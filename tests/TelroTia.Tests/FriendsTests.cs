/*
 * Drives the host and join windows inside the test process through the inherited Drive. Drive is
 * given a callback that returns true when its work is done, and it hands back the questions asked.
 * Non-public form members are reached by reflection through Call and Field. The tests turn hosting
 * by ports on and then off, run a join on the first start as a step of its own, and join an
 * address nothing answers on to check the error and the buttons.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace TelroTia.Tests
{
    // Host for friends and Join a friend, their windows run here as the launcher opens
    // them, with the run's realm certificates and its login port on 1119.
    [Collection("tunnel")]
    public class FriendsTests : LaunchRoot
    {
        readonly TunnelFixture fx;
        public FriendsTests(TunnelFixture fx) { this.fx = fx; }

        /// <summary>
        /// Calls a non-public instance method by name, so a test can do what only the form's own
        /// buttons reach.
        /// </summary>
        static object Call(object o, string name, params object[] args)
        {
            return o.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, args);
        }

        static T Field<T>(object o, string name)
        {
            // Reads a non-public instance field and casts it to T; a wrong T throws.
            return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
        }

        [Fact]
        public void HostForFriendsByPortsPutsTheScriptsAddressInTheCodeAndTurnsOffAgain()
        {
            // Builds a minimal root: the realm CA, a bnetserver.conf with login port 1119 bound to
            // loopback, and the hosting script.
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
                    // Every stage waits until the form has no work running and none just finished,
                    // so TurnOn, TurnOff and the final read each see the previous step complete.
                    if (Field<int>(f, "work") != 0 || Field<int>(f, "lastWork") != 0) return false;
                    if (stage == 0) Call(f, "TurnOn", WayForm.Ports);
                    else if (stage == 1) { on = new HostState(root); wasOn = on.On; Call(f, "TurnOff"); }
                    else off = new HostState(root);
                    // Stage 0 turns on, stage 1 records the state and turns off, and stage 2
                    // records the state again; after that the callback is done.
                    return ++stage > 2;
                });

            // Hosting by ports must be direct only, without auto or VPN. Its join code must carry
            // the public IPv4 address, no tunnel and the default name.
            Assert.True(wasOn && on.Direct && !on.Auto && !on.Vpn, "hosting is not on: " + on.Code);
            JoinCode c = JoinCode.Decode(on.Code);
            Assert.Equal(on.Public, c.Address);
            Assert.Equal(AddressFamily.InterNetwork, IPAddress.Parse(c.Address).AddressFamily);
            Assert.Null(c.Tunnel);
            Assert.Equal(HostState.DefaultName(), c.Name);
            // After turning off, no direct traces remain and the code is empty.
            Assert.False(off.On || off.DirectTraces);
            Assert.Equal("", off.Code);
        }

        [Fact]
        public void JoinAFriendOnTheFirstStartTrustsTheRealmAddsTheServerSavesAndPicksIt()
        {
            // The code carries only the first 16 bytes of the CA's SHA-256, while trust is checked
            // with the full hex hash.
            string sha = FriendCert.Sha256Hex(fx.RealmCa);
            string code = new JoinCode { Address = "127.0.0.1", CaHash = JoinCode.Sub(JoinCode.Sha256(fx.RealmCa), 0, 16), Name = "Ann's realm" }.Encode();
            try
            {
                // Runs JoinOnTheFirstStart as its own step; the finally removes the trust it added
                // even when an assertion fails.
                Step("FriendsTests.JoinOnTheFirstStart", code, sha);
                Assert.True(FriendCert.Trusted(sha));
                Assert.Contains("\"CaSha256\":\"" + sha + "\"", File.ReadAllText(Path.Combine(root, "config", "launcher-servers.json")));
            }
            finally { FriendCert.UntrustElevated(sha); }
        }

        // In the launcher as a program: the first start that chose to join opens Join a friend, the
        // code is joined, its trust question answered Yes, and the window shows the server picked.
        static void JoinOnTheFirstStart(string code, string sha)
        {
            string said = null;
            MainForm m = new MainForm();
            m.FirstMode = "join";
            JoinForm join = null;
            List<string> asked = Drive(m, delegate
            {
                // The callback moves through three states. When the join window first appears it
                // gets the code and Join. Once it has a result and is not busy, it is closed. Once
                // it is gone, the main window's description is taken.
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
            Assert.True(said != null, "no join: " + string.Join(" | ", asked));
            // The only question is the trust one, showing the hash's first 32 hex digits in colon
            // form.
            Assert.Equal(new[] { Lang.T("join.ask.trust", "Ann's realm", JoinCode.Colons(sha.Substring(0, 32))) }, asked);
            Assert.Contains("> Ann's realm", said);
            Assert.Contains(Lang.T("info.address") + ": 127.0.0.1", said);
        }

        [Fact]
        public void JoinThatGetsNoAnswerSaysSoAndFreesItsButtons()
        {
            // Nothing listens on 127.0.0.3, so the join's worker ends at once.
            string code = new JoinCode { Address = "127.0.0.3", CaHash = JoinCode.Sub(JoinCode.Sha256(new byte[1]), 0, 16), Name = "Ann's realm" }.Encode();
            bool free = false;
            int steps = 0;
            using (JoinForm join = new JoinForm(root, new List<Server>()))
            {
                Drive(join, delegate
                {
                    // The first step enters the code and joins. Later steps wait at least until
                    // the fourth step, and until busy clears, before reading the buttons.
                    if (steps++ == 0) { Field<TextBox>(join, "txtCode").Text = code; Call(join, "Join"); }
                    if (steps < 4 || Field<bool>(join, "busy")) return false;
                    free = Field<FButton>(join, "btnJoin").Enabled && Field<FButton>(join, "btnDone").Enabled;
                    return true;
                });
                Assert.True(free);
                // The error names the realm and the address that gave no answer.
                Assert.Equal(Lang.T("join.err.noanswer", "Ann's realm", "127.0.0.3"), Field<string>(join, "error"));
            }
        }
    }
}
