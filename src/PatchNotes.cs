/*
 * Parses a plain-text changelog into releases of tagged items and draws them in a custom scrolling
 * control. PatchNotesParser.Parse builds the PatchRelease list, and SetNotes hands it to
 * PatchNotesView, which lays out and paints everything in OnPaint. Total height is only known
 * after a paint, so contentHeight, MaxScroll and the thumb lag one paint behind, and OnPaint
 * clamps scroll and repaints when the content has shrunk. SetMessage, or an empty list, switches
 * the view to a single muted line of text instead.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

internal class PatchRelease {
	public string Version = "";
	public string Date = "";
	public string Title = "";
	public List<PatchItem> Items = new List<PatchItem>();
}

internal class PatchItem {
	public string Tag;
	public Color Color;
	public string Text;
}

internal static class PatchNotesParser {
	/// <summary>
	/// A line starting with "#" opens a new release and is split on "|" into version, date and
	/// title, so "#1.2 | a | b" gives Version "1.2", Date "a" and Title "b". Item lines that come
	/// before any heading go into a release with no version. The first character picks the tag and
	/// colour, and a line with any other first character keeps its full text with a null Tag.
	/// </summary>
	public static List<PatchRelease> Parse(string text) {
		List<PatchRelease> releases = new List<PatchRelease>();
		PatchRelease current = null;
		// Carriage returns are dropped so CRLF and LF input both split on '\n' alone.
		string normalized = text.Replace("\r", "");
		string[] lines = normalized.Split(new[] { '\n' });

		foreach (string raw in lines) {
			// Strips a byte order mark so the marker on the first line is still seen.
			string line = raw.Trim().TrimStart('\uFEFF');
			if (line.Length == 0) continue;
			if (line.StartsWith("//")) continue;

			if (line.StartsWith("#")) {
				current = new PatchRelease();
				string[] parts = line.Substring(1).Split(new[] { '|' });
				current.Version = parts[0].Trim();
				if (parts.Length > 1) current.Date = parts[1].Trim();
				if (parts.Length > 2) current.Title = parts[2].Trim();
				releases.Add(current);
				continue;
			}

			if (current == null) {
				current = new PatchRelease();
				releases.Add(current);
			}

			PatchItem item = new PatchItem();
			// The line is non-empty here, so line[0] exists, and a one-character line yields empty
			// content.
			char marker = line[0];
			string content = line.Length > 1 ? line.Substring(1).Trim() : "";

			if (marker == '+') {
				item.Tag = "NOVO";
				item.Color = Theme.TagNew;
				item.Text = content;
			} else if (marker == '*') {
				item.Tag = "MELHORIA";
				item.Color = Theme.TagImproved;
				item.Text = content;
			} else if (marker == '!') {
				item.Tag = "CORREÇÃO";
				item.Color = Theme.TagFix;
				item.Text = content;
			} else if (marker == '-') {
				item.Tag = "REMOVIDO";
				item.Color = Theme.TagRemoved;
				item.Text = content;
			} else {
				item.Text = line;
			}
			current.Items.Add(item);
		}
		return releases;
	}
}

internal class PatchNotesView : Control {
	private const int TagWidth = 74;
	private const int ScrollWidth = 6;

	/// <summary>
	/// scroll is how many pixels the content is shifted up, and contentHeight is the full laid-out
	/// height from the last paint.
	/// </summary>
	private int scroll;
	private int contentHeight;
	private bool dragging;
	private int dragStartY;
	private int dragStartScroll;

	private List<PatchRelease> releases = new List<PatchRelease>();
	private string message = "Carregando...";

	public PatchNotesView() {
		SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
			ControlStyles.Selectable | ControlStyles.AllPaintingInWmPaint |
			ControlStyles.OptimizedDoubleBuffer, true);
		BackColor = Theme.Panel;
	}

	public void SetNotes(List<PatchRelease> notes) {
		releases = notes;
		// A null message means the releases are drawn, and an empty list shows placeholder text
		// instead.
		message = notes.Count == 0 ? "Nenhuma atualização publicada ainda." : null;
		scroll = 0;
		Invalidate();
	}

	public void SetMessage(string text) {
		releases = new List<PatchRelease>();
		message = text;
		Invalidate();
	}

	private int MaxScroll {
		get { return Math.Max(0, contentHeight - Height); }
	}

	private void ScrollTo(int value) {
		scroll = Math.Max(0, Math.Min(MaxScroll, value));
		Invalidate();
	}

	protected override void OnMouseEnter(EventArgs e) {
		// Taking focus on hover lets wheel events reach the control without a click, which the
		// Selectable style set in the constructor permits.
		Focus();
		base.OnMouseEnter(e);
	}

	protected override void OnMouseWheel(MouseEventArgs e) {
		// A standard notch of 120 scrolls 60 pixels, and a positive delta scrolls toward the top.
		ScrollTo(scroll - e.Delta / 2);
		base.OnMouseWheel(e);
	}

	/// <summary>
	/// The thumb height is the visible fraction of the track, with a minimum of 30 px. With Height
	/// 300 and contentHeight 900, h is 100, and at scroll 300 (MaxScroll 600) y is 200*300/600 =
	/// 100. It returns Empty when nothing overflows, which also keeps MaxScroll nonzero for the
	/// division.
	/// </summary>
	private Rectangle Thumb() {
		if (contentHeight <= Height) return Rectangle.Empty;
		int h = Math.Max(30, Height * Height / contentHeight);
		int y = (Height - h) * scroll / MaxScroll;
		return new Rectangle(Width - ScrollWidth, y, ScrollWidth, h);
	}

	protected override void OnMouseDown(MouseEventArgs e) {
		base.OnMouseDown(e);
		// A drag starts anywhere in a strip 4 px wider than the bar along the right edge, not only
		// on the thumb itself.
		if (Thumb().Width > 0 && e.X >= Width - ScrollWidth - 4) {
			dragging = true;
			dragStartY = e.Y;
			dragStartScroll = scroll;
		}
	}

	protected override void OnMouseMove(MouseEventArgs e) {
		base.OnMouseMove(e);
		if (!dragging) return;
		Rectangle t = Thumb();
		int track = Height - t.Height;
		// Mouse travel along the free track maps to scroll: with track 200 and MaxScroll 600, a 10
		// px drag scrolls 30 px.
		if (track > 0) ScrollTo(dragStartScroll + (e.Y - dragStartY) * MaxScroll / track);
	}

	protected override void OnMouseUp(MouseEventArgs e) {
		dragging = false;
		base.OnMouseUp(e);
	}

	protected override void OnPaint(PaintEventArgs e) {
		Graphics g = e.Graphics;
		Theme.Smooth(g);
		g.Clear(BackColor);

		if (message != null) {
			TextRenderer.DrawText(g, message, Theme.Body,
				new Rectangle(0, 0, Width - 12, 40), Theme.Muted, BackColor,
				TextFormatFlags.Default);
			// Zero height makes Thumb return Empty, so no bar is drawn.
			contentHeight = 0;
			return;
		}

		int textW = Width - ScrollWidth - 14;
		// Drawing starts at -scroll, so after the loop y is the bottom of the content in view
		// coordinates.
		int y = -scroll;
		TextFormatFlags flags = TextFormatFlags.WordBreak | TextFormatFlags.NoPadding;

		for (int i = 0; i < releases.Count; i++) {
			PatchRelease rel = releases[i];
			// Releases after the first get a 6 px gap, a divider line, then 18 px before the
			// heading.
			if (i > 0) {
				y += 6;
				using (Pen line = new Pen(Theme.Border)) {
					g.DrawLine(line, 0, y, textW, y);
				}
				y += 18;
			}

			Size heading = TextRenderer.MeasureText(g, rel.Version, Theme.Heading, Size.Empty,
				TextFormatFlags.NoPadding);
			TextRenderer.DrawText(g, rel.Version, Theme.Heading, new Point(0, y),
				Theme.AccentBright, BackColor, TextFormatFlags.NoPadding);
			if (rel.Date.Length > 0) {
				TextRenderer.DrawText(g, rel.Date, Theme.Small,
					new Rectangle(heading.Width + 10, y, textW - heading.Width - 10, heading.Height),
					Theme.Muted, BackColor, TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
			}
			y += heading.Height + 2;

			if (rel.Title.Length > 0) {
				Size s = TextRenderer.MeasureText(g, rel.Title, Theme.Title,
					new Size(textW, 0), flags);
				TextRenderer.DrawText(g, rel.Title, Theme.Title,
					new Rectangle(0, y, textW, s.Height), Theme.Silver, BackColor, flags);
				y += s.Height + 10;
			} else {
				y += 6;
			}

			foreach (PatchItem item in rel.Items) {
				// An untagged line is drawn full width in the muted colour as a plain paragraph.
				if (item.Tag == null) {
					Size s = TextRenderer.MeasureText(g, item.Text, Theme.Body,
						new Size(textW, 0), flags);
					TextRenderer.DrawText(g, item.Text, Theme.Body,
						new Rectangle(0, y, textW, s.Height), Theme.Muted, BackColor, flags);
					y += s.Height + 8;
					continue;
				}
				// TagWidth plus the 8 px gap also subtracted in contentW.
				const int contentX = TagWidth + 8;
				int contentW = textW - TagWidth - 8;
				int textH = TextRenderer.MeasureText(g, item.Text, Theme.Body,
					new Size(contentW, 0), flags).Height;
				DrawTag(g, item, new Rectangle(0, y + 1, TagWidth, 18));
				TextRenderer.DrawText(g, item.Text, Theme.Body,
					new Rectangle(contentX, y, contentW, textH), Theme.Text, BackColor, flags);
				// Each row is at least 20 px so the 18 px tag, placed 1 px down, fits even beside
				// one short line.
				y += Math.Max(textH, 20) + 8;
			}
		}

		// Adding scroll back turns the bottom y into the absolute content height, plus a 4 px
		// margin.
		contentHeight = y + scroll + 4;
		// If the content got shorter, for example after a wider resize wraps fewer lines, scroll
		// is clamped and another paint is requested.
		if (scroll > MaxScroll) {
			scroll = MaxScroll;
			Invalidate();
		}

		Rectangle thumb = Thumb();
		if (thumb.Width > 0) {
			using (GraphicsPath shape = Theme.RoundRect(thumb, 3)) {
				using (SolidBrush brush = new SolidBrush(dragging ? Theme.AccentBright : Theme.Border)) {
					g.FillPath(brush, shape);
				}
			}
		}
	}

	/// <summary>
	/// Draws a rounded pill with a faint fill (alpha 38) and a stronger border (alpha 150) in the
	/// item's colour, with the tag text centred over it. The half-pixel inset keeps the 1 px border
	/// inside r.
	/// </summary>
	private static void DrawTag(Graphics g, PatchItem item, Rectangle r) {
		using (GraphicsPath shape = Theme.RoundRect(new RectangleF(r.X + 0.5f, r.Y + 0.5f,
			r.Width - 1, r.Height - 1), 4)) {
			using (SolidBrush fill = new SolidBrush(Color.FromArgb(38, item.Color))) {
				g.FillPath(fill, shape);
			}
			using (Pen border = new Pen(Color.FromArgb(150, item.Color))) {
				g.DrawPath(border, shape);
			}
		}
		TextRenderer.DrawText(g, item.Tag, Theme.Caps, r, item.Color,
			TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
	}
}
