using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using WinDu;
using Xunit;

// Windows Forms wants one UI thread.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WinDu.Tests
{
    /// <summary>
    /// Opens frmMain as the program does, against its own settings folder and a scanned tree in a
    /// temporary folder, and drives it through its controls and designer-wired handlers.
    /// </summary>
    internal sealed class FormHarness : IDisposable
    {
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        public readonly string Dir;
        public frmMain Form;

        public FormHarness()
        {
            Dir = Path.Combine(Path.GetTempPath(), "windu-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Dir);
            // Mono's ApplicationData follows XDG_CONFIG_HOME, so no test touches the user's settings.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Dir, "config"));
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        }

        /// <summary>
        /// scanroot: big/b1 3000 B, big/sub/s1 1000 B, small/m 500 B and a 200 B file whose name
        /// holds a comma and quotes: 4 files, 3 folders, 4700 B.
        /// </summary>
        public string MakeTree()
        {
            string root = Path.Combine(Dir, "scanroot");
            WriteFile(Path.Combine(root, "big", "b1.bin"), 3000);
            WriteFile(Path.Combine(root, "big", "sub", "s1.bin"), 1000);
            WriteFile(Path.Combine(root, "small", "m.bin"), 500);
            WriteFile(Path.Combine(root, "top, \"q\".txt"), 200);
            return root;
        }

        public static void WriteFile(string path, int size)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, new byte[size]);
        }

        public frmMain Open()
        {
            Form = new frmMain();
            Form.Show();
            Application.DoEvents();
            return Form;
        }

        public void Close()
        {
            Form.Close();
            Form.Dispose();
            Application.DoEvents();
        }

        public T Find<T>(string name) where T : Control => (T)Form.Controls.Find(name, true).Single();

        public string Status => Find<StatusStrip>("statusStrip").Items["lblStatus"].Text;

        public object Field(string name) => typeof(frmMain).GetField(name, Private).GetValue(Form);

        public DiskItem View => (DiskItem)Field("_currentView");
        public DiskItem Root => (DiskItem)Field("_scanRoot");
        public bool Scanning => Field("_cts") != null;

        /// <summary>The rings that the chart draws and hit-tests.</summary>
        public System.Collections.Generic.List<ChartSegment> Segments =>
            (System.Collections.Generic.List<ChartSegment>)typeof(SunburstChart).GetField("_segments", Private).GetValue(Find<SunburstChart>("sunburst"));

        /// <summary>Calls a handler that the designer wires, as the control's event would.</summary>
        public void Call(string handler, params object[] args) =>
            typeof(frmMain).GetMethod(handler, Private).Invoke(Form, args);

        public void DoubleClickRow(string grid, int row) =>
            Call(grid == "gridFolders" ? "GridFolders_CellDoubleClick" : "GridDetails_CellDoubleClick",
                 Find<DataGridView>(grid), new DataGridViewCellEventArgs(0, row));

        public string Cell(string grid, int row, int col) => Find<DataGridView>(grid).Rows[row].Cells[col].Value?.ToString();

        /// <summary>Types the path and presses 解析, then waits for the scan to end.</summary>
        public void Scan(string path)
        {
            Find<TextBox>("txtPath").Text = path;
            Find<Button>("btnScan").PerformClick();
            WaitScan();
        }

        public void WaitScan() => WaitFor(() => !Scanning);

        public void WaitFor(Func<bool> condition)
        {
            var sw = Stopwatch.StartNew();
            while (!condition())
            {
                if (sw.Elapsed > TimeSpan.FromSeconds(30)) throw new TimeoutException("status: " + Status);
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }

        public void Dispose()
        {
            if (Form != null && !Form.IsDisposed) Close();
            try { Directory.Delete(Dir, true); } catch { }
        }
    }
}
