/*
 * Loads theme icons embedded in the assembly as Image or Icon objects, picking the light or dark
 * set from the current palette. Button and Menu add a size suffix to the name and go through
 * LoadImage, while Form goes through LoadIcon. Each loader builds a cache key and a manifest
 * resource name from the variant and the name, reads the bytes with ReadResource, and caches the
 * result. A missing resource returns null and is not cached, so it is looked up again on every
 * call. Because the variant is part of the key, entries for both sets can sit in the caches side
 * by side.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;

namespace WinDu
{
    /// <summary>
    /// テーマごとのアイコン資源を Image / Icon としてロードするヘルパ。
    /// 明暗 2 セットを clsTheme.Pal.IsDark に応じて切り替えて返す。
    /// </summary>
    public static class clsIcons
    {
        private static readonly Dictionary<string, Image> _imgCache =
            new Dictionary<string, Image>(StringComparer.Ordinal);

        private static readonly Dictionary<string, Icon> _icoCache =
            new Dictionary<string, Icon>(StringComparer.Ordinal);

        /// <summary>ボタン icon(24px PNG)を Image で返す。</summary>
        public static Image Button(string name)
        {
            return LoadImage(name + "_24");
        }

        /// <summary>メニュー icon(16px PNG)を Image で返す。</summary>
        public static Image Menu(string name)
        {
            return LoadImage(name + "_16");
        }

        /// <summary>フォーム用 icon(ICO)を Icon で返す。</summary>
        public static Icon Form(string name)
        {
            return LoadIcon(name);
        }

        /// <summary>テーマ切替時、資源ストリーム由来のキャッシュを解放したいとき用。</summary>
        public static void ResetCache()
        {
            // Clearing only drops the references. The next request for any name reloads it from
            // the resources.
            _imgCache.Clear();
            _icoCache.Clear();
        }

        private static string Variant()
        {
            // Uses the light set while no palette is assigned.
            return (clsTheme.Pal != null && clsTheme.Pal.IsDark) ? "dark" : "light";
        }

        private static Image LoadImage(string nameWithSize)
        {
            string variant = Variant();
            string key = variant + "/" + nameWithSize;
            if (_imgCache.TryGetValue(key, out Image cached)) return cached;

            // Example: Menu("btnCancel") under a dark palette reads
            // WinDu.Resources.icons.dark.btnCancel_16.png, cached under the key dark/btnCancel_16.
            string resName = "WinDu.Resources.icons." + variant + "." + nameWithSize + ".png";
            byte[] bytes = ReadResource(resName);
            if (bytes == null) return null;
            // Image.FromStream は Image が生きている間ストリームを使うため、ストリームは閉じない。
            Image img = Image.FromStream(new MemoryStream(bytes, writable: false));
            _imgCache[key] = img;
            return img;
        }

        private static Icon LoadIcon(string name)
        {
            string variant = Variant();
            string key = variant + "/" + name;
            if (_icoCache.TryGetValue(key, out Icon cached)) return cached;

            string resName = "WinDu.Resources.icons." + variant + "." + name + ".ico";
            byte[] bytes = ReadResource(resName);
            if (bytes == null) return null;
            using (var stream = new MemoryStream(bytes, writable: false))
            {
                var ico = new Icon(stream);     // ストリーム内容を copy として保持するので後で stream を閉じて良い
                _icoCache[key] = ico;
                return ico;
            }
        }

        private static byte[] ReadResource(string resourceName)
        {
            Assembly asm = typeof(clsIcons).Assembly;
            using (Stream s = asm.GetManifestResourceStream(resourceName))
            {
                if (s == null) return null;
                // The buffer is sized from the stream length. The loop calls Read again because
                // one call may return fewer bytes than requested.
                var buf = new byte[s.Length];
                int read = 0;
                while (read < buf.Length)
                {
                    int n = s.Read(buf, read, buf.Length - read);
                    if (n <= 0) break;
                    read += n;
                }
                return buf;
            }
        }
    }
}
