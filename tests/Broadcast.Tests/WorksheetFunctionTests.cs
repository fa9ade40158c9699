/*
 * Checks the BC worksheet function and RTD handling in a hosted Excel: cells are entered, quotes
 * changed through AddIn.SetQuote, and results polled with WaitForText because updates arrive
 * asynchronously. Error cases compare a cell against the BroadcastError field named in the data
 * row, read by reflection. The throttle test sets which window counts as foreground through an
 * imported user32 call and watches the RTD throttle interval follow it.
 */
using System;
using System.Runtime.InteropServices;
using Broadcast.AddIn;
using ExcelDna.Host;
using Xunit;

namespace Broadcast.Tests
{
    public class WorksheetFunctionTests
    {
        // The user32 stand-in's feeding call: which window is in front.
        [DllImport("user32.dll")] static extern void user32stub_set_foreground(IntPtr hwnd);

        [Fact]
        public void BcShowsTheQuoteAndFollowsIt()
        {
            AddIn.Enter("A1", "=BC(\"PETR4\";\"ULT\")");
            // The first value comes from the quote source; after SetQuote, the cell follows the
            // new quote without the formula being entered again.
            Assert.Equal("38.45", AddIn.WaitForText("A1", "38.45"));
            AddIn.SetQuote("PETR4", "ULT", "39.25");
            Assert.Equal("39.25", AddIn.WaitForText("A1", "39.25"));
        }

        [Fact]
        public void BcWithSeveralFieldsShowsThemInARowAndFollowsThem()
        {
            // Several fields spill along the row: MIN lands in B1 and MAX in C1.
            AddIn.Enter("B1", "=BC(\"VALE3\";\"MIN\";\"MAX\")");
            Assert.Equal("53.75", AddIn.WaitForText("B1", "53.75"));
            Assert.Equal("54.9", AddIn.WaitForText("C1", "54.9"));
            AddIn.SetQuote("VALE3", "MAX", "55.10");
            // The cell's text drops the trailing zero of 55.10.
            Assert.Equal("55.1", AddIn.WaitForText("C1", "55.1"));
        }

        [Theory]
        [InlineData("=BC(\"XXXX\";\"ULT\")", "Permission")]        // unknown symbol: no service level
        [InlineData("=BC(\"ITUB4\";\"ULT\";\"MIN\")", "Connection")] // not authorised: the server refuses the advise
        [InlineData("=BC(\" \";\"ULT\")", "Syntax")]
        public void BcGivesTheErrorValueOfASymbolItCannotShow(string formula, string error)
        {
            // Reads the public static BroadcastError field named by the data row, so each case
            // names its error by field rather than by its text.
            string expected = (string)typeof(BroadcastError).GetField(error).GetValue(null);
            AddIn.Enter("E1", formula);
            AddIn.WaitForText("E1", expected);
            // Waits half a second on a condition that never holds, then checks that no later
            // update replaced the error.
            AddIn.WaitFor(() => false, 500); // nothing that comes after replaces the error
            Assert.Equal(expected, AddInHost.GetText("E1"));
        }

        [Fact]
        public void RefreshRewritesEveryOldServerFormulaOfARow()
        {
            AddIn.Service.ToString();
            var book = AddInHost.ActiveBook;
            AddInHost.NewBook();
            try
            {
                // More matching cells than the used range has rows.
                AddIn.Enter("A1:D1", "=RTD(\"<Marc4extwServer>\";;\"BC\";\"X02112E6FX\";\"PETR4.ULT\")");
                AddInHost.InvokeRibbon(AddIn.Service, "Refresh", "onAction");
                // D1 is the last of the four cells, so its rewrite shows that Refresh reached the
                // whole row.
                Assert.True(AddIn.WaitFor(() => AddInHost.GetFormula("D1").Contains("BCPRTDSERVER")));
            }
            finally
            {
                // Makes the earlier book active again for the tests that follow.
                AddInHost.ActiveBook = book;
            }
        }

        [Fact]
        public void TheRtdThrottleDropsWhileExcelIsNotInFrontAndComesBackWithIt()
        {
            AddIn.Service.ToString();
            var excel = new IntPtr(0x7e1); // a window of this process
            try
            {
                user32stub_set_foreground(excel);
                // Waits a little over two seconds with the window in front, so the watcher sees
                // that state before the interval is set.
                AddIn.WaitFor(() => false, 2100); // a tick of the watcher with Excel in front
                AddInHost.ThrottleInterval = 300;
                user32stub_set_foreground(IntPtr.Zero);
                // With no window in front, the interval must fall to 1 within five seconds;
                // bringing the window back must restore the 300 set earlier.
                Assert.True(AddIn.WaitFor(() => AddInHost.ThrottleInterval == 1, 5000));
                user32stub_set_foreground(excel);
                Assert.True(AddIn.WaitFor(() => AddInHost.ThrottleInterval == 300, 5000));
            }
            finally
            {
                // Resets the interval to 0 for the other tests.
                AddInHost.ThrottleInterval = 0;
            }
        }
    }
}
