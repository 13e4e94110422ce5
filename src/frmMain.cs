/*
 * Runs the main window of a folder-size viewer. The constructor loads settings and the theme, and
 * Load restores the saved layout. Each scan runs on a thread-pool task with a floating progress
 * window, and the resulting DiskItem tree is bound to two virtual-mode grids, a sunburst chart and
 * a breadcrumb. _scanRoot holds the whole scanned tree and _currentView the node on display, while
 * _cts is non-null only while a scan runs and is the flag every navigation path checks. Navigation
 * first looks the path up in the existing tree through FindByPath and rescans only when it is not
 * found; a rescanned subfolder is grafted back so its ancestors stay reachable. Closing writes
 * window, splitter, column and theme state back to settings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace WinDu
{
    /// <summary>
    /// WinDu メイン画面
    /// </summary>
    public class frmMain : Form
    {
        /// <summary>
        /// Loaded once in the constructor, read during Load, and written back on close and whenever
        /// the theme or depth menu changes.
        /// </summary>
        private readonly Settings _settings;
        /// <summary>
        /// Receives a Push after every finished scan and every navigation with addHistory set; Back
        /// returns null when there is nothing to return to.
        /// </summary>
        private readonly NavigationHistory _history = new NavigationHistory();

        // データ
        private DiskItem _scanRoot;                 // 解析した対象フォルダ(ルート)
        /// <summary>
        /// Null until the first result is bound, and many handlers return early on null. It points
        /// either at a node inside _scanRoot or at _scanRoot itself.
        /// </summary>
        private DiskItem _currentView;              // 現在サンバーストの中心に据えているフォルダ
        /// <summary>
        /// Non-null only from the start of StartScanAsync until its finally block. StartScanAsync,
        /// NavigateTo, UpdateNavButtons and UpdateScanStatusLabel all treat it as the "scan in
        /// progress" flag.
        /// </summary>
        private CancellationTokenSource _cts;
        /// <summary>
        /// Taken in UTC and later subtracted from UtcNow, so the elapsed time shown is not shifted
        /// by local time-zone changes.
        /// </summary>
        private DateTime _scanStartedUtc;
        /// <summary>
        /// Ticks every 500 ms during a scan, so the elapsed time keeps advancing even when the
        /// scanner sends no progress report.
        /// </summary>
        private System.Windows.Forms.Timer _statusTimer;
        /// <summary>
        /// The most recent report from the scanner. It is reset to default at scan start so counts
        /// from an earlier scan do not show.
        /// </summary>
        private ScanProgress _lastProgress;
        private frmScanProgress _splash;            // スキャン中に表示するフローティング進捗ウィンドウ

        /// <summary>
        /// Settings and the theme are set up before the controls are created. The controls get
        /// their theme colours later, in Load, through clsTheme.Apply.
        /// </summary>
        public frmMain()
        {
            _settings = Settings.Load();
            clsTheme.Initialize(clsTheme.Parse(_settings.Theme));

            InitializeComponent();
        }

        // === 初期化 ===

        private void FrmMain_Load(object sender, EventArgs e)
        {
            // The menus are built before the Update*MenuChecks calls below, because those only
            // touch items that already exist.
            BuildThemeMenu();
            BuildDepthMenu();
            WireUpTooltips();

            // ウインドウ位置・サイズ
            if (_settings.WindowW > 200 && _settings.WindowH > 200)
            {
                // A saved size of 200 px or less in either direction counts as invalid, and the
                // window then keeps its default size. int.MinValue in X or Y marks a position that
                // was never saved, and in that case only the size is restored.
                StartPosition = FormStartPosition.Manual;
                Size = new System.Drawing.Size(_settings.WindowW, _settings.WindowH);
                if (_settings.WindowX != int.MinValue && _settings.WindowY != int.MinValue)
                {
                    Location = new System.Drawing.Point(_settings.WindowX, _settings.WindowY);
                    EnsureOnScreen();
                }
            }
            // Maximizing after the normal bounds are set lets a later restore return to the saved
            // size.
            if (_settings.WindowMaximized)
            {
                WindowState = FormWindowState.Maximized;
            }

            // 分割位置
            try { splitMain.SplitterDistance = Math.Max(160, _settings.BottomSplitterDistance); } catch { }
            // Both distances are floored at 160 px. SplitterDistance throws when the value does
            // not fit the current panel sizes, so failures are swallowed and the layout defaults
            // remain.
            try { splitTop.SplitterDistance = Math.Max(160, _settings.SplitterDistance); } catch { }

            // 列幅
            ApplyColumnWidths(gridFolders, _settings.FolderColumnWidths);
            // ApplyColumnWidths ignores a saved list whose entry count differs from the grid's
            // column count.
            ApplyColumnWidths(gridDetails, _settings.DetailColumnWidths);

            // サンバースト設定
            sunburst.MaxDepth = Math.Max(1, Math.Min(3, _settings.SunburstDepth));
            // MaxDepth was clamped to 1–3 just above, matching the depth menu. The threshold and
            // the per-ring item cap are passed through as stored.
            sunburst.OtherThresholdPercent = _settings.OtherThresholdPercent;
            sunburst.MaxItemsPerRing = _settings.MaxItems;

            // The same refresh sequence as OnThemeChanged, except for the icon cache reset and the
            // grid and chart invalidations.
            clsTheme.Apply(this);
            clsTheme.ApplyContextMenu(ctxItem);
            clsTheme.ApplyContextMenu(ctxTheme);
            clsTheme.ApplyContextMenu(ctxDepth);
            breadcrumb.RefreshTheme();
            UpdateThemeMenuChecks();
            UpdateThemeButtonText();
            UpdateDepthMenuChecks();
            UpdateDepthButtonText();
            ApplyIcons();
            // Both are static events and would keep a reference to this form, so FormClosing
            // unsubscribes them.
            clsTheme.Changed += OnThemeChanged;
            Microsoft.Win32.SystemEvents.UserPreferenceChanged += OnUserPreferenceChanged;

            // Created here but started only by StartScanAsync, and stopped in its finally block.
            _statusTimer = new System.Windows.Forms.Timer { Interval = 500 };
            _statusTimer.Tick += (_, __) => UpdateScanStatusLabel();

            // フォルダ未指定(解析未実行)で起動する。設定で「前回のフォルダを読み込む」
            // がオンの場合のみ前回パスを復元する (解析完了ファイルはキャッシュ保持しない)。
            if (_settings.LoadLastOnStartup && !string.IsNullOrEmpty(_settings.LastFolder))
                txtPath.Text = _settings.LastFolder;
            else
                txtPath.Text = "";
        }

        /// <summary>
        /// Clamps the restored bounds into the working area of the screen nearest the window. For
        /// example, with a 0,0–1920×1040 area, a window 1200 wide saved at x=2500 gets x = max(0,
        /// min(2500, 1920−1200)) = 720. A window larger than the area is first shrunk to the area's
        /// size.
        /// </summary>
        private void EnsureOnScreen()
        {
            // 保存座標が別モニタの未接続領域に残っていてもメインが見えなくなるのを防ぐ。
            // 作業領域内に収まるようにクランプする。
            var bounds = Screen.GetWorkingArea(this.Bounds);
            int w = Math.Min(this.Width, bounds.Width);
            int h = Math.Min(this.Height, bounds.Height);
            int x = this.Left;
            int y = this.Top;
            // Returns without changes when the window already lies fully inside the area and was
            // not shrunk.
            if (x >= bounds.Left && y >= bounds.Top && x + w <= bounds.Right && y + h <= bounds.Bottom
                && w == this.Width && h == this.Height) return;
            // Each coordinate is pulled to at most right/bottom minus size, then to at least
            // left/top, so the left/top edge wins if the two conflict.
            x = Math.Max(bounds.Left, Math.Min(x, bounds.Right - w));
            y = Math.Max(bounds.Top, Math.Min(y, bounds.Bottom - h));
            this.Size = new System.Drawing.Size(w, h);
            this.Location = new System.Drawing.Point(x, y);
        }

        /// <summary>
        /// Cancels any running scan first. StartScanAsync's finally and post-await code check
        /// IsDisposed, so they tolerate the form going away.
        /// </summary>
        private void FrmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            try { _cts?.Cancel(); } catch { }
            clsTheme.Changed -= OnThemeChanged;
            Microsoft.Win32.SystemEvents.UserPreferenceChanged -= OnUserPreferenceChanged;

            // Settings are saved on close even if a scan was still running.
            _settings.Theme = clsTheme.Current.ToString();
            _settings.LastFolder = txtPath.Text?.Trim() ?? "";
            _settings.WindowMaximized = (WindowState == FormWindowState.Maximized);
            // Bounds are saved only in the Normal state. A maximized or minimized window would
            // report its maximized or minimized bounds, so the previously saved normal bounds are
            // kept instead.
            if (WindowState == FormWindowState.Normal)
            {
                _settings.WindowX = Location.X;
                _settings.WindowY = Location.Y;
                _settings.WindowW = Size.Width;
                _settings.WindowH = Size.Height;
            }
            try { _settings.SplitterDistance = splitTop.SplitterDistance; } catch { }
            try { _settings.BottomSplitterDistance = splitMain.SplitterDistance; } catch { }
            _settings.FolderColumnWidths = ExtractColumnWidths(gridFolders);
            _settings.DetailColumnWidths = ExtractColumnWidths(gridDetails);
            // Persists everything gathered above in one write.
            _settings.Save();
        }

        // === 入力・操作 ===

        private void TxtPath_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                // Stops the Enter keystroke from reaching the single-line text box (which would
                // beep), then runs the same path as the Scan button.
                e.SuppressKeyPress = true;
                BtnScan_Click(sender, EventArgs.Empty);
            }
        }

        private void BtnBrowse_Click(object sender, EventArgs e)
        {
            string cur = txtPath.Text?.Trim();
            // Pre-selects the typed folder only when it exists; otherwise the dialog keeps its own
            // starting folder.
            if (!string.IsNullOrEmpty(cur) && Directory.Exists(cur))
                dlgFolder.SelectedPath = cur;
            if (dlgFolder.ShowDialog(this) == DialogResult.OK)
                txtPath.Text = dlgFolder.SelectedPath;
        }

        private void BtnScan_Click(object sender, EventArgs e)
        {
            string path = txtPath.Text?.Trim();
            // Rejects an empty or non-existent path before any scan state is touched.
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
            {
                MessageBox.Show(this, "存在するフォルダのパスを入力してください。", "WinDu", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // Not awaited. The handler returns at the first await inside StartScanAsync, and the
            // rest of the scan handling resumes on the UI thread.
            StartScanAsync(path);
        }

        private void BtnBack_Click(object sender, EventArgs e)
        {
            string p = _history.Back();
            if (p == null) return;
            // addHistory is false so that stepping back does not push the same path onto the
            // history again.
            NavigateTo(p, addHistory: false);
        }

        private void BtnUp_Click(object sender, EventArgs e)
        {
            if (_currentView == null) return;
            // The parent comes from the file system, not from the tree, so it can lie above
            // _scanRoot. NavigateTo then falls through to a fresh scan of that parent.
            string parent = TryGetParentPath(_currentView.FullPath);
            if (parent == null) return;
            NavigateTo(parent, addHistory: true);
        }

        private void BtnRefresh_Click(object sender, EventArgs e)
        {
            if (_currentView == null)
            {
                // With nothing on display, Refresh behaves like Scan and uses the text box path.
                BtnScan_Click(sender, e);
                return;
            }
            // Rescans only the displayed folder. When it lies inside the tree, the result is
            // grafted back in place by TryGraftIntoTree.
            StartScanAsync(_currentView.FullPath);
        }

        private void BtnCsv_Click(object sender, EventArgs e)
        {
            ExportCurrentToCsv();
        }

        // === スキャン実行 ===

        private async Task StartScanAsync(string path)
        {
            // Only one scan at a time: a non-null _cts means one is already running.
            if (_cts != null) { MessageBox.Show(this, "既にスキャン中です。", "WinDu", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }

            _cts = new CancellationTokenSource();
            // The scanner keeps running totals and PartialRoot, which are read after the await for
            // the status text and for a cancelled scan.
            var scanner = new DiskScanner(_settings.IncludeHidden, _settings.IncludeSystem);

            SetScanningUi(scanning: true);
            _scanStartedUtc = DateTime.UtcNow;
            _lastProgress = default(ScanProgress);
            _statusTimer.Start();

            // 解析状況を示すフローティング進捗ウィンドウ。
            // スキャンはスレッドプール上で走るため UI スレッドは常に処理できる。
            _splash = new frmScanProgress();
            _splash.SetTarget(path);
            _splash.UpdateProgress(null, 0, 0, 0, 0, TimeSpan.Zero);
            // Cancel requests from the progress window cancel _cts. The handler is unhooked in the
            // finally block before the window is disposed.
            _splash.CancelRequested += Splash_CancelRequested;
            _splash.Show(this);
            clsTheme.Apply(_splash); // 親フォームの現テーマへ合わせる

            // Progress<T> is created on the UI thread, so its callback runs there and can touch
            // controls directly. Each report is stored and the labels are refreshed at once,
            // without waiting for the next timer tick.
            var progress = new Progress<ScanProgress>(p => { _lastProgress = p; UpdateScanStatusLabel(); });
            var token = _cts.Token;

            DiskItem result = null;
            bool cancelled = false;
            string error = null;
            try
            {
                // The token is also passed to Task.Run, so a cancellation before the delegate
                // starts also ends in the OperationCanceledException branch.
                result = await Task.Run(() => scanner.Scan(path, token, progress), token);
            }
            catch (OperationCanceledException)
            {
                // 中断されても、それまでに解析済みの分は利用できる (中断時の途中経過)。
                cancelled = true;
                // PartialRoot may be null if cancellation came before any node was built; result
                // then stays null and only the status line changes.
                result = scanner.PartialRoot;
            }
            catch (Exception ex)
            {
                // Any other failure leaves result null. The message is shown after cleanup, and
                // the current view and history are left untouched.
                error = ex.Message;
            }
            finally
            {
                // The form may have been closed mid-scan, so every cleanup step tolerates
                // ObjectDisposedException.
                try { _statusTimer?.Stop(); } catch (ObjectDisposedException) { }
                if (!IsDisposed && !Disposing)
                {
                    // _cts is still set at this point, so UpdateNavButtons inside keeps Back/Up
                    // disabled. They are re-evaluated at the UpdateNavButtons call after _cts is
                    // cleared.
                    try { SetScanningUi(scanning: false); } catch (ObjectDisposedException) { }
                }

                // 解析結果はキャッシュに保存しない (アプリ終了で消える)。解析完了で自動クローズ。
                if (_splash != null)
                {
                    try { _splash.CancelRequested -= Splash_CancelRequested; } catch (ObjectDisposedException) { }
                    try { _splash.RequestClose(); } catch (ObjectDisposedException) { }
                    try { _splash.Dispose(); } catch (ObjectDisposedException) { }
                    // Nulling the field makes UpdateScanStatusLabel and OnThemeChanged skip the
                    // closed window.
                    _splash = null;
                }

                if (_cts != null)
                {
                    try { _cts.Dispose(); } catch (ObjectDisposedException) { }
                    // From here on the form counts as idle for NavigateTo and UpdateNavButtons.
                    _cts = null;
                }
            }

            // If the form was closed during the scan, none of the UI below is updated.
            if (IsDisposed || Disposing) return;

            UpdateNavButtons();

            if (error != null)
            {
                lblStatus.Text = "エラー: " + error;
                MessageBox.Show(this, error, "WinDu - スキャンエラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (result != null)
            {
                // ドリルダウン解析はルート配下の該当ノードへ差し込む。Up/History でルートへ戻れるように保つ。
                if (!TryGraftIntoTree(result))
                {
                    // The graft fails on a first scan, on a rescan of the root itself, or for a
                    // path outside the current tree; the result then becomes the new whole tree.
                    _scanRoot = result;
                }
                // The text box and history take the result's own FullPath, which is the scanner's
                // form of the path.
                txtPath.Text = result.FullPath;
                _history.Push(result.FullPath);
                BindView(result);
            }

            string state = cancelled ? "解析を中断しました (途中経過): " : "解析完了: ";
            // Totals come from this scanner only, so after a graft they describe the rescanned
            // subtree, not the whole tree.
            lblStatus.Text = state + $"{scanner.TotalFiles:N0} ファイル / {scanner.TotalFolders:N0} フォルダ / " +
                             SizeFormat.Format(scanner.TotalBytes) +
                             (scanner.Skipped > 0 ? $" / スキップ {scanner.Skipped:N0} 件" : "");
            // Clears the live counters that UpdateScanStatusLabel wrote during the scan.
            lblScanInfo.Text = "";
        }

        /// <summary>
        /// ドリルダウン再解析で得たサブツリーを、既存ツリーの対応ノードへ差し込む。
        /// 差し込んだ分だけ祖先ノードのサイズを補正し、ルートへ戻る(Up/History)経路を保つ。
        /// 親に紐づけられない(未解析の新規シーケンス等)場合は false を返す。
        /// </summary>
        private bool TryGraftIntoTree(DiskItem result)
        {
            // Refusing the root itself sends a root rescan to the replace-the-tree branch in
            // StartScanAsync.
            if (_scanRoot == null || ReferenceEquals(result, _scanRoot)) return false;

            var old = FindByPath(_scanRoot, result.FullPath);
            // The old node must be a non-root, non-link directory; files and links are never
            // replaced.
            if (old == null || old.Parent == null || old.IsLink || !old.IsDirectory) return false;

            var parent = old.Parent;
            // IndexOf compares references here, so the node found by path must still be the one
            // held in its parent's list.
            int idx = parent.Children.IndexOf(old);
            if (idx < 0) return false;

            parent.Children[idx] = result;
            result.Parent = parent;
            // The name is taken from the old node so the breadcrumb and grids keep the same
            // spelling as before.
            result.Name = old.Name; // 表記と実パスの微差(大小文字・長いパス)を吸収

            // The deltas are applied to every ancestor up to the root. For example, an old size of
            // 2 GB and a new size of 3 GB add 1 GB to the parent, grandparent and root; a shrunk
            // folder gives negative deltas.
            long dSize = result.SizeBytes - old.SizeBytes;
            int dFiles = result.FileCount - old.FileCount;
            int dFolders = result.FolderCount - old.FolderCount;
            for (var a = parent; a != null; a = a.Parent)
            {
                a.SizeBytes += dSize;
                a.FileCount += dFiles;
                a.FolderCount += dFolders;
                // An incomplete rescan marks all ancestors incomplete; this loop never clears the
                // flag.
                if (result.IsIncomplete) a.IsIncomplete = true;
            }
            return true;
        }

        private void SetScanningUi(bool scanning)
        {
            // Back and Up are not set here; UpdateNavButtons at the end decides them from _cts and
            // the history.
            btnScan.Enabled = !scanning;
            btnBrowse.Enabled = !scanning;
            btnRefresh.Enabled = !scanning;
            btnCsv.Enabled = !scanning;
            btnDepth.Enabled = !scanning;
            txtPath.ReadOnly = scanning;
            breadcrumb.Enabled = !scanning;
            progressScan.Visible = scanning;
            // Only the start text is set here; the finish text is written by StartScanAsync.
            if (scanning) lblStatus.Text = "解析中...";
            UpdateNavButtons();
        }

        private void UpdateNavButtons()
        {
            bool scanning = (_cts != null);
            btnBack.Enabled = !scanning && _currentView != null && _history.CanGoBack;
            // Up is enabled whenever a file-system parent exists, even above the scanned root,
            // because NavigateTo can rescan it.
            btnUp.Enabled = !scanning && _currentView != null && TryGetParentPath(_currentView.FullPath) != null;
        }

        /// <summary>
        /// Driven by both the 500 ms timer and each progress report, and does nothing once _cts is
        /// cleared.
        /// </summary>
        private void UpdateScanStatusLabel()
        {
            if (_cts == null) return;
            var elapsed = DateTime.UtcNow - _scanStartedUtc;
            // Under a minute it shows tenths, for example 9.5 → "9.5 秒". From a minute on it shows
            // whole minutes and zero-padded seconds, for example 75.3 s → "1 分 15 秒".
            string elapsedStr = elapsed.TotalSeconds < 60
                ? $"{elapsed.TotalSeconds:0.0} 秒"
                : $"{(int)elapsed.TotalMinutes} 分 {elapsed.Seconds:00} 秒";

            lblScanInfo.Text = $"{_lastProgress.TotalFiles:N0} ファイル / {_lastProgress.TotalFolders:N0} フォルダ / " +
                               SizeFormat.Format(_lastProgress.TotalBytes) +
                               (_lastProgress.Skipped > 0 ? $" / スキップ {_lastProgress.Skipped:N0}" : "") +
                               "   経過 " + elapsedStr;

            // ステータスバーには現在走査中のパスを短縮表示
            string cur = _lastProgress.CurrentPath;
            if (!string.IsNullOrEmpty(cur))
            {
                // Paths over 80 characters keep their last 77 characters behind "...", so the
                // label stays at 80 and the end of the path stays visible.
                string disp = cur.Length > 80 ? "..." + cur.Substring(cur.Length - 77) : cur;
                lblStatus.Text = "解析中: " + disp;
            }

            // フローティング進捗ウィンドウへも同じ情報を反映。
            _splash?.UpdateProgress(_lastProgress.CurrentPath,
                _lastProgress.TotalFiles, _lastProgress.TotalFolders, _lastProgress.TotalBytes,
                _lastProgress.Skipped, elapsed);
        }

        /// <summary>
        /// The exception from Cancel is swallowed so a cancel click racing with scan cleanup cannot
        /// fault the UI.
        /// </summary>
        private void Splash_CancelRequested(object sender, EventArgs e)
        {
            try { _cts?.Cancel(); } catch { }
        }

        // === テーマ ===

        private void BtnTheme_Click(object sender, EventArgs e)
        {
            // Opens the menu at the button's bottom-left corner, in screen coordinates.
            var pt = btnTheme.PointToScreen(new System.Drawing.Point(0, btnTheme.Height));
            ctxTheme.Show(pt);
        }

        private void MnuTheme_Click(object sender, EventArgs e)
        {
            if (!(sender is ToolStripMenuItem mi)) return;
            // The Tag holds the AppTheme value set in BuildThemeMenu; separators and other items
            // are ignored.
            if (!(mi.Tag is AppTheme theme)) return;

            clsTheme.SetTheme(theme);
            // Saved immediately, not only on close, and taken from clsTheme.Current after the
            // change.
            _settings.Theme = clsTheme.Current.ToString();
            _settings.Save();
        }

        private void OnUserPreferenceChanged(object sender, Microsoft.Win32.UserPreferenceChangedEventArgs e)
        {
            // OS changes are followed only when the System theme is active, and only for the three
            // listed preference categories.
            if (clsTheme.Current != AppTheme.System) return;
            if (e.Category != Microsoft.Win32.UserPreferenceCategory.General &&
                e.Category != Microsoft.Win32.UserPreferenceCategory.Color &&
                e.Category != Microsoft.Win32.UserPreferenceCategory.Accessibility) return;

            if (IsDisposed) return;
            if (!IsHandleCreated) return;
            // The update is deferred to the form's message loop through BeginInvoke. BeginInvoke
            // needs a created window handle, hence the checks above.
            this.BeginInvoke((Action)(() => clsTheme.SetTheme(AppTheme.System)));
        }

        private void OnThemeChanged(object sender, EventArgs e)
        {
            clsTheme.Apply(this);
            clsTheme.ApplyContextMenu(ctxItem);
            clsTheme.ApplyContextMenu(ctxTheme);
            clsTheme.ApplyContextMenu(ctxDepth);
            breadcrumb.RefreshTheme();
            UpdateThemeMenuChecks();
            UpdateThemeButtonText();
            UpdateDepthMenuChecks();
            UpdateDepthButtonText();
            // The icon cache is reset before ApplyIcons so the buttons get images rebuilt for the
            // new palette.
            clsIcons.ResetCache();
            ApplyIcons();
            // Repainting re-runs CellFormatting, which reads clsTheme.Pal.ErrorRowFore for marked
            // rows.
            gridFolders.Invalidate();
            gridDetails.Invalidate();
            sunburst.RefreshTheme();
            if (_splash != null)
            {
                clsTheme.Apply(_splash);
                _splash.RefreshIcons();
            }
        }

        private void UpdateThemeMenuChecks()
        {
            foreach (ToolStripItem ti in ctxTheme.Items)
            {
                if (ti is ToolStripMenuItem mi && mi.Tag is AppTheme t)
                    mi.Checked = (t == clsTheme.Current);
            }
        }

        private void BuildThemeMenu()
        {
            ctxTheme.Items.Clear();
            AppTheme[] all =
            {
                AppTheme.System, AppTheme.Light, AppTheme.Dark, AppTheme.Sakura, AppTheme.Wakaba, AppTheme.Umi,
                AppTheme.SolarizedLight, AppTheme.SolarizedDark, AppTheme.Sepia, AppTheme.HighContrast
            };
            // Indices after which a separator follows. They give the groups [System], [Light,
            // Dark], [Sakura, Wakaba, Umi], [SolarizedLight, SolarizedDark] and [Sepia,
            // HighContrast].
            int[] sepAfter = { 0, 2, 5, 7 };
            for (int i = 0; i < all.Length; i++)
            {
                // The Tag carries the enum value that MnuTheme_Click and UpdateThemeMenuChecks
                // read back.
                var mi = new ToolStripMenuItem(clsTheme.Display(all[i])) { Tag = all[i] };
                mi.Click += MnuTheme_Click;
                ctxTheme.Items.Add(mi);
                if (Array.IndexOf(sepAfter, i) >= 0)
                    ctxTheme.Items.Add(new ToolStripSeparator());
            }
        }

        private void WireUpTooltips()
        {
            // Button tooltips are set in code; the chart tooltip is instead rewritten on each
            // hover.
            tipBtn.SetToolTip(btnBrowse, "フォルダ選択ダイアログを開きます");
            tipBtn.SetToolTip(btnScan, "対象フォルダを再帰スキャンします (Enter)");
            tipBtn.SetToolTip(btnBack, "前に表示していたフォルダへ戻ります");
            tipBtn.SetToolTip(btnUp, "親フォルダへ移動します");
            tipBtn.SetToolTip(btnRefresh, "現在表示中のフォルダを再スキャンします");
            tipBtn.SetToolTip(btnCsv, "現在の一覧を CSV ファイルに保存します");
            tipBtn.SetToolTip(btnDepth, "サンバースト円グラフの表示階層数を切り替えます (1〜3)");
            tipBtn.SetToolTip(btnTheme, "外観テーマを切り替えます");
            tipBtn.SetToolTip(txtPath, "解析対象のフォルダパス。Enter で解析開始");
        }

        private void UpdateThemeButtonText()
        {
            string disp = clsTheme.Display(clsTheme.Current);
            // 半角括弧の中の文字を大文字化
            int s = disp.IndexOf('(');
            int e = (s >= 0) ? disp.IndexOf(')', s) : -1;
            // Only a half-width '(' after position 0 followed by ')' qualifies. For a display
            // string such as "X (ab)", the result is "X (AB)". Without a matching pair the text is
            // used unchanged.
            if (s > 0 && e > s)
                disp = disp.Substring(0, s + 1) + disp.Substring(s + 1, e - s - 1).ToUpperInvariant() + disp.Substring(e);
            btnTheme.Text = disp + " ▼";
        }

        // === サンバースト表示階層 ===

        private void BuildDepthMenu()
        {
            // Tags are boxed ints 1–3, which MnuDepth_Click and UpdateDepthMenuChecks unbox.
            ctxDepth.Items.Clear();
            for (int n = 1; n <= 3; n++)
            {
                var mi = new ToolStripMenuItem(n.ToString() + " 階層") { Tag = n };
                mi.Click += MnuDepth_Click;
                ctxDepth.Items.Add(mi);
            }
        }

        private void BtnDepth_Click(object sender, EventArgs e)
        {
            var pt = btnDepth.PointToScreen(new System.Drawing.Point(0, btnDepth.Height));
            ctxDepth.Show(pt);
        }

        private void MnuDepth_Click(object sender, EventArgs e)
        {
            if (!(sender is ToolStripMenuItem mi)) return;
            if (!(mi.Tag is int n)) return;

            // Clamped again to 1–3 so only that range ever reaches settings and the chart.
            int depth = Math.Max(1, Math.Min(3, n));
            _settings.SunburstDepth = depth;
            _settings.Save();
            sunburst.MaxDepth = depth;
            // The chart is redrawn at the new depth; the bound tree does not change.
            sunburst.Invalidate();
            UpdateDepthMenuChecks();
            UpdateDepthButtonText();
        }

        private void UpdateDepthMenuChecks()
        {
            // The checks follow the depth the chart actually uses, not the saved setting.
            int cur = sunburst.MaxDepth;
            foreach (ToolStripItem ti in ctxDepth.Items)
            {
                if (ti is ToolStripMenuItem mi && mi.Tag is int n)
                    mi.Checked = (n == cur);
            }
        }

        private void UpdateDepthButtonText()
        {
            btnDepth.Text = "深さ: " + sunburst.MaxDepth.ToString() + " ▼";
        }

        private void ApplyIcons()
        {
            // Icons are looked up by control name. This runs on Load and again after each theme
            // change resets the cache.
            btnBrowse.Image = clsIcons.Button("btnBrowse");
            btnScan.Image = clsIcons.Button("btnScan");
            btnBack.Image = clsIcons.Button("btnBack");
            btnUp.Image = clsIcons.Button("btnUp");
            btnRefresh.Image = clsIcons.Button("btnRefresh");
            btnCsv.Image = clsIcons.Button("btnCsv");
            btnDepth.Image = clsIcons.Button("btnDepth");
            btnTheme.Image = clsIcons.Button("btnTheme");

            mnuFocus.Image = clsIcons.Menu("mnuFocus");
            mnuOpenExplorer.Image = clsIcons.Menu("mnuOpenExplorer");
            mnuOpenParent.Image = clsIcons.Menu("mnuOpenParent");
            mnuCopyPath.Image = clsIcons.Menu("mnuCopyPath");
            mnuCsv.Image = clsIcons.Menu("mnuCsv");

            var icon = clsIcons.Form("WinDu");
            // Without an icon the form keeps its default one.
            if (icon != null)
            {
                this.Icon = icon;
                this.ShowIcon = true;
            }
        }


        // === ビュー（現在地の切り替え）===

        private void BindView(DiskItem view)
        {
            // Setting the view first means a null view also clears _currentView, leaving Back, Up,
            // Refresh and CSV with nothing to act on.
            _currentView = view;
            if (view == null)
            {
                _folderRows.Clear();
                _detailRows.Clear();
                SetVirtualRowCount(gridFolders, 0);
                SetVirtualRowCount(gridDetails, 0);
                sunburst.Root = null;
                breadcrumb.Clear();
                return;
            }
            // The text box follows the displayed folder, so Enter or Scan rescans what is on
            // screen.
            txtPath.Text = view.FullPath;
            sunburst.Root = view;
            FillFolderGrid(view);
            FillDetailGrid(view);
            // The breadcrumb also receives the root path, so it can relate the displayed path to
            // the scanned root.
            breadcrumb.SetPath(view.FullPath, _scanRoot?.FullPath);
            UpdateNavButtons();
        }

        private void Breadcrumb_SegmentClicked(object sender, BreadcrumbClickedEventArgs e)
        {
            NavigateTo(e.AbsolutePath, addHistory: true);
        }

        // 上部グリッドの行はサブフォルダのみ（ファイルは下部のリストだけに出す）。
        // 下部グリッドはファイルとサブフォルダを一緒に列挙する。
        // 行数が数万規模でも軽快にするため、グリッドは仮想モード (VirtualMode) で
        // 行・セル本文をその場で生成する方式にしている。
        private readonly List<DiskItem> _folderRows = new List<DiskItem>();
        /// <summary>
        /// Rows for the lower grid: every child of the view, files and folders together.
        /// </summary>
        private readonly List<DiskItem> _detailRows = new List<DiskItem>();
        /// <summary>
        /// The view's total size, used as the percentage denominator for the upper grid.
        /// </summary>
        private long _folderRowsTotal;
        private long _detailRowsTotal;

        /// <summary>
        /// Keeps only folder children. Percentages are taken against the whole view including
        /// files, so for a 10 GB view a 2.5 GB folder shows "25.0 %", and the folder rows can sum
        /// below 100 %.
        /// </summary>
        private void FillFolderGrid(DiskItem view)
        {
            _folderRows.Clear();
            _folderRowsTotal = view?.SizeBytes ?? 0L;
            if (view?.Children != null)
            {
                foreach (var c in view.Children)
                {
                    if (c.IsDirectory) _folderRows.Add(c);
                }
                // List.Sort is not stable, so items of equal size may appear in any order.
                _folderRows.Sort(CompareBySizeDesc);
            }
            SetVirtualRowCount(gridFolders, _folderRows.Count);
        }

        private void FillDetailGrid(DiskItem view)
        {
            _detailRows.Clear();
            _detailRowsTotal = view?.SizeBytes ?? 0L;
            if (view?.Children != null)
            {
                _detailRows.AddRange(view.Children);
                _detailRows.Sort(CompareBySizeDesc);
            }
            SetVirtualRowCount(gridDetails, _detailRows.Count);
        }

        /// <summary>
        /// b is compared to a, which gives largest-first order.
        /// </summary>
        private static int CompareBySizeDesc(DiskItem a, DiskItem b)
        {
            return b.SizeBytes.CompareTo(a.SizeBytes);
        }

        private static void SetVirtualRowCount(DataGridView g, int count)
        {
            if (g.RowCount > 0)
            {
                // The current cell is cleared before RowCount changes, so the grid holds no
                // current cell on a row the new count may remove.
                g.CurrentCell = null;
            }
            g.RowCount = count;
            g.ClearSelection();
            if (count > 0)
            {
                // Scrolls back to the top; the setter can throw when the grid cannot display rows
                // yet, and that is ignored.
                try { g.FirstDisplayedScrollingRowIndex = 0; } catch { }
            }
            g.Invalidate();
        }

        /// <summary>
        /// Returns null for the header row (−1), an empty-area hit, or an index past the list, so
        /// callers only need a null check.
        /// </summary>
        private DiskItem RowItem(DataGridView g, int rowIndex)
        {
            List<DiskItem> src = g == gridFolders ? _folderRows : g == gridDetails ? _detailRows : null;
            if (src == null || rowIndex < 0 || rowIndex >= src.Count) return null;
            return src[rowIndex];
        }

        private static string PercentText(long size, long total)
        {
            // A zero total gives "0.0 %". Otherwise, for example, 1 of 3 bytes gives 33.3. The
            // "0.0" format uses the current culture's decimal separator.
            double pct = total > 0 ? ((double)size / total) * 100.0 : 0.0;
            return pct.ToString("0.0") + " %";
        }

        /// <summary>
        /// Virtual mode asks for each visible cell. The column indices follow colFName, colFSize,
        /// colFPct, colFFiles, colFFolders.
        /// </summary>
        private void GridFolders_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= _folderRows.Count) return;
            var c = _folderRows[e.RowIndex];
            switch (e.ColumnIndex)
            {
                case 0: e.Value = DisplayName(c); break;
                case 1: e.Value = SizeFormat.Format(c.SizeBytes); break;
                case 2: e.Value = PercentText(c.SizeBytes, _folderRowsTotal); break;
                case 3: e.Value = c.FileCount.ToString("N0"); break;
                case 4: e.Value = c.FolderCount.ToString("N0"); break;
            }
        }

        private void GridDetails_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= _detailRows.Count) return;
            var c = _detailRows[e.RowIndex];
            switch (e.ColumnIndex)
            {
                case 0: e.Value = DisplayName(c); break;
                // Link is tested before Directory, so a linked folder shows "Link".
                case 1: e.Value = c.IsLink ? "Link" : (c.IsDirectory ? "Folder" : "File"); break;
                case 2: e.Value = SizeFormat.Format(c.SizeBytes); break;
                case 3: e.Value = PercentText(c.SizeBytes, _detailRowsTotal); break;
                case 4: e.Value = c.FileCount.ToString("N0"); break;
                case 5: e.Value = c.FolderCount.ToString("N0"); break;
                // DateTime.MinValue stands for "no time" and shows as an empty cell.
                case 6: e.Value = c.LastWriteTime == DateTime.MinValue ? "" : c.LastWriteTime.ToString("yyyy-MM-dd HH:mm"); break;
                case 7: e.Value = c.FullPath; break;
            }
        }

        private static string DisplayName(DiskItem c)
        {
            // StatusNote must not be null here; an empty note leaves the bare name.
            var note = c.StatusNote;
            return note.Length == 0 ? c.Name : c.Name + "  (" + note + ")";
        }

        private void GridFolders_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= _folderRows.Count) return;
            // Evaluated on every paint, so marked rows pick up the current palette after an
            // Invalidate.
            if (_folderRows[e.RowIndex].IsMarked)
                e.CellStyle.ForeColor = clsTheme.Pal.ErrorRowFore;
        }

        private void GridDetails_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= _detailRows.Count) return;
            if (_detailRows[e.RowIndex].IsMarked)
                e.CellStyle.ForeColor = clsTheme.Pal.ErrorRowFore;
        }

        // === 移動 / キャッシュ再利用 ===

        private void NavigateTo(string path, bool addHistory)
        {
            // Navigation is ignored while a scan runs.
            if (_cts != null) return; // スキャン中
            if (string.IsNullOrEmpty(path)) return;

            // 現在のツリーから探す
            DiskItem cached = FindByPath(_scanRoot, path);
            // Link nodes are not shown from the tree; their path falls through to a rescan below.
            if (cached != null && !cached.IsLink)
            {
                if (addHistory) _history.Push(cached.FullPath);
                BindView(cached);
                // A partial node from a cancelled scan is still shown, with a note pointing to
                // Refresh.
                if (cached.IsIncomplete)
                    lblStatus.Text = "このフォルダは解析を中断したため途中までの集計です ([更新] で解析し直せます)";
                return;
            }

            // ツリー内に無い場合は再スキャンする (戻る/上へで、解析対象外のノードに至った場合など)
            txtPath.Text = path;
            // The result is grafted into the tree when the path lies inside it; otherwise it
            // becomes the new root.
            StartScanAsync(path);
        }

        private static DiskItem FindByPath(DiskItem root, string path)
        {
            if (root == null || string.IsNullOrEmpty(path)) return null;
            // Both sides are normalized by the scanner's rules, then compared case-insensitively.
            // For example, with root C:\Data and path c:\data\A\B, the prefix is "C:\Data\", the
            // rest is "A\B", and the walk goes A, then B.
            string target = NormalizePath(path);
            string rootPath = NormalizePath(root.FullPath);
            if (string.Equals(target, rootPath, StringComparison.OrdinalIgnoreCase)) return root;

            // rootPath 配下かチェック
            string prefix = rootPath.EndsWith("\\") ? rootPath : rootPath + "\\";
            if (!target.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) return null;

            string rest = target.Substring(prefix.Length).TrimStart('\\');
            string[] parts = rest.Split(new[] { '\\' });
            DiskItem cur = root;
            foreach (string part in parts)
            {
                // Empty segments from doubled separators are skipped.
                if (string.IsNullOrEmpty(part)) continue;
                // Only directory children match, so a file path returns null and NavigateTo
                // rescans it.
                var next = cur.Children?.FirstOrDefault(c => c.IsDirectory &&
                                                             string.Equals(c.Name, part, StringComparison.OrdinalIgnoreCase));
                if (next == null) return null;
                cur = next;
            }
            return cur;
        }

        private static string NormalizePath(string p)
        {
            // Delegating to the scanner keeps tree lookups in the same path form the scanner
            // stores.
            return DiskScanner.NormalizePath(p);
        }

        private static string TryGetParentPath(string path)
        {
            // Returns null at a drive root, where Parent is null, and for any path DirectoryInfo
            // rejects.
            try
            {
                var di = new DirectoryInfo(NormalizePath(path));
                if (di.Parent == null) return null;
                return di.Parent.FullName;
            }
            catch
            {
                return null;
            }
        }

        // === サンバーストとの連携 ===

        private void Sunburst_SegmentClicked(object sender, DiskItem item)
        {
            // Clicks on files or on empty space do nothing.
            if (item == null || !item.IsDirectory) return;
            // サンバーストの他の扇形クリックは「そのフォルダだけを中心に」再表示する。
            NavigateTo(item.FullPath, addHistory: true);
        }

        private void Sunburst_HoverChanged(object sender, DiskItem item)
        {
            if (item == null)
            {
                // The text is cleared too, or the tooltip shows the last segment again over an empty part of the chart.
                tipChart.SetToolTip(sunburst, null);
                tipChart.Hide(sunburst);
                return;
            }
            string hoverText = BuildHoverText(item);
            // The tooltip text is replaced for each hovered segment.
            tipChart.SetToolTip(sunburst, hoverText);
        }

        private string BuildHoverText(DiskItem item)
        {
            // The percentage is relative to the centre folder, not the segment's parent. For
            // example, with a 4 GB centre, a 1 GB segment two rings out shows 25.0% even if its
            // parent is 1 GB.
            long total = _currentView?.SizeBytes ?? 0L;
            double pct = total > 0 ? ((double)item.SizeBytes / total) * 100.0 : 0.0;
            return $"{DisplayName(item)}\n" +
                   $"サイズ: {SizeFormat.Format(item.SizeBytes)}\n" +
                   $"割合: {pct:0.0}%\n" +
                   $"ファイル数: {item.FileCount:N0}\n" +
                   $"フォルダ数: {item.FolderCount:N0}\n" +
                   $"パス: {item.FullPath ?? ""}";
        }


        // === グリッド操作 ===

        private void GridFolders_SelectionChanged(object sender, EventArgs e)
        {
            var item = GetSelectedItem(gridFolders);
            // The status bar shows the selected folder's full path.
            if (item != null) lblStatus.Text = item.FullPath;
        }

        private void GridFolders_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            var item = RowItem(gridFolders, e.RowIndex);
            if (item == null || !item.IsDirectory) return;
            NavigateTo(item.FullPath, addHistory: true);
        }

        private void GridDetails_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            var item = RowItem(gridDetails, e.RowIndex);
            if (item == null) return;
            // Folders navigate; files open Explorer with the file selected.
            if (item.IsDirectory)
                NavigateTo(item.FullPath, addHistory: true);
            else
                OpenInExplorer(item.FullPath, selectFile: true);
        }

        private void Grid_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right) return;
            var g = sender as DataGridView;
            if (g == null) return;
            // HitTest gives −1 for headers and empty space, which RowItem turns into null, so no
            // menu appears there.
            var hit = g.HitTest(e.X, e.Y);
            var item = RowItem(g, hit.RowIndex);
            if (item == null) return;

            g.ClearSelection();
            g.Rows[hit.RowIndex].Selected = true;
            // The target is stored on the menu, so the menu handlers act on the right-clicked item
            // even if the selection changes later.
            ctxItem.Tag = item;
            ctxItem.Show(g, e.Location);
        }

        private DiskItem CtxTarget()
        {
            // Holds the last right-clicked item until another right-click replaces it.
            return ctxItem.Tag as DiskItem;
        }

        private void MnuFocus_Click(object sender, EventArgs e)
        {
            var t = CtxTarget();
            if (t == null || !t.IsDirectory) return;
            NavigateTo(t.FullPath, addHistory: true);
        }

        private void MnuOpenExplorer_Click(object sender, EventArgs e)
        {
            var t = CtxTarget();
            if (t == null) return;
            // Files are shown selected in their folder; folders are opened directly.
            OpenInExplorer(t.FullPath, selectFile: !t.IsDirectory);
        }

        private void MnuOpenParent_Click(object sender, EventArgs e)
        {
            var t = CtxTarget();
            if (t == null) return;
            string parent = TryGetParentPath(t.FullPath);
            // Opens the file-system parent, which can lie outside the scanned tree.
            if (parent != null) OpenInExplorer(parent, selectFile: false);
        }

        private void MnuCopyPath_Click(object sender, EventArgs e)
        {
            var t = CtxTarget();
            if (t == null || string.IsNullOrEmpty(t.FullPath)) return;
            // Clipboard access can fail while another process holds the clipboard; that is
            // ignored.
            try { Clipboard.SetText(t.FullPath); } catch { }
        }

        private void MnuCsv_Click(object sender, EventArgs e)
        {
            ExportCurrentToCsv();
        }

        // === Explorer / CSV 出力 ===

        private static void OpenInExplorer(string path, bool selectFile)
        {
            try
            {
                if (selectFile && File.Exists(path))
                {
                    // Explorer's "/select," argument opens the containing folder with the file
                    // highlighted. Paths are quoted so spaces survive.
                    System.Diagnostics.Process.Start("explorer.exe", "/select,\"" + path + "\"");
                }
                else if (Directory.Exists(path))
                {
                    System.Diagnostics.Process.Start("explorer.exe", "\"" + path + "\"");
                }
                else if (!string.IsNullOrEmpty(path))
                {
                    // When the path no longer exists, the nearest existing parent is opened
                    // instead; if there is none, nothing happens.
                    var parent = Path.GetDirectoryName(path);
                    if (!string.IsNullOrEmpty(parent) && Directory.Exists(parent))
                        System.Diagnostics.Process.Start("explorer.exe", "\"" + parent + "\"");
                }
            }
            catch (Exception ex)
            {
                // Shown without an owner window because this method is static.
                MessageBox.Show("Explorer を開けませんでした:\n" + ex.Message, "WinDu");
            }
        }

        private void ExportCurrentToCsv()
        {
            // Needs a bound view with at least one child.
            if (_currentView == null || _currentView.Children == null || _currentView.Children.Count == 0)
            {
                MessageBox.Show(this, "出力対象がありません。先にフォルダを解析してください。", "WinDu", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // Invalid file-name characters are replaced, so a name "a:b" suggests "a_b_WinDu.csv".
            string defaultName = SafeFileName(_currentView.Name) + "_WinDu.csv";
            dlgCsv.FileName = defaultName;
            if (dlgCsv.ShowDialog(this) != DialogResult.OK) return;

            try
            {
                // Exports only the view's direct children, largest first, with the view's size as
                // the percentage total.
                var list = _currentView.Children.OrderByDescending(c => c.SizeBytes);
                CsvOutput.Write(dlgCsv.FileName, list, _currentView.SizeBytes);
                lblStatus.Text = "CSV を出力しました: " + dlgCsv.FileName;
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "CSV 出力に失敗しました:\n" + ex.Message, "WinDu", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private static string SafeFileName(string s)
        {
            // An empty name falls back to "WinDu".
            if (string.IsNullOrEmpty(s)) return "WinDu";
            foreach (char c in Path.GetInvalidFileNameChars()) s = s.Replace(c, '_');
            return s;
        }

        private DiskItem GetSelectedItem(DataGridView g)
        {
            // MultiSelect is off, so at most one row is selected.
            if (g.SelectedRows.Count == 0) return null;
            return RowItem(g, g.SelectedRows[0].Index);
        }

        // === 列幅 ===

        private static void ApplyColumnWidths(DataGridView g, string csv)
        {
            // A null or blank list leaves the designer widths in place.
            if (g == null || string.IsNullOrWhiteSpace(csv)) return;
            string[] parts = csv.Split(',');
            // Any count mismatch discards the whole list, so columns never get widths meant for
            // another layout.
            if (parts.Length != g.Columns.Count) return;
            for (int i = 0; i < parts.Length; i++)
            {
                // An entry that does not parse, such as "abc" in "300,abc,80", leaves that one
                // column unchanged. Parsed widths are clamped between the column's minimum and
                // 4000.
                if (int.TryParse(parts[i].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int w))
                {
                    int min = g.Columns[i].MinimumWidth;
                    if (w < min) w = min;
                    if (w > 4000) w = 4000;
                    try { g.Columns[i].Width = w; } catch { }
                }
            }
        }

        /// <summary>
        /// Writes one invariant-culture integer per column, for example "300,100,80,90,90", the
        /// format ApplyColumnWidths reads back.
        /// </summary>
        private static string ExtractColumnWidths(DataGridView g)
        {
            if (g == null || g.Columns.Count == 0) return "";
            string[] parts = new string[g.Columns.Count];
            for (int i = 0; i < g.Columns.Count; i++)
                parts[i] = g.Columns[i].Width.ToString(CultureInfo.InvariantCulture);
            return string.Join(",", parts);
        }

        #region 画面エディタで管理されるコード

        /// <summary>
        /// Owns the context menus and tooltips created with this.components, and disposes them in
        /// Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Disposes the owned components, then the form itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: path bar, breadcrumb, then splitMain, with splitTop (folder grid |
        /// sunburst) above the details grid. Both grids use virtual mode, so their rows come from
        /// the CellValueNeeded handlers. splitMain fixes Panel2, so resizing the window grows the
        /// upper area; splitTop fixes Panel1, so the folder grid keeps its width.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle6 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle7 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle8 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle9 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle10 = new System.Windows.Forms.DataGridViewCellStyle();
            this.pnlTop = new System.Windows.Forms.Panel();
            this.btnTheme = new System.Windows.Forms.Button();
            this.ctxTheme = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.btnDepth = new System.Windows.Forms.Button();
            this.ctxDepth = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.btnCsv = new System.Windows.Forms.Button();
            this.btnRefresh = new System.Windows.Forms.Button();
            this.btnUp = new System.Windows.Forms.Button();
            this.btnBack = new System.Windows.Forms.Button();
            this.btnScan = new System.Windows.Forms.Button();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.txtPath = new System.Windows.Forms.TextBox();
            this.lblTarget = new System.Windows.Forms.Label();
            this.pnlBreadcrumb = new System.Windows.Forms.Panel();
            this.breadcrumb = new WinDu.ctlBreadcrumb();
            this.pnlBcBorder = new System.Windows.Forms.Panel();
            this.statusStrip = new System.Windows.Forms.StatusStrip();
            this.lblStatus = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblScanInfo = new System.Windows.Forms.ToolStripStatusLabel();
            this.progressScan = new System.Windows.Forms.ToolStripProgressBar();
            this.splitMain = new System.Windows.Forms.SplitContainer();
            this.splitTop = new System.Windows.Forms.SplitContainer();
            this.gridFolders = new System.Windows.Forms.DataGridView();
            this.colFName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colFSize = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colFPct = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colFFiles = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colFFolders = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.sunburst = new WinDu.SunburstChart();
            this.gridDetails = new System.Windows.Forms.DataGridView();
            this.colDName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colDType = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colDSize = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colDPct = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colDFiles = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colDFolders = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colDDate = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colDPath = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ctxItem = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mnuFocus = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuOpenExplorer = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuOpenParent = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuCopyPath = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuSep1 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuCsv = new System.Windows.Forms.ToolStripMenuItem();
            this.tipChart = new System.Windows.Forms.ToolTip(this.components);
            this.tipBtn = new System.Windows.Forms.ToolTip(this.components);
            this.dlgFolder = new System.Windows.Forms.FolderBrowserDialog();
            this.dlgCsv = new System.Windows.Forms.SaveFileDialog();
            this.pnlTop.SuspendLayout();
            this.pnlBreadcrumb.SuspendLayout();
            this.statusStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitMain)).BeginInit();
            this.splitMain.Panel1.SuspendLayout();
            this.splitMain.Panel2.SuspendLayout();
            this.splitMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitTop)).BeginInit();
            this.splitTop.Panel1.SuspendLayout();
            this.splitTop.Panel2.SuspendLayout();
            this.splitTop.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridFolders)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridDetails)).BeginInit();
            this.ctxItem.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlTop
            // 
            this.pnlTop.Controls.Add(this.btnTheme);
            this.pnlTop.Controls.Add(this.btnDepth);
            this.pnlTop.Controls.Add(this.btnCsv);
            this.pnlTop.Controls.Add(this.btnRefresh);
            this.pnlTop.Controls.Add(this.btnUp);
            this.pnlTop.Controls.Add(this.btnBack);
            this.pnlTop.Controls.Add(this.btnScan);
            this.pnlTop.Controls.Add(this.btnBrowse);
            this.pnlTop.Controls.Add(this.txtPath);
            this.pnlTop.Controls.Add(this.lblTarget);
            this.pnlTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlTop.Location = new System.Drawing.Point(0, 0);
            this.pnlTop.Name = "pnlTop";
            this.pnlTop.Size = new System.Drawing.Size(1180, 96);
            this.pnlTop.TabIndex = 0;
            // 
            // btnTheme
            // 
            this.btnTheme.ContextMenuStrip = this.ctxTheme;
            this.btnTheme.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnTheme.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.btnTheme.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnTheme.Location = new System.Drawing.Point(688, 52);
            this.btnTheme.Name = "btnTheme";
            this.btnTheme.Padding = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.btnTheme.Size = new System.Drawing.Size(240, 36);
            this.btnTheme.TabIndex = 9;
            this.btnTheme.Text = "テーマ: ライト ▼";
            this.btnTheme.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnTheme.UseVisualStyleBackColor = true;
            this.btnTheme.Click += new System.EventHandler(this.BtnTheme_Click);
            // 
            // ctxTheme
            // 
            this.ctxTheme.Name = "ctxTheme";
            this.ctxTheme.Size = new System.Drawing.Size(61, 4);
            // 
            // btnDepth
            // 
            this.btnDepth.ContextMenuStrip = this.ctxDepth;
            this.btnDepth.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnDepth.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnDepth.Location = new System.Drawing.Point(542, 52);
            this.btnDepth.Name = "btnDepth";
            this.btnDepth.Padding = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.btnDepth.Size = new System.Drawing.Size(140, 36);
            this.btnDepth.TabIndex = 8;
            this.btnDepth.Text = "深さ: 1 ▼";
            this.btnDepth.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnDepth.UseVisualStyleBackColor = true;
            this.btnDepth.Click += new System.EventHandler(this.BtnDepth_Click);
            // 
            // ctxDepth
            // 
            this.ctxDepth.Name = "ctxDepth";
            this.ctxDepth.Size = new System.Drawing.Size(61, 4);
            // 
            // btnCsv
            // 
            this.btnCsv.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnCsv.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnCsv.Location = new System.Drawing.Point(420, 52);
            this.btnCsv.Name = "btnCsv";
            this.btnCsv.Padding = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.btnCsv.Size = new System.Drawing.Size(116, 36);
            this.btnCsv.TabIndex = 8;
            this.btnCsv.Text = "CSV 出力";
            this.btnCsv.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnCsv.UseVisualStyleBackColor = true;
            this.btnCsv.Click += new System.EventHandler(this.BtnCsv_Click);
            // 
            // btnRefresh
            // 
            this.btnRefresh.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnRefresh.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnRefresh.Location = new System.Drawing.Point(326, 52);
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Padding = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.btnRefresh.Size = new System.Drawing.Size(88, 36);
            this.btnRefresh.TabIndex = 7;
            this.btnRefresh.Text = "更新";
            this.btnRefresh.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnRefresh.UseVisualStyleBackColor = true;
            this.btnRefresh.Click += new System.EventHandler(this.BtnRefresh_Click);
            // 
            // btnUp
            // 
            this.btnUp.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnUp.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnUp.Location = new System.Drawing.Point(220, 52);
            this.btnUp.Name = "btnUp";
            this.btnUp.Padding = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.btnUp.Size = new System.Drawing.Size(100, 36);
            this.btnUp.TabIndex = 6;
            this.btnUp.Text = "上へ";
            this.btnUp.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnUp.UseVisualStyleBackColor = true;
            this.btnUp.Click += new System.EventHandler(this.BtnUp_Click);
            // 
            // btnBack
            // 
            this.btnBack.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnBack.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnBack.Location = new System.Drawing.Point(114, 52);
            this.btnBack.Name = "btnBack";
            this.btnBack.Padding = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.btnBack.Size = new System.Drawing.Size(100, 36);
            this.btnBack.TabIndex = 5;
            this.btnBack.Text = "戻る";
            this.btnBack.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnBack.UseVisualStyleBackColor = true;
            this.btnBack.Click += new System.EventHandler(this.BtnBack_Click);
            // 
            // btnScan
            // 
            this.btnScan.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnScan.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnScan.Location = new System.Drawing.Point(12, 52);
            this.btnScan.Name = "btnScan";
            this.btnScan.Padding = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.btnScan.Size = new System.Drawing.Size(96, 36);
            this.btnScan.TabIndex = 3;
            this.btnScan.Text = "解析";
            this.btnScan.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnScan.UseVisualStyleBackColor = true;
            this.btnScan.Click += new System.EventHandler(this.BtnScan_Click);
            // 
            // btnBrowse
            // 
            this.btnBrowse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnBrowse.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnBrowse.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnBrowse.Location = new System.Drawing.Point(604, 10);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Padding = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.btnBrowse.Size = new System.Drawing.Size(124, 36);
            this.btnBrowse.TabIndex = 2;
            this.btnBrowse.Text = "参照...";
            this.btnBrowse.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new System.EventHandler(this.BtnBrowse_Click);
            // 
            // txtPath
            // 
            this.txtPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtPath.Font = new System.Drawing.Font("Yu Gothic UI", 10.5F);
            this.txtPath.Location = new System.Drawing.Point(60, 14);
            this.txtPath.Name = "txtPath";
            this.txtPath.Size = new System.Drawing.Size(540, 26);
            this.txtPath.TabIndex = 1;
            this.txtPath.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TxtPath_KeyDown);
            // 
            // lblTarget
            // 
            this.lblTarget.AutoSize = true;
            this.lblTarget.Location = new System.Drawing.Point(12, 18);
            this.lblTarget.Name = "lblTarget";
            this.lblTarget.Size = new System.Drawing.Size(40, 19);
            this.lblTarget.TabIndex = 0;
            this.lblTarget.Text = "対象:";
            // 
            // pnlBreadcrumb
            // 
            this.pnlBreadcrumb.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(232)))), ((int)(((byte)(244)))), ((int)(((byte)(255)))));
            this.pnlBreadcrumb.Controls.Add(this.breadcrumb);
            this.pnlBreadcrumb.Controls.Add(this.pnlBcBorder);
            this.pnlBreadcrumb.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlBreadcrumb.Location = new System.Drawing.Point(0, 96);
            this.pnlBreadcrumb.Name = "pnlBreadcrumb";
            this.pnlBreadcrumb.Padding = new System.Windows.Forms.Padding(12, 5, 12, 5);
            this.pnlBreadcrumb.Size = new System.Drawing.Size(1180, 46);
            this.pnlBreadcrumb.TabIndex = 1;
            // 
            // breadcrumb
            // 
            this.breadcrumb.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(232)))), ((int)(((byte)(244)))), ((int)(((byte)(255)))));
            this.breadcrumb.Dock = System.Windows.Forms.DockStyle.Fill;
            this.breadcrumb.Location = new System.Drawing.Point(12, 5);
            this.breadcrumb.Name = "breadcrumb";
            this.breadcrumb.Size = new System.Drawing.Size(1156, 35);
            this.breadcrumb.TabIndex = 0;
            this.breadcrumb.SegmentClicked += new System.EventHandler<WinDu.BreadcrumbClickedEventArgs>(this.Breadcrumb_SegmentClicked);
            // 
            // pnlBcBorder
            // 
            this.pnlBcBorder.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(180)))), ((int)(((byte)(205)))), ((int)(((byte)(235)))));
            this.pnlBcBorder.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlBcBorder.Location = new System.Drawing.Point(12, 40);
            this.pnlBcBorder.Name = "pnlBcBorder";
            this.pnlBcBorder.Size = new System.Drawing.Size(1156, 1);
            this.pnlBcBorder.TabIndex = 1;
            // 
            // statusStrip
            // 
            this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lblStatus,
            this.lblScanInfo,
            this.progressScan});
            this.statusStrip.Location = new System.Drawing.Point(0, 738);
            this.statusStrip.Name = "statusStrip";
            this.statusStrip.Size = new System.Drawing.Size(1180, 22);
            this.statusStrip.TabIndex = 3;
            // 
            // lblStatus
            // 
            this.lblStatus.AutoSize = false;
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(360, 17);
            this.lblStatus.Text = "準備完了";
            this.lblStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblScanInfo
            // 
            this.lblScanInfo.Name = "lblScanInfo";
            this.lblScanInfo.Size = new System.Drawing.Size(805, 17);
            this.lblScanInfo.Spring = true;
            this.lblScanInfo.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // progressScan
            // 
            this.progressScan.Name = "progressScan";
            this.progressScan.Size = new System.Drawing.Size(120, 16);
            this.progressScan.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressScan.Visible = false;
            // 
            // splitMain
            // 
            this.splitMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitMain.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.splitMain.Location = new System.Drawing.Point(0, 142);
            this.splitMain.Name = "splitMain";
            this.splitMain.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitMain.Panel1
            // 
            this.splitMain.Panel1.Controls.Add(this.splitTop);
            // 
            // splitMain.Panel2
            // 
            this.splitMain.Panel2.Controls.Add(this.gridDetails);
            this.splitMain.Size = new System.Drawing.Size(1180, 596);
            this.splitMain.SplitterDistance = 332;
            this.splitMain.SplitterWidth = 7;
            this.splitMain.TabIndex = 2;
            // 
            // splitTop
            // 
            this.splitTop.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitTop.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitTop.Location = new System.Drawing.Point(0, 0);
            this.splitTop.Name = "splitTop";
            // 
            // splitTop.Panel1
            // 
            this.splitTop.Panel1.Controls.Add(this.gridFolders);
            // 
            // splitTop.Panel2
            // 
            this.splitTop.Panel2.Controls.Add(this.sunburst);
            this.splitTop.Size = new System.Drawing.Size(1180, 332);
            this.splitTop.SplitterDistance = 400;
            this.splitTop.SplitterWidth = 7;
            this.splitTop.TabIndex = 0;
            // 
            // gridFolders
            // 
            this.gridFolders.AllowUserToAddRows = false;
            this.gridFolders.AllowUserToDeleteRows = false;
            this.gridFolders.AllowUserToResizeRows = false;
            this.gridFolders.BackgroundColor = System.Drawing.Color.White;
            this.gridFolders.BorderStyle = System.Windows.Forms.BorderStyle.None;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(245)))), ((int)(((byte)(245)))), ((int)(((byte)(245)))));
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Yu Gothic UI", 10F);
            dataGridViewCellStyle1.ForeColor = System.Drawing.Color.Black;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(245)))), ((int)(((byte)(245)))), ((int)(((byte)(245)))));
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.Color.Black;
            this.gridFolders.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.gridFolders.ColumnHeadersHeight = 30;
            this.gridFolders.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.gridFolders.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colFName,
            this.colFSize,
            this.colFPct,
            this.colFFiles,
            this.colFFolders});
            this.gridFolders.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridFolders.EnableHeadersVisualStyles = false;
            this.gridFolders.Location = new System.Drawing.Point(0, 0);
            this.gridFolders.MultiSelect = false;
            this.gridFolders.Name = "gridFolders";
            this.gridFolders.ReadOnly = true;
            this.gridFolders.RowHeadersVisible = false;
            this.gridFolders.RowTemplate.Height = 26;
            this.gridFolders.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.gridFolders.Size = new System.Drawing.Size(400, 332);
            this.gridFolders.TabIndex = 0;
            this.gridFolders.VirtualMode = true;
            this.gridFolders.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.GridFolders_CellDoubleClick);
            this.gridFolders.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.GridFolders_CellFormatting);
            this.gridFolders.CellValueNeeded += new System.Windows.Forms.DataGridViewCellValueEventHandler(this.GridFolders_CellValueNeeded);
            this.gridFolders.SelectionChanged += new System.EventHandler(this.GridFolders_SelectionChanged);
            this.gridFolders.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Grid_MouseDown);
            // 
            // colFSize / colDSize / colFPct / colDPct / colFFiles / colDFiles / colFFolders / colDFolders
            // は値を右寄せで揃える (グリッド全体の見映え)
            // 
            // colFName
            // 
            this.colFName.HeaderText = "フォルダ名";
            this.colFName.MinimumWidth = 40;
            this.colFName.Name = "colFName";
            this.colFName.ReadOnly = true;
            this.colFName.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.colFName.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.colFName.Width = 300;
            // colFSize
            // 
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.colFSize.DefaultCellStyle = dataGridViewCellStyle2;
            this.colFSize.HeaderText = "サイズ";
            this.colFSize.MinimumWidth = 40;
            this.colFSize.Name = "colFSize";
            this.colFSize.ReadOnly = true;
            this.colFSize.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.colFSize.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // colFPct
            // 
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.colFPct.DefaultCellStyle = dataGridViewCellStyle3;
            this.colFPct.HeaderText = "割合";
            this.colFPct.MinimumWidth = 40;
            this.colFPct.Name = "colFPct";
            this.colFPct.ReadOnly = true;
            this.colFPct.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.colFPct.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.colFPct.Width = 80;
            // colFFiles
            // 
            dataGridViewCellStyle4.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.colFFiles.DefaultCellStyle = dataGridViewCellStyle4;
            this.colFFiles.HeaderText = "ファイル数";
            this.colFFiles.MinimumWidth = 40;
            this.colFFiles.Name = "colFFiles";
            this.colFFiles.ReadOnly = true;
            this.colFFiles.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.colFFiles.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.colFFiles.Width = 90;
            // colFFolders
            // 
            dataGridViewCellStyle5.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.colFFolders.DefaultCellStyle = dataGridViewCellStyle5;
            this.colFFolders.HeaderText = "フォルダ数";
            this.colFFolders.MinimumWidth = 40;
            this.colFFolders.Name = "colFFolders";
            this.colFFolders.ReadOnly = true;
            this.colFFolders.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.colFFolders.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.colFFolders.Width = 90;
            // 
            // sunburst
            // 
            this.sunburst.BackColor = System.Drawing.Color.White;
            this.sunburst.Dock = System.Windows.Forms.DockStyle.Fill;
            this.sunburst.Location = new System.Drawing.Point(0, 0);
            this.sunburst.MaxDepth = 1;
            this.sunburst.MaxItemsPerRing = 20;
            this.sunburst.Name = "sunburst";
            this.sunburst.OtherThresholdPercent = 1D;
            this.sunburst.Root = null;
            this.sunburst.Size = new System.Drawing.Size(773, 332);
            this.sunburst.TabIndex = 0;
            this.sunburst.SegmentClicked += new System.EventHandler<WinDu.DiskItem>(this.Sunburst_SegmentClicked);
            this.sunburst.HoverChanged += new System.EventHandler<WinDu.DiskItem>(this.Sunburst_HoverChanged);
            // 
            // gridDetails
            // 
            this.gridDetails.AllowUserToAddRows = false;
            this.gridDetails.AllowUserToDeleteRows = false;
            this.gridDetails.AllowUserToResizeRows = false;
            this.gridDetails.BackgroundColor = System.Drawing.Color.White;
            this.gridDetails.BorderStyle = System.Windows.Forms.BorderStyle.None;
            dataGridViewCellStyle6.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle6.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(245)))), ((int)(((byte)(245)))), ((int)(((byte)(245)))));
            dataGridViewCellStyle6.Font = new System.Drawing.Font("Yu Gothic UI", 10F);
            dataGridViewCellStyle6.ForeColor = System.Drawing.Color.Black;
            dataGridViewCellStyle6.SelectionBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(245)))), ((int)(((byte)(245)))), ((int)(((byte)(245)))));
            dataGridViewCellStyle6.SelectionForeColor = System.Drawing.Color.Black;
            this.gridDetails.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle6;
            this.gridDetails.ColumnHeadersHeight = 30;
            this.gridDetails.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.gridDetails.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colDName,
            this.colDType,
            this.colDSize,
            this.colDPct,
            this.colDFiles,
            this.colDFolders,
            this.colDDate,
            this.colDPath});
            this.gridDetails.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridDetails.EnableHeadersVisualStyles = false;
            this.gridDetails.Location = new System.Drawing.Point(0, 0);
            this.gridDetails.MultiSelect = false;
            this.gridDetails.Name = "gridDetails";
            this.gridDetails.ReadOnly = true;
            this.gridDetails.RowHeadersVisible = false;
            this.gridDetails.RowTemplate.Height = 26;
            this.gridDetails.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.gridDetails.Size = new System.Drawing.Size(1180, 257);
            this.gridDetails.TabIndex = 0;
            this.gridDetails.VirtualMode = true;
            this.gridDetails.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.GridDetails_CellDoubleClick);
            this.gridDetails.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.GridDetails_CellFormatting);
            this.gridDetails.CellValueNeeded += new System.Windows.Forms.DataGridViewCellValueEventHandler(this.GridDetails_CellValueNeeded);
            this.gridDetails.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Grid_MouseDown);
            // 
            // colDName
            // 
            this.colDName.HeaderText = "名前";
            this.colDName.MinimumWidth = 40;
            this.colDName.Name = "colDName";
            this.colDName.ReadOnly = true;
            this.colDName.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.colDName.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.colDName.Width = 320;
            // colDType
            // 
            this.colDType.HeaderText = "種別";
            this.colDType.MinimumWidth = 40;
            this.colDType.Name = "colDType";
            this.colDType.ReadOnly = true;
            this.colDType.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.colDType.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.colDType.Width = 70;
            // colDSize
            // 
            dataGridViewCellStyle7.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.colDSize.DefaultCellStyle = dataGridViewCellStyle7;
            this.colDSize.HeaderText = "サイズ";
            this.colDSize.MinimumWidth = 40;
            this.colDSize.Name = "colDSize";
            this.colDSize.ReadOnly = true;
            this.colDSize.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.colDSize.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // colDPct
            // 
            dataGridViewCellStyle8.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.colDPct.DefaultCellStyle = dataGridViewCellStyle8;
            this.colDPct.HeaderText = "割合";
            this.colDPct.MinimumWidth = 40;
            this.colDPct.Name = "colDPct";
            this.colDPct.ReadOnly = true;
            this.colDPct.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.colDPct.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.colDPct.Width = 80;
            // colDFiles
            // 
            dataGridViewCellStyle9.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.colDFiles.DefaultCellStyle = dataGridViewCellStyle9;
            this.colDFiles.HeaderText = "ファイル数";
            this.colDFiles.MinimumWidth = 40;
            this.colDFiles.Name = "colDFiles";
            this.colDFiles.ReadOnly = true;
            this.colDFiles.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.colDFiles.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.colDFiles.Width = 90;
            // colDFolders
            // 
            dataGridViewCellStyle10.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.colDFolders.DefaultCellStyle = dataGridViewCellStyle10;
            this.colDFolders.HeaderText = "フォルダ数";
            this.colDFolders.MinimumWidth = 40;
            this.colDFolders.Name = "colDFolders";
            this.colDFolders.ReadOnly = true;
            this.colDFolders.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.colDFolders.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.colDFolders.Width = 90;
            // 
            // colDDate
            // 
            this.colDDate.HeaderText = "更新日時";
            this.colDDate.MinimumWidth = 40;
            this.colDDate.Name = "colDDate";
            this.colDDate.ReadOnly = true;
            this.colDDate.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.colDDate.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.colDDate.Width = 145;
            // 
            // colDPath
            // 
            this.colDPath.HeaderText = "フルパス";
            this.colDPath.MinimumWidth = 40;
            this.colDPath.Name = "colDPath";
            this.colDPath.ReadOnly = true;
            this.colDPath.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.colDPath.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.colDPath.Width = 360;
            // 
            // ctxItem
            // 
            this.ctxItem.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuFocus,
            this.mnuOpenExplorer,
            this.mnuOpenParent,
            this.mnuCopyPath,
            this.mnuSep1,
            this.mnuCsv});
            this.ctxItem.Name = "ctxItem";
            this.ctxItem.Size = new System.Drawing.Size(194, 120);
            // 
            // mnuFocus
            // 
            this.mnuFocus.Name = "mnuFocus";
            this.mnuFocus.Size = new System.Drawing.Size(193, 22);
            this.mnuFocus.Text = "このフォルダを中心に表示";
            this.mnuFocus.Click += new System.EventHandler(this.MnuFocus_Click);
            // 
            // mnuOpenExplorer
            // 
            this.mnuOpenExplorer.Name = "mnuOpenExplorer";
            this.mnuOpenExplorer.Size = new System.Drawing.Size(193, 22);
            this.mnuOpenExplorer.Text = "Explorer で開く";
            this.mnuOpenExplorer.Click += new System.EventHandler(this.MnuOpenExplorer_Click);
            // 
            // mnuOpenParent
            // 
            this.mnuOpenParent.Name = "mnuOpenParent";
            this.mnuOpenParent.Size = new System.Drawing.Size(193, 22);
            this.mnuOpenParent.Text = "親フォルダを開く";
            this.mnuOpenParent.Click += new System.EventHandler(this.MnuOpenParent_Click);
            // 
            // mnuCopyPath
            // 
            this.mnuCopyPath.Name = "mnuCopyPath";
            this.mnuCopyPath.Size = new System.Drawing.Size(193, 22);
            this.mnuCopyPath.Text = "パスをコピー";
            this.mnuCopyPath.Click += new System.EventHandler(this.MnuCopyPath_Click);
            // 
            // mnuSep1
            // 
            this.mnuSep1.Name = "mnuSep1";
            this.mnuSep1.Size = new System.Drawing.Size(190, 6);
            // 
            // mnuCsv
            // 
            this.mnuCsv.Name = "mnuCsv";
            this.mnuCsv.Size = new System.Drawing.Size(193, 22);
            this.mnuCsv.Text = "一覧を CSV に出力...";
            this.mnuCsv.Click += new System.EventHandler(this.MnuCsv_Click);
            // 
            // tipChart
            // 
            this.tipChart.AutoPopDelay = 10000;
            this.tipChart.InitialDelay = 250;
            this.tipChart.ReshowDelay = 100;
            this.tipChart.ShowAlways = true;
            // 
            // tipBtn
            // 
            this.tipBtn.AutoPopDelay = 8000;
            this.tipBtn.InitialDelay = 500;
            this.tipBtn.ReshowDelay = 200;
            this.tipBtn.ShowAlways = true;
            // 
            // dlgFolder
            // 
            this.dlgFolder.Description = "解析するフォルダを選択してください";
            this.dlgFolder.ShowNewFolderButton = false;
            // 
            // dlgCsv
            // 
            this.dlgCsv.DefaultExt = "csv";
            this.dlgCsv.Filter = "CSV ファイル (*.csv)|*.csv|すべてのファイル (*.*)|*.*";
            this.dlgCsv.Title = "CSV として保存";
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(1180, 760);
            this.Controls.Add(this.splitMain);
            this.Controls.Add(this.statusStrip);
            this.Controls.Add(this.pnlBreadcrumb);
            this.Controls.Add(this.pnlTop);
            this.Font = new System.Drawing.Font("Yu Gothic UI", 10F);
            this.MinimumSize = new System.Drawing.Size(860, 540);
            this.Name = "frmMain";
            this.Text = "WinDu - フォルダ容量ビューア";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FrmMain_FormClosing);
            this.Load += new System.EventHandler(this.FrmMain_Load);
            this.pnlTop.ResumeLayout(false);
            this.pnlTop.PerformLayout();
            this.pnlBreadcrumb.ResumeLayout(false);
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.splitMain.Panel1.ResumeLayout(false);
            this.splitMain.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitMain)).EndInit();
            this.splitMain.ResumeLayout(false);
            this.splitTop.Panel1.ResumeLayout(false);
            this.splitTop.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitTop)).EndInit();
            this.splitTop.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridFolders)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridDetails)).EndInit();
            this.ctxItem.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }


        // コントロール
        private System.Windows.Forms.Panel pnlTop;
        private System.Windows.Forms.Label lblTarget;
        private System.Windows.Forms.TextBox txtPath;
        private System.Windows.Forms.Button btnBrowse;
        private System.Windows.Forms.Button btnScan;
        private System.Windows.Forms.Button btnBack;
        private System.Windows.Forms.Button btnUp;
        private System.Windows.Forms.Button btnRefresh;
        private System.Windows.Forms.Button btnCsv;
        private System.Windows.Forms.Button btnDepth;
        /// <summary>
        /// Filled at runtime by BuildDepthMenu.
        /// </summary>
        private System.Windows.Forms.ContextMenuStrip ctxDepth;
        private System.Windows.Forms.Button btnTheme;
        /// <summary>
        /// Filled at runtime by BuildThemeMenu.
        /// </summary>
        private System.Windows.Forms.ContextMenuStrip ctxTheme;
        private System.Windows.Forms.Panel pnlBreadcrumb;
        private System.Windows.Forms.Panel pnlBcBorder;
        /// <summary>
        /// Shows the current path and raises SegmentClicked, which navigates to the clicked
        /// segment.
        /// </summary>
        private ctlBreadcrumb breadcrumb;
        private System.Windows.Forms.SplitContainer splitMain;
        private System.Windows.Forms.SplitContainer splitTop;
        private System.Windows.Forms.DataGridView gridFolders;
        private System.Windows.Forms.DataGridViewTextBoxColumn colFName;
        private System.Windows.Forms.DataGridViewTextBoxColumn colFSize;
        private System.Windows.Forms.DataGridViewTextBoxColumn colFPct;
        private System.Windows.Forms.DataGridViewTextBoxColumn colFFiles;
        private System.Windows.Forms.DataGridViewTextBoxColumn colFFolders;
        /// <summary>
        /// Root is set by BindView; clicks and hover are routed to the two Sunburst_* handlers.
        /// </summary>
        private SunburstChart sunburst;
        private System.Windows.Forms.DataGridView gridDetails;
        private System.Windows.Forms.DataGridViewTextBoxColumn colDName;
        private System.Windows.Forms.DataGridViewTextBoxColumn colDType;
        private System.Windows.Forms.DataGridViewTextBoxColumn colDSize;
        private System.Windows.Forms.DataGridViewTextBoxColumn colDPct;
        private System.Windows.Forms.DataGridViewTextBoxColumn colDFiles;
        private System.Windows.Forms.DataGridViewTextBoxColumn colDFolders;
        private System.Windows.Forms.DataGridViewTextBoxColumn colDDate;
        private System.Windows.Forms.DataGridViewTextBoxColumn colDPath;
        private System.Windows.Forms.StatusStrip statusStrip;
        private System.Windows.Forms.ToolStripStatusLabel lblStatus;
        private System.Windows.Forms.ToolStripStatusLabel lblScanInfo;
        private System.Windows.Forms.ToolStripProgressBar progressScan;
        /// <summary>
        /// Its Tag carries the right-clicked DiskItem for the menu handlers.
        /// </summary>
        private System.Windows.Forms.ContextMenuStrip ctxItem;
        private System.Windows.Forms.ToolStripMenuItem mnuFocus;
        private System.Windows.Forms.ToolStripMenuItem mnuOpenExplorer;
        private System.Windows.Forms.ToolStripMenuItem mnuOpenParent;
        private System.Windows.Forms.ToolStripMenuItem mnuCopyPath;
        private System.Windows.Forms.ToolStripSeparator mnuSep1;
        private System.Windows.Forms.ToolStripMenuItem mnuCsv;
        /// <summary>
        /// Its text for the sunburst is rewritten on each hover and cleared when nothing is
        /// hovered.
        /// </summary>
        private System.Windows.Forms.ToolTip tipChart;
        private System.Windows.Forms.ToolTip tipBtn;
        /// <summary>
        /// Pre-selected from the text box when that folder exists.
        /// </summary>
        private System.Windows.Forms.FolderBrowserDialog dlgFolder;
        private System.Windows.Forms.SaveFileDialog dlgCsv;

        #endregion
    }
}
