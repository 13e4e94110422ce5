/*
 * Tests for the disk scanner, the navigation history, size formatting and settings loading, each
 * building its own input and checking the results with assertions. Tests that touch the disk open
 * a FormHarness in a using declaration and write their files under its Dir, and the harness is
 * disposed when the test ends. The settings test expects Save to write to
 * config/WinDu/settings.xml under that directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using WinDu;
using Xunit;

namespace WinDu.Tests
{
    /// <summary>The rules that the jobs rest on: the scanner's, the history's, sizes and settings.</summary>
    public class RuleTests
    {
        [Fact]
        public void ScannerLeavesHiddenEntriesOutUnlessAskedAndKeepsTheTotals()
        {
            using var h = new FormHarness();
            string root = Path.Combine(h.Dir, "r");
            FormHarness.WriteFile(Path.Combine(root, "seen.bin"), 50);
            FormHarness.WriteFile(Path.Combine(root, ".hidden.bin"), 100);
            FormHarness.WriteFile(Path.Combine(root, ".hdir", "x.bin"), 10);

            // The first argument chooses whether hidden entries are kept. With it false, the
            // dot-named file and folder are both left out, so only the 50-byte file counts.
            var without = new DiskScanner(false, true).Scan(root, CancellationToken.None, null);
            var scanner = new DiskScanner(true, true);
            var with = scanner.Scan(root, CancellationToken.None, null);

            Assert.Equal(new[] { "seen.bin" }, without.Children.Select(c => c.Name));
            Assert.Equal((50L, 1, 0), (without.SizeBytes, without.FileCount, without.FolderCount));
            // 50 + 100 + 10 gives 160 bytes over three files, and the one folder is .hdir, so the
            // root is not counted in FolderCount.
            Assert.Equal((160L, 3, 1), (with.SizeBytes, with.FileCount, with.FolderCount));
            // The scanner's running totals must match the returned tree, and no entry is skipped.
            Assert.Equal((160L, 3L, 1L, 0L), (scanner.TotalBytes, scanner.TotalFiles, scanner.TotalFolders, scanner.Skipped));
            Assert.False(with.IsIncomplete);
        }

        [Fact]
        public void ScannerListsLinksWithoutWalkingThem()
        {
            using var h = new FormHarness();
            string root = Path.Combine(h.Dir, "r"), target = Path.Combine(h.Dir, "target");
            FormHarness.WriteFile(Path.Combine(target, "t.bin"), 700);
            Directory.CreateDirectory(root);
            // This test needs the ln command, so it runs only where that tool exists. WaitForExit
            // makes sure each link exists before the scan starts.
            Process.Start("ln", $"-s \"{target}\" \"{root}/dirlink\"").WaitForExit();
            Process.Start("ln", $"-s \"{target}/t.bin\" \"{root}/filelink\"").WaitForExit();

            var tree = new DiskScanner(true, true).Scan(root, CancellationToken.None, null);

            var dir = tree.Children.Single(c => c.Name == "dirlink");
            var file = tree.Children.Single(c => c.Name == "filelink");
            // The directory link is listed but not walked, so it has no children and a size of
            // zero.
            Assert.True(dir.IsLink && dir.IsDirectory && dir.Children == null && dir.SizeBytes == 0);
            Assert.True(file.IsLink && !file.IsDirectory && file.SizeBytes == 0);
            // The 700-byte target is reached only through links, so it adds nothing to the root.
            Assert.Equal(0L, tree.SizeBytes);
        }

        [Theory]
        [InlineData("/\\tmp\\data", "\\tmp\\data")]
        [InlineData("/tmp//data/", "\\tmp\\data")]
        [InlineData("/", "\\")]
        [InlineData("C:\\", "C:\\")]
        [InlineData(null, "")]
        public void NormalizePathKeepsOneBackslashAndNoTrailingOneButOnARoot(string path, string expected)
        {
            // Forward slashes become backslashes, doubled separators collapse to one, and a
            // trailing separator is kept only on a root. Null gives an empty string.
            Assert.Equal(expected, DiskScanner.NormalizePath(path));
        }

        [Fact]
        public void HistoryIgnoresARepeatOfTheNewestPathAndBackStopsAtTheFirst()
        {
            var history = new NavigationHistory();
            history.Push("/a");
            Assert.False(history.CanGoBack);
            history.Push("/a/b");
            // "/A/B" counts as a repeat of "/a/b", so the comparison ignores case and no entry is
            // added.
            history.Push("/A/B");

            Assert.Equal("/a", history.Back());
            Assert.False(history.CanGoBack);
            Assert.Null(history.Back());
        }

        /// <summary>
        /// 1023 stays in bytes. 1024 to the fifth power has no unit above TB, so it shows as 1024.0
        /// TB.
        /// </summary>
        [Theory]
        [InlineData(1023L, "1023 B")]
        [InlineData(1024L, "1.0 KB")]
        [InlineData(1048576L, "1.0 MB")]
        [InlineData(1099511627776L, "1.0 TB")]
        [InlineData(1125899906842624L, "1024.0 TB")]
        public void SizeFormatStepsUnitsBy1024(long bytes, string expected)
        {
            Assert.Equal(expected, SizeFormat.Format(bytes));
        }

        [Fact]
        public void ABrokenSettingsFileGivesTheDefaults()
        {
            using var h = new FormHarness();
            new Settings { Theme = "Dark", SunburstDepth = 3 }.Save();
            string file = Path.Combine(h.Dir, "config", "WinDu", "settings.xml");
            // Cutting the file to 60 characters leaves broken XML, so Load falls back to the
            // defaults and the saved Dark theme and depth of 3 are lost.
            File.WriteAllText(file, File.ReadAllText(file).Substring(0, 60));

            var s = Settings.Load();

            Assert.Equal(("System", 1, int.MinValue, 400, 332, 20, 1.0), (s.Theme, s.SunburstDepth, s.WindowX, s.SplitterDistance, s.BottomSplitterDistance, s.MaxItems, s.OtherThresholdPercent));
            Assert.True(s.IncludeHidden && s.IncludeSystem && !s.LoadLastOnStartup);
        }
    }
}
