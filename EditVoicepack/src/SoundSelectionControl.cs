using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace EditVoicepack
{
	/// <summary>
	/// Lists the sounds of the voicepack, one row per identifier and variation with the phrase of
	/// the selected voice, filtered by the text in the filter box. Add (or a double click) hands
	/// the selected sound, whole, to AddSelectedSoundEvent.
	/// </summary>
	public class SoundSelectionControl : UserControl
	{
		private System.Windows.Forms.Label labelFilter;
		private System.Windows.Forms.TextBox textBoxFilter;
		private System.Windows.Forms.Button buttonAdd;
		private System.Windows.Forms.ListView listViewSounds;
		private System.Windows.Forms.ColumnHeader columnHeaderIdentifier;
		private System.Windows.Forms.ColumnHeader columnHeaderPhrase;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public event AddSelectedSoundDelegate AddSelectedSoundEvent;

		private bool allowEditing = true;

		private int selectedVoice = 0;

		// set once the list has been filled from the voicepack
		private bool filled = false;

		public SoundSelectionControl()
		{
			// This call is required by the Windows.Forms Form Designer.
			InitializeComponent();

			listViewSounds.ListViewItemSorter = new ListViewColumnComparer(0, SortOrder.Ascending);

			// -1 means no width has been stored yet, so the designer width stays.
			if(MainForm.UserPreferences.SoundSelectionControlColWidth1 != -1)
			{
				columnHeaderIdentifier.Width = MainForm.UserPreferences.SoundSelectionControlColWidth1;
			}
			if(MainForm.UserPreferences.SoundSelectionControlColWidth2 != -1)
			{
				columnHeaderPhrase.Width = MainForm.UserPreferences.SoundSelectionControlColWidth2;
			}

			textBoxFilter.Text = MainForm.UserPreferences.SoundSelectionControlFilter;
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
			this.labelFilter = new System.Windows.Forms.Label();
			this.textBoxFilter = new System.Windows.Forms.TextBox();
			this.buttonAdd = new System.Windows.Forms.Button();
			this.listViewSounds = new System.Windows.Forms.ListView();
			this.columnHeaderIdentifier = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderPhrase = new System.Windows.Forms.ColumnHeader();
			this.SuspendLayout();
			// 
			// labelFilter
			// 
			this.labelFilter.Location = new System.Drawing.Point(0, 4);
			this.labelFilter.Name = "labelFilter";
			this.labelFilter.Size = new System.Drawing.Size(36, 16);
			this.labelFilter.TabIndex = 0;
			this.labelFilter.Text = "&Filter:";
			// 
			// textBoxFilter
			// 
			this.textBoxFilter.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxFilter.Location = new System.Drawing.Point(40, 1);
			this.textBoxFilter.Name = "textBoxFilter";
			this.textBoxFilter.Size = new System.Drawing.Size(210, 20);
			this.textBoxFilter.TabIndex = 1;
			this.textBoxFilter.Text = "";
			this.textBoxFilter.TextChanged += new System.EventHandler(this.textBoxFilter_TextChanged);
			// 
			// buttonAdd
			// 
			this.buttonAdd.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.buttonAdd.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonAdd.Location = new System.Drawing.Point(256, 0);
			this.buttonAdd.Name = "buttonAdd";
			this.buttonAdd.Size = new System.Drawing.Size(58, 23);
			this.buttonAdd.TabIndex = 2;
			this.buttonAdd.Text = "Add";
			this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
			// 
			// listViewSounds
			// 
			this.listViewSounds.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.listViewSounds.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																							 this.columnHeaderIdentifier,
																							 this.columnHeaderPhrase});
			this.listViewSounds.FullRowSelect = true;
			this.listViewSounds.HideSelection = false;
			this.listViewSounds.Location = new System.Drawing.Point(0, 28);
			this.listViewSounds.MultiSelect = false;
			this.listViewSounds.Name = "listViewSounds";
			this.listViewSounds.Size = new System.Drawing.Size(314, 180);
			this.listViewSounds.TabIndex = 3;
			this.listViewSounds.View = System.Windows.Forms.View.Details;
			this.listViewSounds.DoubleClick += new System.EventHandler(this.listViewSounds_DoubleClick);
			this.listViewSounds.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listViewSounds_ColumnClick);
			// 
			// columnHeaderIdentifier
			// 
			this.columnHeaderIdentifier.Text = "Identifier";
			this.columnHeaderIdentifier.Width = 130;
			// 
			// columnHeaderPhrase
			// 
			this.columnHeaderPhrase.Text = "Phrase";
			this.columnHeaderPhrase.Width = 160;
			// 
			// SoundSelectionControl
			// 
			this.Controls.Add(this.listViewSounds);
			this.Controls.Add(this.buttonAdd);
			this.Controls.Add(this.textBoxFilter);
			this.Controls.Add(this.labelFilter);
			this.Name = "SoundSelectionControl";
			this.Size = new System.Drawing.Size(314, 208);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Enables adding sounds; the list and the filter stay usable either way.
		/// </summary>
		public bool AllowEditing
		{
			get
			{
				return allowEditing;
			}
			set
			{
				allowEditing = value;
				buttonAdd.Enabled = value;
			}
		}

		/// <summary>
		/// The index of the voice in the voicepack's voice collection whose phrases are listed.
		/// </summary>
		public int SelectedVoice
		{
			set
			{
				if(filled && value == selectedVoice)
				{
					return;
				}
				selectedVoice = value;
				FillList();
			}
		}

		public void StorePreferences()
		{
			MainForm.UserPreferences.SoundSelectionControlFilter = textBoxFilter.Text;
			MainForm.UserPreferences.SoundSelectionControlColWidth1 = columnHeaderIdentifier.Width;
			MainForm.UserPreferences.SoundSelectionControlColWidth2 = columnHeaderPhrase.Width;
		}

		/// <summary>
		/// Rebuilds the list from the voicepack: every variation of every identifier whose
		/// identifier text or phrase contains the filter text (ignoring case). Nothing happens
		/// until the voicepack has been loaded.
		/// </summary>
		private void FillList()
		{
			GvpHandler gvpHandler = MainForm.GvpHandler;
			if(gvpHandler == null)
			{
				return;
			}

			string filter = textBoxFilter.Text.ToUpper();
			ArrayList items = new ArrayList();
			foreach(GvpIdentifier identifier in gvpHandler.IdentifierCollection)
			{
				for(int variation = 0; variation < identifier.Count; variation++)
				{
					string phrase = identifier[variation][selectedVoice].Phrase;
					if(filter.Length == 0 || identifier.Text.ToUpper().IndexOf(filter) >= 0 || phrase.ToUpper().IndexOf(filter) >= 0)
					{
						ListViewItem item = new ListViewItem(new string[] {identifier.Text, phrase});
						// The identifier text is in the first column; the variation goes in the tag.
						item.Tag = variation;
						items.Add(item);
					}
				}
			}

			listViewSounds.BeginUpdate();
			listViewSounds.Items.Clear();
			listViewSounds.Items.AddRange((ListViewItem[])items.ToArray(typeof(ListViewItem)));
			listViewSounds.EndUpdate();

			filled = true;
		}

		/// <summary>
		/// Raises AddSelectedSoundEvent with a segment spanning the whole selected sound of the
		/// selected voice.
		/// </summary>
		private void AddSelectedSound()
		{
			if(!allowEditing || listViewSounds.SelectedItems.Count == 0)
			{
				return;
			}

			ListViewItem item = listViewSounds.SelectedItems[0];
			int variation = (int)item.Tag;
			GvpIdentifier identifier = MainForm.GvpHandler.IdentifierCollection[item.Text];
			WaveFile waveFile = new WaveFile(identifier[variation][selectedVoice].WaveFileData);

			SoundSegment segment = new SoundSegment();
			segment.Identifier = identifier.Text;
			segment.Variation = variation;
			segment.StartSample = 0;
			segment.EndSample = waveFile.SampleLength - 1;

			if(AddSelectedSoundEvent != null)
			{
				AddSelectedSoundEvent(segment);
			}
		}

		private void textBoxFilter_TextChanged(object sender, System.EventArgs e)
		{
			FillList();
		}

		private void buttonAdd_Click(object sender, System.EventArgs e)
		{
			AddSelectedSound();
		}

		private void listViewSounds_DoubleClick(object sender, System.EventArgs e)
		{
			AddSelectedSound();
		}

		/// <summary>
		/// Sorts by the clicked column; a second click on the same column reverses the order.
		/// </summary>
		private void listViewSounds_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
		{
			SortOrder sortOrder = SortOrder.Ascending;
			ListViewColumnComparer comparer = listViewSounds.ListViewItemSorter as ListViewColumnComparer;
			if(comparer != null && comparer.ColumnIndex == e.Column && comparer.SortOrder == SortOrder.Ascending)
			{
				sortOrder = SortOrder.Descending;
			}
			listViewSounds.ListViewItemSorter = new ListViewColumnComparer(e.Column, sortOrder);
		}
	}
}
