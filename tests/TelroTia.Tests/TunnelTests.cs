/*
 * Exercises the tunnel path end to end: a TunnelBridge with a fresh token is exposed through a
 * tunnel process started as TunnelHost starts it, the public label is scraped from that process's
 * stderr, and TunnelEndpoint then pings the bridge and connects through it to fetch a certificate
 * chain over the WebSocket stream. A second test runs a local web process and checks that
 * Cloudflared.Ensure downloads the program and reports progress up to 100. Both tests share one
 * TunnelFixture and always kill their child processes in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace TelroTia.Tests
{
    /// <summary>
    /// The "tunnel" collection gives these tests one shared TunnelFixture and runs them one after
    /// another.
    /// </summary>
    [Collection("tunnel")]
    public class TunnelTests
    {
        readonly TunnelFixture fx;
        public TunnelTests(TunnelFixture fx) { this.fx = fx; }

        [Fact]
        public void BridgeBehindTheTunnelIsPingedAndPipedToTheLoginPort()
        {
            string token = TunnelBridge.NewToken();
            // The token must be 20 lowercase hex characters, and the refusal checks below use
            // another value of the same shape, so only the mismatch is tested.
            Assert.Matches("^[0-9a-f]{20}$", token);
            TunnelBridge bridge = new TunnelBridge(token);
            bridge.Start();
            // Started and read as TunnelHost starts and reads cloudflared.
            ProcessStartInfo si = new ProcessStartInfo(fx.StandIn, "tunnel --no-autoupdate --url http://127.0.0.1:" + bridge.Port)
            { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true };
            using (Process cf = Process.Start(si))
            {
                try
                {
                    string label = null, line, said = "";
                    // Reading stops at "Registered tunnel connection", so the label has to appear
                    // before that line; if stderr closes first, line is null and the assert shows
                    // everything read.
                    while ((line = cf.StandardError.ReadLine()) != null && !line.Contains("Registered tunnel connection"))
                    {
                        said += line + "\n";
                        Match m = Regex.Match(line, @"https://([a-z0-9-]+)\.trycloudflare\.com");
                        // Only the subdomain is kept, and a later match overwrites an earlier one.
                        if (m.Success) label = m.Groups[1].Value;
                    }
                    Assert.True(line != null && TunnelEndpoint.ValidLabel(label), said);

                    TunnelEndpoint ep = TunnelEndpoint.ForLabel(label);
                    int ms;
                    Dictionary<int, bool> ports = ep.Ping(token, 8000, out ms);
                    // Ping returns one entry per port in TunnelBridge.Ports, and port 1119 must
                    // answer.
                    Assert.Equal(TunnelBridge.Ports.Length, ports.Count);
                    Assert.True(ports[1119]);
                    List<byte[]> chain;
                    using (WsStream ws = ep.Connect(token, 1119, 10000))
                        chain = FriendCert.FetchChain(ws, "trinity.actual.battle.net");
                    // The last certificate must equal the fixture's realm CA, which shows the
                    // bytes really crossed the bridge to the login port.
                    Assert.Equal(fx.RealmCa, chain[chain.Count - 1]);

                    // Another token, or a port that is not a game port, is refused.
                    Assert.Throws<IOException>(() => ep.Ping("0123456789abcdef0123", 8000, out ms));
                    Assert.Throws<IOException>(() => ep.Connect("0123456789abcdef0123", 1119, 8000));
                    // With the right token, port 3306 is still refused because it is not a game
                    // port.
                    Assert.Throws<IOException>(() => ep.Connect(token, 3306, 8000));
                }
                finally
                {
                    // The process has exited before the bridge stops, even when an assert above
                    // failed.
                    cf.Kill();
                    cf.WaitForExit();
                    bridge.Stop();
                }
            }
        }

        [Fact]
        public void EnsureDownloadsTheTunnelProgramWithProgress()
        {
            // The stand-in for api.trycloudflare.com and GitHub, whose download is the cloudflared stand-in.
            ProcessStartInfo si = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tunnelweb.exe"))
            { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process web = Process.Start(si))
            {
                try
                {
                    // The web process prints a line starting with "serving" once it is listening,
                    // so this read blocks until it is ready.
                    Assert.StartsWith("serving", web.StandardOutput.ReadLine());
                    Assert.True(Cloudflared.Reachable());
                    List<int> shown = new List<int>();
                    // Ensure reports percentages through the callback, and the file it writes must
                    // match fx.StandIn byte for byte.
                    Cloudflared.Ensure(fx.Root, shown.Add);
                    Assert.True(Cloudflared.Ready(fx.Root));
                    Assert.Equal(File.ReadAllBytes(fx.StandIn), File.ReadAllBytes(Cloudflared.Exe(fx.Root)));
                    Assert.Equal(100, shown[shown.Count - 1]);
                }
                finally
                {
                    web.Kill();
                    web.WaitForExit();
                    // Hosts-file lines tagged with this process id are dropped so that later tests
                    // resolve names normally.
                    TunnelFixture.DropHostsLines("# tunnelweb-standin " + web.Id);
                }
            }
        }
    }
}
