/*
 * A window for sharing the locally run server with friends in one of several ways: a direct
 * address with router port mapping, a VPN address, a tunnel, or all of these at once. It then
 * shows a code to hand out. Button handlers on the UI thread pick the way and ask for
 * confirmation, then Run moves the slow steps to a background thread. A 200 ms timer repaints
 * progress and, once the job ends, writes the final status and refreshes the controls. The worker
 * and the UI share work, step, error, note and HostState, which is saved after each change;
 * HostForOthers.ps1 is run through Script and its HOST_ lines are parsed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace TelroTia {

public class HostForm : FriendFrame {
	private readonly string root;
	private readonly HostState st;
	/// <summary>
	/// Set when a change needs the world or login server restarted, which is only checked while one
	/// of them is running; Tick then appends the restart notice.
	/// </summary>
	public bool RestartWanted;
	private TextBox txtName;
	private TextBox txtCode;
	private FButton btnOn, btnOff, btnCopy, btnDone, btnBuilds, btnMode;
	/// <summary>
	/// Counts timer ticks while idle; every 25th tick, about every 5 seconds at 200 ms, runs
	/// CheckTunnel.
	/// </summary>
	private int ticks;
	private System.Windows.Forms.Timer ui;
	/// <summary>
	/// Kind of the running job: 0 idle, 1 turning on, 2 turning off, 3 address refresh. It is
	/// volatile because the worker thread clears it while the timer and painting read it.
	/// </summary>
	private volatile int work;
	/// <summary>
	/// Written by the worker and read by OnPaint; error holds the message of an exception thrown by
	/// the last job.
	/// </summary>
	private volatile string step = "", error = "";
	private string note = "";
	private Color noteColor;
	/// <summary>
	/// Kind of the last job started, kept so Tick notices the change from busy to idle exactly
	/// once.
	/// </summary>
	private int lastWork;

	public HostForm(string root): base(Lang.T("host.title")) {
		this.root = root;
		st = new HostState(root);

		txtName = Box(44, 248, 360, 26, false, Art.Ui(11));
		txtName.MaxLength = 30;
		txtName.Text = st.Name;
		txtName.Leave += delegate { SaveName(); };
		// Enter saves the same way as leaving the box, and the key press is suppressed.
		txtName.KeyDown += delegate(object s, KeyEventArgs e) { if (e.KeyCode == Keys.Return) { SaveName(); e.SuppressKeyPress = true; } };

		txtCode = Box(44, 316, 470, 60, true, Zoom.F("Consolas", 10f));
		txtCode.Multiline = true; txtCode.WordWrap = true;
		btnCopy = Mk(Lang.T("host.copy"), BtnKind.Small, 524, 322, 112, 32);
		btnCopy.Click += delegate {
			if (txtCode.Text.Length == 0) return;
			// Clipboard failures are ignored, so the copied note only appears on success.
			try { Clipboard.SetText(txtCode.Text); note = Lang.T("host.copied"); noteColor = Skin.OkColor; } catch (Exception) { }
			Invalidate();
		};

		btnOn = Mk(Lang.T("host.on"), BtnKind.Small, 44, 458, 124, 40);
		btnOff = Mk(Lang.T("host.off"), BtnKind.Small, 176, 458, 116, 40);
		btnDone = Mk(Lang.T("chat.close"), BtnKind.Small, 560, 458, 76, 40);
		btnMode = Mk(Lang.T("host.mode.other"), BtnKind.Small, 300, 458, 126, 40);
		btnMode.Click += delegate {
			// The way can only be chosen when idle and when st.Traces is false; a negative Way
			// from WayForm means nothing was picked, so nothing is turned on.
			if (work != 0 || st.Traces) return;
			int w;
			using (WayForm f = new WayForm()) { f.ShowDialog(this); w = f.Way; }
			if (w >= 0) TurnOn(w);
		};
		btnOn.Click += delegate { TurnOn(-1); };
		btnOff.Click += delegate { TurnOff(); };
		btnDone.Click += delegate { Close(); };
		btnBuilds = Mk(Lang.T("host.builds"), BtnKind.Small, 434, 458, 118, 40);
		btnBuilds.Click += delegate {
			using (UntestedForm f = new UntestedForm(root)) {
				f.ShowDialog(this);
				// Changed builds only call for a restart when the world or login server is running
				// at that moment.
				if (f.Changed) { if (ServerOps.WorldRunning() || ServerOps.LoginRunning()) RestartWanted = true; }
			}
			if (RestartWanted) { note = Lang.T("host.restart"); noteColor = Skin.WarnColor; }
			Invalidate();
		};

		ui = new System.Windows.Forms.Timer(); ui.Interval = 200; ui.Tick += delegate { Tick(); };
		Shown += delegate {
			ui.Start();
			// In tunnel mode, a code left behind with no tunnel state is cleared so that a dead
			// code is not shown.
			if (!st.Direct && st.Code.Length > 0 && st.Tunnel == null) { st.Code = ""; st.Save(); Fill(); }
			if (st.On) RefreshAddress();
		};
		FormClosing += delegate(object s, FormClosingEventArgs e) {
			// Closing is refused while a job runs, because the worker still writes to this form
			// and to st.
			if (work != 0) { e.Cancel = true; return; }
			SaveName(); ui.Stop();
		};
		Fill();
	}
	private void SaveName() {
		// Control characters 0x00–0x1f are removed before trimming, so "  Bob\t " becomes "Bob";
		// an empty result falls back to the default name, and an unchanged name saves nothing.
		string v = Regex.Replace(txtName.Text, "[\\x00-\\x1f]", "").Trim();
		if (v.Length == 0) v = HostState.DefaultName();
		if (v == st.Name) return;
		st.Name = v;
		// While sharing is on, the code is rebuilt from the current state; if MakeCode returns
		// null, the old code stays.
		if (st.On) { string c = st.MakeCode(); if (c != null) st.Code = c; }
		st.Save();
		Fill();
	}

	private void Fill() {
		// Recomputes every control from work, st and ServerOps.Busy. Off depends on Traces, not
		// On, so leftovers of a half-finished setup can still be undone; the way picker also needs
		// server/bnetserver.conf.
		bool free = work == 0, on = st.On;
		btnOn.Enabled = free && !on && !ServerOps.Busy;
		btnOff.Enabled = free && st.Traces && !ServerOps.Busy;
		btnMode.Enabled = free && !st.Traces && !ServerOps.Busy && File.Exists(Path.Combine(Path.Combine(root, "server"), "bnetserver.conf"));
		btnMode.Visible = !on;
		txtName.Enabled = free;
		btnBuilds.Enabled = free && !ServerOps.Busy;
		txtCode.Text = on ? st.Code : "";
		txtCode.Visible = btnCopy.Visible = on && st.Code.Length > 0;
		btnDone.Enabled = free;
		Invalidate();
	}

	private void RefreshAddress() {
		// Tunnel modes are checked by CheckTunnel; a direct address is only re-detected when the
		// address setting is "auto", as job 3, which Tick finishes quietly.
		if (!st.Direct) { CheckTunnel(); return; }
		if (st.AddressSetting != "auto") return;
		Run(3, delegate {
			step = Lang.T("host.step.address");
			string ip = NetInfo.PublicIp();
			if (ip != null && ip != st.Public) {
				st.Public = ip;
				string c = st.MakeCode();
				if (c != null && c != st.Code) { st.Code = c; note = Lang.T("host.newaddress"); noteColor = Skin.WarnColor; }
				st.Save();
			}
		});
	}

	/// <summary>
	/// A second job is ignored while one runs. An exception from the job becomes error, and work
	/// returns to 0 afterwards in either case; Fill runs at once so buttons grey out.
	/// </summary>
	private void Run(int what, ThreadStart job) {
		if (work != 0) return;
		work = what; lastWork = what; error = ""; step = "";
		new Thread(delegate() { try { job(); } catch (Exception e) { error = e.Message; } work = 0; }) { IsBackground = true }.Start();
		Fill();
	}

	private Dictionary<string, string> Script(string args) {
		Dictionary<string, string> res = new Dictionary<string, string>();
		List<string> lines = new List<string>();
		ManualResetEvent done = new ManualResetEvent(false);
		int code = -1;
		if (!ServerOps.Run(Path.Combine(root, "repack"), "HostForOthers.ps1", "HostForOthers.ps1", args,
			delegate(string l) { lock (lines) lines.Add(l); Match m = Regex.Match(l ?? "", "^HOST_([A-Z]+)=(.*)$"); if (m.Success) lock (res) res[m.Groups[1].Value] = m.Groups[2].Value.Trim(); },
			delegate(int c) { code = c; done.Set(); })) throw new Exception(Lang.T("task.busy"));
		done.WaitOne();
		done.Close();
		// A nonzero exit code or a missing HOST_STATE line is a failure; the reason shown is the
		// last non-blank line that is not a HOST_ line.
		if (code != 0 || !res.ContainsKey("STATE")) {
			string reason = "";
			lock (lines) { for (int i = lines.Count - 1; i >= 0; i--) if (lines[i] != null && lines[i].Trim().Length > 0 && !lines[i].StartsWith("HOST_")) { reason = lines[i].Trim(); break; } }
			throw new Exception(Lang.T("host.err.script", reason));
		}
		return res;
	}

	// make sure the friends' address has not changed; if it has, say so and rewrite the code
	private void CheckTunnel() {
		// Does nothing during a job or when there is no code. In auto mode, only a direct part
		// that is still on can change the code, and pure direct mode is left alone.
		if (work != 0 || st.Code.Length == 0) return;
		if (st.Auto) {
			string again = st.DirectOn ? st.MakeCode() : null;
			if (again != null && again != st.Code) { st.Code = again; st.Save(); note = Lang.T("tunnel.newcode"); noteColor = Skin.WarnColor; Fill(); }
			return;
		}
		if (st.Direct) return;
		string fresh = st.MakeCode();
		// A null code with no tunnel state means the tunnel has ended, so the code is cleared and
		// an error shown; with tunnel state still present it just waits.
		if (fresh == null) {
			TunnelState t = st.Tunnel;
			if (t == null) { st.Code = ""; st.Save(); error = Lang.T("tunnel.err.ended"); Fill(); }
			return;
		}
		if (fresh != st.Code) { st.Code = fresh; st.Save(); note = Lang.T("tunnel.newcode"); noteColor = Skin.WarnColor; Fill(); }
	}

	/// <summary>
	/// picked is -1 for the default. The way is only chosen when st.Traces is false; otherwise the
	/// saved flags are reused.
	/// </summary>
	private void TurnOn(int picked) {
		SaveName();
		if (!st.Traces) {
			bool offer = File.Exists(Path.Combine(Path.Combine(root, "server"), "bnetserver.conf"));
			// With no pick and bnetserver.conf present, the way is 3, giving Direct and Auto;
			// without the file every way falls back to 0, the tunnel. A pick of 2 leaves Direct on
			// with Vpn and Auto off, the plain router path below.
			int way = picked >= 0 ? picked : offer ? 3 : 0;
			if (way != 0 && !offer) way = 0;
			st.Direct = way != 0;
			st.Vpn = way == 1;
			st.Auto = way == 3;
			st.Save();
		}
		if (!st.Direct) { TurnOnTunnel(); return; }
		if (st.Vpn) { TurnOnVpn(); return; }
		if (st.Auto) { TurnOnAll(); return; }
		if (MessageBox.Show(Lang.T("host.ask.on"), Lang.T("app"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return;
		note = ""; noteColor = Color.Empty;
		Run(1, delegate {
			step = Lang.T("host.step.script");
			Dictionary<string, string> r = Script("-On -Address auto -NoRestart");
			string v;
			st.Public = r.TryGetValue("PUBLIC", out v) ? v : "";
			st.Lan = r.TryGetValue("LAN", out v) ? v : "";
			step = Lang.T("host.step.router");
			string extErr = null;
			// The router mapping is only tried with a LAN address; its out value is stored as
			// External.
			st.Mapped = st.Lan.Length > 0 ? Upnp.Map(st.Lan, out extErr) : new List<int>();
			st.External = extErr ?? "";
			st.Code = st.MakeCode() ?? "";
			st.Save();
			if (st.Code.Length == 0) throw new Exception(Lang.T("host.err.nocode"));
			// Only when every port in Upnp.Ports is mapped is the router counted as done; a
			// private external or public address then reports carrier NAT instead.
			if (st.Mapped.Count == Upnp.Ports.Length) {
				if (st.External.Length > 0 && NetInfo.Private(st.External)) { note = Lang.T("host.cgnat"); noteColor = Skin.BadColor; }
				else { note = Lang.T("host.router.ok"); noteColor = Skin.OkColor; }
			} else { note = Lang.T("host.router.manual", st.Lan); noteColor = Skin.WarnColor; }
			if (NetInfo.Private(st.Public)) { note = Lang.T("host.cgnat"); noteColor = Skin.BadColor; }
			RestartWanted = ServerOps.WorldRunning() || ServerOps.LoginRunning();
		});
	}

	private void TurnOnAll() {
		if (MessageBox.Show(Lang.T("host.ask.all"), Lang.T("app"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) {
			// Declining resets the way flags only when nothing direct is left active, so the next
			// TurnOn chooses again.
			if (!st.DirectTraces) { st.Direct = false; st.Auto = false; st.Save(); }
			return;
		}
		List<string[]> vpns = NetInfo.VpnAddresses();
		// Each entry holds a label and an address, and only the first VPN address is used.
		string vpnLabel = vpns.Count > 0 ? vpns[0][0] : "", vpnIp = vpns.Count > 0 ? vpns[0][1] : "";
		note = ""; noteColor = Color.Empty;
		Run(1, delegate {
			step = Lang.T("host.step.script");
			Dictionary<string, string> r = Script("-On -Address auto" + (vpnIp.Length > 0 ? " -Vpn " + vpnIp : "") + " -NoRestart");
			string v;
			st.Public = r.TryGetValue("PUBLIC", out v) ? v : "";
			st.Lan = r.TryGetValue("LAN", out v) ? v : "";
			st.VpnIp = vpnIp; st.VpnLabel = vpnLabel;
			step = Lang.T("host.step.router");
			string extErr = null;
			st.Mapped = st.Lan.Length > 0 ? Upnp.Map(st.Lan, out extErr) : new List<int>();
			st.External = extErr ?? "";
			st.Save();
			List<string> how = new List<string>();
			bool cg = NetInfo.Private(st.Public) || (st.External.Length > 0 && NetInfo.Private(st.External));
			bool own = !cg && st.Mapped.Count == Upnp.Ports.Length;
			how.Add(cg ? Lang.T("host.all.cgnat") : own ? Lang.T("host.all.router.ok") : Lang.T("host.all.router.manual", st.Lan));
			how.Add(vpnIp.Length > 0 ? Lang.T("host.all.vpn", vpnLabel) : Lang.T("host.all.novpn"));
			// A tunnel failure is tolerated and only mentioned when neither the router nor a VPN
			// gives friends a way in.
			try {
				if (st.Tunnel == null) {
					step = Lang.T("tunnel.step.check");
					if (!Cloudflared.Reachable()) throw new Exception(Lang.T("host.all.blocked"));
					if (!Cloudflared.Ready(root)) { step = Lang.T("tunnel.step.download", 0); Cloudflared.Ensure(root, delegate(int pc) { step = Lang.T("tunnel.step.download", pc); }); }
					step = Lang.T("tunnel.step.open");
					TunnelHost.Start(root);
					TunnelHost.WaitReady(root, 60);
				}
			} catch (Exception e) { if (!own && vpnIp.Length == 0) how.Add(Lang.T("host.all.tunnel.no", e.Message)); }
			st.Code = st.MakeCode() ?? "";
			st.Save();
			if (st.Code.Length == 0) throw new Exception(Lang.T("host.err.nocode"));
			note = string.Join(" ", how.ToArray());
			// Green when the router or a VPN works, otherwise a warning.
			noteColor = own || vpnIp.Length > 0 ? Skin.OkColor : Skin.WarnColor;
			RestartWanted = ServerOps.WorldRunning() || ServerOps.LoginRunning();
		});
	}

	// open the realm to the VPN address; the tunnel must be closed
	private void TurnOnVpn() {
		List<string[]> vpns = NetInfo.VpnAddresses();
		if (vpns.Count == 0) {
			MessageBox.Show(Lang.T("host.vpn.none"), Lang.T("app"), MessageBoxButtons.OK, MessageBoxIcon.Information);
			if (!st.DirectTraces) { st.Direct = false; st.Vpn = false; st.Save(); }
			return;
		}
		string label = vpns[0][0], ip = vpns[0][1];
		if (MessageBox.Show(Lang.T("host.vpn.ask", label, ip), Lang.T("app"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) {
			if (!st.DirectTraces) { st.Direct = false; st.Vpn = false; st.Save(); }
			return;
		}
		note = ""; noteColor = Color.Empty;
		Run(1, delegate {
			// The tunnel is closed first, then the realm is opened to the VPN address with no
			// public address or port mapping.
			if (st.Tunnel != null) { step = Lang.T("tunnel.step.close"); TunnelHost.Stop(root); }
			step = Lang.T("host.step.script");
			Dictionary<string, string> r = Script("-On -Address " + ip + " -NoRestart");
			st.Public = "";
			string v;
			st.Lan = r.TryGetValue("LAN", out v) ? v : "";
			st.Mapped = new List<int>();
			st.External = "";
			st.Code = st.MakeCode() ?? "";
			st.Save();
			if (st.Code.Length == 0) throw new Exception(Lang.T("host.err.nocode"));
			note = Lang.T("host.vpn.ok", label);
			noteColor = Skin.OkColor;
			RestartWanted = ServerOps.WorldRunning() || ServerOps.LoginRunning();
		});
	}

	private void TurnOnTunnel() {
		if (MessageBox.Show(Lang.T("tunnel.ask.on"), Lang.T("app"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
		note = ""; noteColor = Color.Empty;
		Run(1, delegate {
			// Direct leftovers are undone before the tunnel opens, and a restart is only wanted if
			// they were.
			RestartWanted = false;
			if (st.DirectTraces) { step = Lang.T("host.step.script"); UndoDirect(); RestartWanted = ServerOps.WorldRunning() || ServerOps.LoginRunning(); }
			step = Lang.T("tunnel.step.check");
			if (!Cloudflared.Reachable()) throw new Exception(Lang.T("tunnel.err.blocked"));
			if (!Cloudflared.Ready(root)) { step = Lang.T("tunnel.step.download", 0); Cloudflared.Ensure(root, delegate(int pc) { step = Lang.T("tunnel.step.download", pc); }); }
			step = Lang.T("tunnel.step.open");
			TunnelHost.Start(root);
			TunnelHost.WaitReady(root, 60);
			st.Code = st.MakeCode() ?? "";
			st.Save();
			if (st.Code.Length == 0) throw new Exception(Lang.T("host.err.nocode"));
			note = Lang.T("tunnel.ok");
			noteColor = Skin.OkColor;
		});
	}

	private void UndoDirect() {
		Dictionary<string, string> r = Script("-Off -NoRestart");
		// Mapped ports are released using the saved LAN address, or null when none is known.
		if (st.Mapped.Count > 0) { step = Lang.T("host.step.router"); Upnp.Unmap(st.Lan.Length > 0 ? st.Lan : null, st.Mapped); }
		// State is cleared and saved before any reported problems are thrown, so a partial undo
		// still leaves nothing marked as mapped.
		st.Mapped.Clear(); st.Public = ""; st.External = ""; st.VpnIp = ""; st.VpnLabel = ""; st.Save();
		string probs;
		if (r.TryGetValue("PROBLEMS", out probs) && probs.Length > 0) throw new Exception(Lang.T("host.err.script", probs));
	}

	private void TurnOff() {
		note = ""; noteColor = Color.Empty;
		// With no direct leftovers only the tunnel is stopped, and no restart is needed.
		if (!st.DirectTraces) {
			Run(2, delegate {
				step = Lang.T("tunnel.step.close");
				TunnelHost.Stop(root);
				st.Code = ""; st.Save();
				note = Lang.T("tunnel.done.off"); noteColor = Skin.OkColor;
				RestartWanted = false;
			});
			return;
		}
		Run(2, delegate {
			if (st.Tunnel != null) TunnelHost.Stop(root);
			step = Lang.T("host.step.script");
			st.Code = "";
			UndoDirect();
			note = Lang.T("host.done.off");
			noteColor = Skin.OkColor;
			RestartWanted = ServerOps.WorldRunning() || ServerOps.LoginRunning();
		});
	}

	private void Tick() {
		// Runs once after a job ends. For job 1 with no error, step says done and note gets either
		// the restart or the start hint; job 3 leaves both step and note unchanged.
		if (work == 0 && lastWork != 0) {
			int w = lastWork; lastWork = 0;
			if (error.Length == 0 && w != 3) step = w == 1 ? Lang.T("host.done.on") : "";
			if (error.Length == 0 && RestartWanted && w != 3) note = (note.Length > 0 ? note + "\n" : "") + Lang.T("host.restart");
			else if (error.Length == 0 && w == 1) note = (note.Length > 0 ? note + "\n" : "") + Lang.T("host.start");
			if (w == 3) step = "";
			Fill();
		}
		// While busy, only the status strip is repainted, and the periodic check waits.
		if (work != 0) { Invalidate(Zoom.R(new Rectangle(24, 190, 632, 40))); return; }
		if (++ticks % 25 == 0) CheckTunnel();
	}

	protected override void OnPaint(PaintEventArgs e) {
		Graphics g = e.Graphics;
		PaintFrame(g, Lang.T("host.title"));
		bool on = st.On;
		// Status line priority: the running step, then failure, then a leftover step, then the on
		// or off state.
		string line = work != 0 ? step : (error.Length > 0 ? Lang.T("host.failed") : (step.Length > 0 ? step : (on ? Lang.T("host.state.on", st.Name) : Lang.T("host.state.off"))));
		using (Font f = Art.Head(13)) Skin.Text(g, line, f, error.Length > 0 ? Skin.BadColor : Color.White, new RectangleF(44, 198, 592, 26), null);

		using (Font f = Art.Ui(10), small = Art.Ui(9)) {
			Skin.Text(g, Lang.T("host.name"), small, Skin.Txt2, 44, 230);
			Skin.Text(g, Lang.T("host.name.note"), small, Skin.Txt2, new RectangleF(414, 246, 222, 34), null);
			if (on && st.Code.Length > 0) {
				Skin.Text(g, Lang.T("host.code"), small, Skin.Txt2, 44, 297);
				// A fixed address setting is shown as it is; "auto" or null shows the detected
				// public address.
				string shown = st.AddressSetting == "auto" || st.AddressSetting == null ? st.Public : st.AddressSetting;
				TunnelState t = st.Direct ? null : st.Tunnel;
				string where = st.Direct
					? (st.Vpn ? Lang.T("host.where.vpn", shown, st.Lan) : Lang.T("host.where", shown, st.Lan))
					: Lang.T("tunnel.where", (t != null ? t.Label + ".trycloudflare.com" : ""));
				// Auto mode adds the VPN address and, once the tunnel is ready with a label, the
				// tunnel as well.
				if (st.Auto) {
					TunnelState tunnel = st.Tunnel;
					if (st.VpnIp.Length > 0) where += ", " + st.VpnLabel + " " + st.VpnIp;
					if (tunnel != null && tunnel.Ready && tunnel.Label.Length > 0) where += ", " + Lang.T("host.where.cf");
				}
				Skin.Text(g, where, small, Skin.Txt2, new RectangleF(44, 380, 592, 18), null);
			} else {
				Skin.Text(g, Lang.T(st.Auto || !st.Traces ? "host.what.all" : (st.Direct ? (st.Vpn ? "host.what.vpn" : "host.what") : "tunnel.what")), f, Skin.Txt, new RectangleF(44, 292, 592, 74), null);
			}
			string line2 = error.Length > 0 ? error : note;
			Color col2 = error.Length > 0 ? Skin.BadColor : (noteColor == Color.Empty ? Skin.Txt2 : noteColor);
			// With no error or note, a hint fitting the current way fills the space.
			if (line2.Length == 0) { line2 = on ? Lang.T("host.accounts") : Lang.T(st.Auto || !st.Traces ? "host.safety" : (st.Direct ? (st.Vpn ? "host.safety.vpn" : "host.safety") : "tunnel.safety")); col2 = Skin.Txt2; }
			Skin.Text(g, line2, small, col2, new RectangleF(44, 400, 592, 56), null);
		}
	}
}
}
