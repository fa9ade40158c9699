// Stand-in for the vendor's quote client library and its quote server: the client runs in process and
// computes every answer from a data folder instead of talking to a server.
//
// Data folder: the environment variable AESPC_DATA_DIR names it; when it is unset or empty, the folder
// "AESpcData" beside this assembly is used (the build copies the sample set from stubs/AESpcNET/data there).
// The variable is read each time a client is created. Files (';'-separated, first line is the header,
// blank lines and lines starting with '#' are skipped):
//   quotes.csv       Symbol;Field;Value          current values (strings); a change reaches open advises
//   fields.csv       Abbreviation;AETP;DataType;Description[;extra]   field catalogue (AETP ids joined by ',';
//                    DataType a QuoteDataType name; "extra" rows load only when QuoteManager.Options asks)
//   symbols.csv      symbol table (first column the symbol, second its name, then InstrumentType;Generic)
//   permissions.csv  Symbol;Level                QuoteServiceLevel per symbol, '*' for every other symbol of symbols.csv;
//                    None for a symbol not in symbols.csv (a missing or empty file fails the PermissionManager's load)
//   history/<SYMBOL>.csv, history/<SYMBOL>.intraday.csv  daily / intraday rows: first column the date
//                    (yyyyMMdd, or yyyyMMdd HH:mm), then one column per AETP id
//   datasets/<CommandId>.csv  header of AETP ids; a command parameter naming a column filters the rows
//   requests.txt     Kind|service|topic|item=answer   answers of text Requests/Executes ('*' matches any
//                    part, a missing part is empty, '@file' answers that file's text, first match wins)
//   settings.ini     Name=Value                  Culture, DynamicBCTab, SymbolSearch, CheckGuysParameters,
//                    ServerTimeOffsetMinutes
//   contributions.csv  written here: one line per contribution received (time;service;topic;message)
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace AESpcNET
{
    public delegate void BoolResponseCallback(bool result);
    public delegate void AdviseCallback(string service, string topic, string item, string data);
    public delegate void TextResponseCallback(string data);
    public delegate void TableResponseCallback(ContentProxyTable table);
    public delegate void SPConnectionCallback(ISimpleProtocolClient client, SPConnectionStatus status, string message);

    /// <summary>Status notices of the client. Only connected and disconnected are ever raised here.</summary>
    public enum SPConnectionStatus
    {
        SPC_CONNECTED,
        SPC_DISCONNECTED,
        SPC_INVALID_INTERFACE,
        SPC_MAX_EXCEEDED,
        SPC_SHUTTING_DOWN,
        SPC_READY,
        SPC_UNKNOWN
    }

    public interface ISimpleProtocolClient : IDisposable
    {
        void StartAdvise(string service, string topic, string item, AdviseCallback adviseCallback, BoolResponseCallback statusCallback);
        void StopAdvise(string service, string topic, string item, AdviseCallback adviseCallback, BoolResponseCallback statusCallback = null);
        void Request(string service, string topic, string item, TextResponseCallback callback);
        void Execute(string service, string topic, string command, TextResponseCallback callback);
        void Execute(string service, string topic, string command, TableResponseCallback callback);
    }

    /// <summary>
    /// The session. Every callback runs on the client's own thread, in order, after the call that asked for it
    /// has returned, and never after Dispose.
    /// </summary>
    public class SimpleProtocolClient : ISimpleProtocolClient
    {
        public const string DataFolderVariable = "AESPC_DATA_DIR";

        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly List<Advise> _advises = new List<Advise>();
        private readonly SPConnectionCallback _statusCallback;
        private readonly Timer _poll;
        private Dictionary<string, string> _quotes;
        private DateTime _quotesStamp;
        private long _quotesLength;
        private volatile bool _disposed;
        private bool _lost;

        internal SpcData Data { get; private set; }

        public SimpleProtocolClient(string clientId, SPConnectionCallback callback) : this(clientId, null, callback) { }

        /// <param name="extraParams">Start arguments of a separate server process; there is none here.</param>
        public SimpleProtocolClient(string clientId, string extraParams, SPConnectionCallback callback)
        {
            Data = new SpcData(SpcData.ResolveFolder());
            if (!Directory.Exists(Data.Folder))
                throw new DirectoryNotFoundException("Quote data folder not found: " + Data.Folder);
            _statusCallback = callback;
            _quotes = Data.ReadQuotes();
            var thread = new Thread(Run) { IsBackground = true, Name = "AESpcNET " + clientId };
            thread.Start();
            // The connected notice comes from the client's thread after a short pause, so the caller has
            // stored the client and set its own state by then.
            Post(() => { Thread.Sleep(200); Notify(SPConnectionStatus.SPC_CONNECTED, "Connected to " + Data.Folder); });
            _poll = new Timer(Poll, null, 250, 250);
        }

        private class Advise
        {
            public string Service, Topic, Item;
            public AdviseCallback Callback;
        }

        internal void Post(Action action)
        {
            if (_disposed) return;
            try { _queue.Add(action); }
            catch (InvalidOperationException) { }
        }

        private void Run()
        {
            try
            {
                foreach (var action in _queue.GetConsumingEnumerable())
                {
                    if (_disposed) break;
                    try { action(); }
                    catch (Exception ex) { System.Diagnostics.Trace.WriteLine("AESpcNET callback failed: " + ex); }
                }
            }
            catch (ObjectDisposedException) { }
        }

        /// <summary>Runs a callback on the client's thread unless the client is disposed by then.</summary>
        internal void Answer(Action callback)
        {
            Post(() => { if (!_disposed) callback(); });
        }

        private void Notify(SPConnectionStatus status, string message)
        {
            if (!_disposed && _statusCallback != null) _statusCallback(this, status, message);
        }

        public void StartAdvise(string service, string topic, string item, AdviseCallback adviseCallback, BoolResponseCallback statusCallback)
        {
            Post(() =>
            {
                string symbol, field;
                var accepted = adviseCallback != null && SplitItem(item, out symbol, out field)
                               && Data.IsKnownSymbol(symbol) && Data.IsPermitted(symbol);
                if (accepted)
                    lock (_advises) _advises.Add(new Advise { Service = service, Topic = topic, Item = item, Callback = adviseCallback });
                if (statusCallback != null && !_disposed) statusCallback(accepted);
            });
        }

        public void StopAdvise(string service, string topic, string item, AdviseCallback adviseCallback, BoolResponseCallback statusCallback = null)
        {
            bool removed;
            lock (_advises)
                removed = _advises.RemoveAll(a => a.Service == service && a.Topic == topic && a.Item == item && a.Callback == adviseCallback) > 0;
            if (statusCallback != null) Answer(() => statusCallback(removed));
        }

        /// <summary>
        /// "SYMBOL.FIELD" answers the current value ("" when there is none or the symbol is refused); a known
        /// symbol alone answers its instrument type; anything else is answered from requests.txt.
        /// </summary>
        public void Request(string service, string topic, string item, TextResponseCallback callback)
        {
            if (callback == null) return;
            Post(() =>
            {
                string symbol, field, value;
                if (SplitItem(item, out symbol, out field) && Data.IsKnownSymbol(symbol))
                    value = Data.IsPermitted(symbol) ? QuoteValue(symbol, field) ?? string.Empty : string.Empty;
                else if (item != null && Data.IsKnownSymbol(item.Trim()))
                    value = Data.InstrumentType(item.Trim());
                else
                    value = Data.TextAnswer("Request", service, topic, item);
                if (!_disposed) callback(value);
            });
        }

        /// <summary>
        /// A contribution "SYMBOL|FIELD|value|time" is appended to contributions.csv and answered "OK", or
        /// "NOK " and the reason; any other command is answered from requests.txt.
        /// </summary>
        public void Execute(string service, string topic, string command, TextResponseCallback callback)
        {
            Post(() =>
            {
                string answer;
                var parts = (command ?? string.Empty).Split('|');
                if (parts.Length == 4)
                {
                    if (parts[0].Trim().Length == 0 || parts[1].Trim().Length == 0)
                        answer = "NOK contribution without symbol or field: " + command;
                    else
                    {
                        Data.AppendContribution(service, topic, command);
                        answer = "OK " + parts[0].Trim() + " " + parts[1].Trim();
                    }
                }
                else
                    answer = Data.TextAnswer("Execute", service, topic, command);
                if (callback != null && !_disposed) callback(answer);
            });
        }

        /// <summary>Runs a content-proxy command (ContentProxyCommand.CommandText) and answers a table.</summary>
        public void Execute(string service, string topic, string command, TableResponseCallback callback)
        {
            Post(() =>
            {
                var table = Data.RunCommand(command);
                if (callback != null && !_disposed) callback(table);
            });
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            _poll.Dispose();
            lock (_advises) _advises.Clear();
            _queue.CompleteAdding();
        }

        private string QuoteValue(string symbol, string field)
        {
            string value;
            return _quotes.TryGetValue(SpcData.Key(symbol, field), out value) ? value : null;
        }

        /// <summary>The item names the symbol, then a '.', then the field ("PETR4.ULT").</summary>
        private static bool SplitItem(string item, out string symbol, out string field)
        {
            symbol = field = null;
            var dot = item == null ? -1 : item.IndexOf('.');
            if (dot <= 0 || dot == item.Length - 1) return false;
            symbol = item.Substring(0, dot).Trim();
            field = item.Substring(dot + 1).Trim();
            return true;
        }

        /// <summary>Watches the data folder: a rewritten quotes file is sent to the advises whose value changed;
        /// a vanished folder is reported as a disconnect.</summary>
        private void Poll(object state)
        {
            if (_disposed || _lost) return;
            if (!Directory.Exists(Data.Folder))
            {
                _lost = true;
                Post(() => Notify(SPConnectionStatus.SPC_DISCONNECTED, "Quote data folder is gone: " + Data.Folder));
                return;
            }
            var file = new FileInfo(Data.PathOf(SpcData.QuotesFile));
            var stamp = file.Exists ? file.LastWriteTimeUtc : DateTime.MinValue;
            var length = file.Exists ? file.Length : -1;
            if (stamp == _quotesStamp && length == _quotesLength) return;
            Dictionary<string, string> quotes;
            try { quotes = Data.ReadQuotes(); }
            catch (IOException) { return; } // still being written: next poll
            _quotesStamp = stamp;
            _quotesLength = length;
            Post(() =>
            {
                var old = _quotes;
                _quotes = quotes;
                List<Advise> advises;
                lock (_advises) advises = _advises.ToList();
                foreach (var advise in advises)
                {
                    string symbol, field, before, after;
                    SplitItem(advise.Item, out symbol, out field);
                    var key = SpcData.Key(symbol, field);
                    old.TryGetValue(key, out before);
                    quotes.TryGetValue(key, out after);
                    if (after != null && after != before && !_disposed)
                        advise.Callback(advise.Service, advise.Topic, advise.Item, after);
                }
            });
        }
    }

    /// <summary>Reads the data folder (see the top of this file).</summary>
    internal class SpcData
    {
        public const string QuotesFile = "quotes.csv";
        public readonly string Folder;
        private Dictionary<string, string> _settings;
        private List<string[]> _symbols;
        private Dictionary<string, QuoteServiceLevel> _permissions;

        public SpcData(string folder)
        {
            Folder = folder;
        }

        public static string ResolveFolder()
        {
            var folder = Environment.GetEnvironmentVariable(SimpleProtocolClient.DataFolderVariable);
            if (string.IsNullOrWhiteSpace(folder))
                folder = Path.Combine(Path.GetDirectoryName(typeof(SpcData).Assembly.Location) ?? ".", "AESpcData");
            return Path.GetFullPath(folder);
        }

        public static string Key(string symbol, string field)
        {
            return (symbol + "." + field).ToUpperInvariant();
        }

        public string PathOf(string name)
        {
            return Path.Combine(Folder, name);
        }

        /// <summary>Rows of a ';'-separated file, header first; empty when the file is missing.</summary>
        public List<string[]> Read(string name)
        {
            var path = PathOf(name);
            if (!File.Exists(path)) return new List<string[]>();
            string[] lines;
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(stream, Encoding.UTF8))
                lines = reader.ReadToEnd().Split('\n');
            return lines.Select(l => l.TrimEnd('\r'))
                        .Where(l => l.Trim().Length > 0 && !l.TrimStart().StartsWith("#"))
                        .Select(l => l.Split(';').Select(p => p.Trim()).ToArray())
                        .ToList();
        }

        public Dictionary<string, string> ReadQuotes()
        {
            var quotes = new Dictionary<string, string>();
            foreach (var row in Read(QuotesFile).Skip(1).Where(r => r.Length >= 3))
                quotes[Key(row[0], row[1])] = row[2];
            return quotes;
        }

        public string Setting(string name, string fallback)
        {
            if (_settings == null)
            {
                var settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (var row in Read("settings.ini"))
                {
                    var line = string.Join(";", row);
                    var eq = line.IndexOf('=');
                    if (eq > 0) settings[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
                _settings = settings;
            }
            string value;
            return _settings.TryGetValue(name, out value) ? value : fallback;
        }

        public bool Flag(string name, bool fallback)
        {
            bool value;
            return bool.TryParse(Setting(name, fallback.ToString()), out value) ? value : fallback;
        }

        public CultureInfo Culture
        {
            get { return CultureInfo.GetCultureInfo(Setting("Culture", string.Empty)); }
        }

        /// <summary>symbols.csv, header first.</summary>
        public List<string[]> Symbols
        {
            get { return _symbols ?? (_symbols = Read("symbols.csv")); }
        }

        public bool IsKnownSymbol(string symbol)
        {
            return Symbols.Skip(1).Any(r => string.Equals(r[0], symbol, StringComparison.OrdinalIgnoreCase));
        }

        public string InstrumentType(string symbol)
        {
            var row = Symbols.Skip(1).First(r => string.Equals(r[0], symbol, StringComparison.OrdinalIgnoreCase));
            return row.Length > 2 ? row[2] : string.Empty;
        }

        public QuoteServiceLevel Permission(string symbol)
        {
            if (_permissions == null)
            {
                var permissions = new Dictionary<string, QuoteServiceLevel>(StringComparer.OrdinalIgnoreCase);
                foreach (var row in Read("permissions.csv").Skip(1).Where(r => r.Length >= 2))
                    permissions[row[0]] = (QuoteServiceLevel)Enum.Parse(typeof(QuoteServiceLevel), row[1], true);
                _permissions = permissions;
            }
            QuoteServiceLevel level;
            if (symbol == null || !IsKnownSymbol(symbol)) return QuoteServiceLevel.None;
            if (_permissions.TryGetValue(symbol, out level)) return level;
            return _permissions.TryGetValue("*", out level) ? level : QuoteServiceLevel.None;
        }

        /// <summary>Refused: no level, or a level that only carries a refusal.</summary>
        public bool IsPermitted(string symbol)
        {
            const QuoteServiceLevel refused = QuoteServiceLevel.NotAuthorised | QuoteServiceLevel.DataRestrictedGroup | QuoteServiceLevel.NotAvailable;
            var level = Permission(symbol);
            return level != QuoteServiceLevel.None && (level & refused) == 0;
        }

        public string TextAnswer(string kind, string service, string topic, string item)
        {
            var asked = new[] { kind, service ?? string.Empty, topic ?? string.Empty, item ?? string.Empty };
            foreach (var row in Read("requests.txt"))
            {
                var line = string.Join(";", row);
                var eq = line.IndexOf('=');
                if (eq < 0) continue;
                var parts = line.Substring(0, eq).Split('|').Select(p => p.Trim()).ToArray();
                if (parts.Length != 4 || !Enumerable.Range(0, 4).All(i => parts[i] == "*" || string.Equals(parts[i], asked[i], StringComparison.OrdinalIgnoreCase)))
                    continue;
                var answer = line.Substring(eq + 1).Trim();
                return answer.StartsWith("@") ? File.ReadAllText(PathOf(answer.Substring(1))) : answer;
            }
            return string.Empty;
        }

        public void AppendContribution(string service, string topic, string message)
        {
            lock (this)
                File.AppendAllText(PathOf("contributions.csv"),
                    string.Join(";", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), service, topic, message) + Environment.NewLine);
        }

        public ContentProxyTable RunCommand(string commandText)
        {
            return ContentProxyServer.Run(this, commandText);
        }
    }
}
