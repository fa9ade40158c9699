using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using AESpcNET;
using Broadcast.AddIn;
using ExcelDna.Host;
using ExcelDna.Integration;
using Xunit;

namespace Broadcast.Tests
{
    public class QuoteConnectionTests
    {
        [Fact]
        public void SimpleProtocolAsyncReceivesTheSampleValueAndThenTheNewOne()
        {
            var values = new ConcurrentQueue<string>();
            AdviseCallback advise = (service, topic, item, data) => values.Enqueue(data);
            AddIn.Service.ToString();
            Service.SpcAsync.Connect("BC", "BCLNK", "PETR4.MAX", advise);
            try
            {
                Assert.True(AddIn.WaitFor(() => values.Contains("38.80")));
                AddIn.SetQuote("PETR4", "MAX", "39.90");
                Assert.True(AddIn.WaitFor(() => values.Contains("39.90")));
            }
            finally
            {
                Service.SpcAsync.Disconnect("BC", "BCLNK", "PETR4.MAX", advise);
                AddIn.SetQuote("PETR4", "MAX", "38.80");
            }
        }

        [Fact]
        public void TheConnectionComesBackAfterTheDataFolderReturnsAndTheCellsFollowAgain()
        {
            AddIn.Enter("G1", "=BC(\"DOLF25\";\"ULT\")");
            Assert.Equal("6105.5", AddIn.WaitForText("G1", "6105.5"));
            Assert.NotEqual(ExcelError.ExcelErrorName, AddInHost.Run("Reconnect"));

            string gone = AddIn.DataFolder + ".gone";
            Directory.Move(AddIn.DataFolder, gone);
            try
            {
                Assert.True(AddIn.WaitFor(() => !Service.SpcAsync.IsConnected, 5000));
            }
            finally
            {
                Directory.Move(gone, AddIn.DataFolder);
            }
            AddIn.Ribbon.TakeInvalidated();
            Assert.True(AddIn.WaitFor(() => Service.SpcAsync.IsConnected, 30000));

            // The ribbon hears of it (OnLoad gave the add-in the ribbon, OnStartupComplete the connection's event).
            Assert.True(AddIn.WaitFor(() => AddIn.Ribbon.TakeInvalidated().Contains("FunctionWizard"), 5000));
            Assert.Equal(true, AddInHost.InvokeRibbon(AddIn.Service, "FunctionWizard", "getEnabled"));
            AddIn.SetQuote("DOLF25", "ULT", "6120.00");
            Assert.Equal("6120", AddIn.WaitForText("G1", "6120"));
        }
    }
}
