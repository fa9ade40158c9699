using System;

namespace Broadcast.IntelliSense
{
    /// <summary>
    /// Reports the function list that pops up while a name is typed, on the automation thread. The
    /// list window's text and bounds are those of its selected item.
    /// </summary>
    internal sealed class PopupListWatcher : IDisposable
    {
        private readonly WindowWatcher _windowWatcher;
        private IntPtr _listWindow;

        public event EventHandler<ControlChangedEventArgs> ControlChanged;

        public PopupListWatcher(WindowWatcher windowWatcher, SingleThreadSynchronizationContext syncContextAuto)
        {
            _windowWatcher = windowWatcher;
            _windowWatcher.PopupListWindowChanged += PopupListWindowChanged;
        }

        public void Dispose()
        {
            _windowWatcher.PopupListWindowChanged -= PopupListWindowChanged;
        }

        private void PopupListWindowChanged(object sender, WindowChangedEventArgs e)
        {
            switch (e.Type)
            {
                case ChangeType.Show:
                    _listWindow = e.WindowHandle;
                    Raise(ControlChangeType.ListShow);
                    break;
                case ChangeType.Selection:
                    if (e.WindowHandle == _listWindow)
                        Raise(ControlChangeType.ListItemChanged);
                    break;
                case ChangeType.Hide:
                case ChangeType.Destroy:
                    if (e.WindowHandle == _listWindow)
                    {
                        Raise(ControlChangeType.ListHide);
                        _listWindow = IntPtr.Zero;
                    }
                    break;
            }
        }

        private void Raise(ControlChangeType changeType)
        {
            var handler = ControlChanged;
            if (handler != null)
                handler(this, new ControlChangedEventArgs(changeType, _listWindow, WindowWatcher.GetText(_listWindow), WindowWatcher.GetBounds(_listWindow)));
        }
    }
}
