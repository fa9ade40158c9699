// Stand-in for the Excel process that loads an Excel-DNA add-in: the host side behind the ExcelDna.Integration
// stand-in. It keeps the registered worksheet functions, evaluates cell formulas through them, answers the C API
// calls (XlCall), runs the RTD servers and observables that cells call and the queued macros. The example host
// and the tests drive it through the public members here.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using ExcelDna.Integration;
using ExcelDna.Integration.CustomUI;
using ExcelDna.Integration.Rtd;
using ExcelDna.Logging;

namespace ExcelDna.Host
{
    /// <summary>
    /// Emulates the Excel side of an Excel-DNA add-in in process, as a static class that holds all
    /// the state. RegisterAddIn loads the add-in's functions into a name table and its RTD server
    /// types into a ProgId table, so it has to run before cells call them. Writing a formula
    /// evaluates it with a Frame pushed for the cell, and that frame records the ranges and links
    /// the formula touched. Rebinding the cell to those links disconnects any link that no cell
    /// still uses. Observers and RTD topics can mark links dirty from other threads under Sync and
    /// raise WorkQueued. Pump, called on the host's thread, then pulls the new values and
    /// recalculates the cells bound to them, while Calculate and CalculateFull do the same without
    /// waiting for ThrottleInterval.
    /// </summary>
    public static class AddInHost
    {
        private sealed class Function
        {
            public Delegate Call;
            public Type[] Types;
            public bool[] AllowReference;
        }

        /// <summary>The cell being calculated, with the references and links its formula used.</summary>
        private sealed class Frame
        {
            public Cell Cell;
            public readonly List<Ref> Refs = new List<Ref>();
            public readonly HashSet<Link> Links = new HashSet<Link>();
        }

        private sealed class Observer : IExcelObserver
        {
            private readonly Link _link;
            public Observer(Link link) { _link = link; }

            public void OnNext(object value)
            {
                object shown = ToCell(value);
                lock (Sync) _link.Value = shown;
                MarkDirty(_link);
            }
        }

        private static readonly object Sync = new object();
        private static readonly Dictionary<string, Function> Functions = new Dictionary<string, Function>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, Type> RtdTypes = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<Type, ExcelRtdServer> RtdServers = new Dictionary<Type, ExcelRtdServer>();
        private static readonly Dictionary<string, Link> Links = new Dictionary<string, Link>();
        private static readonly ConcurrentQueue<ExcelAction> Macros = new ConcurrentQueue<ExcelAction>();
        private static readonly Stack<Frame> Frames = new Stack<Frame>();
        private static int _lastTopicId;
        private static int _changeDepth;
        private static bool _pumping;
        private static DateTime _lastRefresh = DateTime.MinValue;

        public static readonly List<Assembly> AddInAssemblies = new List<Assembly>();
        public static readonly List<Book> Books = new List<Book>();
        public static Book ActiveBook { get; set; }
        /// <summary>RTD.ThrottleInterval: least milliseconds between two refreshes of RTD and observed values; -1 waits for Calculate.</summary>
        public static int ThrottleInterval { get; set; } = 2000;
        /// <summary>Manual calculation: updated values only mark their cells dirty until Calculate.</summary>
        public static bool ManualCalculation { get; set; }
        public static string ListSeparator { get; set; } = ";";
        internal static UnhandledExceptionHandler UnhandledExceptionHandler;

        /// <summary>Raised, on any thread, when a macro was queued, an RTD or observed value changed or the ribbon was invalidated: the host should call Pump on its thread.</summary>
        public static event Action WorkQueued;

        public static Sheet ActiveSheet
        {
            get { return (ActiveBook ?? NewBook()).ActiveSheet; }
        }

        public static IEnumerable<string> FunctionNames
        {
            get { lock (Sync) return Functions.Keys.ToList(); }
        }

        /// <summary>The lines written to the log window (LogDisplay).</summary>
        public static IList<string> LogLines
        {
            get { lock (LogDisplay.Lines) return LogDisplay.Lines.ToList(); }
        }

        #region Add-in and functions

