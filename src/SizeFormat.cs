namespace WinDu
{
    /// <summary>バイト数を表示用の文字列にする</summary>
    public static class SizeFormat
    {
        private static readonly string[] Units = { "KB", "MB", "GB", "TB" };

        /// <summary>
        /// Below 1 KB gives "N B"; above that KB, MB, GB or TB in steps of 1024 with one decimal.
        /// Example: 41943040 gives "40.0 MB".
        /// </summary>
        public static string Format(long bytes)
        {
            if (bytes < 1024) return bytes.ToString() + " B";
            double value = bytes / 1024.0;
            int unit = 0;
            while (value >= 1024.0 && unit < Units.Length - 1)
            {
                value /= 1024.0;
                unit++;
            }
            return value.ToString("0.0") + " " + Units[unit];
        }
    }
}
