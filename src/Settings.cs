using System;
using System.IO;
using System.Xml.Serialization;

namespace WinDu
{
    /// <summary>
    /// ユーザー設定。アプリケーションデータフォルダの WinDu\settings.xml に XML で保存する。
    /// </summary>
    public class Settings
    {
        public string Theme { get; set; } = "System";
        public string LastFolder { get; set; } = "";
        /// <summary>起動時に前回のフォルダをパス欄へ入れる</summary>
        public bool LoadLastOnStartup { get; set; }

        /// <summary>int.MinValue means the position was never saved.</summary>
        public int WindowX { get; set; } = int.MinValue;
        public int WindowY { get; set; } = int.MinValue;
        /// <summary>200 or less keeps the designer's size.</summary>
        public int WindowW { get; set; }
        public int WindowH { get; set; }
        public bool WindowMaximized { get; set; }

        public int SplitterDistance { get; set; } = 400;
        public int BottomSplitterDistance { get; set; } = 332;
        /// <summary>列幅 "w,w,…"</summary>
        public string FolderColumnWidths { get; set; } = "";
        public string DetailColumnWidths { get; set; } = "";

        public int SunburstDepth { get; set; } = 1;
        public double OtherThresholdPercent { get; set; } = 1.0;
        public int MaxItems { get; set; } = 20;

        /// <summary>隠しファイル・システムファイルも集計する (合計がディスクと一致するよう既定はオン)</summary>
        public bool IncludeHidden { get; set; } = true;
        public bool IncludeSystem { get; set; } = true;

        private static string FilePath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WinDu", "settings.xml");

        /// <summary>Gives the defaults where the file is missing or unreadable.</summary>
        public static Settings Load()
        {
            try
            {
                using (var s = File.OpenRead(FilePath))
                    return (Settings)new XmlSerializer(typeof(Settings)).Deserialize(s);
            }
            catch
            {
                return new Settings();
            }
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            using (var s = File.Create(FilePath))
                new XmlSerializer(typeof(Settings)).Serialize(s, this);
        }
    }
}
