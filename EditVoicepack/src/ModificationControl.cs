/*
 * Edits one Modification: its identifier, description, author, forced variation, and the sound
 * segments and phrase of each voice. SetData loads a modification into the fields while
 * ignoreDirty is set, so the change handlers that fire during loading neither timestamp the
 * modification nor mark storage dirty. After that, each edit handler writes its field back to the
 * modification, calls SetDirty and asks PerformValidate for validation. PerformValidate only moves
 * doValidateTime half a second ahead; timer_Tick runs Validator.Validate after that deadline and
 * refreshes the red error label, which also cycles through the active violations. The voice list's
 * context menu builds copy commands that OnCopy carries out, rescaling segment bounds and wave
 * markers to each target voice's recordings.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;

namespace EditVoicepack
{
	public class ModificationControl : UserControl
	{
		private System.Windows.Forms.Label labelIdentifier;
		private System.Windows.Forms.TextBox textBoxIdentifier;
		private System.Windows.Forms.ToolTip toolTip;
		private System.Windows.Forms.CheckBox checkBoxForceVariation;
		private System.Windows.Forms.NumericUpDown numericUpDownVariation;
		private System.Windows.Forms.Label labelComment;
		private System.Windows.Forms.TextBox textBoxComment;
		private System.Windows.Forms.Label labelAuthor;
		private System.Windows.Forms.TextBox textBoxAuthor;
		private System.Windows.Forms.GroupBox groupBoxVoices;
		private System.Windows.Forms.Panel panelVoices;
		private System.Windows.Forms.ListView listViewVoices;
		private System.Windows.Forms.Splitter splitterLeft;
		private EditVoicepack.SoundAndPhraseControl soundAndPhraseControl;
		private System.Windows.Forms.Splitter splitterRight;
		private EditVoicepack.SoundSelectionControl soundSelectionControl;
		private System.Windows.Forms.ContextMenu contextMenuVoiceList;
		private System.Windows.Forms.Label labelError;
		private System.Windows.Forms.Button buttonValidation;
		private System.Windows.Forms.Timer timer;
		private ReviewControl reviewControl;
		private System.ComponentModel.IContainer components;
		
		/// <summary>
		/// Null until the first SetData; the edit handlers and the display code read it.
		/// </summary>
		private Modification modification;

		// disable updates while SetData call is updating this object
		bool ignoreDirty = false;

		/// <summary>
		/// Saved by SetData and passed on to the sound and phrase panel each time the voice
		/// selection changes.
		/// </summary>
		bool allowEditing = true;

		/// <summary>
		/// Increases by one in each new three-second window; UpdateValidateDisplay takes it modulo
		/// the number of active violations to choose the one shown.
		/// </summary>
		int violationDisplayIndex = 0;

		/// <summary>
		/// Clock second of the last rotation, compared in three-second buckets with the current
		/// second.
		/// </summary>
		int lastViolationDisplayUpdateSeconds = -1;

		/// <summary>
		/// Deadline after which timer_Tick validates; DateTime.MaxValue means no validation is
		/// pending.
		/// </summary>
		private DateTime doValidateTime = DateTime.MaxValue;

		/// <summary>
		/// Lists one item per global voice, preselects the alphabetically first one, restores the
		/// two panel widths from user preferences (-1 means no value stored), starts the timer and
		/// subscribes to validation requests from the sound and phrase panel.
		/// </summary>
		public ModificationControl()
		{
			InitializeComponent();

			int firstVoiceIndex = -1;

			for(int i = 0; i < MainForm.GvpHandler.VoiceCollection.Count; i++)
			{
				string voiceName = MainForm.GvpHandler.VoiceCollection[i];
				// The test picks the alphabetically first voice, the top of the sorted list. It
				// compares by collection index, because list items may already be re-sorted.
				if(firstVoiceIndex == (-1) || voiceName.CompareTo(MainForm.GvpHandler.VoiceCollection[firstVoiceIndex]) < 0)
				{
					firstVoiceIndex = i;
				}

				ListViewItem voiceItem = new ListViewItem(voiceName);
				// The tag keeps the collection index, which listViewVoices_SelectedIndexChanged
				// passes to soundSelectionControl.SelectedVoice; the visible order is sorted and
				// can differ from it.
				voiceItem.Tag = i;
				listViewVoices.Items.Add(voiceItem);
			}

			if(firstVoiceIndex != (-1))
			{
				foreach(ListViewItem voiceItem in listViewVoices.Items)
				{
					if((int)voiceItem.Tag == firstVoiceIndex)
					{
						// Selecting the item raises SelectedIndexChanged, which loads that voice
						// into both sound panels.
						voiceItem.Selected = true;
					}
				}

			}

			int modificationControlVoiceListWidth = MainForm.UserPreferences.ModificationControlVoiceListWidth;
			if(modificationControlVoiceListWidth != -1)
			{
				listViewVoices.Width = modificationControlVoiceListWidth;
			}
			
			int modificationControlSoundAndPhraseWidth = MainForm.UserPreferences.ModificationControlSoundAndPhraseWidth;
			if(modificationControlSoundAndPhraseWidth != -1)
			{
				this.SoundAndPhraseControl.Width = modificationControlSoundAndPhraseWidth;
			}

			// The timer drives both the rotating error text and the delayed validation.
			timer.Start();

			SoundAndPhraseControl.PerformValidation += new PerformValidationDelegate(this.ValidationRequired);
		}

		/// <summary>
		/// Handler for the sound and phrase panel's PerformValidation event; like every request it
		/// is dropped while ignoreDirty is set.
		/// </summary>
		internal void ValidationRequired(object sender)
		{
			PerformValidate();
		}

		public SoundAndPhraseControl SoundAndPhraseControl
		{
			get { return soundAndPhraseControl; }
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
			this.components = new System.ComponentModel.Container();
			this.labelIdentifier = new System.Windows.Forms.Label();
			this.textBoxIdentifier = new System.Windows.Forms.TextBox();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.checkBoxForceVariation = new System.Windows.Forms.CheckBox();
			this.textBoxComment = new System.Windows.Forms.TextBox();
			this.numericUpDownVariation = new System.Windows.Forms.NumericUpDown();
			this.textBoxAuthor = new System.Windows.Forms.TextBox();
			this.groupBoxVoices = new System.Windows.Forms.GroupBox();
			this.panelVoices = new System.Windows.Forms.Panel();
			this.soundSelectionControl = new EditVoicepack.SoundSelectionControl();
			this.splitterRight = new System.Windows.Forms.Splitter();
			this.soundAndPhraseControl = new EditVoicepack.SoundAndPhraseControl();
			this.splitterLeft = new System.Windows.Forms.Splitter();
			this.listViewVoices = new System.Windows.Forms.ListView();
			this.contextMenuVoiceList = new System.Windows.Forms.ContextMenu();
			this.labelComment = new System.Windows.Forms.Label();
			this.labelAuthor = new System.Windows.Forms.Label();
			this.labelError = new System.Windows.Forms.Label();
			this.buttonValidation = new System.Windows.Forms.Button();
			this.timer = new System.Windows.Forms.Timer(this.components);
			this.reviewControl = new EditVoicepack.ReviewControl();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownVariation)).BeginInit();
			this.groupBoxVoices.SuspendLayout();
			this.panelVoices.SuspendLayout();
			this.SuspendLayout();
			// 
			// labelIdentifier
			// 
			this.labelIdentifier.Location = new System.Drawing.Point(0, 11);
			this.labelIdentifier.Name = "labelIdentifier";
			this.labelIdentifier.Size = new System.Drawing.Size(52, 16);
			this.labelIdentifier.TabIndex = 0;
			this.labelIdentifier.Text = "&Identifier:";
			// 
			// textBoxIdentifier
			// 
			this.textBoxIdentifier.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxIdentifier.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
			this.textBoxIdentifier.Location = new System.Drawing.Point(64, 8);
			this.textBoxIdentifier.Name = "textBoxIdentifier";
			this.textBoxIdentifier.Size = new System.Drawing.Size(408, 20);
			this.textBoxIdentifier.TabIndex = 1;
			this.textBoxIdentifier.Text = "";
			this.toolTip.SetToolTip(this.textBoxIdentifier, "Identifier used by Flight Simulator to identify this sound.");
			this.textBoxIdentifier.TextChanged += new System.EventHandler(this.textBoxIdentifier_TextChanged);
			// 
			// checkBoxForceVariation
			// 
			this.checkBoxForceVariation.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.checkBoxForceVariation.Location = new System.Drawing.Point(480, 12);
			this.checkBoxForceVariation.Name = "checkBoxForceVariation";
			this.checkBoxForceVariation.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.checkBoxForceVariation.Size = new System.Drawing.Size(104, 16);
			this.checkBoxForceVariation.TabIndex = 2;
			this.checkBoxForceVariation.Text = "Force &Variation:";
			this.toolTip.SetToolTip(this.checkBoxForceVariation, @"Forces EditVoicepack to override an existing sound with this identifier and variation, instead of adding a new variation.");
			this.checkBoxForceVariation.Click += new System.EventHandler(this.checkBoxForceVariation_Click);
			// 
			// textBoxComment
			// 
			this.textBoxComment.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxComment.Location = new System.Drawing.Point(64, 40);
			this.textBoxComment.Name = "textBoxComment";
			this.textBoxComment.Size = new System.Drawing.Size(560, 20);
			this.textBoxComment.TabIndex = 5;
			this.textBoxComment.Text = "";
			this.toolTip.SetToolTip(this.textBoxComment, "Free text comment field to hold any relevant information for this modification.");
			this.textBoxComment.TextChanged += new System.EventHandler(this.textBoxComment_TextChanged);
			// 
			// numericUpDownVariation
			// 
			this.numericUpDownVariation.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.numericUpDownVariation.Location = new System.Drawing.Point(584, 8);
			this.numericUpDownVariation.Maximum = new System.Decimal(new int[] {
																				   15,
																				   0,
																				   0,
																				   0});
			this.numericUpDownVariation.Name = "numericUpDownVariation";
			this.numericUpDownVariation.Size = new System.Drawing.Size(40, 20);
			this.numericUpDownVariation.TabIndex = 3;
			this.toolTip.SetToolTip(this.numericUpDownVariation, "The index of the variation to replace.");
			this.numericUpDownVariation.TextChanged += new System.EventHandler(this.numericUpDownVariation_TextChanged);
			// 
			// textBoxAuthor
			// 
			this.textBoxAuthor.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxAuthor.Location = new System.Drawing.Point(64, 72);
			this.textBoxAuthor.Name = "textBoxAuthor";
			this.textBoxAuthor.Size = new System.Drawing.Size(560, 20);
			this.textBoxAuthor.TabIndex = 7;
			this.textBoxAuthor.Text = "";
			this.toolTip.SetToolTip(this.textBoxAuthor, "The name or alias of the author of this modification.");
			this.textBoxAuthor.TextChanged += new System.EventHandler(this.textBoxAuthor_TextChanged);
			// 
			// groupBoxVoices
			// 
			this.groupBoxVoices.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBoxVoices.Controls.Add(this.panelVoices);
			this.groupBoxVoices.Location = new System.Drawing.Point(4, 136);
			this.groupBoxVoices.Name = "groupBoxVoices";
			this.groupBoxVoices.Size = new System.Drawing.Size(620, 232);
			this.groupBoxVoices.TabIndex = 8;
			this.groupBoxVoices.TabStop = false;
			this.groupBoxVoices.Text = "Voices";
			this.toolTip.SetToolTip(this.groupBoxVoices, "The list of voices in this modification.");
			// 
			// panelVoices
			// 
			this.panelVoices.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.panelVoices.Controls.Add(this.soundSelectionControl);
			this.panelVoices.Controls.Add(this.splitterRight);
			this.panelVoices.Controls.Add(this.soundAndPhraseControl);
			this.panelVoices.Controls.Add(this.splitterLeft);
			this.panelVoices.Controls.Add(this.listViewVoices);
			this.panelVoices.Location = new System.Drawing.Point(8, 16);
			this.panelVoices.Name = "panelVoices";
			this.panelVoices.Size = new System.Drawing.Size(604, 208);
			this.panelVoices.TabIndex = 0;
			// 
			// soundSelectionControl
			// 
			this.soundSelectionControl.AllowEditing = true;
			this.soundSelectionControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.soundSelectionControl.Location = new System.Drawing.Point(290, 0);
			this.soundSelectionControl.Name = "soundSelectionControl";
			this.soundSelectionControl.SelectedVoice = 0;
			this.soundSelectionControl.Size = new System.Drawing.Size(314, 208);
			this.soundSelectionControl.TabIndex = 11;
			// 
			// splitterRight
			// 
			this.splitterRight.Location = new System.Drawing.Point(287, 0);
			this.splitterRight.Name = "splitterRight";
			this.splitterRight.Size = new System.Drawing.Size(3, 208);
			this.splitterRight.TabIndex = 3;
			this.splitterRight.TabStop = false;
			// 
			// soundAndPhraseControl
			// 
			this.soundAndPhraseControl.Dock = System.Windows.Forms.DockStyle.Left;
			this.soundAndPhraseControl.Location = new System.Drawing.Point(99, 0);
			this.soundAndPhraseControl.Name = "soundAndPhraseControl";
			this.soundAndPhraseControl.Size = new System.Drawing.Size(188, 208);
			this.soundAndPhraseControl.TabIndex = 10;
			// 
			// splitterLeft
			// 
			this.splitterLeft.Location = new System.Drawing.Point(96, 0);
			this.splitterLeft.Name = "splitterLeft";
			this.splitterLeft.Size = new System.Drawing.Size(3, 208);
			this.splitterLeft.TabIndex = 1;
			this.splitterLeft.TabStop = false;
			// 
			// listViewVoices
			// 
			this.listViewVoices.ContextMenu = this.contextMenuVoiceList;
			this.listViewVoices.Dock = System.Windows.Forms.DockStyle.Left;
			this.listViewVoices.FullRowSelect = true;
			this.listViewVoices.HideSelection = false;
			this.listViewVoices.Location = new System.Drawing.Point(0, 0);
			this.listViewVoices.MultiSelect = false;
			this.listViewVoices.Name = "listViewVoices";
			this.listViewVoices.Size = new System.Drawing.Size(96, 208);
			this.listViewVoices.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.listViewVoices.TabIndex = 9;
			this.listViewVoices.View = System.Windows.Forms.View.List;
			this.listViewVoices.SelectedIndexChanged += new System.EventHandler(this.listViewVoices_SelectedIndexChanged);
			// 
			// contextMenuVoiceList
			// 
			this.contextMenuVoiceList.Popup += new System.EventHandler(this.contextMenuVoiceList_Popup);
			// 
			// labelComment
			// 
			this.labelComment.Location = new System.Drawing.Point(0, 44);
			this.labelComment.Name = "labelComment";
			this.labelComment.Size = new System.Drawing.Size(64, 16);
			this.labelComment.TabIndex = 4;
			this.labelComment.Text = "&Description:";
			// 
			// labelAuthor
			// 
			this.labelAuthor.Location = new System.Drawing.Point(0, 76);
			this.labelAuthor.Name = "labelAuthor";
			this.labelAuthor.Size = new System.Drawing.Size(48, 16);
			this.labelAuthor.TabIndex = 6;
			this.labelAuthor.Text = "&Author:";
			// 
			// labelError
			// 
			this.labelError.Anchor = (System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.labelError.ForeColor = System.Drawing.Color.Red;
			this.labelError.Location = new System.Drawing.Point(8, 96);
			this.labelError.Name = "labelError";
			this.labelError.Size = new System.Drawing.Size(504, 40);
			this.labelError.TabIndex = 9;
			this.labelError.Text = "labelValidationProblems";
			this.labelError.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// buttonValidation
			// 
			this.buttonValidation.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.buttonValidation.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonValidation.Location = new System.Drawing.Point(520, 104);
			this.buttonValidation.Name = "buttonValidation";
			this.buttonValidation.Size = new System.Drawing.Size(104, 23);
			this.buttonValidation.TabIndex = 8;
			this.buttonValidation.Text = "Ignore &Errors...";
			this.buttonValidation.Click += new System.EventHandler(this.buttonValidation_Click);
			// 
			// timer
			// 
			this.timer.Tick += new System.EventHandler(this.timer_Tick);
			// 
			// reviewControl
			// 
			this.reviewControl.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.reviewControl.Location = new System.Drawing.Point(0, 376);
			this.reviewControl.Name = "reviewControl";
			this.reviewControl.Size = new System.Drawing.Size(632, 248);
			this.reviewControl.TabIndex = 10;
			// 
			// ModificationControl
			// 
			this.Controls.Add(this.reviewControl);
			this.Controls.Add(this.buttonValidation);
			this.Controls.Add(this.labelError);
			this.Controls.Add(this.groupBoxVoices);
			this.Controls.Add(this.textBoxAuthor);
			this.Controls.Add(this.labelAuthor);
			this.Controls.Add(this.textBoxComment);
			this.Controls.Add(this.labelComment);
			this.Controls.Add(this.numericUpDownVariation);
			this.Controls.Add(this.checkBoxForceVariation);
			this.Controls.Add(this.textBoxIdentifier);
			this.Controls.Add(this.labelIdentifier);
			this.Name = "ModificationControl";
			this.Size = new System.Drawing.Size(632, 624);
			this.Load += new System.EventHandler(this.ModificationControl_Load);
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownVariation)).EndInit();
			this.groupBoxVoices.ResumeLayout(false);
			this.panelVoices.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
		
		public Modification Modification
		{
			get
			{
				return modification;
			}
		}
		
		/// <summary>
		/// Has no effect when the same instance is passed again, so a new allowEditing value for
		/// the current modification is not applied. Setting Text and Value below raises the change
		/// handlers. They write the same values back into this modification, and ignoreDirty stops
		/// their timestamp, dirty flag and validation request.
		/// </summary>
		public void SetData(Modification modification, bool allowEditing)
		{
			if(modification != this.modification)
			{
				this.allowEditing = allowEditing;

				this.modification = modification;

				ignoreDirty = true;

				textBoxIdentifier.Text = modification.IdentifierName;
				textBoxComment.Text = modification.Comment;
				textBoxAuthor.Text = modification.Author;
				checkBoxForceVariation.Checked = modification.UseVariation;
				numericUpDownVariation.Value = modification.Variation;

				// The variation spinner is enabled only when a variation is forced and editing is
				// allowed.
				numericUpDownVariation.Enabled = checkBoxForceVariation.Checked && allowEditing;

				textBoxIdentifier.Enabled = allowEditing;
				textBoxComment.Enabled = allowEditing;
				textBoxAuthor.Enabled = allowEditing;
				checkBoxForceVariation.Enabled = allowEditing;

				bool noVoiceSelected = false;

				string selectedVoice;
				
				if(listViewVoices.SelectedItems.Count > 0)
				{
					selectedVoice = listViewVoices.SelectedItems[0].Text;
				}
				else
				{
					// This branch assumes the list has at least one item; Items[0] throws on an
					// empty list. Selecting it loads its voice into the sound and phrase panel.
					selectedVoice = listViewVoices.Items[0].Text;
					listViewVoices.Items[0].Selected = true;
					noVoiceSelected = true;
				}

				// When item 0 was selected just above, its SelectedIndexChanged handler has
				// already loaded the voice, so it is loaded only once.
				if(!noVoiceSelected)
				{
					SoundAndPhraseControl.SetData(this, selectedVoice, allowEditing);
				}

				soundSelectionControl.AllowEditing = allowEditing;

				// Shows the modification's existing violation list; this does not run validation.
				UpdateValidateDisplay();

				reviewControl.SetData(modification, groupBoxVoices);

				ignoreDirty = false;
			}
		}

		/// <summary>
		/// Records a user edit: stamps the modification with the UTC time, passes the flag to local
		/// storage's SetDirty and schedules validation. The identifier, force-variation and copy
		/// paths pass true; the description and author pass false.
		/// </summary>
		public void SetDirty(bool setVoicepackUpdateDirty)
		{
			if(!ignoreDirty)
			{
				modification.Timestamp = DateTime.UtcNow;
				MainForm.LocalDataStorage.SetDirty(setVoicepackUpdateDirty);
			
				PerformValidate();
			}
		}

		/// <summary>
		/// Each call pushes the deadline 500 ms past now, so a burst of keystrokes leads to one
		/// validation once typing stops for half a second; the timer checks it on its ticks.
		/// </summary>
		private void PerformValidate()
		{
			if(!ignoreDirty)
			{
				// request a revalidation operation after a short delay
				doValidateTime = DateTime.UtcNow.AddMilliseconds(500);
			}
		}

		/// <summary>
		/// With no active violations the label is cleared, and the button stays enabled only while
		/// the full violation list is non-empty. Otherwise the rotation index selects the entry:
		/// with 3 active violations and index 7, 7 % 3 = 1 shows the second.
		/// </summary>
		private void UpdateValidateDisplay()
		{
			if(modification != null)
			{
				Validator[] actives = modification.ActiveValidationViolations;

				if(actives.Length == 0)
				{
					labelError.Text = "";
					toolTip.SetToolTip(labelError, "");
					buttonValidation.Enabled = modification.ValidationViolations.Length > 0;
				}
				else
				{
					
					labelError.Text = actives[violationDisplayIndex % actives.Length].Text;
					toolTip.SetToolTip(labelError, actives[violationDisplayIndex % actives.Length].Description);
					buttonValidation.Enabled = true;
				}
			}
		}

		#region events
		
		/// <summary>
		/// The text box already upper-cases input. Encoding.ASCII replaces any character it cannot
		/// encode with '?'. Assigning the cleaned text raises this handler again, and that nested
		/// call finds nothing left to change. The selected tree node is cast to
		/// ModificationTreeNode and renamed to match.
		/// </summary>
		private void textBoxIdentifier_TextChanged(object sender, System.EventArgs e)
		{
			SetDirty(true);

			// validation
			string asciiOnly = Encoding.ASCII.GetString(Encoding.ASCII.GetBytes(textBoxIdentifier.Text));
			if(asciiOnly != textBoxIdentifier.Text)
			{
				textBoxIdentifier.Text = asciiOnly;
			}
			
			modification.IdentifierName = textBoxIdentifier.Text;

			((ModificationTreeNode)MainForm.TheMainForm.MainTreeView.SelectedNode).ChangeText(textBoxIdentifier.Text);

			PerformValidate();
		}
		
		/// <summary>
		/// Hooked to Click rather than CheckedChanged, so SetData setting Checked does not run it.
		/// </summary>
		private void checkBoxForceVariation_Click(object sender, System.EventArgs e)
		{
			SetDirty(true);

			modification.UseVariation = checkBoxForceVariation.Checked;

			numericUpDownVariation.Enabled = modification.UseVariation;

			PerformValidate();
		}
		
		private void numericUpDownVariation_TextChanged(object sender, System.EventArgs e)
		{
			// Passes UseVariation as the flag, so changing the number while forcing is off does
			// not set the voicepack flag.
			SetDirty(modification.UseVariation);

			modification.Variation = (int)numericUpDownVariation.Value;

			PerformValidate();
		}
		
		/// <summary>
		/// Expands a trailing country abbreviation in parentheses. Example: "Pilot (uk) " trims and
		/// lowercases to end with "(uk)", so the text before the last "(" plus "(United Kingdom)"
		/// gives "Pilot (United Kingdom)", dropping the trailing space. Assigning Text raises this
		/// handler again; the expanded text matches no abbreviation, so it stops there.
		/// </summary>
		private void textBoxComment_TextChanged(object sender, System.EventArgs e)
		{
			SetDirty(false);

			// automatically expand abbreviations

			string oldText = textBoxComment.Text.ToLower().Trim();

			string repString = null;
			
			if(oldText.EndsWith("(usa)") || oldText.EndsWith("(us)"))
			{
				repString = "(United States of America)";
			}

			if(oldText.EndsWith("(uk)"))
			{
				repString = "(United Kingdom)";
			}
			
			if(oldText.EndsWith("(nz)"))
			{
				repString = "(New Zealand)";
			}

			if(repString != null)
			{
				textBoxComment.Text = textBoxComment.Text.Substring(0, textBoxComment.Text.LastIndexOf("(")) + repString;
			}

			modification.Comment = textBoxComment.Text;

			PerformValidate();
		}
		
		private void textBoxAuthor_TextChanged(object sender, System.EventArgs e)
		{
			SetDirty(false);

			modification.Author = textBoxAuthor.Text;
		}
		
		private void listViewVoices_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Deselecting raises this event with nothing selected; that case is ignored.
			if(listViewVoices.SelectedIndices.Count > 0)
			{
				soundSelectionControl.SelectedVoice = (int)listViewVoices.SelectedItems[0].Tag;

				SoundAndPhraseControl.SetData(this, listViewVoices.SelectedItems[0].Text, allowEditing);
			}
		}
		
		#endregion

		private void ModificationControl_Load(object sender, System.EventArgs e)
		{
			// Sounds chosen in the selection panel are appended as segments to the voice in the
			// sound and phrase panel.
			soundSelectionControl.AddSelectedSoundEvent += new AddSelectedSoundDelegate(this.SoundAndPhraseControl.AppendSegment);
		}


		private bool HasPhrase(string voiceName)
		{
			string phrase = this.Modification.Voices[voiceName].Phrase;
			// Null and the empty string both count as no phrase.
			return ((phrase != "") && (phrase != null));
		}

		private bool HasSoundSegments(string voiceName)
		{
			return this.Modification.Voices[voiceName].SoundSegments.Count > 0;
		}

		private bool IsDefinitionEmpty(string voiceName)
		{
			return (!HasPhrase(voiceName)) && (!HasSoundSegments(voiceName));
		}

		/// <summary>
		/// The menu is rebuilt each time it opens, for the voice under the cursor; over empty space
		/// it stays empty. It has three submenus: both, segments only and phrase only. Each one
		/// holds an "all other voices" entry, an entry for voices lacking that content (enabled
		/// only if some other voice lacks it), a separator and one entry per other voice.
		/// </summary>
		private void contextMenuVoiceList_Popup(object sender, System.EventArgs e)
		{
			ContextMenu contextMenu = (ContextMenu)sender;
			contextMenu.MenuItems.Clear();
			Point pointInList = listViewVoices.PointToClient(Cursor.Position);
			ListViewItem listViewItem = listViewVoices.GetItemAt(pointInList.X, pointInList.Y);
			
			if(listViewItem != null)
			{
				string voiceName = listViewItem.Text;

				Voice voice = this.Modification.Voices[voiceName];

				MenuItem parentMenuItem = new MenuItem("Copy Sound Segments and Phrase to");
				MenuItem soundMenuItem = new MenuItem("Copy Sound Segments to");
				MenuItem phraseMenuItem = new MenuItem("Copy Phrase to");

				bool hasPhrase = HasPhrase(listViewItem.Text);
				bool hasSoundSegments = HasSoundSegments(listViewItem.Text);

				// Copying both needs both parts in the source; the single-part menus need just
				// their own part.
				if(!hasSoundSegments || !hasPhrase)
				{
					parentMenuItem.Enabled = false;
				}
				if(!hasSoundSegments)
				{
					soundMenuItem.Enabled = false;
				}
				if(!hasPhrase)
				{
					phraseMenuItem.Enabled = false;
				}

				string firstPhrase = null;
				bool isFirstVoice = true;

				bool isPhrasesVary = false;

				// String != compares values, so phrases "A", "A", "B" count as varying. When every
				// voice has the same phrase, the phrase menu and the combined menu are both
				// disabled.
				foreach(Voice v in this.Modification.Voices)
				{
					if(isFirstVoice)
					{
						firstPhrase = v.Phrase;
						isFirstVoice = false;
					}
					else
					{
						if(firstPhrase != v.Phrase)
						{
							isPhrasesVary = true;
							break;
						}
					}
				}

				if(!isPhrasesVary)
				{
					parentMenuItem.Enabled = false;
					phraseMenuItem.Enabled = false;
				}

				contextMenu.MenuItems.Add(parentMenuItem);
				contextMenu.MenuItems.Add(soundMenuItem);
				contextMenu.MenuItems.Add(phraseMenuItem);

				MenuItemVoiceCopy allOtherVoicesSoundAndPhrase = new MenuItemVoiceCopy(listViewItem.Text, "All other voices", new System.EventHandler(this.OnCopy));
				allOtherVoicesSoundAndPhrase.CopyPhrase = true;
				allOtherVoicesSoundAndPhrase.CopySoundSegments = true;

				MenuItemVoiceCopy allEmptyVoicesSoundAndPhrase = new MenuItemVoiceCopy(listViewItem.Text, "All empty voices", new System.EventHandler(this.OnCopy));
				allEmptyVoicesSoundAndPhrase.CopyPhrase = true;
				allEmptyVoicesSoundAndPhrase.CopySoundSegments = true;
				allEmptyVoicesSoundAndPhrase.Enabled = false;

				parentMenuItem.MenuItems.Add(allOtherVoicesSoundAndPhrase);
				parentMenuItem.MenuItems.Add(allEmptyVoicesSoundAndPhrase);

				parentMenuItem.MenuItems.Add(new MenuItem("-"));

				MenuItemVoiceCopy allOtherVoicesSound = new MenuItemVoiceCopy(listViewItem.Text, "All other voices", new System.EventHandler(this.OnCopy));
				allOtherVoicesSound.CopySoundSegments = true;

				MenuItemVoiceCopy allEmptySoundVoicesSound = new MenuItemVoiceCopy(listViewItem.Text, "All voices with no Sound Segments", new System.EventHandler(this.OnCopy));
				allEmptySoundVoicesSound.CopySoundSegments = true;
				allEmptySoundVoicesSound.Enabled = false;
				
				soundMenuItem.MenuItems.Add(allOtherVoicesSound);
				soundMenuItem.MenuItems.Add(allEmptySoundVoicesSound);
				soundMenuItem.MenuItems.Add(new MenuItem("-"));

				MenuItemVoiceCopy allOtherVoicesPhrase = new MenuItemVoiceCopy(listViewItem.Text, "All other voices", new System.EventHandler(this.OnCopy));
				allOtherVoicesPhrase.CopyPhrase = true;

				MenuItemVoiceCopy allEmptyPhraseVoicesPhrase = new MenuItemVoiceCopy(listViewItem.Text, "All voices without a Phrase", new System.EventHandler(this.OnCopy));
				allEmptyPhraseVoicesPhrase.CopyPhrase = true;
				allEmptyPhraseVoicesPhrase.Enabled = false;

				phraseMenuItem.MenuItems.Add(allOtherVoicesPhrase);
				phraseMenuItem.MenuItems.Add(allEmptyPhraseVoicesPhrase);
				phraseMenuItem.MenuItems.Add(new MenuItem("-"));

				foreach(ListViewItem item in listViewVoices.Items)
				{
					if(item != listViewItem)
					{
						// Each per-voice entry has just that one voice as its target.
						MenuItemVoiceCopy soundAndPhrase = new MenuItemVoiceCopy(listViewItem.Text, item.Text, new System.EventHandler(this.OnCopy));
						soundAndPhrase.CopyPhrase = true;
						soundAndPhrase.CopySoundSegments = true;

						MenuItemVoiceCopy sound = new MenuItemVoiceCopy(listViewItem.Text, item.Text, new System.EventHandler(this.OnCopy));
						sound.CopySoundSegments = true;
						
						MenuItemVoiceCopy phrase = new MenuItemVoiceCopy(listViewItem.Text, item.Text, new System.EventHandler(this.OnCopy));
						phrase.CopyPhrase = true;
												
						soundAndPhrase.AddTarget(item.Text);
						
						sound.AddTarget(item.Text);

						phrase.AddTarget(item.Text);

						parentMenuItem.MenuItems.Add(soundAndPhrase);
						soundMenuItem.MenuItems.Add(sound);
						phraseMenuItem.MenuItems.Add(phrase);

						allOtherVoicesSoundAndPhrase.AddTarget(item.Text);
						allOtherVoicesSound.AddTarget(item.Text);
						allOtherVoicesPhrase.AddTarget(item.Text);

						if(!HasPhrase(item.Text))
						{
							allEmptyPhraseVoicesPhrase.Enabled = true;
							allEmptyPhraseVoicesPhrase.AddTarget(item.Text);
						}

						if(!HasSoundSegments(item.Text))
						{
							allEmptySoundVoicesSound.Enabled = true;
							allEmptySoundVoicesSound.AddTarget(item.Text);
						}
						
						// Only voices with neither a phrase nor sound segments become targets of
						// the combined "empty" entry.
						if(!HasSoundSegments(item.Text) && !HasPhrase(item.Text) )
						{
							allEmptyVoicesSoundAndPhrase.Enabled = true;
							allEmptyVoicesSoundAndPhrase.AddTarget(item.Text);
						}
					}
				}
			}
		}

		/// <summary>
		/// Copies the phrase and/or segments from the menu item's source voice to each of its
		/// target voices, calling SetDirty after each target and scheduling validation once at the
		/// end.
		/// </summary>
		private void OnCopy(object sender, System.EventArgs e)
		{
			MenuItemVoiceCopy menuItemVoiceCopy = (MenuItemVoiceCopy)sender;
			Voice sourceVoice = this.Modification.Voices[menuItemVoiceCopy.SourceVoiceName];

			foreach(string targetVoiceName in menuItemVoiceCopy.TargetVoiceNames)
			{
				Voice targetVoice = this.Modification.Voices[targetVoiceName];

				if(menuItemVoiceCopy.CopyPhrase)
				{
					targetVoice.Phrase = sourceVoice.Phrase;
				}
				
				if(menuItemVoiceCopy.CopySoundSegments)
				{
				
					// Target segments are replaced, not merged.
					targetVoice.SoundSegments.Clear();

					uint sourceVoiceTotalSamples = 0;
					uint targetVoiceTotalSamples = 0;

					foreach(SoundSegment sourceSoundSegment in sourceVoice.SoundSegments)
					{
						SoundSegment targetSoundSegment = sourceSoundSegment.Clone();
						targetVoice.SoundSegments.Add(targetSoundSegment);
						// Looks up the same identifier and variation, but takes the wave data of
						// the source voice and of the target voice separately, because their
						// recordings can differ in length.
						GvpIdentifier identifier = MainForm.GvpHandler.IdentifierCollection[sourceSoundSegment.Identifier];
						WaveFile sourceWaveFile = new WaveFile(identifier[sourceSoundSegment.Variation][MainForm.GvpHandler.VoiceCollection[sourceVoice.Name]].WaveFileData);
						WaveFile targetWaveFile = new WaveFile(identifier[sourceSoundSegment.Variation][MainForm.GvpHandler.VoiceCollection[targetVoice.Name]].WaveFileData);

						// to account for a bug in PCM to ADPCM conversion, always assign zeroes to the first sample first
						targetSoundSegment.StartSample = 0;
						// Maps the source end point proportionally onto the target recording's
						// length, so a segment covering the same fraction of a different-length
						// recording lines up. Example: source has 1001 samples and ends at 500,
						// target has 2001 samples, so the end becomes 2000*500/1000 = 1000. The
						// product is computed in 64 bits before dividing.
						targetSoundSegment.EndSample = (uint)((ulong)(targetWaveFile.SampleLength-1) * sourceSoundSegment.EndSample / (sourceWaveFile.SampleLength-1));
						targetSoundSegment.StartSample = (uint)((ulong)(targetWaveFile.SampleLength-1) * sourceSoundSegment.StartSample / (sourceWaveFile.SampleLength-1));

						// Inclusive segment lengths: a segment from 0 to 499 adds 500. The source
						// total is the denominator for placing markers below.
						sourceVoiceTotalSamples += (sourceSoundSegment.EndSample - sourceSoundSegment.StartSample) + 1;
						targetVoiceTotalSamples += (targetSoundSegment.EndSample - targetSoundSegment.StartSample) + 1;
					}

					targetVoice.WaveMarkers.Clear();

					// Builds the target's ADPCM audio from the new segments with an empty marker
					// set, to learn its sample length.
					WaveFile assembled = new WaveFile(MainForm.GvpHandler.GetAdpcmData(targetVoice.SoundSegments, targetVoice.Name, new WaveMarkerCollection()));

					foreach(WaveMarker wm in sourceVoice.WaveMarkers)
					{
						// Scales each marker by assembled length over source total: a marker at
						// 250 with 500 source samples and 1000 assembled samples lands at 500. Any
						// result past the last sample is clamped to it.
						uint targetWaveMarkerPosition = (uint)(((ulong)assembled.SampleLength * wm.Position) / (sourceVoiceTotalSamples));

						if(targetWaveMarkerPosition > (assembled.SampleLength-1))
						{
							targetWaveMarkerPosition = assembled.SampleLength-1;
						}

						WaveMarker snappedWaveMarker = new WaveMarker(targetWaveMarkerPosition, wm.Name);
						targetVoice.WaveMarkers.Add(snappedWaveMarker);
					}
			
					// have to run this again - there is a border case of WaveMarkers at end of source 
					// VoiceSegments that may snap past results of earlier while still on top of WaveMarkers
					// next to them
					// find the end by starting with last sample (guaranteed at end marker) and traversing backwards
			
					uint calcEnd = assembled.SampleLength-1;

					// Walks from the last marker down to the second, moving each one to at most
					// one sample before the marker after it. With 1000 samples and two markers at
					// 999, the last stays at 999 and the earlier one becomes 998. Index 0 is not
					// visited.
					for(int j = targetVoice.WaveMarkers.Count-1; j > 0; j--)
					{
						WaveMarker wm = targetVoice.WaveMarkers[j];
						if(wm.Position > calcEnd)
						{
							wm.Position = calcEnd;
						}
						calcEnd = wm.Position - 1;
						if(calcEnd == 0)
						{
							calcEnd = 0;
						}
					}
				}
				// Marked dirty once per target voice.
				SetDirty(true);
			}
			PerformValidate();
		}

		#region IdentifierTextBox Access

		/// <summary>
		/// The setter upper-cases the value and assigns it only when it differs, because assigning
		/// Text runs the identifier handler, which marks the modification dirty and renames the
		/// tree node.
		/// </summary>
		public string IdentifierTextBoxText
		{
			get
			{
				return this.textBoxIdentifier.Text;
			}
			set
			{
				if((value.ToUpper()) != textBoxIdentifier.Text)
				{
					textBoxIdentifier.Text = value.ToUpper();
				}
			}
		}
		#endregion

		/// <summary>
		/// Saves the widths that the constructor restores, and has the sound selection panel save
		/// its own preferences.
		/// </summary>
		public void StorePreferences()
		{
			MainForm.UserPreferences.ModificationControlVoiceListWidth = this.listViewVoices.Width;
			MainForm.UserPreferences.ModificationControlSoundAndPhraseWidth = this.SoundAndPhraseControl.Width;
			soundSelectionControl.StorePreferences();
		}

		/// <summary>
		/// The dialog edits the ignored-error list. On OK the list is stored, Validator.Validate
		/// runs at once with the handler and the whole local storage rather than waiting for the
		/// timer, the label is refreshed and the modification is marked dirty without the voicepack
		/// flag. The dialog is disposed either way.
		/// </summary>
		private void buttonValidation_Click(object sender, System.EventArgs e)
		{
			IgnoreValidationErrorsForm ignoreErrorsForm = new IgnoreValidationErrorsForm();
			ignoreErrorsForm.IgnoredValidationErrors = modification.IgnoredValidations;
			ignoreErrorsForm.ValidationErrors = modification.ValidationViolations;
			if(ignoreErrorsForm.ShowDialog(this) == DialogResult.OK)
			{
				modification.IgnoredValidations = ignoreErrorsForm.IgnoredValidationErrors;
				Validator.Validate(MainForm.GvpHandler, MainForm.LocalDataStorage);
				UpdateValidateDisplay();
				SetDirty(false);
			}
			ignoreErrorsForm.Dispose();
		}

		private void timer_Tick(object sender, System.EventArgs e)
		{
			// animation
			int currentSeconds = DateTime.UtcNow.Second;
			// Seconds fall into three-second buckets; moving from second 8 (bucket 2) to second 9
			// (bucket 3) rotates the display. The wrap from 59 to 0 also changes the bucket.
			if((currentSeconds / 3) != (lastViolationDisplayUpdateSeconds / 3))
			{
				lastViolationDisplayUpdateSeconds = currentSeconds;
				violationDisplayIndex++;
				UpdateValidateDisplay();
			}

			// delayed validation
			if(DateTime.UtcNow > doValidateTime)
			{
				// Resetting before validating means each scheduled request runs just once.
				doValidateTime = DateTime.MaxValue;
				Validator.Validate(MainForm.GvpHandler, MainForm.LocalDataStorage);
				UpdateValidateDisplay();
			}
		}
	}
}