        /// <summary>Registers the add-in's [ExcelFunction] methods (not the explicit ones) and learns its RTD servers under the ProgId
        /// Excel-DNA registers for them: the [ProgId] when there is one (it replaces the type name), else the full type name.</summary>
        public static void RegisterAddIn(Assembly addIn)
        {
            if (!AddInAssemblies.Contains(addIn)) AddInAssemblies.Add(addIn);
            foreach (Type type in AddInTypes.Where(t => typeof(ExcelRtdServer).IsAssignableFrom(t) && !t.IsAbstract))
            {
                var progId = type.GetCustomAttribute<ProgIdAttribute>();
                RtdTypes[progId != null ? progId.Value : type.FullName] = type;
            }
            ExcelRegistration.RegisterFunctions(ExcelRegistration.GetExcelFunctions().Where(r => !r.FunctionAttribute.ExplicitRegistration));
        }

        internal static IEnumerable<Type> AddInTypes
        {
            get
            {
                return AddInAssemblies.SelectMany(a =>
                {
                    try { return a.GetTypes(); }
                    catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
                });
            }
        }

        internal static void Register(ExcelFunctionRegistration registration)
        {
            var function = new Function
            {
                Call = registration.FunctionLambda.Compile(),
                Types = registration.FunctionLambda.Parameters.Select(p => p.Type).ToArray(),
                AllowReference = registration.FunctionLambda.Parameters
                    .Select((p, i) => i < registration.ParameterRegistrations.Count && registration.ParameterRegistrations[i].ArgumentAttribute != null
                        && registration.ParameterRegistrations[i].ArgumentAttribute.AllowReference).ToArray()
            };
            lock (Sync) Functions[registration.FunctionAttribute.Name] = function;
        }

        /// <summary>Runs a registered function or macro by name, as Application.Run does; the value as a cell would show it.</summary>
        public static object Run(string name, params object[] args)
        {
            return CallFunction(name, args.ToList());
        }

        internal static object CallFunction(string name, List<object> args)
        {
            Function function;
            lock (Sync) Functions.TryGetValue(name, out function);
            if (function == null)
            {
                if (!name.Equals("RTD", StringComparison.OrdinalIgnoreCase) || args.Count < 2) return ExcelError.ExcelErrorName;
                object value;
                Rtd(Text(Scalar(args[0])), args.Skip(2).Select(a => Text(Scalar(a))).ToList(), out value);
                return value;
            }
            int count = function.Types.Length;
            var values = new object[count];
            for (int i = 0; i < count; i++)
            {
                // Arguments beyond the last parameter go into it when it takes an array.
                object arg = i == count - 1 && args.Count > count && function.Types[i] == typeof(object[])
                    ? args.Skip(i).Select(Scalar).ToArray()
                    : i < args.Count ? args[i] : ExcelMissing.Value;
                if (!Marshal(arg, function.Types[i], function.AllowReference[i], out values[i])) return ExcelError.ExcelErrorValue;
            }
            object result;
            try
            {
                result = function.Call.DynamicInvoke(values);
            }
            catch (TargetInvocationException e)
            {
                UnhandledExceptionHandler handler = UnhandledExceptionHandler;
                result = handler != null ? handler(e.InnerException) : ExcelError.ExcelErrorValue;
            }
            return ToCell(result);
        }

