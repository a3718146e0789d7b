using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace EditVoicepack
{
	/// <summary>
	/// First page of the CreateBinaryPackageWizard: the creator, name, version and copyright text
	/// that are written into the package header.
	/// </summary>
	public class CreateBinaryPackageWizardMainInfo : WizardPage
	{
		private System.Windows.Forms.Label labelPackageCreator;
		private System.Windows.Forms.TextBox textBoxPackageCreator;
		private System.Windows.Forms.Label labelPackageName;
		private System.Windows.Forms.TextBox textBoxPackageName;
		private System.Windows.Forms.Label labelVersion;
		private System.Windows.Forms.NumericUpDown numericUpDownVersion;
		private System.Windows.Forms.Label labelDisplayVersion;
		private System.Windows.Forms.TextBox textBoxDisplayVersion;
		private System.Windows.Forms.Label labelCopyright;
		private System.Windows.Forms.TextBox textBoxCopyright;

		public CreateBinaryPackageWizardMainInfo(CreateBinaryPackageWizard wizard) : base(wizard)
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
			this.labelPackageCreator = new System.Windows.Forms.Label();
			this.textBoxPackageCreator = new System.Windows.Forms.TextBox();
			this.labelPackageName = new System.Windows.Forms.Label();
			this.textBoxPackageName = new System.Windows.Forms.TextBox();
			this.labelVersion = new System.Windows.Forms.Label();
			this.numericUpDownVersion = new System.Windows.Forms.NumericUpDown();
			this.labelDisplayVersion = new System.Windows.Forms.Label();
			this.textBoxDisplayVersion = new System.Windows.Forms.TextBox();
			this.labelCopyright = new System.Windows.Forms.Label();
			this.textBoxCopyright = new System.Windows.Forms.TextBox();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownVersion)).BeginInit();
			this.SuspendLayout();
			// 
			// labelPackageCreator
			// 
			this.labelPackageCreator.Location = new System.Drawing.Point(16, 19);
			this.labelPackageCreator.Name = "labelPackageCreator";
			this.labelPackageCreator.Size = new System.Drawing.Size(112, 16);
			this.labelPackageCreator.TabIndex = 0;
			this.labelPackageCreator.Text = "Package &creator:";
			// 
			// textBoxPackageCreator
			// 
			this.textBoxPackageCreator.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxPackageCreator.Location = new System.Drawing.Point(136, 16);
			this.textBoxPackageCreator.Name = "textBoxPackageCreator";
			this.textBoxPackageCreator.Size = new System.Drawing.Size(352, 20);
			this.textBoxPackageCreator.TabIndex = 1;
			this.textBoxPackageCreator.Text = "";
			// 
			// labelPackageName
			// 
			this.labelPackageName.Location = new System.Drawing.Point(16, 51);
			this.labelPackageName.Name = "labelPackageName";
			this.labelPackageName.Size = new System.Drawing.Size(112, 16);
			this.labelPackageName.TabIndex = 2;
			this.labelPackageName.Text = "Package &name:";
			// 
			// textBoxPackageName
			// 
			this.textBoxPackageName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxPackageName.Location = new System.Drawing.Point(136, 48);
			this.textBoxPackageName.Name = "textBoxPackageName";
			this.textBoxPackageName.Size = new System.Drawing.Size(352, 20);
			this.textBoxPackageName.TabIndex = 3;
			this.textBoxPackageName.Text = "";
			// 
			// labelVersion
			// 
			this.labelVersion.Location = new System.Drawing.Point(16, 83);
			this.labelVersion.Name = "labelVersion";
			this.labelVersion.Size = new System.Drawing.Size(112, 16);
			this.labelVersion.TabIndex = 4;
			this.labelVersion.Text = "&Version:";
			// 
			// numericUpDownVersion
			// 
			this.numericUpDownVersion.Location = new System.Drawing.Point(136, 80);
			this.numericUpDownVersion.Maximum = new System.Decimal(new int[] {
																				 -1,
																				 0,
																				 0,
																				 0});
			this.numericUpDownVersion.Name = "numericUpDownVersion";
			this.numericUpDownVersion.Size = new System.Drawing.Size(96, 20);
			this.numericUpDownVersion.TabIndex = 5;
			// 
			// labelDisplayVersion
			// 
			this.labelDisplayVersion.Location = new System.Drawing.Point(16, 115);
			this.labelDisplayVersion.Name = "labelDisplayVersion";
			this.labelDisplayVersion.Size = new System.Drawing.Size(112, 16);
			this.labelDisplayVersion.TabIndex = 6;
			this.labelDisplayVersion.Text = "&Displayed version:";
			// 
			// textBoxDisplayVersion
			// 
			this.textBoxDisplayVersion.Location = new System.Drawing.Point(136, 112);
			this.textBoxDisplayVersion.Name = "textBoxDisplayVersion";
			this.textBoxDisplayVersion.Size = new System.Drawing.Size(96, 20);
			this.textBoxDisplayVersion.TabIndex = 7;
			this.textBoxDisplayVersion.Text = "";
			// 
			// labelCopyright
			// 
			this.labelCopyright.Location = new System.Drawing.Point(16, 147);
			this.labelCopyright.Name = "labelCopyright";
			this.labelCopyright.Size = new System.Drawing.Size(112, 16);
			this.labelCopyright.TabIndex = 8;
			this.labelCopyright.Text = "C&opyright text:";
			// 
			// textBoxCopyright
			// 
			this.textBoxCopyright.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxCopyright.Location = new System.Drawing.Point(136, 144);
			this.textBoxCopyright.Name = "textBoxCopyright";
			this.textBoxCopyright.Size = new System.Drawing.Size(352, 20);
			this.textBoxCopyright.TabIndex = 9;
			this.textBoxCopyright.Text = "";
			// 
			// CreateBinaryPackageWizardMainInfo
			// 
			this.Controls.Add(this.textBoxCopyright);
			this.Controls.Add(this.labelCopyright);
			this.Controls.Add(this.textBoxDisplayVersion);
			this.Controls.Add(this.labelDisplayVersion);
			this.Controls.Add(this.numericUpDownVersion);
			this.Controls.Add(this.labelVersion);
			this.Controls.Add(this.textBoxPackageName);
			this.Controls.Add(this.labelPackageName);
			this.Controls.Add(this.textBoxPackageCreator);
			this.Controls.Add(this.labelPackageCreator);
			this.Name = "CreateBinaryPackageWizardMainInfo";
			this.Size = new System.Drawing.Size(504, 226);
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownVersion)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		public override string MainTitle
		{
			get
			{
				return "Package Information";
			}
		}

		public override string SubTitle
		{
			get
			{
				return "Enter the information stored in the header of the installation package.";
			}
		}

		/// <summary>
		/// This is the only property with a setter, so the creator can be filled in before the user
		/// sees the page.
		/// </summary>
		public string PackageCreator
		{
			get
			{
				return textBoxPackageCreator.Text;
			}
			set
			{
				textBoxPackageCreator.Text = value;
			}
		}

		public string PackageName
		{
			get
			{
				return textBoxPackageName.Text;
			}
		}

		/// <summary>
		/// Minimum keeps its default of 0, and Maximum is built from bits that give uint.MaxValue
		/// (4294967295). The value therefore always fits the cast to uint.
		/// </summary>
		public uint Version
		{
			get
			{
				return (uint) numericUpDownVersion.Value;
			}
		}

		public string DisplayVersion
		{
			get
			{
				return textBoxDisplayVersion.Text;
			}
		}

		public string Copyright
		{
			get
			{
				return textBoxCopyright.Text;
			}
		}
	}
}
