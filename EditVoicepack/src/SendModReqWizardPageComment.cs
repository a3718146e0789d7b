/*
 * A wizard page with a free-text comment box. Each time the page is shown, OnSetActive copies the
 * wizard's CommentText into the label above the box. Comment returns whatever was typed. The box
 * is multiline and accepts Enter, so the text can hold line breaks.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace EditVoicepack
{
	/// <summary>
	/// The comment sent with the request, explained by the wizard's CommentText.
	/// </summary>
	public class SendModReqWizardPageComment : WizardPage
	{
		private SendModReqWizard wizard;
		private System.Windows.Forms.Label labelCommentText;
		private System.Windows.Forms.TextBox textBoxComment;

		public SendModReqWizardPageComment(SendModReqWizard wizard) : base(wizard)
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
			this.labelCommentText = new System.Windows.Forms.Label();
			this.textBoxComment = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// labelCommentText
			// 
			this.labelCommentText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.labelCommentText.Location = new System.Drawing.Point(16, 8);
			this.labelCommentText.Name = "labelCommentText";
			this.labelCommentText.Size = new System.Drawing.Size(472, 72);
			this.labelCommentText.TabIndex = 0;
			// 
			// textBoxComment
			// 
			this.textBoxComment.AcceptsReturn = true;
			this.textBoxComment.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxComment.Location = new System.Drawing.Point(16, 84);
			this.textBoxComment.Multiline = true;
			this.textBoxComment.Name = "textBoxComment";
			this.textBoxComment.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.textBoxComment.Size = new System.Drawing.Size(472, 134);
			this.textBoxComment.TabIndex = 1;
			this.textBoxComment.Text = "";
			// 
			// SendModReqWizardPageComment
			// 
			this.Controls.Add(this.textBoxComment);
			this.Controls.Add(this.labelCommentText);
			this.Name = "SendModReqWizardPageComment";
			this.Size = new System.Drawing.Size(504, 226);
			this.ResumeLayout(false);

		}
		#endregion

		public override string MainTitle
		{
			get
			{
				return "Comment";
			}
		}

		public override string SubTitle
		{
			get
			{
				return "Tell the reviewer about your request.";
			}
		}

		public string Comment
		{
			get
			{
				// Returns an empty string when nothing was typed, and the text is not trimmed.
				return textBoxComment.Text;
			}
		}

		public override void OnSetActive()
		{
			// This is read on every activation, not in the constructor, so the label shows the
			// CommentText the wizard holds at that moment.
			labelCommentText.Text = wizard.CommentText;
		}
	}
}
