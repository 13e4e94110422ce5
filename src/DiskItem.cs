using System;
using System.Collections.Generic;

namespace WinDu
{
    /// <summary>解析ツリーの 1 ノード (フォルダまたはファイル)</summary>
    public class DiskItem
    {
        /// <summary>エントリ名</summary>
        public string Name { get; set; }

        /// <summary>ファイルシステムが返すフルパス</summary>
        public string FullPath { get; set; }

        /// <summary>親ノード (ルートは null)</summary>
        public DiskItem Parent { get; set; }

        /// <summary>
        /// Subfolders and files of a walked folder; null for files and for links, which are not
        /// walked.
        /// </summary>
        public List<DiskItem> Children { get; set; }

        public bool IsDirectory { get; set; }

        /// <summary>リンク (ReparsePoint)。中身はたどらない。</summary>
        public bool IsLink { get; set; }

        /// <summary>A folder's size covers everything beneath it.</summary>
        public long SizeBytes { get; set; }

        /// <summary>配下の全ファイル数</summary>
        public int FileCount { get; set; }

        /// <summary>配下の全フォルダ数 (自身は含まない)</summary>
        public int FolderCount { get; set; }

        /// <summary>DateTime.MinValue when unknown.</summary>
        public DateTime LastWriteTime { get; set; } = DateTime.MinValue;

        /// <summary>解析を中断したため途中までの集計</summary>
        public bool IsIncomplete { get; set; }

        /// <summary>読み取れなかったフォルダ (一覧でエラー色表示)</summary>
        public bool IsMarked { get; set; }

        /// <summary>Short note shown after the name; never null, empty when there is none.</summary>
        public string StatusNote { get; set; } = "";
    }
}
