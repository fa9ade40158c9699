/*
 * Shows the client configuration's snapshot list and its force-update flag in an editable grid,
 * and writes them back when OK is pressed. The constructor builds the controls, then fills a
 * binding list with clones of the configured snapshots, so grid edits stay local until saved. On
 * OK, the saved copy replaces the configuration's snapshots inside a transaction that is committed
 * after the configuration is saved. After a successful save, the grid is unbound and
 * SnapshotManager is cleared before Update runs. Cancel closes the dialog without writing
 * anything.
 */
namespace Broadcast.AddIn.Controls {
    using System;
	using System.Collections.Generic;
	using System.Windows.Forms;
	using Broadcast.AddIn.Business;
	using Broadcast.AddIn.Common;
	using Broadcast.AddIn.Configuration;
	using Broadcast.AddIn.Contributor;
	using Broadcast.AddIn.Entities;
	using Broadcast.AddIn.Integration;
	using Broadcast.AddIn.Properties;

	public partial class SnapshotDialog : BaseDialog {
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.FlowLayoutPanel pnlCommands;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Label sepCommands;
		private System.Windows.Forms.Panel pnlCheckboxOption;
		private SnapshotGrid grdSnapshots;
		private System.Windows.Forms.ToolTip ttmCommands;

		public bool ForceUpdate {
			get { return this.chkForceUpdate.Checked; }
			set { this.chkForceUpdate.Checked = value; }
		}

		public SnapshotDialog() {
			this.InitializeComponent();

			// The grid's own setup runs after the form's layout exists and before the grid gets
			// its data source.
			this.grdSnapshots.InitializeComponent();

			this.LoadSnapshotList();
		}

		public override string GetTopicId() {
			return Resources.SnapshotDialog;
		}

		private void LoadSnapshotList() {
			// The list is created before the null check, so SnapshotList is never null after
			// construction; with no configuration the grid stays unbound.
			this.SnapshotList = new System.ComponentModel.BindingList<Snapshot>();

			if (BcLink.ClientConfiguration == null) return;

			this.ForceUpdate = BcLink.ClientConfiguration.Snapshots.ForceUpdate;

			// Cloning keeps grid edits off the configured objects until SaveSnapshotList copies
			// them back.
			foreach (Snapshot snapshot in BcLink.ClientConfiguration.Snapshots)
				this.SnapshotList.Add(snapshot.Clone() as Snapshot);

			this.grdSnapshots.DataSource = this.SnapshotList;
		}

