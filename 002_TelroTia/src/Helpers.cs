/*
 * Draws a fixed 840x572 layout at any screen size. Art loads embedded PNG sprites, caches them,
 * and builds fonts. Zoom holds one global scale factor S and uses it to resize forms and to scale
 * drawing. Skin keeps the current theme colors and draws outlined text. FButton and FCheck are
 * owner-drawn controls that paint in logical, unscaled units: each OnPaint first applies
 * Zoom.Begin, and LW/LH turn the real size back into logical size. Until Zoom.Init runs, S is 1,
 * so forms scaled or painted before then stay at layout size.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace TelroTia {
	public static class Art {
		/// <summary>
		/// Failed loads are stored as null too, so a missing or broken sprite is looked up only
		/// once per name.
		/// </summary>
		static readonly Dictionary<string, Bitmap> pics = new Dictionary<string, Bitmap>();
		static Stream Res(string file) {
			// GetManifestResourceStream returns null when no resource has the name "art." plus the
			// file, which Pic treats as no artwork.
			return Assembly.GetExecutingAssembly().GetManifestResourceStream("art." + file);
		}
		public static Bitmap Pic(string name) {
			Bitmap b;
			// A cached null also returns here, so a failed name is never retried.
			if (pics.TryGetValue(name, out b)) return b;
			b = null;
			// Any load error leaves b null, and callers must treat null as "no artwork" and draw a
			// fallback or nothing. The stream stays open, as a Bitmap reads its source while it lives.
			try { Stream s = Res(name + ".png"); if (s != null) b = new Bitmap(s); } catch { }
			// Caches a null when loading failed, so later calls for this name return null at once.
			pics[name] = b;
			return b;
		}
		/// <summary>
		/// Each call creates a new pixel-unit Font through Zoom.F, and the caller must dispose it.
		/// </summary>
		public static Font Head(float size) { return Zoom.F("Segoe UI", size, FontStyle.Bold); }
		public static Font Ui(float size) { return Zoom.F("Segoe UI Semibold", size); }

		// 9-patch draw: corners keep their size, edges stretch, center stretched
		public static void Nine(Graphics g, Bitmap img, Rectangle src, Rectangle dst, int cap) {
			// w is the destination corner size: cap, reduced to half the smaller destination side
			// so opposite corners never overlap. For example, cap 9 and a 100x14 destination give
			// w = 7. Source corners stay cap pixels, so those corners are drawn scaled down.
			int w = Math.Min(cap, Math.Min(dst.Width / 2, dst.Height / 2));
			// The four column edges and four row edges cut both source and destination into a 3x3
			// grid, and cell (i, j) copies source span i..i+1 onto destination span i..i+1.
			int[] sc = { src.Left, src.Left + cap, src.Right - cap, src.Right };
			int[] sr = { src.Top, src.Top + cap, src.Bottom - cap, src.Bottom };
			int[] dc = { dst.Left, dst.Left + w, dst.Right - w, dst.Right };
			int[] dr = { dst.Top, dst.Top + w, dst.Bottom - w, dst.Bottom };
			var mode = g.InterpolationMode;
			g.InterpolationMode = InterpolationMode.HighQualityBilinear;
			using (var attr = new ImageAttributes()) {
				// TileFlipXY mirrors at the image edges, so bilinear sampling at a cell border
				// reads neighboring pixels of the same sprite instead of wrapping to the far side.
				attr.SetWrapMode(WrapMode.TileFlipXY);
				for (int i = 0; i < 3; i++) for (int j = 0; j < 3; j++) {
					var dest = Rectangle.FromLTRB(dc[i], dr[j], dc[i + 1], dr[j + 1]);
					// Empty cells are skipped, for example the middle column when the destination
					// width is exactly 2*w.
					if (dest.Width > 0 && dest.Height > 0) g.DrawImage(img, dest,
						sc[i], sr[j], sc[i + 1] - sc[i], sr[j + 1] - sr[j], GraphicsUnit.Pixel, attr);
				}
			}
			// Restores the caller's interpolation mode, because the Graphics is shared with the
			// rest of the paint.
			g.InterpolationMode = mode;
		}
	}

	public static class Zoom {
		/// <summary>
		/// Adds 20% above the plain DPI ratio before the screen-size limit is applied.
		/// </summary>
		const float Bigger = 1.2f;
		// The composition is laid out for 840x572 at 96 dpi. Extra display pixels
		// make the same composition larger.
		public const int MainW = 840, MainH = 572;
		/// <summary>
		/// One global factor read by I, R, Un, Begin, Apply and every control paint.
		/// </summary>
		public static float S = 1f;
		public static void Init() {
			float dpi = 96f;
			// Reads DPI from a desktop Graphics, and stays at 96 if that fails.
			try { using (Graphics g = Graphics.FromHwnd(IntPtr.Zero)) dpi = g.DpiX; } catch { }
			float scale = dpi / 96f * Bigger;
			try {
				var wa = Screen.PrimaryScreen.WorkingArea;
				// Example: 144 dpi gives 1.5 * 1.2 = 1.8. A 1920x1040 working area allows
				// 1920*0.96/840 ≈ 2.19 and 1040*0.94/572 ≈ 1.71, so S ≈ 1.71, the largest size
				// that still fits the screen.
				scale = Math.Min(scale, Math.Min(wa.Width * 0.96f / MainW, wa.Height * 0.94f / MainH));
			} catch { }
			// S never drops below 1, even when the screen is smaller than the layout.
			S = Math.Max(1f, scale);
		}
		/// <summary>
		/// Logical to device pixels, rounded. Un goes the other way and truncates, so a round trip
		/// can be one logical pixel off.
		/// </summary>
		public static int I(float v) { return (int)Math.Round(v * S); }
		/// <summary>
		/// Each edge is scaled and rounded on its own, so rectangles that touched before scaling
		/// still touch afterwards.
		/// </summary>
		public static Rectangle R(Rectangle r) { return Rectangle.FromLTRB(I(r.Left), I(r.Top), I(r.Right), I(r.Bottom)); }
		public static Point Un(Point p) { return new Point((int)(p.X / S), (int)(p.Y / S)); }

		public static Font F(string family, float points, FontStyle style) {
			// Converts points to pixels at a fixed 96 dpi, so the size does not follow the real
			// DPI. Under Begin's transform the text then grows by S. For example, 10.5 pt becomes
			// 14 px.
			return new Font(family, points * 96f / 72f, style, GraphicsUnit.Pixel);
		}
		public static Font F(string family, float points) { return F(family, points, FontStyle.Regular); }

		/// <summary>
		/// After this call, drawing coordinates are logical, and S multiplies everything drawn
		/// afterwards.
		/// </summary>
		public static void Begin(Graphics g) { g.ScaleTransform(S, S); }

		// Scale an existing form (bounds + fonts) and center it on its real parent,
		// which may have been resized to fit the screen.
		public static void Apply(Form f) {
			var fonts = new List<KeyValuePair<Control, Font>>();
			// Records each child's current font before anything changes, so every child gets its
			// own explicit scaled font, including children that only inherited one. The form's own
			// Font is not scaled.
			Collect(f, fonts);
			// The form itself is sized through ClientSize, so the window border and title bar keep
			// their native size.
			f.ClientSize = new Size(I(f.ClientSize.Width), I(f.ClientSize.Height));
			Bounds(f);
			// Applied after the bounds are scaled, and Scaled works from the recorded original
			// fonts, so each font is scaled exactly once.
			foreach (var item in fonts) item.Key.Font = Scaled(item.Value);
			var wa = Screen.FromControl(f).WorkingArea;
			if (f.StartPosition == FormStartPosition.CenterParent && f.Owner != null) {
				var pr = f.Owner.Bounds;
				f.Location = new Point(pr.Left + (pr.Width - f.Width) / 2, pr.Top + (pr.Height - f.Height) / 2);
			} else if (f.StartPosition == FormStartPosition.CenterScreen || f.StartPosition == FormStartPosition.CenterParent) {
				f.Location = new Point(wa.Left + (wa.Width - f.Width) / 2, wa.Top + (wa.Height - f.Height) / 2);
			}
			// Clamps the form so that it lies within the working area. When the form is larger
			// than the working area, Max wins and its top-left corner is placed at the working
			// area's corner.
			f.Location = new Point(Math.Max(wa.Left, Math.Min(f.Left, wa.Right - f.Width)), Math.Max(wa.Top, Math.Min(f.Top, wa.Bottom - f.Height)));
		}
		static void Collect(Control parent, List<KeyValuePair<Control, Font>> fonts) {
			foreach (Control c in parent.Controls) {
				// FButton and FCheck are skipped because they paint with Art fonts under
				// Zoom.Begin rather than with Control.Font. Their children are still visited.
				if (!(c is FButton) && !(c is FCheck)) fonts.Add(new KeyValuePair<Control, Font>(c, c.Font));
				Collect(c, fonts);
			}
		}
		static void Bounds(Control parent) {
			// Scales every descendant recursively. Child bounds are relative to their parent, so
			// each level scales the same way.
			foreach (Control c in parent.Controls) { c.Bounds = R(c.Bounds); Bounds(c); }
		}
		static Font Scaled(Font f) {
			// Pixel and World fonts are read as pixels. Other units are converted from points at
			// 96 dpi, then multiplied by S.
			float pt = f.Unit == GraphicsUnit.Pixel || f.Unit == GraphicsUnit.World ? f.Size : f.SizeInPoints * 96f / 72f;
			return new Font(f.FontFamily, pt * S, f.Style, GraphicsUnit.Pixel);
		}
	}

	public static class Skin {
		public static string Name = "slate";
		/// <summary>
		/// Shared theme colors, filled in by Set and read at paint time. Controls show a theme
		/// change only once they are repainted.
		/// </summary>
		public static Color Head, Txt, Txt2, Glow, Gem1, Gem2, B1, B2;
		static readonly Color Ok = Color.FromArgb(30, 255, 0);
		static readonly Color Warn = Color.FromArgb(255, 176, 32);
		static readonly Color Bad = Color.FromArgb(255, 48, 32);
		public static readonly Color Gold = Color.FromArgb(255, 209, 0);

		/// <summary>
		/// Offsets for the black outline behind text: eight one-pixel neighbors plus a (1.5, 2)
		/// drop shadow.
		/// </summary>
		static readonly PointF[] Ring = {
			new PointF(-1, 0), new PointF(1, 0), new PointF(0, -1), new PointF(0, 1),
			new PointF(-1, -1), new PointF(1, -1), new PointF(-1, 1), new PointF(1, 1),
			new PointF(1.5f, 2)
		};

		public static Color OkColor { get { return Ok; } }
		public static Color WarnColor { get { return Warn; } }
		public static Color BadColor { get { return Bad; } }

		/// <summary>
		/// Makes the colors valid before any code calls Set.
		/// </summary>
		static Skin() { Set("slate"); }
		public static void Set(string name) {
			// Any name other than "slate", including null, selects "ember".
			Name = name == "slate" ? "slate" : "ember";
			Head = Gold;
			Txt = Color.FromArgb(240, 232, 216);
			Txt2 = Color.FromArgb(214, 198, 168);
			B1 = Color.FromArgb(255, 240, 184);
			B2 = Color.FromArgb(224, 176, 72);
			if (Name == "slate") {
				Glow = Color.FromArgb(90, 160, 255);
				Gem1 = Color.FromArgb(200, 230, 255);
				Gem2 = Color.FromArgb(24, 90, 200);
			} else {
				Glow = Color.FromArgb(255, 150, 50);
				Gem1 = Color.FromArgb(255, 208, 138);
				Gem2 = Color.FromArgb(210, 40, 16);
			}
		}
		/// <summary>
		/// Sprite names follow the theme. Art.Pic returns null if the resource is missing.
		/// </summary>
		public static string ButtonPic { get { return Name == "slate" ? "btn_blue" : "btn_red"; } }
		public static string PlayPic { get { return Name == "slate" ? "play_blue" : "play_red"; } }
		public static Color PanelMid { get { return Color.FromArgb(14, 10, 8); } }
		public static Color PanelSmall { get { return Color.FromArgb(18, 13, 10); } }

		static Color C(int r, int g, int b) { return Color.FromArgb(r, g, b); }
		/// <summary>
		/// Blends each channel linearly, truncating, and the result is opaque. For example, black
		/// to white at t 0.5 gives 127 per channel.
		/// </summary>
		public static Color Mix(Color a, Color b, float t) {
			return Color.FromArgb(
				(int)(a.R + (b.R - a.R) * t), (int)(a.G + (b.G - a.G) * t), (int)(a.B + (b.B - a.B) * t));
		}
		/// <summary>
		/// The caller owns the returned path. A radius below 1 gives a plain rectangle.
		/// </summary>
		public static GraphicsPath Round(Rectangle r, int rad) {
			var p = new GraphicsPath();
			if (rad < 1) { p.AddRectangle(r); return p; }
			int d = rad * 2;
			p.AddArc(r.X, r.Y, d, d, 180, 90);
			// The right and bottom arcs are moved in by 1 because Rectangle.Right and Bottom are
			// exclusive, which keeps a one-pixel stroke inside r.
			p.AddArc(r.Right - d - 1, r.Y, d, d, 270, 90);
			p.AddArc(r.Right - d - 1, r.Bottom - d - 1, d, d, 0, 90);
			p.AddArc(r.X, r.Bottom - d - 1, d, d, 90, 90);
			p.CloseFigure();
			return p;
		}
		public static void Gem(Graphics g, float cx, float cy, float rad) {
			var rect = new RectangleF(cx - rad, cy - rad, rad * 2, rad * 2);
			using (var path = new GraphicsPath()) {
				path.AddEllipse(rect);
				using (var br = new PathGradientBrush(path)) {
					// Puts the gradient center up and to the left, so the bright Gem1 highlight
					// sits off-center against the Gem2 rim.
					br.CenterPoint = new PointF(cx - rad * 0.3f, cy - rad * 0.35f);
					br.CenterColor = Gem1;
					br.SurroundColors = new[] { Gem2 };
					g.FillPath(br, path);
				}
				using (var pen = new Pen(Color.FromArgb(230, 0, 0, 0))) g.DrawPath(pen, path);
			}
		}
		/// <summary>
		/// Draws nine black copies at the Ring offsets, then the colored text on top, so the text
		/// reads on any background.
		/// </summary>
		public static void Text(Graphics g, string text, Font f, Color c, RectangleF r, StringFormat sf = null) {
			using (var black = new SolidBrush(Color.FromArgb(235, 0, 0, 0))) {
				foreach (var o in Ring) {
					var rr = r; rr.Offset(o.X, o.Y);
					if (sf != null) g.DrawString(text, f, black, rr, sf); else g.DrawString(text, f, black, rr);
				}
			}
			using (var br = new SolidBrush(c)) {
				if (sf != null) g.DrawString(text, f, br, r, sf); else g.DrawString(text, f, br, r);
			}
		}
		public static void Text(Graphics g, string text, Font f, Color c, float x, float y) {
			using (var black = new SolidBrush(Color.FromArgb(235, 0, 0, 0))) {
				foreach (var o in Ring) g.DrawString(text, f, black, x + o.X, y + o.Y);
			}
			using (var br = new SolidBrush(c)) g.DrawString(text, f, br, x, y);
		}
	}

	public class FButton : Control {
		/// <summary>
		/// Logical size, because painting runs under Zoom.Begin. For example, a width of 171 px at
		/// S 1.71 gives LW 100.
		/// </summary>
		int LW { get { return (int)Math.Round(Width / Zoom.S); } }
		int LH { get { return (int)Math.Round(Height / Zoom.S); } }

		public BtnKind Kind = BtnKind.Small;
		public string Sub = "";
		public int Icon;
		public bool Selected;

		bool hover, down;
		public FButton() {
			SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.StandardClick |
				ControlStyles.Selectable | ControlStyles.SupportsTransparentBackColor |
				ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
			BackColor = Color.Transparent;
			Cursor = Cursors.Hand;
		}
		protected override void OnMouseEnter(EventArgs e) { hover = true; Invalidate(); base.OnMouseEnter(e); }
		protected override void OnMouseLeave(EventArgs e) { hover = false; down = false; Invalidate(); base.OnMouseLeave(e); }
		protected override void OnMouseDown(MouseEventArgs e) { down = true; Invalidate(); base.OnMouseDown(e); }
		protected override void OnMouseUp(MouseEventArgs e) { down = false; Invalidate(); base.OnMouseUp(e); }
		protected override void OnEnabledChanged(EventArgs e) { Invalidate(); base.OnEnabledChanged(e); }
		protected override void OnTextChanged(EventArgs e) { Invalidate(); base.OnTextChanged(e); }
		protected override void OnGotFocus(EventArgs e) { Invalidate(); base.OnGotFocus(e); }
		protected override void OnLostFocus(EventArgs e) { Invalidate(); base.OnLostFocus(e); }
		/// <summary>
		/// Makes Space and Return reach OnKeyDown instead of being handled as dialog keys.
		/// </summary>
		protected override bool IsInputKey(Keys k) { if (k == Keys.Space || k == Keys.Return) return true; return base.IsInputKey(k); }
		protected override void OnKeyDown(KeyEventArgs e) {
			// The keyboard click fires only while enabled. Mouse clicks go through StandardClick.
			if (Enabled && (e.KeyCode == Keys.Space || e.KeyCode == Keys.Return)) { OnClick(EventArgs.Empty); e.Handled = true; }
			base.OnKeyDown(e);
		}
		protected override void OnPaint(PaintEventArgs pe) {
			var g = pe.Graphics;
			Zoom.Begin(g);
			g.SmoothingMode = SmoothingMode.AntiAlias;
			g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
			switch (Kind) {
				case BtnKind.Play: PaintPlay(g); break;
				case BtnKind.Nav: PaintNav(g); break;
				case BtnKind.Win: PaintWin(g); break;
				default: PaintSmall(g); break;
			}
			// Win buttons get no focus rectangle. The rectangle is inset 4 logical pixels.
			if (Focused && Kind != BtnKind.Win) {
				using (var pen = new Pen(Color.FromArgb(160, Skin.Gold), 1f)) {
					pen.DashStyle = DashStyle.Dot;
					g.DrawRectangle(pen, 4, 4, LW - 9, LH - 9);
				}
			}
		}
		// State drives sprite row: normal, hover/checked, pressed, disabled
		int State { get { return Enabled ? (down ? 2 : (hover || Selected ? (Selected && !hover ? 2 : 1) : 0)) : 3; } }
		static StringFormat Center() {
			return new StringFormat {
				Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center,
				Trimming = StringTrimming.EllipsisCharacter, FormatFlags = StringFormatFlags.NoWrap
			};
		}
		/// <summary>
		/// Tries 10.5, 10, 9.5 … down to 7 in half-point steps and returns the first font whose
		/// text fits the width. Otherwise it returns 6.5. The caller disposes the result.
		/// </summary>
		static Font Fitting(Graphics g, string text, float size, int width) {
			for (float s = size; s > 6.5f; s -= 0.5f) {
				var f = Art.Ui(s);
				if (String.IsNullOrEmpty(text) || g.MeasureString(text, f).Width <= width) return f;
				f.Dispose();
			}
			return Art.Ui(6.5f);
		}

		void PaintSmall(Graphics g) {
			// small button rows are 32px tall, 9px corners
			var img = Art.Pic(Skin.ButtonPic);
			int st = State;
			var dst = new Rectangle(0, 0, LW, LH);
			// The sprite sheet is 96 px wide with 32 px rows selected by state. Without the
			// sprite, a flat grey (disabled) or red fill is drawn.
			if (img != null) Art.Nine(g, img, new Rectangle(0, st * 32, 96, 32), dst, 9);
			else using (var br = new SolidBrush(st == 3 ? Color.FromArgb(60, 56, 52) : Color.FromArgb(140, 24, 12)))
				g.FillRectangle(br, dst);
			if (Selected) {
				using (var pen = new Pen(Color.FromArgb(220, 255, 214, 90), 1.6f))
					g.DrawRectangle(pen, 3.5f, 3.5f, LW - 8, LH - 8);
			}
			// Disabled text is grey, hover or selected text is white, and other states use warm
			// cream.
			Color tc = st == 3 ? Color.FromArgb(196, 190, 182) : st == 1 || Selected ? Color.White : Color.FromArgb(255, 238, 196);
			using (var f = Fitting(g, Text, 10.5f, LW - 14))
			using (var sf = Center()) {
				// nudge the text down by a pixel, two when pressed
				Skin.Text(g, Text, f, tc, new RectangleF(0, st == 2 ? 2 : 1, LW, LH), sf);
			}
		}
		void PaintWin(Graphics g) {
			var img = Art.Pic("winbtns");
			// The window sprite is a grid of 26 px cells. The column follows pressed, then hover.
			// Row 0 is used when Text is "x", row 1 otherwise.
			int st = down ? 2 : (hover ? 1 : 0);
			int row = Text == "x" ? 0 : 1;
			if (img != null) g.DrawImage(img, new Rectangle(0, 0, LW, LH), new Rectangle(st * 26, row * 26, 26, 26), GraphicsUnit.Pixel);
		}
		void PaintNav(Graphics g) {
			var img = Art.Pic("tabs");
			var icons = Art.Pic("icons");
			// Selected overrides hover. Tab rows are 72 px tall and 150 px wide.
			int st = Selected ? 2 : (hover ? 1 : 0);
			if (img != null) g.DrawImage(img, new Rectangle(0, 0, LW, LH), new Rectangle(0, st * 72, 150, 72), GraphicsUnit.Pixel);
			// icons.png is a row of 40px cells
			if (icons != null) g.DrawImage(icons, new Rectangle(LW / 2 - 17, 10, 34, 34),
				new Rectangle(Icon * 40, 0, 40, 40), GraphicsUnit.Pixel);
			using (var f = Art.Head(9))
			using (var sf = Center()) {
				Skin.Text(g, Text.ToUpperInvariant(), f, Selected ? Color.White : Skin.Gold, new RectangleF(0, LH - 28, LW, 18), sf);
			}
		}
		void PaintPlay(Graphics g) {
			// 264x82 rows: normal, hover, pressed, disabled
			var img = Art.Pic(Skin.PlayPic);
			// Unlike State, selection plays no part here, and disabled takes precedence.
			int st = !Enabled ? 3 : (down ? 2 : (hover ? 1 : 0));
			if (img != null) g.DrawImage(img, new Rectangle(0, 0, LW, LH), new Rectangle(0, st * 82, 264, 82), GraphicsUnit.Pixel);
			bool sub = Sub != null && Sub.Length > 0;
			Color tc = st == 3 ? Color.FromArgb(150, 140, 130) : (st == 1 ? Color.White : Skin.Gold);
			int press = st == 2 ? 2 : 0;
			using (var f = Art.Head(sub ? 17 : 20))
			using (var fs = Art.Ui(8))
			using (var sf = Center()) {
				// With a subtitle, the title moves up 6 px to leave room below it, and pressing
				// shifts both texts down 2 px.
				var r = new RectangleF(14, 14 + press - (sub ? 6 : 0), LW - 28, LH - 28);
				using (var black = new SolidBrush(Color.FromArgb(200, 0, 0, 0)))
					g.DrawString(Text, f, black, new RectangleF(r.X + 1.5f, r.Y + 2f, r.Width, r.Height), sf);
				using (var br = new SolidBrush(tc)) g.DrawString(Text, f, br, r, sf);
				if (sub) Skin.Text(g, Sub, fs, st == 3 ? tc : Color.FromArgb(255, 236, 190),
					new RectangleF(14, LH - 37 + press, LW - 28, 14), sf);
			}
		}
	}

	public class FCheck : Control {
		int LW { get { return (int)Math.Round(Width / Zoom.S); } }
		int LH { get { return (int)Math.Round(Height / Zoom.S); } }
		public bool Checked;
		bool hover;
		public FCheck() {
			SetStyle(ControlStyles.UserPaint | ControlStyles.StandardClick | ControlStyles.Selectable |
				ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
			BackColor = Color.Transparent;
			Cursor = Cursors.Hand;
		}
		/// <summary>
		/// Toggles before raising Click, so Click handlers already see the new value.
		/// </summary>
		protected override void OnClick(EventArgs e) { Checked = !Checked; Invalidate(); base.OnClick(e); }
		protected override void OnMouseEnter(EventArgs e) { hover = true; Invalidate(); base.OnMouseEnter(e); }
		protected override void OnMouseLeave(EventArgs e) { hover = false; Invalidate(); base.OnMouseLeave(e); }
		/// <summary>
		/// Only Space is claimed, so Return keeps its normal dialog behavior.
		/// </summary>
		protected override bool IsInputKey(Keys k) { return k == Keys.Space || base.IsInputKey(k); }
		protected override void OnKeyDown(KeyEventArgs e) {
			if (e.KeyCode == Keys.Space) { OnClick(EventArgs.Empty); e.Handled = true; }
			base.OnKeyDown(e);
		}
		protected override void OnGotFocus(EventArgs e) { Invalidate(); base.OnGotFocus(e); }
		protected override void OnLostFocus(EventArgs e) { Invalidate(); base.OnLostFocus(e); }
		protected override void OnTextChanged(EventArgs e) { Invalidate(); base.OnTextChanged(e); }
		protected override void OnPaint(PaintEventArgs pe) {
			var g = pe.Graphics;
			Zoom.Begin(g);
			g.SmoothingMode = SmoothingMode.AntiAlias;
			g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
			var img = Art.Pic("checks");   // 0 = unchecked, 24 = checked, 48 = hover
			int cy = (LH - 24) / 2;
			if (img != null) {
				g.DrawImage(img, new Rectangle(2, cy, 24, 24), new Rectangle(Checked ? 24 : 0, 0, 24, 24), GraphicsUnit.Pixel);
				// The hover frame is laid over the unchecked box only, so a checked box looks the
				// same when hovered.
				if (hover && !Checked) g.DrawImage(img, new Rectangle(2, cy, 24, 24), new Rectangle(48, 0, 24, 24), GraphicsUnit.Pixel);
			}
			using (var f = Art.Ui(10))
			using (var sf = new StringFormat { LineAlignment = StringAlignment.Center }) {
				// The text starts 34 logical pixels in, clearing the 24 px box drawn at x 2.
				Skin.Text(g, Text, f, hover ? Color.White : Skin.Txt, new RectangleF(34, 1, LW - 34, LH), sf);
			}
			if (Focused) {
				using (var pen = new Pen(Color.FromArgb(140, Skin.Gold), 1f)) {
					pen.DashStyle = DashStyle.Dot;
					g.DrawRectangle(pen, 0, 0, LW - 1, LH - 1);
				}
			}
		}
	}
}
