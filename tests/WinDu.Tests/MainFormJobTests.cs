using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using WinDu;
using Xunit;

namespace WinDu.Tests
{
    /// <summary>One test a job, each through frmMain as the program joins it.</summary>
    public class MainFormJobTests
    {
        private static string Name(string path) => Path.GetFileName(path);

        [Fact]
        public void J1_J13_SettingsSavedOnCloseComeBackInTheNextWindow()
        {
            using var h = new FormHarness();
            h.Open();
            h.Form.Location = new Point(30, 40);
            h.Form.Size = new Size(900, 600);
            h.Find<DataGridView>("gridFolders").Columns[0].Width = 250;
            h.Find<TextBox>("txtPath").Text = "/some/folder";
            h.Close();

            var saved = Settings.Load();
            Assert.Equal((30, 40, 900, 600), (saved.WindowX, saved.WindowY, saved.WindowW, saved.WindowH));
            Assert.Equal("/some/folder", saved.LastFolder);

            // The last folder comes back only with LoadLastOnStartup.
            h.Open();
            Assert.Equal(new Rectangle(30, 40, 900, 600), h.Form.Bounds);
            Assert.Equal(250, h.Find<DataGridView>("gridFolders").Columns[0].Width);
            Assert.Equal("", h.Find<TextBox>("txtPath").Text);
            h.Close();

            saved = Settings.Load();
            Assert.Equal("", saved.LastFolder);
            saved.LoadLastOnStartup = true;
            saved.LastFolder = "/some/folder";
            saved.Theme = "Dark";
            saved.SunburstDepth = 2;
            saved.SplitterDistance = 300;
            saved.Save();
            h.Open();
            Assert.Equal("/some/folder", h.Find<TextBox>("txtPath").Text);
            Assert.Equal(AppTheme.Dark, clsTheme.Current);
            Assert.Equal(2, h.Find<SunburstChart>("sunburst").MaxDepth);
            Assert.Equal(300, h.Find<SplitContainer>("splitTop").SplitterDistance);
        }

        [Fact]
        public void J2_ScanFillsBothListsTheChartTheBreadcrumbAndTheStatus()
        {
            using var h = new FormHarness();
            string root = h.MakeTree();
            h.Open();
            h.Find<TextBox>("txtPath").Text = root;
            // Enter in the path box starts the scan.
            h.Call("TxtPath_KeyDown", h.Find<TextBox>("txtPath"), new KeyEventArgs(Keys.Return));
            h.WaitScan();

            Assert.Equal("解析完了: 4 ファイル / 3 フォルダ / 4.6 KB", h.Status);
            var grid = h.Find<DataGridView>("gridFolders");
            Assert.Equal(2, grid.RowCount);
            Assert.Equal(new[] { "big", "3.9 KB", "85.1 %", "2", "1" }, Enumerable.Range(0, 5).Select(c => h.Cell("gridFolders", 0, c)));
            Assert.Equal("small", h.Cell("gridFolders", 1, 0));

            Assert.Equal(3, h.Find<DataGridView>("gridDetails").RowCount);
            Assert.Equal(new[] { "top, \"q\".txt", "File", "200 B", "4.3 %", "0", "0" }, Enumerable.Range(0, 6).Select(c => h.Cell("gridDetails", 2, c)));
            Assert.Equal(File.GetLastWriteTime(Path.Combine(root, "top, \"q\".txt")).ToString("yyyy-MM-dd HH:mm"), h.Cell("gridDetails", 2, 6));
            Assert.Equal(Path.Combine(root, "top, \"q\".txt"), h.Cell("gridDetails", 2, 7));

            Assert.Same(h.View, h.Find<SunburstChart>("sunburst").Root);
            Assert.Equal(root, h.View.FullPath);
            var crumbs = h.Find<ctlBreadcrumb>("breadcrumb").Controls[0].Controls.Cast<Control>().Select(c => c.Text).ToList();
            Assert.Equal("scanroot", crumbs.Last());
            Assert.Contains(Name(h.Dir), crumbs);
        }

