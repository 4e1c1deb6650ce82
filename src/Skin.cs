/*
 * Loads images embedded as "skin." resources, copies them to premultiplied 32-bit bitmaps, and
 * builds resized, cover-cropped, three-slice, strip and icon variants for painting. Two static
 * dictionaries cache the results: native by file name, and scaled by a key that encodes the
 * operation and size. Missing resources are cached as null, so a failed lookup is not repeated.
 * Returned bitmaps stay in the cache and are shared between callers, except for Cover and Resize,
 * which build a new bitmap on every call. It also holds drawing helpers for tinted images,
 * outlined gradient text and high-quality Graphics settings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

internal static class Skin {
	private static readonly Dictionary<string, Bitmap> native = new Dictionary<string, Bitmap>();
	private static readonly Dictionary<string, Bitmap> scaled = new Dictionary<string, Bitmap>();

	public static Bitmap Native(string file) {
		Bitmap cached;
		if (native.TryGetValue(file, out cached)) return cached;

		Bitmap bmp = null;
		// A null stream, meaning no such resource, leaves bmp null, and that null is cached too.
		Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("skin." + file);
		if (s != null) {
			using (s)
			using (Image img = Image.FromStream(s)) {
				bmp = new Bitmap(img.Width, img.Height, PixelFormat.Format32bppPArgb);
				using (Graphics g = Graphics.FromImage(bmp)) {
					// SourceCopy writes each pixel, alpha included, without blending it onto the
					// empty target.
					g.CompositingMode = CompositingMode.SourceCopy;
					g.DrawImage(img, 0, 0, img.Width, img.Height);
				}
			}
		}
		native[file] = bmp;
		return bmp;
	}

	public static bool Has(string file) {
		return Native(file) != null;
	}

	public static Bitmap Get(string file, int w, int h) {
		// The size is part of the key, so each requested size is a separate cached bitmap.
		string key = file + "@" + w + "x" + h;
		Bitmap cached;
		if (scaled.TryGetValue(key, out cached)) return cached;

		Bitmap src = Native(file);
		cached = src == null ? null : Resize(src, new Rectangle(0, 0, src.Width, src.Height), w, h);
		scaled[key] = cached;
		return cached;
	}

	public static Bitmap Resize(Bitmap src, Rectangle part, int w, int h) {
		// Sizes below 1 become 1 because a Bitmap needs positive dimensions.
		Bitmap bmp = new Bitmap(Math.Max(1, w), Math.Max(1, h), PixelFormat.Format32bppPArgb);
		using (Graphics g = Graphics.FromImage(bmp))
		using (ImageAttributes attrs = new ImageAttributes()) {
			g.InterpolationMode = InterpolationMode.HighQualityBicubic;
			g.PixelOffsetMode = PixelOffsetMode.HighQuality;
			g.CompositingQuality = CompositingQuality.HighQuality;
			// Mirroring past the source edges keeps bicubic sampling at the borders from blending
			// in transparent pixels.
			attrs.SetWrapMode(WrapMode.TileFlipXY);
			g.DrawImage(src, new Rectangle(0, 0, bmp.Width, bmp.Height),
				part.X, part.Y, part.Width, part.Height, GraphicsUnit.Pixel, attrs);
		}
		return bmp;
	}

	public static void Draw(Graphics g, string file, Rectangle r) {
		Bitmap bmp = Get(file, r.Width, r.Height);
		if (bmp != null) g.DrawImage(bmp, r.X, r.Y, r.Width, r.Height);
	}

	/// <summary>
	/// Scales the image to fill w by h and crops the overflow, with focus values from 0 to 1
	/// placing the crop. For a 1000x500 source and an 860x560 target, scale is max(0.86, 1.12) =
	/// 1.12, so the crop is 768x500 and x = round(232*0.5) = 116.
	/// </summary>
	public static Bitmap Cover(string file, int w, int h, float focusX, float focusY) {
		Bitmap src = Native(file);
		if (src == null) return null;

		float scale = Math.Max(w / (float)src.Width, h / (float)src.Height);
		int cropW = (int)Math.Round(w / scale);
		int cropH = (int)Math.Round(h / scale);
		int x = (int)Math.Round((src.Width - cropW) * focusX);
		int y = (int)Math.Round((src.Height - cropH) * focusY);
		return Resize(src, new Rectangle(x, y, cropW, cropH), w, h);
	}

	/// <summary>
	/// Keeps capSrc source columns at each end, scaled by the height ratio, and fills the middle
	/// between them. Without stretchMiddle, a centred slice is taken at the same scale if it fits,
	/// otherwise the whole interior is stretched. For a 300x60 source, h 30 and capSrc 40, scale is
	/// 0.5 and cap is 20. With w 100 the middle is 60 px from a 120 px slice at x = 40+50 = 90, and
	/// with w 200 the 320 px needed exceeds the 220 px interior, so it is stretched.
	/// </summary>
	public static Bitmap ThreeSlice(string file, int w, int h, int capSrc, bool stretchMiddle) {
		string key = file + "@3s" + w + "x" + h + "c" + capSrc + (stretchMiddle ? "s" : "");
		Bitmap cached;
		if (scaled.TryGetValue(key, out cached)) return cached;

		Bitmap src = Native(file);
		if (src == null) {
			scaled[key] = null;
			return null;
		}

		float scale = h / (float)src.Height;
		int cap = (int)Math.Round(capSrc * scale);
		int middleWidth = w - 2 * cap;

		cached = new Bitmap(w, h, PixelFormat.Format32bppPArgb);
		using (Graphics g = Graphics.FromImage(cached)) {
			using (Bitmap left = Resize(src, new Rectangle(0, 0, capSrc, src.Height), cap, h)) {
				g.DrawImageUnscaled(left, 0, 0);
			}
			using (Bitmap right = Resize(src, new Rectangle(src.Width - capSrc, 0, capSrc, src.Height), cap, h)) {
				g.DrawImageUnscaled(right, w - cap, 0);
			}

			int naturalWidth = (int)Math.Round(middleWidth / scale);
			int innerWidth = src.Width - 2 * capSrc;
			Rectangle middle = (!stretchMiddle && naturalWidth <= innerWidth)
				? new Rectangle(capSrc + (innerWidth - naturalWidth) / 2, 0, naturalWidth, src.Height)
				: new Rectangle(capSrc, 0, innerWidth, src.Height);
			using (Bitmap mid = Resize(src, middle, middleWidth, h)) {
				g.DrawImageUnscaled(mid, cap, 0);
			}
		}
		scaled[key] = cached;
		return cached;
	}

	/// <summary>
	/// Samples a band one tenth of the image wide, starting three quarters across (horizontal) or
	/// down (vertical). It stretches that band to length by thickness, or to thickness by length.
	/// </summary>
	public static Bitmap Strip(string file, bool horizontal, int length, int thickness) {
		string key = file + "@strip" + (horizontal ? "h" : "v") + length + "x" + thickness;
		Bitmap cached;
		if (scaled.TryGetValue(key, out cached)) return cached;

		Bitmap src = Native(file);
		if (src == null) {
			scaled[key] = null;
			return null;
		}

		Rectangle region = horizontal
			? new Rectangle(src.Width * 3 / 4, 0, src.Width / 10, src.Height)
			: new Rectangle(0, src.Height * 3 / 4, src.Width, src.Height / 10);
		cached = horizontal ? Resize(src, region, length, thickness) : Resize(src, region, thickness, length);
		scaled[key] = cached;
		return cached;
	}

	public enum Icon { Megaphone, People, Refresh, Play }
	private static Rectangle[] iconBoxes;

	/// <summary>
	/// Icons come from "icones.png" as groups found left to right, and the enum value indexes into
	/// them. Each icon is scaled to fit inside w by h, keeping its aspect ratio, and is centred.
	/// </summary>
	public static Bitmap GetIcon(Icon icon, int w, int h) {
		Bitmap src = Native("icones.png");
		if (src == null) return null;

		// The groups are found once, from the first sheet loaded, and reused afterwards.
		if (iconBoxes == null) iconBoxes = FindGroups(src);
		int index = (int)icon;
		if (index >= iconBoxes.Length) return null;

		string key = "icon" + index + "@" + w + "x" + h;
		Bitmap cached;
		if (scaled.TryGetValue(key, out cached)) return cached;

		Rectangle box = iconBoxes[index];
		float f = Math.Min(w / (float)box.Width, h / (float)box.Height);
		int iw = Math.Max(1, (int)Math.Round(box.Width * f));
		int ih = Math.Max(1, (int)Math.Round(box.Height * f));

		cached = new Bitmap(w, h, PixelFormat.Format32bppPArgb);
		using (Graphics g = Graphics.FromImage(cached))
		using (Bitmap part = Resize(src, box, iw, ih)) {
			g.DrawImageUnscaled(part, (w - iw) / 2, (h - ih) / 2);
		}
		scaled[key] = cached;
		return cached;
	}

	/// <summary>
	/// A column counts as filled when any pixel has alpha above 40. A group closes after more than
	/// 8 empty columns, and its box spans its filled columns and the vertical extent of its opaque
	/// pixels. If columns 10 to 29 are filled, gap reaches 9 at x = 38, so end = 38-9+1 = 30 and
	/// the width is 20.
	/// </summary>
	private static Rectangle[] FindGroups(Bitmap src) {
		BitmapData data = src.LockBits(new Rectangle(0, 0, src.Width, src.Height),
			ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
		byte[] px = new byte[data.Stride * src.Height];
		Marshal.Copy(data.Scan0, px, 0, px.Length);
		int stride = data.Stride;
		src.UnlockBits(data);

		Func<int, int, bool> opaque = delegate(int x, int y) {
			return px[y * stride + x * 4 + 3] > 40;
		};

		List<Rectangle> groups = new List<Rectangle>();
		int start = -1;
		int gap = 0;
		// x runs one past the last column so that extra pass closes a group touching the right
		// edge.
		for (int x = 0; x <= src.Width; x++) {
			bool filled = false;
			if (x < src.Width) {
				for (int y = 0; y < src.Height && !filled; y++) filled = opaque(x, y);
			}
			if (filled) {
				if (start < 0) start = x;
				gap = 0;
			} else if (start >= 0 && (++gap > 8 || x >= src.Width)) {
				int end = x - gap + 1;
				int top = src.Height, bottom = 0;
				for (int gx = start; gx < end; gx++)
					for (int y = 0; y < src.Height; y++) if (opaque(gx, y)) {
						if (y < top) top = y;
						if (y > bottom) bottom = y;
					}
				groups.Add(new Rectangle(start, top, end - start, bottom - top + 1));
				start = -1;
				gap = 0;
			}
		}
		return groups.ToArray();
	}

	/// <summary>
	/// The colour matrix blends each pixel between its luminance grey (weights 0.30, 0.59, 0.11)
	/// and its own colour by keepColor, then scales by brightness and multiplies alpha. keepColor 1
	/// keeps the colour, 0 gives grey, and brightness 0.5 halves every channel.
	/// </summary>
	public static void DrawTinted(Graphics g, Bitmap bmp, Rectangle r, float keepColor, float brightness, float alpha) {
		if (bmp == null) return;

		float k = keepColor;
		float l = brightness;
		float lr = 0.30f * (1f - k), lg = 0.59f * (1f - k), lb = 0.11f * (1f - k);
		ColorMatrix m = new ColorMatrix(new float[][] {
			new float[] { (lr + k) * l, lr * l, lr * l, 0, 0 },
			new float[] { lg * l, (lg + k) * l, lg * l, 0, 0 },
			new float[] { lb * l, lb * l, (lb + k) * l, 0, 0 },
			new float[] { 0, 0, 0, alpha, 0 },
			new float[] { 0, 0, 0, 0, 1 }
		});
		using (ImageAttributes attrs = new ImageAttributes()) {
			attrs.SetColorMatrix(m);
			g.DrawImage(bmp, r, 0, 0, bmp.Width, bmp.Height, GraphicsUnit.Pixel, attrs);
		}
	}

	/// <summary>
	/// Builds a text path centred in r, fills it 1.5 px lower in translucent black as a shadow,
	/// then moves it back. It then strokes the outline and fills a vertical gradient last, so the
	/// fill covers the inner half of the stroke.
	/// </summary>
	public static void OutlinedText(Graphics g, string text, FontFamily family, FontStyle style,
		float pixelSize, RectangleF r, Color top, Color bottom, Color outline, float outlineWidth) {
		using (GraphicsPath path = new GraphicsPath())
		using (StringFormat fmt = new StringFormat(StringFormat.GenericTypographic)) {
			fmt.Alignment = StringAlignment.Center;
			fmt.LineAlignment = StringAlignment.Center;
			path.AddString(text, family, (int)style, pixelSize, r, fmt);

			SmoothingMode oldMode = g.SmoothingMode;
			g.SmoothingMode = SmoothingMode.AntiAlias;

			using (Matrix shift = new Matrix()) {
				shift.Translate(0f, 1.5f);
				path.Transform(shift);
			}
			using (SolidBrush shade = new SolidBrush(Color.FromArgb(140, 0, 0, 0))) {
				g.FillPath(shade, path);
			}
			using (Matrix back = new Matrix()) {
				back.Translate(0f, -1.5f);
				path.Transform(back);
			}

			using (Pen pen = new Pen(outline, outlineWidth) { LineJoin = LineJoin.Round })
				g.DrawPath(pen, path);
			RectangleF b = path.GetBounds();
			// The bounds are padded and the width is kept at least 1, since a gradient brush
			// cannot use a zero-size rectangle, as with empty text.
			using (LinearGradientBrush fill = new LinearGradientBrush(
				new RectangleF(b.X, b.Y - 1, Math.Max(1, b.Width), b.Height + 2),
				top, bottom, 90f)) {
				g.FillPath(fill, path);
			}

			// The caller's smoothing mode is restored, and the other Graphics settings are left
			// unchanged.
			g.SmoothingMode = oldMode;
		}
	}

	public static void Smooth(Graphics g) {
		g.SmoothingMode = SmoothingMode.AntiAlias;
		g.PixelOffsetMode = PixelOffsetMode.HighQuality;
		g.InterpolationMode = InterpolationMode.HighQualityBicubic;
		g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
	}
}
