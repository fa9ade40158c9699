// Stand-in for Excel's formula engine: a small evaluator for the formulas typed into the stand-in's cells
// (numbers, strings, A1 references and ranges, arrays, nested calls of registered functions and RTD).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ExcelDna.Integration;

namespace ExcelDna.Host
{
    internal sealed class Formula
    {
        private static readonly Regex CellPattern = new Regex(@"^\$?([A-Za-z]{1,3})\$?(\d{1,7})$");
        private readonly string _text;
        private readonly Sheet _sheet;
        private int _p;

        private Formula(string text, Sheet sheet)
        {
            _text = text;
            _sheet = sheet;
        }

        /// <summary>Evaluates a formula ("=..." or bare) on a sheet; a reference comes back as a Ref.</summary>
        public static object Evaluate(string formula, Sheet sheet)
        {
            var f = new Formula(formula.StartsWith("=") ? formula.Substring(1) : formula, sheet);
            try
            {
                // Only unary minus is parsed as an operator, so binary operators such as +, * or &
                // leave text unread. "=1+2" therefore gives #NAME? here, while Excel gives 3.
                object value = f.Unary();
                f.Skip();
                return f._p < f._text.Length ? ExcelError.ExcelErrorName : value;
            }
            catch (FormatException)
            {
                return ExcelError.ExcelErrorName;
            }
        }

