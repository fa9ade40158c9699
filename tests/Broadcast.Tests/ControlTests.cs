/*
 * These tests create the add-in's WinForms controls and drive them without showing their dialogs.
 * Protected handlers such as OnKeyDown are invoked through reflection, and a form timer plus a
 * DoEvents loop let a dialog opened from a worker thread be found and answered on the test thread.
 * The finish control's Open button is checked by putting an explorer.exe script first on PATH and
 * reading back the arguments it was started with.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Broadcast.AddIn.Controls;
using Xunit;

namespace Broadcast.Tests
{
    /// <summary>The add-in's controls, created and driven as their dialogs drive them.</summary>
    public class ControlTests
    {
        /// <summary>
        /// The method is looked up by name among Control's non-public instance methods, with
        /// exactly one parameter whose type is e's runtime type. KeyEventArgs therefore selects
        /// OnKeyDown(KeyEventArgs). If the argument type doesn't match, GetMethod returns null and
        /// the Invoke call throws.
        /// </summary>
        private static void Raise(Control control, string method, EventArgs e)
        {
            typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { e.GetType() }, null).Invoke(control, new object[] { e });
        }

        [Fact]
        public void SymbolBoxTakesKeysAgainAfterFocusLeavesDuringASearch()
        {
            using (var autoComplete = new AutoComplete())
            {
                TextBox box = autoComplete.Controls.OfType<TextBox>().Single();
                box.Text = "PETR";
                // Focus is lost while the box holds text, which is the situation the test name
                // describes: focus leaving during a search.
                Raise(box, "OnLostFocus", EventArgs.Empty);
                var escape = new KeyEventArgs(Keys.Escape);
                Raise(box, "OnKeyDown", escape);
                // Handled staying false means Escape was passed on rather than swallowed, so the
                // box takes keys again.
                Assert.False(escape.Handled);
            }
        }

        [Fact]
        public void TimeCellAndItsPickerKeepAnAfternoonHour()
        {
            var time = new DateTime(2024, 5, 6, 15, 30, 0);
            using (var grid = new DataGridView())
            using (var picker = new DataGridViewTimePickerEditingControl { Visible = false })
            {
                // The cell passed to the column becomes its template, so the row added next gets a
                // time picker cell.
                grid.Columns.Add(new DataGridViewColumn(new DataGridViewTimePickerCell()));
                grid.Rows.Add(time);
                // Parsing FormattedValue back must give the exact time. A 15:30 value shown on a
                // 12-hour clock without AM/PM would parse as 03:30 and fail.
                Assert.Equal(time, DateTime.Parse((string)grid.Rows[0].Cells[0].FormattedValue));
                // The picker shows its text once it has a window.
                Assert.NotEqual(IntPtr.Zero, picker.Handle);
                picker.Value = time;
                // The expected text uses a 24-hour clock, so 15:30 must not appear as 03:30.
                Assert.StartsWith("2024-05-06 15:30:00", picker.Text);
            }
        }

        [Fact]
        public void DateSelectorSetToTodayGivesToday()
        {
            using (var selector = new DateSelector())
            {
                selector.Today = true;
                Assert.Equal(DateTime.Today, selector.CalculateDate());
            }
        }

        [Fact]
        public void VirtualGridShowsEveryItemAfterAReset()
        {
            var items = new BindingList<string> { "a" };
            using (var grid = new DataGridVirtual())
            {
                grid.Columns.Add("Text", "Text");
                grid.DataSource = items;
                // With list change events off, adding b and c doesn't notify the grid.
                // ResetBindings is then its only cue, and three rows prove that the reset reread
                // the whole list.
                items.RaiseListChangedEvents = false;
                items.Add("b");
                items.Add("c");
                items.RaiseListChangedEvents = true;
                items.ResetBindings();
                Assert.Equal(3, grid.RowCount);
            }
        }

        [Fact]
        public void InputBoxAskedFromAWorkerOpensOnTheControlsThread()
        {
            using (var owner = new Control())
            using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                // Reading Handle creates the owner's window on this thread, which gives the owner
                // the thread affinity the dialog code needs.
                Assert.NotEqual(IntPtr.Zero, owner.Handle);
                bool? crossThread = null;
                // The timer ticks on this thread's message loop every 50 ms. It answers the dialog
                // only when InvokeRequired is false, that is, when the InputBox was created on
                // this thread. In every other case it just records the result.
                timer.Tick += (s, e) =>
                {
                    InputBox box = Application.OpenForms.OfType<InputBox>().FirstOrDefault();
                    if (box == null) return;
                    timer.Stop();
                    crossThread = box.InvokeRequired;
                    if (!box.InvokeRequired)
                    {
                        box.Input = "secret";
                        box.AcceptButton.PerformClick();
                    }
                };
                timer.Start();
                string input = null;
                // ShowDialogAsync is private and static, so it is found by reflection and called
                // from a worker thread with the owner, two strings and true; its string result is
                // kept in input.
                var worker = new Thread(() => input = (string)typeof(InputBox).GetMethod("ShowDialogAsync", BindingFlags.Static | BindingFlags.NonPublic)
                    .Invoke(null, new object[] { owner, "Title", "Password", true }));
                worker.IsBackground = true;
                worker.Start();
                var watch = Stopwatch.StartNew();
                // DoEvents pumps messages so that the timer fires and the dialog can run. The loop
                // ends when the worker finishes, when the box is seen on another thread, or after
                // 10 seconds.
                while (worker.IsAlive && crossThread != true && watch.ElapsedMilliseconds < 10000)
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
                // Comparing with false also fails on null, which means the dialog never opened.
                Assert.Equal(false, crossThread);
                Assert.True(worker.Join(5000));
                Assert.Equal("secret", input);
            }
        }

        [Fact]
        public void FinishOpensABackupWhosePathHasASpace()
        {
            string folder = Path.Combine(Path.GetTempPath(), "broadcast-finish-" + Guid.NewGuid().ToString("N"));
            string backup = Path.Combine(folder, "my book.xlsx.bak");
            string log = Path.Combine(folder, "arguments.txt");
            string path = Environment.GetEnvironmentVariable("PATH");
            Directory.CreateDirectory(folder);
            try
            {
                File.WriteAllText(backup, "");
                // A shell's stand-in: writes each argument it gets on a line of its own.
                string shell = Path.Combine(folder, "explorer.exe");
                // The script needs a POSIX sh, and chmod makes it executable, so the test can only
                // pass where both exist.
                File.WriteAllText(shell, "#!/bin/sh\nprintf '%s\\n' \"$@\" > '" + log + "'\n");
                using (Process chmod = Process.Start("chmod", "+x '" + shell + "'")) chmod.WaitForExit();
                // Putting the folder first on PATH makes the script the explorer.exe that is
                // found. The original PATH is restored in the finally block.
                Environment.SetEnvironmentVariable("PATH", folder + Path.PathSeparator + path);
                using (var finish = new WizardConverterFinishControl())
                {
                    finish.BackupFile.Text = backup;
                    finish.OpenButton.PerformClick();
                }
                // The log is read only once it ends with a newline, because a partly written file
                // would give a wrong line count.
                Assert.True(AddIn.WaitFor(() => File.Exists(log) && File.ReadAllText(log).EndsWith("\n"), 5000));
                // Exactly one line, equal to the whole path, shows that the space in "my book" did
                // not split the argument in two.
                Assert.Equal(new[] { backup }, File.ReadAllLines(log));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                Directory.Delete(folder, true);
            }
        }
    }
}