        [Fact]
        public void J3_CancelShowsThePartialTreeAndAnIncompleteFolderSaysSo()
        {
            using var h = new FormHarness();
            string root = Path.Combine(h.Dir, "many");
            for (int i = 0; i < 100; i++)
                for (int j = 0; j < 100; j++)
                    Directory.CreateDirectory(Path.Combine(root, "d" + i, "e" + j));
            h.Open();
            h.Find<TextBox>("txtPath").Text = root;
            h.Find<Button>("btnScan").PerformClick();
            var splash = Application.OpenForms.OfType<frmScanProgress>().Single();
            // The first progress report shows the scan under way; 中止 on the progress dialog.
            h.WaitFor(() => h.Status.StartsWith("解析中: "));
            splash.Controls.OfType<Button>().Single(b => b.Text == "中止").PerformClick();
            h.WaitScan();

            Assert.StartsWith("解析を中断しました (途中経過): ", h.Status);
            Assert.Same(h.Root, h.View);
            Assert.True(h.Root.IsIncomplete);
            Assert.InRange(h.Root.FolderCount, 1, 10099);
            Assert.Contains($" {h.Root.FolderCount:N0} フォルダ", h.Status);

            var rows = (System.Collections.Generic.List<DiskItem>)h.Field("_folderRows");
            int row = rows.FindIndex(d => d.IsIncomplete);
            h.DoubleClickRow("gridFolders", row);
            Assert.True(h.View.IsIncomplete);
            Assert.Equal("このフォルダは解析を中断したため途中までの集計です ([更新] で解析し直せます)", h.Status);
        }

        [Fact]
        public void J5_DrillDownTakesTheFolderFromTheScannedTree()
        {
            using var h = new FormHarness();
            h.Open();
            h.Scan(h.MakeTree());
            var big = h.Root.Children.Single(c => c.Name == "big");

            h.DoubleClickRow("gridFolders", 0);

            Assert.False(h.Scanning);
            Assert.Same(big, h.View);
            Assert.Equal("sub", h.Cell("gridFolders", 0, 0));
            Assert.Same(big, h.Find<SunburstChart>("sunburst").Root);
        }

        [Fact]
        public void J6_BackReturnsThroughTheDrilledLevelsThenIsDisabled()
        {
            using var h = new FormHarness();
            h.Open();
            h.Scan(h.MakeTree());
            var big = h.Root.Children.Single(c => c.Name == "big");
            h.DoubleClickRow("gridFolders", 0);
            h.DoubleClickRow("gridFolders", 0);
            Assert.Equal("sub", h.View.Name);
            var back = h.Find<Button>("btnBack");

            back.PerformClick();
            Assert.Same(big, h.View);
            back.PerformClick();
            Assert.Same(h.Root, h.View);
            Assert.False(back.Enabled);
        }

