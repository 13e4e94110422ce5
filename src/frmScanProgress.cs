/*
 * Shows scan progress in a fixed dialog. The caller calls SetTarget, then calls UpdateProgress
 * repeatedly with counts and elapsed time, and finally calls RequestClose. The Cancel button, the
 * Escape key through CancelButton, and the title-bar close all lead to RequestCancel.
 * RequestCancel switches the form into a cancelling state once and raises CancelRequested, but it
 * does not close the form. Only after RequestClose sets _allowClose does a user close actually go
 * through.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WinDu
{
    /// <summary>解析中の進捗を表示するフォーム(indeterminate progress bar)。</summary>
    public class frmScanProgress : Form
    {
        private Label _lblTitle, _lblTarget, _lblCurrent;
        private ProgressBar _progress;
        private Label _lblStats1, _lblStats2, _lblStats3;
        private Button _btnCancel;

        /// <summary>
        /// Set only by RequestClose. Until then, user closes are turned into cancel requests.
        /// </summary>
        private bool _allowClose;
        /// <summary>
        /// Once true, it stays true for this form. As a result, CancelRequested fires at most once
        /// and UpdateProgress keeps showing the cancelling text.
        /// </summary>
        private bool _cancelling;

        /// <summary>中止ボタンが押されたとき</summary>
        public event EventHandler CancelRequested;

        public frmScanProgress()
        {
            InitializeComponent();
            ApplyIcons();
        }

        /// <summary>現在のテーマに応じて、ボタンに icon を貼り直す。</summary>
        public void RefreshIcons() { ApplyIcons(); }

        private void ApplyIcons()
        {
            _btnCancel.Image = clsIcons.Menu("btnCancel");
            // Alignment changes only when an icon was found. Otherwise the button keeps its
            // text-only layout.
            if (_btnCancel.Image != null)
            {
                _btnCancel.ImageAlign = ContentAlignment.MiddleCenter;
                _btnCancel.TextAlign = ContentAlignment.MiddleCenter;
                _btnCancel.TextImageRelation = TextImageRelation.ImageBeforeText;
            }
        }

        /// <summary>解析対象のパスを表示する。</summary>
        public void SetTarget(string path)
        {
            _lblTarget.Text = "対象: " + path;
        }

        /// <summary>進捗情報を表示に反映する。</summary>
        public void UpdateProgress(string currentPath, long files, long folders,
                                   long bytes, long skipped, TimeSpan elapsed)
        {
            if (_cancelling)
                _lblCurrent.Text = "中断処理中...";
            else
            {
                string s = currentPath ?? "";
                // Keeps the tail of long paths. For example, a 100-character path becomes "..."
                // plus its last 67 characters, 70 characters in total.
                if (s.Length > 70) s = "..." + s.Substring(s.Length - 67);
                _lblCurrent.Text = string.IsNullOrEmpty(s) ? "準備中..." : "現在: " + s;
            }
            _lblStats1.Text = string.Format("ファイル: {0:N0}    フォルダ: {1:N0}", files, folders);
            _lblStats2.Text = "サイズ:  " + SizeFormat.Format(bytes)
                              + (skipped > 0 ? string.Format("    スキップ: {0:N0}", skipped) : "");
            // Under a minute shows tenths of a second, e.g. 42.3 秒. From 60 seconds on, it shows
            // whole minutes and zero-padded seconds, so 125 seconds gives 2 分 05 秒.
            string elapsedStr = elapsed.TotalSeconds < 60
                              ? string.Format("{0:0.0} 秒", elapsed.TotalSeconds)
                              : string.Format("{0} 分 {1:00} 秒", (int)elapsed.TotalMinutes, elapsed.Seconds);
            _lblStats3.Text = "経過:    " + elapsedStr;
        }

        /// <summary>呼出側から明示的に閉じる。</summary>
        public void RequestClose()
        {
            _allowClose = true;
            // Close is skipped if the window handle was never created or the form is disposed. The
            // flag is still set, so a later close is not intercepted.
            if (IsHandleCreated && !IsDisposed) Close();
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // 親の中央に配置(StartPosition=Manual)
            if (Owner != null)
            {
                Rectangle r = Owner.Bounds;
                // Centres the dialog on the owner's bounds. With no owner, the form keeps its
                // manual default location.
                int x = r.Left + (r.Width - Width) / 2;
                int y = r.Top + (r.Height - Height) / 2;
                Location = new Point(x, y);
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            // Closes for other reasons, such as application shutdown, pass through, as do any
            // closes after RequestClose.
            if (!_allowClose && e.CloseReason == CloseReason.UserClosing)
            {
                // ユーザがタイトルバーの × で閉じようとしたときは中断として扱う
                e.Cancel = true;
                RequestCancel();
            }
        }

        private void BtnCancel_Click(object sender, EventArgs e) { RequestCancel(); }

        private void RequestCancel()
        {
            if (_cancelling) return;
            _cancelling = true;
            // Disabling the button stops repeated clicks. The _cancelling flag also guards the
            // title-bar and Escape routes.
            _btnCancel.Enabled = false;
            _btnCancel.Text = "中断中...";
            _lblCurrent.Text = "中断処理中...";
            CancelRequested?.Invoke(this, EventArgs.Empty);
        }

        #region Designer
        private System.ComponentModel.IContainer components;
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            SuspendLayout();

            _lblTitle = new Label
            {
                Text = "解析中...",
                Font = new Font("Yu Gothic UI", 16, FontStyle.Bold),
                AutoSize = true,
                Location = new Point(20, 14)
            };

            _lblTarget = new Label
            {
                Text = "対象:",
                AutoSize = false,
                Location = new Point(20, 56),
                Size = new Size(480, 18),
                AutoEllipsis = true
            };

            _lblCurrent = new Label
            {
                Text = "準備中...",
                AutoSize = false,
                Location = new Point(20, 78),
                Size = new Size(480, 18),
                AutoEllipsis = true,
                ForeColor = System.Drawing.Color.DimGray
            };

            _progress = new ProgressBar
            {
                Style = ProgressBarStyle.Marquee,
                MarqueeAnimationSpeed = 30,
                Location = new Point(20, 106),
                Size = new Size(480, 16)
            };

            _lblStats1 = new Label
            {
                Text = "ファイル: 0    フォルダ: 0",
                AutoSize = false,
                Location = new Point(20, 134),
                Size = new Size(480, 18),
                Font = new Font("Yu Gothic UI", 9.5f)
            };

            _lblStats2 = new Label
            {
                Text = "サイズ:  0 B",
                AutoSize = false,
                Location = new Point(20, 154),
                Size = new Size(480, 18),
                Font = new Font("Yu Gothic UI", 9.5f)
            };

            _lblStats3 = new Label
            {
                Text = "経過:    0.0 秒",
                AutoSize = false,
                Location = new Point(20, 174),
                Size = new Size(480, 18),
                Font = new Font("Yu Gothic UI", 9.5f)
            };

            _btnCancel = new Button
            {
                Text = "中止",
                Size = new Size(100, 36),
                Location = new Point(400, 196),
                Font = new Font("Yu Gothic UI", 10f),
                TextAlign = ContentAlignment.MiddleCenter,
                FlatStyle = FlatStyle.System,
                UseVisualStyleBackColor = true
            };
            _btnCancel.Click += new EventHandler(BtnCancel_Click);

            AutoScaleDimensions = new System.Drawing.SizeF(96f, 96f);
            AutoScaleMode = AutoScaleMode.Dpi;
            Font = new System.Drawing.Font("Yu Gothic UI", 9f);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ShowIcon = false;
            StartPosition = FormStartPosition.Manual;
            Text = "WinDu - 解析中";
            ClientSize = new Size(520, 244);
            CancelButton = _btnCancel;
            KeyPreview = true;

            Controls.AddRange(new Control[] { _lblTitle, _lblTarget, _lblCurrent,
                                              _progress,
                                              _lblStats1, _lblStats2, _lblStats3,
                                              _btnCancel });
            ResumeLayout(false);
            PerformLayout();
        }
        #endregion
    }
}
