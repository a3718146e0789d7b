/*
 * Each time the page becomes active, it refreshes the summary from the wizard and clears any
 * earlier save notice. The save button asks the wizard for the finished package and writes it to
 * the chosen file. An I/O failure is reported in a message box instead of ending the wizard.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace EditVoicepack
{
	/// <summary>
	/// Last page of the CreateBinaryPackageWizard: shows the wizard's summary and saves the
	/// package to a file the user picks.
	/// </summary>
	public class CreateBinaryPackageWizardSave : WizardPage
	{
		/// <summary>
		/// The wizard is kept as the concrete wizard type because OnSetActive and the save handler
		/// call its GetSummaryText and GetBinaryPackage methods.
		/// </summary>
		private CreateBinaryPackageWizard wizard;
		private System.Windows.Forms.TextBox textBoxSummary;
		private System.Windows.Forms.Button buttonSave;
		private System.Windows.Forms.Label labelSaved;

		public CreateBinaryPackageWizardSave(CreateBinaryPackageWizard wizard) : base(wizard)
		{
			this.wizard = wizard;
			// This call is required by the Windows Form Designer.
			InitializeComponent();
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.textBoxSummary = new System.Windows.Forms.TextBox();
			this.buttonSave = new System.Windows.Forms.Button();
			this.labelSaved = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// textBoxSummary
			// 
			this.textBoxSummary.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxSummary.Location = new System.Drawing.Point(16, 8);
			this.textBoxSummary.Multiline = true;
			this.textBoxSummary.Name = "textBoxSummary";
			this.textBoxSummary.ReadOnly = true;
			this.textBoxSummary.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.textBoxSummary.Size = new System.Drawing.Size(472, 176);
			this.textBoxSummary.TabIndex = 0;
			this.textBoxSummary.Text = "";
			// 
			// buttonSave
			// 
			this.buttonSave.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.buttonSave.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonSave.Location = new System.Drawing.Point(16, 192);
			this.buttonSave.Name = "buttonSave";
			this.buttonSave.Size = new System.Drawing.Size(96, 23);
			this.buttonSave.TabIndex = 1;
			this.buttonSave.Text = "&Save...";
			this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
			// 
			// labelSaved
			// 
			this.labelSaved.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.labelSaved.Location = new System.Drawing.Point(120, 196);
			this.labelSaved.Name = "labelSaved";
			this.labelSaved.Size = new System.Drawing.Size(368, 16);
			this.labelSaved.TabIndex = 2;
			// 
			// CreateBinaryPackageWizardSave
			// 
			this.Controls.Add(this.labelSaved);
			this.Controls.Add(this.buttonSave);
			this.Controls.Add(this.textBoxSummary);
			this.Name = "CreateBinaryPackageWizardSave";
			this.Size = new System.Drawing.Size(504, 226);
			this.ResumeLayout(false);

		}
		#endregion

		public override string MainTitle
		{
			get
			{
				return "Save Package";
			}
		}

		public override string SubTitle
		{
			get
			{
				return "Check the summary, then save the installation package to a file.";
			}
		}

		public override void OnSetActive()
		{
			textBoxSummary.Text = wizard.GetSummaryText();
			// Clears the notice from an earlier save, since the summary may have changed since
			// then.
			labelSaved.Text = "";
		}

		private void buttonSave_Click(object sender, System.EventArgs e)
		{
			SaveFileDialog dlg = new SaveFileDialog();
			dlg.Filter = "All Files (*.*)|*.*";
			if (dlg.ShowDialog(this) == DialogResult.OK)
			{
				try
				{
					// Only IOException is caught. The notice is set only after Save returns, so it
					// never names a file whose save threw.
					wizard.GetBinaryPackage().Save(dlg.FileName);
					labelSaved.Text = "Saved to " + dlg.FileName;
				}
				catch (IOException ex)
				{
					MessageBox.Show(this, ex.Message, "EditVoicepack - Error", 
						MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}
	}
}
