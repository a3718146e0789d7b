/*
 * A Windows Forms control that edits one voice of a modification: its phrase, its ordered sound
 * segments (each shown as a WaveSelectControl in a scrolling panel) and named markers placed on a
 * combined wave built from those segments. SetData loads a voice, rebuilds the segment controls,
 * plays the combined audio and refreshes the marker view. Later edits write straight into the
 * Voice object and mark the owning ModificationControl dirty. Phrase edits and appended or deleted
 * segments also raise PerformValidation. SoundPlayer plays in-memory wave images through winmm
 * sndPlaySound and keeps the current buffer pinned until the next Play, Repeat or Stop.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Resources;
using System.Text.RegularExpressions;
using System.Web;

namespace EditVoicepack
{
	public class SoundAndPhraseControl: System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Label labelPhrase;

		#region Private member data
		
		private PerformValidationDelegate performValidation;

		#region Private event accessor methods

		/// <summary>
		/// Subscribers are kept in performValidation, which is raised after segments are appended,
		/// deleted or the phrase changes. Add and remove are synchronized on the instance.
		/// </summary>
		internal event PerformValidationDelegate PerformValidation
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add   {performValidation += value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {performValidation -= value;}
		}

		#endregion

		private System.Windows.Forms.TextBox textBoxPhrase;
		private ModificationControl	modificationControl = null;

		/// <summary>
		/// Held true while SetData fills the controls, so the phrase TextChanged handler and
		/// selection changes from newly built segment controls do not mark the modification dirty.
		/// </summary>
		private bool			ignoreDirty = false;

		/// <summary>
		/// voice and modification are the data currently shown; SetData compares against them to
		/// decide whether a rebuild is needed.
		/// </summary>
		private Voice			voice = null;
		private Modification	modification = null;
		private bool			allowEditing = true;

		/// <summary>
		/// The segment control that was under the cursor when its context menu opened; OnMoveUp,
		/// OnMoveDown and OnDelete act on this control.
		/// </summary>
		private WaveSelectControl waveSelectControl = null;

		private System.Windows.Forms.Panel				panel;
		private System.Windows.Forms.ImageList			imageListBigPlayButtons;
		private System.ComponentModel.IContainer	components;
		private System.Windows.Forms.ToolTip				toolTip;
		private System.Windows.Forms.ImageList imageListLockPhraseButton;
		private System.Windows.Forms.ToolBar						toolBar;
		private System.Windows.Forms.ToolBarButton				toolBarButtonLockPhrase;
		private WaveSelectControl markerWaveSelectControl;
		private System.Windows.Forms.GroupBox						groupBox1;
		private System.Windows.Forms.TextBox markerNameTextBox;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.GroupBox						groupBox2;
		private System.Windows.Forms.Button deleteMarkerButton;

		/// <summary>
		/// Set while the selected-marker handler fills markerNameTextBox, so that programmatic text
		/// is not written back as a rename.
		/// </summary>
		private bool			ignoreMarkerNameChanges = false;
		#endregion

		public SoundAndPhraseControl()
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
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}
		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof (SoundAndPhraseControl));
			this.labelPhrase = new System.Windows.Forms.Label();
			this.textBoxPhrase = new System.Windows.Forms.TextBox();
			this.panel = new System.Windows.Forms.Panel();
			this.imageListBigPlayButtons = new System.Windows.Forms.ImageList(this.components);
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.imageListLockPhraseButton = new System.Windows.Forms.ImageList(this.components);
			this.toolBar = new System.Windows.Forms.ToolBar();
			this.toolBarButtonLockPhrase = new System.Windows.Forms.ToolBarButton();
			this.markerWaveSelectControl = new EditVoicepack.WaveSelectControl();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.markerNameTextBox = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.deleteMarkerButton = new System.Windows.Forms.Button();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// labelPhrase
			// 
			this.labelPhrase.Location = new System.Drawing.Point(0, 4);
			this.labelPhrase.Name = "labelPhrase";
			this.labelPhrase.Size = new System.Drawing.Size(48, 16);
			this.labelPhrase.TabIndex = 0;
			this.labelPhrase.Text = "&Phrase:";
			// 
			// textBoxPhrase
			// 
			this.textBoxPhrase.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.textBoxPhrase.Location = new System.Drawing.Point(48, 1);
			this.textBoxPhrase.Name = "textBoxPhrase";
			this.textBoxPhrase.Size = new System.Drawing.Size(152, 20);
			this.textBoxPhrase.TabIndex = 1;
			this.textBoxPhrase.Text = "";
			this.toolTip.SetToolTip(this.textBoxPhrase, "The phrase used for this voice in the ATC window in Flight Simulator.");
			this.textBoxPhrase.TextChanged += new System.EventHandler(this.textBoxPhrase_TextChanged);
			// 
			// panel
			// 
			this.panel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.panel.AutoScroll = true;
			this.panel.Location = new System.Drawing.Point(8, 16);
			this.panel.Name = "panel";
			this.panel.Size = new System.Drawing.Size(208, 120);
			this.panel.TabIndex = 7;
			// 
			// imageListBigPlayButtons
			// 
			this.imageListBigPlayButtons.ImageSize = new System.Drawing.Size(48, 16);
			this.imageListBigPlayButtons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListBigPlayButtons.ImageStream")));
			this.imageListBigPlayButtons.TransparentColor = System.Drawing.Color.White;
			// 
			// imageListLockPhraseButton
			// 
			this.imageListLockPhraseButton.ImageSize = new System.Drawing.Size(16, 16);
			this.imageListLockPhraseButton.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListLockPhraseButton.ImageStream")));
			this.imageListLockPhraseButton.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// toolBar
			// 
			this.toolBar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.toolBar.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
			this.toolBar.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																																					 this.toolBarButtonLockPhrase});
			this.toolBar.Divider = false;
			this.toolBar.Dock = System.Windows.Forms.DockStyle.None;
			this.toolBar.DropDownArrows = true;
			this.toolBar.ImageList = this.imageListLockPhraseButton;
			this.toolBar.Location = new System.Drawing.Point(200, 0);
			this.toolBar.Name = "toolBar";
			this.toolBar.ShowToolTips = true;
			this.toolBar.Size = new System.Drawing.Size(24, 26);
			this.toolBar.TabIndex = 2;
			this.toolBar.Wrappable = false;
			this.toolBar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar_ButtonClick);
			// 
			// toolBarButtonLockPhrase
			// 
			this.toolBarButtonLockPhrase.ImageIndex = 1;
			this.toolBarButtonLockPhrase.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			this.toolBarButtonLockPhrase.ToolTipText = "Locks the phrases across all voices.";
			// 
			// markerWaveSelectControl
			// 
			this.markerWaveSelectControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.markerWaveSelectControl.EditMarkers = true;
			this.markerWaveSelectControl.EditSelection = false;
			this.markerWaveSelectControl.Location = new System.Drawing.Point(8, 16);
			this.markerWaveSelectControl.Name = "markerWaveSelectControl";
			this.markerWaveSelectControl.SelectedWaveMarkerIndex = -1;
			this.markerWaveSelectControl.Size = new System.Drawing.Size(208, 64);
			this.markerWaveSelectControl.TabIndex = 4;
			this.markerWaveSelectControl.ZoomFactor = 1;
			this.markerWaveSelectControl.WaveSelectedMarkerChanged += new EditVoicepack.WaveSelectionChangedDelegate(this.markerWaveSelectControl_WaveSelectedMarkerChanged);
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox1.Controls.Add(this.deleteMarkerButton);
			this.groupBox1.Controls.Add(this.markerNameTextBox);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Controls.Add(this.markerWaveSelectControl);
			this.groupBox1.Location = new System.Drawing.Point(0, 32);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(224, 120);
			this.groupBox1.TabIndex = 3;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Markers";
			// 
			// markerNameTextBox
			// 
			this.markerNameTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.markerNameTextBox.Enabled = false;
			this.markerNameTextBox.Location = new System.Drawing.Point(56, 88);
			this.markerNameTextBox.Name = "markerNameTextBox";
			this.markerNameTextBox.Size = new System.Drawing.Size(112, 20);
			this.markerNameTextBox.TabIndex = 6;
			this.markerNameTextBox.Text = "";
			this.markerNameTextBox.TextChanged += new System.EventHandler(this.markerNameTextBox_TextChanged);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 92);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(48, 16);
			this.label1.TabIndex = 5;
			this.label1.Text = "Marker:";
			// 
			// groupBox2
			// 
			this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox2.Controls.Add(this.panel);
			this.groupBox2.Location = new System.Drawing.Point(0, 160);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(224, 144);
			this.groupBox2.TabIndex = 8;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Sound Segments";
			// 
			// deleteMarkerButton
			// 
			this.deleteMarkerButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.deleteMarkerButton.Enabled = false;
			this.deleteMarkerButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.deleteMarkerButton.Location = new System.Drawing.Point(168, 88);
			this.deleteMarkerButton.Name = "deleteMarkerButton";
			this.deleteMarkerButton.Size = new System.Drawing.Size(48, 23);
			this.deleteMarkerButton.TabIndex = 7;
			this.deleteMarkerButton.Text = "Delete";
			this.deleteMarkerButton.Click += new System.EventHandler(this.deleteMarkerButton_Click);
			// 
			// SoundAndPhraseControl
			// 
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.textBoxPhrase);
			this.Controls.Add(this.labelPhrase);
			this.Controls.Add(this.toolBar);
			this.Name = "SoundAndPhraseControl";
			this.Size = new System.Drawing.Size(224, 304);
			this.groupBox1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Needs modificationControl, which is set only by SetData.
		/// </summary>
		private void SetDirty()
		{
			if (!ignoreDirty)
				modificationControl.SetDirty(true);
		}

		public void SetData(ModificationControl modificationControl, string voiceName, bool allowEditing)
		{
			// On the first call modification is null, so ReferenceEquals fails and the ||
			// short-circuits before the still-null voice is read. A repeat call for the same
			// modification and voice does nothing, including any change to allowEditing.
			if (!object.ReferenceEquals(modificationControl.Modification, this.modification) || voiceName != this.voice.Name)
			{
				ignoreDirty = true;
				this.modificationControl = modificationControl;
				this.modification = modificationControl.Modification;
				this.voice = modificationControl.Modification.Voices[voiceName];

				// Disposing a WinForms control removes it from its parent, so index 0 always holds
				// the next control and the loop ends. Focus is moved to the phrase box first so it
				// is not lost with the disposed control.
				while (panel.Controls.Count > 0)
				{
					if (panel.Controls[0].Focused)
						textBoxPhrase.Focus();
					panel.Controls[0].Dispose();
				}

				textBoxPhrase.Text = this.voice.Phrase;
				textBoxPhrase.Enabled = allowEditing;
				this.allowEditing = allowEditing;


				// Segments whose identifier is unknown are collected and removed after the loop,
				// because removing from the list during the foreach would break the enumerator.
				ArrayList inconsistentVariations = new ArrayList();
				foreach (SoundSegment segment in this.voice.SoundSegments)
				{
					if (!AppendSegmentControl(segment))
						inconsistentVariations.Add(segment);
				}

				// Remove inconsistent variations
				foreach (SoundSegment segment in inconsistentVariations)
					voice.SoundSegments.Remove(segment);

				if (this.voice.SoundSegments.Count > 0)
				{
					byte[] waveFileData = MainForm.GvpHandler.GetAdpcmData(this.voice.SoundSegments, this.voice.Name, this.voice.WaveMarkers);
					SoundPlayer.Play(waveFileData);
				}

				// The lock button starts pushed only when every voice already shares one phrase.
				if (PhrasesIdentical())
					toolBarButtonLockPhrase.Pushed = true;
				else
					toolBarButtonLockPhrase.Pushed = false;

				SetPhraseLockIcon();

				toolBarButtonLockPhrase.Enabled = allowEditing;

				this.markerWaveSelectControl.Enabled = allowEditing;

				// Cleared before the marker refresh, so marker changes made from there on count as
				// edits.
				ignoreDirty = false;

				UpdateMarkerWaveDisplay();
			}
		}

		/// <summary>
		/// Compares every phrase with the first one; with zero or one voice the result is true.
		/// </summary>
		private bool PhrasesIdentical()
		{
			string phrase = null;
			foreach (Voice voice in this.modification.Voices)
			{
				if (phrase == null)
					phrase = voice.Phrase;
				else if (phrase != voice.Phrase)
					return false;
			}

			return true;
		}

		/// <summary>
		/// Returns false, adding nothing, when the segment's identifier is unknown. Otherwise it
		/// clamps the segment into the wave and mutates it. For example, with a wave of 1000
		/// samples, an EndSample of 1500 becomes 999, and a StartSample of 1200 then becomes 999.
		/// The selection is set before WaveSelectionChanged is subscribed, so this setup does not
		/// call OnWaveSelectionChanged.
		/// </summary>
		public bool AppendSegmentControl(SoundSegment segment)
		{
			GvpIdentifier identifier = MainForm.GvpHandler.IdentifierCollection[segment.Identifier];
			if (identifier == null)
				return false;

			WaveSelectControl waveSelectControl = new WaveSelectControl();
			waveSelectControl.WaveControlContextMenuPopup += new EditVoicepack.WaveControlContextMenuPopupDelegate(this.OnWaveControlPopup);
			
			ContextMenu contextMenuWaveControls = new ContextMenu();
			contextMenuWaveControls.Popup += new EventHandler(this.contextMenuWaveControls_Popup);
			
			waveSelectControl.ContextMenu = contextMenuWaveControls;

			waveSelectControl.Enabled = this.allowEditing;
			waveSelectControl.Height = 64;
			waveSelectControl.SetWaveData(identifier[segment.Variation][MainForm.GvpHandler.VoiceCollection[voice.Name]].WaveFileData);
			if (segment.EndSample > waveSelectControl.WaveFile.SampleLength - 1)
				segment.EndSample = waveSelectControl.WaveFile.SampleLength - 1;
			if (segment.StartSample > segment.EndSample)
				segment.StartSample = segment.EndSample;
			waveSelectControl.SelectionStart = segment.StartSample;
			waveSelectControl.SelectionEnd = segment.EndSample;
			waveSelectControl.Tag = segment;
			waveSelectControl.WaveSelectionChanged += new EditVoicepack.WaveSelectionChangedDelegate(this.OnWaveSelectionChanged);
			waveSelectControl.Dock = DockStyle.Top;
			panel.Controls.Add(waveSelectControl);
			// With DockStyle.Top, child index 0 is docked last and so sits at the bottom. The
			// screen order therefore follows list order, and child index is the reverse of list
			// index: for three segments, list 0,1,2 are children 2,1,0.
			panel.Controls.SetChildIndex(waveSelectControl, 0);

			return true;
		}

		/// <summary>
		/// The control is built first and the segment is then appended to the voice, keeping the
		/// reversed index mapping used by OnDelete and SwapControls.
		/// </summary>
		public void AppendSegment(SoundSegment segment)
		{
			AppendSegmentControl(segment);
			voice.SoundSegments.Add(segment);
			SetDirty();
			UpdateMarkerWaveDisplay();
			if (performValidation != null)
				performValidation(this);
		}

		private void textBoxPhrase_TextChanged(object sender, System.EventArgs e)
		{
			SetDirty();
			// An ASCII round trip replaces non-ASCII characters with '?'. Assigning the result
			// re-enters this handler, which then finds the text unchanged.
			string validPhrase = System.Text.Encoding.ASCII.GetString(System.Text.Encoding.ASCII.GetBytes(textBoxPhrase.Text));
			if (validPhrase != textBoxPhrase.Text)
				textBoxPhrase.Text = validPhrase;
			// While locked, every voice in the modification receives the same phrase.
			if (toolBarButtonLockPhrase.Pushed)
			{
				foreach (Voice v in modification.Voices)
					v.Phrase = textBoxPhrase.Text;
			}
			else
				voice.Phrase = textBoxPhrase.Text;

			// The phrase does not change the wave, so only the marker-editing switch is
			// re-evaluated.
			UpdateMarkerWaveDisplay(true);
			if (performValidation != null)
				performValidation(this);
		}
		
		/// <summary>
		/// Copies the control's selection into the SoundSegment stored in its Tag.
		/// </summary>
		private void OnWaveSelectionChanged(object sender)
		{
			if (!ignoreDirty)
			{
				SetDirty();
				WaveSelectControl waveSelectControl = (WaveSelectControl)sender;
				SoundSegment segment = (SoundSegment)waveSelectControl.Tag;
				segment.StartSample = waveSelectControl.SelectionStart;
				segment.EndSample = waveSelectControl.SelectionEnd;
				UpdateMarkerWaveDisplay();
			}
		}

		/// <summary>
		/// Adds Move Up, Move Down and Delete after any existing items, with a separator before
		/// them if the menu is not empty. indexMove records where Move Up lands. A higher child
		/// index is higher on screen, so Move Up is disabled for the top control and Move Down for
		/// the bottom one.
		/// </summary>
		private void OnWaveControlPopup(ContextMenu menu)
		{
			waveSelectControl =	(WaveSelectControl)panel.GetChildAtPoint(panel.PointToClient(Cursor.Position));
			if (waveSelectControl != null)
			{
				if (menu.MenuItems.Count > 0)
					menu.MenuItems.Add(new MenuItem("-"));

				int indexMove = menu.MenuItems.Count;
				menu.MenuItems.Add(new MenuItem("Move Up", new EventHandler(this.OnMoveUp)));

				menu.MenuItems.Add(new MenuItem("Move Down", new EventHandler(this.OnMoveDown)));
				menu.MenuItems.Add(new MenuItem("-"));
				menu.MenuItems.Add(new MenuItem("Delete", new EventHandler(this.OnDelete)));

				int index = panel.Controls.GetChildIndex(waveSelectControl);
				menu.MenuItems[indexMove].Enabled = index < panel.Controls.Count-1;
				menu.MenuItems[indexMove+1].Enabled = index > 0;
			}
		}

		private void contextMenuWaveControls_Popup(object sender, System.EventArgs e)
		{
			ContextMenu menu = (ContextMenu)sender;

			OnWaveControlPopup(menu);
		}

		/// <summary>
		/// SwapControls(index) exchanges this control with the one above it; OnMoveDown passes
		/// index-1 to exchange it with the one below.
		/// </summary>
		private void OnMoveUp(object sender, System.EventArgs e)
		{
			int index = panel.Controls.GetChildIndex(waveSelectControl);
			SwapControls(index);
		}

		private void OnMoveDown(object sender, System.EventArgs e)
		{
			int index = panel.Controls.GetChildIndex(waveSelectControl);
			SwapControls(index-1);
		}

		private void OnDelete(object sender, System.EventArgs e)
		{
			int index = panel.Controls.GetChildIndex(waveSelectControl);
			panel.Controls.RemoveAt(index);

			// panel child index 0 is at the bottom
			index = panel.Controls.Count-index;
			voice.SoundSegments.RemoveAt(index);

			SetDirty();
			UpdateMarkerWaveDisplay();
			if (performValidation != null)
				performValidation(this);
		}

		/// <summary>
		/// Moves child firstIndex+1 down to firstIndex, exchanging the pair. The pair's upper
		/// control maps to list index Count-(firstIndex+1)-1. For example, with three controls and
		/// firstIndex 1, 3-2-1 gives list index 0. This path does not raise PerformValidation.
		/// </summary>
		private void SwapControls(int firstIndex)
		{
			panel.Controls.SetChildIndex(panel.Controls[firstIndex+1], firstIndex);

			// panel child index 0 is at the bottom
			firstIndex = panel.Controls.Count-(firstIndex+1)-1;
			voice.SoundSegments.Swap(firstIndex);

			SetDirty();
			UpdateMarkerWaveDisplay();
		}

		private void toolBar_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			// Turning the lock on when phrases differ needs confirmation. OK reuses the
			// TextChanged handler to copy the current phrase to every voice; Cancel un-pushes the
			// button.
			if (toolBarButtonLockPhrase.Pushed && !PhrasesIdentical())
			{
				string phrase = "";
				if (textBoxPhrase.Text != "")
					phrase = " (" + textBoxPhrase.Text + ")";
				
				if (MessageBox.Show(this, 
					string.Format("All phrases will be changed to match the current phrase{0}.", phrase),
					"EditVoicepack", MessageBoxButtons.OKCancel, 
					MessageBoxIcon.Warning) == DialogResult.OK)
					textBoxPhrase_TextChanged(this, null);
				else
					toolBarButtonLockPhrase.Pushed = false;
			}

			SetPhraseLockIcon();
		}

		private void SetPhraseLockIcon()
		{
			// Image 0 shows the locked state and image 1 the unlocked state.
			if (toolBarButtonLockPhrase.Pushed)
				toolBarButtonLockPhrase.ImageIndex = 0;
			else
				toolBarButtonLockPhrase.ImageIndex = 1;
		}

		private void UpdateMarkerWaveDisplay()
		{
			UpdateMarkerWaveDisplay(false);
		}

		/// <summary>
		/// Marker editing is enabled only if some segment has StartSample &lt; EndSample, editing
		/// is allowed, and the phrase holds at least one character between angle brackets, such as
		/// "Cleared &lt;runway&gt;". Unless leaveWaveUnchanged is set, the combined wave is
		/// rebuilt, or cleared when no segment selects any samples.
		/// </summary>
		private void UpdateMarkerWaveDisplay(bool leaveWaveUnchanged)
		{
			bool enableMarkerEditing = false;
			bool wavePopulatedWithSegments = false;
			foreach (SoundSegment segment in this.voice.SoundSegments)
			{
				if (segment.StartSample < segment.EndSample)
				{
					enableMarkerEditing = true;
					wavePopulatedWithSegments = true;
					break;
				}
			}
			if (!this.allowEditing)
				enableMarkerEditing = false;
			if (!Regex.IsMatch(textBoxPhrase.Text, @"\<.+\>"))
				enableMarkerEditing = false;

			if (!leaveWaveUnchanged)
			{
				if (wavePopulatedWithSegments)
				{
					// Handlers are detached from the old wave's markers before the wave is
					// replaced, so the old markers stop calling back and a later refresh does not
					// subscribe twice.
					if (this.markerWaveSelectControl.WaveFile != null)
					{
						markerWaveSelectControl.WaveFile.WaveMarkers.MarkerAdded -= new System.EventHandler(this.WaveMarkers_MarkerAdded);
						markerWaveSelectControl.WaveFile.WaveMarkers.MarkerRemoved -= new System.EventHandler(this.WaveMarkers_MarkerRemoved);
						foreach (WaveMarker marker in markerWaveSelectControl.WaveFile.WaveMarkers)
						{
							marker.PositionChanged -= new System.EventHandler(this.marker_PositionChanged);
						}
					}

					byte[] waveFileData = MainForm.GvpHandler.GetAdpcmData(this.voice.SoundSegments, this.voice.Name, this.voice.WaveMarkers);
					markerWaveSelectControl.SetWaveData(waveFileData);
					// Remove markers which don't fit inside the new wave
					for (int index=this.voice.WaveMarkers.Count-1; index>=0; index--)
					{
						if (this.voice.WaveMarkers[index].Position >= markerWaveSelectControl.WaveFile.SampleLength)
						{
							this.voice.WaveMarkers.RemoveAt(index);
							markerWaveSelectControl.WaveFile.WaveMarkers.RemoveAt(index);
						}
					}
					markerWaveSelectControl.WaveFile.WaveMarkers.MarkerAdded += new System.EventHandler(this.WaveMarkers_MarkerAdded);
					markerWaveSelectControl.WaveFile.WaveMarkers.MarkerRemoved += new System.EventHandler(this.WaveMarkers_MarkerRemoved);
					foreach (WaveMarker marker in markerWaveSelectControl.WaveFile.WaveMarkers)
					{
						marker.PositionChanged += new System.EventHandler(this.marker_PositionChanged);
					}
				}
				else
				{
					markerWaveSelectControl.SetWaveFile(null);
				}
			}

			this.markerWaveSelectControl.EditMarkers = enableMarkerEditing;

		}

		private void WaveMarkers_MarkerAdded(object sender, EventArgs e)
		{
			// New markers get a position handler so that moves are mirrored into the voice.
			WaveMarker marker = (WaveMarker)((CollectionAlteredEventArgs)e).Obj;
			marker.PositionChanged += new System.EventHandler(this.marker_PositionChanged);
			UpdateMarkers();
			SetDirty();
		}

		private void marker_PositionChanged(object sender, EventArgs e) 
		{
			UpdateMarkers();
			SetDirty();
		}

		private void WaveMarkers_MarkerRemoved(object sender, EventArgs e)
		{
			CollectionAlteredEventArgs args = (CollectionAlteredEventArgs)e;
			// Keeps the selection on the same marker. If selection is 3 and marker 1 is removed,
			// it becomes 2; if the selected marker itself is removed, it becomes -1.
			if (this.markerWaveSelectControl.SelectedWaveMarkerIndex == args.Index)
				this.markerWaveSelectControl.SelectedWaveMarkerIndex = -1;
			else if (this.markerWaveSelectControl.SelectedWaveMarkerIndex > args.Index)
				this.markerWaveSelectControl.SelectedWaveMarkerIndex--;
			WaveMarker marker = (WaveMarker)args.Obj;
			marker.PositionChanged -= new System.EventHandler(this.marker_PositionChanged);
			UpdateMarkers();
			SetDirty();
		}

		/// <summary>
		/// Rebuilds the voice's markers as new copies of the displayed ones, then refreshes the
		/// name box and Delete button.
		/// </summary>
		private void UpdateMarkers()
		{
			this.voice.WaveMarkers.Clear();
			foreach (WaveMarker marker in markerWaveSelectControl.WaveFile.WaveMarkers)
			{
				this.voice.WaveMarkers.Add( new WaveMarker(marker.Position, marker.Name) );
			}
			markerWaveSelectControl_WaveSelectedMarkerChanged(null);
		}

		private void markerWaveSelectControl_WaveSelectedMarkerChanged(object sender) 
		{
			ignoreMarkerNameChanges = true;
			if (this.markerWaveSelectControl.SelectedWaveMarkerIndex == -1)
			{
				this.markerNameTextBox.Enabled = false;
				this.deleteMarkerButton.Enabled = false;
				this.markerNameTextBox.Text = "";
			}
			else
			{
				this.markerNameTextBox.Enabled = true;
				this.deleteMarkerButton.Enabled = true;
				// Reads the name from voice.WaveMarkers, relying on its indices matching the
				// displayed markers.
				this.markerNameTextBox.Text = this.voice.WaveMarkers[this.markerWaveSelectControl.SelectedWaveMarkerIndex].Name;
			}
			ignoreMarkerNameChanges = false;
		}

		private void markerNameTextBox_TextChanged(object sender, System.EventArgs e)
		{
			if (!ignoreMarkerNameChanges)
			{
				int index = this.markerWaveSelectControl.SelectedWaveMarkerIndex;
				// An empty or blank name is not applied, so the marker keeps its old name while
				// the box shows blank. Validation is requested on every change, including
				// programmatic ones.
				string name = this.markerNameTextBox.Text.Trim();
				if (index >= 0 && name.Length > 0)
				{
					markerWaveSelectControl.WaveFile.WaveMarkers[index].Name = name;
					this.voice.WaveMarkers[index].Name = name;
				}
			}
			this.modificationControl.ValidationRequired(this);
		}

		private void deleteMarkerButton_Click(object sender, System.EventArgs e)
		{
			// The Delete button is enabled only while a marker is selected, so the index is not -1
			// here.
			this.markerWaveSelectControl.WaveFile.WaveMarkers.RemoveAt(markerWaveSelectControl.SelectedWaveMarkerIndex);
			SetDirty();
			UpdateMarkerWaveDisplay();
		}
	}

	public class SoundPlayer
	{
		/// <summary>
		/// SND_ASYNC returns at once, SND_MEMORY treats the argument as an in-memory wave image,
		/// and SND_LOOP repeats until stopped.
		/// </summary>
		const int SND_ASYNC =		1;
		const int SND_MEMORY =		4;
		const int SND_LOOP =			8;
  
		[DllImport("winmm.dll") ] 
		private static extern bool sndPlaySound(byte[] sound, int flags);

		/// <summary>
		/// Invoked once by the next Stop, telling a Repeat caller that its loop has ended.
		/// </summary>
		private static RepeatPlayStoppedDelegate stopCallback;

		// The playing image stays pinned until Stop, because SND_ASYNC keeps reading it.
		private static GCHandle playingSound;

		public static void Play( byte[] waveFileData)
		{
			// Stopping first fires any pending callback and frees the previous pin before the new
			// buffer is pinned.
			Stop();
			playingSound = GCHandle.Alloc(waveFileData, GCHandleType.Pinned);
			SoundPlayer.sndPlaySound(waveFileData, SND_MEMORY | SND_ASYNC);
		}

		public static void Repeat( byte[] waveFileData)
		{
			Repeat( waveFileData, null);
		}
		public static void Repeat( byte[] waveFileData, RepeatPlayStoppedDelegate stopCallback)
		{
			Stop();
			SoundPlayer.stopCallback = stopCallback;
			playingSound = GCHandle.Alloc(waveFileData, GCHandleType.Pinned);
			SoundPlayer.sndPlaySound(waveFileData, SND_LOOP | SND_MEMORY | SND_ASYNC);
		}

		public static void Stop()
		{
			if (stopCallback != null)
			{
				stopCallback();
				stopCallback = null;
			}
			// A null sound stops current playback; the pin is freed only afterwards, so the buffer
			// is not released while it is still being read.
			SoundPlayer.sndPlaySound(null, 0);
			if (playingSound.IsAllocated)
				playingSound.Free();
		}
	}
}
