// Stand-in for the vendor's quote client library: field catalogue, permissions and symbol list, loaded from the
// data folder of the client (see SimpleProtocolClient.cs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace AESpcNET
{
    public delegate void QuoteManagerCallback(QuoteManager quoteManager, bool quoteLoaded);
    public delegate void PermissionManagerCallback(PermissionManager permissionManager, bool permissionLoaded);

    /// <summary>Type of a quote field's values.</summary>
    public enum QuoteDataType
    {
        ariQuoteDataError,
        ariQuoteDataBoolean,
        ariQuoteDataSByte,
        ariQuoteDataInt16,
        ariQuoteDataUInt16,
        ariQuoteDataInt32,
        ariQuoteDataUInt32,
        ariQuoteDataUInt64,
        ariQuoteDataSingle,
        ariQuoteDataDouble,
        ariQuoteDataCurrency,
        ariQuoteDataDateTime,
        ariQuoteDataSmallString,
        ariQuoteDataMediumString,
        ariQuoteDataBigString,
        ariQuoteDataReservedObject
    }

    /// <summary>The user's service level for a symbol.</summary>
    [Flags]
    public enum QuoteServiceLevel
    {
        None = 0,
        RealTime = 1,
        Delayed = 2,
        Snapshot = 4,
        RTQR = 8,
        NotAuthorised = 16,
        DataRestrictedGroup = 32,
        NotAvailable = 64
    }

    public class QuoteFieldInfo
    {
        public string Abbreviation { get; internal set; }
        public string Description { get; internal set; }
        public QuoteDataType DataType { get; internal set; }
        /// <summary>Ids of the table columns (history, data sets) the field is read from.</summary>
        public string[] AETPFields { get; internal set; }
    }

    /// <summary>Loads the user's entitlements (permissions.csv) and then calls back.</summary>
    public class PermissionManager
    {
        private readonly SpcData _data;

        public PermissionManager(ISimpleProtocolClient spClient, PermissionManagerCallback callback)
        {
            var client = spClient as SimpleProtocolClient;
            if (client == null)
                throw new ArgumentException("Not a session of this client library.", "spClient");
            _data = client.Data;
            client.Answer(() =>
            {
                var loaded = _data.Read("permissions.csv").Count > 1;
                if (callback != null) callback(this, loaded);
            });
        }

        /// <summary>True when the user is exempt from the request limit (settings.ini CheckGuysParameters).</summary>
        public bool CheckGuysParameters()
        {
            return _data.Flag("CheckGuysParameters", false);
        }
    }

    /// <summary>Loads the field catalogue and the symbol list and then calls back.</summary>
    public class QuoteManager
    {
        private readonly SpcData _data;
        private CultureInfo _culture = CultureInfo.InvariantCulture;

        public class Options
        {
            /// <summary>Fields marked "extra" in fields.csv that are to be loaded too.</summary>
            public string[] ExtraFields { get; set; }
        }

        public QuoteManager(ISimpleProtocolClient spClient, QuoteManagerCallback callback, Options options)
        {
            var client = spClient as SimpleProtocolClient;
            if (client == null)
                throw new ArgumentException("Not a session of this client library.", "spClient");
            _data = client.Data;
            QuoteFields = new Dictionary<string, QuoteFieldInfo>(StringComparer.OrdinalIgnoreCase);
            AETPFields = new Dictionary<string, List<QuoteFieldInfo>>(StringComparer.OrdinalIgnoreCase);
            client.Answer(() =>
            {
                var extra = options == null || options.ExtraFields == null ? new string[0] : options.ExtraFields;
                foreach (var row in _data.Read("fields.csv").Skip(1).Where(r => r.Length >= 4))
                {
                    if (row.Length > 4 && row[4].Length > 0 && !extra.Contains(row[0], StringComparer.OrdinalIgnoreCase))
                        continue;
                    var info = new QuoteFieldInfo
                    {
                        Abbreviation = row[0],
                        AETPFields = row[1].Split(',').Select(a => a.Trim()).Where(a => a.Length > 0).ToArray(),
                        DataType = (QuoteDataType)Enum.Parse(typeof(QuoteDataType), row[2], true),
                        Description = row[3]
                    };
                    QuoteFields[info.Abbreviation] = info;
                    foreach (var id in info.AETPFields)
                    {
                        List<QuoteFieldInfo> list;
                        if (!AETPFields.TryGetValue(id, out list)) AETPFields[id] = list = new List<QuoteFieldInfo>();
                        list.Add(info);
                    }
                }
                _culture = _data.Culture;
                Table = ContentProxyTable.Create(null, _data.Symbols);
                if (callback != null) callback(this, QuoteFields.Count > 0);
            });
        }

        public Dictionary<string, QuoteFieldInfo> QuoteFields { get; private set; }

        /// <summary>Quote fields by the table column id they are read from.</summary>
        public Dictionary<string, List<QuoteFieldInfo>> AETPFields { get; private set; }

        /// <summary>The symbol list (symbols.csv).</summary>
        public ContentProxyTable Table { get; private set; }

        public bool NoDataAvail
        {
            get { return Table == null || Table.NoDataAvail; }
        }

        public bool IsDynamicBCTab
        {
            get { return _data.Flag("DynamicBCTab", false); }
        }

        public bool SupportsSymbolSearch
        {
            get { return _data.Flag("SymbolSearch", true); }
        }

        public IEnumerable<QuoteFieldInfo> GetQuoteFields()
        {
            return QuoteFields.Values.ToList();
        }

        public QuoteServiceLevel HasPermission(string symbol)
        {
            return _data.Permission(symbol);
        }

        /// <summary>A generic symbol (symbols.csv column Generic) gives the symbol it stands for; others stay.</summary>
        public string ParseGenericSymbol(string genericSymbol)
        {
            var row = _data.Symbols.Skip(1).FirstOrDefault(r => r.Length > 3 && string.Equals(r[3], genericSymbol, StringComparison.OrdinalIgnoreCase));
            return row == null ? genericSymbol : row[0];
        }

        /// <summary>Answers the symbols whose symbol or name contains the text (the flag makes no difference here).</summary>
        public void SearchSymbols(string text, bool flag, TableResponseCallback callback)
        {
            text = (text ?? string.Empty).Trim();
            var rows = _data.Symbols.Take(1)
                            .Concat(_data.Symbols.Skip(1).Where(r => r.Take(2).Any(v => v.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)))
                            .ToList();
            var table = ContentProxyTable.Create(null, rows);
            if (callback != null) callback(table);
        }

        public bool TryParseToDouble(string value, out double result)
        {
            return double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, _culture, out result);
        }

        public bool TryParseToDecimal(string value, out decimal result)
        {
            return decimal.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, _culture, out result);
        }

        public bool TryParseToDateTime(string value, string format, out DateTime result)
        {
            return DateTime.TryParseExact(value, format, _culture, DateTimeStyles.None, out result);
        }
    }
}
