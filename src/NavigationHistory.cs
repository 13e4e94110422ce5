using System;
using System.Collections.Generic;

namespace WinDu
{
    /// <summary>表示したフォルダの履歴 ([戻る] 用)</summary>
    public class NavigationHistory
    {
        private readonly List<string> _entries = new List<string>();

        /// <summary>戻れる履歴があるか</summary>
        public bool CanGoBack => _entries.Count > 1;

        /// <summary>
        /// Adds the path unless it is already the newest entry (compared without case), so a
        /// rescan reached through Back does not make a second entry.
        /// </summary>
        public void Push(string path)
        {
            if (_entries.Count > 0 && string.Equals(_entries[_entries.Count - 1], path, StringComparison.OrdinalIgnoreCase)) return;
            _entries.Add(path);
        }

        /// <summary>
        /// Drops the newest entry and returns the one before it; returns null and changes nothing
        /// when there is none.
        /// </summary>
        public string Back()
        {
            if (!CanGoBack) return null;
            _entries.RemoveAt(_entries.Count - 1);
            return _entries[_entries.Count - 1];
        }
    }
}