        [Fact]
        public void J6_UpAndABreadcrumbLevelMoveInTheTreeAndAboveTheRootRescan()
        {
            using var h = new FormHarness();
            h.Open();
            string root = h.MakeTree();
            h.Scan(root);
            var scanned = h.Root;
            h.DoubleClickRow("gridFolders", 0);
            h.DoubleClickRow("gridFolders", 0);
            var up = h.Find<Button>("btnUp");

            up.PerformClick();
            Assert.Same(scanned.Children.Single(c => c.Name == "big"), h.View);

            var bc = h.Find<ctlBreadcrumb>("breadcrumb");
            var link = bc.Controls[0].Controls.OfType<LinkLabel>().Single(l => l.Text == "scanroot");
            typeof(ctlBreadcrumb).GetMethod("Link_Clicked", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(bc, new object[] { link, null });
            Assert.Same(scanned, h.View);

            up.PerformClick();
            h.WaitScan();
            Assert.Equal(h.Dir, h.View.FullPath);
            Assert.NotSame(scanned, h.Root);
            Assert.Contains(h.Root.Children, c => c.Name == "scanroot" && c.SizeBytes == 4700);
        }

        [Fact]
        public void J7_RefreshGraftsTheRescannedFolderAndMovesItsAncestors()
        {
            using var h = new FormHarness();
            h.Open();
            string root = h.MakeTree();
            h.Scan(root);
            var scanned = h.Root;
            h.DoubleClickRow("gridFolders", 0);
            FormHarness.WriteFile(Path.Combine(root, "big", "new.bin"), 1000);

            h.Find<Button>("btnRefresh").PerformClick();
            h.WaitScan();

            Assert.Equal("解析完了: 3 ファイル / 1 フォルダ / 4.9 KB", h.Status);
            Assert.Same(scanned, h.Root);
            Assert.Same(h.View, scanned.Children.Single(c => c.Name == "big"));
            Assert.Same(scanned, h.View.Parent);
            Assert.Equal((5700L, 5, 3), (scanned.SizeBytes, scanned.FileCount, scanned.FolderCount));
        }

        [Fact]
        public void J8_CsvOfTheShownFolderReadsBack()
        {
            using var h = new FormHarness();
            h.Open();
            string root = h.MakeTree();
            h.Scan(root);
            string csv = Path.Combine(h.Dir, "out.csv");

            // The arguments that ExportCurrentToCsv passes after its save dialog.
            var view = h.View;
            CsvOutput.Write(csv, view.Children.OrderByDescending(c => c.SizeBytes), view.SizeBytes);

            byte[] bytes = File.ReadAllBytes(csv);
            Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, bytes.Take(3));
            string[] lines = Encoding.UTF8.GetString(bytes, 3, bytes.Length - 3).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal("名前,種別,サイズ,割合,ファイル数,フォルダ数,更新日時,フルパス", lines[0]);
            Assert.StartsWith("big,Folder,4000,85.1,2,1,", lines[1]);
            Assert.StartsWith("small,Folder,500,10.6,1,0,", lines[2]);
            string file = Path.Combine(root, "top, \"q\".txt");
            Assert.Equal("\"top, \"\"q\"\".txt\",File,200,4.3,0,0," + File.GetLastWriteTime(file).ToString("yyyy-MM-dd HH:mm") +
                         ",\"" + file.Replace("\"", "\"\"") + "\"", lines[3]);
            Assert.Equal(4, lines.Length);
        }

        [Fact]
        public void J9_DepthFromTheMenuRedrawsTheRingsAndIsSaved()
        {
            using var h = new FormHarness();
            h.Open();
            h.Scan(h.MakeTree());
            var chart = h.Find<SunburstChart>("sunburst");

            h.Find<Button>("btnDepth").ContextMenuStrip.Items[2].PerformClick();

            Assert.Equal(3, chart.MaxDepth);
            Assert.Equal("深さ: 3 ▼", h.Find<Button>("btnDepth").Text);
            Assert.Equal(2, h.Segments.Max(s => s.Depth));
            Assert.Equal(3, Settings.Load().SunburstDepth);
        }

        [Fact]
        public void J10_ThemeFromTheMenuRecoloursTheWindowAndIsSaved()
        {
            using var h = new FormHarness();
            h.Open();
            var item = h.Find<Button>("btnTheme").ContextMenuStrip.Items.OfType<ToolStripMenuItem>().Single(i => Equals(i.Tag, AppTheme.Dark));

            item.PerformClick();

            var pal = clsTheme.Pal;
            Assert.True(pal.IsDark);
            Assert.Equal(pal.FormBack, h.Form.BackColor);
            Assert.Equal(pal.CardBack, h.Find<DataGridView>("gridDetails").BackgroundColor);
            Assert.Equal(pal.BreadcrumbBack, h.Find<ctlBreadcrumb>("breadcrumb").BackColor);
            Assert.Equal(pal.CardBack, h.Find<SunburstChart>("sunburst").BackColor);
            Assert.True(item.Checked);
            Assert.Equal("Dark", Settings.Load().Theme);
        }

