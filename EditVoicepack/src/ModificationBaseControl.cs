/*
 * Edits one ModificationBase through a user control. The ModificationBase setter loads the ID
 * text, forced variation, comment, author and per-voice data into the controls. Each change
 * handler writes the edited value straight back into that object and marks MainForm dirty. The
 * ignoreChanges flag is raised while the setter fills the controls, so the handlers fired by that
 * loading don't mark the document dirty. Picking a voice passes its index to the sound selection
 * control and its data to the sound and phrase control, and the voice list's context menu copies
 * another voice into the selected one.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace EditVoicepack
{
	/// <summary>
	/// Summary description for ModificationBaseControl.
	/// </summary>
	public class ModificationBaseControl : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Label idLabel;
		private System.Windows.Forms.NumericUpDown variationNumber;
		private System.Windows.Forms.TextBox IdTextBox;
		private System.Windows.Forms.CheckBox forceVariationCheckbox;
		private System.Windows.Forms.Label authorLabel;
		private System.Windows.Forms.TextBox authorTextBox;
		private System.Windows.Forms.GroupBox voicesGroupBox;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.Panel voicesPanel;
		private System.Windows.Forms.ListView voicesListView;
		private System.Windows.Forms.Splitter leftSplitter;
		private System.Windows.Forms.Splitter rightSplitter;
		private SoundSelectionControl soundSelectionControl;
		private SoundAndPhraseControl soundAndPhraseControl;
		private System.Windows.Forms.Label commentTextLabel;
		private System.Windows.Forms.TextBox commentTextBox;
		private System.Windows.Forms.ContextMenu voiceListContextMenu;
		private MainForm mainForm;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Null until the ModificationBase setter runs; every change handler writes into it, so the
		/// setter must come before any user edit.
		/// </summary>
		private ModificationBase modificationBase = null;
		/// <summary>
		/// Flag to indicate whether we should track changes,
		/// or ignore changes caused byt modification of the control's contents.
		/// </summary>
		private bool ignoreChanges = false;

		/// <summary>
		/// Default constructor
		/// </summary>
		public ModificationBaseControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// See comment about same line in
			// SoundAndPhraseControl::SetVoicePhraseAndSoundSegments().
			soundSelectionControl.SetSoundAndPhaseControl(soundAndPhraseControl);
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
		private void InitializeComponent()
		{
			this.IdTextBox = new System.Windows.Forms.TextBox();
			this.idLabel = new System.Windows.Forms.Label();
			this.variationNumber = new System.Windows.Forms.NumericUpDown();
			this.commentTextLabel = new System.Windows.Forms.Label();
			this.commentTextBox = new System.Windows.Forms.TextBox();
			this.forceVariationCheckbox = new System.Windows.Forms.CheckBox();
			this.authorLabel = new System.Windows.Forms.Label();
			this.authorTextBox = new System.Windows.Forms.TextBox();
			this.voicesGroupBox = new System.Windows.Forms.GroupBox();
			this.voicesPanel = new System.Windows.Forms.Panel();
			this.soundSelectionControl = new EditVoicepack.SoundSelectionControl();
			this.rightSplitter = new System.Windows.Forms.Splitter();
			this.soundAndPhraseControl = new EditVoicepack.SoundAndPhraseControl();
			this.leftSplitter = new System.Windows.Forms.Splitter();
			this.voicesListView = new System.Windows.Forms.ListView();
			this.voiceListContextMenu = new System.Windows.Forms.ContextMenu();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			((System.ComponentModel.ISupportInitialize)(this.variationNumber)).BeginInit();
			this.voicesGroupBox.SuspendLayout();
			this.voicesPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// IdTextBox
			// 
			this.IdTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.IdTextBox.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
			this.IdTextBox.Location = new System.Drawing.Point(72, 8);
			this.IdTextBox.Name = "IdTextBox";
			this.IdTextBox.Size = new System.Drawing.Size(528, 20);
			this.IdTextBox.TabIndex = 1;
			this.IdTextBox.Text = "TEXTBOX1";
			this.IdTextBox.TextChanged += new System.EventHandler(this.IdTextBox_TextChanged);
			// 
			// idLabel
			// 
			this.idLabel.Location = new System.Drawing.Point(8, 8);
			this.idLabel.Name = "idLabel";
			this.idLabel.Size = new System.Drawing.Size(48, 16);
			this.idLabel.TabIndex = 0;
			this.idLabel.Text = "ID Text:";
			// 
			// variationNumber
			// 
			this.variationNumber.Location = new System.Drawing.Point(176, 32);
			this.variationNumber.Maximum = new System.Decimal(new int[] {
																			15,
																			0,
																			0,
																			0});
			this.variationNumber.Name = "variationNumber";
			this.variationNumber.Size = new System.Drawing.Size(40, 20);
			this.variationNumber.TabIndex = 3;
			this.variationNumber.ValueChanged += new System.EventHandler(this.variationNumber_ValueChanged);
			// 
			// commentTextLabel
			// 
			this.commentTextLabel.Location = new System.Drawing.Point(8, 56);
			this.commentTextLabel.Name = "commentTextLabel";
			this.commentTextLabel.Size = new System.Drawing.Size(56, 16);
			this.commentTextLabel.TabIndex = 4;
			this.commentTextLabel.Text = "Comment:";
			// 
			// commentTextBox
			// 
			this.commentTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.commentTextBox.Location = new System.Drawing.Point(72, 56);
			this.commentTextBox.Name = "commentTextBox";
			this.commentTextBox.Size = new System.Drawing.Size(528, 20);
			this.commentTextBox.TabIndex = 5;
			this.commentTextBox.Text = "textBox2";
			this.commentTextBox.TextChanged += new System.EventHandler(this.commentTextBox_TextChanged);
			// 
			// forceVariationCheckbox
			// 
			this.forceVariationCheckbox.Location = new System.Drawing.Point(72, 32);
			this.forceVariationCheckbox.Name = "forceVariationCheckbox";
			this.forceVariationCheckbox.Size = new System.Drawing.Size(104, 16);
			this.forceVariationCheckbox.TabIndex = 6;
			this.forceVariationCheckbox.Text = "Force Variation:";
			this.forceVariationCheckbox.CheckedChanged += new System.EventHandler(this.forceVariationCheckbox_CheckedChanged);
			// 
			// authorLabel
			// 
			this.authorLabel.Location = new System.Drawing.Point(8, 88);
			this.authorLabel.Name = "authorLabel";
			this.authorLabel.Size = new System.Drawing.Size(56, 16);
			this.authorLabel.TabIndex = 7;
			this.authorLabel.Text = "Author:";
			// 
			// authorTextBox
			// 
			this.authorTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.authorTextBox.Location = new System.Drawing.Point(72, 88);
			this.authorTextBox.Name = "authorTextBox";
			this.authorTextBox.Size = new System.Drawing.Size(528, 20);
			this.authorTextBox.TabIndex = 8;
			this.authorTextBox.Text = "textBox1";
			this.authorTextBox.TextChanged += new System.EventHandler(this.authorTextBox_TextChanged);
			// 
			// voicesGroupBox
			// 
			this.voicesGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.voicesGroupBox.Controls.AddRange(new System.Windows.Forms.Control[] {
																						 this.voicesPanel});
			this.voicesGroupBox.Location = new System.Drawing.Point(8, 120);
			this.voicesGroupBox.Name = "voicesGroupBox";
			this.voicesGroupBox.Size = new System.Drawing.Size(592, 312);
			this.voicesGroupBox.TabIndex = 10;
			this.voicesGroupBox.TabStop = false;
			this.voicesGroupBox.Text = "Voices";
			// 
			// voicesPanel
			// 
			this.voicesPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.voicesPanel.Controls.AddRange(new System.Windows.Forms.Control[] {
																					  this.soundSelectionControl,
																					  this.rightSplitter,
																					  this.soundAndPhraseControl,
																					  this.leftSplitter,
																					  this.voicesListView});
			this.voicesPanel.Location = new System.Drawing.Point(8, 16);
			this.voicesPanel.Name = "voicesPanel";
			this.voicesPanel.Size = new System.Drawing.Size(576, 288);
			this.voicesPanel.TabIndex = 0;
			// 
			// soundSelectionControl
			// 
			this.soundSelectionControl.Dock = System.Windows.Forms.DockStyle.Right;
			this.soundSelectionControl.Location = new System.Drawing.Point(363, 0);
			this.soundSelectionControl.Name = "soundSelectionControl";
			this.soundSelectionControl.Size = new System.Drawing.Size(213, 288);
			this.soundSelectionControl.TabIndex = 4;
			// 
			// rightSplitter
			// 
			this.rightSplitter.Location = new System.Drawing.Point(360, 0);
			this.rightSplitter.Name = "rightSplitter";
			this.rightSplitter.Size = new System.Drawing.Size(3, 288);
			this.rightSplitter.TabIndex = 3;
			this.rightSplitter.TabStop = false;
			// 
			// soundAndPhraseControl
			// 
			this.soundAndPhraseControl.Dock = System.Windows.Forms.DockStyle.Left;
			this.soundAndPhraseControl.Location = new System.Drawing.Point(91, 0);
			this.soundAndPhraseControl.Name = "soundAndPhraseControl";
			this.soundAndPhraseControl.Size = new System.Drawing.Size(269, 288);
			this.soundAndPhraseControl.TabIndex = 2;
			// 
			// leftSplitter
			// 
			this.leftSplitter.Location = new System.Drawing.Point(88, 0);
			this.leftSplitter.Name = "leftSplitter";
			this.leftSplitter.Size = new System.Drawing.Size(3, 288);
			this.leftSplitter.TabIndex = 1;
			this.leftSplitter.TabStop = false;
			// 
			// voicesListView
			// 
			this.voicesListView.ContextMenu = this.voiceListContextMenu;
			this.voicesListView.Dock = System.Windows.Forms.DockStyle.Left;
			this.voicesListView.HideSelection = false;
			this.voicesListView.MultiSelect = false;
			this.voicesListView.Name = "voicesListView";
			this.voicesListView.Size = new System.Drawing.Size(88, 288);
			this.voicesListView.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.voicesListView.TabIndex = 0;
			this.voicesListView.View = System.Windows.Forms.View.List;
			this.voicesListView.SelectedIndexChanged += new System.EventHandler(this.voicesListView_SelectedIndexChanged);
			// 
			// voiceListContextMenu
			// 
			this.voiceListContextMenu.Popup += new System.EventHandler(this.voiceListContextMenu_Popup);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Voice";
			// 
			// ModificationBaseControl
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.voicesGroupBox,
																		  this.authorTextBox,
																		  this.authorLabel,
																		  this.forceVariationCheckbox,
																		  this.commentTextBox,
																		  this.commentTextLabel,
																		  this.variationNumber,
																		  this.idLabel,
																		  this.IdTextBox});
			this.Name = "ModificationBaseControl";
			this.Size = new System.Drawing.Size(608, 440);
			((System.ComponentModel.ISupportInitialize)(this.variationNumber)).EndInit();
			this.voicesGroupBox.ResumeLayout(false);
			this.voicesPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void enableModificationCheckbox_CheckedChanged(object sender, System.EventArgs e)
		{
		
		}

		private void IdTextBox_TextChanged(object sender, System.EventArgs e)
		{
			modificationBase.PhraseId = IdTextBox.Text;

			// The write above happens even while ignoreChanges is set, since the setter fills the
			// controls with the object's own values; only the dirty flag is suppressed.
			if (ignoreChanges == false)
				MainForm.IsDirty = true;
		}

		private void forceVariationCheckbox_CheckedChanged(object sender, System.EventArgs e)
		{
			modificationBase.UseVariation = forceVariationCheckbox.Checked;
			// The number box is editable only while the variation is forced; PhraseVariation keeps
			// its value when the box is unchecked.
			variationNumber.Enabled = forceVariationCheckbox.Checked;

			if (ignoreChanges == false)
				MainForm.IsDirty = true;
		}

		private void commentTextBox_TextChanged(object sender, System.EventArgs e)
		{
			modificationBase.Comment = commentTextBox.Text;

			if (ignoreChanges == false)
				MainForm.IsDirty = true;
		}

		private void authorTextBox_TextChanged(object sender, System.EventArgs e)
		{
			modificationBase.Author = authorTextBox.Text;

			if (ignoreChanges == false)
				MainForm.IsDirty = true;
		}

		private void variationNumber_ValueChanged(object sender, System.EventArgs e)
		{
			int value = (int)variationNumber.Value;

			// Clamped to the control's range 0..15 before the cast to uint, so 20 would be stored
			// as 15 and -3 as 0.
			if (value < 0)
				value = 0;
			if (value > 15)
				value = 15;

			modificationBase.PhraseVariation = (uint)value;

			if (ignoreChanges == false)
				MainForm.IsDirty = true;
		}

		private void voicesListView_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// With no selection nothing changes, so the panels keep showing the last voice.
			if (voicesListView.SelectedIndices.Count > 0)
			{
				// Tag holds the voice's index in VoiceCollection; the list sorts itself by name,
				// so an item's position can differ from that index.
				int index = (int)voicesListView.SelectedItems[0].Tag;
				soundSelectionControl.SelectedVoice = index;
				soundAndPhraseControl.SetVoicePhraseAndSoundSegments(modificationBase.Voices[index], index);
			}
		}
		private void voiceListContextMenu_Popup(object sender, System.EventArgs e)
		{
			// Rebuilt on each opening, and left empty when no voice is selected.
			voiceListContextMenu.MenuItems.Clear();

			if (voicesListView.SelectedIndices.Count > 0)
			{
				ArrayList arrList = new ArrayList();

				for(int i = 0; i < MainForm.GvpHandler.VoiceCollection.Count; i++)
				{
					if (MainForm.GvpHandler.VoiceCollection[i] != voicesListView.SelectedItems[0].Text)
					{
						// Don't add the currently selected voice
						arrList.Add(MainForm.GvpHandler.VoiceCollection[i]);
					}
				}

				arrList.Sort();
			
				// Add new menu list
				foreach(string value in arrList)
				{
					MenuItem newMenuItem = new MenuItem("Copy from: " + value, new EventHandler(OnVoiceListContextMenuClick));
					voiceListContextMenu.MenuItems.Add(newMenuItem);
				}
			}
		}
		/// <summary>
		/// Replaces the selected voice's phrase and sound segments with those of the voice named in
		/// the clicked item, then refreshes the panels through the selection handler.
		/// </summary>
		public void OnVoiceListContextMenuClick(object sender, System.EventArgs e)
		{
			// extract the source voice name from the context menu
			MenuItem selectedItem = (MenuItem)sender;
			// Item text is "Copy from: VOICE2"; splitting at the colon and trimming gives
			// "VOICE2", which the VoiceCollection string indexer turns back into an index.
			string [] temp = selectedItem.Text.Split(':');
			string voice = temp[1].Trim();

			int indexFrom = MainForm.GvpHandler.VoiceCollection[voice];

			// Current selected voice
			int index = (int)voicesListView.SelectedItems[0].Tag;

			// set the selected phrase
			modificationBase.Voices[index].Phrase = modificationBase.Voices[indexFrom].Phrase;

			// Clear the current list of sound segments
			modificationBase.Voices[index].Clear();

			// Copy the list of sound segments
			// Cannot use copy, because adding a sound segment using copy to the list,
			// does not register the event
			foreach(SoundSegment ss in modificationBase.Voices[indexFrom])
			{
				modificationBase.Voices[index].Add(ss.Clone(index));
			}

			// Update the view
			voicesListView_SelectedIndexChanged(sender, e);
		}

		/// <summary>
		/// Set property
		/// </summary>
		public ModificationBase ModificationBase
		{
			set
			{
				// Raised first so the handlers fired by the assignments below update the object
				// without marking the document dirty.
				ignoreChanges = true;

				modificationBase = value;

				// initialise all of your controls from the modification's properties

				IdTextBox.Text = modificationBase.PhraseId;

				forceVariationCheckbox.Checked = modificationBase.UseVariation;
				variationNumber.Enabled = modificationBase.UseVariation;

				commentTextBox.Text = modificationBase.Comment;
				authorTextBox.Text = modificationBase.Author;

				// PhraseVariation must lie within 0..15, the control's range, or setting Value
				// throws.
				variationNumber.Value = modificationBase.PhraseVariation;

				// Assumes the modification already sits in a TreeView whose container control is
				// the MainForm.
				mainForm = (MainForm)modificationBase.TreeView.GetContainerControl();

				// Add the voices only the first time
				if (voicesListView.Items.Count == 0)
				{
					// Voice items come from MainForm.GvpHandler, not from the modification, so
					// they are built on the first assignment and kept afterwards.
					for(int i = 0; i < MainForm.GvpHandler.VoiceCollection.Count; i++)
					{
						ListViewItem itemVoices = new ListViewItem();
						itemVoices.Text = MainForm.GvpHandler.VoiceCollection[i];
						itemVoices.Tag = i;
						voicesListView.Items.Add(itemVoices);
					}

					// Needs VoiceCollection to hold at least one voice.
					if (voicesListView.SelectedIndices.Count == 0)
						voicesListView.Items[0].Selected = true;
				}

				soundSelectionControl.PopulateSoundArray();
				// Called directly because a reused list keeps its old selection and fires no
				// SelectedIndexChanged, yet the panels must show the new modification's voices.
				voicesListView_SelectedIndexChanged(null, null);

				ignoreChanges = false;
			}
			get
			{
				return modificationBase;
			}
		}
	}
}
