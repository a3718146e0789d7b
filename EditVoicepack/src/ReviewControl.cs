/*
 * Shows one uploaded request belonging to a Modification and lets a reviewer edit its review
 * comment and its Pending, Approved or Rejected state. SetData fills every control while
 * ignoreDirty is set, so the change events it raises don't stamp the reviewer or mark storage
 * dirty. When the modification has no request, the control hides and the control above grows into
 * its space; the next request reverses this. For airline identifiers, an asynchronous lookup fills
 * the validation labels. The Accept Groups button passes the filtered group references to the
 * selected tree node.
 */
namespace EditVoicepack
{
	using System;
	using System.Drawing;
	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms;

	public class ReviewControl : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox nameTextBox;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox emailTextBox;
		private System.Windows.Forms.TextBox gvpFileTextBox;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox dateTextBox;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.TextBox uploadCommentTextbox;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.TextBox reviewCommentTextBox;
		private System.Windows.Forms.RadioButton pendingRadioButton;
		private System.Windows.Forms.RadioButton approvedRadioButton;
		private System.Windows.Forms.RadioButton rejectedRadioButton;
		private System.Windows.Forms.TextBox typeTextBox;
		private System.Windows.Forms.Label typeLabel;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Label validateNameLabel;
		private System.Windows.Forms.Label validateKnownAsLabel;
		private System.Windows.Forms.Label validateCountryLabel;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.TextBox groupsTextBox;
		private System.Windows.Forms.Button acceptGroupsButton;

		/// <summary>
		/// The modification currently shown; the lookup callback compares against it to drop
		/// results for an earlier one.
		/// </summary>
		private Modification modification;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private Request request = null;
		/// <summary>
		/// Height the control above gained when this one was hidden, subtracted again when it is
		/// shown.
		/// </summary>
		int sizeChanged = 0;
		/// <summary>
		/// Keeps hide and show from each applying sizeChanged twice in a row.
		/// </summary>
		private bool displayed = true;
		/// <summary>
		/// True while SetData writes the controls; it blocks SetDirty and the reviewer stamp in
		/// UpdateState.
		/// </summary>
		private bool ignoreDirty = false;

		/// <summary>
		/// Holds only the references listed in groupsTextBox, in the same order as its lines.
		/// </summary>
		GroupReferences displayedGroupReferences = null;