        /// <summary>Converts an argument as Excel-DNA passes it to a parameter of the given type.</summary>
        private static bool Marshal(object arg, Type type, bool allowReference, out object value)
        {
            var reference = arg as Ref;
            if (reference != null && allowReference && type == typeof(object))
            {
                value = new ExcelReference(reference.Row1, reference.Row2, reference.Column1, reference.Column2, reference.Sheet.Id);
                return true;
            }
            arg = Deref(arg);
            var array = arg as object[,];
            value = arg;
            if (type == typeof(object)) return true;
            if (type == typeof(object[]))
            {
                if (array == null) value = arg as object[] ?? new[] { arg };
                else if (array.GetLength(1) == 1) value = Enumerable.Range(0, array.GetLength(0)).Select(i => array[i, 0]).ToArray();
                else value = Enumerable.Range(0, array.GetLength(1)).Select(j => array[0, j]).ToArray();
                return true;
            }
            if (type == typeof(object[,]))
            {
                value = array ?? new object[,] { { arg } };
                return true;
            }
            object scalar = array != null ? array[0, 0] : arg;
            bool missing = scalar == null || scalar is ExcelMissing || scalar is ExcelEmpty;
            if (scalar is ExcelError) return false;
            if (type == typeof(string))
            {
                value = missing ? string.Empty : Text(scalar);
                return true;
            }
            double number = 0;
            if (scalar is bool) number = (bool)scalar ? 1 : 0;
            else if (scalar is double) number = (double)scalar;
            else if (!missing && !double.TryParse(Text(scalar), NumberStyles.Float, CultureInfo.InvariantCulture, out number)) return false;
            if (type == typeof(bool)) value = number != 0;
            else if (type == typeof(DateTime)) value = DateTime.FromOADate(number);
            else if (type == typeof(double)) value = number;
            else value = Convert.ChangeType(Math.Truncate(number), type, CultureInfo.InvariantCulture);
            return true;
        }

        /// <summary>A function's result as a cell holds it: null, double, string, bool, ExcelError or a 0-based object[,].</summary>
        internal static object ToCell(object value)
        {
            if (value == null || value is ExcelEmpty || value is ExcelMissing) return null;
            if (value is double || value is string || value is bool || value is ExcelError) return value;
            if (value is ErrorWrapper) return (ExcelError)(((ErrorWrapper)value).ErrorCode - unchecked((int)0x800A07D0));
            if (value is DateTime) return ((DateTime)value).ToOADate();
            var list = value as object[];
            if (list != null)
            {
                var row = new object[1, list.Length];
                for (int j = 0; j < list.Length; j++) row[0, j] = ToCell(list[j]);
                return row;
            }
            var array = value as Array;
            if (array != null && array.Rank == 2)
            {
                var block = new object[array.GetLength(0), array.GetLength(1)];
                for (int i = 0; i < block.GetLength(0); i++)
                    for (int j = 0; j < block.GetLength(1); j++)
                        block[i, j] = ToCell(array.GetValue(i + array.GetLowerBound(0), j + array.GetLowerBound(1)));
                return block;
            }
            if (value is IConvertible && !(value is char)) return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            return ExcelError.ExcelErrorValue;
        }

        #endregion

        #region Cells

        public static Book NewBook()
        {
            var book = new Book("Book" + (Books.Count + 1));
            book.AddSheet("Sheet1");
            Books.Add(book);
            ActiveBook = book;
            return book;
        }

        /// <summary>The range an address names ("B2", "A1:C3", "Sheet1!A1"), on the active sheet by default.</summary>
        internal static Ref Range(string address)
        {
            Ref reference = Formula.ParseReference(address, ActiveSheet);
            if (reference == null) throw new ArgumentException("Not a cell address: " + address);
            return reference;
        }

        /// <summary>Puts a formula ("=BC(...)") or a value in the cells of an address and calculates; text typed as a number, TRUE or FALSE becomes one.</summary>
        public static void SetCell(string address, object content)
        {
            var text = content as string;
            double number;
            if (text != null && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number)) content = number;
            else if (text != null && (text.Equals("TRUE", StringComparison.OrdinalIgnoreCase) || text.Equals("FALSE", StringComparison.OrdinalIgnoreCase))) content = text.Length == 4;
            Ref r = Range(address);
            for (int row = r.Row1; row <= r.Row2; row++)
                for (int column = r.Column1; column <= r.Column2; column++) Write(r.Sheet, row, column, content);
        }

        /// <summary>The value of a cell (null, double, string, bool or ExcelError), or a 0-based object[,] for a range.</summary>
        public static object GetValue(string address)
        {
            object value = Deref(Range(address));
            if (value is ExcelEmpty) return null;
            var array = value as object[,];
            if (array != null) return ToCell(array);
            return value;
        }

        /// <summary>The cell's value as Excel shows it ("#N/A" for an error).</summary>
        public static string GetText(string address)
        {
            return Text(GetValue(address));
        }