        [Fact]
        public void J11_HoverOverASegmentPutsItsDetailsInTheTooltipAndSmallItemsAreGrouped()
        {
            using var h = new FormHarness();
            new Settings { MaxItems = 2 }.Save();
            h.Open();
            string root = h.MakeTree();
            h.Scan(root);
            var chart = h.Find<SunburstChart>("sunburst");
            var segments = h.Segments;
            var tip = (ToolTip)h.Field("tipChart");

            string HoverOver(ChartSegment s)
            {
                double a = (s.StartAngle + s.SweepAngle / 2) * Math.PI / 180, r = (s.InnerRadius + s.OuterRadius) / 2;
                var move = typeof(Control).GetMethod("OnMouseMove", BindingFlags.NonPublic | BindingFlags.Instance);
                move.Invoke(chart, new object[] { new MouseEventArgs(MouseButtons.None, 0, (int)(chart.Width / 2f + r * Math.Cos(a)), (int)(chart.Height / 2f + r * Math.Sin(a)), 0) });
                return tip.GetToolTip(chart);
            }

            Assert.Equal("big\nサイズ: 3.9 KB\n割合: 85.1%\nファイル数: 2\nフォルダ数: 1\nパス: " + Path.Combine(root, "big"),
                         HoverOver(segments.Single(s => s.Item.Name == "big")));
            Assert.StartsWith("(その他 1 件)\nサイズ: 200 B\n割合: 4.3%", HoverOver(segments.Single(s => s.IsOther)));
            // Off the rings the tooltip holds no earlier segment's text.
            Assert.Equal("", HoverOver(new ChartSegment { StartAngle = 0, SweepAngle = 0, InnerRadius = 2, OuterRadius = 2 }));
        }

        [Fact]
        public void J12_RowActionsStartExplorerOnTheItemOrItsParentAndCopyThePath()
        {
            using var h = new FormHarness();
            // A recorder named explorer.exe, first on PATH, writes the arguments it is started with.
            string bin = Path.Combine(h.Dir, "bin"), log = Path.Combine(h.Dir, "explorer.log");
            Directory.CreateDirectory(bin);
            File.WriteAllText(Path.Combine(bin, "explorer.exe"), "#!/bin/sh\necho \"$*\" >> '" + log + "'\n");
            Process.Start("chmod", "+x " + Path.Combine(bin, "explorer.exe")).WaitForExit();
            string oldPath = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", bin + ":" + oldPath);
            try
            {
                h.Open();
                string root = h.MakeTree();
                h.Scan(root);
                h.DoubleClickRow("gridFolders", 0);
                string big = Path.Combine(root, "big"), file = Path.Combine(big, "b1.bin");
                var grid = h.Find<DataGridView>("gridDetails");

                int started = 0;
                string Started()
                {
                    started++;
                    h.WaitFor(() => File.Exists(log) && File.ReadAllLines(log).Length >= started);
                    return File.ReadAllLines(log)[started - 1];
                }
                string Run(string menu, int row)
                {
                    // A right click on the row keeps it as the context menu's target.
                    var cell = grid.GetCellDisplayRectangle(0, row, false);
                    h.Call("Grid_MouseDown", grid, new MouseEventArgs(MouseButtons.Right, 1, cell.X + 5, cell.Y + 5, 0));
                    var ctx = (ContextMenuStrip)h.Field("ctxItem");
                    ctx.Close();
                    ctx.Items[menu].PerformClick();
                    return Started();
                }

                Assert.Equal("/select," + file, Run("mnuOpenExplorer", 0));
                Assert.Equal(Path.Combine(big, "sub"), Run("mnuOpenExplorer", 1));
                Assert.Equal(big, Run("mnuOpenParent", 0));
                h.DoubleClickRow("gridDetails", 0);
                Assert.Equal("/select," + file, Started());

                ((ContextMenuStrip)h.Field("ctxItem")).Items["mnuCopyPath"].PerformClick();
                Assert.Equal(file, Clipboard.GetText());
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", oldPath);
            }
        }
    }
}
