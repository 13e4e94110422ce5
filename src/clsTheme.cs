/*
 * Holds the application's colour theme as process-wide static state and paints WinForms forms,
 * context menus and their controls with it. A requested theme is first resolved, with System
 * following the OS high-contrast setting and then the per-user app light/dark registry flag, into
 * a Palette built by one builder per theme. Initialize stores the result silently, while SetTheme
 * also raises Changed so listeners can repaint. Apply sets the title bar mode through the desktop
 * window manager, then walks the control tree recursively and picks colours by control type,
 * handing grids and tool strip items to helpers. Apply and the helpers read Pal when they run, so
 * the theme must be set before they are called.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;

namespace WinDu
{
    public static class clsTheme
    {
        /// <summary>
        /// Named colours for one theme plus the dark flag. Every builder below assigns all 25
        /// fields, and a field added later but left out of a builder would stay Color.Empty for
        /// that theme.
        /// </summary>
        public sealed class Palette
        {
            /// <summary>
            /// Drives the branches that differ between light and dark: flat dark buttons,
            /// single-line text box borders, and the value sent to the window manager for the title
            /// bar.
            /// </summary>
            public bool IsDark;

            /// <summary>
            /// Background for the form itself, for layout panels, split container panels and any
            /// control that has no case of its own in ApplyControl.
            /// </summary>
            public Color FormBack;
            public Color Surface;

            /// <summary>
            /// CardBack is the background for grid cells, the grid's empty area and the sunburst
            /// chart.
            /// </summary>
            public Color SurfaceAlt;
            public Color CardBack;

            /// <summary>
            /// Primary text colour, used as the foreground almost everywhere, including tool strip
            /// items and labels that do not opt out.
            /// </summary>
            public Color TextPrimary;

            /// <summary>
            /// Border gives the grid lines, the dark button outline and the split container's own
            /// background, which shows through as the splitter bar.
            /// </summary>
            public Color TextSecondary;
            public Color Border;

            /// <summary>
            /// Shared by tool strips, status strips, context menus, drop-downs and menu items.
            /// </summary>
            public Color ToolStripBack;

            public Color StatusBackRecording;
            public Color StatusForeRecording;

            public Color StatusBackStopped;
            public Color StatusForeStopped;

            /// <summary>
            /// Used here for link and active-link colours on LinkLabel controls.
            /// </summary>
            public Color Accent;

            /// <summary>
            /// Text boxes take InputBack and InputFore. A ToolStripTextBox also gets them, because
            /// its hosted TextBox goes through ApplyControl.
            /// </summary>
            public Color InputBack;

            public Color InputFore;

            /// <summary>
            /// Background for buttons only in dark palettes. In light palettes, buttons use the
            /// visual-style background instead.
            /// </summary>
            public Color ButtonRest;

            /// <summary>
            /// The header pair is also copied into the header selection colours, so a selected
            /// column header looks the same as an unselected one.
            /// </summary>
            public Color GridHeaderBack;
            public Color GridHeaderFore;
            public Color GridSelectionBack;
            public Color GridSelectionFore;
            /// <summary>
            /// BreadcrumbBack is used for ctlBreadcrumb and for a panel named pnlBreadcrumb.
            /// BreadcrumbAccent is used for a panel named pnlBcBorder.
            /// </summary>
            public Color BreadcrumbBack;
            public Color BreadcrumbAccent;
            public Color LinkAbove;
            public Color ErrorRowFore;
        }

        /// <summary>
        /// Current keeps the choice as requested, so it can still be System. Pal holds the palette
        /// it resolved to. Until Initialize or SetTheme runs, Pal is the light palette and Current
        /// is System.
        /// </summary>
        public static AppTheme Current { get; private set; } = AppTheme.System;
        public static Palette Pal { get; private set; } = BuildLight();
        /// <summary>
        /// Raised only by SetTheme, with a null sender and empty arguments.
        /// </summary>
        public static event EventHandler? Changed;

        /// <summary>
        /// The window attribute id for immersive dark mode (20), plus an older id (19) that
        /// ApplyTitleBar also sets, so whichever one the OS recognises takes effect.
        /// </summary>
        private const int DWMWA_USE_IMMERSIVE_DARK_MODE_OLD = 19;
        private const int DWMWA_USE_IMMERSIVE_DARK_MODE = 20;

        [DllImport("dwmapi.dll")]
        private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attr,
            ref int attrValue, int attrSize);

        /// <summary>
        /// Lists all ten themes with System first. Each access builds a new array, so a caller that
        /// changes the result does not affect later callers.
        /// </summary>
        public static AppTheme[] Choices => new[]
        {
            AppTheme.System, AppTheme.Light, AppTheme.Dark,
            AppTheme.Sakura, AppTheme.Wakaba, AppTheme.Umi,
            AppTheme.SolarizedLight, AppTheme.SolarizedDark,
            AppTheme.Sepia, AppTheme.HighContrast
        };

        /// <summary>
        /// Any value not listed, including System itself, falls through to the System label.
        /// </summary>
        public static string Display(AppTheme t) => t switch
        {
            AppTheme.Light => "ライト (Light)",
            AppTheme.Dark => "ダーク (Dark)",
            AppTheme.Sakura => "桜 (Sakura)",
            AppTheme.Wakaba => "若葉 (Wakaba)",
            AppTheme.Umi => "海 (Umi)",
            AppTheme.SolarizedLight => "Solarized Light",
            AppTheme.SolarizedDark => "Solarized Dark",
            AppTheme.Sepia => "和紙 (Sepia)",
            AppTheme.HighContrast => "ハイコントラスト",
            _ => "システム (System)"
        };

        /// <summary>
        /// Trims the text and matches enum names without regard to case, so " dark " gives Dark.
        /// Null, blank or unrecognised text gives System rather than throwing.
        /// </summary>
        public static AppTheme Parse(string? s)
        {
            if (string.IsNullOrWhiteSpace(s)) return AppTheme.System;
            return Enum.TryParse<AppTheme>(s.Trim(), true, out var t)
                ? t : AppTheme.System;
        }

        /// <summary>
        /// Does the same as SetTheme but raises no Changed event, for use before any listener needs
        /// to repaint.
        /// </summary>
        public static void Initialize(AppTheme theme)
        {
            Current = theme;
            Pal = BuildPaletteFor(theme);
        }

        public static void SetTheme(AppTheme theme)
        {
            Current = theme;
            Pal = BuildPaletteFor(theme);
            // An exception from a handler is caught, so SetTheme always returns normally. Handlers
            // after the throwing one in the invocation list do not run.
            try { Changed?.Invoke(null, EventArgs.Empty); } catch { }
        }

        /// <summary>
        /// Never returns System. An explicit theme is returned as it is. System becomes
        /// HighContrast when the OS high-contrast mode is on, and otherwise Dark or Light from the
        /// registry.
        /// </summary>
        public static AppTheme ResolveEffective(AppTheme t)
        {
            if (t != AppTheme.System) return t;
            if (SystemInformation.HighContrast) return AppTheme.HighContrast;
            return DetectOsTheme();
        }

        /// <summary>
        /// Reads the per-user AppsUseLightTheme value. A missing key, a missing or non-integer
        /// value, or any exception while reading falls back to Light.
        /// </summary>
        public static AppTheme DetectOsTheme()
        {
            try
            {
                using var k = Registry.CurrentUser.OpenSubKey(
                    @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize");
                // A registry DWORD reads back as a boxed int. A value of 0 means apps use dark
                // mode, and any other number means light.
                if (k != null && k.GetValue("AppsUseLightTheme") is int v)
                    return v == 0 ? AppTheme.Dark : AppTheme.Light;
            }
            catch { }
            return AppTheme.Light;
        }

        /// <summary>
        /// Resolves System before choosing a builder, so a palette is never built for System
        /// directly. Light and any value not listed get the light builder. Each call returns a new
        /// Palette object.
        /// </summary>
        public static Palette BuildPaletteFor(AppTheme t)
        {
            var effective = ResolveEffective(t);
            return effective switch
            {
                AppTheme.Dark => BuildDark(),
                AppTheme.Sakura => BuildSakura(),
                AppTheme.Wakaba => BuildWakaba(),
                AppTheme.Umi => BuildUmi(),
                AppTheme.SolarizedLight => BuildSolarizedLight(),
                AppTheme.SolarizedDark => BuildSolarizedDark(),
                AppTheme.Sepia => BuildSepia(),
                AppTheme.HighContrast => BuildHighContrast(),
                _ => BuildLight()
            };
        }

        /// <summary>
        /// This palette is also the starting value of Pal, before any theme is set.
        /// </summary>
        private static Palette BuildLight() => new Palette
        {
            IsDark = false,
            FormBack = Color.FromArgb(240, 240, 240),
            Surface = Color.FromArgb(240, 240, 240),
            SurfaceAlt = Color.WhiteSmoke,
            CardBack = Color.White,
            TextPrimary = Color.Black,
            TextSecondary = Color.DimGray,
            Border = Color.FromArgb(204, 204, 204),
            ToolStripBack = Color.FromArgb(240, 240, 240),
            StatusBackRecording = Color.FromArgb(30, 90, 200),
            StatusForeRecording = Color.White,
            StatusBackStopped = Color.FromArgb(200, 40, 60),
            StatusForeStopped = Color.White,
            Accent = Color.FromArgb(0, 92, 184),
            InputBack = Color.White,
            InputFore = Color.Black,
            ButtonRest = Color.FromArgb(240, 240, 240),
            GridHeaderBack = Color.FromArgb(245, 245, 245),
            GridHeaderFore = Color.Black,
            GridSelectionBack = Color.FromArgb(200, 220, 245),
            GridSelectionFore = Color.Black,
            BreadcrumbBack = Color.FromArgb(232, 244, 255),
            BreadcrumbAccent = Color.FromArgb(180, 205, 235),
            LinkAbove = Color.FromArgb(110, 110, 110),
            ErrorRowFore = Color.Firebrick
        };

        /// <summary>
        /// The first of the three palettes with IsDark set. Every theme with IsDark set gets flat
        /// buttons, bordered text boxes and a dark title bar.
        /// </summary>
        private static Palette BuildDark() => new Palette
        {
            IsDark = true,
            FormBack = Color.FromArgb(32, 32, 32),
            Surface = Color.FromArgb(40, 40, 40),
            SurfaceAlt = Color.FromArgb(56, 56, 56),
            CardBack = Color.FromArgb(48, 48, 48),
            TextPrimary = Color.FromArgb(232, 232, 232),
            TextSecondary = Color.FromArgb(170, 170, 170),
            Border = Color.FromArgb(72, 72, 72),
            ToolStripBack = Color.FromArgb(45, 45, 48),
            StatusBackRecording = Color.FromArgb(40, 100, 210),
            StatusForeRecording = Color.White,
            StatusBackStopped = Color.FromArgb(190, 50, 70),
            StatusForeStopped = Color.White,
            Accent = Color.FromArgb(120, 180, 255),
            InputBack = Color.FromArgb(56, 56, 56),
            InputFore = Color.FromArgb(232, 232, 232),
            ButtonRest = Color.FromArgb(56, 56, 56),
            GridHeaderBack = Color.FromArgb(60, 60, 60),
            GridHeaderFore = Color.FromArgb(232, 232, 232),
            GridSelectionBack = Color.FromArgb(60, 100, 160),
            GridSelectionFore = Color.White,
            BreadcrumbBack = Color.FromArgb(40, 56, 80),
            BreadcrumbAccent = Color.FromArgb(70, 110, 150),
            LinkAbove = Color.FromArgb(160, 160, 160),
            ErrorRowFore = Color.FromArgb(255, 130, 130)
        };

        /// <summary>
        /// A light palette, so buttons keep the standard visual style and the title bar stays
        /// light.
        /// </summary>
        private static Palette BuildSakura() => new Palette
        {
            IsDark = false,
            FormBack = Color.FromArgb(255, 241, 245),
            Surface = Color.FromArgb(255, 228, 236),
            SurfaceAlt = Color.FromArgb(255, 214, 224),
            CardBack = Color.White,
            TextPrimary = Color.FromArgb(90, 42, 64),
            TextSecondary = Color.FromArgb(181, 140, 160),
            Border = Color.FromArgb(244, 182, 200),
            ToolStripBack = Color.FromArgb(255, 228, 236),
            StatusBackRecording = Color.FromArgb(45, 93, 194),
            StatusForeRecording = Color.White,
            StatusBackStopped = Color.FromArgb(200, 40, 71),
            StatusForeStopped = Color.White,
            Accent = Color.FromArgb(194, 75, 123),
            InputBack = Color.White,
            InputFore = Color.FromArgb(58, 26, 40),
            ButtonRest = Color.FromArgb(255, 228, 236),
            GridHeaderBack = Color.FromArgb(255, 214, 224),
            GridHeaderFore = Color.FromArgb(90, 42, 64),
            GridSelectionBack = Color.FromArgb(252, 192, 210),
            GridSelectionFore = Color.FromArgb(58, 26, 40),
            BreadcrumbBack = Color.FromArgb(252, 214, 226),
            BreadcrumbAccent = Color.FromArgb(229, 154, 180),
            LinkAbove = Color.FromArgb(168, 128, 144),
            ErrorRowFore = Color.FromArgb(200, 40, 71)
        };

        /// <summary>
        /// Light palette with the same red stopped-status and error colours as Sakura and Umi.
        /// </summary>
        private static Palette BuildWakaba() => new Palette
        {
            IsDark = false,
            FormBack = Color.FromArgb(244, 249, 238),
            Surface = Color.FromArgb(232, 242, 216),
            SurfaceAlt = Color.FromArgb(214, 232, 192),
            CardBack = Color.White,
            TextPrimary = Color.FromArgb(42, 74, 26),
            TextSecondary = Color.FromArgb(122, 154, 90),
            Border = Color.FromArgb(181, 208, 133),
            ToolStripBack = Color.FromArgb(232, 242, 216),
            StatusBackRecording = Color.FromArgb(45, 114, 184),
            StatusForeRecording = Color.White,
            StatusBackStopped = Color.FromArgb(200, 40, 71),
            StatusForeStopped = Color.White,
            Accent = Color.FromArgb(74, 138, 44),
            InputBack = Color.White,
            InputFore = Color.FromArgb(26, 46, 16),
            ButtonRest = Color.FromArgb(232, 242, 216),
            GridHeaderBack = Color.FromArgb(214, 232, 192),
            GridHeaderFore = Color.FromArgb(42, 74, 26),
            GridSelectionBack = Color.FromArgb(192, 220, 154),
            GridSelectionFore = Color.FromArgb(26, 46, 16),
            BreadcrumbBack = Color.FromArgb(220, 238, 196),
            BreadcrumbAccent = Color.FromArgb(149, 176, 96),
            LinkAbove = Color.FromArgb(122, 154, 90),
            ErrorRowFore = Color.FromArgb(200, 40, 71)
        };

        /// <summary>
        /// Light palette in which the accent and the recording status background are the same blue.
        /// </summary>
        private static Palette BuildUmi() => new Palette
        {
            IsDark = false,
            FormBack = Color.FromArgb(232, 241, 248),
            Surface = Color.FromArgb(216, 232, 242),
            SurfaceAlt = Color.FromArgb(192, 216, 232),
            CardBack = Color.White,
            TextPrimary = Color.FromArgb(22, 52, 78),
            TextSecondary = Color.FromArgb(90, 138, 170),
            Border = Color.FromArgb(153, 184, 208),
            ToolStripBack = Color.FromArgb(216, 232, 242),
            StatusBackRecording = Color.FromArgb(27, 93, 171),
            StatusForeRecording = Color.White,
            StatusBackStopped = Color.FromArgb(200, 40, 71),
            StatusForeStopped = Color.White,
            Accent = Color.FromArgb(27, 93, 171),
            InputBack = Color.White,
            InputFore = Color.FromArgb(14, 34, 54),
            ButtonRest = Color.FromArgb(216, 232, 242),
            GridHeaderBack = Color.FromArgb(192, 216, 232),
            GridHeaderFore = Color.FromArgb(22, 52, 78),
            GridSelectionBack = Color.FromArgb(168, 200, 224),
            GridSelectionFore = Color.FromArgb(14, 34, 54),
            BreadcrumbBack = Color.FromArgb(204, 223, 238),
            BreadcrumbAccent = Color.FromArgb(111, 158, 192),
            LinkAbove = Color.FromArgb(90, 138, 170),
            ErrorRowFore = Color.FromArgb(200, 40, 71)
        };

        /// <summary>
        /// Light palette in which the card and input backgrounds equal the form background, so
        /// those areas do not stand out from the form.
        /// </summary>
        private static Palette BuildSolarizedLight() => new Palette
        {
            IsDark = false,
            FormBack = Color.FromArgb(253, 246, 227),
            Surface = Color.FromArgb(238, 232, 213),
            SurfaceAlt = Color.FromArgb(221, 214, 193),
            CardBack = Color.FromArgb(253, 246, 227),
            TextPrimary = Color.FromArgb(88, 110, 117),
            TextSecondary = Color.FromArgb(147, 161, 161),
            Border = Color.FromArgb(181, 171, 142),
            ToolStripBack = Color.FromArgb(238, 232, 213),
            StatusBackRecording = Color.FromArgb(38, 139, 210),
            StatusForeRecording = Color.White,
            StatusBackStopped = Color.FromArgb(220, 50, 47),
            StatusForeStopped = Color.White,
            Accent = Color.FromArgb(38, 139, 210),
            InputBack = Color.FromArgb(253, 246, 227),
            InputFore = Color.FromArgb(88, 110, 117),
            ButtonRest = Color.FromArgb(238, 232, 213),
            GridHeaderBack = Color.FromArgb(221, 214, 193),
            GridHeaderFore = Color.FromArgb(88, 110, 117),
            GridSelectionBack = Color.FromArgb(200, 220, 232),
            GridSelectionFore = Color.FromArgb(88, 110, 117),
            BreadcrumbBack = Color.FromArgb(232, 224, 200),
            BreadcrumbAccent = Color.FromArgb(181, 171, 142),
            LinkAbove = Color.FromArgb(147, 161, 161),
            ErrorRowFore = Color.FromArgb(220, 50, 47)
        };

        /// <summary>
        /// Dark palette, so it gets the same flat-button and dark-title-bar treatment as Dark.
        /// </summary>
        private static Palette BuildSolarizedDark() => new Palette
        {
            IsDark = true,
            FormBack = Color.FromArgb(0, 43, 54),
            Surface = Color.FromArgb(7, 54, 66),
            SurfaceAlt = Color.FromArgb(15, 68, 82),
            CardBack = Color.FromArgb(7, 54, 66),
            TextPrimary = Color.FromArgb(131, 148, 150),
            TextSecondary = Color.FromArgb(88, 110, 117),
            Border = Color.FromArgb(15, 68, 82),
            ToolStripBack = Color.FromArgb(7, 54, 66),
            StatusBackRecording = Color.FromArgb(38, 139, 210),
            StatusForeRecording = Color.White,
            StatusBackStopped = Color.FromArgb(220, 50, 47),
            StatusForeStopped = Color.White,
            Accent = Color.FromArgb(42, 161, 152),
            InputBack = Color.FromArgb(7, 54, 66),
            InputFore = Color.FromArgb(147, 161, 161),
            ButtonRest = Color.FromArgb(15, 68, 82),
            GridHeaderBack = Color.FromArgb(15, 68, 82),
            GridHeaderFore = Color.FromArgb(147, 161, 161),
            GridSelectionBack = Color.FromArgb(24, 90, 106),
            GridSelectionFore = Color.White,
            BreadcrumbBack = Color.FromArgb(15, 68, 82),
            BreadcrumbAccent = Color.FromArgb(42, 161, 152),
            LinkAbove = Color.FromArgb(88, 110, 117),
            ErrorRowFore = Color.FromArgb(220, 50, 47)
        };

        /// <summary>
        /// Light palette in which cards and inputs are slightly lighter than the form background.
        /// </summary>
        private static Palette BuildSepia() => new Palette
        {
            IsDark = false,
            FormBack = Color.FromArgb(244, 236, 216),
            Surface = Color.FromArgb(236, 226, 200),
            SurfaceAlt = Color.FromArgb(224, 210, 176),
            CardBack = Color.FromArgb(248, 240, 218),
            TextPrimary = Color.FromArgb(74, 53, 40),
            TextSecondary = Color.FromArgb(140, 113, 85),
            Border = Color.FromArgb(200, 181, 149),
            ToolStripBack = Color.FromArgb(236, 226, 200),
            StatusBackRecording = Color.FromArgb(45, 93, 168),
            StatusForeRecording = Color.White,
            StatusBackStopped = Color.FromArgb(176, 53, 63),
            StatusForeStopped = Color.White,
            Accent = Color.FromArgb(139, 90, 43),
            InputBack = Color.FromArgb(248, 240, 218),
            InputFore = Color.FromArgb(74, 53, 40),
            ButtonRest = Color.FromArgb(236, 226, 200),
            GridHeaderBack = Color.FromArgb(224, 210, 176),
            GridHeaderFore = Color.FromArgb(74, 53, 40),
            GridSelectionBack = Color.FromArgb(208, 190, 150),
            GridSelectionFore = Color.FromArgb(74, 53, 40),
            BreadcrumbBack = Color.FromArgb(236, 220, 184),
            BreadcrumbAccent = Color.FromArgb(184, 156, 112),
            LinkAbove = Color.FromArgb(140, 113, 85),
            ErrorRowFore = Color.FromArgb(176, 53, 63)
        };

        /// <summary>
        /// Chosen explicitly or reached from System when the OS high-contrast mode is on. Treated
        /// as dark, and unlike the other palettes it puts black text on the recording status
        /// background.
        /// </summary>
        private static Palette BuildHighContrast() => new Palette
        {
            IsDark = true,
            FormBack = Color.Black,
            Surface = Color.Black,
            SurfaceAlt = Color.FromArgb(26, 26, 26),
            CardBack = Color.Black,
            TextPrimary = Color.White,
            TextSecondary = Color.Yellow,
            Border = Color.White,
            ToolStripBack = Color.Black,
            StatusBackRecording = Color.FromArgb(0, 176, 255),
            StatusForeRecording = Color.Black,
            StatusBackStopped = Color.FromArgb(255, 0, 0),
            StatusForeStopped = Color.White,
            Accent = Color.Yellow,
            InputBack = Color.Black,
            InputFore = Color.White,
            ButtonRest = Color.FromArgb(26, 26, 26),
            GridHeaderBack = Color.FromArgb(26, 26, 26),
            GridHeaderFore = Color.Yellow,
            GridSelectionBack = Color.Yellow,
            GridSelectionFore = Color.Black,
            BreadcrumbBack = Color.FromArgb(26, 26, 26),
            BreadcrumbAccent = Color.Yellow,
            LinkAbove = Color.FromArgb(192, 192, 192),
            ErrorRowFore = Color.FromArgb(255, 128, 128)
        };

        /// <summary>
        /// A null form is ignored. The form's own colours are set here because ApplyControl's Form
        /// case leaves them untouched. Calling Apply again after a theme change repaints with the
        /// new Pal.
        /// </summary>
        public static void Apply(Form form)
        {
            if (form == null) return;
            ApplyTitleBar(form);
            form.BackColor = Pal.FormBack;
            form.ForeColor = Pal.TextPrimary;
            ApplyControl(form);
        }

        /// <summary>
        /// A ContextMenuStrip is not in a form's Controls collection, so Apply never reaches it and
        /// it must be themed through this method. Menu items are recursed into the same way as tool
        /// strip items.
        /// </summary>
        public static void ApplyContextMenu(ContextMenuStrip? menu)
        {
            if (menu == null) return;
            menu.RenderMode = ToolStripRenderMode.Professional;
            menu.Renderer = new ThemedToolStripRenderer(Pal);
            menu.BackColor = Pal.ToolStripBack;
            menu.ForeColor = Pal.TextPrimary;
            foreach (ToolStripItem item in menu.Items)
                ApplyToolStripItem(item);
        }

        /// <summary>
        /// Colours one control by its runtime type, then recurses into its children. Case order
        /// matters: StatusStrip comes before ToolStrip, LinkLabel before Label, and the layout
        /// panels before Panel, because each is a subtype. C# rejects a case already covered by an
        /// earlier one, so swapping them will not compile.
        /// </summary>
        private static void ApplyControl(Control ctrl)
        {
            // Captured before the switch because several cases overwrite BackColor. Any control
            // that started transparent is made transparent again afterwards.
            bool wasTransparent = ctrl.BackColor == Color.Transparent;

            switch (ctrl)
            {
                case StatusStrip ss:
                    ss.RenderMode = ToolStripRenderMode.Professional;
                    ss.Renderer = new ThemedToolStripRenderer(Pal);
                    ss.BackColor = Pal.ToolStripBack;
                    ss.ForeColor = Pal.TextPrimary;
                    foreach (ToolStripItem it in ss.Items)
                        ApplyToolStripItem(it);
                    break;

                case ToolStrip ts:
                    ts.RenderMode = ToolStripRenderMode.Professional;
                    ts.Renderer = new ThemedToolStripRenderer(Pal);
                    ts.BackColor = Pal.ToolStripBack;
                    ts.ForeColor = Pal.TextPrimary;
                    foreach (ToolStripItem it in ts.Items)
                        ApplyToolStripItem(it);
                    break;

                case DataGridView dgv:
                    ApplyGrid(dgv);
                    break;

                // Returns instead of breaking, so the breadcrumb's children are not walked and its
                // transparency is not restored. Its children keep whatever colours they already
                // had.
                case ctlBreadcrumb bc:
                    bc.BackColor = Pal.BreadcrumbBack;
                    return;

                case SunburstChart ch:
                    ch.BackColor = Pal.CardBack;
                    break;

                case TextBox tb:
                    tb.BackColor = Pal.InputBack;
                    tb.ForeColor = Pal.InputFore;
                    // Only dark palettes change the border. Light palettes leave BorderStyle as it
                    // is.
                    if (Pal.IsDark)
                        tb.BorderStyle = BorderStyle.FixedSingle;
                    break;

                case Button btn:
                    // An opted-out button is left entirely alone, but its children are still
                    // walked after the switch.
                    if (!IsThemeOptOut(btn))
                    {
                        // Dark mode needs a flat style, because the standard style ignores
                        // BackColor. Light mode lets the system draw the background through
                        // UseVisualStyleBackColor.
                        if (Pal.IsDark)
                        {
                            btn.FlatStyle = FlatStyle.Flat;
                            btn.BackColor = Pal.ButtonRest;
                            btn.ForeColor = Pal.TextPrimary;
                            btn.FlatAppearance.BorderColor = Pal.Border;
                        }
                        else
                        {
                            btn.FlatStyle = FlatStyle.Standard;
                            btn.UseVisualStyleBackColor = true;
                            btn.ForeColor = Pal.TextPrimary;
                        }
                    }
                    break;

                case LinkLabel lnk:
                    // The visited-link colour is not changed. The transparent background lets the
                    // parent's colour show behind the link.
                    lnk.LinkColor = Pal.Accent;
                    lnk.ActiveLinkColor = Pal.Accent;
                    lnk.BackColor = Color.Transparent;
                    break;

                case Label lbl:
                    // Opting out keeps only the label's foreground colour. Its background is still
                    // made transparent.
                    if (!IsThemeOptOut(lbl))
                        lbl.ForeColor = Pal.TextPrimary;
                    lbl.BackColor = Color.Transparent;
                    break;

                case SplitContainer sc:
                    // The splitter gap shows the container's own BackColor, so Border paints the
                    // splitter bar. The two panels are set here and are set again when the walk
                    // reaches them, through the Panel case.
                    sc.BackColor = Pal.Border;
                    sc.ForeColor = Pal.TextPrimary;
                    if (sc.Panel1 != null) sc.Panel1.BackColor = Pal.FormBack;
                    if (sc.Panel2 != null) sc.Panel2.BackColor = Pal.FormBack;
                    break;

                case FlowLayoutPanel _:
                case TableLayoutPanel _:
                    ctrl.BackColor = Pal.FormBack;
                    ctrl.ForeColor = Pal.TextPrimary;
                    break;

                case Panel pnl:
                    // The breadcrumb panels are recognised only by these exact names, so renaming
                    // either one gives it the plain form background.
                    if (pnl.Name == "pnlBreadcrumb")
                        pnl.BackColor = Pal.BreadcrumbBack;
                    else if (pnl.Name == "pnlBcBorder")
                        pnl.BackColor = Pal.BreadcrumbAccent;
                    else
                        pnl.BackColor = Pal.FormBack;
                    pnl.ForeColor = Pal.TextPrimary;
                    break;

                // Leaves the form colours that Apply has just set, then falls through to the walk
                // of the child controls.
                case Form _:
                    break;

                // Any control without its own case, such as a CheckBox or ComboBox, gets the form
                // background and primary text.
                default:
                    ctrl.BackColor = Pal.FormBack;
                    ctrl.ForeColor = Pal.TextPrimary;
                    break;
            }

            if (wasTransparent)
                ctrl.BackColor = Color.Transparent;

            // Recursion reaches controls at any nesting depth, but skips the children of a
            // breadcrumb because that case returns early.
            foreach (Control child in ctrl.Controls)
                ApplyControl(child);
        }

        /// <summary>
        /// Only the grid-wide default styles are set. A cell, row or column with its own style
        /// values keeps them, because DataGridView style inheritance prefers the more specific
        /// style.
        /// </summary>
        private static void ApplyGrid(DataGridView dgv)
        {
            dgv.BackgroundColor = Pal.CardBack;
            dgv.ForeColor = Pal.TextPrimary;
            dgv.GridColor = Pal.Border;

            var rows = dgv.DefaultCellStyle;
            rows.BackColor = Pal.CardBack;
            rows.ForeColor = Pal.TextPrimary;
            rows.SelectionBackColor = Pal.GridSelectionBack;
            rows.SelectionForeColor = Pal.GridSelectionFore;

            var head = dgv.ColumnHeadersDefaultCellStyle;
            head.BackColor = Pal.GridHeaderBack;
            head.ForeColor = Pal.GridHeaderFore;
            head.SelectionBackColor = Pal.GridHeaderBack;
            head.SelectionForeColor = Pal.GridHeaderFore;

            // When this is true, header colours come from visual styles and the header style set
            // above is ignored.
            dgv.EnableHeadersVisualStyles = false;
        }

        /// <summary>
        /// Recurses through drop-downs and menus, and hands hosted controls to ApplyControl. Opting
        /// out protects only the item's ForeColor, so its drop-down and children are still themed.
        /// Items with no case here, such as split buttons, only get the foreground colour.
        /// </summary>
        private static void ApplyToolStripItem(ToolStripItem it)
        {
            if (!IsThemeOptOut(it))
                it.ForeColor = Pal.TextPrimary;

            switch (it)
            {
                case ToolStripDropDownButton ddb:
                    ddb.DropDown.BackColor = Pal.ToolStripBack;
                    ddb.DropDown.ForeColor = Pal.TextPrimary;
                    foreach (ToolStripItem child in ddb.DropDownItems)
                        ApplyToolStripItem(child);
                    break;

                case ToolStripMenuItem mi:
                    // Sets the menu item's own background. Its sub-items get theirs when the
                    // recursion reaches them.
                    mi.BackColor = Pal.ToolStripBack;
                    foreach (ToolStripItem child in mi.DropDownItems)
                        ApplyToolStripItem(child);
                    break;

                // Covers hosted items such as ToolStripTextBox and ToolStripComboBox. The hosted
                // control goes through the full ApplyControl switch and its child walk.
                case ToolStripControlHost host when host.Control != null:
                    ApplyControl(host.Control);
                    break;
            }
        }

        /// <summary>
        /// Needs an exact, case-sensitive match on a string Tag. A null Tag or a Tag of another
        /// type counts as not opted out. There are two overloads because Control and ToolStripItem
        /// share no base type that has Tag.
        /// </summary>
        private static bool IsThemeOptOut(Control c)
            => c.Tag is string s && s == "theme:opt-out";

        private static bool IsThemeOptOut(ToolStripItem c)
            => c.Tag is string s && s == "theme:opt-out";

        private static void ApplyTitleBar(Form form)
        {
            // Without a window handle there is nothing to send to the window manager, so the call
            // is retried once the handle exists. The handler unsubscribes itself first, so it runs
            // only once. It reads Pal at that moment, not the value it had when Apply was called.
            if (!form.IsHandleCreated)
            {
                EventHandler? handler = null;
                handler = (s, e) =>
                {
                    form.HandleCreated -= handler;
                    ApplyTitleBar(form);
                };
                form.HandleCreated += handler;
                return;
            }
            // The attribute takes a 4-byte BOOL: 1 asks for a dark title bar and 0 for a light
            // one.
            int useDark = Pal.IsDark ? 1 : 0;
            try
            {
                // The returned HRESULT is ignored. An OS that does not know this attribute id just
                // returns an error code, and the catch also covers a missing dwmapi.dll or entry
                // point.
                DwmSetWindowAttribute(form.Handle, DWMWA_USE_IMMERSIVE_DARK_MODE,
                    ref useDark, sizeof(int));
            }
            catch { }
            try
            {
                // Sets the older attribute id with the same value, under the same error handling.
                DwmSetWindowAttribute(form.Handle, DWMWA_USE_IMMERSIVE_DARK_MODE_OLD,
                    ref useDark, sizeof(int));
            }
            catch { }

            try
            {
                // Growing by one pixel and shrinking back leaves the size unchanged: an 800×600
                // form goes to 800×601 and back to 800×600. The resize handlers run twice and the
                // frame is laid out again. Minimised and maximised windows are skipped, so their
                // size is not touched.
                if (form.WindowState == FormWindowState.Normal)
                {
                    form.Size = new Size(form.Size.Width, form.Size.Height + 1);
                    form.Size = new Size(form.Size.Width, form.Size.Height - 1);
                }
            }
            catch { }
        }
    }
}