        /// <summary>Parses "A1", "$B$2:C3", "Sheet1!A1" or "[Book]Sheet1!A1"; null when it is not a reference.</summary>
        public static Ref ParseReference(string address, Sheet sheet)
        {
            var f = new Formula(address.Trim(), sheet);
            try
            {
                var r = f.Primary() as Ref;
                f.Skip();
                return f._p == f._text.Length ? r : null;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        public static string ColumnName(int column)
        {
            string name = "";
            for (column++; column > 0; column = (column - 1) / 26) name = (char)('A' + (column - 1) % 26) + name;
            return name;
        }

        private object Unary()
        {
            if (Next('-'))
            {
                object value = AddInHost.Scalar(Unary());
                // Only numbers are negated here, so =-TRUE gives #VALUE!, while Excel coerces it
                // and gives -1.
                return value is double ? -(double)value : ExcelError.ExcelErrorValue;
            }
            return Primary();
        }

        private object Primary()
        {
            char c = Peek();
            if (c == '"') return StringLiteral();
            if (char.IsDigit(c) || c == '.') return NumberLiteral();
            if (c == '(')
            {
                _p++;
                object value = Unary();
                Expect(')');
                return value;
            }
            if (c == '{') return ArrayLiteral();
            if (c == '\'')
            {
                int end = _text.IndexOf('\'', _p + 1);
                if (end < 0) throw new FormatException();
                string sheetName = _text.Substring(_p + 1, end - _p - 1);
                _p = end + 1;
                Expect('!');
                return Reference(FindSheet(sheetName));
            }
            string name = Identifier();
            if (name.Length == 0) throw new FormatException();
            if (Peek() == '!')
            {
                _p++;
                return Reference(FindSheet(name));
            }
            if (Peek() == '(')
            {
                _p++;
                return AddInHost.CallFunction(name, Arguments());
            }
            if (CellPattern.IsMatch(name)) return Range(_sheet, name);
            if (name.Equals("TRUE", StringComparison.OrdinalIgnoreCase)) return true;
            if (name.Equals("FALSE", StringComparison.OrdinalIgnoreCase)) return false;
            return ExcelError.ExcelErrorName;
        }

        private List<object> Arguments()
        {
            var args = new List<object>();
            if (Next(')')) return args;
            while (true)
            {
                char c = Peek();
                args.Add(c == ';' || c == ',' || c == ')' ? ExcelMissing.Value : Unary());
                if (Next(')')) return args;
                // Both ";" and "," separate arguments here whatever the locale, while Excel
                // accepts only its list separator.
                if (!Next(';') && !Next(',')) throw new FormatException();
            }
        }

        private object Reference(Sheet sheet)
        {
            if (sheet == null) throw new FormatException();
            return Range(sheet, Identifier());
        }

        private object Range(Sheet sheet, string first)
        {
            Match a = CellPattern.Match(first);
            if (!a.Success) throw new FormatException();
            Match b = a;
            if (Next(':'))
            {
                b = CellPattern.Match(Identifier());
                if (!b.Success) throw new FormatException();
            }
            // Rows and columns are not checked against Excel's limits of 1,048,576 rows and 16,384
            // columns. An address such as ZZZ1 still yields a Ref here.
            return new Ref(sheet, Row(a), Column(a), Row(b), Column(b));
        }

        private static int Row(Match m)
        {
            return int.Parse(m.Groups[2].Value) - 1;
        }

        private static int Column(Match m)
        {
            return m.Groups[1].Value.ToUpperInvariant().Aggregate(0, (n, ch) => n * 26 + ch - 'A' + 1) - 1;
        }

        private Sheet FindSheet(string name)
        {
            Book book = _sheet.Book;
            int close = name.IndexOf(']');
            if (name.StartsWith("[") && close > 0)
            {
                string bookName = name.Substring(1, close - 1);
                book = AddInHost.Books.FirstOrDefault(w => string.Equals(w.Name, bookName, StringComparison.OrdinalIgnoreCase));
                name = name.Substring(close + 1);
            }
            return book == null ? null : book.Sheets.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        private string Identifier()
        {
            Skip();
            int start = _p;
            if (_p < _text.Length && _text[_p] == '[')
            {
                int close = _text.IndexOf(']', _p);
                if (close < 0) throw new FormatException();
                _p = close + 1;
            }
            while (_p < _text.Length && (char.IsLetterOrDigit(_text[_p]) || _text[_p] == '_' || _text[_p] == '.' || _text[_p] == '$')) _p++;
            return _text.Substring(start, _p - start);
        }

        private object StringLiteral()
        {
            var sb = new StringBuilder();
            for (_p++; ; _p++)
            {
                if (_p >= _text.Length) throw new FormatException();
                if (_text[_p] == '"')
                {
                    if (_p + 1 < _text.Length && _text[_p + 1] == '"') { sb.Append('"'); _p++; }
                    else { _p++; return sb.ToString(); }
                }
                else sb.Append(_text[_p]);
            }
        }

        private object NumberLiteral()
        {
            Match m = new Regex(@"\G\d*\.?\d*([eE][+-]?\d+)?").Match(_text, _p);
            _p += m.Length;
            return double.Parse(m.Value, CultureInfo.InvariantCulture);
        }

        /// <summary>{1,2;3,4}: "," or "\" between columns, ";" between rows.</summary>
        private object ArrayLiteral()
        {
            _p++;
            var rows = new List<List<object>> { new List<object>() };
            while (true)
            {
                // Elements may be any expression here, such as a reference or a function call,
                // while Excel array constants take only constants.
                rows[rows.Count - 1].Add(AddInHost.Scalar(Unary()));
                if (Next('}')) break;
                if (Next(';')) rows.Add(new List<object>());
                else if (!Next(',') && !Next('\\')) throw new FormatException();
            }
            // Short rows are padded with null here, while Excel rejects an array constant whose
            // rows differ in length.
            var array = new object[rows.Count, rows.Max(r => r.Count)];
            for (int i = 0; i < rows.Count; i++)
                for (int j = 0; j < rows[i].Count; j++) array[i, j] = rows[i][j];
            return array;
        }

        private void Skip()
        {
            while (_p < _text.Length && char.IsWhiteSpace(_text[_p])) _p++;
        }

        private char Peek()
        {
            Skip();
            return _p < _text.Length ? _text[_p] : '\0';
        }

        private bool Next(char c)
        {
            if (Peek() != c) return false;
            _p++;
            return true;
        }

        private void Expect(char c)
        {
            if (!Next(c)) throw new FormatException();
        }
    }
}
