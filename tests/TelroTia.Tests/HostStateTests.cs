/*
 * Checks how HostState reads the host's mode, name and addresses from files under a test root and
 * how MakeCode turns them into a join code. Write puts a file under root, making its folder first,
 * so each step's state comes only from the files on disk. The first test follows Direct, On and
 * Traces as files appear and a choice is saved. The second follows which address, LAN address,
 * tunnel, key and region group the code carries as more files are added.
 */
using System.IO;
using Xunit;

namespace TelroTia.Tests
{
    public class HostStateTests : ConfRoot
    {
        void Write(string file, string text)
        {
            // Paths such as config/friends.txt name a folder that may not exist yet, and
            // File.WriteAllText would fail without it.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(root, file)));
            File.WriteAllText(Path.Combine(root, file), text);
        }

        [Fact]
        public void WithoutASavedModeDirectIsJudgedFromWhatIsLeftAndOnNeedsTheListenerToo()
        {
            // An empty root holds nothing that points to direct hosting.
            Assert.False(new HostState(root).Direct);
            Write("config/friends.txt", "address=auto\n");
            HostState h = new HostState(root);
            // With no saved mode, an address line in friends.txt alone makes a fresh HostState
            // judge hosting as direct, and counts as a trace of it.
            Assert.True(h.Direct && h.DirectTraces);
            Assert.False(h.On);
            Write("server/bnetserver.conf", "BindIP = \"0.0.0.0\"\n");
            // The same object reports On once the server config binds to every interface, without
            // a new HostState, so On looks at the files when it is read.
            Assert.True(h.On);
            h.Direct = false;
            h.Save();
            h = new HostState(root);
            // A saved choice wins over the traces: a fresh HostState now reports Direct off, and
            // so On is off too, though Traces stays true.
            Assert.False(h.Direct || h.On);
            Assert.True(h.Traces);

            Write("config/friends-launcher.txt", "name=  \nmode=tunnel\n");
            // A name of only spaces counts as no name, so the default is used.
            Assert.Equal(HostState.DefaultName(), new HostState(root).Name);
        }

        [Fact]
        public void CodeTakesTheSetAddressOrThePublicOneAndTheTunnelOnlyInAllWays()
        {
            HostState h = new HostState(root) { Direct = true, Public = "203.0.113.7", Lan = "192.168.1.20" };
            // Without certs/ca.pem there is no CA hash to carry, and MakeCode gives null.
            Assert.Null(h.MakeCode());
            Write("certs/ca.pem", "-----BEGIN CERTIFICATE-----\nAQID\n-----END CERTIFICATE-----\n");
            JoinCode c = JoinCode.Decode(h.MakeCode());
            Assert.Equal(new object[] { "203.0.113.7", "192.168.1.20", false }, new object[] { c.Address, c.Lan, c.AllWays });
            // CaHash is the first 16 bytes of the SHA-256 of the PEM body's bytes, the same bytes
            // this assertion hashes.
            Assert.Equal(JoinCode.Sub(JoinCode.Sha256(new byte[] { 1, 2, 3 }), 0, 16), c.CaHash);

            Write("config/friends.txt", "address=192.168.1.20\n");
            c = JoinCode.Decode(h.MakeCode());
            // An address set in friends.txt replaces the public one, and a LAN address equal to it
            // is left out as null.
            Assert.Equal(new object[] { "192.168.1.20", null }, new object[] { c.Address, c.Lan });

            Write("config/server.json", "{ \"publicKey\": \"" + new string('c', 64) + "\", \"regionGroup\": 3 }");
            h.Auto = true; h.VpnIp = "26.1.2.3";
            new TunnelState { Label = "quiet-river-test", Token = "0123456789abcdef0123", Ready = true }.Save(root);
            c = JoinCode.Decode(h.MakeCode());
            // Auto with a VPN address and a ready tunnel makes an all-ways code, and the key from
            // server.json comes back in upper case.
            Assert.Equal(new object[] { true, "26.1.2.3", "quiet-river-test", "0123456789abcdef0123", new string('C', 64), 3 },
                new object[] { c.AllWays, c.Vpn, c.Tunnel, c.Token, c.PublicKey, c.RegionGroup });
            TunnelState.Remove(root);
            // Once the tunnel state is gone, MakeCode leaves the tunnel out.
            Assert.Null(JoinCode.Decode(h.MakeCode()).Tunnel);
        }
    }
}
