using System;

namespace Broadcast.IntelliSense
{
    /// <summary>
    /// Reports the editing of a formula in the formula bar or in a cell, on the automation thread.
    /// </summary>
    internal sealed class FormulaEditWatcher : IDisposable
    {
        private readonly WindowWatcher _windowWatcher;
        private IntPtr _formulaEditWindow;

        public event EventHandler<ControlChangedEventArgs> ControlChanged;

        public FormulaEditWatcher(WindowWatcher windowWatcher, SingleThreadSynchronizationContext syncContextAuto)
        {
            _windowWatcher = windowWatcher;
            _windowWatcher.FormulaEditWindowChanged += FormulaEditWindowChanged;
            _windowWatcher.FocusChanged += FocusChanged;
        }

        public void Dispose()
        {
            _windowWatcher.FormulaEditWindowChanged -= FormulaEditWindowChanged;
            _windowWatcher.FocusChanged -= FocusChanged;
        }

        private void FormulaEditWindowChanged(object sender, WindowChangedEventArgs e)
        {
            switch (e.Type)
            {
                case ChangeType.Focus:
                    _formulaEditWindow = e.WindowHandle;
                    Raise(ControlChangeType.FormulaStart);
                    break;
                case ChangeType.ValueChange:
                    if (e.WindowHandle == _formulaEditWindow)
                        Raise(ControlChangeType.FormulaTextChanged);
                    break;
                case ChangeType.Hide:
                case ChangeType.Destroy:
                    if (e.WindowHandle == _formulaEditWindow)
                        End();
                    break;
            }
        }

        private void FocusChanged(object sender, WindowChangedEventArgs e)
        {
            if (_formulaEditWindow != IntPtr.Zero)
                End();
        }

        private void End()
        {
            Raise(ControlChangeType.FormulaEnd);
            _formulaEditWindow = IntPtr.Zero;
        }

        /// <summary>
        /// The text is the whole of the edit window's, the caret being at its end while typing.
        /// </summary>
        private void Raise(ControlChangeType changeType)
        {
            var handler = ControlChanged;
            if (handler != null)
                handler(this, new ControlChangedEventArgs(changeType, _formulaEditWindow, WindowWatcher.GetText(_formulaEditWindow), WindowWatcher.GetBounds(_formulaEditWindow)));
        }
    }
}
