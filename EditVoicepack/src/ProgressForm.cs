using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace EditVoicepack
{
	/// <summary>
	/// Shows the progress of a task that runs on another thread. SetProgress and Completed may be
	/// called from that thread; they pass themselves on to the thread of the form. The dialog
	/// closes only through Completed; the Cancel button (and an attempt to close the window)
	/// raises the Cancel event for the task to notice.
	/// </summary>
	public class ProgressForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labelMainTitle;
		private System.Windows.Forms.Label labelAction;
		private System.Windows.Forms.ProgressBar progressBar;
		private System.Windows.Forms.Label labelComment;
		private System.Windows.Forms.Button buttonCancel;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		private delegate void SetProgressDelegate(string actionText, int percent);
		private delegate void VoidDelegate();

		private bool completed = false;

		public event EventHandler Cancel;

		public ProgressForm()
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
			this.labelMainTitle = new System.Windows.Forms.Label();
			this.labelAction = new System.Windows.Forms.Label();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.labelComment = new System.Windows.Forms.Label();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelMainTitle
			// 
			this.labelMainTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.labelMainTitle.Location = new System.Drawing.Point(8, 8);
			this.labelMainTitle.Name = "labelMainTitle";
			this.labelMainTitle.Size = new System.Drawing.Size(344, 16);
			this.labelMainTitle.TabIndex = 0;
			// 
			// labelAction
			// 
			this.labelAction.Location = new System.Drawing.Point(8, 32);
			this.labelAction.Name = "labelAction";
			this.labelAction.Size = new System.Drawing.Size(344, 16);
			this.labelAction.TabIndex = 1;
			// 
			// progressBar
			// 
			this.progressBar.Location = new System.Drawing.Point(8, 52);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(344, 20);
			this.progressBar.TabIndex = 2;
			// 
			// labelComment
			// 
			this.labelComment.Location = new System.Drawing.Point(8, 80);
			this.labelComment.Name = "labelComment";
			this.labelComment.Size = new System.Drawing.Size(344, 32);
			this.labelComment.TabIndex = 3;
			// 
			// buttonCancel
			// 
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.Location = new System.Drawing.Point(144, 120);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 4;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// ProgressForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(360, 152);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.labelComment);
			this.Controls.Add(this.progressBar);
			this.Controls.Add(this.labelAction);
			this.Controls.Add(this.labelMainTitle);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ProgressForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "EditVoicepack";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.ProgressForm_Closing);
			this.ResumeLayout(false);

		}
		#endregion

		public string MainTitle
		{
			get
			{
				return labelMainTitle.Text;
			}
			set
			{
				labelMainTitle.Text = value;
			}
		}

		/// <summary>
		/// A note shown below the progress bar.
		/// </summary>
		public string Comment
		{
			set
			{
				labelComment.Text = value;
			}
		}

		/// <summary>
		/// Shows what the task is doing and how far it has come (0-100).
		/// </summary>
		public void SetProgress(string actionText, int percent)
		{
			if (this.InvokeRequired)
			{
				this.Invoke(
					new SetProgressDelegate(this.SetProgress),
					new object[] {actionText, percent});
				return;
			}
			labelAction.Text = actionText;
			progressBar.Value = percent;
		}

		/// <summary>
		/// The task has ended; the dialog closes.
		/// </summary>
		public void Completed()
		{
			if (this.InvokeRequired)
			{
				this.Invoke(
					new VoidDelegate(this.Completed));
				return;
			}
			completed = true;
			this.Close();
		}

		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
			// The dialog stays until the task has stopped and calls Completed.
			buttonCancel.Enabled = false;
			if (Cancel != null)
			{
				Cancel(this, EventArgs.Empty);
			}
		}

		private void ProgressForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Closing the window while the task runs counts as a cancel request.
			if (!completed)
			{
				e.Cancel = true;
				if (buttonCancel.Enabled)
				{
					buttonCancel_Click(this, EventArgs.Empty);
				}
			}
		}
	}
}
