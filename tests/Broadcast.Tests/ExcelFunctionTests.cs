using System.Linq;
using Broadcast.AddIn;
using ExcelDna.Host;
using Xunit;

namespace Broadcast.Tests
{
    /// <summary>BCSERVER, RTD formulas naming the add-in's servers, and the hidden helper functions.</summary>
    public class ExcelFunctionTests
    {
        [Fact]
        public void BcServerIsRegisteredFromTheStartAndChecksItsArguments()
        {
            // Without a configuration file BcServer is disabled, so StartProtocolProvider registers BCSERVER.
            AddIn.Enter("M1", "=BCSERVER(\"9000\";\"\";\"BCLNK\";\"PETR4\";\"ULT\")");
            Assert.Equal(BroadcastError.Syntax, AddIn.WaitForText("M1", BroadcastError.Syntax));
        }

        [Fact]
        public void RtdFormulaNamingBcpServerShowsTheQuote()
        {
            AddIn.Enter("M2", "=RTD(\"BcpServer\";;\"BC\";\"BCLNK\";\"PETR4\";\"MAX\")");
            Assert.Equal("38.8", AddIn.WaitForText("M2", "38.8"));
        }

        [Fact]
        public void XlIntervalSetsTheThrottleInterval()
        {
            try
            {
                AddIn.Enter("M3", "=XLINTERVAL(500)");
                Assert.True(AddIn.WaitFor(() => AddIn.Application.RTD.ThrottleInterval == 500));
                Assert.Contains("500", AddInHost.GetText("M3"));
            }
            finally
            {
                AddIn.Enter("M3", "");
                AddInHost.ThrottleInterval = 0;
            }
        }

        [Theory]
        [InlineData("=XLCALC()")]
        [InlineData("=XLCALCFULL()")]
        [InlineData("=XLCALCFULLREBUILD()")]
        public void CalculateFunctionsRecalculateTheWorkbook(string formula)
        {
            AddInHost.ManualCalculation = true;
            try
            {
                AddIn.Enter("M5", "1");
                AddIn.Enter("N5", "=M5");
                AddIn.Enter("M5", "2");
                Assert.Equal("1", AddInHost.GetText("N5"));
                AddIn.Enter("O5", formula);
                Assert.Equal("2", AddIn.WaitForText("N5", "2"));
            }
            finally
            {
                // A full calculation recalculates the calling cell too, which asks for another one.
                AddIn.Enter("O5", "");
                AddInHost.ManualCalculation = false;
            }
        }

        [Fact]
        public void BcUpdateLinksAdvisesTheLinksAgain()
        {
            AddIn.Enter("M6", "=BCUPDATELINKS()");
            Assert.Equal(BroadcastKeyRtd.ContributionMode, AddIn.WaitForText("M6", BroadcastKeyRtd.ContributionMode));
        }

        [Fact]
        public void BcDiagSendsTheLogToTheLogWindow()
        {
            try
            {
                AddIn.Enter("M7", "=BCDIAG(3;0)");
                Assert.Equal("LogLevel=Info; LogType=Display", AddInHost.GetText("M7"));
                int before = AddInHost.LogLines.Count;
                AddIn.Enter("M8", "=BCUPDATELINKS()");
                Assert.True(AddIn.WaitFor(() => AddInHost.LogLines.Skip(before).Any(l => l.Contains("ISubscriber"))));
            }
            finally
            {
                AddIn.Enter("M7", "=BCDIAG(0;0)");
            }
        }

        [Fact]
        public void BcRandTicks()
        {
            try
            {
                AddIn.Enter("M9", "=BCRAND(50)");
                Assert.True(AddIn.WaitFor(() => double.TryParse(AddInHost.GetText("M9"), out _)));
                string first = AddInHost.GetText("M9");
                Assert.True(AddIn.WaitFor(() => AddInHost.GetText("M9") != first));
            }
            finally
            {
                AddIn.Enter("M9", "");
            }
        }
    }
}
