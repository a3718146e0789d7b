using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace EditVoicepack
{
	/// <summary>
	/// Base form of the wizards. It shows one WizardPage at a time, in the order the pages were
	/// added, below a header band with the page's MainTitle and SubTitle and the WizardIcon. Back
	/// and Next move between the pages; Finish and Cancel close the form with OK and Cancel.
	/// </summary>
	public class Wizard : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Panel panelHeader;
		private System.Windows.Forms.Label labelTitle;
		private System.Windows.Forms.Label labelSubTitle;
		private System.Windows.Forms.PictureBox pictureBoxIcon;
		private System.Windows.Forms.Label labelHeaderLine;
		private System.Windows.Forms.Panel panelPage;
		private System.Windows.Forms.Panel panelButtons;
		private System.Windows.Forms.Label labelButtonLine;
		private System.Windows.Forms.Button buttonBack;
		private System.Windows.Forms.Button buttonNext;
		private System.Windows.Forms.Button buttonFinish;
		private System.Windows.Forms.Button buttonCancel;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		private ArrayList pages = new ArrayList();
		private WizardPage activePage = null;
		/// <summary>
		/// +1 after Next, -1 after Back. SkipPage moves on in this direction.
		/// </summary>
		private int direction = 1;

		public Wizard()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.panelHeader = new System.Windows.Forms.Panel();
			this.labelTitle = new System.Windows.Forms.Label();
			this.labelSubTitle = new System.Windows.Forms.Label();
			this.pictureBoxIcon = new System.Windows.Forms.PictureBox();
			this.labelHeaderLine = new System.Windows.Forms.Label();
			this.panelPage = new System.Windows.Forms.Panel();
			this.panelButtons = new System.Windows.Forms.Panel();
			this.labelButtonLine = new System.Windows.Forms.Label();
			this.buttonBack = new System.Windows.Forms.Button();
			this.buttonNext = new System.Windows.Forms.Button();
			this.buttonFinish = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.panelHeader.SuspendLayout();
			this.panelButtons.SuspendLayout();
			this.SuspendLayout();
			// 
			// panelHeader
			// 
			this.panelHeader.BackColor = System.Drawing.SystemColors.Window;
			this.panelHeader.Controls.Add(this.pictureBoxIcon);
			this.panelHeader.Controls.Add(this.labelSubTitle);
			this.panelHeader.Controls.Add(this.labelTitle);
			this.panelHeader.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelHeader.Location = new System.Drawing.Point(0, 0);
			this.panelHeader.Name = "panelHeader";
			this.panelHeader.Size = new System.Drawing.Size(504, 60);
			this.panelHeader.TabIndex = 0;
			// 
			// labelTitle
			// 
			this.labelTitle.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.labelTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.labelTitle.Location = new System.Drawing.Point(16, 8);
			this.labelTitle.Name = "labelTitle";
			this.labelTitle.Size = new System.Drawing.Size(408, 16);
			this.labelTitle.TabIndex = 0;
			this.labelTitle.Text = "labelTitle";
			// 
			// labelSubTitle
			// 
			this.labelSubTitle.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.labelSubTitle.Location = new System.Drawing.Point(32, 26);
			this.labelSubTitle.Name = "labelSubTitle";
			this.labelSubTitle.Size = new System.Drawing.Size(392, 30);
			this.labelSubTitle.TabIndex = 1;
			this.labelSubTitle.Text = "labelSubTitle";
			// 
			// pictureBoxIcon
			// 
			this.pictureBoxIcon.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.pictureBoxIcon.Location = new System.Drawing.Point(448, 5);
			this.pictureBoxIcon.Name = "pictureBoxIcon";
			this.pictureBoxIcon.Size = new System.Drawing.Size(49, 49);
			this.pictureBoxIcon.TabIndex = 2;
			this.pictureBoxIcon.TabStop = false;
			// 
			// labelHeaderLine
			// 
			this.labelHeaderLine.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.labelHeaderLine.Dock = System.Windows.Forms.DockStyle.Top;
			this.labelHeaderLine.Location = new System.Drawing.Point(0, 60);
			this.labelHeaderLine.Name = "labelHeaderLine";
			this.labelHeaderLine.Size = new System.Drawing.Size(504, 2);
			this.labelHeaderLine.TabIndex = 1;
			// 
			// panelPage
			// 
			this.panelPage.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelPage.Location = new System.Drawing.Point(0, 62);
			this.panelPage.Name = "panelPage";
			this.panelPage.Size = new System.Drawing.Size(504, 226);
			this.panelPage.TabIndex = 2;
			// 
			// panelButtons
			// 
			this.panelButtons.Controls.Add(this.buttonCancel);
			this.panelButtons.Controls.Add(this.buttonFinish);
			this.panelButtons.Controls.Add(this.buttonNext);
			this.panelButtons.Controls.Add(this.buttonBack);
			this.panelButtons.Controls.Add(this.labelButtonLine);
			this.panelButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panelButtons.Location = new System.Drawing.Point(0, 288);
			this.panelButtons.Name = "panelButtons";
			this.panelButtons.Size = new System.Drawing.Size(504, 46);
			this.panelButtons.TabIndex = 3;
			// 
			// labelButtonLine
			// 
			this.labelButtonLine.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.labelButtonLine.Dock = System.Windows.Forms.DockStyle.Top;
			this.labelButtonLine.Location = new System.Drawing.Point(0, 0);
			this.labelButtonLine.Name = "labelButtonLine";
			this.labelButtonLine.Size = new System.Drawing.Size(504, 2);
			this.labelButtonLine.TabIndex = 4;
			// 
			// buttonBack
			// 
			this.buttonBack.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.buttonBack.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonBack.Location = new System.Drawing.Point(188, 13);
			this.buttonBack.Name = "buttonBack";
			this.buttonBack.Size = new System.Drawing.Size(75, 23);
			this.buttonBack.TabIndex = 0;
			this.buttonBack.Text = "< &Back";
			this.buttonBack.Click += new System.EventHandler(this.buttonBack_Click);
			// 
			// buttonNext
			// 
			this.buttonNext.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.buttonNext.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonNext.Location = new System.Drawing.Point(263, 13);
			this.buttonNext.Name = "buttonNext";
			this.buttonNext.Size = new System.Drawing.Size(75, 23);
			this.buttonNext.TabIndex = 1;
			this.buttonNext.Text = "&Next >";
			this.buttonNext.Click += new System.EventHandler(this.buttonNext_Click);
			// 
			// buttonFinish
			// 
			this.buttonFinish.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.buttonFinish.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonFinish.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonFinish.Location = new System.Drawing.Point(346, 13);
			this.buttonFinish.Name = "buttonFinish";
			this.buttonFinish.Size = new System.Drawing.Size(75, 23);
			this.buttonFinish.TabIndex = 2;
			this.buttonFinish.Text = "&Finish";
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.Location = new System.Drawing.Point(421, 13);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 3;
			this.buttonCancel.Text = "Cancel";
			// 
			// Wizard
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(504, 334);
			this.ControlBox = false;
			this.Controls.Add(this.panelPage);
			this.Controls.Add(this.labelHeaderLine);
			this.Controls.Add(this.panelHeader);
			this.Controls.Add(this.panelButtons);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Wizard";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Wizard";
			this.panelHeader.ResumeLayout(false);
			this.panelButtons.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The image shown at the right of the header band.
		/// </summary>
		public Image WizardIcon
		{
			set
			{
				pictureBoxIcon.Image = value;
			}
		}

		/// <summary>
		/// Pages are shown in the order they are added. A page stays hidden until it is made
		/// active.
		/// </summary>
		public void AddPage(WizardPage page)
		{
			page.Dock = DockStyle.Fill;
			page.Visible = false;
			pages.Add(page);
			panelPage.Controls.Add(page);
		}

		/// <summary>
		/// Shows the page, sets the header from its titles and the buttons from its position, and
		/// then calls its OnSetActive, which may still change the buttons or skip the page.
		/// </summary>
		public void SetActive(WizardPage page)
		{
			if (activePage != null)
			{
				activePage.Visible = false;
			}
			activePage = page;
			int index = pages.IndexOf(page);

			labelTitle.Text = page.MainTitle;
			labelSubTitle.Text = page.SubTitle;
			buttonBack.Enabled = index > 0;
			buttonNext.Enabled = index < pages.Count - 1;
			buttonFinish.Enabled = index == pages.Count - 1;
			buttonCancel.Enabled = true;
			page.Visible = true;

			page.OnSetActive();
		}

		/// <summary>
		/// Called from a page's OnSetActive when the page does not apply: the wizard moves on to
		/// the next page in the direction the user went (Next or Back).
		/// </summary>
		public void SkipPage()
		{
			SetActive((WizardPage) pages[pages.IndexOf(activePage) + direction]);
		}

		public bool BackEnabled
		{
			set { buttonBack.Enabled = value; }
		}

		public bool NextEnabled
		{
			set { buttonNext.Enabled = value; }
		}

		public bool FinishEnabled
		{
			set { buttonFinish.Enabled = value; }
		}

		/// <summary>
		/// While Cancel and Finish are both disabled the form cannot be closed from its control box
		/// either.
		/// </summary>
		public bool CancelEnabled
		{
			set { buttonCancel.Enabled = value; }
		}

		/// <summary>
		/// Every time the wizard is shown it starts again at its first page.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			if (pages.Count > 0)
			{
				direction = 1;
				SetActive((WizardPage) pages[0]);
			}
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			if (!buttonCancel.Enabled && !buttonFinish.Enabled)
			{
				e.Cancel = true;
			}
			base.OnClosing(e);
		}

		private void buttonBack_Click(object sender, System.EventArgs e)
		{
			WizardPage page = activePage;
			page.OnBack();
			direction = -1;
			SetActive((WizardPage) pages[pages.IndexOf(page) - 1]);
		}

		private void buttonNext_Click(object sender, System.EventArgs e)
		{
			WizardPage page = activePage;
			page.OnNext();
			direction = 1;
			SetActive((WizardPage) pages[pages.IndexOf(page) + 1]);
		}
	}
}
