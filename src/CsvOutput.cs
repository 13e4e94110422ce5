using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace WinDu
{
    /// <summary>一覧を CSV ファイルに出力する</summary>
    public static class CsvOutput
    {
        /// <summary>
        /// Writes a header and one row per item with the details list's columns: the size as a
        /// byte count and the share of totalBytes in percent. UTF-8 with a BOM, so that a
        /// spreadsheet on Windows reads the Japanese text.
        /// </summary>
        public static void Write(string fileName, IEnumerable<DiskItem> items, long totalBytes)
        {
            var sb = new StringBuilder();
            sb.Append("名前,種別,サイズ,割合,ファイル数,フォルダ数,更新日時,フルパス\r\n");
            foreach (var c in items)
            {
                double pct = totalBytes > 0 ? ((double)c.SizeBytes / totalBytes) * 100.0 : 0.0;
                string[] fields =
                {
                    c.Name,
                    c.IsLink ? "Link" : (c.IsDirectory ? "Folder" : "File"),
                    c.SizeBytes.ToString(CultureInfo.InvariantCulture),
                    pct.ToString("0.0", CultureInfo.InvariantCulture),
                    c.FileCount.ToString(CultureInfo.InvariantCulture),
                    c.FolderCount.ToString(CultureInfo.InvariantCulture),
                    c.LastWriteTime == DateTime.MinValue ? "" : c.LastWriteTime.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
                    c.FullPath,
                };
                for (int i = 0; i < fields.Length; i++)
                {
                    if (i > 0) sb.Append(',');
                    sb.Append(Quote(fields[i]));
                }
                sb.Append("\r\n");
            }
            File.WriteAllText(fileName, sb.ToString(), new UTF8Encoding(true));
        }

        // カンマ・引用符・改行を含む値は "" で囲み、中の " は "" にする
        private static string Quote(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            if (s.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0) return s;
            return "\"" + s.Replace("\"", "\"\"") + "\"";
        }
    }
}