        /// <summary>The cell's formula, or null for a constant.</summary>
        public static string GetFormula(string address)
        {
            Ref r = Range(address);
            Cell cell = r.Sheet[r.Row1, r.Column1];
            return cell == null ? null : cell.Formula;
        }

        /// <summary>Makes the address the selection and its first cell the active cell.</summary>
        public static void Select(string address)
        {
            Select(Range(address));
        }

        internal static void Select(Ref r)
        {
            ActiveBook = r.Sheet.Book;
            ActiveBook.ActiveSheet = r.Sheet;
            r.Sheet.Selection = new[] { r.Row1, r.Column1, r.Row2, r.Column2 };
        }

        public static string Text(object value)
        {
            if (value == null || value is ExcelEmpty || value is ExcelMissing) return string.Empty;
            if (value is bool) return (bool)value ? "TRUE" : "FALSE";
            // Numbers are written as G15 text in the invariant culture, so the cell's number
            // format and the system's decimal separator play no part here, unlike Excel, which
            // shows the formatted value.
            if (value is double) return ((double)value).ToString("G15", CultureInfo.InvariantCulture);
            if (value is ExcelError)
            {
                switch ((ExcelError)value)
                {
                    case ExcelError.ExcelErrorNull: return "#NULL!";
                    case ExcelError.ExcelErrorValue: return "#VALUE!";
                    case ExcelError.ExcelErrorRef: return "#REF!";
                    case ExcelError.ExcelErrorName: return "#NAME?";
                    case ExcelError.ExcelErrorNA: return "#N/A";
                    // Any other ExcelError value reads "#GETTING_DATA" here. This includes a
                    // division error or a number error, which Excel shows as "#DIV/0!" and
                    // "#NUM!".
                    default: return "#GETTING_DATA";
                }
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>Writes one cell: a string starting with "=" becomes a formula and is calculated, anything else a constant.</summary>
        internal static void Write(Sheet sheet, int row, int column, object content)
        {
            Cell cell = sheet.GetOrAdd(row, column);
            if (cell.SpillOwner != null)
            {
                cell.SpillOwner.Spill.Remove(cell);
                cell.SpillOwner = null;
            }
            var text = content as string;
            if (text != null && text.Length > 1 && text[0] == '=')
            {
                cell.Formula = text;
                Evaluate(cell);
                return;
            }
            cell.Formula = null;
            cell.Refs = new List<Ref>();
            Bind(cell, new HashSet<Link>());
            Show(cell, Scalar(ToCell(content)));
        }

        internal static object Deref(object value)
        {
            var reference = value as Ref;
            if (reference == null) return value;
            if (Frames.Count > 0) Frames.Peek().Refs.Add(reference);
            if (reference.Row1 == reference.Row2 && reference.Column1 == reference.Column2)
            {
                Cell cell = reference.Sheet[reference.Row1, reference.Column1];
                return cell == null || cell.Value == null ? ExcelEmpty.Value : cell.Value;
            }
            var array = new object[reference.Row2 - reference.Row1 + 1, reference.Column2 - reference.Column1 + 1];
            for (int i = 0; i < array.GetLength(0); i++)
                for (int j = 0; j < array.GetLength(1); j++)
                {
                    Cell cell = reference.Sheet[reference.Row1 + i, reference.Column1 + j];
                    array[i, j] = cell == null || cell.Value == null ? ExcelEmpty.Value : cell.Value;
                }
            return array;
        }

        /// <summary>The value of a reference (recorded as a precedent) or of an array's first item.</summary>
        internal static object Scalar(object value)
        {
            value = Deref(value);
            var array = value as object[,];
            return array == null ? value : array.Length == 0 ? null : array[0, 0];
        }

        /// <summary>Calculates a formula cell with the registered functions; the cell keeps the links (RTD topics, observables) it called.</summary>
        internal static void Evaluate(Cell cell)
        {
            if (cell.Formula == null || Frames.Any(f => f.Cell == cell) || Frames.Count > 64) return;
            var frame = new Frame { Cell = cell };
            Frames.Push(frame);
            object value;
            try
            {
                value = ToCell(Deref(Formula.Evaluate(cell.Formula, cell.Sheet)));
            }
            catch (Exception)
            {
                value = ExcelError.ExcelErrorValue;
            }
            finally
            {
                Frames.Pop();
            }
            cell.Refs = frame.Refs;
            cell.Dirty = false;
            Bind(cell, frame.Links);
            Show(cell, value);
        }

        /// <summary>Shows a value in a cell; an array spills into the empty cells right and below.</summary>
        private static void Show(Cell cell, object value)
        {
            var changed = new List<Cell>();
            foreach (Cell spilled in cell.Spill.Where(s => s.SpillOwner == cell))
            {
                spilled.SpillOwner = null;
                spilled.Value = null;
                changed.Add(spilled);
            }
            cell.Spill.Clear();
            var array = value as object[,];
            if (array != null)
            {
                for (int i = 0; i < array.GetLength(0); i++)
                    for (int j = 0; j < array.GetLength(1); j++)
                    {
                        if (i == 0 && j == 0) continue;
                        Cell target = cell.Sheet.GetOrAdd(cell.Row + i, cell.Column + j);
                        // A cell that already holds something is skipped and the rest of the array
                        // still spills around it. Excel instead shows "#SPILL!" in the formula
                        // cell when any cell of the spill range is occupied.
                        if (!target.IsEmpty) continue;
                        target.Value = array[i, j];
                        target.SpillOwner = cell;
                        cell.Spill.Add(target);
                        changed.Add(target);
                    }
                value = array.Length == 0 ? null : array[0, 0];
            }
            if (!Equals(cell.Value, value)) changed.Add(cell);
            cell.Value = value;
            foreach (Cell c in changed.Distinct()) Changed(c);
        }

        /// <summary>Recalculates the formulas that refer to a changed cell (or marks them dirty in manual calculation).</summary>
        private static void Changed(Cell cell)
        {
            if (_changeDepth > 100) return;
            _changeDepth++;
            try
            {
                foreach (Cell dependent in FormulaCells().Where(d => d != cell && d.Refs.Any(r => r.Contains(cell))))
                {
                    if (ManualCalculation) dependent.Dirty = true;
                    else Evaluate(dependent);
                }
            }
            finally
            {
                _changeDepth--;
            }
        }

        private static List<Cell> FormulaCells()
        {
            return Books.SelectMany(b => b.Sheets).SelectMany(s => s.Cells.Values).Where(c => c.Formula != null).ToList();
        }

        internal static Sheet FindSheet(IntPtr id)
        {
            return Books.SelectMany(b => b.Sheets).FirstOrDefault(s => s.Id == id);
        }

        /// <summary>Calculate: pulls the updated RTD and observed values, then calculates the dirty cells.</summary>
        public static void Calculate()
        {
            RefreshLinks(true);
            Recalculate(FormulaCells().Where(c => c.Dirty));
        }

        /// <summary>CalculateFull: every formula of every open workbook.</summary>
        public static void CalculateFull()
        {
            RefreshLinks(true);
            Recalculate(FormulaCells());
        }

        internal static void Recalculate(IEnumerable<Cell> cells)
        {
            foreach (Cell cell in cells.ToList()) Evaluate(cell);
        }

        #endregion

        #region RTD, observables and macros

        /// <summary>The value of an RTD topic for the cell being calculated: the server is created once and started, a topic connected per distinct topic list.</summary>
        internal static XlCall.XlReturn Rtd(string progId, IList<string> topics, out object value)
        {
            value = ExcelError.ExcelErrorNA;
            Type type;
            if (!RtdTypes.TryGetValue(progId, out type)) return XlCall.XlReturn.XlReturnFailed;
            string key = type.FullName + "\u0001" + string.Join("\u0001", topics);
            Link link;
            lock (Sync) Links.TryGetValue(key, out link);
            if (link == null)
            {
                ExcelRtdServer server;
                if (!RtdServers.TryGetValue(type, out server))
                {
                    server = (ExcelRtdServer)Activator.CreateInstance(type);
                    if (!server.HostStart()) return XlCall.XlReturn.XlReturnFailed;
                    RtdServers[type] = server;
                }
                link = new Link { Key = key };
                object first;
                Link created = link;
                ExcelRtdServer.Topic topic = server.HostConnect(++_lastTopicId, topics.ToList(), () => MarkDirty(created), out first);
                link.Value = ToCell(first);
                link.Pull = () => { object current; lock (topic) current = topic.Value; created.Value = ToCell(current); };
                link.Disconnect = () =>
                {
                    server.HostDisconnect(topic);
                    lock (Sync) if (Links.Values.Any(l => l.Owner == server)) return;
                    RtdServers.Remove(type);
                    server.HostTerminate();
                };
                link.Owner = server;
                lock (Sync) Links[key] = link;
            }
            if (Frames.Count > 0) Frames.Peek().Links.Add(link);
            lock (Sync) value = link.Value;
            return XlCall.XlReturn.XlReturnSuccess;
        }

        internal static object Observe(string name, object parameters, ExcelObservableSource source)
        {
            if (Frames.Count == 0) return ExcelError.ExcelErrorNA;
            string key = "\u0002" + name + "\u0001" + KeyOf(parameters);
            Link link;
            lock (Sync) Links.TryGetValue(key, out link);
            if (link == null)
            {
                link = new Link { Key = key, Value = ExcelError.ExcelErrorNA };
                lock (Sync) Links[key] = link;
                IDisposable subscription = null;
                try
                {
                    subscription = source().Subscribe(new Observer(link));
                }
                catch (Exception e)
                {
                    UnhandledExceptionHandler handler = UnhandledExceptionHandler;
                    link.Value = ToCell(handler != null ? handler(e) : ExcelError.ExcelErrorValue);
                }
                link.Disconnect = () => { if (subscription != null) subscription.Dispose(); };
            }
            Frames.Peek().Links.Add(link);
            lock (Sync) return link.Value;
        }

        private static string KeyOf(object value)
        {
            var array = value as Array;
            if (array != null) return "{" + string.Join("\u0003", array.Cast<object>().Select(KeyOf)) + "}";
            return value == null ? "null" : value.GetType().Name + ":" + Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static void MarkDirty(Link link)
        {
            lock (Sync) link.Dirty = true;
            RaiseWorkQueued();
        }

        internal static void RaiseWorkQueued()
        {
            Action handler = WorkQueued;
            if (handler != null) handler();
        }

        /// <summary>Binds a cell to the links its formula used now; a link no cell uses any more is disconnected.</summary>
        private static void Bind(Cell cell, HashSet<Link> links)
        {
            foreach (Link old in cell.Links.Where(l => !links.Contains(l)))
            {
                old.Cells.Remove(cell);
                if (old.Cells.Count > 0) continue;
                lock (Sync) Links.Remove(old.Key);
                old.Disconnect();
            }
            foreach (Link link in links) link.Cells.Add(cell);
            cell.Links = links;
        }

        private static int RefreshLinks(bool force)
        {
            if (!force && (ThrottleInterval < 0 || (DateTime.UtcNow - _lastRefresh).TotalMilliseconds < ThrottleInterval)) return 0;
            List<Link> dirty;
            lock (Sync)
            {
                dirty = Links.Values.Where(l => l.Dirty).ToList();
                dirty.ForEach(l => l.Dirty = false);
            }
            if (dirty.Count == 0) return 0;
            _lastRefresh = DateTime.UtcNow;
            foreach (Link link in dirty)
            {
                if (link.Pull != null) link.Pull();
                foreach (Cell cell in link.Cells.ToList())
                {
                    if (ManualCalculation) cell.Dirty = true;
                    else Evaluate(cell);
                }
            }
            return dirty.Count;
        }

        internal static void QueueMacro(ExcelAction action)
        {
            Macros.Enqueue(action);
            RaiseWorkQueued();
        }

        /// <summary>Runs the macros queued so far (not those they queue in turn); returns how many ran.</summary>
        public static int RunMacros()
        {
            int count = Macros.Count, done = 0;
            ExcelAction action;
            for (; done < count && Macros.TryDequeue(out action); done++)
            {
                try { action(); }
                catch (Exception e) { Console.Error.WriteLine(e); }
            }
            return done;
        }

        /// <summary>What Excel does when idle, to be called on the host's thread: refreshes updated RTD and observed values once the throttle interval has passed, calls the RTD servers' heartbeats and runs the queued macros. Returns how many things it did.</summary>
        public static int Pump()
        {
            if (_pumping) return 0;
            _pumping = true;
            try
            {
                int done = RefreshLinks(false);
                foreach (ExcelRtdServer server in RtdServers.Values.ToList()) server.HostHeartbeat();
                return done + RunMacros();
            }
            finally
            {
                _pumping = false;
            }
        }

        /// <summary>On quit: disconnects every topic and observable and terminates the RTD servers.</summary>
        public static void Shutdown()
        {
            List<Link> links;
            lock (Sync) links = Links.Values.ToList();
            foreach (Link link in links)
            {
                link.Cells.Clear();
                lock (Sync) Links.Remove(link.Key);
                link.Disconnect();
            }
        }

        #endregion

        #region C API

        /// <summary>The C API calls the add-in makes (XlCall.Excel/TryExcel).</summary>
        internal static XlCall.XlReturn Call(int xlFunction, object[] args, out object result)
        {
            result = null;
            Frame frame = Frames.Count > 0 ? Frames.Peek() : null;
            var reference = args.Length > 0 ? args[0] as ExcelReference : null;
            Sheet sheet = reference != null ? FindSheet(reference.SheetId) : null;
            switch (xlFunction)
            {
                case XlCall.xlfCaller:
                    if (frame == null) return XlCall.XlReturn.XlReturnFailed;
                    result = new ExcelReference(frame.Cell.Row, frame.Cell.Row, frame.Cell.Column, frame.Cell.Column, frame.Cell.Sheet.Id);
                    return XlCall.XlReturn.XlReturnSuccess;
                case XlCall.xlfRtd:
                    if (args.Length < 2) return XlCall.XlReturn.XlReturnFailed;
                    return Rtd(Text(args[0]), args.Skip(2).Select(Text).ToList(), out result);
                case XlCall.xlfGetWorkspace:
                    // Only information type 37 is answered. Of its 45 items only the fifth, the
                    // list separator taken from ListSeparator, is filled and the others stay null,
                    // whereas Excel fills every item. Every other type fails here.
                    if (Convert.ToInt32(args[0]) != 37) return XlCall.XlReturn.XlReturnFailed;
                    var workspace = new object[1, 45];
                    workspace[0, 4] = ListSeparator;
                    result = workspace;
                    return XlCall.XlReturn.XlReturnSuccess;
                case XlCall.xlfGetDocument:
                    // Only type 76, the active sheet's name as "[Book]Sheet", is answered. Every
                    // other GET.DOCUMENT type fails here, unlike Excel, which answers them.
                    if (Convert.ToInt32(args[0]) != 76) return XlCall.XlReturn.XlReturnFailed;
                    result = "[" + ActiveSheet.Book.Name + "]" + ActiveSheet.Name;
                    return XlCall.XlReturn.XlReturnSuccess;
                case XlCall.xlfEvaluate:
                    object value = Formula.Evaluate(Text(args[0]), ActiveSheet);
                    var evaluated = value as Ref;
                    result = evaluated != null
                        ? new ExcelReference(evaluated.Row1, evaluated.Row2, evaluated.Column1, evaluated.Column2, evaluated.Sheet.Id)
                        : ToCell(value);
                    return XlCall.XlReturn.XlReturnSuccess;
                case XlCall.xlSheetNm:
                    if (sheet == null) return XlCall.XlReturn.XlReturnFailed;
                    result = "[" + sheet.Book.Name + "]" + sheet.Name;
                    return XlCall.XlReturn.XlReturnSuccess;
                case XlCall.xlSheetId:
                    // Any sheet-name argument is ignored and the active sheet's id is always
                    // returned. Excel looks up the named sheet when a name is given.
                    result = ActiveSheet.Id;
                    return XlCall.XlReturn.XlReturnSuccess;
                case XlCall.xlCoerce:
                    if (sheet == null) return XlCall.XlReturn.XlReturnFailed;
                    result = Deref(ToRef(reference, sheet));
                    return XlCall.XlReturn.XlReturnSuccess;
                case XlCall.xlSet:
                    if (sheet == null) return XlCall.XlReturn.XlReturnFailed;
                    SetBlock(ToRef(reference, sheet), args.Length > 1 ? args[1] : null);
                    return XlCall.XlReturn.XlReturnSuccess;
                case XlCall.xlcSelect:
                    if (sheet == null) return XlCall.XlReturn.XlReturnFailed;
                    Select(ToRef(reference, sheet));
                    return XlCall.XlReturn.XlReturnSuccess;
                case XlCall.xlcEcho:
                    // Succeeds without doing anything. There is no screen to update, so turning
                    // echo on or off has no effect, unlike Excel, which suspends and resumes
                    // screen updating.
                    return XlCall.XlReturn.XlReturnSuccess;
                default:
                    // Every C API function not handled above fails here, including many that Excel
                    // itself answers.
                    return XlCall.XlReturn.XlReturnFailed;
            }
        }

        private static Ref ToRef(ExcelReference reference, Sheet sheet)
        {
            return new Ref(sheet, reference.RowFirst, reference.ColumnFirst, reference.RowLast, reference.ColumnLast);
        }

        /// <summary>Writes a value into every cell of a range, or an array block from its top-left cell (as far as the range goes).</summary>
        internal static void SetBlock(Ref r, object value)
        {
            var array = value as Array;
            if (array != null && array.Rank == 1)
            {
                var row = new object[1, array.Length];
                for (int j = 0; j < array.Length; j++) row[0, j] = array.GetValue(j + array.GetLowerBound(0));
                array = row;
            }
            for (int i = 0; i <= r.Row2 - r.Row1; i++)
                for (int j = 0; j <= r.Column2 - r.Column1; j++)
                {
                    if (array == null) Write(r.Sheet, r.Row1 + i, r.Column1 + j, value);
                    else if (i < array.GetLength(0) && j < array.GetLength(1))
                        Write(r.Sheet, r.Row1 + i, r.Column1 + j, array.GetValue(i + array.GetLowerBound(0), j + array.GetLowerBound(1)));
                }
        }

        #endregion

        #region Ribbon

        /// <summary>Calls the ribbon callback that the add-in's CustomUI names in the given attribute ("onAction", "getLabel", ...) of a control, or with controlId null the customUI's "onLoad" with the ribbon; returns the callback's result.</summary>
        public static object InvokeRibbon(ExcelRibbon addIn, string controlId, string attribute, IRibbonUI ribbon = null)
        {
            string xml = addIn.GetCustomUI("Microsoft.Excel.Workbook");
            if (xml == null) return null;
            XElement root = XElement.Parse(xml);
            XElement element = controlId == null ? root : root.Descendants().FirstOrDefault(e => (string)e.Attribute("id") == controlId);
            string methodName = element == null ? null : (string)element.Attribute(attribute);
            if (methodName == null) return null;
            MethodInfo method = addIn.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            if (method == null) throw new MissingMethodException(addIn.GetType().FullName, methodName);
            object arg = controlId == null ? (object)ribbon : new RibbonControl(controlId);
            try
            {
                return method.Invoke(method.IsStatic ? null : addIn, new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        #endregion
    }

    /// <summary>The ribbon Excel hands to the add-in's onLoad: it records what the add-in invalidated, so the host can ask the callbacks again.</summary>
    public class RibbonUI : IRibbonUI
    {
        private readonly List<string> _invalidated = new List<string>();

        public void Invalidate()
        {
            lock (_invalidated) _invalidated.Add("*");
            AddInHost.RaiseWorkQueued();
        }

        public void InvalidateControl(string controlId)
        {
            lock (_invalidated) _invalidated.Add(controlId);
            AddInHost.RaiseWorkQueued();
        }

        /// <summary>The control ids invalidated since the last call ("*" for the whole ribbon), and forgets them.</summary>
        public string[] TakeInvalidated()
        {
            lock (_invalidated)
            {
                string[] ids = _invalidated.Distinct().ToArray();
                _invalidated.Clear();
                return ids;
            }
        }
    }

    public class RibbonControl : IRibbonControl
    {
        public RibbonControl(string id)
        {
            Id = id;
        }

        public string Id { get; private set; }
    }
}
