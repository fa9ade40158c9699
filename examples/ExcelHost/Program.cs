// The start: it does Excel's part and no more. A main window stands for Excel's (its handle is Application.Hwnd),
// Broadcast.AddIn is loaded the way Excel-DNA loads it, and commands typed on standard input drive it:
//   A1 =BC("PETR4";"ULT")     put a formula or a value in a cell
//   print A1[:B3]             print what the cells show
//   click <control id>        run the ribbon callback that the add-in's CustomUI names for the control
//   run <macro> [args]        run a registered macro or function by name (Application.Run)
//   type <text>               type into the formula bar (IntelliSense watches it)
//   list <function name>      select a function in the function list
//   open <file> / save <file> open or save a workbook
//   select <cell>             make a cell the active cell
//   focus <other|excel>       put another window, or Excel's, in front
//   calc / wait <ms> / forms / close / quit
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Broadcast.AddIn;
using ExcelDna.Host;
using ExcelDna.Integration.Extensibility;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelHost
{
    public static class Program
    {
        // The user32 stand-in's feeding calls: which window has focus, and the window events of Excel's formula bar
        // and function list (stubs/user32).
        [DllImport("user32.dll")] static extern void user32stub_set_window(IntPtr hwnd, string className, string text, int left, int top, int right, int bottom);
        [DllImport("user32.dll")] static extern void user32stub_set_text(IntPtr hwnd, string text);
        [DllImport("user32.dll")] static extern void user32stub_set_foreground(IntPtr hwnd);
        [DllImport("user32.dll")] static extern void user32stub_raise_event(uint winEvent, IntPtr hwnd, int idObject, int idChild);

        const uint EVENT_OBJECT_SHOW = 0x8002, EVENT_OBJECT_FOCUS = 0x8005, EVENT_OBJECT_SELECTION = 0x8006,
            EVENT_OBJECT_VALUECHANGE = 0x800E;

        static Form main;
        static TextBox formulaBar;
        static ListBox functionList;
        static Service service;
        static RibbonUI ribbon;
        static Excel.ApplicationClass application;

        [STAThread]
        public static int Main(string[] args)
        {
            Application.ThreadException += (s, e) => Console.WriteLine("error: " + e.Exception);
            main = new Form { Text = "Excel", ClientSize = new Size(800, 480) };
            formulaBar = new TextBox { Dock = DockStyle.Top };
            functionList = new ListBox { Dock = DockStyle.Right, Width = 200, Visible = false };
            main.Controls.Add(functionList);
            main.Controls.Add(formulaBar);
            main.Shown += (s, e) => Load();
            main.FormClosing += (s, e) => Unload();
            Application.Run(main);
            return 0;
        }

        static void Load()
        {
            user32stub_set_window(main.Handle, "XLMAIN", main.Text, main.Left, main.Top, main.Right, main.Bottom);
            user32stub_set_foreground(main.Handle);
            AddInHost.WorkQueued += () => { if (main.IsHandleCreated) main.BeginInvoke((Action)Pump); };
            var timer = new System.Windows.Forms.Timer { Interval = 250 };
            timer.Tick += (s, e) => Pump();
            timer.Start();

            // Excel-DNA's order: register the functions, AutoOpen, then the COM add-in and its ribbon.
            AddInHost.RegisterAddIn(typeof(Service).Assembly);
            service = new Service();
            service.AutoOpen();
            application = new Excel.ApplicationClass { Hwnd = (int)main.Handle, Top = main.Top, Left = main.Left, Width = main.Width, Height = main.Height };
            Array custom = new object[0];
            service.OnConnection(application, ext_ConnectMode.ext_cm_Startup, new object(), ref custom);
            ribbon = new RibbonUI();
            AddInHost.InvokeRibbon(service, null, "onLoad", ribbon);
            service.OnStartupComplete(ref custom);
            Console.WriteLine("ready");

            var input = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    string command = line;
                    // The host's timer goes on pumping RTD, observables and macros while the input waits.
                    if (command.StartsWith("wait ")) { Thread.Sleep(int.Parse(command.Substring(5))); continue; }
                    var done = new ManualResetEvent(false);
                    main.BeginInvoke((Action)(() => { Execute(command); done.Set(); }));
                    // A command that opens a modal dialog returns only when it closes: the next commands still run
                    // inside the dialog's message loop.
                    WaitHandle.WaitAny(new WaitHandle[] { done }, 500);
                    if (command.Trim() == "quit") return;
                }
                main.BeginInvoke((Action)main.Close);
            }) { IsBackground = true };
            input.Start();
        }

        static void Unload()
        {
            Array custom = new object[0];
            service.OnBeginShutdown(ref custom);
            AddInHost.Shutdown();
            service.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
            service.AutoClose();
            Console.WriteLine("closed");
        }

        static void Pump()
        {
            AddInHost.Pump();
            if (ribbon == null) return;
            foreach (string id in ribbon.TakeInvalidated())
                Console.WriteLine("ribbon: " + id + " " + Describe(id));
        }

        // What the ribbon shows of a control, asked through the callbacks its CustomUI names.
        static string Describe(string id)
        {
            var parts = new List<string>();
            foreach (string attribute in new[] { "getLabel", "getImage", "getEnabled", "getVisible" })
            {
                object value = AddInHost.InvokeRibbon(service, id, attribute);
                if (value != null) parts.Add(attribute.Substring(3).ToLowerInvariant() + "=" + value);
            }
            return string.Join(" ", parts);
        }

        static void Execute(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) return;
            int space = line.IndexOf(' ');
            string verb = space < 0 ? line : line.Substring(0, space);
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            try
            {
                switch (verb.ToLowerInvariant())
                {
                    case "print":
                        object value = AddInHost.GetValue(rest);
                        var block = value as object[,];
                        if (block == null) Console.WriteLine(rest + " = " + AddInHost.GetText(rest));
                        else
                            for (int i = 0; i < block.GetLength(0); i++)
                                Console.WriteLine(rest + "[" + i + "] = " + string.Join(" | ", Enumerable.Range(0, block.GetLength(1)).Select(j => AddInHost.Text(block[i, j]))));
                        break;
                    case "click":
                        AddInHost.InvokeRibbon(service, rest, "onAction");
                        Console.WriteLine("clicked " + rest + " " + Describe(rest));
                        break;
                    case "ribbon":
                        Console.WriteLine("ribbon: " + rest + " " + Describe(rest));
                        break;
                    case "run":
                        string[] words = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        Console.WriteLine(words[0] + " = " + AddInHost.Text(AddInHost.Run(words[0], words.Skip(1).Cast<object>().ToArray())));
                        break;
                    case "type":
                        Type(rest);
                        break;
                    case "list":
                        List(rest);
                        break;
                    case "open":
                        application.Workbooks.Open(rest);
                        Console.WriteLine("opened " + rest);
                        break;
                    case "save":
                        application.ActiveWorkbook.SaveAs(rest);
                        Console.WriteLine("saved " + rest);
                        break;
                    case "select":
                        AddInHost.Select(rest);
                        break;
                    case "focus":
                        Console.WriteLine("focus " + rest + " (RTD throttle was " + application.RTD.ThrottleInterval + ")");
                        user32stub_set_foreground(rest == "excel" ? main.Handle : IntPtr.Zero);
                        break;
                    case "calc":
                        AddInHost.CalculateFull();
                        break;
                    case "forms":
                        foreach (Form form in Application.OpenForms) Console.WriteLine("form: " + form.GetType().Name + " \"" + form.Text + "\"");
                        break;
                    case "close":
                        Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f != main);
                        if (top != null) top.Close();
                        break;
                    case "quit":
                        main.Close();
                        break;
                    default:
                        // "A1 =BC(...)": a cell and what goes in it.
                        AddInHost.SetCell(verb, rest);
                        Console.WriteLine(verb + " = " + AddInHost.GetText(verb));
                        break;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + e.Message);
            }
        }

        // The formula bar: it takes the focus, and each typed character changes its text, as Excel's does.
        static void Type(string text)
        {
            Rectangle r = main.RectangleToScreen(formulaBar.Bounds);
            user32stub_set_window(formulaBar.Handle, "EXCEL<", "", r.Left, r.Top, r.Right, r.Bottom);
            user32stub_raise_event(EVENT_OBJECT_FOCUS, formulaBar.Handle, 0, 0);
            foreach (char c in text)
            {
                formulaBar.AppendText(c.ToString());
                user32stub_set_text(formulaBar.Handle, formulaBar.Text);
                user32stub_raise_event(EVENT_OBJECT_VALUECHANGE, formulaBar.Handle, 0, 0);
            }
        }

        // Excel's function list: it shows, and the named function is selected in it.
        static void List(string name)
        {
            functionList.Items.Clear();
            functionList.Items.AddRange(AddInHost.FunctionNames.OrderBy(n => n).Cast<object>().ToArray());
            functionList.Visible = true;
            functionList.SelectedItem = functionList.Items.Cast<string>().FirstOrDefault(n => n.Equals(name, StringComparison.OrdinalIgnoreCase));
            Rectangle r = functionList.SelectedIndex < 0 ? functionList.Bounds : functionList.GetItemRectangle(functionList.SelectedIndex);
            r = functionList.RectangleToScreen(r);
            user32stub_set_window(functionList.Handle, "__XLACOOUTER", name, r.Left, r.Top, r.Right, r.Bottom);
            user32stub_raise_event(EVENT_OBJECT_SHOW, functionList.Handle, 0, 0);
            user32stub_raise_event(EVENT_OBJECT_SELECTION, functionList.Handle, 0, 0);
        }
    }
}
