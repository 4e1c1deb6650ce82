/*
 * Paints a control's background by asking its parent for the backdrop behind the control's bounds,
 * or clears it to Theme.Background if the parent gives none.
 */
using System.Drawing;
using System.Windows.Forms;

internal static class Backdrop {
	public static void Paint(Control c, Graphics g) {
		IBackdrop source = c.Parent as IBackdrop;
		if (source != null) {
			source.PaintBackdrop(g, c.Bounds, Point.Empty);
			return;
		}
		g.Clear(Theme.Background);
	}
}
