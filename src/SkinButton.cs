using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// A button painted from the skin: the parent's backdrop, the art "Art.png" ("Art-pressed.png"
/// while pressed), a glyph and an outlined caption.
/// </summary>
internal class SkinButton : ThemedControl {
	public string Art;
	public bool HasPressedArt = true;
	public Glyph Glyph;
	/// <summary>
	/// The main action: a larger caption.
	/// </summary>
	public bool Primary;

	private bool active;

	/// <summary>
	/// Shown brighter, as on hover, while set: the button of an open drawer.
	/// </summary>
	public bool Active {
		get { return active; }
		set { active = value; Invalidate(); }
	}

	protected override void OnPaint(PaintEventArgs e) {
		Graphics g = e.Graphics;
		Backdrop.Paint(this, g);
		Theme.Smooth(g);

		// Disabled art is grey, and hover or Active brightens it by a fifth.
		string file = Art + (pressed && HasPressedArt ? "-pressed" : "") + ".png";
		DrawArt(g, Skin.Get(file, Width, Height), ClientRectangle);

		// With a caption the glyph sits at its left; alone it is centred.
		int size = Height / 2;
		Rectangle glyph = Text.Length > 0
			? new Rectangle(Height / 3, (Height - size) / 2, size, size)
			: new Rectangle((Width - size) / 2, (Height - size) / 2, size, size);
		DrawGlyph(g, glyph);

		if (Text.Length > 0) {
			RectangleF caption = new RectangleF(glyph.Right, 0, Width - glyph.Right - Height / 3, Height);
			Color top = Enabled ? Color.White : Theme.Silver;
			Color bottom = Enabled ? Theme.AccentBright : Theme.Muted;
			Skin.OutlinedText(g, Text, Theme.Title.FontFamily, FontStyle.Bold, Primary ? 28f : 16f,
				caption, top, bottom, Color.FromArgb(200, 20, 10, 0), Primary ? 3f : 2f);
		}
	}

	private void DrawArt(Graphics g, Bitmap bmp, Rectangle r) {
		Skin.DrawTinted(g, bmp, r, Enabled ? 1f : 0f, Enabled && (hover || active) ? 1.2f : 1f, 1f);
	}

	private void DrawGlyph(Graphics g, Rectangle r) {
		if (Glyph == Glyph.None) return;
		if (Glyph == Glyph.Play || Glyph == Glyph.Refresh || Glyph == Glyph.Notes) {
			Skin.Icon icon = Glyph == Glyph.Play ? Skin.Icon.Play
				: Glyph == Glyph.Refresh ? Skin.Icon.Refresh : Skin.Icon.Megaphone;
			DrawArt(g, Skin.GetIcon(icon, r.Width, r.Height), r);
			return;
		}
		string symbol = Glyph == Glyph.Home ? "⌂" : Glyph == Glyph.Gear ? "⚙"
			: Glyph == Glyph.Minimize ? "—" : "✕";
		Color color = !Enabled ? Theme.Muted : hover || active ? Color.White : Theme.Silver;
		TextRenderer.DrawText(g, symbol, Theme.Tab, ClientRectangle, color,
			TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
	}
}
