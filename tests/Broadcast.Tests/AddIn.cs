using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Broadcast.AddIn;
using ExcelDna.Host;
using ExcelDna.Integration.Extensibility;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

// The add-in and the stand-in host are process-wide, as in Excel: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Broadcast.Tests
{
    /// <summary>
    /// Loads Broadcast.AddIn once, the way examples/ExcelHost does (Excel-DNA's order), over a copy of the quote
    /// data that tests may change.
    /// </summary>
    public static class AddIn
    {
        private static Service _service;

        public static string DataFolder { get; private set; }
        public static RibbonUI Ribbon { get; private set; }
        public static Excel.ApplicationClass Application { get; private set; }

        public static Service Service
        {
            get
            {
                if (_service == null) Load();
                return _service;
            }
        }

        private static void Load()
        {
            string bin = Path.GetDirectoryName(typeof(AddIn).Assembly.Location);
            DataFolder = Path.Combine(Path.GetTempPath(), "broadcast-tests-" + Process.GetCurrentProcess().Id);
            Copy(Path.Combine(bin, "AESpcData"), DataFolder);
            // The test host is ended, not closed: drop the copies left by runs that are gone.
            foreach (string old in Directory.GetDirectories(Path.GetTempPath(), "broadcast-tests-*"))
                if (Process.GetProcesses().All(p => "broadcast-tests-" + p.Id != Path.GetFileName(old))) Directory.Delete(old, true);
            Environment.SetEnvironmentVariable("AESPC_DATA_DIR", DataFolder);
            AddInHost.ThrottleInterval = 0;

            AddInHost.RegisterAddIn(typeof(Service).Assembly);
            _service = new Service();
            _service.AutoOpen();
            Application = new Excel.ApplicationClass();
            Array custom = new object[0];
            _service.OnConnection(Application, ext_ConnectMode.ext_cm_Startup, new object(), ref custom);
            Ribbon = new RibbonUI();
            AddInHost.InvokeRibbon(_service, null, "onLoad", Ribbon);
            _service.OnStartupComplete(ref custom);
            Assert.True(WaitFor(() => Service.SpcAsync.IsConnected, 20000), "the quote client did not connect");
        }

        /// <summary>Pumps the host (RTD, observables, queued macros) until the condition holds or the time runs out.</summary>
        public static bool WaitFor(Func<bool> condition, int milliseconds = 10000)
        {
            var watch = Stopwatch.StartNew();
            while (true)
            {
                AddInHost.Pump();
                if (condition()) return true;
                if (watch.ElapsedMilliseconds > milliseconds) return false;
                Thread.Sleep(25);
            }
        }

        /// <summary>Puts a formula or a value in a cell, with the add-in loaded.</summary>
        public static void Enter(string address, string formula)
        {
            Service.ToString();
            AddInHost.SetCell(address, formula);
        }

        /// <summary>Pumps until the cell shows the text, or the time runs out; gives what the cell shows then.</summary>
        public static string WaitForText(string address, string expected, int milliseconds = 10000)
        {
            WaitFor(() => AddInHost.GetText(address) == expected, milliseconds);
            return AddInHost.GetText(address);
        }

        /// <summary>Rewrites one quote in the data folder, as the quote server would publish it.</summary>
        public static void SetQuote(string symbol, string field, string value)
        {
            string path = Path.Combine(DataFolder, "quotes.csv");
            string[] lines = File.ReadAllLines(path);
            for (int i = 0; i < lines.Length; i++)
                if (lines[i].StartsWith(symbol + ";" + field + ";")) lines[i] = symbol + ";" + field + ";" + value;
            File.WriteAllLines(path, lines);
        }

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from)) File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
            foreach (string folder in Directory.GetDirectories(from)) Copy(folder, Path.Combine(to, Path.GetFileName(folder)));
        }
    }
}