		private bool SaveSnapshotList() {
			bool ok = true;

			// Returning false here skips the error message, yet OK still calls Update; the dialog stays open.
			if (BcLink.ClientConfiguration == null) return false;

			try {
				// Commit is reached only if Save does not throw.
				using (TransactionList<Snapshot> transaction = new TransactionList<Snapshot>(BcLink.ClientConfiguration.Snapshots)) {
					BcLink.ClientConfiguration.Snapshots.Clear();
					BcLink.ClientConfiguration.Snapshots.AddRange(this.SnapshotList);
					BcLink.ClientConfiguration.Snapshots.ForceUpdate = this.ForceUpdate;

					BcLink.ClientConfiguration.Save();

					transaction.Commit();
				}
			} catch (Exception ex) {
				Broadcast.AddIn.Log.Error(ex, false);
				ok = false;
				string msg = string.Empty;
				// With logging on, the raw message and stack trace are shown; otherwise a resource
				// message is shown for I/O, access and InvalidOperation errors, and a generic one
				// for anything else.
				if (Broadcast.AddIn.Log.Enabled)
					msg = string.Concat(ex.Message, "SafeFormat(UnhandledError0)", ex.StackTrace);
				else if (ex is System.IO.IOException || ex is System.UnauthorizedAccessException || ex is System.Security.SecurityException)
					msg = Resources.IntradayIOError;
				else if (ex is System.InvalidOperationException)
					msg = Resources.IntradayIOError;
				else
					msg = "SafeFormat(UnhandledError0)";
				MsgBox.ShowAsync(this, msg, BcLinkEnv.AssemblyProduct, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			return ok;
		}

		private void btnOk_Click(object sender, EventArgs e) {
			bool saved = this.SaveSnapshotList();
			if (saved) {
				this.SnapshotList.Clear();
				this.SnapshotList = null;

				this.grdSnapshots.DataSource = null;

				SnapshotManager.Clear();
			}

			// Update runs whether or not the save succeeded.
			SnapshotManager.Update();

			// A failed save leaves the dialog open with the user's edits still in the grid.
			if (saved)
				base.Close();
		}

		private void btnCancel_Click(object sender, EventArgs e) {
			base.Close();
		}

		protected override void Dispose(bool disposing) {
			if(disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		[System.Diagnostics.DebuggerStepThrough()]
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.pnlCommands = new System.Windows.Forms.FlowLayoutPanel();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOk = new System.Windows.Forms.Button();
			this.sepCommands = new System.Windows.Forms.Label();
			this.pnlCheckboxOption = new System.Windows.Forms.Panel();
			this.chkForceUpdate = new System.Windows.Forms.CheckBox();
			this.grdSnapshots = new Broadcast.AddIn.Controls.SnapshotGrid();
			this.ttmCommands = new System.Windows.Forms.ToolTip(this.components);
			this.pnlCommands.SuspendLayout();
			this.pnlCheckboxOption.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.grdSnapshots)).BeginInit();
			this.SuspendLayout();
			//
			//pnlCommands
			//
			this.pnlCommands.Controls.Add(this.btnCancel);
			this.pnlCommands.Controls.Add(this.btnOk);
			this.pnlCommands.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlCommands.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
			this.pnlCommands.Location = new System.Drawing.Point(0, 231);
			this.pnlCommands.Name = "pnlCommands";
			this.pnlCommands.Size = new System.Drawing.Size(354, 35);
			this.pnlCommands.TabIndex = 0;
			//
			//btnCancel
			//
			this.btnCancel.Anchor = (AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(262, 5);
			this.btnCancel.Margin = new System.Windows.Forms.Padding(5);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(87, 25);
			this.btnCancel.TabIndex = 7;
			this.btnCancel.Text = "&Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			//
			//btnOk
			//
			this.btnOk.Anchor = (AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.btnOk.Location = new System.Drawing.Point(165, 5);
			this.btnOk.Margin = new System.Windows.Forms.Padding(5);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(87, 25);
			this.btnOk.TabIndex = 8;
			this.btnOk.Text = "&OK";
			this.btnOk.UseVisualStyleBackColor = true;
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			//
			//sepCommands
			//
			this.sepCommands.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.sepCommands.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.sepCommands.Location = new System.Drawing.Point(0, 229);
			this.sepCommands.Name = "sepCommands";
			this.sepCommands.Size = new System.Drawing.Size(354, 2);
			this.sepCommands.TabIndex = 4;
			//
			//pnlCheckboxOption
			//
			this.pnlCheckboxOption.AutoSize = true;
			this.pnlCheckboxOption.Controls.Add(this.chkForceUpdate);
			this.pnlCheckboxOption.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlCheckboxOption.Location = new System.Drawing.Point(0, 0);
			this.pnlCheckboxOption.Name = "pnlCheckboxOption";
			this.pnlCheckboxOption.Size = new System.Drawing.Size(354, 29);
			this.pnlCheckboxOption.TabIndex = 6;
			//
			//chkForceUpdate
			//
			this.chkForceUpdate.AutoSize = true;
			this.chkForceUpdate.Dock = System.Windows.Forms.DockStyle.Fill;
			this.chkForceUpdate.Location = new System.Drawing.Point(0, 0);
			this.chkForceUpdate.Margin = new System.Windows.Forms.Padding(0);
			this.chkForceUpdate.Name = "chkForceUpdate";
			this.chkForceUpdate.Padding = new System.Windows.Forms.Padding(10, 6, 6, 6);
			this.chkForceUpdate.Size = new System.Drawing.Size(354, 29);
			this.chkForceUpdate.TabIndex = 0;
			this.chkForceUpdate.Text = "F&orce update every time Excel workbook is recalculated";
			this.ttmCommands.SetToolTip(this.chkForceUpdate, "Force update every time Excel workbook is recalculated");
			this.chkForceUpdate.UseVisualStyleBackColor = true;
			//
			//grdSnapshots
			//
			this.grdSnapshots.AllowUserToResizeColumns = false;
			this.grdSnapshots.AllowUserToResizeRows = false;
			this.grdSnapshots.BackgroundColor = System.Drawing.SystemColors.Control;
			this.grdSnapshots.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.grdSnapshots.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.grdSnapshots.Dock = System.Windows.Forms.DockStyle.Fill;
			this.grdSnapshots.Location = new System.Drawing.Point(0, 29);
			this.grdSnapshots.Name = "grdSnapshots";
			this.grdSnapshots.RowHeadersVisible = false;
			this.grdSnapshots.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
			this.grdSnapshots.Size = new System.Drawing.Size(354, 200);
			this.grdSnapshots.TabIndex = 7;
			//
			//SnapshotDialog
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(6.0F, 13.0F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(354, 266);
			this.Controls.Add(this.grdSnapshots);
			this.Controls.Add(this.pnlCheckboxOption);
			this.Controls.Add(this.sepCommands);
			this.Controls.Add(this.pnlCommands);
			this.Name = "SnapshotDialog";
			this.Text = "Snapshot";
			this.pnlCommands.ResumeLayout(false);
			this.pnlCheckboxOption.ResumeLayout(false);
			this.pnlCheckboxOption.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.grdSnapshots)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
