using Xunit;

namespace Broadcast.Tests
{
    public class WorksheetFunctionTests
    {
        [Fact]
        public void BcShowsTheQuoteAndFollowsIt()
        {
            AddIn.Enter("A1", "=BC(\"PETR4\";\"ULT\")");
            Assert.Equal("38.45", AddIn.WaitForText("A1", "38.45"));
            AddIn.SetQuote("PETR4", "ULT", "39.25");
            Assert.Equal("39.25", AddIn.WaitForText("A1", "39.25"));
        }
    }
}
