/*
 * Exercises the add-in's ribbon actions against a hosted Excel. Each test sets up cells, fires a
 * ribbon callback through Click, then polls the host until the asynchronous effect shows in a
 * formula, a cell's text or the open forms. Click creates one shared window on first use and makes
 * its handle the application's Hwnd, so dialogs opened by later clicks have an owner. Dialog tests
 * find controls by name with Find and press them with PerformClick, stepping wizards in the order
 * their buttons require. Tests that change shared state (calculation mode, quotes, the active
 * book) put it back in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Broadcast.AddIn;
using Broadcast.AddIn.Controls;
using Broadcast.AddIn.Controls.Function;
using Broadcast.AddIn.Integration;
using ExcelDna.Host;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace Broadcast.Tests
{
    /// <summary>The ribbon's jobs, clicked as Excel clicks them (the callbacks the CustomUI names); dialogs driven through their controls.</summary>
    public class RibbonTests
    {
        /// <summary>
        /// Created on the first Click and kept for the rest of the run; its handle is what the
        /// application reports as Excel's window.
        /// </summary>
        private static Form _excelWindow;

        /// <summary>Clicks the control; dialogs open owned by a window standing for Excel's, as in the start.</summary>
        private static object Click(string id)
        {
            Broadcast.AddIn.Service service = AddIn.Service;
            if (_excelWindow == null)
            {
                _excelWindow = new Form { Text = "Excel" };
                AddIn.Application.Hwnd = (int)_excelWindow.Handle;
            }
            // Calls the control's onAction callback on the service, as the ribbon does on a click,
            // and returns whatever that callback returns.
            return AddInHost.InvokeRibbon(service, id, "onAction");
        }

        /// <summary>
        /// Searches the whole control tree under parent; Single throws when the name matches no
        /// control or more than one, so a renamed or duplicated control fails the test here.
        /// </summary>
        private static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }

        [Fact]
        public void RefreshRewritesTheOldServerPlaceholderToTheRtdServer()
        {
            // The formula names a server that does not resolve, so the cell shows #N/A until
            // Refresh rewrites the server argument.
            AddIn.Enter("T1", "=RTD(\"<Marc4extwServer>\";;\"BC\";\"X02112E6FX\";\"PETR4.ULT\")");
            Assert.Equal("#N/A", AddInHost.GetText("T1"));
            Click("Refresh");
            // Refresh finishes asynchronously, so the test polls for the change before checking
            // the exact text, in which only the server argument differs.
            Assert.True(AddIn.WaitFor(() => AddInHost.GetFormula("T1").Contains("BCPRTDSERVER")));
            Assert.Equal("=RTD(\"BCPRTDSERVER\";;\"BC\";\"X02112E6FX\";\"PETR4.ULT\")", AddInHost.GetFormula("T1"));
            // The name reaches BroadcastRtdServer, which took the topic.
            Assert.NotEqual("#N/A", AddInHost.GetText("T1"));
        }

        [Fact]
        public void CalculateRecalculatesTheOldServersCells()
        {
            AddIn.Enter("T2", "none");
            // T3 takes its server name from T2, so changing T2 is what lets T3 resolve.
            AddIn.Enter("T3", "=RTD(T2;;\"MarcIF.MarcSource\";\"X02112E6FX\";\"PETR4.ULT\")");
            // In manual mode, editing T2 does not recalculate T3, which leaves the ribbon's
            // Calculate as the only thing that can change it; the finally block restores automatic
            // mode for the other tests.
            AddIn.Application.Calculation = Excel.XlCalculation.xlCalculationManual;
            try
            {
                AddIn.Enter("T2", "BCPRTDSERVER");
                Assert.Equal("#N/A", AddInHost.GetText("T3"));
                Click("Calculate");
                Assert.True(AddIn.WaitFor(() => AddInHost.GetText("T3") != "#N/A"));
            }
            finally
            {
                AddIn.Application.Calculation = Excel.XlCalculation.xlCalculationAutomatic;
            }
        }

        [Fact]
        public void UpdateLinksAdvisesAgainALinkThatWasDropped()
        {
            AddIn.Enter("T4", "=BC(\"VALE3\";\"MIN\")");
            Assert.Equal("53.75", AddIn.WaitForText("T4", "53.75"));
            // Single finds the one live subscriber for this symbol and field, and throws if the
            // cell set up none or several.
            BcpSubscriber link = Broadcast.AddIn.Service.SpcAsync.Subscribers.Values.OfType<BcpSubscriber>().Single(s => s.Symbol == "VALE3" && s.Field == "MIN");
            try
            {
                link.Disconnect();
                AddIn.SetQuote("VALE3", "MIN", "53.15");
                // With the link disconnected, the new quote must not reach the cell within 1500
                // ms.
                Assert.False(AddIn.WaitFor(() => AddInHost.GetText("T4") == "53.15", 1500));
                // UpdateLinks must advise the link again, after which the pending quote arrives.
                Click("UpdateLinks");
                Assert.Equal("53.15", AddIn.WaitForText("T4", "53.15"));
            }
            finally
            {
                // Puts the quote back so other tests that read VALE3 MIN still see 53.75.
                AddIn.SetQuote("VALE3", "MIN", "53.75");
            }
        }

        [Fact]
        public void ConverterConvertsTheOldFormulasListsTheOthersAndKeepsTheBackup()
        {
            AddIn.Service.ToString();
            Book before = AddInHost.ActiveBook;
            // A new folder per run, with a GUID in its name, keeps the workbooks and the backup
            // apart from earlier runs; finally deletes it with its contents.
            string folder = Path.Combine(Path.GetTempPath(), "broadcast-converter-" + Guid.NewGuid().ToString("N"));
            string file = Path.Combine(folder, "old.xlsx");
            Directory.CreateDirectory(folder);
            try
            {
                AddIn.Application.Workbooks.Add();
                // Four cases: a literal dotted topic, a non-RTD link, and two topics taken from
                // neighbouring cells, one without a dot (B3) and one with (B4).
                AddInHost.SetCell("A1", "=RTD(\"ae.rtd\",ITEM,\"SVC.TOPIC\")");
                AddInHost.SetCell("A2", "=BC|*!PHSTCK1");
                AddInHost.SetCell("A3", "=RTD(\"AE.RTD\",ITEM,B3)");
                AddInHost.SetCell("B3", "SVCTOPIC");
                AddInHost.SetCell("A4", "=RTD(\"AE.RTD\",ITEM,B4)");
                AddInHost.SetCell("B4", "SVC.TOPIC");
                // The book is saved as new.xlsx, then a copy is opened as old.xlsx, so the
                // converter works on a file on disk that it can back up.
                AddIn.Application.ActiveWorkbook.SaveAs(Path.Combine(folder, "new.xlsx"));
                File.Copy(Path.Combine(folder, "new.xlsx"), file);
                AddIn.Application.Workbooks.Open(file);

                Click("WizardConverter");
                var wizard = Application.OpenForms.OfType<WizardConverter>().Single();
                // The first Next runs the conversion and moves to the list of cells it left
                // unconverted.
                Find<Button>(wizard, "NextButton").PerformClick();
                Assert.Equal(WizardConverterStep.UnConvertedCells, wizard.CurrentStep);
                // The dotted topic is split at its dot into two arguments; in A4 the cell
                // reference is replaced by B4's split text, each part wrapped in exclamation
                // marks.
                Assert.Equal("=rtd(\"ae.rtd\", \"\", SVC, TOPIC )", AddInHost.GetFormula("A1"));
                Assert.Equal("=rtd(\"ae.rtd\", \"\", !SVC!, !TOPIC! )", AddInHost.GetFormula("A4"));
                // A2 and A3, whose referenced topic has no dot unlike B4's, keep their formulas
                // and are listed in address order.
                Assert.Equal(new[] { "$A$2", "$A$3" }, wizard.UnConvertedCellList.Select(c => c.Address));
                // The backup sits beside the opened file with .bak appended, and its bytes match
                // the file's.
                Assert.Equal(file + ".bak", wizard.BackupFileName);
                Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(wizard.BackupFileName));

                Find<Button>(wizard, "NextButton").PerformClick();
                Assert.Equal(WizardConverterStep.Finish, wizard.CurrentStep);
                // Finish closes and disposes the wizard.
                Find<Button>(wizard, "FinishButton").PerformClick();
                Assert.True(wizard.IsDisposed);
            }
            finally
            {
                // Makes the earlier book active again, so later tests write into it rather than
                // into the converted one.
                AddInHost.ActiveBook = before;
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void BcWizardPutsTheBuiltFormulaInTheActiveCell()
        {
            AddIn.Service.ToString();
            // The wizard writes into the selected cell, so T5 is selected before the wizard opens.
            AddInHost.Select("T5");
            Click("FunctionBC");
            var form = Application.OpenForms.OfType<FunctionWizardForm>().Single();
            try
            {
                Application.DoEvents();
                var fields = Find<ListBox>(form, "listBoxLeft");
                // Choosing MIN in the list and pressing the move button makes it the formula's
                // field, which follows the symbol.
                fields.SelectedItem = fields.Items.Cast<MultiFieldListSelector.Item>().Single(i => i.Key == "MIN");
                Find<Button>(form, "buttonMoveToLeft").PerformClick();
                // The symbol is typed into its box (WM_CHAR, as the keyboard sends it).
                TextBox symbol = form.Controls.Find("autoComplete", true).Single().Controls.OfType<TextBox>().Single();
                // WndProc is protected, so reflection reaches it; sending one character message
                // per letter goes through the box's own key handling instead of setting Text.
                MethodInfo wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic);
                foreach (char c in "PETR4") wndProc.Invoke(symbol, new object[] { Message.Create(symbol.Handle, 0x0102, (IntPtr)c, IntPtr.Zero) });
                Find<Button>(form, "okButton").PerformClick();
                Assert.Equal("=BC(\"PETR4\",\"MIN\")", AddInHost.GetFormula("T5"));
                Assert.Equal("37.9", AddIn.WaitForText("T5", "37.9"));
                Assert.True(form.IsDisposed);
            }
            finally
            {
                // Disposes the form only when a failed assertion left it open, so it does not
                // linger into later tests that expect a single open form.
                if (!form.IsDisposed) form.Dispose();
            }
        }

        [Fact]
        public void TemplatesAndAboutOpen()
        {
            Click("Templates");
            Click("About");
            // Help shows the .chm only where it is installed (none here); it opens nothing else.
            Click("Help");
            // Only these two form types are kept, so other open forms cannot affect the check; the
            // expected order is the order of the clicks.
            Form[] opened = Application.OpenForms.Cast<Form>().Where(f => f is Templates || f is AboutDialog).ToArray();
            Assert.Equal(new[] { "Templates", "AboutDialog" }, opened.Select(f => f.GetType().Name));
            // Closes both forms so later tests find only the forms they open themselves.
            foreach (Form form in opened) form.Close();
        }

        [Fact]
        public void RibbonCallbacksFollowTheConnectionsAndNameControlsOfTheRibbon()
        {
            Broadcast.AddIn.Service service = AddIn.Service;
            // Collects the id attribute of every element in the ribbon XML; elements without one
            // give null entries, which the subset check ignores.
            var ids = XElement.Parse(service.GetCustomUI("Microsoft.Excel.Workbook")).Descendants().Select(e => (string)e.Attribute("id")).ToList();
            // The controls the code invalidates when a connection changes are controls of the ribbon.
            Assert.Subset(new HashSet<string>(ids), new HashSet<string> { BroadcastParameters.OnConnectionTag, BroadcastParameters.RibbonBcLinkTag,
                BroadcastParameters.WizardSnapshotTag, BroadcastParameters.HourManagerTag });
            Assert.Equal(true, AddInHost.InvokeRibbon(service, "FunctionWizard", "getEnabled"));
            Assert.Equal(false, AddInHost.InvokeRibbon(service, "SnapshotDialog", "getVisible"));

            // Empties the record of invalidated controls, so the next check sees only what this
            // click causes.
            AddIn.Ribbon.TakeInvalidated();
            Click("BcLinkConnection");
            // Connecting finishes asynchronously, so the test waits up to two seconds for the
            // control to be invalidated before reading its label and image.
            Assert.True(AddIn.WaitFor(() => AddIn.Ribbon.TakeInvalidated().Contains("BcLinkConnection"), 2000));
            Assert.Equal("Desconectar", AddInHost.InvokeRibbon(service, "BcLinkConnection", "getLabel"));
            Assert.Equal("AcceptInvitation", AddInHost.InvokeRibbon(service, "BcLinkConnection", "getImage"));
            // A second click disconnects; the label and image are read back at once, with no wait.
            Click("BcLinkConnection");
            Assert.Equal("Conectar", AddInHost.InvokeRibbon(service, "BcLinkConnection", "getLabel"));
            Assert.Equal("DeclineInvitation", AddInHost.InvokeRibbon(service, "BcLinkConnection", "getImage"));
        }
    }
}
