using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace TelroTia
{
    // Join a friend on the Server tab, Host for friends with the hosting state on the Settings tab,
    // and the game ports forwarded to a selected tunnel server.
    public partial class MainForm
    {
        FButton btnJoin, btnHost;
        Label hostState;

        partial void FriendPlaces()
        {
            btnJoin = Mk(pageServer, Lang.T("btn.join"), BtnKind.Small, 312, 88, 200, 34);
            btnJoin.Click += delegate { JoinFriend(); };
            btnHost = Mk(pageSettings, Lang.T("btn.hostset"), BtnKind.Small, 0, 250, 220, 34);
            btnHost.Click += delegate { HostFriends(); };
            hostState = new Label();
            hostState.SetBounds(232, 250, 280, 40);
            hostState.Font = Art.Ui(9f); hostState.BackColor = Color.Transparent;
            pageSettings.Controls.Add(hostState);
            ShowHostState();
            list.SelectedIndexChanged += delegate { if (Visible) ReachTunnel(Selected); };
            Shown += delegate
            {
                timer.Tick += delegate { ShowHostState(); };
                ReachTunnel(Selected);
                if (FirstMode == "join") JoinFriend();
            };
        }

        void ShowHostState()
        {
            HostState st = new HostState(Root);
            bool need = Setup.NeedsInstall(Root), on = !need && st.On;
            hostState.Text = need ? Lang.T("set.host.needinstall") : on ? Lang.T("set.host.on", st.Name) : Lang.T("set.host.off");
            hostState.ForeColor = on ? Skin.OkColor : Skin.Txt2;
        }

        void HostFriends()
        {
            string need = Setup.NeedsInstall(Root) ? "host.needinstall"
                : !File.Exists(Path.Combine(Path.Combine(Root, "repack"), "HostForOthers.ps1")) ? "host.needfiles" : null;
            if (need != null) { Say(Lang.T(need)); return; }
            bool restart;
            using (HostForm f = new HostForm(Root)) { f.ShowDialog(this); restart = f.RestartWanted; }
            ShowHostState();
            // The restart the form asks for: through the restart script where one is set, else said.
            if (restart && DevOverrides.RestartScript(Root) != null) RestartServer();
            else if (restart) MessageBox.Show(this, Lang.T("ai.done.next.restart"), Lang.T("app"), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        // The friend's server from the code joins the list (or updates the same one), saved and picked.
        void JoinFriend()
        {
            Server s;
            bool manual;
            using (JoinForm f = new JoinForm(Root, servers))
            {
                f.GameDir = delegate { bool picked; return Setup.SavedClient(configDir, out picked); };
                f.ShowDialog(this);
                s = f.Result; manual = f.WantManual;
            }
            if (s != null)
            {
                if (!servers.Contains(s)) servers.Add(s);
                SaveServers();
                Fill();
                SelectServer(s);
            }
            if (manual) AddByHand();
        }

        partial void TunnelPlay(Server s, ref bool go) { go = ReachTunnel(s); }

        // A selected tunnel server is reached through this PC's game ports; any other choice frees
        // them. False when the ports could not be had.
        bool ReachTunnel(Server s)
        {
            if (s == null || !s.IsTunnel) { TunnelJoin.Stop(); return true; }
            try { TunnelJoin.Start(s.Endpoint, s.Token); return true; }
            catch (PortBusyException ex)
            {
                if (!ServerOps.WorldRunning() && !ServerOps.LoginRunning()) { Say(ex.Message); return false; }
                if (MessageBox.Show(this, Lang.T("tunnel.ask.stopown", s.Name), Lang.T("app"),
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return false;
                // The launcher has no way to ask the servers to stop, so they are ended, and the
                // process list is read until they are gone (Mono waits only for its own).
                foreach (string name in new[] { "worldserver", "bnetserver" })
                    foreach (Process p in Process.GetProcessesByName(name))
                        using (p) try { p.Kill(); } catch (Exception) { }
                for (int i = 0; i < 40 && (ServerOps.WorldRunning() || ServerOps.LoginRunning()); i++) Thread.Sleep(250);
                return ReachTunnel(s);
            }
        }
    }
}
