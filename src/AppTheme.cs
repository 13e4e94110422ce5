namespace WinDu
{
    /// <summary>表示テーマ</summary>
    public enum AppTheme
    {
        /// <summary>OS の既定色を使う</summary>
        System = 0,

        /// <summary>明るい背景に黒文字</summary>
        Light = 1,

        /// <summary>暗い背景に白文字</summary>
        Dark = 2,

        // ------ 和風カラー系 (10-19) ------

        /// <summary>桜舞 Sakura</summary>
        Sakura = 10,

        /// <summary>若葉 Wakaba</summary>
        Wakaba = 11,

        /// <summary>海 Umi</summary>
        Umi = 12,

        // ------ Solarized 系 (20-29) ------

        /// <summary>Solarized Light</summary>
        SolarizedLight = 20,

        /// <summary>Solarized Dark</summary>
        SolarizedDark = 21,

        // ------ 長時間読書向け (30-39) ------

        /// <summary>Sepia</summary>
        Sepia = 30,

        // ------ アクセシビリティ向け (40-49) ------

        /// <summary>High Contrast</summary>
        HighContrast = 40,
    }
}
