/*
 * Checks that JoinCode survives an encode and decode round trip for its three kinds of code:
 * direct, tunnel and all ways. It also checks that decoding forgives case, spaces and look-alike
 * characters, and that a checksum, a version byte and flags reject anything else. Back encodes and
 * then decodes, so each test compares fields after the round trip. Pack builds raw codes by hand
 * through the private Base32, to feed the decoder bytes Encode would never produce.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Xunit;

namespace TelroTia.Tests
{
    public class JoinCodeTests
    {
        /// <summary>
        /// A 16-byte hash, the length CaHash has in every code these tests build.
        /// </summary>
        static readonly byte[] Ca = JoinCode.Sub(JoinCode.Sha256(new byte[] { 1, 2, 3 }), 0, 16);
        /// <summary>
        /// Twenty lowercase hex characters, a token form Encode accepts; a short upper-case one is
        /// refused below.
        /// </summary>
        const string Token = "0123456789abcdef0123";

        /// <summary>
        /// Returns null whenever Decode refuses what Encode produced.
        /// </summary>
        static JoinCode Back(JoinCode c) { return JoinCode.Decode(c.Encode()); }

        [Fact]
        public void DirectCodeCarriesItsAddressesAndIsReadHoweverItIsTyped()
        {
            string code = new JoinCode { Address = "203.0.113.7", Lan = "192.168.1.20", CaHash = Ca, Name = "Ann" }.Encode();
            Assert.StartsWith("WFB-", code);
            // Decode accepts lower case, spaces in place of dashes, 'o' for '0', 'l' for '1' and
            // surrounding blanks, all at once.
            JoinCode c = JoinCode.Decode(" " + code.ToLowerInvariant().Replace('-', ' ').Replace('0', 'o').Replace('1', 'l') + " ");
            Assert.Equal(new object[] { "203.0.113.7", "192.168.1.20", "Ann", null, false, 8 },
                new object[] { c.Address, c.Lan, c.Name, c.Tunnel, c.AllWays, c.RegionGroup });
            Assert.Equal(Ca, c.CaHash);
            // A host name is carried as well as an IPv4 address.
            Assert.Equal("realm.example.org", Back(new JoinCode { Address = "realm.example.org", CaHash = Ca }).Address);
        }

        [Fact]
        public void TunnelCodeCarriesLabelAndTokenButNoLan()
        {
            JoinCode c = Back(new JoinCode { Tunnel = "quiet-river-test", Token = Token, Lan = "192.168.1.20", CaHash = Ca });
            // A tunnel code carries only the label and token: Address is rebuilt from the label,
            // and Lan is dropped even though it was set.
            Assert.Equal(new object[] { "quiet-river-test", Token, "quiet-river-test.trycloudflare.com", null, false },
                new object[] { c.Tunnel, c.Token, c.Address, c.Lan, c.AllWays });
            // Encode refuses a token that is not of the accepted form, and a label with spaces.
            Assert.Throws<ArgumentException>(() => new JoinCode { Tunnel = "quiet-river-test", Token = "ABC", CaHash = Ca }.Encode());
            Assert.Throws<ArgumentException>(() => new JoinCode { Tunnel = "no such label", Token = Token, CaHash = Ca }.Encode());
        }

        [Fact]
        public void AllWaysCodeCarriesEveryAddressAndTheTunnel()
        {
            JoinCode c = Back(new JoinCode { AllWays = true, Address = "203.0.113.7", Lan = "192.168.1.20", Vpn = "26.1.2.3",
                Tunnel = "quiet-river-test", Token = Token, CaHash = Ca, Name = "Ann" });
            Assert.Equal(new object[] { true, "203.0.113.7", "192.168.1.20", "26.1.2.3", "quiet-river-test", Token, "Ann" },
                new object[] { c.AllWays, c.Address, c.Lan, c.Vpn, c.Tunnel, c.Token, c.Name });
            c = Back(new JoinCode { AllWays = true, Address = "realm.example.org", CaHash = Ca });
            // Fields left unset in an all-ways code come back as null.
            Assert.Equal(new object[] { true, "realm.example.org", null, null, null }, new object[] { c.AllWays, c.Address, c.Lan, c.Vpn, c.Tunnel });
        }

        // The bytes of a code as Encode packs them, with their checksum, as text.
        static string Pack(params byte[] b)
        {
            // Pack appends the first two bytes of the body's SHA-256 as the checksum, and leaves
            // out the dash after "WFB" because Decode does not need it.
            List<byte> l = new List<byte>(b);
            byte[] ck = JoinCode.Sha256(b);
            l.Add(ck[0]); l.Add(ck[1]);
            return "WFB" + typeof(JoinCode).GetMethod("Base32", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { l.ToArray() });
        }

        [Fact]
        public void ChecksumVersionAndFlagsRefuseWhatIsNoCode()
        {
            string code = new JoinCode { Address = "203.0.113.7", CaHash = Ca, Name = "Ann" }.Encode();
            char[] typo = code.ToCharArray();
            // Index 10 lies past the prefix. Choosing 'B' when the character is already 'A' makes
            // sure one character really changes, so the checksum no longer fits.
            typo[10] = typo[10] == 'A' ? 'B' : 'A';
            Assert.Null(JoinCode.Decode(new string(typo)));
            // Text that is no code, and null, give null rather than an exception.
            Assert.Null(JoinCode.Decode("203.0.113.7"));
            Assert.Null(JoinCode.Decode(null));

            // Byte 0 is the version and byte 1 the flags, followed by four address bytes, the
            // 16-byte CA hash and a final 0 byte.
            List<byte> body = new List<byte> { 1, 0, 203, 0, 113, 7 };
            body.AddRange(Ca);
            body.Add(0);
            Assert.Equal("203.0.113.7", JoinCode.Decode(Pack(body.ToArray())).Address);
            body[0] = 4;
            // Version 4 is refused even though the checksum fits.
            Assert.Null(JoinCode.Decode(Pack(body.ToArray())));
            body[0] = 1; body[1] = 8;   // a tunnel flag on a direct code
            Assert.Null(JoinCode.Decode(Pack(body.ToArray())));
        }

        [Fact]
        public void NameIsCutWholeAndLosesControlCharacters()
        {
            string name = new string('a', 39) + "é" + "bc";
            // The é falls at the cut, so the cut comes before it rather than through it, and the
            // "bc" after it is lost too.
            Assert.Equal(new string('a', 39), Back(new JoinCode { Address = "203.0.113.7", CaHash = Ca, Name = name }).Name);
            // The tab and the newline are removed from the name, not replaced.
            Assert.Equal("AnnBob", Back(new JoinCode { Address = "203.0.113.7", CaHash = Ca, Name = "Ann\tBob\n" }).Name);
        }

        [Fact]
        public void CustomRealmCarriesKeyAndGroupAndTheBuiltInOneIsLeftOut()
        {
            string key = string.Concat(System.Linq.Enumerable.Repeat("ab", 32));
            JoinCode c = Back(new JoinCode { Address = "203.0.113.7", CaHash = Ca, PublicKey = key, RegionGroup = 3 });
            // A lowercase key comes back in upper case, together with its group.
            Assert.Equal(key.ToUpperInvariant(), c.PublicKey);
            Assert.Equal(3, c.RegionGroup);
            string plain = new JoinCode { Address = "203.0.113.7", CaHash = Ca }.Encode();
            // The built-in key, in either case, is not written, so the code equals one with no
            // key.
            Assert.Equal(plain, new JoinCode { Address = "203.0.113.7", CaHash = Ca, PublicKey = new JoinCode().PublicKey.ToLowerInvariant() }.Encode());
            // Decoding a code and encoding it again gives the same text.
            Assert.Equal(plain, JoinCode.Decode(plain).Encode());
            // The round trip yields null for region groups 9 and 13, while 3 and 8 pass above.
            Assert.Null(Back(new JoinCode { Address = "203.0.113.7", CaHash = Ca, RegionGroup = 9 }));
            Assert.Null(Back(new JoinCode { Address = "203.0.113.7", CaHash = Ca, RegionGroup = 13 }));
        }
    }
}
