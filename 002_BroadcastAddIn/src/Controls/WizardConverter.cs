/*
 * Runs a step-by-step Windows Forms wizard that backs up the current Excel workbook file and then
 * converts it with BroadcastConverter. Every step change goes through SetStep, which rebuilds
 * BodyPanel around one of five reusable child controls. The Backup and Progress steps do work
 * rather than only display: each chains straight into the next step by calling SetStep from inside
 * the step handler. A single Next click from Start can therefore run backup, conversion and result
 * display in one nested call sequence. The chosen conversion type, backup path, unconverted-cell
 * list and VBA flag are kept on the form and read by the later steps.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using Broadcast.AddIn.Converter;
using Broadcast.AddIn.Properties;
using ExcelDna.Integration;

namespace Broadcast.AddIn.Controls
{
    public partial class WizardConverter : WizardBase
    {
        /// <summary>
        /// Holds designer-created components; Dispose releases them.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private string _backupFileName;
        private bool _vbaMacro;
        private ConversionType _conversionType;

        /// <summary>
        /// Created once in the constructor and reused; each visit to a step clears BodyPanel and
        /// re-adds the matching control, so its contents carry over between visits.
        /// </summary>
        private WizardConverterStartControl _wizardConverterStartControl;
        private WizardConverterProgressControl _wizardConverterProgressControl;
        private WizardUnConvertedCellsControl _wizardUnConvertedCellsControl;
        private WizardConverterFinishControl _wizardConverterFinishControl;
        private WizardConverterErrorControl _wizardConverterErrorControl;

        public WizardConverterStep CurrentStep { get; private set; }

        public string BackupFileName
        {
            get { return _backupFileName; }
            private set { _backupFileName = value; }
        }

        /// <summary>
        /// RunProcess replaces this instance with the converter's list, so any reference taken
        /// before a run goes stale afterwards.
        /// </summary>
        public BindingList<UnConvertedCell> UnConvertedCellList { get; private set; }

        public bool VbaMacro
        {
            get { return _vbaMacro; }
            private set { _vbaMacro = value; }
        }

        public ConversionType ConversionType
        {
            get { return _conversionType; }
            private set { _conversionType = value; }
        }

        /// <summary>
        /// The list is created before the first SetStep so later Count checks never meet null, and
        /// the child controls must exist before SetStep(Start) adds one of them.
        /// </summary>
        public WizardConverter()
        {
            UnConvertedCellList = new BindingList<UnConvertedCell>();

            InitializeComponent();

            _wizardConverterStartControl = new WizardConverterStartControl();
            _wizardConverterProgressControl = new WizardConverterProgressControl();
            _wizardUnConvertedCellsControl = new WizardUnConvertedCellsControl();
            _wizardConverterFinishControl = new WizardConverterFinishControl();
            _wizardConverterErrorControl = new WizardConverterErrorControl();

            SetStep(WizardConverterStep.Start, Resources.WizardConverterStep_Start_Message);
        }

        /// <summary>
        /// Only the Start step is checked: leaving it with ConversionType.None shows a warning and
        /// flags cancellation on e.
        /// </summary>
        public override void NextButtonClickValidating(System.ComponentModel.CancelEventArgs e)
        {
            if (CurrentStep == WizardConverterStep.Start && _wizardConverterStartControl.ConversionType == ConversionType.None)
            {
                MessageBox.Show(Resources.WizardConverter_ConversionTypeMessage, BcLinkEnv.AssemblyProduct, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Moves to the next enum value and caps it at Finish, so Next pressed on Finish shows
        /// Finish again.
        /// </summary>
        public override void NextButtonClick()
        {
            var newStep = (int)CurrentStep;
            newStep++;

            if (newStep > (int)WizardConverterStep.Finish)
                newStep = (int)WizardConverterStep.Finish;

            SetStep((WizardConverterStep)newStep, Resources.WizardConverter_NextButtonClick_Step_Message);
        }

        /// <summary>
        /// Moves back one enum value, stopping at 0; the message is only used if the resulting step
        /// is Error.
        /// </summary>
        public override void PreviousButtonClick()
        {
            var newStep = (int)CurrentStep;
            newStep--;

            if (newStep < 0)
                newStep = 0;

            SetStep((WizardConverterStep)newStep, Resources.WizardConverter_NextButtonClick_Step_Message);
        }

        /// <summary>
        /// Runs synchronously on the calling thread; when reached through SetStep on the UI thread
        /// the form stays busy until conversion ends.
        /// </summary>
        private void RunProcess()
        {
            // Clears leftovers from an earlier run before the converter replaces the list.
            UnConvertedCellList.Clear();

            // The using block resumes Excel notifications when it ends, even if Convert or
            // ProcessCompleted throws.
            using (XLApp.SuspendNotification())
            {
                var converter = new BroadcastConverter(this);
                Exception resultException = null;

                converter.ReportProgress = (percentage, message) => _wizardConverterProgressControl.ReportProgress(percentage, message);
                converter.ConversionType = ConversionType;

                // Success comes back as the bool; a failure may also hand back an exception
                // through the ref parameter, or leave it null.
                var resultData = converter.Convert(XLApp.GetCurrentWorkbook(), ref resultException);

                UnConvertedCellList = converter.UnConvertedList;
                VbaMacro = converter.VbaMacro;

                ProcessCompleted(resultData, resultException);
            }
        }

        /// <summary>
        /// Picks the final step: success with unconverted cells goes to UnConvertedCells, plain
        /// success to Finish, failure without an exception counts as a cancel, a FriendlyException
        /// shows only its own message, and any other exception is prefixed with a generic text;
        /// both exception paths are logged.
        /// </summary>
        private void ProcessCompleted(bool result, Exception exception)
        {
            if (result && UnConvertedCellList.Count > 0)
                SetStep(WizardConverterStep.UnConvertedCells, Resources.WizardConverter_UnConvertedCell_Message);
            else if (result)
                SetStep(WizardConverterStep.Finish, Resources.WizardConverter_Finish_Message);
            else if (exception == null)
                SetStep(WizardConverterStep.Error, Resources.WizardConverter_Error_Cancel_Message);
            else if (exception is FriendlyException)
            {
                SetStep(WizardConverterStep.Error, exception.Message);
                Log.Error(exception, silently: false);
            }
            else
            {
                SetStep(WizardConverterStep.Error, Resources.WizardConverter_Error_Unexpected_Message + Environment.NewLine + exception.Message);
                Log.Error(exception, silently: false);
            }
        }

        /// <summary>
        /// Off the UI thread the step is queued with BeginInvoke and this returns before it is
        /// shown; on the UI thread it runs inline, so a call made from inside a step handler
        /// completes before the outer handler reaches ResumeLayout.
        /// </summary>
        private void SetStep(WizardConverterStep step, string message = "")
        {
            if (InvokeRequired)
                BeginInvoke(new SetStepDelegate(SetStepInternal), (object)step, (object)message);
            else
                SetStepInternal(step, message);
        }

        private void SetStepInternal(WizardConverterStep step, string message = "")
        {
            try
            {
                // CurrentStep is set before the handler runs, so a nested SetStep inside the
                // handler leaves CurrentStep at the last step reached.
                CurrentStep = step;
                SuspendLayout();
                BodyPanel.Controls.Clear();

                switch (CurrentStep)
                {
                    case WizardConverterStep.Start:
                        ShowStartWizard();
                        break;
                    case WizardConverterStep.Backup:
                        ProcessBackup();
                        break;
                    case WizardConverterStep.Progress:
                        ShowProgressWizard();
                        break;
                    case WizardConverterStep.UnConvertedCells:
                        ShowUnConvertedCellsWizard();
                        break;
                    case WizardConverterStep.Finish:
                        ShowFinishWizard();
                        break;
                    case WizardConverterStep.Error:
                        ShowErrorWizard(message);
                        break;
                    default: break;
                }

                ResumeLayout(true);
            }
            catch (Exception exception)
            {
                // Errors are logged and not rethrown; BodyPanel may stay empty if a handler fails
                // after the clear.
                Log.Error(exception, silently: false);
            }
        }

        private void ShowStartWizard()
        {
            BodyPanel.Controls.Add(_wizardConverterStartControl);

            _wizardConverterStartControl.Dock = DockStyle.Fill;
            
            HeaderTitle.Text = Resources.WizardConverter_HeaderTitle_Start;
            HeaderText.Text = Resources.WizardConverter_HeaderText_Start;

            FinishButton.Visible = false;
            PreviousButton.Visible = false;
            NextButton.Visible = true;
            CanCancelButton.Visible = true;
        }

        private void ProcessBackup()
        {
            // The conversion type is captured only here, when leaving Start; Previous back to
            // Start and a new choice take effect only on the next pass through Backup.
            ConversionType = _wizardConverterStartControl.ConversionType;

            var sourceFile = XLApp.GetCurrentFileName() as string;

            // The workbook must already exist on disk; an unsaved workbook goes to Error with a
            // hint instead of being backed up.
            if (string.IsNullOrWhiteSpace(sourceFile) || !File.Exists(sourceFile))
            {
                SetStep(WizardConverterStep.Error, Resources.WizardConverter_Error_NotSaved_Message + Environment.NewLine + Resources.WizardConverter_Error_NotSaved_Hint);
                return;
            }

            // The backup sits next to the source, e.g. "C:\Data\Book.xlsx" plus the resource
            // extension appended after the full name, original extension included.
            var backupFile = sourceFile + Resources.BackupFileNameExtension;

            // On copy failure TryCopy has already switched to the Error step, so this only
            // returns.
            if (TryCopy(sourceFile, backupFile, overwrite: true))
                BackupFileName = backupFile;
            else
                return;

            SetStep(WizardConverterStep.Progress, Resources.WizardConverter_HeaderText_Progress);
        }

        private void ShowProgressWizard()
        {
            BodyPanel.Controls.Add(_wizardConverterProgressControl);

            _wizardConverterProgressControl.Dock = DockStyle.Fill;

            HeaderTitle.Text = Resources.WizardConverter_HeaderTitle_Progress;
            HeaderText.Text = Resources.WizardConverter_HeaderText_Progress;

            // All buttons are hidden before RunProcess because the conversion runs inside this
            // call and ends by switching to another step.
            FinishButton.Visible = false;
            NextButton.Visible = false;
            PreviousButton.Visible = false;
            CanCancelButton.Visible = false;

            RunProcess();
        }

        private void ShowUnConvertedCellsWizard()
        {
            // Guards against reaching this step with no unconverted cells, for example through
            // Previous, by jumping to Finish.
            if (UnConvertedCellList != null && UnConvertedCellList.Count > 0)
            {
                BodyPanel.Controls.Add(_wizardUnConvertedCellsControl);

                _wizardUnConvertedCellsControl.Dock = DockStyle.Fill;

                HeaderTitle.Text = Resources.WizardConverter_HeaderTitle_UnConvertedCell;
                // The format receives the cell count as {0} and a line break as {1}.
                HeaderText.Text = string.Format(Resources.WizardConverter_HeaderText_UnConvertedCell, UnConvertedCellList.Count, Environment.NewLine);

                FinishButton.Visible = false;
                PreviousButton.Visible = false;
                NextButton.Visible = true;
                CanCancelButton.Visible = false;

                _wizardUnConvertedCellsControl.LoadList(UnConvertedCellList);
            }
            else
                SetStep(WizardConverterStep.Finish, Resources.WizardConverter_Finish_Message);
        }

        private void ShowFinishWizard()
        {
            BodyPanel.Controls.Add(_wizardConverterFinishControl);

            _wizardConverterFinishControl.Dock = DockStyle.Fill;

            HeaderTitle.Text = Resources.WizardConverter_HeaderTitle_Finish;
            HeaderText.Text = Resources.WizardConverter_HeaderText_Finish;

            // Shows the backup path recorded by ProcessBackup.
            _wizardConverterFinishControl.BackupFile.Text = BackupFileName;
            _wizardConverterFinishControl.OpenButton.Size = new System.Drawing.Size(25, 25);

            // The path panel is hidden when no backup was made.
            _wizardConverterFinishControl.PathPanel.Visible = !string.IsNullOrWhiteSpace(BackupFileName);
            // Warns about macros only when the workbook had VBA and the chosen type lacks the
            // Macros flag; with VbaMacro true and ConversionType Formulas only, for instance, the
            // panel shows.
            _wizardConverterFinishControl.VbaPanel.Visible = VbaMacro && !ConversionType.HasFlag(ConversionType.Macros);

            FinishButton.Visible = true;
            PreviousButton.Visible = false;
            NextButton.Visible = false;
            CanCancelButton.Visible = false;
        }

        private void ShowErrorWizard(string errorMessage)
        {
            BodyPanel.Controls.Add(_wizardConverterErrorControl);

            _wizardConverterErrorControl.Dock = DockStyle.Fill;

            HeaderTitle.Text = Resources.WizardConverter_HeaderTitle_Error;
            HeaderText.Text = Resources.WizardConverter_HeaderText_Error;

            _wizardConverterErrorControl.ErrorMessage.Text = errorMessage;

            // Finish is the only button left, so Error cannot be retried from here.
            FinishButton.Visible = true;
            PreviousButton.Visible = false;
            NextButton.Visible = false;
            CanCancelButton.Visible = false;
        }

        /// <summary>
        /// Overwrites any earlier backup; any exception from File.Copy is logged and turned into
        /// the Error step here, so callers only check the returned bool.
        /// </summary>
        private bool TryCopy(string sourceFileName, string destFileName, bool overwrite)
        {
            var result = false;

            try
            {
                File.Copy(sourceFileName, destFileName, overwrite);
                result = true;
            }
            catch (Exception exception)
            {
                Log.Error(exception, silently: false);
            }

            if (!result)
                SetStep(WizardConverterStep.Error, Resources.WizardConverter_Error_Backup_Message);

            return result;
        }

        #region Windows Forms Designer

        /// <summary>
        /// Disposes designer components when disposing is true, then lets the base form release its
        /// own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(WizardConverter));
            this.CommandButtons.SuspendLayout();
            this.WizardHeader.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.HeaderLogo)).BeginInit();
            this.SuspendLayout();
            //
            // HeaderLogo
            //
            this.HeaderLogo.Image = (System.Drawing.Image)resources.GetObject("HeaderLogo.Image");
            //
            // WizardConvert
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(489, 342);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "WizardConvert";
            this.Text = "Wizard Converter";
            this.CommandButtons.ResumeLayout(false);
            this.WizardHeader.ResumeLayout(false);
            this.WizardHeader.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.HeaderLogo)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
