/*
 * Forwards the fixed TCP ports on the router to a LAN address and removes them again. Map and
 * Unmap each fetch the mapping collection through Collection, look up each port with Item and read
 * mapping fields with Prop. An error on one port is swallowed so the remaining ports are still
 * tried. Map's result lists the ports that forward to the given address, which Unmap can later
 * take with the same address.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace TelroTia
{
    // Router port opening.
    // Uses the NAT UPnP component that Windows ships, through late binding.
    public static class Upnp
    {
        public static readonly int[] Ports = { 1119, 8081, 8085 };
        private const string Desc = "WoW Forever Bots";
        
        private static object Collection()
        {
            Type t = Type.GetTypeFromProgID("HNetCfg.NATUPnP");
            // The ProgID is missing when the component is not registered; callers then do nothing.
            if (t == null) return null;
            object nat = Activator.CreateInstance(t);
            object col = null;
            // Waits at most about four seconds: up to four tries, with a one-second sleep after
            // each miss.
            for (int i = 0; i < 4 && col == null; i++)   // the NAT component may need a few seconds to find the router
            {
                try { col = t.InvokeMember("StaticPortMappingCollection", BindingFlags.GetProperty, null, nat, null); }
                catch (Exception) { }
                if (col == null) System.Threading.Thread.Sleep(1000);
            }
            return col;
        }

        private static object Item(object col, int port)
        {
            // Mappings are keyed by external port and protocol.
            try { return col.GetType().InvokeMember("Item", BindingFlags.GetProperty, null, col, new object[] { port, "TCP" }); }
            catch (Exception) { return null; }    // "not found" raises - same answer as absent
        }

        private static string Prop(object o, string name)
        {
            try { return Convert.ToString(o.GetType().InvokeMember(name, BindingFlags.GetProperty, null, o, null)); }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// external is set to the router's external address from the first port that ends up
        /// mapped, and stays null otherwise.
        /// </summary>
        public static List<int> Map(string lan, out string external)
        {
            external = null;
            List<int> done = new List<int>();
            object col = null;
            try { col = Collection(); } catch (Exception) { }
            if (col == null) return done;
            foreach (int p in Ports)
                try
                {
                    object m = Item(col, p);
                    // A port already forwarded to this same address skips the Add and still counts
                    // as done.
                    if (m != null && Prop(m, "InternalClient") != lan) continue;   // already mapped to another machine
                    if (m == null)
                        m = col.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null, col,
                                new object[] { p, "TCP", p, lan, true, Desc });
                    if (m != null) { done.Add(p); if (external == null) external = Prop(m, "ExternalIPAddress"); }
                }
                catch (Exception) { }
            return done;
        }

        // Removes the given port mappings. When lan is given,
        // only mappings still pointing at that box are removed.
        public static void Unmap(string lan, IEnumerable<int> ports)
        {
            object col = null;
            try { col = Collection(); } catch (Exception) { }
            if (col == null) return;
            foreach (int p in ports)
                try
                {
                    object m = Item(col, p);
                    // With lan null, any mapping on the port is removed.
                    if (m == null || (lan != null && Prop(m, "InternalClient") != lan)) continue;
                    col.GetType().InvokeMember("Remove", BindingFlags.InvokeMethod, null, col, new object[] { p, "TCP" });
                }
                catch (Exception) { }
        }
    }
}
