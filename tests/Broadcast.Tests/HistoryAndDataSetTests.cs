using Broadcast.AddIn;
using Xunit;

namespace Broadcast.Tests
{
    /// <summary>
    /// BCH and BCS. Rows of data stop at a hidden string (DataParser.GetDateTimeFormatInfo's month names), so the
    /// blocks tested here are the ones built without one: the requested dates when the server has no rows.
    /// </summary>
    public class HistoryAndDataSetTests
    {
        [Fact]
        public void BchWritesItsBlockBesideTheCell()
        {
            // 4 and 5 January 2025 are a weekend: no rows, so the date column holds the two requested dates.
            AddIn.Enter("H1", "=BCH(\"PETR4\";\"DAT;ULT\";45661;45662)");
            Assert.Equal("45661", AddIn.WaitForText("H1", "45661"));
            Assert.Equal("45662", AddIn.WaitForText("H2", "45662"));
        }

        [Fact]
        public void BchCalledAgainWithFewerRowsClearsTheRowsLeftOver()
        {
            AddIn.Enter("H5", "=BCH(\"PETR4\";\"DAT;ULT\";45661;45662)");
            AddIn.WaitForText("H6", "45662");
            AddIn.Enter("H5", "=BCH(\"PETR4\";\"DAT;ULT\";45662;45662)");
            Assert.Equal("45662", AddIn.WaitForText("H5", "45662"));
            Assert.Equal("", AddIn.WaitForText("H6", ""));
        }

        [Fact]
        public void ASingleCellBchRecalculatedCountsItsRowOnce()
        {
            AddIn.Enter("H20", "=BCH(\"PETR4\";\"DAT\";45661;45661)");
            AddIn.WaitForText("H20", "45661");
            int count = Service.RequestCount;
            AddIn.Enter("H20", "=BCH(\"PETR4\";\"DAT\";45662;45662)");
            Assert.Equal("45662", AddIn.WaitForText("H20", "45662"));
            Assert.Equal(count, Service.RequestCount);
        }

        [Fact]
        public void BcsAsksTheServerThroughTheCommandOfItsSearchKey()
        {
            // EVENTOS is the server's EVT command with the symbol as parameter; the server refuses ITUB4.
            AddIn.Enter("H10", "=BCS(\"ITUB4\";\"EVENTOS\")");
            Assert.Equal(BroadcastError.Permission, AddIn.WaitForText("H10", BroadcastError.Permission));
        }

        [Theory]
        [InlineData("=BCS(\"PETR4\";\"NOCOMMAND\")", "ContentProxy")]
        [InlineData("=BCH(\"XXXX4\";\"DAT;ULT\";45663;45667)", "Symbol")]
        [InlineData("=BCH(\"PETR4\";\"DAT;ULT\";45667;45663)", "Syntax")]
        public void AQueryThatCannotBeAnsweredShowsItsError(string formula, string error)
        {
            string expected = (string)typeof(BroadcastError).GetField(error).GetValue(null);
            AddIn.Enter("H12", formula);
            Assert.Equal(expected, AddIn.WaitForText("H12", expected));
        }
    }
}
