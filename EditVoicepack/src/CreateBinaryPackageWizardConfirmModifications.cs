/*
 * Shows the identifiers of the modifications going into the package, sorted, with a count above
 * the list. The wizard passes the array in through SetIncludedModifications, and the two title
 * properties supply the page heading.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace EditVoicepack
{
	/// <summary>
	/// Second page of the CreateBinaryPackageWizard: lists the modifications that go into the
	/// package.
	/// </summary>
	public class CreateBinaryPackageWizardConfirmModifications : WizardPage
	{
		private System.Windows.Forms.Label labelModifications;
		private System.Windows.Forms.ListBox listBoxModifications;

		public CreateBinaryPackageWizardConfirmModifications(CreateBinaryPackageWizard wizard) : base(wizard)
		{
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
			this.labelModifications = new System.Windows.Forms.Label();
			this.listBoxModifications = new System.Windows.Forms.ListBox();
			this.SuspendLayout();
			// 
			// labelModifications
			// 
			this.labelModifications.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.labelModifications.Location = new System.Drawing.Point(16, 8);
			this.labelModifications.Name = "labelModifications";
			this.labelModifications.Size = new System.Drawing.Size(472, 16);
			this.labelModifications.TabIndex = 0;
			this.labelModifications.Text = "labelModifications";
			// 
			// listBoxModifications
			// 
			this.listBoxModifications.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.listBoxModifications.IntegralHeight = false;
			this.listBoxModifications.Location = new System.Drawing.Point(16, 28);
			this.listBoxModifications.Name = "listBoxModifications";
			this.listBoxModifications.Size = new System.Drawing.Size(472, 190);
			this.listBoxModifications.Sorted = true;
			this.listBoxModifications.TabIndex = 1;
			// 
			// CreateBinaryPackageWizardConfirmModifications
			// 
			this.Controls.Add(this.listBoxModifications);
			this.Controls.Add(this.labelModifications);
			this.Name = "CreateBinaryPackageWizardConfirmModifications";
			this.Size = new System.Drawing.Size(504, 226);
			this.ResumeLayout(false);

		}
		#endregion

		public override string MainTitle
		{
			get
			{
				return "Confirm Modifications";
			}
		}

		public override string SubTitle
		{
			get
			{
				return "The included modifications listed below are written into the package.";
			}
		}

		/// <summary>
		/// Clears the list first, so a repeated call does not stack entries. The ListBox sorts the
		/// identifiers because Sorted is set in InitializeComponent. The label counts the array's
		/// entries, so an empty array gives an empty list and "Modifications: 0".
		/// </summary>
		public void SetIncludedModifications(Modification[] modifications)
		{
			listBoxModifications.Items.Clear();
			foreach (Modification modification in modifications)
			{
				listBoxModifications.Items.Add(modification.Identifier);
			}
			labelModifications.Text = "Modifications: " + modifications.Length;
		}
	}
}
