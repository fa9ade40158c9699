using System;
using Broadcast.AddIn;
using ExcelDna.Integration;
using Xunit;

namespace Broadcast.Tests
{
    public class DataParserTests
    {
        // BCH's dates as Excel passes them: a serial number (or its text) is a date; below 1, out of range or
        // missing is "no date" (MinValue), which BCH then refuses.
        [Theory]
        [InlineData(45658.25, "2025-01-01 06:00")]
        [InlineData("45658", "2025-01-01 00:00")]
        [InlineData(0.5, null)]
        [InlineData(3e6, null)]
        [InlineData(null, null)]
        public void ExcelSerialIsADateAndTheRestNoDate(object value, string expected)
        {
            DateTime date = DataParser.FromExcelDateTime(value, new string[0]);
            Assert.Equal(expected == null ? DateTime.MinValue : DateTime.Parse(expected), date);
        }

        [Fact]
        public void FieldCellsKeepTheirPlacesTrimmed()
        {
            Assert.Equal(new[] { "ULT", "", "MAX" }, DataParser.FromExcelArray(new object[] { " ULT ", ExcelEmpty.Value, "MAX" }));
        }
    }
}
