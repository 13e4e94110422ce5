/*
 * Shows a folder path as one horizontal row of links, one per level from the drive down, and
 * raises SegmentClicked with the full path stored in the clicked link's Tag. SetPath rebuilds the
 * row from scratch each time. Clear disposes the old children and their fonts, and TrySplit breaks
 * the path into display names and growing full paths. IsAtOrUnder marks levels above the scan root
 * for a different colour and tooltip. The last path and root are kept, so RefreshTheme can rebuild
 * the row with the palette's current colours, because the colour properties read clsTheme.Pal on
 * every access.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace WinDu
{
    // クリックされた階層のフルパス情報を関心側へ渡すためのイベント引数
    public class BreadcrumbClickedEventArgs : EventArgs
    {
        // クリックした階層のフルパス(LinkLabel.Tag で保持しているもの)
        public string AbsolutePath { get; private set; }
        public BreadcrumbClickedEventArgs(string path) { AbsolutePath = path; }
    }

    //===========================================================
    // ctlBreadcrumb : フォルダ階層をパンくずリスト風に表示するコントロール
    // ・現在地が [ドライブ] ▸ [階層1] ▸ [階層2]... の形で連なる
    // ・各 LinkLabel に Tag=フルパス をセットし、クリックで通知
    // ・はみ出しは FlowLayoutPanel の AutoScroll に任せる
    //===========================================================
    public class ctlBreadcrumb : UserControl
    {
        /// <summary>
        /// Owns the tooltip, so disposing the container in Dispose also disposes the tooltip.
        /// </summary>
        private readonly IContainer _components;

        // 子リンクを横一列に並べる本体
        private readonly FlowLayoutPanel _flow;
        // ToolTip は UserControl には自動では付かず、深い階層の名前が
        // 切れたときにフルパスを即座に見られる必要があるため Container に登録して保持する
        private readonly ToolTip _tip;

        // 文字の大きさは公開プロパティを設けず、コントロール見た目用の定数として保持する
        private const float FontSize       = 12F;
        /// <summary>
        /// The current level is drawn slightly larger (and in bold) than the link levels.
        /// </summary>
        private const float FontSizeCurrent = 12.5F;
        private const float FontSizeIcon    = 12.5F;

        // 配色は現テーマから都度取得する
        private static Color ColorBg => clsTheme.Pal.BreadcrumbBack;
        /// <summary>
        /// Each getter reads the palette when called, so controls built after a theme switch pick
        /// up the new colours.
        /// </summary>
        private static Color ColorLink => clsTheme.Pal.Accent;
        private static Color ColorLinkActive => clsTheme.Pal.Accent;
        private static Color ColorLinkAbove => clsTheme.Pal.LinkAbove;
        private static Color ColorLinkAboveActive => clsTheme.Pal.TextSecondary;
        private static Color ColorSep => clsTheme.Pal.TextSecondary;
        private static Color ColorCurrent => clsTheme.Pal.TextPrimary;
        private static Color ColorCurrentBack => clsTheme.Pal.CardBack;
        private static Color ColorCurrentBorder => clsTheme.Pal.Border;

        // セグメント(階層のリンク)がクリックされたときに発火。
        // 呼び出し側はこのイベントを受けて SetPath した上で再スキャンする。
        public event EventHandler<BreadcrumbClickedEventArgs> SegmentClicked;

        // 再描画時にテーマ再取得できるよう、最後に表示していた状態を保持する
        private string _lastFullPath;
        /// <summary>
        /// Kept only so RefreshTheme can call SetPath again with the same arguments.
        /// </summary>
        private string _lastScanRoot;

        public ctlBreadcrumb()
        {
            _components = new Container();

            // ちらつき防止のためダブルバッファ描画にする
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            // Applies the style flags set just above right away.
            this.UpdateStyles();
            this.BackColor = ColorBg;

            // 階層を横一列に並べ、はみ出したら横スクロールできるようにする
            _flow = new FlowLayoutPanel();
            _flow.Dock = DockStyle.Fill;
            _flow.FlowDirection = FlowDirection.LeftToRight;
            // With no wrapping, long paths stay on one line and scroll sideways.
            _flow.WrapContents = false;
            _flow.AutoScroll = true;
            _flow.BackColor = Color.Transparent;
            _flow.Padding = new Padding(0);
            _flow.Margin = new Padding(0);
            this.Controls.Add(_flow);

            // Short delays and ShowAlways let the full path appear quickly, even while the form is
            // inactive.
            _tip = new ToolTip(_components);
            _tip.InitialDelay = 400;
            _tip.ReshowDelay = 200;
            _tip.ShowAlways = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _components != null)
                _components.Dispose();
            base.Dispose(disposing);
        }

        // 子リンクの LinkClicked 購読を外し、子コントロールとそのフォントを破棄する
        public void Clear()
        {
            // まず購読を解除してから破棄する
            foreach (Control c in _flow.Controls)
            {
                // Handlers are detached before disposal so the old links no longer point back to
                // this control.
                LinkLabel link = c as LinkLabel;
                if (link != null)
                    link.LinkClicked -= Link_Clicked;
            }
            // The children are copied out first because Controls.Clear empties the collection that
            // the disposal loop needs.
            Control[] old = new Control[_flow.Controls.Count];
            _flow.Controls.CopyTo(old, 0);
            _flow.Controls.Clear();
            foreach (Control c in old)
            {
                // The Font reference is taken before Dispose so it can still be freed afterward.
                // Each builder creates a new Font per child.
                Font f = c.Font;   // 子ごとに作った独自のフォントなので破棄する
                // Removes the tooltip entry so the tooltip stops tracking the control being
                // disposed.
                _tip.SetToolTip(c, null);
                c.Dispose();
                if (f != null) f.Dispose();
            }
        }

        // テーマ変更で Pal のプロパティ get が新値を返すようになるので、
        // 直近の表示状態を SetPath で再描画するだけで色が反映される
        public void RefreshTheme()
        {
            this.BackColor = ColorBg;
            _flow.BackColor = Color.Transparent;
            // Does nothing when no path has been shown yet.
            if (!string.IsNullOrEmpty(_lastFullPath))
                SetPath(_lastFullPath, _lastScanRoot);
        }

        //-----------------------------------------------------------
        // SetPath : 指定フルパスに対する階層リンクを構築する
        // 先頭にフォルダアイコン、続いてドライブ(ルート)、その後に [名称] ▸ [名称] ... と
        // 階層ごとに 1 つの LinkLabel を置き、すべてに Tag=その階層のフルパスを設定。
        // 階層間には区切り ▸ を挟む。末尾は現在地扱い(リンクにしない)。
        //-----------------------------------------------------------
        public void SetPath(string currentFullPath, string scanRootPath)
        {
            // Stored before any early return, so even an empty path is remembered.
            _lastFullPath = currentFullPath;
            _lastScanRoot = scanRootPath;

            this.BackColor = ColorBg;
            // Layout is suspended while children are swapped. The finally block resumes it even
            // when a return below ends early.
            _flow.SuspendLayout();
            try
            {
                Clear();

                // An empty path leaves the row blank after Clear.
                if (string.IsNullOrEmpty(currentFullPath)) return;

                string[] displays, absolutePaths;
                // A path that cannot be split also leaves the row blank.
                if (!TrySplit(currentFullPath, out displays, out absolutePaths)) return;

                _flow.Controls.Add(BuildIcon());

                // スキャン対象フルパスの正規化済みキャッシュ(「ツリー外」判定用)
                string scanRootNorm = NormalizeForCompare(scanRootPath);

                for (int i = 0; i < displays.Length; i++)
                {
                    // The deepest level becomes a static, boxed label. Every earlier level is a
                    // link followed by a separator, so no separator trails the row.
                    bool isCurrentTop = (i == displays.Length - 1);
                    if (isCurrentTop)
                    {
                        // 現在地は強調した静的ラベルにする
                        _flow.Controls.Add(BuildCurrentLabel(displays[i]));
                    }
                    else
                    {
                        // スキャンルートより上の階層は別色で表示する。クリックすると再スキャンされる。
                        bool aboveRoot = !string.IsNullOrEmpty(scanRootNorm)
                                      && !IsAtOrUnder(absolutePaths[i], scanRootNorm);
                        // Levels count as above the root only when a scan root was given and the
                        // level is not that root or inside it.
                        _flow.Controls.Add(BuildLinkLabel(displays[i], absolutePaths[i], aboveRoot));
                        _flow.Controls.Add(BuildSeparator());
                    }
                }
            }
            finally
            {
                _flow.ResumeLayout();
            }
        }

        // --- 子コントロール生成 ---

        private static Label BuildIcon()
        {
            // Uses an emoji font so the folder glyph renders in colour. This Font is freed by
            // Clear along with the others.
            return new Label
            {
                Text = "📁", AutoSize = true, Font = new Font("Segoe UI Emoji", FontSizeIcon),
                Margin = new Padding(0, 4, 6, 4), Padding = new Padding(0),
            };
        }

        private LinkLabel BuildLinkLabel(string text, string absolutePath, bool aboveRoot)
        {
            LinkLabel link = new LinkLabel();
            link.Text = text;
            link.AutoSize = true;
            link.Font = new Font("Yu Gothic UI", FontSize);
            link.Margin = new Padding(2, 5, 2, 5);
            link.Padding = new Padding(3, 1, 3, 1);
            link.LinkBehavior = LinkBehavior.HoverUnderline;
            // Link_Clicked reads this path back when the link is clicked.
            link.Tag = absolutePath;   // フルパスをここで保持(Link_Clicked で参照)
            link.LinkColor = aboveRoot ? ColorLinkAbove : ColorLink;
            link.ActiveLinkColor = aboveRoot ? ColorLinkAboveActive : ColorLinkActive;
            link.Cursor = Cursors.Hand;

            if (aboveRoot)
            {
                // Levels outside the tree get a tooltip noting that clicking starts a rescan.
                _tip.SetToolTip(link, absolutePath + "\n(ツリー外: クリックで再スキャン)");
            }
            else
            {
                // 名前が切れて見えても常に全文が見えるようにする
                _tip.SetToolTip(link, absolutePath);
            }
            // Clear detaches this handler before the link is disposed.
            link.LinkClicked += Link_Clicked;
            return link;
        }

        private static Label BuildSeparator()
        {
            return new Label
            {
                Text = "▸", AutoSize = true, Font = new Font("Yu Gothic UI", FontSize),
                ForeColor = ColorSep, Margin = new Padding(0, 5, 0, 5), Padding = new Padding(0),
            };
        }

        private static Label BuildCurrentLabel(string text)
        {
            return new Label
            {
                Text = text, AutoSize = true, Font = new Font("Yu Gothic UI", FontSizeCurrent, FontStyle.Bold),
                ForeColor = ColorCurrent, Margin = new Padding(2, 4, 2, 4), Padding = new Padding(4, 1, 4, 1),
                BackColor = ColorCurrentBack, BorderStyle = BorderStyle.FixedSingle,
            };
        }

        private void Link_Clicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            LinkLabel link = sender as LinkLabel;
            if (link == null) return;
            // Links with a missing or empty Tag raise nothing.
            string absolutePath = link.Tag as string;
            if (string.IsNullOrEmpty(absolutePath)) return;
            if (SegmentClicked != null)
                SegmentClicked(this, new BreadcrumbClickedEventArgs(absolutePath));
        }

        // フルパス文字列をドライブルートからの各階層に分解する。
        // 1つ目の要素は「ドライブ」(例: C:)、以降はその配下の
        // 各階層の名称で構成する。absolutePaths[i] は i 番目の要素(displays[i])を
        // 含む階層のフルパス。分割に失敗した場合は false を返す。
        private static bool TrySplit(string fullPath, out string[] segments, out string[] absolutePaths)
        {
            segments = null;
            absolutePaths = null;
            try
            {
                // Trailing separators are removed first. For example, "C:\Users\foo\" becomes
                // "C:\Users\foo".
                string path = fullPath.TrimEnd(new[] { '\\', '/' });
                if (string.IsNullOrEmpty(path)) return false;

                // A separator is appended so a bare drive such as "C:" still yields the root
                // "C:\".
                string pathRoot = Path.GetPathRoot(path + Path.DirectorySeparatorChar);
                // Paths with no root are shown as one level holding the whole string.
                if (string.IsNullOrEmpty(pathRoot))
                {
                    // ドライブルートとみなせない場合はそのまま1つとして返す
                    segments = new[] { path };
                    absolutePaths = new[] { path };
                    return true;
                }

                // "C:\" -> "C:" のようにドライブレター部分(末尾の \ を除く)を取る
                string root = pathRoot.TrimEnd(new[] { '\\', '/' });
                // Keeps the untrimmed root if trimming left nothing.
                if (root.Length == 0) root = pathRoot;

                // The part after the root. For "C:\Users\foo" with root "C:\" this gives
                // "Users\foo".
                string rest = path.Length > pathRoot.Length
                    ? path.Substring(pathRoot.Length)
                    : "";

                string[] segs = rest.Length > 0
                    ? rest.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries)
                    : new string[0];

                segments = new string[1 + segs.Length];
                absolutePaths = new string[1 + segs.Length];
                segments[0] = root;
                absolutePaths[0] = root;   // ドライブまで戻れるよう Tag=ドライブのパス
                string acc = root;
                for (int i = 0; i < segs.Length; i++)
                {
                    // Builds growing paths, so the result is displays [C:, Users, foo] and paths
                    // [C:, C:\Users, C:\Users\foo].
                    acc = acc + "\\" + segs[i];
                    segments[i + 1] = segs[i];
                    absolutePaths[i + 1] = acc;
                }
                return true;
            }
            catch
            {
                // Any exception while splitting is reported as failure, which leaves the row
                // empty.
                return false;
            }
        }

        // 比較用に DiskScanner.NormalizePath で正規化し、小文字化したフルパスを返す。
        // ツリー外階層の判定にのみ使う。
        private static string NormalizeForCompare(string p)
        {
            // Lower-casing makes the comparison ignore case on both sides.
            return DiskScanner.NormalizePath(p).ToLowerInvariant();
        }

        // p が正規化済みベース自体かその配下か(ツリー外階層の判別に使う)
        private static bool IsAtOrUnder(string p, string baseNorm)
        {
            if (string.IsNullOrEmpty(p) || string.IsNullOrEmpty(baseNorm)) return false;
            string pn = NormalizeForCompare(p);
            if (pn == baseNorm) return true;
            // The separator stops false prefix matches. For example, base "c:\data" does not match
            // "c:\database", but it does match "c:\data\x".
            string baseWithSep = baseNorm.EndsWith("\\") ? baseNorm : baseNorm + "\\";
            return pn.StartsWith(baseWithSep, StringComparison.Ordinal);
        }
    }
}
