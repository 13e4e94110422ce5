/*
 * Holds one snapshot of the scan counters and the path currently being visited.
 */
namespace WinDu
{
    /// <summary>解析中の進捗情報</summary>
    public struct ScanProgress
    {
        public string CurrentPath;
        public long TotalFiles;
        public long TotalFolders;
        public long TotalBytes;
        public long Skipped;
    }
}
