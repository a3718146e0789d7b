/*
 * Collects the uploader's name and optional e-mail for the send-request wizard. The boxes start
 * with the values stored in the user preferences, and OnNext writes them back. Next is enabled
 * only while the name box is not empty: OnSetActive sets this when the page is shown, and the
 * TextChanged handler keeps it in step while the user types. The wizard reads the entries through
 * UploaderName and UploaderEmail.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace EditVoicepack
{
	/// <summary>
	/// The uploader's name and e-mail address, remembered in the user preferences. A name is
	/// required; the e-mail address is optional.
	/// </summary>
	public class SendModReqWizardPageUserInfo : WizardPage
	{
		private System.Windows.Forms.Label labelName;
		private System.Windows.Forms.TextBox textBoxName;
		private System.Windows.Forms.Label labelEmail;
		private System.Windows.Forms.TextBox textBoxEmail;
		private System.Windows.Forms.Label labelEmailInfo;

		public SendModReqWizardPageUserInfo(SendModReqWizard wizard) : base(wizard)
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();

			textBoxName.Text = MainForm.UserPreferences.UploadName;
			textBoxEmail.Text = MainForm.UserPreferences.UploadEmail;
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.labelName = new System.Windows.Forms.Label();
			this.textBoxName = new System.Windows.Forms.TextBox();
			this.labelEmail = new System.Windows.Forms.Label();
			this.textBoxEmail = new System.Windows.Forms.TextBox();
			this.labelEmailInfo = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// labelName
			// 
			this.labelName.Location = new System.Drawing.Point(16, 27);
			this.labelName.Name = "labelName";
			this.labelName.Size = new System.Drawing.Size(96, 16);
			this.labelName.TabIndex = 0;
			this.labelName.Text = "Your &name:";
			// 
			// textBoxName
			// 
			this.textBoxName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxName.Location = new System.Drawing.Point(120, 24);
			this.textBoxName.Name = "textBoxName";
			this.textBoxName.Size = new System.Drawing.Size(368, 20);
			this.textBoxName.TabIndex = 1;
			this.textBoxName.Text = "";
			this.textBoxName.TextChanged += new System.EventHandler(this.textBoxName_TextChanged);
			// 
			// labelEmail
			// 
			this.labelEmail.Location = new System.Drawing.Point(16, 59);
			this.labelEmail.Name = "labelEmail";
			this.labelEmail.Size = new System.Drawing.Size(96, 16);
			this.labelEmail.TabIndex = 2;
			this.labelEmail.Text = "Your &e-mail:";
			// 
			// textBoxEmail
			// 
			this.textBoxEmail.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxEmail.Location = new System.Drawing.Point(120, 56);
			this.textBoxEmail.Name = "textBoxEmail";
			this.textBoxEmail.Size = new System.Drawing.Size(368, 20);
			this.textBoxEmail.TabIndex = 3;
			this.textBoxEmail.Text = "";
			// 
			// labelEmailInfo
			// 
			this.labelEmailInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.labelEmailInfo.Location = new System.Drawing.Point(120, 84);
			this.labelEmailInfo.Name = "labelEmailInfo";
			this.labelEmailInfo.Size = new System.Drawing.Size(368, 32);
			this.labelEmailInfo.TabIndex = 4;
			this.labelEmailInfo.Text = "The e-mail address is optional. If you give one, you are told by e-mail when your request has been reviewed.";
			// 
			// SendModReqWizardPageUserInfo
			// 
			this.Controls.Add(this.labelEmailInfo);
			this.Controls.Add(this.textBoxEmail);
			this.Controls.Add(this.labelEmail);
			this.Controls.Add(this.textBoxName);
			this.Controls.Add(this.labelName);
			this.Name = "SendModReqWizardPageUserInfo";
			this.Size = new System.Drawing.Size(504, 226);
			this.ResumeLayout(false);

		}
		#endregion

		public override string MainTitle
		{
			get
			{
				return "About You";
			}
		}

		public override string SubTitle
		{
			get
			{
				return "Enter your name and e-mail address, so the reviewer knows who sent the request.";
			}
		}

		public string UploaderName
		{
			get
			{
				return textBoxName.Text;
			}
		}

		public string UploaderEmail
		{
			get
			{
				return textBoxEmail.Text;
			}
		}

		public override void OnSetActive()
		{
			// If the remembered name is empty, Next starts disabled, so the page cannot be left
			// forward without typing a name.
			Wizard.NextEnabled = textBoxName.Text != "";
		}

		public override void OnNext()
		{
			// Saved on each Next, so the constructor of a later wizard run starts with these
			// values.
			MainForm.UserPreferences.UploadName = textBoxName.Text;
			MainForm.UserPreferences.UploadEmail = textBoxEmail.Text;
		}

		private void textBoxName_TextChanged(object sender, System.EventArgs e)
		{
			// Only while the page is shown; hidden pages must not touch the wizard's buttons.
			if (this.Visible)
			{
				Wizard.NextEnabled = textBoxName.Text != "";
			}
		}
	}
}
