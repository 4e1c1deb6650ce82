/*
 * Runs a borderless launcher window that keeps a game folder up to date, shows server status and
 * patch notes, edits settings and starts the game. A backdrop bitmap is rebuilt by Compose from
 * the current intro slide, a fading next slide and a fixed overlay, and OnPaint copies it before
 * drawing the slide dots, server info, status text and progress bar on top. A 40 ms UI timer
 * drives the crossfade and the marquee. A background thread runs the self-update and the Updater,
 * and a thread-pool timer polls the server count. Both hand their results back through
 * BeginInvoke, so fields such as statusText, serverState, updating and ready are only changed on
 * the UI thread.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

internal class MainForm : Form, IBackdrop
{
    // --- Window chrome ---
    [DllImport("user32.dll")] static extern bool ReleaseCapture();
    [DllImport("user32.dll")] static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

    public const string WindowTitle = "CalroRia Launcher";

    /// <summary>
    /// The form size comes from the shared layout, so every hard-coded coordinate below assumes
    /// these dimensions.
    /// </summary>
    const int FormWidth = Ui.Width, FormHeight = Ui.Height;
    /// <summary>
    /// The status bar grown by 2 pixels top and bottom; SetStatus and the site timer invalidate
    /// this rectangle, and OnPaint redraws the server, status and progress pieces only when the
    /// clip touches it.
    /// </summary>
    static readonly Rectangle StatusBarArea = Rectangle.Inflate(Ui.StatusBar, 0, 2);

    // The intro slides crossfade every 8 seconds.
    const int SlideSeconds = 8;
    /// <summary>
    /// Crossfade length; Compose turns elapsed time over this into the new slide's opacity, for
    /// example 350 ms gives 0.5.
    /// </summary>
    const int FadeMs = 700;
    /// <summary>
    /// Play refuses to start another game once this many processes with the game's name are
    /// running.
    /// </summary>
    const int MaxGames = 2;

    readonly string baseDir;
    readonly LauncherConfig config;

    readonly Bitmap[] slides;        // every image of the intro
    Bitmap overlay;                  // topbar, gradients, logo, bars, frame
    /// <summary>
    /// Premultiplied ARGB at full form size, rebuilt by Compose and read by OnPaint and
    /// PaintBackdrop.
    /// </summary>
    readonly Bitmap backdrop = new Bitmap(FormWidth, FormHeight, PixelFormat.Format32bppPArgb); // what OnPaint draws underneath controls
    Bitmap trackArt, fillArt;
    /// <summary>
    /// Inner rectangle of the progress track that the fill art covers, computed once in
    /// BuildOverlay.
    /// </summary>
    Rectangle fillArea;

    string statusText = "";
    string percentText = "";
    string detailText = "";
    /// <summary>
    /// Percentage kept in the range 0 to 100 by SetStatus; DrawProgress turns it into a bar width.
    /// </summary>
    int progressValue;
    bool indeterminate;
    /// <summary>
    /// Start time of the current marquee run, reset when indeterminate flips, so the sweep restarts
    /// from the left edge.
    /// </summary>
    DateTime indeterminateSince = DateTime.Now;
    /// <summary>
    /// Set by Re-check and consumed by the next StartUpdate, so only that one run asks the Updater
    /// for a full check.
    /// </summary>
    bool fullCheck;

    // Server status, refreshed by a background timer.
    SiteInfo.ServerState serverState = SiteInfo.ServerState.Unknown;
    /// <summary>
    /// Minus one means no count is known; DrawServer then shows a dash while the server is online.
    /// </summary>
    int players = -1;
    readonly ToolTip tips = new ToolTip();
    System.Threading.Timer siteTimer;
    /// <summary>
    /// True while an update thread is running; it blocks a second Re-check and, together with a
    /// zero percent, selects the marquee.
    /// </summary>
    bool updating = false;
    /// <summary>
    /// Play does nothing until this is set, either by a finished update or by offline test mode.
    /// </summary>
    bool ready = false;
    bool testMode = false;
    string updateUrl;

    int slide = 0;
    /// <summary>
    /// Index of the slide fading in, or -1 when no fade is running.
    /// </summary>
    int nextSlide = -1;
    DateTime slideShownAt = DateTime.Now;
    DateTime fadeStartedAt;
    /// <summary>
    /// UI-thread timer, so its ticks can touch fields and call Compose without Invoke.
    /// </summary>
    readonly System.Windows.Forms.Timer animTimer = new System.Windows.Forms.Timer();

    // Buttons drawn with the skin's artwork.
    readonly SkinButton playButton = new SkinButton();
    readonly SkinButton recheckButton = new SkinButton();
    readonly SkinButton siteButton = new SkinButton();
    readonly SkinButton notesButton = new SkinButton();
    readonly SkinButton settingsButton = new SkinButton();

    readonly Panel notesDrawer, settingsDrawer;
    readonly PatchNotesView notes = new PatchNotesView();
    readonly Selector resolution = new Selector(), language = new Selector();
    readonly ToggleSwitch windowMode = new ToggleSwitch(), sound = new ToggleSwitch(), music = new ToggleSwitch(), dep = new ToggleSwitch(), reduceMemory = new ToggleSwitch();
    readonly Slider volume = new Slider();
    readonly TextBox loginUser = new TextBox();
    readonly Label saved = new Label();

    public MainForm(string baseDir, LauncherConfig config, bool offline, string openPanel)
    {
        // The base directory is where the game executable, Settings.ini and the restarted launcher
        // are resolved.
        this.baseDir = baseDir;
        this.config = config;

        // One default, applied once on this machine: memory reduction off and
        // a login name filled in before the game opens.
        ApplyClientDefaults();

        // Removing the border means the window has no caption, so dragging is handled in
        // OnMouseDown and closing or minimizing by the top buttons.
        Text = WindowTitle;
        FormBorderStyle = FormBorderStyle.None;
        ClientSize = new Size(FormWidth, FormHeight);
        StartPosition = FormStartPosition.CenterScreen;
        BackColor = Theme.Background;
        Font = Theme.Body;
        DoubleBuffered = true;
        // KeyPreview lets OnKeyDown see Escape even while a child control such as the login box
        // has focus.
        KeyPreview = true;
        // Icon extraction can fail, and the window then keeps the default icon.
        try { Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch { }

        // The slides must exist before Compose, and the overlay must be built before Compose draws
        // it on top.
        slides = LoadSlides();
        BuildOverlay();
        Compose();

        // Views are created before the drawers that host them.
        notesDrawer = BuildDrawer("PATCH NOTES", notes);
        // The settings host is handed to BuildDrawer first, so its bounds are set and
        // BuildSettings can lay out rows from panel.Width.
        Panel settingsHost = new Panel();
        settingsDrawer = BuildDrawer("CONFIGURAÇÕES", settingsHost);
        BuildSettings(settingsHost);
        BuildTopButtons();
        BuildActions();
        // The top buttons and actions are added after the drawers, so the drawers sit at a lower
        // z-order than those buttons.
        StartSiteInfo();

        // 40 ms gives about 25 ticks a second for the fade and for the marquee sweep.
        animTimer.Interval = 40;
        animTimer.Tick += delegate
        {
            AnimateSlides();
            // Only the track area is invalidated for the marquee, so the rest of the window is not
            // repainted every tick.
            if (indeterminate)
                Invalidate(Rectangle.Inflate(Ui.Track, 2, 2));
        };
        animTimer.Start();
        FormClosed += delegate { animTimer.Dispose(); };

        // Offline mode never starts an update, so the Shown handler below sets ready and enables
        // the buttons itself while updating stays false.
        testMode = offline;
        if (offline)
        {
            // Offline test mode: no update, the theme is shown with placeholder text.
            Shown += delegate
            {
                notes.SetMessage("Modo de teste.");
                // The optional panel name selects which drawer opens at start; any other value
                // opens none.
                if (openPanel == "config") ToggleDrawer(settingsDrawer);
                if (openPanel == "notas") ToggleDrawer(notesDrawer);
                SetStatus("Pronto para jogar!", 100, "");
                ready = true;
                playButton.Enabled = true;
                recheckButton.Enabled = true;
            };
        }
        else
        {
            // Starting the update on Shown rather than in the constructor means the window handle
            // exists before the worker thread calls BeginInvoke.
            Shown += delegate { StartUpdate(); };
        }
    }

    protected override CreateParams CreateParams
    {
        get
        {
            CreateParams p = base.CreateParams;
            p.ClassStyle |= 0x20000; // CS_DROPSHADOW
            p.Style |= 0x20000;      // WS_MINIMIZEBOX so taskbar minimize works
            return p;
        }
    }

    // ------------------------------------------------------------------ artwork

    static Bitmap[] LoadSlides()
    {
        // fundo1.jpg, fundo2.jpg, ... up to the first one that is missing.
        var list = new System.Collections.Generic.List<Bitmap>();
        // Numbering stops at the first gap, so with fundo1 and fundo3 only fundo1 is loaded. Each
        // slide is cropped to the form width and 518 pixels high around the layout's focus point.
        for (int i = 1; Skin.Has("fundo" + i + ".jpg"); i++)
            list.Add(Skin.Cover("fundo" + i + ".jpg", FormWidth, 518, Ui.BackgroundFocusX, Ui.BackgroundFocusY));
        return list.ToArray();
    }

    void BuildOverlay()
    {
        // Holds every static piece of chrome drawn over the slides; it is built once and reused by
        // every Compose.
        overlay = new Bitmap(FormWidth, FormHeight, PixelFormat.Format32bppPArgb);
        using (Graphics g = Graphics.FromImage(overlay))
        {
            Skin.Smooth(g);

            // Slim top bar for the close/minimize buttons.
            using (SolidBrush b = new SolidBrush(Color.FromArgb(255, 3, 8, 18)))
                g.FillRectangle(b, 0, 0, FormWidth, 42);
            Rectangle topFade = new Rectangle(0, 42, FormWidth, 10);
            // A 10-pixel shadow under the top bar, fading from partly opaque to clear downward.
            using (LinearGradientBrush b = new LinearGradientBrush(
                new Rectangle(0, 41, FormWidth, 12), Color.FromArgb(110, 3, 8, 18), Color.FromArgb(0, 3, 8, 18), 90f))
                g.FillRectangle(b, topFade);

            // Fade everything out before the bottom chrome, so the gradient stops
            // above the bottom strip instead of glowing over it.
            const int fadeTop = 300;
            Rectangle fade = new Rectangle(0, fadeTop, FormWidth, Ui.FrameBottom - fadeTop);
            // The gradient runs from fully clear at y 300 to 120 alpha at the frame bottom,
            // darkening the lower part of the art behind the status bar.
            using (LinearGradientBrush b = new LinearGradientBrush(fade,
                Color.FromArgb(0, 2, 8, 22), Color.FromArgb(120, 2, 8, 22), 90f))
                g.FillRectangle(b, fade);

            // Flat dark strip at the bottom.
            using (SolidBrush b = new SolidBrush(Color.FromArgb(225, 3, 8, 18)))
                g.FillRectangle(b, 0, Ui.FrameBottom, FormWidth, 7);

            if (Skin.Has("logo.png"))
                Skin.Draw(g, "logo.png", Ui.Logo);

            // Status bar: a three-part sprite whose middle is stretched, plus a
            // thin divider line.
            Bitmap barra = Skin.ThreeSlice("barra-status.png", Ui.StatusBar.Width, Ui.StatusBar.Height, 90, true);
            // A missing sprite returns null and is skipped, so the bar area then shows only the
            // art and gradients.
            if (barra != null) g.DrawImageUnscaled(barra, Ui.StatusBar.Location);
            // The divider is clear at both ends and 170 alpha in the middle, giving a line that
            // fades in and out over its 34 pixels.
            using (LinearGradientBrush b = new LinearGradientBrush(
                new Rectangle(Ui.DividerX, Ui.StatusBar.Y + 26, 1, 34),
                Color.FromArgb(0, Theme.AccentBright),
                Color.FromArgb(0, Theme.AccentBright), 90f))
            {
                b.InterpolationColors = new ColorBlend
                {
                    Colors = new[] { Color.FromArgb(0, Theme.AccentBright), Color.FromArgb(170, Theme.AccentBright), Color.FromArgb(0, Theme.AccentBright) },
                    Positions = new[] { 0f, 0.5f, 1f }
                };
                g.FillRectangle(b, Ui.DividerX, Ui.StatusBar.Y + 26, 1, 34);
            }

            // The track is baked into the overlay, while the fill is kept in fillArt and drawn per
            // paint, so progress changes never need a new overlay.
            trackArt = Skin.ThreeSlice("progresso-trilho.png", Ui.Track.Width, Ui.Track.Height, 70, true);
            if (trackArt != null) g.DrawImageUnscaled(trackArt, Ui.Track.Location);
            // The fill sits inside the track's border, scaled to the track height.
            float barScale = Ui.Track.Height / 60f;
            // The insets are pixel sizes of the track border in 60-pixel-high source art, scaled
            // to the real height. With a 60-pixel track the fill is inset 30 pixels left and right
            // and 11 top and bottom, so a 400 by 60 track gives a 340 by 38 fill.
            fillArea = new Rectangle(
                Ui.Track.X + (int)Math.Round(30 * barScale), Ui.Track.Y + (int)Math.Round(11 * barScale),
                Ui.Track.Width - 2 * (int)Math.Round(30 * barScale), Ui.Track.Height - 2 * (int)Math.Round(11 * barScale));
            // If this sprite is missing, fillArt is null and DrawProgress draws nothing.
            fillArt = Skin.ThreeSlice("progresso-cheio.png", fillArea.Width, fillArea.Height, 50, true);
            // The frame is drawn last in the overlay so its borders and corners sit above the
            // gradients and the status bar.
            DrawFrame(g);
        }
    }

    // Window frame: borders 5px thick and a corner piece in each corner.
    void DrawFrame(Graphics g)
    {
        const float scale = Ui.CornerSize / 400f;
        int topOverhang = (int)Math.Round(50 * scale);    // -> 15
        int sideOverhang = (int)Math.Round(11 * scale);   // ->  3

        Bitmap hBorder = Skin.Strip("borda-h.png", true, FormWidth - Ui.CornerSize, 5);
        // Both bars are drawn at fixed positions that match the form size; the horizontal ones are
        // centred by starting half a corner in.
        Bitmap vBorder = Skin.Strip("borda-v.png", false, 513, 5);
        if (hBorder != null) { g.DrawImageUnscaled(hBorder, Ui.CornerSize / 2, 38); g.DrawImageUnscaled(hBorder, Ui.CornerSize / 2, 551); }
        if (vBorder != null) { g.DrawImageUnscaled(vBorder, 1, Ui.FrameTop); g.DrawImageUnscaled(vBorder, 854, Ui.FrameTop); }

        // Corner pieces, 120x120, drawn in the four corners (mirrored for the
        // other corners).
        Bitmap corner = Skin.Get("canto-se.png", Ui.CornerSize, Ui.CornerSize);
        if (corner != null)
        {
            // The corners hang outside the frame lines by the overhangs, and the +1 makes the
            // right and bottom pieces end on the last frame pixel rather than one short.
            int xEsq = Ui.FrameLeft - sideOverhang, xDir = Ui.FrameRight + sideOverhang - Ui.CornerSize + 1;
            int yTop = Ui.FrameTop - topOverhang, yBot = Ui.FrameBottom + topOverhang - Ui.CornerSize + 1;
            // Clones let the source corner stay unflipped while three flipped copies are made;
            // they are disposed after drawing.
            using (Bitmap direita = (Bitmap)corner.Clone())
            using (Bitmap esquerda = (Bitmap)corner.Clone())
            using (Bitmap inferior = (Bitmap)corner.Clone())
            {
                direita.RotateFlip(RotateFlipType.RotateNoneFlipX);
                esquerda.RotateFlip(RotateFlipType.Rotate180FlipX);
                inferior.RotateFlip(RotateFlipType.Rotate180FlipNone);
                g.DrawImageUnscaled(corner, xEsq, yTop);
                g.DrawImageUnscaled(direita, xDir, yTop);
                g.DrawImageUnscaled(esquerda, xEsq, yBot);
                g.DrawImageUnscaled(inferior, xDir, yBot);
            }
        }
        if (Skin.Has("topo-centro.png")) Skin.Draw(g, "topo-centro.png", Ui.TopOrnament);
    }

    void Compose()
    {
        using (Graphics g = Graphics.FromImage(backdrop))
        {
            // SourceCopy makes the fill and the current slide replace the old backdrop pixels
            // outright, so nothing from the previous frame shows through.
            g.CompositingMode = CompositingMode.SourceCopy;
            using (SolidBrush b = new SolidBrush(Theme.Background))
                g.FillRectangle(b, 0, 0, FormWidth, FormHeight);
            if (slides.Length > 0) g.DrawImageUnscaled(slides[slide], 0, Ui.ArtTop);
            // Back to blending so the fading slide and the overlay mix over what is already there.
            g.CompositingMode = CompositingMode.SourceOver;

            if (slides.Length > 1 && nextSlide >= 0)
            {
                // Opacity is clamped at 1, so a tick that arrives after the fade ends still draws
                // the new slide fully rather than overshooting.
                float amount = (float)Math.Min(1.0, (DateTime.Now - fadeStartedAt).TotalMilliseconds / FadeMs);
                ColorMatrix m = new ColorMatrix();
                // Matrix33 scales the alpha channel, so the next slide is drawn at the given
                // opacity over the current one.
                m.Matrix33 = amount;
                using (ImageAttributes ia = new ImageAttributes())
                {
                    ia.SetColorMatrix(m);
                    g.DrawImage(slides[nextSlide], new Rectangle(0, Ui.ArtTop, FormWidth, 518),
                        0, 0, FormWidth, 518, GraphicsUnit.Pixel, ia);
                }
            }
            g.DrawImageUnscaled(overlay, 0, 0);
        }
    }

    /// <summary>
    /// Copies the given area of the backdrop 1:1 into g at offset, so a caller can show the exact
    /// pixels that lie under its bounds.
    /// </summary>
    public void PaintBackdrop(Graphics g, Rectangle area, Point offset)
    {
        g.DrawImage(backdrop, new Rectangle(offset.X, offset.Y, area.Width, area.Height),
            area, GraphicsUnit.Pixel);
    }

    // ------------------------------------------------------------------ controls

    SkinButton SquareButton(Glyph glyph, Rectangle bounds, string tip)
    {
        // Builds one square button with the shared artwork and no pressed image, attaches its
        // tooltip and adds it to the form.
        SkinButton button = new SkinButton();
        button.Art = "botao-quadrado";
        button.HasPressedArt = false;
        button.Glyph = glyph;
        button.Bounds = bounds;
        tips.SetToolTip(button, tip);
        Controls.Add(button);
        return button;
    }

    void BuildTopButtons()
    {
        SkinButton close = SquareButton(Glyph.Close, Ui.Close, "Fechar");
        close.Click += delegate { Close(); };
        SkinButton minimize = SquareButton(Glyph.Minimize, Ui.Minimize, "Minimizar");
        // Minimizing a borderless window from the taskbar also relies on the minimize style set in
        // CreateParams.
        minimize.Click += delegate { WindowState = FormWindowState.Minimized; };

        // These three are fields rather than locals because ToggleDrawer updates their Active
        // state.
        siteButton.Art = "botao-quadrado";
        siteButton.HasPressedArt = false;
        siteButton.Glyph = Glyph.Home;
        siteButton.Bounds = Ui.Site;
        notesButton.Art = "botao-quadrado";
        notesButton.HasPressedArt = false;
        notesButton.Glyph = Glyph.Notes;
        notesButton.Bounds = Ui.Notes;
        settingsButton.Art = "botao-quadrado";
        settingsButton.HasPressedArt = false;
        settingsButton.Glyph = Glyph.Gear;
        settingsButton.Bounds = Ui.Settings;
        tips.SetToolTip(siteButton, "Site do CalroRia");
        tips.SetToolTip(notesButton, "Patch notes");
        tips.SetToolTip(settingsButton, "Configurações");

        siteButton.Click += delegate { OpenSite(); };
        notesButton.Click += delegate { ToggleDrawer(notesDrawer); };
        settingsButton.Click += delegate { ToggleDrawer(settingsDrawer); };

        Controls.Add(siteButton);
        Controls.Add(notesButton);
        Controls.Add(settingsButton);
    }

    void BuildActions()
    {
        playButton.Art = "jogar";
        playButton.Primary = true;
        playButton.Glyph = Glyph.Play;
        playButton.Text = "JOGAR";
        playButton.Bounds = Ui.Play;
        // Play and Re-check start disabled and are enabled only when an update ends or test mode
        // is shown.
        playButton.Enabled = false;
        playButton.Click += delegate { Play(); };

        recheckButton.Art = "recheck";
        recheckButton.Glyph = Glyph.Refresh;
        recheckButton.Text = "Re-check";
        recheckButton.Bounds = Ui.Recheck;
        recheckButton.Enabled = false;
        recheckButton.Click += delegate
        {
            // In test mode Re-check only reports a message, since no update address is used.
            if (testMode) { SetStatus("Modo de teste: o Re-check não baixa nada.", 100, ""); return; }
            // The updating check keeps a second worker thread from starting while one is already
            // running.
            if (!updating) { fullCheck = true; StartUpdate(); }
        };
        tips.SetToolTip(recheckButton, "Confere todos os arquivos do jogo e baixa de novo o que estiver diferente");

        Controls.Add(playButton);
        Controls.Add(recheckButton);
    }

    // ------------------------------------------------------------------ drawers

    // Patch notes and settings open as panels over the actions area.
    Panel BuildDrawer(string title, Control content)
    {
        // Each drawer starts hidden at the shared drawer bounds; ToggleDrawer is the only thing
        // that shows it.
        Panel drawer = new Panel();
        drawer.Bounds = Ui.Drawer;
        drawer.BackColor = Theme.Panel;
        drawer.Visible = false;
        drawer.Paint += delegate(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            // Frame: an outer rule and a thin bright inner one.
            using (Pen border = new Pen(Theme.AccentDeep)) g.DrawRectangle(border, 0, 0, drawer.Width - 1, drawer.Height - 1);
            using (Pen inner = new Pen(Color.FromArgb(90, Theme.AccentBright))) g.DrawRectangle(inner, 3, 3, drawer.Width - 7, drawer.Height - 7);
            using (LinearGradientBrush line = new LinearGradientBrush(new Rectangle(0, 40, drawer.Width, 1),
                Theme.AccentBright, Color.FromArgb(0, Theme.AccentBright), 0f)) g.FillRectangle(line, 4, 40, drawer.Width - 8, 1);
            TextRenderer.DrawText(g, title, Theme.Tab, new Point(18, 13), Theme.AccentBright, TextFormatFlags.NoPadding);
        };

        ThemedButton close = new ThemedButton();
        close.Kind = ButtonKind.Window;
        close.Text = "✕";
        close.BackColor = Theme.Panel;
        // The close button sits 4 pixels from the drawer's top right and routes through
        // ToggleDrawer, so the top button's Active state stays in step.
        close.SetBounds(drawer.Width - 44, 4, 40, 34);
        close.Click += delegate { ToggleDrawer(drawer); };
        drawer.Controls.Add(close);

        // Content starts under the 40-pixel title rule and keeps an 18-pixel left margin.
        content.SetBounds(18, 52, drawer.Width - 30, drawer.Height - 62);
        content.BackColor = Theme.Panel;
        drawer.Controls.Add(content);

        Controls.Add(drawer);
        // BringToFront puts the drawer above the controls already on the form; buttons added later
        // by BuildTopButtons and BuildActions still end up above it.
        drawer.BringToFront();
        return drawer;
    }

    void ToggleDrawer(Panel drawer)
    {
        // The new state is read before both drawers are hidden. Clicking settings while notes are
        // open hides notes and shows settings; clicking settings again hides both.
        bool open = !drawer.Visible;
        notesDrawer.Visible = false;
        settingsDrawer.Visible = false;
        drawer.Visible = open;
        notesButton.Active = notesDrawer.Visible;
        settingsButton.Active = settingsDrawer.Visible;
        // Opening either drawer resets the note under Save to the default hint, clearing any
        // earlier saved or error message.
        if (open) ShowHint();
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        if (e.KeyCode == Keys.Escape && (notesDrawer.Visible || settingsDrawer.Visible))
        {
            // When Escape arrives, notes are closed if open, otherwise settings; ToggleDrawer on
            // an open drawer hides it.
            ToggleDrawer(notesDrawer.Visible ? notesDrawer : settingsDrawer);
            e.Handled = true;
        }
        base.OnKeyDown(e);
    }

    // --- Settings ---

    void BuildSettings(Panel panel)
    {
        // Rows are laid out top to bottom; labels take the left part of the panel and controls sit
        // in a 160-pixel column on the right.
        GameSettings s = GameSettings.Load();
        int w = panel.Width;
        int x = w - 160;
        int y = 0;

        AddSettingLabel(panel, "Resolução", y);
        resolution.Options = GameSettings.Resolutions;
        // The saved resolution is used directly as an index into GameSettings.Resolutions.
        resolution.SelectedIndex = s.Resolution;
        resolution.SetBounds(x, y, 160, 30);
        panel.Controls.Add(resolution);
        y += 31;

        AddToggle(panel, "Jogar em janela", windowMode, s.WindowMode, y); y += 30;
        AddToggle(panel, "Efeitos sonoros", sound, s.Sound, y); y += 30;
        AddToggle(panel, "Música", music, s.Music, y); y += 31;

        AddSettingLabel(panel, "Volume", y);
        // Volume runs on a 0 to 10 scale.
        volume.Minimum = 0; volume.Maximum = 10; volume.Value = s.Volume;
        volume.SetBounds(x, y, 160, 30);
        panel.Controls.Add(volume);
        y += 31;

        AddSettingLabel(panel, "Idioma", y);
        language.Options = GameSettings.LanguageNames;
        // A saved language code that is not in the list gives -1, and the selector then falls back
        // to the first language.
        int li = Array.IndexOf(GameSettings.LanguageCodes, s.Language);
        language.SelectedIndex = li >= 0 ? li : 0;
        language.SetBounds(x, y, 160, 30);
        panel.Controls.Add(language);
        y += 31;

        bool excluded = false;
        // If the DEP state cannot be read, the toggle starts off.
        try { excluded = Dep.IsExcluded(GamePath); } catch { }
        AddToggle(panel, "Main.exe fora do DEP do Windows", dep, excluded, y);
        // The handler is attached after AddToggle sets the initial value, so loading the panel
        // does not call ApplyDep. Each later change applies DEP at once, unlike the other
        // settings, which wait for Save.
        dep.CheckedChanged += delegate { ApplyDep(); };
        y += 30;

        // The toggle is on only when the ini holds exactly "1"; a missing key shows it off.
        AddToggle(panel, "Reduzir memória do jogo", reduceMemory,
            ClientIni.Get(ClientIniPath, "AntiLag", "ReduceMemory") == "1", y);
        y += 31;

        // Login-screen user, stored in Settings.ini; the field takes 10 characters.
        AddSettingLabel(panel, "Usuário no login do jogo", y);
        string currentUser = ClientIni.Get(ClientIniPath, "AutoLogin", "User");
        // An empty or missing user shows the default name in the box.
        loginUser.Text = string.IsNullOrEmpty(currentUser) ? ClientIni.DefaultUser : currentUser;
        loginUser.MaxLength = 10;
        loginUser.BorderStyle = BorderStyle.FixedSingle;
        loginUser.BackColor = Theme.PanelRaised;
        loginUser.ForeColor = Theme.Text;
        loginUser.Font = Theme.Body;
        loginUser.SetBounds(x, y + 3, 160, 24);
        panel.Controls.Add(loginUser);
        y += 36;

        // Save sits alone on its own row so the note has the panel's full width.
        ThemedButton save = new ThemedButton();
        save.Kind = ButtonKind.Outline;
        save.Text = "Salvar";
        save.BackColor = Theme.Panel;
        save.SetBounds(0, y, 110, 32);
        save.Click += delegate { SaveSettings(); };
        panel.Controls.Add(save);

        // The status label takes the rest of the row to the right of Save and is shared by save,
        // DEP and hint messages.
        saved.SetBounds(122, y, w - 122, 32);
        saved.TextAlign = ContentAlignment.MiddleLeft;
        saved.ForeColor = Theme.TagImproved;
        saved.BackColor = Theme.Panel;
        panel.Controls.Add(saved);
        ShowHint();
    }

    void ShowHint()
    {
        saved.ForeColor = Theme.Muted;
        saved.Text = "Valem na próxima vez que o jogo abrir.";
    }

    void AddToggle(Panel panel, string text, ToggleSwitch toggle, bool value, int y)
    {
        AddSettingLabel(panel, text, y);
        toggle.Checked = value;
        toggle.BackColor = Theme.Panel;
        // Toggles are right-aligned 46 pixels wide and lowered 3 pixels to centre them in the
        // 30-pixel row.
        toggle.SetBounds(panel.Width - 46, y + 3, 46, 24);
        panel.Controls.Add(toggle);
    }

    void AddSettingLabel(Panel panel, string text, int y)
    {
        Label label = new Label();
        label.Text = text;
        label.ForeColor = Theme.Text;
        label.BackColor = Theme.Panel;
        label.TextAlign = ContentAlignment.MiddleLeft;
        // The label leaves 170 pixels on the right for the 160-pixel control column plus a gap.
        label.SetBounds(0, y, panel.Width - 170, 30);
        panel.Controls.Add(label);
    }

    string GamePath { get { return Path.Combine(baseDir, config.GameExe); } }

    // Applied a single time per machine: memory reduction is turned off, and
    // the login user is pre-filled if it is empty.
    void ApplyClientDefaults()
    {
        try
        {
            // Without Settings.ini nothing is written and the marker is not set, so the defaults
            // are tried again on the next start.
            if (!File.Exists(ClientIniPath)) return;
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser
                .CreateSubKey(@"Software\CalroRia\Launcher"))
            {
                // The registry marker is set only after the ini writes, so a run that throws
                // before then is retried next time; once the marker exists this never runs again
                // for the user.
                if (key.GetValue("ClientDefaults16") != null) return;
                ClientIni.Set(ClientIniPath, "AntiLag", "ReduceMemory", "0");
                if (string.IsNullOrEmpty(ClientIni.Get(ClientIniPath, "AutoLogin", "User")))
                {
                    // The user name is written in double quotes, the same form SaveSettings
                    // writes.
                    ClientIni.Set(ClientIniPath, "AutoLogin", "User", "\"" + ClientIni.DefaultUser + "\"");
                    ClientIni.Set(ClientIniPath, "AutoLogin", "SaveData", "1");
                }
                key.SetValue("ClientDefaults16", 1, Microsoft.Win32.RegistryValueKind.DWord);
            }
        }
        catch { }
    }

    string ClientIniPath { get { return Path.Combine(baseDir, "Settings.ini"); } }

    void ApplyDep()
    {
        try
        {
            // The change is applied when the switch flips; on failure the switch keeps its new
            // position and only the message shows the error.
            Dep.SetExcluded(GamePath, dep.Checked);
            saved.ForeColor = Theme.TagImproved;
            saved.Text = dep.Checked ? "✓ Main.exe fora do DEP" : "✓ Main.exe de volta ao DEP";
        }
        catch (Exception ex)
        {
            saved.ForeColor = Theme.TagRemoved;
            saved.Text = "Erro no DEP: " + ex.Message;
        }
    }

    void SaveSettings()
    {
        // A new GameSettings is filled only from the controls, so every field it writes comes from
        // the current panel state.
        GameSettings s = new GameSettings();
        s.Resolution = resolution.SelectedIndex;
        s.WindowMode = windowMode.Checked;
        s.Sound = sound.Checked;
        s.Music = music.Checked;
        s.Volume = volume.Value;
        // The language index maps position by position onto LanguageCodes, matching how
        // BuildSettings chose it.
        s.Language = GameSettings.LanguageCodes[language.SelectedIndex];
        try
        {
            s.Save();
            // Settings.ini values are written only when the file already exists; otherwise only
            // GameSettings is saved and the success message still shows.
            if (File.Exists(ClientIniPath))
            {
                ClientIni.Set(ClientIniPath, "AntiLag", "ReduceMemory", reduceMemory.Checked ? "1" : "0");
                string user = loginUser.Text.Trim();
                // Quotes are stripped from the name before it is wrapped in quotes, so the stored
                // value is always one quoted string, an empty name giving "".
                ClientIni.Set(ClientIniPath, "AutoLogin", "User", "\"" + user.Replace("\"", "") + "\"");
                // SaveData is set for a non-empty user but never cleared when the user is emptied.
                if (user.Length > 0)
                    ClientIni.Set(ClientIniPath, "AutoLogin", "SaveData", "1");
            }
            saved.ForeColor = Theme.TagImproved;
            saved.Text = "✓ Configurações salvas";
        }
        catch (Exception ex)
        {
            saved.ForeColor = Theme.TagRemoved;
            saved.Text = "Erro ao salvar: " + ex.Message;
        }
    }

    // ------------------------------------------------------------------ slides

    void AnimateSlides()
    {
        // With fewer than two slides nothing animates, and while minimized the timer ticks do no
        // work.
        if (slides.Length < 2 || WindowState == FormWindowState.Minimized) return;
        if (nextSlide < 0)
        {
            // After 8 seconds of a slide, a fade to the next one starts, wrapping to 0 after the
            // last; the first frame of it is drawn on the following tick.
            if ((DateTime.Now - slideShownAt).TotalSeconds >= SlideSeconds)
                GoToSlide((slide + 1) % slides.Length);
            return;
        }
        // When the fade time has passed, the target becomes the current slide; the Compose below
        // then draws it alone at full opacity.
        if ((DateTime.Now - fadeStartedAt).TotalMilliseconds >= FadeMs)
        {
            slide = nextSlide;
            nextSlide = -1;
            slideShownAt = DateTime.Now;
        }
        Compose();
        // Invalidate(true) also repaints child controls, so anything drawn from the backdrop
        // follows the fade.
        Invalidate(true);
    }

    void GoToSlide(int index)
    {
        // Asking for the slide already shown is ignored. Asking for another slide during a fade
        // retargets it and restarts the fade from the still-current slide.
        if (index == slide || slides.Length == 0) return;
        nextSlide = index;
        fadeStartedAt = DateTime.Now;
    }

    Rectangle DotBounds(int i)
    {
        // Right-aligned near the top of the window.
        int right = 830, y = 56;
        // Dots are placed right to left 18 pixels apart. With 3 slides dot 0 is at x 776, dot 1 at
        // 794 and dot 2 at 812, each 10 pixels wide.
        int rightmost = right - (slides.Length - i) * 18;
        return new Rectangle(rightmost, y, 10, 10);
    }

    // ------------------------------------------------------------------ painting

    protected override void OnPaintBackground(PaintEventArgs e)
    {
        // Everything is drawn in OnPaint from the composed backdrop.
    }

    /// <summary>
    /// Only the clip rectangle of the backdrop is copied, so partial invalidations such as the
    /// marquee track stay cheap.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics g = e.Graphics;
        g.DrawImage(backdrop, e.ClipRectangle, e.ClipRectangle, GraphicsUnit.Pixel);
        Theme.Smooth(g);

        // Slide dots.
        for (int i = 0; i < slides.Length && slides.Length > 1; i++)
        {
            // During a fade the target dot is already shown as active.
            bool active = i == (nextSlide >= 0 ? nextSlide : slide);
            Rectangle r = DotBounds(i);
            using (SolidBrush b = new SolidBrush(active ? Theme.AccentBright : Color.FromArgb(150, 20, 30, 50)))
                g.FillEllipse(b, r);
            using (Pen p = new Pen(Theme.AccentBright)) g.DrawEllipse(p, r);
        }

        // The server, status and progress pieces are skipped when the invalidated area misses the
        // status bar, such as during a repaint of the top alone.
        if (e.ClipRectangle.IntersectsWith(StatusBarArea))
        {
            DrawServer(g);
            DrawStatus(g);
            DrawProgress(g);
        }
    }

    /// <summary>
    /// Draws the server dot, its label and the player line from serverState and players, which only
    /// the site timer's UI callback changes.
    /// </summary>
    void DrawServer(Graphics g)
    {
        Color dot, count;
        string label;
        if (serverState == SiteInfo.ServerState.Online)
        {
            dot = count = Theme.Online;
            label = "Servidor online";
        }
        else if (serverState == SiteInfo.ServerState.Offline)
        {
            dot = count = Theme.Ruby;
            label = "Servidor offline";
        }
        else
        {
            dot = count = Theme.Muted;
            label = "Verificando...";
        }

        // A status dot with a glow and a glint.
        Rectangle r = Ui.ServerDot;
        using (SolidBrush glow = new SolidBrush(Color.FromArgb(70, dot)))
            g.FillEllipse(glow, Rectangle.Inflate(r, 4, 4));
        using (SolidBrush b = new SolidBrush(dot)) g.FillEllipse(b, r);
        using (SolidBrush b = new SolidBrush(Color.FromArgb(110, Color.White)))
            g.FillEllipse(b, r.X + 2, r.Y + 1, 4, 3);

        // Text rows are centred on the dot's vertical middle.
        int mid = r.Y + r.Height / 2;
        TextRenderer.DrawText(g, label, Theme.Server, new Rectangle(Ui.ServerTextX, mid - 10, 122, 20), count, TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);

        string num, after;
        // The count is shown only when online with a known number; singular wording is used for
        // exactly one player.
        if (serverState == SiteInfo.ServerState.Online && players >= 0)
        {
            num = players.ToString();
            after = players == 1 ? "jogador agora" : "jogadores agora";
        }
        else if (serverState == SiteInfo.ServerState.Online)
        {
            num = "—";
            after = "jogadores agora";
        }
        else if (serverState == SiteInfo.ServerState.Offline)
        {
            num = "";
            after = "Em manutenção";
        }
        else
        {
            num = "";
            after = "";
        }
        if (serverState == SiteInfo.ServerState.Online)
        {
            Bitmap people = Skin.GetIcon(Skin.Icon.People, Ui.PeopleIcon.Width, Ui.PeopleIcon.Height);
            if (people != null) g.DrawImageUnscaled(people, Ui.PeopleIcon.Location);
        }

        int px = Ui.PlayersX;
        // Server text stops 14 pixels before the status text starts, so the two areas never
        // overlap.
        int limit = Ui.StatusText.X - 14;
        if (num.Length > 0)
        {
            TextRenderer.DrawText(g, num, Theme.Count, new Rectangle(px, mid - 11, limit - px, 22), Theme.AccentBright, TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
            // The following words start 6 pixels after the measured number, so a count of 1234
            // pushes them further right than a count of 5.
            px += TextRenderer.MeasureText(g, num, Theme.Count, Size.Empty, TextFormatFlags.NoPadding).Width + 6;
        }
        // If the number filled the whole space, the words are dropped rather than drawn with zero
        // width.
        if (px < limit)
            TextRenderer.DrawText(g, after, Theme.Status, new Rectangle(px, mid - 10, limit - px, 21), Theme.Text, TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
    }

    void DrawStatus(Graphics g)
    {
        Rectangle r = Ui.StatusText;
        // Detail and percent are joined with bullets: detail "a · b" and percent "37%" give "a  •
        // b  •  37%".
        string suffix = detailText.Replace(" · ", "  •  ");
        if (percentText.Length > 0) suffix = suffix.Length > 0 ? suffix + "  •  " + percentText : percentText;
        // The suffix's measured width plus 14 pixels is held back on the right, and the main text
        // is ellipsized into what remains, never below zero width.
        int suffixWidth = suffix.Length > 0 ? TextRenderer.MeasureText(g, suffix, Theme.Status, Size.Empty, TextFormatFlags.NoPadding).Width + 14 : 0;
        Rectangle main = new Rectangle(r.X, r.Y, Math.Max(0, r.Width - suffixWidth), r.Height);
        TextRenderer.DrawText(g, statusText, Theme.Status, main, Theme.Silver, TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
        if (suffix.Length > 0)
            TextRenderer.DrawText(g, suffix, Theme.Status, r, Theme.AccentBright, TextFormatFlags.Right | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
    }

    /// <summary>Fill strip over the track, clipped to the percentage.</summary>
    void DrawProgress(Graphics g)
    {
        // Missing fill art means no bar of either kind is drawn.
        if (fillArt == null) return;

        // Determinate: one solid bar that grows. The indeterminate marquee below
        // covers the stretches of an update that report no percentage.
        if (indeterminate)
        {
            // The marquee is a quarter of the fill width, swept left to right once every 1600 ms.
            int seg = fillArea.Width / 4;
            double phase = (DateTime.Now - indeterminateSince).TotalMilliseconds % 1600 / 1600.0;
            // x runs from -seg to the full width, so the block slides in from off the left and out
            // past the right. With a 400-pixel fill, seg is 100 and halfway through the cycle x is
            // 150.
            int x = (int)((fillArea.Width + seg) * phase) - seg;
            // Intersecting with the fill's own bounds trims the parts that are off either end, and
            // the same slice is cut from the fill art so it lines up.
            Rectangle slice = Rectangle.Intersect(new Rectangle(0, 0, fillArea.Width, fillArea.Height),
                new Rectangle(x, 0, seg, fillArea.Height));
            if (slice.Width > 0)
                g.DrawImage(fillArt, new Rectangle(fillArea.X + slice.X, fillArea.Y, slice.Width, slice.Height),
                    slice, GraphicsUnit.Pixel);
            return;
        }

        // The width is the clamped percent of the fill, rounded: 37 percent of 340 pixels gives
        // 126. The art is cropped, not stretched, so its ends keep their look.
        int width = (int)Math.Round(fillArea.Width * Math.Max(0, Math.Min(100, progressValue)) / 100.0);
        if (width <= 0) return;
        g.DrawImage(fillArt,
            new Rectangle(fillArea.X, fillArea.Y, width, fillArea.Height),
            new Rectangle(0, 0, width, fillArea.Height), GraphicsUnit.Pixel);
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
        base.OnMouseDown(e);
        if (e.Button == MouseButtons.Left)
        {
            // Dot hits use a rectangle 3 pixels larger on each side; a hit changes the slide and
            // returns before the message below is sent.
            for (int i = 0; i < slides.Length && slides.Length > 1; i++)
                if (Rectangle.Inflate(DotBounds(i), 3, 3).Contains(e.Location))
                {
                    GoToSlide(i);
                    return;
                }
            // Any other left press releases mouse capture and posts this message to the form's own
            // handle with these arguments.
            ReleaseCapture();
            SendMessage(Handle, 0xA1, (IntPtr)2, IntPtr.Zero);
        }
    }

    void SetStatus(string text, int percent, string detail)
    {
        // Percent is clamped first, so 150 is treated as 100 and -5 as 0.
        int p = Math.Max(0, Math.Min(100, percent));
        statusText = text ?? "";
        detailText = detail ?? "";
        // The percent label shows only strictly between 0 and 100; 0 and 100 show no number.
        percentText = (p > 0 && p < 100) ? p + "%" : "";
        progressValue = p;
        // The marquee runs only during an update that reports 0. The same call outside an update,
        // such as an error, shows an empty bar instead.
        bool marquee = updating && p <= 0;
        // The start time is reset only on a change, so repeated zero reports keep the sweep moving
        // smoothly.
        if (marquee != indeterminate)
        {
            indeterminate = marquee;
            indeterminateSince = DateTime.Now;
        }
        Invalidate(StatusBarArea);
    }

    // ------------------------------------------------------------------ update

    void StartUpdate()
    {
        // The state is switched on the UI thread before the worker starts, so Play and Re-check
        // cannot act on half-updated files.
        updating = true;
        ready = false;
        playButton.Enabled = false;
        recheckButton.Enabled = false;
        SetStatus("Conectando ao servidor...", 0, "");

        // The flag is copied into a local and cleared, so only this run is a full check and the
        // next automatic run is not.
        bool full = fullCheck;
        fullCheck = false;

        new Thread(delegate()
        {
            // The update address is resolved on the worker thread, and LoadTexts uses it to fetch
            // the notes before any file is checked.
            updateUrl = config.ResolveUpdateUrl();
            LoadTexts();
            Updater updater = new Updater(baseDir, updateUrl);
            updater.FullCheck = full;
            updater.Progress = delegate(string text, int percent, string detail)
            {
                // Progress arrives on the worker thread and is posted to the UI thread before
                // touching any state. BeginInvoke throws once the window is closed, and the report
                // is dropped.
                try { BeginInvoke(new MethodInvoker(delegate() { SetStatus(text, percent, detail); })); }
                catch { }
            };
            try
            {
                // Self-update first: if a new launcher came down, restart into it.
                string exe = Application.ExecutablePath;
                // When the launcher itself was replaced, the rest of the update is skipped; the
                // new process starts in the base directory and this window closes.
                if (updater.UpdateSelf(exe))
                {
                    BeginInvoke(new MethodInvoker(delegate()
                    {
                        SetStatus("Launcher atualizado! Reiniciando...", 100, "");
                        Process.Start(new ProcessStartInfo(exe) { WorkingDirectory = baseDir });
                        Close();
                    }));
                    return;
                }

                // Run blocks the worker until the update ends or throws; only a normal return
                // marks the launcher ready.
                updater.Run();
                BeginInvoke(new MethodInvoker(delegate()
                {
                    updating = false;
                    ready = true;
                    SetStatus("Pronto para jogar!", 100, "");
                    playButton.Enabled = true;
                    recheckButton.Enabled = true;
                }));
            }
            catch (Exception ex)
            {
                // Network failures get one fixed message; any other exception shows its own
                // message.
                string message = (ex is System.Net.WebException) ? "Não foi possível falar com o servidor." : ex.Message;
                // Once the window is closed, a BeginInvoke above throws into this catch and this
                // one throws too, so it is dropped.
                try
                {
                    BeginInvoke(new MethodInvoker(delegate()
                    {
                        updating = false;
                        // An error leaves ready false and Play disabled, but enables Re-check so
                        // the update can be retried.
                        SetStatus("Erro: " + message, 0, "");
                        recheckButton.Enabled = true;
                    }));
                }
                catch { }
            }
        }) { IsBackground = true }.Start();
    }

    void LoadTexts()
    {
        string notesText = null;
        // Any download failure leaves the text null, and the drawer then shows the could-not-load
        // message.
        try { notesText = Updater.DownloadText(updateUrl + "patchnotes.txt"); } catch { }

        // BeginInvoke throws once the window is closed, and the notes are dropped.
        try
        {
            BeginInvoke(new MethodInvoker(delegate()
            {
                if (notesText != null)
                    notes.SetNotes(PatchNotesParser.Parse(notesText));
                else
                    notes.SetMessage("Não foi possível carregar o patch notes.");
            }));
        }
        catch { }
    }

    /// <summary>
    /// Opens the configured site in the default browser.
    /// </summary>
    void OpenSite()
    {
        string url = config.SiteUrl;
        // Any address without an http or https scheme is replaced by a fixed address.
        if (!url.StartsWith("https://") && !url.StartsWith("http://")) url = "https://calroria.example/";
        try { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); }
        catch { SetStatus("Não consegui abrir o navegador: " + url, progressValue, detailText); }
    }

    void StartSiteInfo()
    {
        string siteUrl = config.SiteUrl;
        // A trailing slash is added when missing, so the API path is appended as a subpath of the
        // site address.
        string site = siteUrl.EndsWith("/") ? siteUrl : siteUrl + "/";
        // The callback runs on a thread-pool thread right away and then every 30 seconds. A failed
        // request or parse leaves the state Unknown with a count of -1, which DrawServer shows as
        // still checking.
        siteTimer = new System.Threading.Timer(delegate(object unused)
        {
            SiteInfo.ServerState state = SiteInfo.ServerState.Unknown;
            int count = -1;
            try { state = SiteInfo.ParseOnline(Updater.DownloadText(site + "api/online.php"), out count); }
            catch { }
            try
            {
                MethodInvoker change = delegate()
                {
                    serverState = state;
                    players = count;
                    Invalidate(StatusBarArea);
                };
                // The new values are applied on the UI thread; after the window closes,
                // BeginInvoke throws and that result is dropped.
                BeginInvoke(change);
            }
            catch { }
        }, null, 0, 30000);
        // Disposing on close stops further polls.
        FormClosed += delegate { siteTimer.Dispose(); };
    }

    void Play()
    {
        // The ready check guards against a click before any update finished, since the button may
        // be enabled from elsewhere.
        if (!ready) return;
        string exe = GamePath;
        if (!File.Exists(exe))
        {
            SetStatus("Não encontrei o " + config.GameExe + " nesta pasta.", 0, "");
            return;
        }
        string gameName = Path.GetFileNameWithoutExtension(config.GameExe);
        // Processes are counted by executable name without extension, so any process with that
        // name counts toward the limit.
        if (Process.GetProcessesByName(gameName).Length >= MaxGames)
        {
            SetStatus("Limite de " + MaxGames + " jogos abertos por computador.", 100, "");
            return;
        }
        Process.Start(new ProcessStartInfo(exe) { WorkingDirectory = baseDir });
        SetStatus("Jogo aberto. Bom jogo!", 100, "");
        // Disabling Play for a moment keeps a quick double click from starting two games.
        playButton.Enabled = false;

        // Re-enable after a few seconds so the player can launch again if needed.
        System.Windows.Forms.Timer again = new System.Windows.Forms.Timer();
        again.Interval = 3000;
        // The one-shot timer disposes itself on its first tick and re-enables Play only if no
        // update began in the meantime.
        again.Tick += delegate { again.Dispose(); playButton.Enabled = ready && !updating; };
        again.Start();
    }
}
