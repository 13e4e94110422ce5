/*
 * Applies a clsTheme palette to WinForms tool strips, menus and status strips. ThemedColorTable
 * supplies flat palette colours to ToolStripProfessionalRenderer. ThemedToolStripRenderer builds
 * on that table and replaces the drawing of the background, border, item text, separators and
 * sizing grip. Both read their colours from the palette object passed to their constructors.
 */
using System.Drawing;
using System.Windows.Forms;

namespace WinDu
{
    internal sealed class ThemedToolStripRenderer : ToolStripProfessionalRenderer
    {
        private readonly clsTheme.Palette m_pal;

        public ThemedToolStripRenderer(clsTheme.Palette pal)
            : base(new ThemedColorTable(pal))
        {
            // Square corners fit the flat filled background drawn below.
            this.RoundedEdges = false;
            this.m_pal = pal;
        }

        protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
        {
            // A solid fill with the strip's own BackColor replaces the gradient the base renderer
            // would draw.
            using (SolidBrush br = new SolidBrush(e.ToolStrip.BackColor))
                e.Graphics.FillRectangle(br, e.AffectedBounds);
        }

        /// <summary>
        /// Left empty so no border line is drawn around the strip.
        /// </summary>
        protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
        {
        }

        protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
        {
            // An item keeps its own ForeColor only when it was set to something other than empty,
            // the system default or the palette's primary text colour. Otherwise the palette
            // decides, with dimmed text for disabled items.
            if (e.Item.ForeColor != Color.Empty && e.Item.ForeColor != SystemColors.ControlText && e.Item.ForeColor != m_pal.TextPrimary)
                e.TextColor = e.Item.ForeColor;
            else
                e.TextColor = e.Item.Enabled ? m_pal.TextPrimary : m_pal.TextSecondary;
            base.OnRenderItemText(e);
        }

        protected override void OnRenderSeparator(ToolStripSeparatorRenderEventArgs e)
        {
            using (Pen line = new Pen(m_pal.Border))
            {
                if (e.Vertical)
                {
                    int x = e.Item.Width / 2;
                    // The line is centred in the item and inset 4 px from both ends. The
                    // horizontal branch does the same along the width.
                    e.Graphics.DrawLine(line, x, 4, x, e.Item.Height - 4);
                }
                else
                {
                    int y = e.Item.Height / 2;
                    e.Graphics.DrawLine(line, 4, y, e.Item.Width - 4, y);
                }
            }
        }

        /// <summary>
        /// Left empty so status strips show no sizing grip.
        /// </summary>
        protected override void OnRenderStatusStripSizingGrip(ToolStripRenderEventArgs e)
        {
        }
    }

    internal sealed class ThemedColorTable : ProfessionalColorTable
    {
        private readonly clsTheme.Palette m_pal;

        public ThemedColorTable(clsTheme.Palette pal)
        {
            this.m_pal = pal;
            // Turned off so the overridden colours are used instead of system colours.
            this.UseSystemColors = false;
        }

        /// <summary>
        /// Hover and press colours move 10% and 20% from the strip background toward the text
        /// colour, so they show up on light and dark themes alike.
        /// </summary>
        private Color Hover { get { return Blend(m_pal.ToolStripBack, m_pal.TextPrimary, 0.10f); } }
        private Color Press { get { return Blend(m_pal.ToolStripBack, m_pal.TextPrimary, 0.20f); } }

        public override Color ToolStripBorder { get { return m_pal.Border; } }

        /// <summary>
        /// Begin, middle and end all return one colour, which gives flat fills with no visible
        /// gradient.
        /// </summary>
        public override Color ToolStripGradientBegin { get { return m_pal.ToolStripBack; } }
        public override Color ToolStripGradientMiddle { get { return m_pal.ToolStripBack; } }
        public override Color ToolStripGradientEnd { get { return m_pal.ToolStripBack; } }

        public override Color StatusStripGradientBegin { get { return m_pal.ToolStripBack; } }
        public override Color StatusStripGradientEnd { get { return m_pal.ToolStripBack; } }

        public override Color MenuStripGradientBegin { get { return m_pal.ToolStripBack; } }
        public override Color MenuStripGradientEnd { get { return m_pal.ToolStripBack; } }

        public override Color MenuItemSelected { get { return Hover; } }
        public override Color MenuItemSelectedGradientBegin { get { return Hover; } }
        public override Color MenuItemSelectedGradientEnd { get { return Hover; } }

        public override Color MenuItemPressedGradientBegin { get { return Press; } }
        public override Color MenuItemPressedGradientMiddle { get { return Press; } }
        public override Color MenuItemPressedGradientEnd { get { return Press; } }

        public override Color MenuItemBorder { get { return m_pal.Border; } }
        public override Color MenuBorder { get { return m_pal.Border; } }

        public override Color ImageMarginGradientBegin { get { return m_pal.ToolStripBack; } }
        public override Color ImageMarginGradientMiddle { get { return m_pal.ToolStripBack; } }
        public override Color ImageMarginGradientEnd { get { return m_pal.ToolStripBack; } }

        private static Color Blend(Color a, Color b, float t)
        {
            // Linear mix per channel, and the result is fully opaque. For example, a background of
            // 40 and text of 240 at t = 0.1 gives 40 + 200 * 0.1 = 60.
            return Color.FromArgb(
                (int)(a.R + (b.R - a.R) * t),
                (int)(a.G + (b.G - a.G) * t),
                (int)(a.B + (b.B - a.B) * t));
        }
    }
}
