using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;

namespace WinDu
{
    /// <summary>
    /// フォルダを再帰的に走査し、サイズ・件数を集計した DiskItem のツリーを作る。
    /// </summary>
    public class DiskScanner
    {
        // 進捗通知の最短間隔 (ステータス更新タイマーは 500 ms 間隔)
        private const int ReportIntervalMs = 200;

        private readonly bool _includeHidden;
        private readonly bool _includeSystem;
        private IProgress<ScanProgress> _progress;
        private readonly Stopwatch _clock = new Stopwatch();
        private long _nextReportMs;

        public DiskScanner(bool includeHidden, bool includeSystem)
        {
            _includeHidden = includeHidden;
            _includeSystem = includeSystem;
        }

        /// <summary>
        /// The tree as far as the walk got; after a cancel, every unfinished folder and its
        /// ancestors carry IsIncomplete.
        /// </summary>
        public DiskItem PartialRoot { get; private set; }

        public long TotalFiles { get; private set; }
        public long TotalFolders { get; private set; }
        public long TotalBytes { get; private set; }
        /// <summary>読み取れずにスキップしたフォルダ数</summary>
        public long Skipped { get; private set; }

        /// <summary>
        /// Walks the folder at NormalizePath(path) and all beneath it and returns its root item.
        /// A cancel throws OperationCanceledException and leaves the partial tree in PartialRoot.
        /// </summary>
        public DiskItem Scan(string path, CancellationToken token, IProgress<ScanProgress> progress)
        {
            var di = new DirectoryInfo(NormalizePath(path));
            var root = new DiskItem
            {
                Name = di.Name,
                FullPath = di.FullName,
                IsDirectory = true,
                LastWriteTime = di.LastWriteTime,
            };
            PartialRoot = root;
            _progress = progress;
            _clock.Restart();
            Walk(root, di, token);
            return root;
        }

        private void Walk(DiskItem dir, DirectoryInfo di, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            dir.Children = new List<DiskItem>();
            FileSystemInfo[] entries;
            try
            {
                entries = di.GetFileSystemInfos();
            }
            catch (UnauthorizedAccessException)
            {
                MarkSkipped(dir, "アクセス拒否");
                return;
            }
            catch (IOException)
            {
                MarkSkipped(dir, "読み取りエラー");
                return;
            }

            // Cleared only when every entry is done, so a cancel leaves it set on this folder and,
            // through the unwinding callers, on all its ancestors.
            dir.IsIncomplete = true;
            foreach (FileSystemInfo e in entries)
            {
                token.ThrowIfCancellationRequested();
                FileAttributes a = e.Attributes;
                if (!_includeHidden && (a & FileAttributes.Hidden) != 0) continue;
                if (!_includeSystem && (a & FileAttributes.System) != 0) continue;

                var item = new DiskItem
                {
                    Name = e.Name,
                    FullPath = e.FullName,
                    Parent = dir,
                    IsDirectory = (a & FileAttributes.Directory) != 0,
                    // リンク先はたどらない (サイズ 0、子なし)
                    IsLink = (a & FileAttributes.ReparsePoint) != 0,
                    LastWriteTime = e.LastWriteTime,
                };
                dir.Children.Add(item);

                if (item.IsDirectory)
                {
                    dir.FolderCount++;
                    TotalFolders++;
                    if (!item.IsLink)
                    {
                        // The child's totals reach this folder even when a cancel unwinds through
                        // it, so the partial tree adds up.
                        try { Walk(item, (DirectoryInfo)e, token); }
                        finally
                        {
                            dir.SizeBytes += item.SizeBytes;
                            dir.FileCount += item.FileCount;
                            dir.FolderCount += item.FolderCount;
                        }
                    }
                }
                else
                {
                    if (!item.IsLink) item.SizeBytes = ((FileInfo)e).Length;
                    dir.SizeBytes += item.SizeBytes;
                    dir.FileCount++;
                    TotalFiles++;
                    TotalBytes += item.SizeBytes;
                }
                Report(dir.FullPath);
            }
            dir.IsIncomplete = false;
        }

        private void MarkSkipped(DiskItem dir, string note)
        {
            dir.IsMarked = true;
            dir.StatusNote = note;
            Skipped++;
        }

        private void Report(string currentPath)
        {
            if (_progress == null || _clock.ElapsedMilliseconds < _nextReportMs) return;
            _nextReportMs = _clock.ElapsedMilliseconds + ReportIntervalMs;
            _progress.Report(new ScanProgress
            {
                CurrentPath = currentPath,
                TotalFiles = TotalFiles,
                TotalFolders = TotalFolders,
                TotalBytes = TotalBytes,
                Skipped = Skipped,
            });
        }

        /// <summary>
        /// Returns the path with '\' as its only separator, each run of separators made one, and
        /// no trailing separator except on a root ("C:\", "\"). Null or empty gives "".
        /// Example: "/\tmp\data/" gives "\tmp\data".
        /// </summary>
        public static string NormalizePath(string path)
        {
            if (string.IsNullOrEmpty(path)) return "";
            string p = Regex.Replace(path.Replace('/', '\\'), @"\\{2,}", @"\");
            bool isRoot = p == @"\" || (p.Length == 3 && p[1] == ':');
            if (!isRoot && p.EndsWith(@"\")) p = p.Substring(0, p.Length - 1);
            return p;
        }
    }
}
