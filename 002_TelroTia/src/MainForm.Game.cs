/*
 * Handles the game side of the main window: which client folder to use, the language and look
 * choices, and starting the game. GamePlaces builds the Settings controls and PLAY NOW, takes the
 * saved folder and starts FindGame, whose background thread may replace gameDir. A 1 s timer runs
 * PlayState, which updates the button caption and repaints the folder line when gameDir has
 * changed. Play runs a chain of checks before StartGame launches the client: blocking state, build
 * check, LetIn, tunnel, hosts file, certificate and server status. Any of them can stop it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;

namespace TelroTia
{
    // The game folder, language, look and untested builds on the Settings tab, and PLAY NOW under
    // the realm status.
    public partial class MainForm
    {
        /// <summary>
        /// Index i of Langs and Looks matches btnLang[i] and btnLook[i]; Marks compares the current
        /// codes against these.
        /// </summary>
        static readonly string[] Langs = { "en", "ru" }, Looks = { "ember", "slate" };
        readonly FButton[] btnLang = new FButton[2], btnLook = new FButton[2];
        FButton btnPlay, btnBrowse, btnUntested;
        // The client folder (the one holding .build.info); null while none is known.
        volatile string gameDir;
        /// <summary>
        /// Set while FindGame's thread runs, so Blocked can report that the folder is still being
        /// searched for.
        /// </summary>
        volatile bool searching;
        /// <summary>
        /// The gameDir last painted. PlayState repaints the Settings page when the two differ,
        /// which is how the thread's result reaches the screen.
        /// </summary>
        string shownDir;
        // The game this launcher started, with LoginNote over it.
        Process game;

        // Reaches a tunnel server through TunnelJoin before the game starts (MainForm.Friends.cs),
        // and clears go (having said why) when it can't.
        partial void TunnelPlay(Server s, ref bool go);

        partial void GamePlaces()
        {
            // A saved look applies before any control is made.
            string look = Option("launcher-look.txt");
            if (look != null) Skin.Set(look);
            btnBrowse = Mk(pageSettings, Lang.T("btn.browse"), BtnKind.Small, 368, 30, 144, 34);
            btnBrowse.Click += delegate { Browse(); };
            btnUntested = Mk(pageSettings, Lang.T("btn.untested"), BtnKind.Small, 0, 88, 220, 34);
            btnUntested.Click += delegate
            {
                using (UntestedForm f = new UntestedForm(Root)) { f.ShowDialog(this); if (f.Changed) RestartServer(); }
            };
            for (int i = 0; i < 2; i++)
            {
                string code = Langs[i], name = Looks[i];
                // Each language button is titled with that language's own name in title case,
                // which is why SetLanguage leaves these captions alone.
                btnLang[i] = Mk(pageSettings, CultureInfo.InvariantCulture.TextInfo.ToTitleCase(new CultureInfo(code).NativeName),
                    BtnKind.Small, 160 + i * 128, 144, 120, 34);
                btnLang[i].Click += delegate { SetLanguage(code); };
                btnLook[i] = Mk(pageSettings, Lang.T("look." + name), BtnKind.Small, 160 + i * 128, 194, 120, 34);
                btnLook[i].Click += delegate { SetLook(name); };
            }
            pageSettings.Paint += delegate (object s, PaintEventArgs e) { PaintSettings(e.Graphics); };
            btnPlay = Mk(this, Lang.T("btn.play"), BtnKind.Play, 552, 462, 264, 82);
            btnPlay.Click += delegate { Play(); };
            Marks();

            bool picked;
            // ClientBase turns the saved path into its client folder, or null, and FindGame may
            // then improve on it.
            gameDir = Setup.ClientBase(Setup.SavedClient(configDir, out picked));
            FindGame();
            System.Windows.Forms.Timer t = new System.Windows.Forms.Timer();
            t.Interval = 1000;
            t.Tick += delegate { PlayState(); };
            Shown += delegate { t.Start(); };
            FormClosed += delegate { t.Stop(); };
            FormClosing += delegate (object s, FormClosingEventArgs e)
            {
                // Skipped when an earlier handler already cancelled the close; a running game asks
                // before the launcher closes.
                if (!e.Cancel && GameOn && !Ask("ask.closegame")) e.Cancel = true;
            };
        }

        string Option(string file)
        {
            // Null when the file is missing or unreadable; the content is trimmed.
            try { return File.ReadAllText(Path.Combine(configDir, file)).Trim(); }
            catch (Exception) { return null; }
        }

        void Keep(string file, string value)
        {
            // Failures are ignored, so the option is simply not remembered.
            try { Directory.CreateDirectory(configDir); File.WriteAllText(Path.Combine(configDir, file), value + "\r\n"); }
            catch (Exception) { }
        }

        // In the background: a registered folder better than a saved backup, else, with no folder
        // saved, the search; what it finds is remembered unless a folder was chosen meanwhile.
        void FindGame()
        {
            // was takes the folder as it stands at the start, so a folder chosen while the thread
            // runs can be detected.
            string was = gameDir;
            searching = true;
            new Thread(delegate ()
            {
                string use = Setup.BetterThanSaved(configDir);
                // The disk search runs only when neither a better folder nor a saved one exists,
                // and the first client found is used.
                if (use == null && was == null)
                {
                    List<string> found = Setup.FindClients(Setup.BattleNetClients());
                    if (found.Count > 0) use = found[0];
                }
                // Nothing is saved when gameDir changed meanwhile, so a hand-picked folder always
                // wins. false records the folder as found rather than picked.
                if (use != null && gameDir == was) { Setup.SaveClient(configDir, use, false); gameDir = use; }
                searching = false;
            }) { IsBackground = true }.Start();
        }

        void Browse()
        {
            using (FolderBrowserDialog d = new FolderBrowserDialog())
            {
                if (gameDir != null) d.SelectedPath = gameDir;
                if (d.ShowDialog(this) == DialogResult.OK) UseFolder(d.SelectedPath);
            }
        }

        // A folder chosen by hand: its client folder, the build check, then remembered as picked.
        void UseFolder(string path)
        {
            string dir = Setup.ClientBase(path);
            if (dir == null) { Say(Setup.InstallHint); return; }
            // other is taken before CheckFolder runs and then handed to LetIn.
            bool other = Setup.FolderRank(dir) < 0;
            if (!SetupForm.CheckFolder(this, Root, dir)) return;
            // LetIn's result is not used here: the folder is remembered even while a restart for
            // it starts.
            LetIn(dir, other);
            Setup.SaveClient(configDir, dir, true);
            gameDir = dir;
            PlayState();
        }

        void SetLanguage(string code)
        {
            Lang.Set(code);
            // Lang.Code is stored rather than code, so the saved value is the language actually
            // set.
            Keep("launcher-language.txt", Lang.Code);
            Text = Lang.T("app");
            for (int i = 0; i < tabs.Length; i++) tabs[i].Text = Lang.T(TabKeys[i]);
            btnAdd.Text = Lang.T("btn.add");
            btnRemove.Text = Lang.T("btn.remove");
            btnBrowse.Text = Lang.T("btn.browse");
            btnUntested.Text = Lang.T("btn.untested");
            for (int i = 0; i < 2; i++) btnLook[i].Text = Lang.T("look." + Looks[i]);
            btnJoin.Text = Lang.T("btn.join");
            btnHost.Text = Lang.T("btn.hostset");
            ShowHostState();
            btnBots.Text = Lang.T("btn.settingsfile");
            btnAutoRestart.Text = Lang.T("btn.autorestart");
            for (int i = 0; i < aiPick.Length; i++) aiPick[i].Text = Lang.T("ai.tier." + aiTiers[i].Key);
            btnAiOff.Text = Lang.T("ai.off");
            btnAiRemove.Text = Lang.T("ai.remove");
            chkSwear.Text = Lang.T("ai.swear");
            // AiButtons sets the Turn on caption anew, which the list above leaves out.
            AiButtons();
            AiBoxText();
            Marks();
        }

        void SetLook(string name)
        {
            Skin.Set(name);
            Keep("launcher-look.txt", Skin.Name);
            Marks();
        }

        void Marks()
        {
            for (int i = 0; i < 2; i++) { btnLang[i].Selected = Lang.Code == Langs[i]; btnLook[i].Selected = Skin.Name == Looks[i]; }
            PlayState();
            Invalidate(true);
        }

        bool GameOn { get { return game != null && !game.HasExited; } }

        // PLAY NOW's caption follows the game and the server; the folder line follows the search.
        void PlayState()
        {
            // Called every second, so the button is only written and repainted when its caption or
            // sub-line changed.
            string text = Lang.T(GameOn ? "btn.ingame" : "btn.play");
            string sub = Lang.T(GameOn ? "play.sub.running" : status[0] == "status.offline" ? "play.sub.offline" : "play.sub");
            if (btnPlay.Text != text || btnPlay.Sub != sub) { btnPlay.Text = text; btnPlay.Sub = sub; btnPlay.Invalidate(); }
            if (shownDir != gameDir) { shownDir = gameDir; pageSettings.Invalidate(); }
        }

        void Say(string text) { MessageBox.Show(this, text, Lang.T("app"), MessageBoxButtons.OK, MessageBoxIcon.Warning); }

        bool Ask(string key)
        {
            return MessageBox.Show(this, Lang.T(key), Lang.T("app"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes;
        }

        // What stops PLAY before anything is asked, else null.
        string Blocked()
        {
            if (gameDir == null) return searching ? "err.searching" : "err.nofolder";
            bool other = false;
            // Any running process with either client name counts, even one this launcher did not
            // start; each Process is disposed.
            foreach (string n in new string[] { "Wow", "WowB" })
                foreach (Process p in Process.GetProcessesByName(n)) using (p) other = true;
            return GameOn || other ? "err.gamerunning" : null;
        }

        void Play()
        {
            string block = Blocked(), dir = gameDir;
            if (block != null) { Say(Lang.T(block)); return; }
            // As in UseFolder, other is taken before the build check.
            bool other = Setup.FolderRank(dir) < 0;
            if (!SetupForm.CheckFolder(this, Root, dir, "build.ask.play")) return;
            // When LetIn restarts the server, PLAY stops here and the game starts on a later
            // press.
            if (LetIn(dir, other)) return;
            Server s = Selected;
            if (s != null)
            {
                bool go = true;
                if (s.IsTunnel) TunnelPlay(s, ref go);
                if (!go || !PointHosts(s)) return;
                // The hash to check is the server's CA hash, else this PC's own CA for its own
                // server. With neither, no trust question is asked.
                string sha = s.CaSha256.Length > 0 ? s.CaSha256 : Own(s) ? FriendCert.OwnCaHex(Root) : null;
                if (sha != null && !FriendCert.Trusted(sha) && !Ask("ask.untrustedhost")) return;
                // The offline question comes last, after every other check has passed.
                if (status[0] == "status.offline" && !Ask("ask.serveroffline")) return;
            }
            // With no server selected, the game starts without these checks.
            StartGame(dir);
        }

        // After the build check let another build in (other): it counts from now on, and where it
        // is an untested build and this PC's server runs, the server is restarted so it lets the
        // build in; true then.
        bool LetIn(string dir, bool other)
        {
            if (!other) return false;
            int untested = Setup.FolderUntested(dir);
            // Accepted builds are reloaded so the newly let-in build counts from now on.
            Setup.LoadAcceptedBuilds(Path.Combine(Root, "repack"));
            // Only an untested build with a running server needs a restart; otherwise PLAY goes
            // on.
            if (untested < 0 || !ServerOps.WorldRunning()) return false;
            RestartServer(Lang.T("untested.restarting", untested));
            return true;
        }

        // The game (_forever_\Wow.exe, else _classic_beta_\WowB.exe) with LoginNote over it, which
        // warns of an untested build.
        void StartGame(string dir)
        {
            string exe = Path.Combine(Path.Combine(dir, "_forever_"), "Wow.exe");
            if (!File.Exists(exe)) exe = Path.Combine(Path.Combine(dir, "_classic_beta_"), "WowB.exe");
            if (!File.Exists(exe)) { Say(Lang.T("err.nofolder")); return; }
            // The full path also gives the working directory, the client's own executable folder.
            exe = Path.GetFullPath(exe);
            try { game = Process.Start(new ProcessStartInfo(exe) { WorkingDirectory = Path.GetDirectoryName(exe), UseShellExecute = false }); }
            catch (Exception ex) { Say(ex.Message); return; }
            LoginNote note = new LoginNote(game);
            int untested = Setup.FolderUntested(dir);
            if (untested >= 0) note.Say(Lang.T("untested.playing", untested), Skin.WarnColor);
            else note.Say(Lang.T("note.login"), Skin.Gold);
            note.Wanted = true;
            PlayState();
        }

        // The server's portal pointed at its address in the hosts file (this PC's end of the
        // tunnel for a tunnel server), elevated only when it points elsewhere.
        bool PointHosts(Server s)
        {
            string ip = s.Address;
            // A tunnel server is reached through this PC, so its portal points at 127.0.0.1.
            // Otherwise the first DNS address is used, and a failed lookup keeps the address as
            // entered.
            try { if (s.IsTunnel) ip = "127.0.0.1"; else ip = Dns.GetHostAddresses(s.Address)[0].ToString(); }
            catch (Exception) { }
            if (Hosts.Current(s.Portal) == ip) return true;
            // Elevation is tried only when the entry differs. The entry is read again in case the
            // elevated run made the change without reporting success.
            if (FriendCert.RunElevated("--apply-hosts " + s.Portal + " " + ip) || Hosts.Current(s.Portal) == ip) return true;
            Say(Lang.T("err.hosts", s.Portal, ip));
            return false;
        }

        void PaintSettings(Graphics g)
        {
            Zoom.Begin(g);
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
            using (Font head = Art.Head(10.5f), f = Art.Ui(9.5f))
            {
                Skin.Text(g, Lang.T("set.folder"), head, Skin.Gold, 0f, 8f);
                string dir = gameDir;
                // With no folder known, the line shows a warning instead of a path.
                Skin.Text(g, dir ?? Lang.T("set.folder.none"), f, dir == null ? Skin.WarnColor : Skin.Txt, new RectangleF(0f, 34f, 360f, 44f), null);
                Skin.Text(g, Lang.T("set.language"), head, Skin.Gold, 0f, 150f);
                Skin.Text(g, Lang.T("set.look"), head, Skin.Gold, 0f, 200f);
            }
        }
    }
}
