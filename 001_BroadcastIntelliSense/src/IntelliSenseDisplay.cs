/*
 * Turns UI change notifications from a UIMonitor into tooltips. Formula edit events parse the
 * typed prefix and show help for the matching function, passing through the current argument
 * index. Function list events show help beside the selected item. Functions are looked up in the
 * provider's FunctionMap by upper-cased name. Two ToolTipForm instances, one for the formula edit
 * and one for the list, are created on first use and reused until Dispose. The argument separator
 * is read from Excel once, in the constructor, and published in static fields.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using ExcelDna.Integration;

namespace Broadcast.IntelliSense
{
    /// <summary>
    /// Provides Formula Edit IntelliSense tooltips and formula argument list boxes.
    /// </summary>
    internal sealed class IntelliSenseDisplay
    {
        #region Constants and Fields

        private const int DescriptionLeftMargin = 3;
        /// <summary>
        /// Set on each construction from Excel's workspace settings. If no separator was read it
        /// becomes a single space, since null concatenated with " " yields " ".
        /// </summary>
        public static string ArgumentSeparator;
        private ToolTipForm _toolTipList;
        private IntelliSenseProvider _provider;
        private UIMonitor _uiMonitor;
        private ToolTipForm _toolTipFormulaEdit;

        #endregion

        /// <summary>
        /// The monitor is dereferenced at once to subscribe, so it must not be null; from then on
        /// its ControlChanged events drive every tooltip change.
        /// </summary>
        public IntelliSenseDisplay(UIMonitor uiMonitor, IntelliSenseProvider provider)
        {
            _provider = provider as IntelliSenseProvider;
            _uiMonitor = uiMonitor as UIMonitor;
            _uiMonitor.ControlChanged += ControlChanged;
            InitializeOptions();
        }

        public void Dispose()
        {
            if (_toolTipFormulaEdit != null)
                _toolTipFormulaEdit.Dispose();
            if (_toolTipList != null)
                _toolTipList.Dispose();
        }

        /// <summary>
        /// Asks Excel for workspace information and takes element [0, 4] of the returned array as
        /// the list separator. FormulaParser.ListSeparator is overwritten only when a non-blank
        /// string was found, so a failed call or a non-array result keeps the parser's existing
        /// separator.
        /// </summary>
        private void InitializeOptions()
        {
            object separator = null;
            object result;

            Logger.Verbose("Initializing Options...");

            if (ExcelDna.Integration.XlCall.TryExcel(ExcelDna.Integration.XlCall.xlfGetWorkspace, out result, 37) == ExcelDna.Integration.XlCall.XlReturn.XlReturnSuccess)
            {
                object[,] values = result as object[,];
                if (values != null)
                {
                    separator = values[0, 4] as string;
                    Logger.Verbose("Using Windows Application Culture '{0}'", (string)separator);
                }
            }

            if (!string.IsNullOrWhiteSpace(separator as string))
                FormulaParser.ListSeparator = separator as string;

            ArgumentSeparator = (separator as string) + " ";
        }

        /// <summary>
        /// Dispatches on the change type. Any exception from the handlers is logged and swallowed,
        /// so it doesn't propagate back into the monitor that raised the event.
        /// </summary>
        private void ControlChanged(object sender, ControlChangedEventArgs e)
        {
            try
            {
                switch (e.ChangeType)
                {
                    case ControlChangeType.FormulaStart:
                        FormulaEditStart(e.Handle, e.Text as string, e.Bounds);
                        break;
                    case ControlChangeType.FormulaTextChanged:
                        FormulaEditTextChanged(e.Text as string, e.Bounds);
                        break;
                    case ControlChangeType.FormulaEnd:
                        FormulaEditEnd();
                        break;
                    case ControlChangeType.ListShow:
                        // ListShow both ensures the list form exists and immediately shows help
                        // for the item reported with it.
                        FunctionListShow(e.Handle);
                        FunctionListSelectionChanged(e.Text as string, e.Bounds);
                        break;
                    case ControlChangeType.ListItemChanged:
                        FunctionListSelectionChanged(e.Text as string, e.Bounds);
                        break;
                    case ControlChangeType.ListHide:
                        FunctionListHide();
                        break;
                }
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }
        }

        /// <summary>
        /// The formula tooltip is bound to the handle passed on the first FormulaStart; later
        /// starts reuse that form and ignore their handle. A non-blank prefix that is already
        /// present is processed at once.
        /// </summary>
        private void FormulaEditStart(IntPtr handle, string formulaPrefix, Rect editWindowBounds)
        {
            if (_toolTipFormulaEdit == null)
                _toolTipFormulaEdit = new ToolTipForm(ToolTipType.FormulaEdit, handle);

            if (!string.IsNullOrWhiteSpace(formulaPrefix))
                FormulaEditTextChanged(formulaPrefix, editWindowBounds);
        }

        private void FormulaEditEnd()
        {
            if (_toolTipFormulaEdit != null)
                _toolTipFormulaEdit.Hide();
        }

        private void FormulaEditTextChanged(string formulaPrefix, Rect editWindowBounds)
        {
            string functionName = string.Empty;
            int parameterIndex = -1;

            // On a parse failure the tooltip is hidden. A parse that succeeds with a blank name
            // returns without touching it, so any current tooltip stays visible.
            if (!FormulaParser.TryGetFormulaInfo(formulaPrefix, out functionName, out parameterIndex))
            {
                if (_toolTipFormulaEdit != null)
                    _toolTipFormulaEdit.Hide();
                return;
            }

            if (string.IsNullOrWhiteSpace(functionName))
                return;

            ExcelFunctionRegistration function;
            // Lookup uses the upper-cased name, so "sum" and "SUM" resolve to the same entry.
            // Names not found in the map hide the tooltip.
            if (_provider.FunctionMap.TryGetValue(functionName.ToUpper(), out function))
            {
                if (_toolTipFormulaEdit != null)
                {
                    // Placed at the edit window's left edge, 5 pixels below its top, with the
                    // parsed parameter index passed through.
                    _toolTipFormulaEdit.ShowToolTip(
                        function,
                        true,
                        (int)editWindowBounds.Left,
                        (int)editWindowBounds.Top + 5,
                        0,
                        parameterIndex);
                }
            }
            else
            {
                if (_toolTipFormulaEdit != null)
                    _toolTipFormulaEdit.Hide();
            }
        }

        private void FunctionListShow(IntPtr functionListWindow)
        {
            if (_toolTipList == null)
                _toolTipList = new ToolTipForm(ToolTipType.FunctionList, functionListWindow);
        }

        private void FunctionListHide()
        {
            if (_toolTipList != null)
                _toolTipList.Hide();
        }

        private void FunctionListSelectionChanged(string selectedText, Rect selectedBounds)
        {
            // Blank selections are ignored and leave the current list tooltip as it is.
            if (string.IsNullOrWhiteSpace(selectedText))
                return;

            ExcelFunctionRegistration function;
            if (_provider.FunctionMap.TryGetValue(selectedText.ToUpper(), out function))
            {
                // Positioned 3 pixels right of the selected item and 18 pixels above its top, with
                // -1 as the parameter index.
                _toolTipList.ShowToolTip(function, false, (int)selectedBounds.Right + 3, (int)selectedBounds.Top - 18, 0, -1);
            }
            else
            {
                if (_toolTipList != null)
                    _toolTipList.Hide();
            }
        }
    }
}
