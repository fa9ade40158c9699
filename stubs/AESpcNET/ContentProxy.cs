// Stand-in for the vendor's quote client library: content-proxy commands (history, data sets) and their table
// answers, computed from the data folder (see SimpleProtocolClient.cs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace AESpcNET
{
    public enum ContentProxyType
    {
        Table,
        HistoTickData
    }

    public enum ParameterType
    {
        Parameter,
        Text
    }

    public static class WellknownCommand
    {
        public const string IntraDayHistoSearchMI = "IntraDayHistoSearchMI";
        public const string TimeSeriesSearchDL = "TimeSeriesSearchDL";
    }

    public static class WellknownTag
    {
        public const string TtTickInterval = "TtTickInterval";
        public const string TtInitDate = "TtInitDate";
        public const string TtFinalDate = "TtFinalDate";
        public const string MSP_CURRENCY_PARAM = "MSP_CURRENCY_PARAM";
        public const string EMPTY_PROP = "EMPTY_PROP";
        public const string MspCurrentInitDateHis = "MspCurrentInitDateHis";
        public const string MspCurrentFinalDateHis = "MspCurrentFinalDateHis";
        public const string BID_ASK = "BID_ASK";
        public const string EMPTY_TYPE = "EMPTY_TYPE";
        public const string EXTERN_TYPE = "EXTERN_TYPE";
        public const string EMPTY_HEADER = "EMPTY_HEADER";
    }

    /// <summary>Metadata keys of a table answer.</summary>
    public static class Constant
    {
        /// <summary>"code - message": 403 no permission, 88000 no data, 88045 unknown symbol, 88063 bad date.</summary>
        public const string METADATA_ERROR = "METADATA_ERROR";
        /// <summary>The parameter the error is about.</summary>
        public const string METADATA_ERROR_FIELD = "METADATA_ERROR_FIELD";
    }

    [Serializable]
    public class ContentProxyValue
    {
        public ContentProxyValue(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }

        public string ValueAsString
        {
            get { return Value ?? string.Empty; }
        }

        public override string ToString()
        {
            return Value;
        }
    }

    [Serializable]
    public class ContentProxyLine
    {
        private readonly Dictionary<string, int> _header;
        private readonly ContentProxyValue[] _values;

        internal ContentProxyLine(Dictionary<string, int> header, ContentProxyValue[] values)
        {
            _header = header;
            _values = values;
        }

        /// <summary>The value of a column, or null when the table has no such column.</summary>
        public ContentProxyValue this[string field]
        {
            get
            {
                int index;
                return field != null && _header.TryGetValue(field, out index) ? this[index] : null;
            }
        }

        public ContentProxyValue this[int index]
        {
            get { return index >= 0 && index < _values.Length ? _values[index] : null; }
        }
    }

    [Serializable]
    public class ContentProxyTable
    {
        public ContentProxyTable(string topic)
        {
            Topic = topic;
            Metadata = new Dictionary<string, ContentProxyValue>();
            Header = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            Lines = new List<ContentProxyLine>();
        }

        public string Topic { get; private set; }
        public Dictionary<string, ContentProxyValue> Metadata { get; private set; }
        /// <summary>Column id to column index.</summary>
        public Dictionary<string, int> Header { get; private set; }
        public List<ContentProxyLine> Lines { get; private set; }

        public bool IsValid
        {
            get { return !Metadata.ContainsKey(Constant.METADATA_ERROR); }
        }

        public bool NoDataAvail
        {
            get { return Lines.Count == 0; }
        }

        /// <summary>A table of the rows given, the first row naming the columns.</summary>
        internal static ContentProxyTable Create(string topic, IList<string[]> rows)
        {
            var table = new ContentProxyTable(topic);
            if (rows.Count == 0) return table;
            for (var i = 0; i < rows[0].Length; i++)
                table.Header[rows[0][i]] = i;
            foreach (var row in rows.Skip(1))
                table.Lines.Add(new ContentProxyLine(table.Header, row.Select(v => new ContentProxyValue(v)).ToArray()));
            return table;
        }

        internal static ContentProxyTable Error(string topic, int code, string message, string field)
        {
            var table = new ContentProxyTable(topic);
            table.Metadata[Constant.METADATA_ERROR] = new ContentProxyValue(code + " - " + message);
            if (field != null) table.Metadata[Constant.METADATA_ERROR_FIELD] = new ContentProxyValue(field);
            return table;
        }
    }

    public static class ContentProxyHelper
    {
        public static object GetValue(ContentProxyLine line, int index)
        {
            return line == null ? null : line[index];
        }
    }

    /// <summary>
    /// A content-proxy command. CommandText is "Type:Id?tag=value&amp;tag=value" with the values escaped, in the
    /// order they were added, so the same command always has the same text.
    /// </summary>
    public class ContentProxyCommand
    {
        private readonly List<KeyValuePair<string, string>> _parameters = new List<KeyValuePair<string, string>>();

        public ContentProxyCommand(string id, ContentProxyType type)
        {
            Id = id;
            Type = type;
        }

        public string Id { get; private set; }
        public ContentProxyType Type { get; private set; }

        public string Service
        {
            get { return "ContentProxy"; }
        }

        public string Topic
        {
            get { return Type.ToString(); }
        }

        public string CommandText
        {
            get
            {
                return Type + ":" + Uri.EscapeDataString(Id ?? string.Empty) + "?" +
                       string.Join("&", _parameters.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? string.Empty)));
            }
        }

        public void Add(string tag, string value, ParameterType type)
        {
            _parameters.Add(new KeyValuePair<string, string>(tag, value));
        }

        public void SetParameter(string id, string value, ParameterType type)
        {
            _parameters.RemoveAll(p => p.Key == id);
            _parameters.Add(new KeyValuePair<string, string>(id, value));
        }

        internal static bool TryParse(string text, out ContentProxyType type, out string id, out Dictionary<string, string> parameters)
        {
            id = null;
            parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var colon = text == null ? -1 : text.IndexOf(':');
            var question = colon < 0 ? -1 : text.IndexOf('?', colon);
            if (question < 0 || !Enum.TryParse(text.Substring(0, colon), out type))
            {
                type = ContentProxyType.Table;
                return false;
            }
            id = Uri.UnescapeDataString(text.Substring(colon + 1, question - colon - 1));
            foreach (var pair in text.Substring(question + 1).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var eq = pair.IndexOf('=');
                if (eq > 0) parameters[Uri.UnescapeDataString(pair.Substring(0, eq))] = Uri.UnescapeDataString(pair.Substring(eq + 1));
            }
            return true;
        }
    }

    /// <summary>The server side of content-proxy commands.</summary>
    internal static class ContentProxyServer
    {
        private static readonly string[] DateFormats =
        {
            "yyyyMMdd", "yyyyMMdd HH:mm", "yyyyMMdd HH:mm:ss", "yyyyMMddHHmm", "yyyyMMddHHmmss",
            "yyyy-MM-dd", "yyyy-MM-dd HH:mm", "yyyy-MM-dd HH:mm:ss", "dd/MM/yyyy", "dd/MM/yyyy HH:mm", "dd/MM/yyyy HH:mm:ss"
        };

        public static ContentProxyTable Run(SpcData data, string commandText)
        {
            ContentProxyType type;
            string id;
            Dictionary<string, string> parameters;
            if (!ContentProxyCommand.TryParse(commandText, out type, out id, out parameters))
                return ContentProxyTable.Error(null, 88001, "Unknown command: " + commandText, null);
            return type == ContentProxyType.HistoTickData ? History(data, id, parameters) : DataSet(data, id, parameters);
        }

        internal static bool TryParseDate(string text, out DateTime value)
        {
            return DateTime.TryParseExact((text ?? string.Empty).Trim(), DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out value);
        }

        /// <summary>
        /// Rows of history/SYMBOL.csv (SYMBOL.intraday.csv for intraday) between the two dates; with an interval (D day, S or W week, M month, or a
        /// number of minutes) the last row of each interval stands for it.
        /// </summary>
        private static ContentProxyTable History(SpcData data, string id, Dictionary<string, string> parameters)
        {
            var intraday = id == WellknownCommand.IntraDayHistoSearchMI;
            string symbol, interval, initText, finalText;
            parameters.TryGetValue(WellknownTag.BID_ASK, out symbol);
            parameters.TryGetValue(WellknownTag.TtTickInterval, out interval);
            var initTag = intraday ? WellknownTag.TtInitDate : WellknownTag.MspCurrentInitDateHis;
            var finalTag = intraday ? WellknownTag.TtFinalDate : WellknownTag.MspCurrentFinalDateHis;
            parameters.TryGetValue(initTag, out initText);
            parameters.TryGetValue(finalTag, out finalText);

            if (string.IsNullOrWhiteSpace(symbol) || !data.IsKnownSymbol(symbol))
                return ContentProxyTable.Error(id, 88045, "Unknown symbol: " + symbol, WellknownTag.BID_ASK);
            if (!data.IsPermitted(symbol))
                return ContentProxyTable.Error(id, 403, "No permission for symbol: " + symbol, WellknownTag.BID_ASK);
            DateTime init, final;
            if (!TryParseDate(initText, out init))
                return ContentProxyTable.Error(id, 88063, "Invalid date: " + initText, initTag);
            if (!TryParseDate(finalText, out final) || final < init)
                return ContentProxyTable.Error(id, 88063, "Invalid date: " + finalText, finalTag);
            if (final.TimeOfDay == TimeSpan.Zero) final = final.AddDays(1).AddTicks(-1);

            var rows = data.Read("history/" + symbol.Trim().ToUpperInvariant() + (intraday ? ".intraday.csv" : ".csv"));
            var kept = new List<string[]>();
            var lastBucket = DateTime.MinValue;
            foreach (var row in rows.Skip(1))
            {
                DateTime when;
                if (!TryParseDate(row[0], out when) || when < init || when > final) continue;
                var bucket = Bucket(when, interval);
                if (kept.Count > 0 && bucket == lastBucket) kept[kept.Count - 1] = row;
                else kept.Add(row);
                lastBucket = bucket;
            }
            if (kept.Count == 0)
                return ContentProxyTable.Error(id, 88000, "No data for " + symbol + " from " + initText + " to " + finalText, null);
            kept.Insert(0, rows[0]);
            return ContentProxyTable.Create(id, kept);
        }

        private static DateTime Bucket(DateTime when, string interval)
        {
            int minutes;
            switch ((interval ?? string.Empty).Trim().ToUpperInvariant())
            {
                case "S":
                case "W":
                    return when.Date.AddDays(-(((int)when.DayOfWeek + 6) % 7));
                case "M":
                    return new DateTime(when.Year, when.Month, 1);
                case "D":
                    return when.Date;
                default:
                    return int.TryParse(interval, out minutes) && minutes > 0
                               ? when.Date.AddMinutes(Math.Floor(when.TimeOfDay.TotalMinutes / minutes) * minutes)
                               : when;
            }
        }

        /// <summary>Rows of datasets/ID.csv; a parameter that names a column keeps the rows holding its value.</summary>
        private static ContentProxyTable DataSet(SpcData data, string id, Dictionary<string, string> parameters)
        {
            var rows = data.Read("datasets/" + id + ".csv");
            if (rows.Count == 0)
                return ContentProxyTable.Error(id, 88001, "Unknown command: " + id, null);
            var header = rows[0];
            IEnumerable<string[]> kept = rows.Skip(1);
            foreach (var parameter in parameters)
            {
                var column = Array.FindIndex(header, h => string.Equals(h, parameter.Key, StringComparison.OrdinalIgnoreCase));
                if (column < 0) continue;
                if (data.IsKnownSymbol(parameter.Value) && !data.IsPermitted(parameter.Value))
                    return ContentProxyTable.Error(id, 403, "No permission for symbol: " + parameter.Value, parameter.Key);
                var value = parameter.Value;
                kept = kept.Where(r => column < r.Length && string.Equals(r[column], value, StringComparison.OrdinalIgnoreCase));
            }
            var result = kept.ToList();
            if (result.Count == 0)
                return ContentProxyTable.Error(id, 88000, "No data for " + id, null);
            result.Insert(0, header);
            return ContentProxyTable.Create(id, result);
        }
    }
}
