using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace EditVoicepack
{
	/// <summary>
	/// Shows a summary of the request before it is sent. Next sends it.
	/// </summary>
	public class SendModReqWizardPageConfirm : WizardPage
	{
		private SendModReqWizard wizard;
		private System.Windows.Forms.TextBox textBoxSummary;

		public SendModReqWizardPageConfirm(SendModReqWizard wizard) : base(wizard)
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
			this.textBoxSummary.Size = new System.Drawing.Size(472, 210);
			this.textBoxSummary.TabIndex = 0;
			this.textBoxSummary.Text = "";
			// 
			// SendModReqWizardPageConfirm
			// 
			this.Controls.Add(this.textBoxSummary);
			this.Name = "SendModReqWizardPageConfirm";
			this.Size = new System.Drawing.Size(504, 226);
			this.ResumeLayout(false);

		}
		#endregion

		public override string MainTitle
		{
			get
			{
				return "Confirm";
			}
		}

		public override string SubTitle
		{
			get
			{
				return "This request will be sent to the server when you press Next.";
			}
		}

		/// <summary>
		/// The group references were set by the set groups page, which always precedes this page
		/// when the group assignment is included, so each of them knows its group.
		/// </summary>
		public override void OnSetActive()
		{
			Modification modification = wizard.Modification;
			string summary = "";
			summary += "Request type: " + wizard.RequestType;
			summary += "\r\nIdentifier: " + modification.Identifier;
			if (wizard.IncludeGroupAssignment)
			{
				string groups = "";
				foreach (GroupReference reference in modification.GroupReferences)
				{
					if (groups != "")
						groups += ", ";
					groups += reference.Group.Name;
				}
				if (groups == "")
					groups = "(none)";
				summary += "\r\nGroups: " + groups;
			}
			summary += "\r\nName: " + wizard.UploaderName;
			summary += "\r\nE-mail: " + wizard.UploaderEmail;
			summary += "\r\n\r\nComment:\r\n" + wizard.Comment;
			textBoxSummary.Text = summary;
		}
	}
}
