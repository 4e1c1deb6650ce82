/*
 * Owner-drawn WinForms controls that take their colours and fonts from Theme. ThemedControl turns
 * on double-buffered user painting, keeps hover and pressed flags from mouse events and
 * invalidates on each change, and each subclass reads those flags in OnPaint to pick colours.
 * ToggleSwitch, Slider, Selector and TabStrip hold their own value, change it on clicks or drags,
 * repaint, and raise a change event that a form can subscribe to.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

class ThemedControl : Control
{
    /// <summary>
    /// Both flags are cleared on mouse leave, so dragging out of the control ends the pressed look;
    /// Slider also reads pressed to follow drags.
    /// </summary>
    protected bool hover, pressed;

    public ThemedControl()
    {
        // UserPaint with AllPaintingInWmPaint and OptimizedDoubleBuffer makes OnPaint draw
        // everything into an off-screen buffer, and ResizeRedraw repaints the whole surface on
        // resize.
        SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
                 ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        BackColor = Theme.Panel;
        ForeColor = Theme.Text;
        Cursor = Cursors.Hand;
    }

    protected override void OnMouseEnter(EventArgs e) { hover = true; Invalidate(); base.OnMouseEnter(e); }
    protected override void OnMouseLeave(EventArgs e) { hover = false; pressed = false; Invalidate(); base.OnMouseLeave(e); }
    protected override void OnMouseDown(MouseEventArgs e) { pressed = true; Invalidate(); base.OnMouseDown(e); }
    protected override void OnMouseUp(MouseEventArgs e) { pressed = false; Invalidate(); base.OnMouseUp(e); }
    protected override void OnEnabledChanged(EventArgs e) { Cursor = Enabled ? Cursors.Hand : Cursors.Default; Invalidate(); base.OnEnabledChanged(e); }
}

class ThemedButton : ThemedControl
{
    /// <summary>
    /// Kind picks the look: Window and WindowClose are flat caption buttons, Primary is a gradient
    /// fill, and any other value draws an outline.
    /// </summary>
    public ButtonKind Kind = ButtonKind.Outline;

    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        Theme.Smooth(g);
        g.Clear(BackColor);
        var rect = ClientRectangle;

        // Caption buttons fill their whole rectangle only on hover, in red for WindowClose, and
        // switch to white text while hovered.
        if (Kind == ButtonKind.Window || Kind == ButtonKind.WindowClose)
        {
            if (hover)
            {
                var bg = Kind == ButtonKind.WindowClose ? Color.FromArgb(196, 43, 28) : Theme.PanelRaised;
                using (var brush = new SolidBrush(bg)) g.FillRectangle(brush, ClientRectangle);
            }
            TextRenderer.DrawText(g, Text, Font, rect, hover ? Color.White : Theme.Muted,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            return;
        }

        // Insetting by half a pixel and shrinking by 1.5 keeps the 1-pixel antialiased border
        // inside the client area.
        var r = new RectangleF(0.5f, 0.5f, Width - 1.5f, Height - 1.5f);
        using (var path = Theme.RoundRect(r, 6))
        {
            if (Kind == ButtonKind.Primary)
            {
                // The top colour is chosen in priority order: disabled, then pressed, then hover,
                // then the resting bright accent; the bottom stays AccentDeep unless disabled.
                var top = !Enabled ? Theme.Disabled : pressed ? Theme.Accent : hover ? Color.FromArgb(255, 214, 128) : Theme.AccentBright;
                var bottom = !Enabled ? Theme.Disabled : Theme.AccentDeep;
                // An angle of 90 degrees runs the gradient from top to bottom.
                using (var brush = new LinearGradientBrush(ClientRectangle, top, bottom, 90f))
                    g.FillPath(brush, path);
                using (var pen = new Pen(Enabled ? Color.FromArgb(150, 255, 228, 160) : Theme.Border))
                    g.DrawPath(pen, path);
            }
            else
            {
                // Outline buttons get a faint accent fill at alpha 40 only while hovered and
                // enabled.
                if (hover && Enabled)
                    using (var fill = new SolidBrush(Color.FromArgb(40, Theme.AccentBright)))
                        g.FillPath(fill, path);
                using (var pen = new Pen(Enabled ? (hover ? Theme.AccentBright : Theme.Accent) : Theme.Border))
                    g.DrawPath(pen, path);
            }
            var color = !Enabled ? Theme.Muted : Kind == ButtonKind.Primary ? Theme.OnAccent : Theme.Text;
            TextRenderer.DrawText(g, Text, Font, rect, color,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }
    }
}

class ToggleSwitch : ThemedControl
{
    private bool on;

    public event EventHandler CheckedChanged;

    public bool Checked
    {
        get { return on; }
        // The setter repaints and raises CheckedChanged on every assignment, even when the value
        // is unchanged, so handlers also run when a form sets the starting state.
        set { on = value; Invalidate(); if (CheckedChanged != null) CheckedChanged(this, EventArgs.Empty); }
    }

    /// <summary>
    /// Each click flips the state through the Checked setter, so clicks raise CheckedChanged too.
    /// </summary>
    protected override void OnClick(EventArgs e) { Checked = !Checked; base.OnClick(e); }

    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        Theme.Smooth(g);
        g.Clear(BackColor);
        var r = new RectangleF(0.5f, 0.5f, Width - 1.5f, Height - 1.5f);

        // A corner radius of half the height gives a pill shape.
        using (var path = Theme.RoundRect(r, r.Height / 2))
        {
            using (var fill = new SolidBrush(on ? Theme.Accent : Theme.PanelRaised)) g.FillPath(fill, path);
            using (var pen = new Pen(on ? Theme.AccentBright : (hover ? Theme.Muted : Theme.Border))) g.DrawPath(pen, path);
        }
        // The knob is 7 pixels smaller than the height: with Height 24, d is 17 and the knob sits
        // at x 3.5 when off or Width - 21 when on.
        float d = Height - 7;
        float x = on ? Width - d - 4 : 3.5f;
        using (var knob = new SolidBrush(on ? Color.White : Theme.Muted))
            g.FillEllipse(knob, x, 3.5f, d, d);
    }
}

class Slider : ThemedControl
{
    private const int Knob = 16;
    /// <summary>
    /// Defaults give a 0 to 10 range starting at 0; setting Minimum or Maximum does not re-clamp
    /// the current value, only the Value setter clamps.
    /// </summary>
    private int min = 0, max = 10, value = 0;

    public event EventHandler ValueChanged;

    public int Minimum { get { return min; } set { min = value; Invalidate(); } }
    public int Maximum { get { return max; } set { max = value; Invalidate(); } }

    public int Value
    {
        get { return value; }
        set
        {
            // Out-of-range input is clamped, and an unchanged result returns early, so
            // ValueChanged fires only on a real change.
            int v = Math.Max(min, Math.Min(max, value));
            if (v == this.value) return;
            this.value = v;
            Invalidate();
            if (ValueChanged != null) ValueChanged(this, EventArgs.Empty);
        }
    }

    private void SetFromMouse(int x)
    {
        // Maps the pointer onto the track between Knob/2 and Width - Knob/2: with Width 116, x 58
        // gives (58 - 8) / 100 = 0.5, which yields Value 5 for a 0 to 10 range. Pointers past
        // either end give ratios outside 0..1, which the Value setter clamps.
        float ratio = (x - Knob / 2f) / (Width - Knob);
        Value = (int)Math.Round(min + ratio * (max - min));
    }

    /// <summary>
    /// The base call runs first so pressed is already set; the value jumps to the click point, and
    /// OnMouseMove then follows only while the button is held.
    /// </summary>
    protected override void OnMouseDown(MouseEventArgs e) { base.OnMouseDown(e); SetFromMouse(e.X); }
    protected override void OnMouseMove(MouseEventArgs e) { base.OnMouseMove(e); if (pressed) SetFromMouse(e.X); }

    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        Theme.Smooth(g);
        g.Clear(BackColor);
        float y = Height / 2f;
        float startX = Knob / 2f, endX = Width - Knob / 2f;
        // The guard avoids dividing by zero when Maximum is not above Minimum, leaving the knob at
        // the start.
        float ratio = max > min ? (value - min) / (float)(max - min) : 0;
        float knobX = startX + ratio * (endX - startX);

        using (var track = new Pen(Theme.PanelRaised, 4) { StartCap = LineCap.Round, EndCap = LineCap.Round })
            g.DrawLine(track, startX, y, endX, y);
        // The accent fill is drawn only once the knob has moved off the start, so no zero-length
        // round-capped line is drawn.
        if (knobX > startX)
            using (var fill = new Pen(Theme.Accent, 4) { StartCap = LineCap.Round, EndCap = LineCap.Round })
                g.DrawLine(fill, startX, y, knobX, y);

        using (var knob = new SolidBrush(hover || pressed ? Color.White : Theme.Silver))
            g.FillEllipse(knob, knobX - Knob / 2f, y - Knob / 2f, Knob, Knob);
        using (var ring = new Pen(Theme.AccentBright, 2))
            g.DrawEllipse(ring, knobX - Knob / 2f + 1, y - Knob / 2f + 1, Knob - 2, Knob - 2);
    }
}

class Selector : ThemedControl
{
    private int index;
    public string[] Options = new string[0];

    public event EventHandler SelectedIndexChanged;

    public int SelectedIndex
    {
        get { return index; }
        set
        {
            if (Options.Length == 0) return;
            // Wraps in both directions: with 3 options, -1 becomes (-1 % 3 + 3) % 3 = 2 and 3
            // becomes 0. With no options the assignment is ignored and index keeps its old value.
            index = (value % Options.Length + Options.Length) % Options.Length;
            Invalidate();
            if (SelectedIndexChanged != null) SelectedIndexChanged(this, EventArgs.Empty);
        }
    }

    protected override void OnMouseClick(MouseEventArgs e)
    {
        base.OnMouseClick(e);
        // A click on the left half steps back and one on the right half steps forward, wrapping at
        // both ends.
        SelectedIndex = SelectedIndex + (e.X < Width / 2 ? -1 : 1);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        Theme.Smooth(g);
        g.Clear(BackColor);
        var r = new RectangleF(0.5f, 0.5f, Width - 1.5f, Height - 1.5f);
        using (var path = Theme.RoundRect(r, 5))
        {
            using (var fill = new SolidBrush(Theme.PanelRaised)) g.FillPath(fill, path);
            using (var pen = new Pen(hover ? Theme.Accent : Theme.Border)) g.DrawPath(pen, path);
        }
        var rect = ClientRectangle;
        // The live pointer position decides which chevron looks active; OnMouseMove invalidates on
        // every move so this stays current.
        var pos = PointToClient(Control.MousePosition);
        DrawChevron(g, 15, -1, hover && pos.X < Width / 2);
        DrawChevron(g, Width - 15, 1, hover && pos.X >= Width / 2);
        string text = Options.Length > 0 ? Options[index] : "";
        TextRenderer.DrawText(g, text, Theme.Body, rect, Theme.Text,
            TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
    }

    protected override void OnMouseMove(MouseEventArgs e) { base.OnMouseMove(e); Invalidate(); }

    private void DrawChevron(Graphics g, float cx, int direction, bool active)
    {
        // direction flips the horizontal offset, so -1 draws a left-pointing chevron and 1 a
        // right-pointing one, each 12 pixels tall around the vertical centre.
        float cy = Height / 2f, half = 4 * direction, height = 6;
        using (var pen = new Pen(active ? Color.White : Theme.AccentBright, 2.2f))
        {
            pen.StartCap = LineCap.Round; pen.EndCap = LineCap.Round; pen.LineJoin = LineJoin.Round;
            g.DrawLines(pen, new[] {
                new PointF(cx - half, cy - height),
                new PointF(cx + half, cy),
                new PointF(cx - half, cy + height) });
        }
    }
}

class TabStrip : ThemedControl
{
    public string[] Tabs = new string[0];
    private int selected;
    private int hoverIndex = -1;

    public event EventHandler SelectedIndexChanged;

    public int SelectedIndex
    {
        get { return selected; }
        set { selected = value; Invalidate(); if (SelectedIndexChanged != null) SelectedIndexChanged(this, EventArgs.Empty); }
    }

    /// <summary>
    /// Tabs are laid out left to right by measured text width with a 22-pixel gap after each, so
    /// tab i starts at the sum of the earlier widths plus 22 per earlier tab and spans the full
    /// height.
    /// </summary>
    private Rectangle TabBounds(Graphics g, int i)
    {
        int x = 0;
        for (int j = 0; j < i; j++)
            x += TextRenderer.MeasureText(g, Tabs[j], Theme.Tab).Width + 22;
        int width = TextRenderer.MeasureText(g, Tabs[i], Theme.Tab).Width;
        return new Rectangle(x, 0, width, Height);
    }

    /// <summary>
    /// Returns the first tab whose bounds contain the point, or -1 for gaps and empty space; a
    /// temporary Graphics is created because measuring happens outside painting.
    /// </summary>
    private int HitTest(Point p)
    {
        using (var g = CreateGraphics())
            for (int i = 0; i < Tabs.Length; i++)
                if (TabBounds(g, i).Contains(p)) return i;
        return -1;
    }

    /// <summary>
    /// Repaints only when the hovered tab changes, not on every mouse move.
    /// </summary>
    protected override void OnMouseMove(MouseEventArgs e) { base.OnMouseMove(e); int h = HitTest(e.Location); if (h != hoverIndex) { hoverIndex = h; Invalidate(); } }
    protected override void OnMouseLeave(EventArgs e) { hoverIndex = -1; base.OnMouseLeave(e); }
    protected override void OnMouseClick(MouseEventArgs e) { base.OnMouseClick(e); int h = HitTest(e.Location); if (h >= 0) SelectedIndex = h; }

    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        Theme.Smooth(g);
        g.Clear(BackColor);
        for (int i = 0; i < Tabs.Length; i++)
        {
            var rect = TabBounds(g, i);
            Color color = i == selected ? Theme.Silver : i == hoverIndex ? Theme.Text : Theme.Muted;
            // Text is centred in the area above the bottom 4 pixels, leaving room for the 3-pixel
            // underline under the selected tab.
            TextRenderer.DrawText(g, Tabs[i], Theme.Tab, new Rectangle(rect.X, 0, rect.Width, Height - 4), color,
                TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
            if (i == selected)
                using (var brush = new SolidBrush(Theme.AccentBright))
                    g.FillRectangle(brush, rect.X, Height - 3, rect.Width, 3);
        }
    }
}