		public ReviewControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			label1 = new System.Windows.Forms.Label();
			nameTextBox = new System.Windows.Forms.TextBox();
			label2 = new System.Windows.Forms.Label();
			emailTextBox = new System.Windows.Forms.TextBox();
			label3 = new System.Windows.Forms.Label();
			gvpFileTextBox = new System.Windows.Forms.TextBox();
			label4 = new System.Windows.Forms.Label();
			dateTextBox = new System.Windows.Forms.TextBox();
			label5 = new System.Windows.Forms.Label();
			uploadCommentTextbox = new System.Windows.Forms.TextBox();
			label6 = new System.Windows.Forms.Label();
			reviewCommentTextBox = new System.Windows.Forms.TextBox();
			pendingRadioButton = new System.Windows.Forms.RadioButton();
			approvedRadioButton = new System.Windows.Forms.RadioButton();
			rejectedRadioButton = new System.Windows.Forms.RadioButton();
			typeLabel = new System.Windows.Forms.Label();
			typeTextBox = new System.Windows.Forms.TextBox();
			groupBox1 = new System.Windows.Forms.GroupBox();
			validateCountryLabel = new System.Windows.Forms.Label();
			validateKnownAsLabel = new System.Windows.Forms.Label();
			validateNameLabel = new System.Windows.Forms.Label();
			label9 = new System.Windows.Forms.Label();
			label8 = new System.Windows.Forms.Label();
			label7 = new System.Windows.Forms.Label();
			label10 = new System.Windows.Forms.Label();
			groupsTextBox = new System.Windows.Forms.TextBox();
			acceptGroupsButton = new System.Windows.Forms.Button();
			groupBox1.SuspendLayout();
			SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(40, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Name:";
			// 
			// nameTextBox
			// 
			this.nameTextBox.Location = new System.Drawing.Point(56, 8);
			this.nameTextBox.Name = "nameTextBox";
			this.nameTextBox.ReadOnly = true;
			this.nameTextBox.Size = new System.Drawing.Size(160, 20);
			this.nameTextBox.TabIndex = 1;
			this.nameTextBox.Text = "textBox1";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 32);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(40, 16);
			this.label2.TabIndex = 2;
			this.label2.Text = "EMail:";
			// 
			// emailTextBox
			// 
			this.emailTextBox.Location = new System.Drawing.Point(56, 32);
			this.emailTextBox.Name = "emailTextBox";
			this.emailTextBox.ReadOnly = true;
			this.emailTextBox.Size = new System.Drawing.Size(160, 20);
			this.emailTextBox.TabIndex = 3;
			this.emailTextBox.Text = "emailTextBox";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 56);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(48, 16);
			this.label3.TabIndex = 4;
			this.label3.Text = "GvpFile:";
			// 
			// gvpFileTextBox
			// 
			this.gvpFileTextBox.Location = new System.Drawing.Point(56, 56);
			this.gvpFileTextBox.Name = "gvpFileTextBox";
			this.gvpFileTextBox.ReadOnly = true;
			this.gvpFileTextBox.Size = new System.Drawing.Size(160, 20);
			this.gvpFileTextBox.TabIndex = 5;
			this.gvpFileTextBox.Text = "textBox2";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(8, 80);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(40, 16);
			this.label4.TabIndex = 6;
			this.label4.Text = "Date:";
			// 
			// dateTextBox
			// 
			this.dateTextBox.Location = new System.Drawing.Point(56, 80);
			this.dateTextBox.Name = "dateTextBox";
			this.dateTextBox.ReadOnly = true;
			this.dateTextBox.Size = new System.Drawing.Size(160, 20);
			this.dateTextBox.TabIndex = 7;
			this.dateTextBox.Text = "textBox1";
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(224, 8);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(100, 16);
			this.label5.TabIndex = 8;
			this.label5.Text = "Upload Comment:";
			// 
			// uploadCommentTextbox
			// 
			this.uploadCommentTextbox.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			this.uploadCommentTextbox.Location = new System.Drawing.Point(224, 24);
			this.uploadCommentTextbox.Multiline = true;
			this.uploadCommentTextbox.Name = "uploadCommentTextbox";
			this.uploadCommentTextbox.ReadOnly = true;
			this.uploadCommentTextbox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.uploadCommentTextbox.Size = new System.Drawing.Size(312, 56);
			this.uploadCommentTextbox.TabIndex = 9;
			this.uploadCommentTextbox.Text = "textBox2";
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(224, 80);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(100, 16);
			this.label6.TabIndex = 10;
			this.label6.Text = "Review Comment:";
			// 
			// reviewCommentTextBox
			// 
			this.reviewCommentTextBox.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			this.reviewCommentTextBox.Location = new System.Drawing.Point(224, 96);
			this.reviewCommentTextBox.Multiline = true;
			this.reviewCommentTextBox.Name = "reviewCommentTextBox";
			this.reviewCommentTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.reviewCommentTextBox.Size = new System.Drawing.Size(312, 56);
			this.reviewCommentTextBox.TabIndex = 11;
			this.reviewCommentTextBox.Text = "textBox1";
			this.reviewCommentTextBox.TextChanged += new System.EventHandler(this.reviewCommentTextBox_TextChanged);
			// 
			// pendingRadioButton
			// 
			this.pendingRadioButton.Location = new System.Drawing.Point(8, 128);
			this.pendingRadioButton.Name = "pendingRadioButton";
			this.pendingRadioButton.Size = new System.Drawing.Size(65, 24);
			this.pendingRadioButton.TabIndex = 12;
			this.pendingRadioButton.Text = "&Pending";
			this.pendingRadioButton.CheckedChanged += new System.EventHandler(this.pendingRadioButton_CheckedChanged);
			// 
			// approvedRadioButton
			// 
			this.approvedRadioButton.Location = new System.Drawing.Point(72, 128);
			this.approvedRadioButton.Name = "approvedRadioButton";
			this.approvedRadioButton.Size = new System.Drawing.Size(72, 24);
			this.approvedRadioButton.TabIndex = 13;
			this.approvedRadioButton.Text = "Appr&oved";
			this.approvedRadioButton.CheckedChanged += new System.EventHandler(this.approvedRadioButton_CheckedChanged);
			// 
			// rejectedRadioButton
			// 
			this.rejectedRadioButton.Location = new System.Drawing.Point(144, 128);
			this.rejectedRadioButton.Name = "rejectedRadioButton";
			this.rejectedRadioButton.Size = new System.Drawing.Size(72, 24);
			this.rejectedRadioButton.TabIndex = 14;
			this.rejectedRadioButton.Text = "&Rejected";
			this.rejectedRadioButton.CheckedChanged += new System.EventHandler(this.rejectedRadioButton_CheckedChanged);
			// 
			// typeLabel
			// 
			this.typeLabel.Location = new System.Drawing.Point(8, 104);
			this.typeLabel.Name = "typeLabel";
			this.typeLabel.Size = new System.Drawing.Size(40, 16);
			this.typeLabel.TabIndex = 15;
			this.typeLabel.Text = "Type:";
			// 
			// typeTextBox
			// 
			this.typeTextBox.Location = new System.Drawing.Point(56, 104);
			this.typeTextBox.Name = "typeTextBox";
			this.typeTextBox.ReadOnly = true;
			this.typeTextBox.Size = new System.Drawing.Size(160, 20);
			this.typeTextBox.TabIndex = 16;
			this.typeTextBox.Text = "textBox1";
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.validateCountryLabel);
			this.groupBox1.Controls.Add(this.validateKnownAsLabel);
			this.groupBox1.Controls.Add(this.validateNameLabel);
			this.groupBox1.Controls.Add(this.label9);
			this.groupBox1.Controls.Add(this.label8);
			this.groupBox1.Controls.Add(this.label7);
			this.groupBox1.Location = new System.Drawing.Point(8, 160);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(288, 72);
			this.groupBox1.TabIndex = 17;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "www.airlinecodes.co.uk";
			// 
			// validateCountryLabel
			// 
			this.validateCountryLabel.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			this.validateCountryLabel.Location = new System.Drawing.Point(56, 48);
			this.validateCountryLabel.Name = "validateCountryLabel";
			this.validateCountryLabel.Size = new System.Drawing.Size(224, 16);
			this.validateCountryLabel.TabIndex = 5;
			// 
			// validateKnownAsLabel
			// 
			this.validateKnownAsLabel.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			this.validateKnownAsLabel.Location = new System.Drawing.Point(56, 32);
			this.validateKnownAsLabel.Name = "validateKnownAsLabel";
			this.validateKnownAsLabel.Size = new System.Drawing.Size(224, 16);
			this.validateKnownAsLabel.TabIndex = 4;
			// 
			// validateNameLabel
			// 
			this.validateNameLabel.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			this.validateNameLabel.Location = new System.Drawing.Point(56, 16);
			this.validateNameLabel.Name = "validateNameLabel";
			this.validateNameLabel.Size = new System.Drawing.Size(224, 16);
			this.validateNameLabel.TabIndex = 3;
			// 
			// label9
			// 
			this.label9.Location = new System.Drawing.Point(8, 48);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(48, 16);
			this.label9.TabIndex = 2;
			this.label9.Text = "Country:";
			// 
			// label8
			// 
			this.label8.Location = new System.Drawing.Point(8, 32);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(40, 16);
			this.label8.TabIndex = 1;
			this.label8.Text = "aka:";
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(8, 16);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(40, 16);
			this.label7.TabIndex = 0;
			this.label7.Text = "Name:";
			// 
			// label10
			// 
			this.label10.Location = new System.Drawing.Point(304, 160);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(48, 16);
			this.label10.TabIndex = 18;
			this.label10.Text = "Groups:";
			// 
			// groupsTextBox
			// 
			this.groupsTextBox.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			this.groupsTextBox.Location = new System.Drawing.Point(304, 176);
			this.groupsTextBox.Multiline = true;
			this.groupsTextBox.Name = "groupsTextBox";
			this.groupsTextBox.ReadOnly = true;
			this.groupsTextBox.Size = new System.Drawing.Size(232, 56);
			this.groupsTextBox.TabIndex = 19;
			this.groupsTextBox.Text = "";
			// 
			// acceptGroupsButton
			// 
			this.acceptGroupsButton.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
			this.acceptGroupsButton.Location = new System.Drawing.Point(440, 152);
			this.acceptGroupsButton.Name = "acceptGroupsButton";
			this.acceptGroupsButton.Size = new System.Drawing.Size(96, 23);
			this.acceptGroupsButton.TabIndex = 20;
			this.acceptGroupsButton.Text = "Accept &Groups";
			this.acceptGroupsButton.Click += new System.EventHandler(this.acceptGroupsButton_Click);
			// 
			// ReviewControl
			// 
			this.Controls.Add(this.acceptGroupsButton);
			this.Controls.Add(this.groupsTextBox);
			this.Controls.Add(this.label10);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.typeTextBox);
			this.Controls.Add(this.typeLabel);
			this.Controls.Add(this.rejectedRadioButton);
			this.Controls.Add(this.approvedRadioButton);
			this.Controls.Add(this.pendingRadioButton);
			this.Controls.Add(this.reviewCommentTextBox);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.uploadCommentTextbox);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.dateTextBox);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.gvpFileTextBox);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.emailTextBox);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.nameTextBox);
			this.Controls.Add(this.label1);
			this.Name = "ReviewControl";
			this.Size = new System.Drawing.Size(544, 240);
			groupBox1.ResumeLayout(false);
			ResumeLayout(false);
		
		}
		#endregion

		public void SetData(Modification modification, Control controlAbove)
		{
			// Set before any control is written, because each Text or Checked assignment below
			// raises a handler that would otherwise timestamp the modification and dirty storage.
			ignoreDirty = true;
			this.request = modification.Request;
			this.modification = modification;

			// Cleared first so labels from an earlier modification's lookup don't linger.
			this.validateNameLabel.Text = "";
			this.validateKnownAsLabel.Text = "";
			this.validateCountryLabel.Text = "";

			if(request == null)
			{
				if(displayed)
				{
					this.Visible = false;
					// Example: this control has Top 300 and Height 240, and the control above has
					// Top 0 and Height 296; then 300 + 240 - 296 = 244, and the control above
					// grows to 540, reaching this control's old bottom.
					sizeChanged = this.Top + this.Height - (controlAbove.Top + controlAbove.Height);
					controlAbove.Height += sizeChanged;
					displayed = false;
				}
				// Reset on this early return too, or later edits would never be marked dirty.
				ignoreDirty = false;
				return;
			}
			else
			{
				if(!displayed)
				{
					controlAbove.Height -= sizeChanged;
					this.Visible = true;
					displayed = true;
				}
			}

			this.nameTextBox.Text = request.Name;
			this.emailTextBox.Text = request.Email;
			this.gvpFileTextBox.Text = request.GvpFilename;
			this.dateTextBox.Text = request.UploadTime.ToLocalTime().ToShortDateString() + " " + request.UploadTime.ToLocalTime().ToShortTimeString();
			this.uploadCommentTextbox.Text = request.Comment;
			this.reviewCommentTextBox.Text = request.ReviewComment;
			this.typeTextBox.Text = request.Type.ToString();
			if(request.Type == Types.New)
			{
				this.typeLabel.ForeColor = SystemColors.ControlText;
			}
			else
			{
				this.typeLabel.ForeColor = Color.Red;
			}

			// Rejected needs a review comment; reviewCommentTextBox_TextChanged keeps the same
			// rule while the user types.
			if(request.ReviewComment == "")
			{
				this.rejectedRadioButton.Enabled = false;
			}
			else
			{
				this.rejectedRadioButton.Enabled = true;
			}
			// Checking one radio button unchecks the others, and each change runs UpdateState,
			// which writes the state back while ignoreDirty is still set.
			switch(request.State)
			{
				case States.Approved:
					approvedRadioButton.Checked = true;
					break;
				case States.Pending:
					pendingRadioButton.Checked = true;
					break;
				case States.Rejected:
					rejectedRadioButton.Checked = true;
					break;
			}

			this.validateNameLabel.Text = "Contacting Server...";

			if(modification.IdentifierType == "AIRLINE")
			{
				this.validateNameLabel.Text = "Contacting Server...";
				// The lookup completes later on another thread, possibly after SetData has been
				// called for a different modification.
				AirlineCodesChecker.RetreiveInfo(modification, new AirlineCodesCheckerResultDelegate(AirlineCodesCheckerCallback));
			}
			else
			{
				this.validateNameLabel.Text = "N/A";
			}

			// Each reference's path from the root is joined with "/", for example
			// "Airlines/Europe". Any group on that path with a non-empty IdentifierPrefix leaves
			// the reference out of both the display and the accepted list.
			ArrayList groupPaths = new ArrayList();
			displayedGroupReferences = new GroupReferences();
			foreach(GroupReference gr in modification.GroupReferences)
			{
				Group[] pathToGroup = MainForm.LocalDataStorage.GroupsRoot.Items.GetPathToGroup(gr.GuidId);
				string path = "";
				bool isValidGroup = true;
				foreach(Group g in pathToGroup)
				{
					if(path.Length > 0)
					{
						path += "/";
					}
					path += g.Name;
					if(g.IdentifierPrefix != null && g.IdentifierPrefix.Length > 0)
					{
						isValidGroup = false;
					}
				}
				if(isValidGroup)
				{
					groupPaths.Add(path);
					displayedGroupReferences.Add(gr);
				}
			}
			this.groupsTextBox.Lines = (string[])groupPaths.ToArray(typeof(string));

			ignoreDirty = false;
		}

		private void AirlineCodesCheckerCallback(Modification mod, AirlineCodesCheckerResult result)
		{
 			// Compares references; on the worker thread this check runs before Invoke, and again
 			// on the UI thread after it.
 			if(mod == modification)
			{
				// callback happens asynchronously on new thread, so need to marshal to correct thread using Invoke
				if(this.InvokeRequired)
				{
					this.Invoke(new AirlineCodesCheckerResultDelegate(AirlineCodesCheckerCallback), new object[] {mod, result});
					return;
				}

				if(result != null)
				{
					if(result.Country != null)
					{
						this.validateCountryLabel.Text = result.Country;
					}
					if(result.Name != null)
					{
						this.validateNameLabel.Text = result.Name;
					}
					if(result.KnownAs != null)
					{
						this.validateKnownAsLabel.Text = result.KnownAs;
					}
				}
				else
				{
					// A null result covers both a failed lookup and no match.
					this.validateNameLabel.Text = "Not found / Server unavailable";
				}
			}
		}

		private void reviewCommentTextBox_TextChanged(object sender, System.EventArgs e)
		{
			// Writes into the request on every keystroke, not only on leaving the box.
			request.ReviewComment = this.reviewCommentTextBox.Text;
			if(request.ReviewComment == "")
			{
				this.rejectedRadioButton.Enabled = false;
				if(rejectedRadioButton.Checked == true)
				{
					// Falling back to Pending raises CheckedChanged, so UpdateState records the
					// new state.
					this.pendingRadioButton.Checked = true;
				}
			}
			else
			{
				this.rejectedRadioButton.Enabled = true;
			}
			Validator.Validate(MainForm.GvpHandler, MainForm.LocalDataStorage);
			this.SetDirty(false);
		}

		private void pendingRadioButton_CheckedChanged(object sender, System.EventArgs e)
		{
			UpdateState();
		}
		private void approvedRadioButton_CheckedChanged(object sender, System.EventArgs e)
		{
			UpdateState();
		}
		private void rejectedRadioButton_CheckedChanged(object sender, System.EventArgs e)
		{
			UpdateState();
		}

		/// <summary>
		/// Called for both the button being unchecked and the one being checked, so one click runs
		/// this twice; the final State follows whichever button is checked. The reviewer name and
		/// change time are stamped only for a change by the user, not while SetData fills the
		/// controls.
		/// </summary>
		private void UpdateState()
		{
			if(!ignoreDirty)
			{
				request.ReviewerName = "Alex Reviewer";
				request.StateChangeTime = DateTime.UtcNow;
			}
			// These are independent checks; if no button is checked, State keeps its previous
			// value.
			if(pendingRadioButton.Checked)
			{
				request.State = States.Pending;
			}
			if(approvedRadioButton.Checked)
			{
				request.State = States.Approved;
			}
			if(rejectedRadioButton.Checked)
			{
				request.State = States.Rejected;
			}
			Validator.Validate(MainForm.GvpHandler, MainForm.LocalDataStorage);
			this.SetDirty(false);
		}

		public void SetDirty(bool setVoicepackUpdateDirty)
		{
			if(!ignoreDirty)
			{
				// The modification is timestamped before the storage-wide dirty flag is set, with
				// the argument passed through unchanged.
				modification.Timestamp = DateTime.UtcNow;
				MainForm.LocalDataStorage.SetDirty(setVoicepackUpdateDirty);
			}
		}

		private void acceptGroupsButton_Click(object sender, System.EventArgs e)
		{
			// Acts on the tree's current selection rather than on this.modification; does nothing
			// unless the selection is a ModificationTreeNode.
			ModificationTreeNode selectedNode = MainForm.TheMainForm.MainTreeView.SelectedNode as ModificationTreeNode;
			if(selectedNode != null)
			{
				selectedNode.UpdateGroupAssignments(displayedGroupReferences);
				SetDirty(false);
			}
		}
	}
}
