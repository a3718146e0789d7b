using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace EditVoicepack
{
	/// <summary>
	/// Asks before File > Update Voicepack, and lets the user switch the accelerated voicepack on
	/// or off.
	/// </summary>
	public class UpdateVoicepackForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labelUpdate;
		private System.Windows.Forms.CheckBox checkBoxAccelerate;
		private System.Windows.Forms.Label labelAccelerate;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public UpdateVoicepackForm()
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
			this.labelUpdate = new System.Windows.Forms.Label();
			this.checkBoxAccelerate = new System.Windows.Forms.CheckBox();
			this.labelAccelerate = new System.Windows.Forms.Label();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelUpdate
			// 
			this.labelUpdate.Location = new System.Drawing.Point(8, 8);
			this.labelUpdate.Name = "labelUpdate";
			this.labelUpdate.Size = new System.Drawing.Size(376, 32);
			this.labelUpdate.TabIndex = 0;
			this.labelUpdate.Text = "EditVoicepack will now write all included modifications into the voicepack of Fli" +
				"ght Simulator.";
			// 
			// checkBoxAccelerate
			// 
			this.checkBoxAccelerate.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkBoxAccelerate.Location = new System.Drawing.Point(8, 48);
			this.checkBoxAccelerate.Name = "checkBoxAccelerate";
			this.checkBoxAccelerate.Size = new System.Drawing.Size(376, 20);
			this.checkBoxAccelerate.TabIndex = 1;
			this.checkBoxAccelerate.Text = "Use the &accelerated (increased speed) voicepack";
			// 
			// labelAccelerate
			// 
			this.labelAccelerate.Location = new System.Drawing.Point(24, 72);
			this.labelAccelerate.Name = "labelAccelerate";
			this.labelAccelerate.Size = new System.Drawing.Size(360, 96);
			this.labelAccelerate.TabIndex = 2;
			this.labelAccelerate.Text = "When you switch this on, EditVoicepack creates a full sized increased speed copy of" +
				" the voicepack (Sound\\Evp_Accelerated.gvp) and hides the original voicepack by re" +
				"naming it to .evpOrg. This takes a while. From then on the modifications are writ" +
				"ten into the accelerated copy, while the original stays untouched. When you switc" +
				"h it off again, the accelerated copy is deleted and the original voicepack is use" +
				"d again.";
			// 
			// buttonOK
			// 
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOK.Location = new System.Drawing.Point(228, 176);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.TabIndex = 3;
			this.buttonOK.Text = "OK";
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.Location = new System.Drawing.Point(309, 176);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 4;
			this.buttonCancel.Text = "Cancel";
			// 
			// UpdateVoicepackForm
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(392, 207);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.labelAccelerate);
			this.Controls.Add(this.checkBoxAccelerate);
			this.Controls.Add(this.labelUpdate);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "UpdateVoicepackForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Update Voicepack";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Whether the accelerated voicepack is to be used.
		/// </summary>
		public bool AccelerateVoicepack
		{
			// No field holds the choice; the check box itself does. A caller sets this before
			// ShowDialog to show the current state and reads it back after the dialog returns,
			// while the form is not yet disposed.
			get
			{
				return checkBoxAccelerate.Checked;
			}
			set
			{
				checkBoxAccelerate.Checked = value;
			}
		}
	}
}
