/*
 * These tests cover the quote connection. One subscribes to a field through Service.SpcAsync with
 * a callback, sees its sample value and then an update. Another moves the data folder away so the
 * connection drops, moves it back, and waits for the connection to return. ThreadRibbon wraps the
 * host's ribbon and records the thread of each invalidation, so the test can check that they
 * arrive on Excel's thread and that the cell follows quotes again.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using AESpcNET;
using Broadcast.AddIn;
using Broadcast.AddIn.Integration;
using ExcelDna.Host;
using ExcelDna.Integration;
using ExcelDna.Integration.CustomUI;
using Xunit;

namespace Broadcast.Tests
{
    public class QuoteConnectionTests
    {
        /// <summary>Passes invalidations on to the host's ribbon, noting the threads they came on.</summary>
        private sealed class ThreadRibbon : IRibbonUI
        {
            /// <summary>
            /// A concurrent queue is used because invalidations may be called from whatever thread
            /// raises them.
            /// </summary>
            public readonly ConcurrentQueue<int> Threads = new ConcurrentQueue<int>();
            /// <summary>
            /// A full invalidation is forwarded as the control id "*".
            /// </summary>
            public void Invalidate() { InvalidateControl("*"); }
            public void InvalidateControl(string controlId)
            {
                Threads.Enqueue(Thread.CurrentThread.ManagedThreadId);
                AddIn.Ribbon.InvalidateControl(controlId);
            }
        }

        [Fact]
        public void SimpleProtocolAsyncReceivesTheSampleValueAndThenTheNewOne()
        {
            var values = new ConcurrentQueue<string>();
            AdviseCallback advise = (service, topic, item, data) => values.Enqueue(data);
            AddIn.Service.ToString();
            // The item names the symbol and field joined by a dot, here PETR4's MAX.
            Service.SpcAsync.Connect("BC", "BCLNK", "PETR4.MAX", advise);
            try
            {
                Assert.True(AddIn.WaitFor(() => values.Contains("38.80")));
                AddIn.SetQuote("PETR4", "MAX", "39.90");
                Assert.True(AddIn.WaitFor(() => values.Contains("39.90")));
            }
            finally
            {
                // The same callback is disconnected, and the quote is set back to 38.80, so later
                // tests start from the sample value.
                Service.SpcAsync.Disconnect("BC", "BCLNK", "PETR4.MAX", advise);
                AddIn.SetQuote("PETR4", "MAX", "38.80");
            }
        }

        [Fact]
        public void TheConnectionComesBackAfterTheDataFolderReturnsAndTheCellsFollowAgain()
        {
            AddIn.Enter("G1", "=BC(\"DOLF25\";\"ULT\")");
            Assert.Equal("6105.5", AddIn.WaitForText("G1", "6105.5"));
            // Anything other than #NAME? shows that Reconnect is registered as a function.
            Assert.NotEqual(ExcelError.ExcelErrorName, AddInHost.Run("Reconnect"));

            string gone = AddIn.DataFolder + ".gone";
            // Moving the data folder away must bring the status to Disconnected within 5 seconds,
            // and ULT stops being a valid field.
            Directory.Move(AddIn.DataFolder, gone);
            try
            {
                Assert.True(AddIn.WaitFor(() => Service.SpcAsync.ConnectionStatus == SpcConnectionStatus.Disconnected, 5000));
                Assert.False(Service.SpcAsync.IsValidField("ULT"));
            }
            finally
            {
                // The folder is moved back in the finally block, so the data folder is restored
                // even when an assertion fails.
                Directory.Move(gone, AddIn.DataFolder);
            }
            AddIn.Ribbon.TakeInvalidated();
            var ribbon = new ThreadRibbon();
            // Calling onLoad with the wrapper makes the add-in send its ribbon invalidations
            // through ThreadRibbon.
            AddInHost.InvokeRibbon(AddIn.Service, null, "onLoad", ribbon);
            try
            {
                Assert.True(AddIn.WaitFor(() => Service.SpcAsync.IsConnected, 30000));

                // The ribbon hears of it (OnLoad gave the add-in the ribbon, OnStartupComplete the connection's event),
                // on Excel's thread.
                Assert.True(AddIn.WaitFor(() => AddIn.Ribbon.TakeInvalidated().Contains("FunctionWizard"), 5000));
                // Every recorded invalidation must have come on the test's own thread.
                Assert.All(ribbon.Threads, thread => Assert.Equal(Thread.CurrentThread.ManagedThreadId, thread));
            }
            finally
            {
                // The host's ribbon is handed back through onLoad, so later tests get the ribbon's
                // normal invalidations.
                AddInHost.InvokeRibbon(AddIn.Service, null, "onLoad", AddIn.Ribbon);
            }
            Assert.Equal(true, AddInHost.InvokeRibbon(AddIn.Service, "FunctionWizard", "getEnabled"));
            AddIn.SetQuote("DOLF25", "ULT", "6120.00");
            // The quote is set as 6120.00, and the cell is expected to show 6120.
            Assert.Equal("6120", AddIn.WaitForText("G1", "6120"));
        }
    }
}
