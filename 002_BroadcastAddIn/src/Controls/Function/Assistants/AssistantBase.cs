#region Using Directives

using System;
using System.ComponentModel;
using System.Windows.Forms;

#endregion Using Directives

namespace Broadcast.AddIn.Controls.Function.Assistants
{
    /// <summary>
    /// Base of the assistant
    /// </summary>
    public class AssistantBase : UserControl
    {
        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components;
        internal System.Windows.Forms.RadioButton sortDescRadioButton;
        internal System.Windows.Forms.CheckBox sortCheckBox;
        internal System.Windows.Forms.Label symbolLabel;
        internal System.Windows.Forms.CheckBox filterByField1CheckBox;
        internal System.Windows.Forms.Label label1;
        internal System.Windows.Forms.Label label3;
        internal System.Windows.Forms.GroupBox groupBox1;
        internal System.Windows.Forms.NumericUpDown numberLinesUpDown;
        internal System.Windows.Forms.ComboBox sortFieldComboBox;
        internal System.Windows.Forms.CheckBox nominalValuesCheckBox;
        internal System.Windows.Forms.CheckBox titleCheckBox;
        internal System.Windows.Forms.Label label4;
        internal DateSelector endDateSelector;
        internal System.Windows.Forms.RadioButton descSortOrderRadio;
        internal System.Windows.Forms.CheckBox numberLinesCheckBox;
        internal System.Windows.Forms.ErrorProvider errorProvider;
        internal System.Windows.Forms.Label intradayPeriodLabel;
        internal MultiFieldListSelector multiFieldListSelector;

        #endregion Windows Form Designer generated code

        #region Attributes
        /// <summary>
        /// Referência para a tela que contém a base
        /// </summary>
        private IFunctionParent parent;
        #endregion Attributes

        #region Contructor

        /// <summary>
        /// Constructor
        /// </summary>
        public AssistantBase()
        {
            // Creates the components container that Dispose later releases; the designer fields
            // above are not assigned here.
            InitializeComponent();
        }

        #endregion Contructor

        #region Public Methods

        /// <summary>
        /// Sets the parent form and prepares the assistant
        /// </summary>
        public void SetParent(IFunctionParent functionWizardForm)
        {
            // The reference is stored even when null, so passing null detaches the step and
            // HasParent then returns false.
            this.parent = functionWizardForm;
            // OnPrepared runs only once a parent exists, and again on every later non-null
            // SetParent call, so overrides should tolerate repeated calls.
            if (this.parent != null)
                OnPrepared();
        }

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// Check if instance of parent isn't null
        /// </summary>
        /// <returns>Result check</returns>
        protected bool HasParent()
        {
            // Subclasses call this before using GetParent, since a step can exist without a parent
            // until SetParent is called.
            return !(GetParent() == null);
        }
        /// <summary>
        /// Returns the instance of class that represetarion the function wizard form
        /// </summary>
        protected IFunctionParent GetParent()
        {
            return this.parent;
        }

        /// <summary>
        /// Handler to Prepared event
        /// </summary>
        protected virtual void OnPrepared()
        {
        }

        #endregion Protected Methods

        #region Internal Methods

        /// <summary>
        /// Recupera o título do assistente
        /// </summary>
        /// <returns>O título do assistente</returns>
        internal virtual string GetTitle()
        {
            // An empty string means the step supplies no title of its own; derived steps override
            // to give one.
            return String.Empty;
        }

        /// <summary>
        /// Recupera o tópico de ajuda do assistente
        /// </summary>
        /// <returns>O tópico de ajuda do assistente</returns>
        internal virtual string GetHelpTopicId()
        {
            // An empty string means no help topic; derived steps override to link their own.
            return String.Empty;
        }

        #endregion Internal Methods

        #region Protected Methods

        /// <summary>
        /// Clean resources generated
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose( bool disposing )
        {
            // Managed components are released only on an explicit Dispose, not from the finalizer
            // path.
            if( disposing )
            {
                if (components != null)
                    components.Dispose();
            }
            // Base disposal always runs so the control's handle and child controls are released
            // either way.
            base.Dispose( disposing );
        }

        #endregion Protected Methods

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }
        #endregion Windows Form Designer generated code
    }
}
