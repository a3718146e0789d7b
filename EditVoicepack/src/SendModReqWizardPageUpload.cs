using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace EditVoicepack
{
	/// <summary>
	/// Sends the request to the server as soon as the page is shown, and shows the server's
	/// answer. The buttons stay disabled while the upload runs. After an answer only Finish
	/// remains; after an error Back leads to the confirm page, from where it can be sent again.
	/// </summary>
	public class SendModReqWizardPageUpload : WizardPage
	{
		private delegate void AsyncCallbackDelegate(IAsyncResult ar);

		private SendModReqWizard wizard;
		private System.Windows.Forms.Label labelStatus;

		public SendModReqWizardPageUpload(SendModReqWizard wizard) : base(wizard)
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
			this.labelStatus = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// labelStatus
			// 
			this.labelStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.labelStatus.Location = new System.Drawing.Point(16, 16);
			this.labelStatus.Name = "labelStatus";
			this.labelStatus.Size = new System.Drawing.Size(472, 200);
			this.labelStatus.TabIndex = 0;
			// 
			// SendModReqWizardPageUpload
			// 
			this.Controls.Add(this.labelStatus);
			this.Name = "SendModReqWizardPageUpload";
			this.Size = new System.Drawing.Size(504, 226);
			this.ResumeLayout(false);

		}
		#endregion

		public override string MainTitle
		{
			get
			{
				return "Upload";
			}
		}

		public override string SubTitle
		{
			get
			{
				return "Your request is sent to the server.";
			}
		}

		public override void OnSetActive()
		{
			Wizard.BackEnabled = false;
			Wizard.FinishEnabled = false;
			Wizard.CancelEnabled = false;
			labelStatus.Text = "Uploading...";

			FileInfo fileInfo = new FileInfo(MainForm.GvpHandler.FileName);
			EditVoicepack.SendModificationService.SendModificationRequest modificationRequest = 
				new EditVoicepack.SendModificationService.SendModificationRequest();
			modificationRequest.BeginUpload(wizard.RequestType, wizard.Comment, wizard.UploaderName, wizard.UploaderEmail, MainForm.Version.ToString(), fileInfo.Name, MainForm.GvpHandler.OriginalFileLength, wizard.Modification, new AsyncCallback(this.UploadCallback), modificationRequest);
		}

		private void UploadCallback(IAsyncResult ar)
		{
			AsyncCallbackDelegate del = new AsyncCallbackDelegate(UploadCallbackCorrectThread);
			this.Invoke(del, new object[] {ar});
		}

		private void UploadCallbackCorrectThread(IAsyncResult ar)
		{
			try
			{
				EditVoicepack.SendModificationService.SendModificationRequest modificationRequest = 
					(EditVoicepack.SendModificationService.SendModificationRequest)ar.AsyncState;
				labelStatus.Text = modificationRequest.EndUpload(ar);
			}
			catch (Exception e)
			{
				labelStatus.Text = "The upload failed:\n\n" + e.Message + "\n\nPress Back to try again.";
				Wizard.BackEnabled = true;
				Wizard.CancelEnabled = true;
			}
			Wizard.FinishEnabled = true;
		}
	}
}
