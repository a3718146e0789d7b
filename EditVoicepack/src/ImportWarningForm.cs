/*
 * Shows a warning before an import and lets the user go on or stop. The OK and Cancel buttons
 * close the dialog with DialogResult OK or Cancel, and AcceptButton and CancelButton map Enter and
 * Esc to them. The text is fixed in InitializeComponent, and the icon is added by the constructor.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace EditVoicepack
{
	/// <summary>
	/// Warning shown before File > Import. OK goes on to the file selection, Cancel stops.
	/// </summary>
	public class ImportWarningForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.PictureBox pictureBoxWarning;
		private System.Windows.Forms.Label labelWarning;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ImportWarningForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// This runs after InitializeComponent because pictureBoxWarning exists only once
			// InitializeComponent has created it.
			pictureBoxWarning.Image = SystemIcons.Warning.ToBitmap();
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
			this.pictureBoxWarning = new System.Windows.Forms.PictureBox();
			this.labelWarning = new System.Windows.Forms.Label();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// pictureBoxWarning
			// 
			this.pictureBoxWarning.Location = new System.Drawing.Point(8, 8);
			this.pictureBoxWarning.Name = "pictureBoxWarning";
			this.pictureBoxWarning.Size = new System.Drawing.Size(32, 32);
			this.pictureBoxWarning.TabIndex = 0;
			this.pictureBoxWarning.TabStop = false;
			// 
			// labelWarning
			// 
			this.labelWarning.Location = new System.Drawing.Point(48, 8);
			this.labelWarning.Name = "labelWarning";
			this.labelWarning.Size = new System.Drawing.Size(360, 192);
			this.labelWarning.TabIndex = 1;
			this.labelWarning.Text = "Import reads modifications from EditVoicepack export files (*.vcpmod) and adds eac" +
				"h of them to your data as a new modification, in the group that matches its iden" +
				"tifier. Nothing already in your data is replaced.\r\n\r\n" +
				"- The sounds of an imported modification are cut from the sounds of the voicepac" +
				"k it was made with. If your voicepack differs, they can be wrong or missing.\r\n" +
				"- Importing a modification you already have gives two modifications with the sam" +
				"e identifier.\r\n" +
				"- If a file cannot be read, the import stops there; the files read before it stay" +
				" imported.\r\n\r\n" +
				"Please create a backup first (File > Create Backup), so that you can go back.";
			// 
			// buttonOK
			// 
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOK.Location = new System.Drawing.Point(252, 208);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.TabIndex = 2;
			this.buttonOK.Text = "OK";
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.Location = new System.Drawing.Point(333, 208);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 3;
			this.buttonCancel.Text = "Cancel";
			// 
			// ImportWarningForm
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(416, 239);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.labelWarning);
			this.Controls.Add(this.pictureBoxWarning);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ImportWarningForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Import Modifications";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
