/*
 * Checks each refusal FriendCert.PickCa gives for a presented chain and an expected CA hash, using
 * certificates from the shared tunnel fixture. The why delegate turns the thrown message into a
 * string, or null when a CA is picked.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace TelroTia.Tests
{
    [Collection("tunnel")]
    public class FriendCertTests
    {
        readonly TunnelFixture fx;
        public FriendCertTests(TunnelFixture fx) { this.fx = fx; }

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
            // A lone certificate, a CA other than the hashed one, a leaf posing as CA, a CA
            // without limits, and a leaf the realm CA never signed each get their own message.
            Assert.Equal(Lang.T("join.err.nochain"), why(new List<byte[]> { server }, server));
            Assert.Equal(Lang.T("join.err.otherca"), why(new List<byte[]> { server, fx.RealmCa }, free));
            Assert.Equal(Lang.T("join.err.notca"), why(new List<byte[]> { server, server }, server));
            Assert.Equal(Lang.T("join.err.unlimited"), why(new List<byte[]> { fx.Der("freeleaf"), free }, free));
            Assert.Equal(Lang.T("join.err.notsigned"), why(new List<byte[]> { otherLeaf, fx.RealmCa }, fx.RealmCa));
        }
    }
}
