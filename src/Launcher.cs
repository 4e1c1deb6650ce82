/*
 * Declares the glyph and button-style enumerations and IBackdrop, which paints a backdrop for a
 * screen rectangle shifted by an offset.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Web.Script.Serialization;

internal enum Glyph
{
    None, Play, Refresh, Home, Notes, Gear, Minimize, Close
}

internal enum ButtonKind
{
    Primary, Outline, Window, WindowClose
}

internal interface IBackdrop
{
    void PaintBackdrop(Graphics g, Rectangle screenArea, Point offset);
}
