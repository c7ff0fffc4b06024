using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace TelroTia.Tests
{
    [Collection("tunnel")]
    public class FriendCertTests
    {
        readonly TunnelFixture fx;
        public FriendCertTests(TunnelFixture fx) { this.fx = fx; }

        [Fact]
        public void HostsCodeFindsItsCaInTheLoginServersChain()
        {
            TunnelState st = new TunnelState();
            st.Pid = Process.GetCurrentProcess().Id;
            st.Token = TunnelBridge.NewToken();
            st.Label = "quiet-river-test";
            st.Ready = true;
            st.Save(fx.Root);
            string code;
            try { code = new HostState(fx.Root).MakeCode(); }
            finally { TunnelState.Remove(fx.Root); }
            Assert.Null(TunnelState.Load(fx.Root));
            Assert.Null(new HostState(fx.Root).MakeCode());

            JoinCode c = JoinCode.Decode(code);
            Assert.Equal("quiet-river-test", c.Tunnel);
            Assert.Equal(st.Token, c.Token);
            List<byte[]> chain = FriendCert.FetchChain("127.0.0.1", 1119, "trinity.actual.battle.net", 6000);
            string portal;
            byte[] ca = FriendCert.PickCa(chain, c.CaHash, out portal);
            Assert.Equal(FriendCert.OwnCaHex(fx.Root), FriendCert.Sha256Hex(ca));
            Assert.Equal("trinity.actual.battle.net", portal);

            c.CaHash[0] ^= 1;
            Exception other = Assert.ThrowsAny<Exception>(() => FriendCert.PickCa(chain, c.CaHash, out portal));
            Assert.Equal(Lang.T("join.err.otherca"), other.Message);
        }

        [Fact]
        public void PickCaTakesOnlyACaLimitedToTheGameThatSignedTheServer()
        {
            byte[] server = fx.Der("server"), free = fx.Der("free"), otherLeaf = fx.Der("tls");
            string portal;
            Func<List<byte[]>, byte[], string> why = delegate (List<byte[]> chain, byte[] ca)
            {
                try { FriendCert.PickCa(chain, JoinCode.Sha256(ca), out portal); return null; }
                catch (Exception ex) { return ex.Message; }
            };
            Assert.Equal(Lang.T("join.err.nochain"), why(new List<byte[]> { server }, server));
            Assert.Equal(Lang.T("join.err.notca"), why(new List<byte[]> { server, server }, server));
            Assert.Equal(Lang.T("join.err.unlimited"), why(new List<byte[]> { fx.Der("freeleaf"), free }, free));
            Assert.Equal(Lang.T("join.err.notsigned"), why(new List<byte[]> { otherLeaf, fx.RealmCa }, fx.RealmCa));
        }

        [Fact]
        public void CertificateIsTrustedOnlyUnderItsOwnHashAndRemovedAgain()
        {
            string file = Path.Combine(fx.Dir, "friend.cer");
            File.WriteAllBytes(file, fx.RealmCa);
            string sha = FriendCert.Sha256Hex(fx.RealmCa);
            Assert.Equal(2, FriendCert.TrustElevated(file, FriendCert.Sha256Hex(new byte[1])));
            Assert.False(FriendCert.Trusted(sha));
            Assert.Equal(0, FriendCert.TrustElevated(file, sha));
            Assert.True(FriendCert.Trusted(sha));
            Assert.Equal(0, FriendCert.UntrustElevated(sha));
            Assert.False(FriendCert.Trusted(sha));
        }
    }
}
