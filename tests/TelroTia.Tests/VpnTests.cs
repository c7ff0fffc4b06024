/*
 * Checks that NetInfo.VpnAddresses lists an up interface with a VPN name, together with its
 * address, and leaves out lo and eth0, using a veth pair made with the ip command.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Xunit;

namespace TelroTia.Tests
{
    public class VpnTests
    {
        [Fact]
        public void VpnAddressesListsAVpnAdapterThatIsUp()
        {
            // A Tailscale adapter as a veth pair, up, with an address in Tailscale's range.
            Ip("link add tailscale-t0 type veth peer name tailscale-t1");
            // Deleting tailscale-t0 in finally also removes its peer, because a veth pair is
            // deleted as a whole.
            try
            {
                Ip("addr add 100.100.7.7/32 dev tailscale-t0");
                // Both ends are brought up, because a veth end only has a carrier when its peer is
                // up.
                Ip("link set tailscale-t1 up");
                Ip("link set tailscale-t0 up");
                List<string[]> vpns = NetInfo.VpnAddresses();
                Assert.Contains(vpns, v => v[0] == "tailscale-t0" && v[1] == "100.100.7.7");
                Assert.DoesNotContain(vpns, v => v[0] == "lo" || v[0] == "eth0");
            }
            finally { Ip("link del tailscale-t0"); }
        }

        static void Ip(string args)
        {
            using (Process p = Process.Start(new ProcessStartInfo("ip", args) { UseShellExecute = false }))
            {
                p.WaitForExit();
                // Any nonzero exit fails the test, for example when there is no permission to add
                // links.
                Assert.Equal(0, p.ExitCode);
            }
        }
    }
}
