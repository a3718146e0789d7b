using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace EditVoicepack
{
	public class CreateBinaryPackageWizard : Wizard
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private CreateBinaryPackageWizardMainInfo mainInfoPage;
		private CreateBinaryPackageWizardConfirmModifications confirmModificationsPage;
		private CreateBinaryPackageWizardSave savePage;
		private System.Windows.Forms.ImageList imageList;

		public CreateBinaryPackageWizard()
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();

			this.Text = "Create Binary Package";

			// Each page is given this wizard so that it can reach its owner.
			mainInfoPage = new CreateBinaryPackageWizardMainInfo(this);
			confirmModificationsPage = new CreateBinaryPackageWizardConfirmModifications(this);
			savePage = new CreateBinaryPackageWizardSave(this);
			AddPage(mainInfoPage);
			AddPage(confirmModificationsPage);
			AddPage(savePage);
			// imageList is only filled by InitializeComponent, so this line must come after that
			// call.
			WizardIcon = imageList.Images[0];
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(CreateBinaryPackageWizard));
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.SuspendLayout();
            // 
            // imageList
            // 
            this.imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this.imageList.ImageSize = new System.Drawing.Size(49, 49);
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // CreateBinaryPackageWizard
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(504, 334);
            this.Name = "CreateBinaryPackageWizard";
            this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// This property is write-only and simply forwards the value to the main info page, which
		/// is where it is later read.
		/// </summary>
		public string PackageCreator
		{
			set
			{
				mainInfoPage.PackageCreator = value;
			}
		}

		/// <summary>
		/// This value is used only when building the package; the summary never shows it.
		/// </summary>
		private string packageCreatorID;
		public string PackageCreatorID
		{
			set { packageCreatorID = value; }
		}

		private Modification[] modifications;
		/// <summary>
		/// The same array is kept here for the summary and the package, and is also passed to the
		/// confirmation page for display.
		/// </summary>
		public void SetIncludedModifications(Modification[] modifications)
		{
			this.modifications = modifications;
			confirmModificationsPage.SetIncludedModifications(modifications);
		}

		public string GetSummaryText()
		{
			string summary = "";
			summary += "Package Creator:\t" + mainInfoPage.PackageCreator;
			summary += "\r\nPackage Name:\t" + mainInfoPage.PackageName;
			summary += string.Format("\r\nVersion:\t\t{0} (Displayed as: {1})", mainInfoPage.Version, mainInfoPage.DisplayVersion);
			summary += "\r\nCopyright text:\t" + mainInfoPage.Copyright;
			// This throws if SetIncludedModifications has not been called, because modifications
			// is then null.
			summary += "\r\nModifications:\t" + modifications.Length + " (see previous page for details)";

			return summary;
		}

		public BinaryPackageWriter GetBinaryPackage()
		{
			return new BinaryPackageWriter(packageCreatorID, mainInfoPage.PackageCreator, mainInfoPage.PackageName, mainInfoPage.Version, mainInfoPage.DisplayVersion, mainInfoPage.Copyright, modifications);
		}
	}
}
