// Stand-in for Excel-DNA's log window (ExcelDna.Logging.LogDisplay): it keeps the lines written to it and shows
// them in a plain WinForms window.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ExcelDna.Logging
{
    public static class LogDisplay
    {
        internal static readonly List<string> Lines = new List<string>();
        private static TextBox _text;

        /// <summary>Shows the window with the lines kept so far; later lines are added to it.</summary>
        public static void Show()
        {
            string[] lines;
            lock (Lines) lines = Lines.ToArray();
            if (_text == null || _text.IsDisposed)
            {
                var form = new Form { Text = "Log Display", Width = 700, Height = 400 };
                _text = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill, WordWrap = false };
                _text.Lines = lines;
                form.Controls.Add(_text);
            }
            _text.FindForm().Show();
        }

        public static void WriteLine(string format, params object[] args)
        {
            string line = string.Format(format, args);
            lock (Lines) Lines.Add(line);
            TextBox text = _text;
            if (text != null && !text.IsDisposed && text.IsHandleCreated)
                text.BeginInvoke((Action)(() => text.AppendText(Environment.NewLine + line)));
        }
    }
}
