/*
 * Draws a scanned folder tree as a WinForms control made of concentric rings, where each ring is
 * split into slices sized by the items they stand for, and reports which slice is hovered or
 * clicked. Setting Root, or any of the depth, threshold and per-parent cap properties, rebuilds
 * the whole segment list through BuildSegments and BuildRing. BuildRing gives each parent's arc to
 * its largest children and merges the rest into one grey "other" slice. ApplyGeometry then sets
 * ring radii from the control size, and runs again on every resize. OnPaint draws the list and a
 * centre disc showing the root's name and size, and HitTest maps mouse positions back to a
 * segment.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace WinDu
{
    // サンバーストチャートが内部で使う描画セグメント
    public class ChartSegment
    {
        /// <summary>
        /// The scanned item behind this slice. For an "other" slice this is a made-up DiskItem that
        /// holds the summed size and the parent's path.
        /// </summary>
        public DiskItem Item { get; set; }          // 対象アイテム
        /// <summary>
        /// Ring index counted outward. ApplyGeometry turns it into radii, so depth 0 sits right
        /// against the centre disc.
        /// </summary>
        public int Depth { get; set; }               // リング番号(0=最内側)
        /// <summary>
        /// Degrees in the GDI+ arc convention. The outermost call of BuildRing starts at -90, which
        /// is twelve o'clock.
        /// </summary>
        public float StartAngle { get; set; }        // WinForms 座標系(3時方向0°, 時計回り)
        public float SweepAngle { get; set; }        // 角度幅
        /// <summary>
        /// BuildRing leaves both radii unset. ApplyGeometry fills them in and fills them in again
        /// on each resize.
        /// </summary>
        public float InnerRadius { get; set; }       // 中心からの内半径
        public float OuterRadius { get; set; }       // 中心からの外半径
        public Color FillColor { get; set; }
        /// <summary>
        /// Marks the merged remainder slice. RefreshTheme recolours only these slices, and clicks
        /// on them never raise SegmentClicked.
        /// </summary>
        public bool IsOther { get; set; }            // 「その他」集約セグメント
    }

    //===========================================================
    // SunburstChart : 同心円リング図(多段ドーナツ)コントロール
    // ・中心=解析ルートフォルダ、ルート直下の子を最内リングに、
    //   子孫を外側のリングに層のように積み、同心円上に並べる。
    // ・セグメントの角度幅=そのアイテムのサイズ(相対表示)。親と同角度範囲の
    //   子孫だけが、親リング直外側にサイズ比に比例した幅でぶら下がる。
    // ・「その他」閾値以下は1つに集約。リングごとに表示件数を上限打ち切り。
    //===========================================================
    public class SunburstChart : Control
    {
        // 基調色パレット
        private static readonly Color[] BasePalette = new Color[]
        {
            Color.FromArgb(230, 126, 34),
            Color.FromArgb(52, 152, 219),
            Color.FromArgb(46, 204, 113),
            Color.FromArgb(231, 76, 60),
            Color.FromArgb(155, 89, 182),
            Color.FromArgb(241, 196, 15),
            Color.FromArgb(26, 188, 156),
            Color.FromArgb(211, 84, 0),
            Color.FromArgb(44, 62, 80),
            Color.FromArgb(230, 77, 157),
            Color.FromArgb(22, 160, 133),
            Color.FromArgb(127, 140, 141)
        };

        // "その他" セグメントの色
        private static Color OtherColor
        {
            // Returns a darker grey under a dark palette so the merged slice stays muted on either
            // background. The light grey is also used when no palette is set.
            get
            {
                return (clsTheme.Pal != null && clsTheme.Pal.IsDark)
                    ? Color.FromArgb(110, 110, 110)
                    : Color.FromArgb(200, 200, 200);
            }
        }

        // 状態
        private DiskItem _root;
        /// <summary>
        /// Flat list in creation order: each slice comes before its descendants, and a parent's
        /// "other" slice comes after its regular children. HitTest returns the first match in this
        /// order.
        /// </summary>
        private List<ChartSegment> _segments = new List<ChartSegment>();
        /// <summary>
        /// Matched against list entries by reference. OnPaint lightens only the entry that is this
        /// exact object.
        /// </summary>
        private ChartSegment _hovered;
        /// <summary>
        /// Number of rings drawn. The MaxDepth setter keeps it between 1 and 5.
        /// </summary>
        private int _maxDepth = 3;
        /// <summary>
        /// Percentage of a parent's child total below which a child is merged into that parent's
        /// "other" slice.
        /// </summary>
        private double _otherThresholdPercent = 1.0;
        /// <summary>
        /// Largest number of regular slices one parent's arc gets. It applies per BuildRing call,
        /// so each parent has its own cap.
        /// </summary>
        private int _maxItemsPerRing = 20;

        // 描画用定数(中心/リング幅は Resize 時に再計算)
        private float _innerRadius;
        /// <summary>
        /// Radial thickness of one ring. Zero means the control is too small, and then OnPaint and
        /// HitTest do nothing.
        /// </summary>
        private float _ringWidth;

        // 描画オブジェクトはインスタンスで1回だけ作る(再描画ごとに生成しない)
        private Font _fontTitle;
        private Font _fontSize;
        private Font _fontHint;
        /// <summary>
        /// These are created lazily by EnsureDrawingObjects, so they do not exist until the first
        /// paint.
        /// </summary>
        private StringFormat _sfCenter;

        public SunburstChart()
        {
            this.DoubleBuffered = true;
            // ResizeRedraw repaints the whole surface on resize, and the buffering flags stop
            // flicker from the many filled paths.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
                          ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            // Falls back to white when no theme palette exists yet.
            this.BackColor = (clsTheme.Pal != null) ? clsTheme.Pal.CardBack : Color.White;
        }

        public DiskItem Root
        {
            get { return _root; }
            set
            {
                _root = value;
                _hovered = null;
                // The rebuild runs on every assignment, even when the same tree is assigned again.
                RebuildStructure();
            }
        }

        public int MaxDepth
        {
            get { return _maxDepth; }
            set
            {
                // Clamped to the range 1 to 5. For example, 0 becomes 1 and 9 becomes 5.
                _maxDepth = Math.Max(1, Math.Min(5, value));
                RebuildStructure();
            }
        }

        public double OtherThresholdPercent
        {
            get { return _otherThresholdPercent; }
            set
            {
                // A value of 0 turns off merging by size, because no child is smaller than zero
                // bytes. The cap can still force merging.
                _otherThresholdPercent = Math.Max(0.0, value);
                RebuildStructure();
            }
        }

        public int MaxItemsPerRing
        {
            get { return _maxItemsPerRing; }
            set
            {
                // At least one regular slice per parent. Every later child then goes into "other".
                _maxItemsPerRing = Math.Max(1, value);
                RebuildStructure();
            }
        }

        // セグメントクリックでそのフォルダへドリルダウンしたい場合に通知する。
        // IsOther=false かつ Item.IsDirectory の場合のみ発火。
        // (ファイル・「その他」セグメントでは発火しない)
        public event EventHandler<DiskItem> SegmentClicked;
        // マウスが乗ったセグメントに応じて通知
        public event EventHandler<DiskItem> HoverChanged;

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Radii depend on the control's width and height, so they must be recomputed before
            // the repaint.
            ApplyGeometry();
            Invalidate();
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            // The cached fonts take the family of this.Font. Dropping them here makes
            // EnsureDrawingObjects build them again on the next paint.
            DisposeFonts();
            Invalidate();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeFonts();
                if (_sfCenter != null) { _sfCenter.Dispose(); _sfCenter = null; }
            }
            base.Dispose(disposing);
        }

        private void DisposeFonts()
        {
            if (_fontTitle != null) { _fontTitle.Dispose(); _fontTitle = null; }
            if (_fontSize  != null) { _fontSize.Dispose();  _fontSize  = null; }
            if (_fontHint  != null) { _fontHint.Dispose();  _fontHint  = null; }
        }

        private void EnsureDrawingObjects()
        {
            // Point sizes are fixed. Only the font family follows the control's Font.
            if (_fontTitle == null)
                _fontTitle = new Font(this.Font.FontFamily, 10f, FontStyle.Bold);
            if (_fontSize == null)
                _fontSize = new Font(this.Font.FontFamily, 9f);
            if (_fontHint == null)
                _fontHint = new Font(this.Font.FontFamily, 10f);
            // Centred, single-line text with ellipsis trimming, so a long root name shrinks to fit
            // the centre disc.
            if (_sfCenter == null)
                _sfCenter = new StringFormat() {
                    Alignment = StringAlignment.Center,
                    LineAlignment = StringAlignment.Center,
                    Trimming = StringTrimming.EllipsisCharacter,
                    FormatFlags = StringFormatFlags.NoWrap,
                };
        }

        // テーマ変更時に呼ぶ(BackColor と「その他」色のみ再適用)
        public void RefreshTheme()
        {
            // Regular slices keep their colours because BasePalette is fixed. Only "other" slices
            // depend on the palette.
            this.BackColor = clsTheme.Pal.CardBack;
            foreach (var seg in _segments)
                if (seg.IsOther)
                    seg.FillColor = OtherColor;
            Invalidate();
        }

        private void RebuildStructure()
        {
            // The segments must exist before ApplyGeometry runs, because ApplyGeometry writes
            // radii into them.
            _segments = BuildSegments();
            ApplyGeometry();
            Invalidate();
        }

        private void ApplyGeometry()
        {
            // Radius of the whole chart, with an 8 px margin. For a 400x300 control, R = 150 - 8 =
            // 142.
            float R = Math.Min(Width, Height) / 2f - 8f;
            // Below a 40 px radius the chart is not drawn at all.
            if (R < 40f) { _innerRadius = 0; _ringWidth = 0; }
            else
            {
                _innerRadius = Math.Max(28f, R * 0.18f);
                // With R = 142, the inner radius is max(28, 25.56) = 28. With three rings,
                // ringWidth = (142 - 28) / 3 = 38.
                _ringWidth = (R - _innerRadius) / Math.Max(1, _maxDepth);
            }
            foreach (var seg in _segments)
            {
                // With the numbers above, a depth-1 slice spans radius 66 to 104.
                seg.InnerRadius = _innerRadius + _ringWidth * seg.Depth;
                seg.OuterRadius = _innerRadius + _ringWidth * (seg.Depth + 1);
            }
        }

        // relative-sizing(相対サイズ表示)のリング構造を構築する。
        // ルート直下の子(depth 0)を Root の円周 360° いっぱいに、各子の
        // 「親円周に占める比率」に比例した角度幅で並べる。
        // 孫(depth 1)以降も「親リング内の角度スパン」を親のサイズ比に
        // 比例して分配する。
        private List<ChartSegment> BuildSegments()
        {
            var list = new List<ChartSegment>();
            // No root, or a root with no size, gives an empty list. OnPaint still draws the centre
            // disc and the name.
            if (_root == null || _root.SizeBytes <= 0) return list;
            // Starts at twelve o'clock and covers the full circle. The hue argument -1 is never
            // read at depth 0, because that ring picks its own colours.
            BuildRing(list, _root, 0, -90f, 360f, _maxDepth, -1);
            return list;
        }

        private void BuildRing(List<ChartSegment> list, DiskItem parent, int depth,
            float startAngle, float sweep, int maxDepth, int baseHue)
        {
            // Stops at the depth limit. With maxDepth 3, only depths 0 to 2 are built.
            if (depth >= maxDepth) return;
            if (parent == null || parent.Children == null || parent.Children.Count == 0) return;
            if (parent.SizeBytes <= 0) return;

            // Sorts a copy, so the DiskItem's own Children order is left as it was.
            var children = new List<DiskItem>(parent.Children);
            // Sorted largest first, so the cap keeps the biggest children and colour order follows
            // size rank.
            children.Sort((a, b) => b.SizeBytes.CompareTo(a.SizeBytes));

            long total = 0;
            // Slices are shared out by the children's sum, not by parent.SizeBytes, so one
            // parent's slices together fill exactly its sweep.
            foreach (DiskItem c in children) total += c.SizeBytes;
            if (total <= 0) return;

            // For example, a total of 1000 bytes at 1% gives a limit of 10. Children of 600, 300,
            // 95 and 5 keep three slices, and 5 bytes go to "other" with a count of 1.
            double otherLimit = total * (_otherThresholdPercent / 100.0);
            var top = new List<DiskItem>();
            long otherSum = 0;
            int otherCount = 0;
            foreach (DiskItem c in children)
            {
                bool tooSmall = c.SizeBytes < otherLimit;
                // Once the cap is reached, every remaining child is merged, whatever its size.
                bool capReached = top.Count >= _maxItemsPerRing;
                if (tooSmall || capReached)
                {
                    otherSum += c.SizeBytes;
                    otherCount++;
                }
                else
                {
                    top.Add(c);
                }
            }

            float a = startAngle;
            int sIdx = 0;

            foreach (DiskItem c in top)
            {
                // Skipped children still advance sIdx, so a top-level colour always matches the
                // child's size rank.
                if (c.SizeBytes <= 0) { sIdx++; continue; }
                // For example, 600 of 1000 bytes in a 360 degree sweep gives a 216 degree slice.
                float slice = sweep * (float)((double)c.SizeBytes / (double)total);
                // Slices narrower than 0.01 degree are dropped. They are not drawn, do not move
                // the angle forward and are not added to "other".
                if (slice < 0.01f) { sIdx++; continue; }

                Color fill;
                int hue;
                if (depth == 0)
                {
                    // Top-level colours cycle through the palette by rank, so the 13th child
                    // reuses the first colour.
                    hue = sIdx % BasePalette.Length;
                    fill = BasePalette[hue];
                }
                else
                {
                    hue = baseHue;
                    // Descendants keep their top-level ancestor's hue and get lighter with depth.
                    // Math.Max stops the -1 starter value from being used as an index.
                    fill = ShiftLightness(BasePalette[Math.Max(0, hue) % BasePalette.Length], depth);
                }

                list.Add(new ChartSegment()
                {
                    Item = c,
                    Depth = depth,
                    StartAngle = a,
                    SweepAngle = slice,
                    FillColor = fill,
                    IsOther = false,
                });

                if (c.IsDirectory)
                    BuildRing(list, c, depth + 1, a, slice, maxDepth, hue);

                a += slice;
                sIdx++;
            }

            if (otherSum > 0 && otherCount > 0)
            {
                // The merged slice takes the leftover part at the end of the parent's arc, after
                // all regular slices.
                float slice = sweep * (float)((double)otherSum / (double)total);
                if (slice >= 0.01f)
                {
                    // Made-up item with the parent's path. Marking it as not a directory keeps it
                    // from being drilled into.
                    var dummy = new DiskItem()
                    {
                        Name = "(その他 " + otherCount.ToString() + " 件)",
                        FullPath = parent.FullPath,
                        IsDirectory = false,
                        SizeBytes = otherSum,
                    };
                    list.Add(new ChartSegment()
                    {
                        Item = dummy,
                        Depth = depth,
                        StartAngle = a,
                        SweepAngle = slice,
                        FillColor = OtherColor,
                        IsOther = true,
                    });
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
            // Clears with the current BackColor, which RefreshTheme may have changed.
            g.Clear(BackColor);

            EnsureDrawingObjects();
            clsTheme.Palette pal = clsTheme.Pal;
            float cx = Width / 2f;
            float cy = Height / 2f;

            // Without a root, only a centred prompt is shown.
            if (_root == null)
            {
                using (SolidBrush secondaryBrush = new SolidBrush(pal.TextSecondary))
                using (StringFormat hintSf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                    g.DrawString("フォルダを指定して [解析] を押してください。",
                        _fontHint, secondaryBrush, new RectangleF(0, 0, Width, Height), hintSf);
                return;
            }

            // Too small to draw, so even the centre disc and the title are skipped.
            if (_ringWidth <= 0) return;

            using (Pen bg = new Pen(BackColor, 1f))
            {
                // 各セグメント: 外周の弧→内周の弧(逆向き)の順にパスを作る
                foreach (var seg in _segments)
                {
                    float oD = seg.OuterRadius * 2f;
                    float iD = seg.InnerRadius * 2f;
                    RectangleF outerRect = new RectangleF(cx - seg.OuterRadius, cy - seg.OuterRadius, oD, oD);
                    RectangleF innerRect = new RectangleF(cx - seg.InnerRadius, cy - seg.InnerRadius, iD, iD);

                    using (var path = new GraphicsPath())
                    {
                        path.AddArc(outerRect, seg.StartAngle, seg.SweepAngle);
                        // Tracing the inner arc backwards joins the two arcs into the outline of
                        // one ring sector, which CloseFigure then seals.
                        path.AddArc(innerRect, seg.StartAngle + seg.SweepAngle, -seg.SweepAngle);
                        path.CloseFigure();

                        Color fill = seg.FillColor;
                        if (_hovered != null && ReferenceEquals(_hovered, seg))
                            fill = ControlPaint.Light(fill, 0.4f);

                        using (SolidBrush b = new SolidBrush(fill))
                            g.FillPath(b, path);
                        // Outlining each slice in the background colour leaves thin gaps between
                        // neighbouring slices.
                        g.DrawPath(bg, path);
                    }
                }
            }

            // 中央円(ルート名 + サイズ)
            float coreR = _innerRadius;
            // Drawn after the rings so the disc covers the hole at the middle.
            using (SolidBrush b = new SolidBrush(pal.CardBack))
                g.FillEllipse(b, cx - coreR, cy - coreR, coreR * 2f, coreR * 2f);
            using (Pen p = new Pen(pal.Border, 1f))
                g.DrawEllipse(p, cx - coreR, cy - coreR, coreR * 2f, coreR * 2f);

            // ルート名とサイズ
            string title = (_root.Name != null) ? _root.Name : "";
            string sizeLabel = SizeFormat.Format(_root.SizeBytes);
            using (SolidBrush titleBrush = new SolidBrush(pal.TextPrimary))
            using (SolidBrush subBrush   = new SolidBrush(pal.TextSecondary))
            {
                float titleH = _fontTitle.GetHeight(g);
                float sizeH  = _fontSize.GetHeight(g);
                // The title fills the band just above the centre line and the size fills the band
                // just below, each inset 4 px from the disc's edge.
                RectangleF titleRect = new RectangleF(cx - coreR + 4, cy - titleH, coreR * 2 - 8, titleH);
                RectangleF sizeRect  = new RectangleF(cx - coreR + 4, cy + 0,     coreR * 2 - 8, sizeH);
                g.DrawString(title, _fontTitle, titleBrush, titleRect, _sfCenter);
                g.DrawString(sizeLabel, _fontSize, subBrush, sizeRect, _sfCenter);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            ChartSegment hit = HitTest(e.X, e.Y);
            if (!ReferenceEquals(hit, _hovered))
            {
                _hovered = hit;
                Invalidate();
                // The handlers run only when the hovered segment changes. They receive null when
                // the mouse leaves all slices.
                if (HoverChanged != null) HoverChanged(this, hit != null ? hit.Item : null);
            }
            // The cursor is reset on every move. A hand shows only over folder slices that can be
            // drilled into.
            Cursor = (hit != null && !hit.IsOther && hit.Item.IsDirectory) ? Cursors.Hand : Cursors.Default;
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            if (_hovered != null)
            {
                _hovered = null;
                Invalidate();
                if (HoverChanged != null) HoverChanged(this, null);
            }
            Cursor = Cursors.Default;
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            // Only the left button drills down. Files, "other" slices and empty space are ignored.
            if (e.Button != MouseButtons.Left) return;
            ChartSegment hit = HitTest(e.X, e.Y);
            if (hit == null || hit.IsOther) return;
            if (hit.Item == null || !hit.Item.IsDirectory) return;
            if (SegmentClicked != null) SegmentClicked(this, hit.Item);
        }

        // クリック位置から該当セグメントを逆引き
        public ChartSegment HitTest(int x, int y)
        {
            // A zero ring width means nothing was drawn, so nothing can be hit.
            if (_ringWidth <= 0) return null;
            float cx = Width / 2f;
            float cy = Height / 2f;
            float dx = x - cx;
            float dy = y - cy;
            float dist = (float)Math.Sqrt(dx * dx + dy * dy);
            // Because screen y points down, Atan2 grows clockwise here, the same way as
            // StartAngle.
            float angle = (float)(Math.Atan2(dy, dx) * 180.0 / Math.PI);   // -180〜180

            foreach (var seg in _segments)
            {
                // Checks the ring first by distance, then the angle. Both radius limits count as
                // inside.
                if (dist < seg.InnerRadius || dist > seg.OuterRadius) continue;
                float ang = NormalizeDeg(angle);
                // For example, start -90 with a 120 degree sweep becomes start 270 and end 390.
                // Since 390 is past 360, the slice matches angles of 270 or more, or 30 or less.
                float start = NormalizeDeg(seg.StartAngle);
                float end = start + seg.SweepAngle;
                if (end <= 360f)
                {
                    if (ang >= start && ang <= end) return seg;
                }
                else
                {
                    if (ang >= start || ang <= end - 360f) return seg;
                }
            }
            return null;
        }

        private static float NormalizeDeg(float deg)
        {
            // The C# % operator keeps the sign, so -90 % 360 is -90, which the next line turns
            // into 270.
            float d = deg % 360f;
            if (d < 0f) d += 360f;
            return d;
        }

        private static Color ShiftLightness(Color c, int depth)
        {
            // Lighten by 0.18 at depth 1 and 0.36 at depth 2. From depth 3 on it stays at 0.5,
            // because 0.54 is capped.
            float amt = Math.Min(0.5f, 0.18f * depth);
            return ControlPaint.Light(c, amt);
        }
    }
}
