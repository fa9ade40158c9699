/*
 * Shows WinForms dialogs over the Excel window through one shared instance that is built from the
 * Excel application in the static constructor. Show places each form on Excel's window and opens
 * it with that window as owner. In Once mode it first checks a dictionary keyed by the form's
 * computed hash. If a form with the same hash is already open, it activates that form instead. The
 * FormClosing handler removes a form from the dictionary when it actually closes.
 */
using System.Windows.Forms;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Excel;

namespace Broadcast.AddIn.Utilities
{
    internal sealed class WindowManager
    {
        #region TESTS
        [DllImport("user32.dll", SetLastError = true)]
        private static extern Boolean MoveWindow(IntPtr hWnd, int X, int Y, int nWidth, int nHeight, Boolean bRepaint);
        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);
        #endregion
        #region Properties

        #region Private
        private readonly Microsoft.Office.Interop.Excel.Application application;
        private readonly Dictionary<string, Form> openedForms;
        #endregion

        #region Public
        public static WindowManager Instance { get; private set; }
        #endregion

        #endregion

        #region Methods
        #region Constructors and Destructors
        static WindowManager()
        {
            Instance = new WindowManager(XLApp.Application);
        }

        private WindowManager(Microsoft.Office.Interop.Excel.Application application)
        {
            this.application = application;
            this.openedForms = new Dictionary<string, Form>();
        }

        #endregion

        #region Public
        /// <summary>
        /// The call does nothing when the form or the Excel application is null.
        /// </summary>
        public void Show(Form form, Mode mode = Mode.Normal)
        {
            if (form == null || this.application == null)
                return;

            if (mode == Mode.Once)
            {
                // A match by hash brings the form that is already registered to the front. The
                // form that was passed in is not shown.
                if (this.IsOpened(form))
                {
                    form = this.GetOpened(form);
                    form.Activate();
                    return;
                }
                AddToOpened(form);
                // The handler is hooked only in Once mode, because only those forms are kept in
                // the dictionary.
                form.FormClosing += OnFormClosing;
            }

            form = this.PrepareForm(form);
            form.Show(new WindowWrapper(this.application.Hwnd));

            form.Activate();
        }

        public void ShowOnce(Form form)
        {
            this.Show(form, Mode.Once);
        }
        #endregion

        #region Private

        #region EventsHandlers
        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            // A cancelled closing leaves the form open, so it stays listed and hooked.
            if (e.Cancel)
                return;
            // The form is unregistered and unhooked, so a later ShowOnce with an equal form opens
            // a new window.
            Form form = sender as Form;
            this.RemoveFromOpened(form);
            form.FormClosing -= OnFormClosing;
        }
        #endregion

        private void RemoveFromOpened(Form form)
        {
            this.openedForms.Remove(form.ComputeHash());
        }

        private void AddToOpened(Form form)
        {
            this.openedForms[form.ComputeHash()] = form;
        }

        private Form GetOpened(Form form)
        {
            return this.openedForms[form.ComputeHash()] as Form;
        }

        private bool IsOpened(Form form)
        {
            return this.openedForms.ContainsKey(form.ComputeHash());
        }

        /// <summary>
        /// SetParent makes the form a child of Excel's window, so MoveWindow places it in that
        /// window's coordinates. For example, Excel at 1200 by 800 and a form at 400 by 300 gives x
        /// = 600 - 100 = 500 and y = 400 - 100 + 40 = 340.
        /// </summary>
        private Form PrepareForm(Form form)
        {
            //Let's locate dialogs exactly where Excel is, cause currently by default
            //they are locate in the middle of their primary monitors, even though they were working
            //some where else.
            form.StartPosition = FormStartPosition.Manual; //by default winforms are positioned in the middle of the main monitor (not of excel)

            var excelWindowTop = this.application.Top;
            var excelWindowLeft = this.application.Left;

            SetParent(form.Handle, new IntPtr(this.application.Hwnd));

            int x = (int)((this.application.Width / 2) - (form.Width / 4));
            MoveWindow(form.Handle, x, (int)(this.application.Height / 2 - form.Height / 3) + 40, form.Width, form.Height, true);
            return form;
        }
        #endregion

        #endregion
        /// <summary>
        /// Normal shows the form on every call. Once allows only one open form per computed hash.
        /// </summary>
        public enum Mode
        {
            Normal,
            Once
        }
    }
}
