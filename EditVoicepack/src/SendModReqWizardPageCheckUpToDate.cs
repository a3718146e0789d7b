using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace EditVoicepack
{
	/// <summary>
	/// First page of the SendModReqWizard. It asks the update server whether EditVoicepack and
	/// its modification data are up to date, and then the upload server whether a request for
	/// the modification's identifier can be sent now. Next stays disabled unless both agree.
	/// </summary>
	public class SendModReqWizardPageCheckUpToDate : WizardPage
	{
		private delegate void AsyncCallbackDelegate(IAsyncResult ar);

		private SendModReqWizard wizard;
		private Modification modification;
		private bool isCustom;
		private System.Windows.Forms.Label labelStatus;

		public SendModReqWizardPageCheckUpToDate(SendModReqWizard wizard, Modification modification, bool isCustom) : base(wizard)
		{
			this.wizard = wizard;
			this.modification = modification;
			this.isCustom = isCustom;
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
			// SendModReqWizardPageCheckUpToDate
			// 
			this.Controls.Add(this.labelStatus);
			this.Name = "SendModReqWizardPageCheckUpToDate";
			this.Size = new System.Drawing.Size(504, 226);
			this.ResumeLayout(false);

		}
		#endregion

		public override string MainTitle
		{
			get
			{
				return "Checking the Server";
			}
		}

		public override string SubTitle
		{
			get
			{
				if (isCustom)
					return "Before a new modification is sent, the server checks that your program and data are up to date.";
				return "Before a change to a standard modification is sent, the server checks that your program and data are up to date.";
			}
		}

		private string GvpFilename
		{
			get 
			{
				FileInfo fileInfo = new FileInfo(MainForm.GvpHandler.FileName);
				return fileInfo.Name;
			}
		}

		/// <summary>
		/// Starts the check again every time the page is shown. Next and Cancel stay disabled
		/// while the server is being asked.
		/// </summary>
		public override void OnSetActive()
		{
			Wizard.NextEnabled = false;
			Wizard.CancelEnabled = false;
			labelStatus.Text = "Checking that EditVoicepack and its modification data are up to date...";

			EditVoicepack.UpdateService.Update updateService = new EditVoicepack.UpdateService.Update();
			updateService.Url = updateService.Url.Replace("localhost/FlightSimulator/EditVoicepack/", "www.vp-support.example/");

			DateTime lastupdate = MainForm.LocalDataStorage.LastUpdate.ToLocalTime();
			string currentVersion = MainForm.Version.ToString();
			string lastWebDisplayString = MainForm.UserPreferences.UpdateWebDisplayString;

			updateService.BeginCheckVersion(currentVersion, lastupdate, lastWebDisplayString, GvpFilename, MainForm.GvpHandler.OriginalFileLength, new AsyncCallback(this.CheckVersionCallback), updateService);
		}

		private void CheckVersionCallback(IAsyncResult ar)
		{
			AsyncCallbackDelegate del = new AsyncCallbackDelegate(CheckVersionCallbackCorrectThread);
			this.Invoke(del, new object[] {ar});
		}

		private void CheckVersionCallbackCorrectThread(IAsyncResult ar)
		{
			try
			{
				EditVoicepack.UpdateService.Update updateService = (EditVoicepack.UpdateService.Update)ar.AsyncState;
				EditVoicepack.UpdateService.CheckVersionResult result = updateService.EndCheckVersion(ar);
				if (result.ProgramUpdatesAvailable)
				{
					Refuse("A newer version of EditVoicepack is available. Please install it before sending a request to the server.");
					return;
				}
				if (result.VoicepackUpdatesAvailable)
				{
					Refuse("An update of the modification data is available. Please install it first (Help > About), so your request is based on the current data.");
					return;
				}

				labelStatus.Text = "Asking the server whether a request for '" + modification.Identifier + "' can be sent...";
				EditVoicepack.SendModificationService.SendModificationRequest modificationRequest = 
					new EditVoicepack.SendModificationService.SendModificationRequest();
				modificationRequest.BeginCanSendRequest(modification.Identifier, GvpFilename, MainForm.GvpHandler.OriginalFileLength, new AsyncCallback(this.CanSendRequestCallback), modificationRequest);
			}
			catch (Exception e)
			{
				Refuse("The server could not be contacted:\n\n" + e.Message);
			}
		}

		private void CanSendRequestCallback(IAsyncResult ar)
		{
			AsyncCallbackDelegate del = new AsyncCallbackDelegate(CanSendRequestCallbackCorrectThread);
			this.Invoke(del, new object[] {ar});
		}

		/// <summary>
		/// The server answers with an empty string when the request may be sent, and otherwise
		/// with the reason why not.
		/// </summary>
		private void CanSendRequestCallbackCorrectThread(IAsyncResult ar)
		{
			try
			{
				EditVoicepack.SendModificationService.SendModificationRequest modificationRequest = 
					(EditVoicepack.SendModificationService.SendModificationRequest)ar.AsyncState;
				string answer = modificationRequest.EndCanSendRequest(ar);
				if (answer != "")
				{
					Refuse(answer);
					return;
				}
				labelStatus.Text = "EditVoicepack and its data are up to date, and the server accepts a request for '" + modification.Identifier + "'.\n\nPress Next to continue.";
				Wizard.NextEnabled = true;
				Wizard.CancelEnabled = true;
			}
			catch (Exception e)
			{
				Refuse("The server could not be contacted:\n\n" + e.Message);
			}
		}

		private void Refuse(string reason)
		{
			labelStatus.Text = reason + "\n\nThe request cannot be sent now.";
			Wizard.CancelEnabled = true;
		}
	}
}
