/*
 * These tests check how entities read the options Excel passes them. A Period is converted
 * implicitly from a code such as I15. HistoricalEntity and DataSetEntity take their fields, sort,
 * title, line count and nominal flag from loose strings, from strings joined with ";", or from
 * two-dimensional ranges. DataSetEntity.Contains applies a filter to single rows, and
 * DynamicComparer orders rows by one field. Row builds DataSetInfo rows from name and value pairs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Broadcast.AddIn.Entities;
using ExcelDna.Integration;
using Xunit;

namespace Broadcast.Tests
{
    public class EntityTests
    {
        [Theory]
        [InlineData("I15", "n15", 15)]
        [InlineData("S", "w", 0)]
        [InlineData("I", "n", 0)]
        public void PeriodCodeGivesItsIntervalAndKind(string code, string value, int interval)
        {
            // Converting from a string splits off the interval. "I15" gives n15 with 15 minutes
            // and is intraday. "I" alone gives n with interval 0, so it is not intraday, and "S"
            // gives w with interval 0.
            Period period = code;
            Assert.Equal(value, period.Value);
            Assert.Equal(interval, period.Interval);
            Assert.Equal(interval > 0, period.IsIntraday);
        }

        /// <summary>
        /// Each case is: arguments, sort direction, sort field, title, lines, nominal. With no
        /// arguments the defaults are descending on DRF, no title, -1 lines and not nominal. One
        /// string can hold several options joined by ";", and LINHAS#2 still gives 2. A range row
        /// of ASC, ULT and an empty cell sorts ascending by ULT. An unparsable LINHAS value, and
        /// TITULO or NOMINAL set to S, leave the defaults.
        /// </summary>
        public static IEnumerable<object[]> HistoryOptions()
        {
            const ListSortDirection up = ListSortDirection.Ascending, down = ListSortDirection.Descending;
            yield return new object[] { new object[0], down, "DRF", false, -1, false };
            yield return new object[] { new object[] { "ASC=ULT", "TITULO=TRUE", "LINHAS=5", "NOMINAL=YES" }, up, "ULT", true, 5, true };
            yield return new object[] { new object[] { "DESC=ULT;TITULO=1", "LINHAS#2" }, down, "ULT", true, 2, false };
            yield return new object[] { new object[] { new object[,] { { "ASC", "ULT", ExcelEmpty.Value } } }, up, "ULT", false, -1, false };
            yield return new object[] { new object[] { "LINHAS=abc", "TITULO=S", "NOMINAL=S" }, down, "DRF", false, -1, false };
        }

        [Theory]
        [MemberData(nameof(HistoryOptions))]
        public void HistoryOptionsAreReadFromTheArguments(object[] arguments, ListSortDirection direction, string sortField,
                                                          bool title, int lines, bool nominal)
        {
            AddIn.Service.ToString();
            // Fields are split on both ";" and ",", so "DRF;ULT,MAX" yields three names in order.
            // InitializeProperties is called before any option is read.
            var entity = new HistoricalEntity(null, "PETR4", "DRF;ULT,MAX", DateTime.Today, DateTime.Today, arguments);
            entity.InitializeProperties();
            Assert.Equal(new[] { "DRF", "ULT", "MAX" }, entity.Fields);
            Assert.Equal(direction, entity.SortDirection);
            Assert.Equal(sortField, entity.SortField);
            Assert.Equal(title, entity.ShowTitle);
            Assert.Equal(lines, entity.Lines);
            Assert.Equal(nominal, entity.IsNominal);
        }

        [Fact]
        public void HistoryIntradayPeriodIsKept()
        {
            AddIn.Service.ToString();
            // PERIODO=I15 is kept as the intraday value n15 rather than being reduced to a daily
            // period.
            var entity = new HistoricalEntity(null, "PETR4", "DRF;ULT", DateTime.Today, DateTime.Today, new object[] { "PERIODO=I15" });
            entity.InitializeProperties();
            Assert.Equal("n15", entity.Period.Value);
        }

        public static IEnumerable<object[]> DataSetOptions()
        {
            // The data set defaults differ from those of history: ascending, with an empty sort
            // field, no title and -1 lines.
            yield return new object[] { new object[0], ListSortDirection.Ascending, "", false, -1 };
            // A two-dimensional range with LINHAS and 2 in adjacent cells is read as a name and
            // its value, giving 2 lines.
            yield return new object[] { new object[] { "DESC=VLR", "TITULO=TRUE", new object[,] { { "LINHAS", 2 } } }, ListSortDirection.Descending, "VLR", true, 2 };
        }

        [Theory]
        [MemberData(nameof(DataSetOptions))]
        public void DataSetOptionsAreReadFromTheArguments(object[] arguments, ListSortDirection direction, string sortField, bool title, int lines)
        {
            AddIn.Service.ToString();
            var entity = new DataSetEntity(null, "PETR4", "EVENTOS", arguments);
            Assert.Equal("EVENTOS", entity.SearchKey);
            Assert.Equal(direction, entity.SortDirection);
            Assert.Equal(sortField, entity.SortField);
            Assert.Equal(title, entity.ShowTitle);
            Assert.Equal(lines, entity.Lines);
        }

        // EVT is a text field (substring, any case), DAT a date field (Excel serials: two bounds are a range, more a set).
        [Theory]
        [InlineData("EVT=dividendo", "Dividendo extra", 45659.0, true)]
        [InlineData("EVT=dividendo", "Juros", 45659.0, false)]
        [InlineData("evt=dividendo", "Juros", 45659.0, false)]
        [InlineData("DAT=45658;45660", "Juros", 45660.0, true)]
        [InlineData("DAT=45658;45660", "Juros", 45661.0, false)]
        [InlineData("DAT=45658;45659;45661", "Juros", 45660.0, false)]
        public void DataSetFilterKeepsMatchingRows(string filter, string evt, double date, bool kept)
        {
            AddIn.Service.ToString();
            var entity = new DataSetEntity(null, "PETR4", "EVENTOS", new object[] { filter });
            // For DAT=45658;45660 the test expects 45660 to be kept and 45661 to be dropped. In
            // the three-value set, 45660 is missing, so it is excluded even though it lies between
            // the listed dates.
            Assert.Equal(kept, entity.Contains(Row("EVT", evt, "DAT", date)));
        }

        [Theory]
        [InlineData(ListSortDirection.Ascending, "|1|2|3")]
        [InlineData(ListSortDirection.Descending, "3|2|1|")]
        public void RowsSortByTheFieldWithBlanksBeforeValuesAscending(ListSortDirection direction, string expected)
        {
            var rows = new List<DataSetInfo> { Row("VLR", 2.0), Row("VLR", ""), Row("VLR", 3.0), Row("VLR", 1.0) };
            // The field is named "vlr" while the rows use "VLR", so the comparer must find the
            // field regardless of case. The blank sorts first when ascending and last when
            // descending.
            rows.Sort(new DynamicComparer("vlr", direction));
            Assert.Equal(expected, string.Join("|", rows.Select(row => row["VLR"])));
        }

        /// <summary>
        /// The arguments alternate name and value, and an odd count makes i + 1 run past the end.
        /// Each value must be IComparable, and its runtime type is stored as the field type, for
        /// example Double for 2.0.
        /// </summary>
        private static DataSetInfo Row(params object[] namesAndValues)
        {
            var row = new DataSetInfo();
            for (int i = 0; i < namesAndValues.Length; i += 2)
                row.Add((string)namesAndValues[i], (IComparable)namesAndValues[i + 1], namesAndValues[i + 1].GetType());
            return row;
        }
    }
}
