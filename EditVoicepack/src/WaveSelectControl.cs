/*
 * A user control that puts a WaveDisplayControl inside a panel and adds a scroll bar, zoom buttons
 * and play/repeat buttons. Zooming makes the inner control as wide as the panel times zoomFactor,
 * and the scroll bar shifts it left so the panel shows one window of it. AdjustWaveDisplay
 * recomputes size, scroll range and button states, and it runs after every zoom, resize, scroll or
 * new sound. The repeat button's ImageIndex also holds the repeat state: 2 while looping, 1
 * otherwise. Selection and marker events from the inner control are raised again with this control
 * as sender, and context menus are passed through.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace EditVoicepack
{
	public delegate void AsyncCallbackDelegate(IAsyncResult ar);
	public delegate void NewNodeSelectedDelegate(Control control);
	public delegate void RepeatPlayStoppedDelegate();
	public delegate void WaveControlContextMenuPopupDelegate(ContextMenu menu);
	public delegate void WaveSelectedMarkerChangedDelegate(object sender);
	public delegate void WaveSelectionChangedDelegate(object sender);

	//------------------------------------------------------
	//	WaveSelectControl
	//------------------------------------------------------

	public class WaveSelectControl : UserControl
	{
		private System.Windows.Forms.Panel waveDisplayPanel;
		private WaveDisplayControl waveDisplayControl;
		private System.Windows.Forms.Button zoomIn;
		private System.Windows.Forms.Button zoomOut;
		private System.Windows.Forms.HScrollBar waveDisplayScrollBar;
		private System.Windows.Forms.Button playSelectionButton;
		private System.Windows.Forms.Button repeatSelectionButton;
		private System.Windows.Forms.ImageList buttonImages;

		private System.Windows.Forms.ToolTip toolTip;

		private System.ComponentModel.IContainer components;

		public WaveSelectControl()
		{
			InitializeComponent();

			// containsWaveFile is still false here, so every button and the scroll bar start
			// disabled until a sound is set.
			AdjustWaveDisplay();

			waveDisplayControl.WaveSelectionChanged += OnWaveSelectionChanged;
			waveDisplayControl.WaveSelectedMarkerChanged += 
					OnWaveSelectedMarkerChanged;
			waveDisplayControl.WaveControlContextMenuPopup += 
					OnWaveControlContextMenuPopup;
		}

		/// <summary>
		/// components owns the image list and the tooltip, so disposing it releases both.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = 
					new System.Resources.ResourceManager(typeof(WaveSelectControl));

			this.waveDisplayPanel = new System.Windows.Forms.Panel();
			this.waveDisplayControl = new EditVoicepack.WaveDisplayControl();

			this.waveDisplayScrollBar = new System.Windows.Forms.HScrollBar();
			this.zoomIn = new System.Windows.Forms.Button();
			this.buttonImages = new System.Windows.Forms.ImageList(this.components);
			this.zoomOut = new System.Windows.Forms.Button();
			this.playSelectionButton = new System.Windows.Forms.Button();
			this.repeatSelectionButton = new System.Windows.Forms.Button();

			this.toolTip = new System.Windows.Forms.ToolTip(this.components);

			this.waveDisplayPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// waveDisplayPanel
			// 
			this.waveDisplayPanel.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			this.waveDisplayPanel.Controls.Add(this.waveDisplayControl);
			this.waveDisplayPanel.Location = new System.Drawing.Point(0, 8);
			this.waveDisplayPanel.Name = "waveDisplayPanel";
			this.waveDisplayPanel.Size = new System.Drawing.Size(440, 64);
			this.waveDisplayPanel.TabIndex = 0;

			this.waveDisplayPanel.Resize += 
					new System.EventHandler(this.waveDisplayPanel_Resize);
			// 
			// waveDisplayControl
			// 
			this.waveDisplayControl.BackgroundImage = 
					((System.Drawing.Image)(resources.GetObject("waveDisplayControl.BackgroundImage")));
			this.waveDisplayControl.Location = new System.Drawing.Point(0, 0);
			this.waveDisplayControl.Name = "waveDisplayControl";
			this.waveDisplayControl.Size = new System.Drawing.Size(280, 56);
			this.waveDisplayControl.TabIndex = 0;
			this.waveDisplayControl.TabStop = false;
			// 
			// waveDisplayScrollBar
			// 
			this.waveDisplayScrollBar.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			this.waveDisplayScrollBar.Location = new System.Drawing.Point(32, 72);
			this.waveDisplayScrollBar.Name = "waveDisplayScrollBar";
			this.waveDisplayScrollBar.Size = new System.Drawing.Size(376, 16);
			this.waveDisplayScrollBar.TabIndex = 3;
			toolTip.SetToolTip(waveDisplayScrollBar,
			    "Moves the displayed part of the sound. Right click to move the sound up or down, or to remove it completely.");
			this.waveDisplayScrollBar.ValueChanged += 
					new System.EventHandler(this.waveDisplayScrollBar_ValueChanged);
			// 
			// zoomIn
			// 
			this.zoomIn.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.zoomIn.ImageIndex = 3;
			this.zoomIn.ImageList = this.buttonImages;
			this.zoomIn.Location = new System.Drawing.Point(408, 72);
			this.zoomIn.Name = "zoomIn";
			this.zoomIn.Size = new System.Drawing.Size(16, 16);
			this.zoomIn.TabIndex = 4;
			toolTip.SetToolTip(zoomIn,  "Zoom in.");
			this.zoomIn.Click += new System.EventHandler(this.zoomIn_Click);
			// 
			// buttonImages
			// 
			this.buttonImages.ImageSize = new System.Drawing.Size(16, 16);
			this.buttonImages.ImageStream = 
					((System.Windows.Forms.ImageListStreamer)(resources.GetObject("buttonImages.ImageStream")));
			this.buttonImages.TransparentColor = System.Drawing.Color.White;
			// 
			// zoomOut
			// 
			this.zoomOut.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.zoomOut.ImageIndex = 4;
			this.zoomOut.ImageList = this.buttonImages;
			this.zoomOut.Location = new System.Drawing.Point(424, 72);
			this.zoomOut.Name = "zoomOut";
			this.zoomOut.Size = new System.Drawing.Size(16, 16);
			this.zoomOut.TabIndex = 5;
			toolTip.SetToolTip(zoomOut,  "Zoom out.");
			this.zoomOut.Click += new System.EventHandler(this.zoomOut_Click);
			// 
			// playSelectionButton
			// 
			this.playSelectionButton.Anchor = (AnchorStyles.Left | AnchorStyles.Bottom);
			this.playSelectionButton.ImageIndex = 0;
			this.playSelectionButton.ImageList = this.buttonImages;
			this.playSelectionButton.Location = new System.Drawing.Point(0, 72);
			this.playSelectionButton.Name = "playSelectionButton";
			this.playSelectionButton.Size = new System.Drawing.Size(16, 16);
			this.playSelectionButton.TabIndex = 1;
			toolTip.SetToolTip(playSelectionButton,  "Play the selected part of the sound once.");
			this.playSelectionButton.Click += 
					new System.EventHandler(this.playSelectionButton_Click);
			// 
			// repeatSelectionButton
			// 
			this.repeatSelectionButton.Anchor = (AnchorStyles.Left | AnchorStyles.Bottom);
			this.repeatSelectionButton.ImageIndex = 1;
			this.repeatSelectionButton.ImageList = this.buttonImages;
			this.repeatSelectionButton.Location = new System.Drawing.Point(16, 72);
			this.repeatSelectionButton.Name = "repeatSelectionButton";
			this.repeatSelectionButton.Size = new System.Drawing.Size(16, 16);
			this.repeatSelectionButton.TabIndex = 2;
			toolTip.SetToolTip(repeatSelectionButton, "Play the selected part of the sound repeatedly, untill a new sound is played or this button is pressed again.");
			this.repeatSelectionButton.Click += new System.EventHandler(this.repeatSelectionButton_Click);
			// 
			// WaveSelectControl
			// 
			this.Controls.Add(
				this.repeatSelectionButton);
			this.Controls.Add(this.zoomOut);
			this.Controls.Add(this.zoomIn);
			this.Controls.Add(this.waveDisplayScrollBar);
			this.Controls.Add(this.waveDisplayPanel);
			this.Controls.Add(this.playSelectionButton);
			this.Name = "WaveSelectControl";
			this.Size = new System.Drawing.Size(440, 88);
			this.waveDisplayPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// The value is cached locally for the getter and also pushed down to the display control.
		/// </summary>
		public bool EditSelection
		{
			get { return editSelection; }
			set
			{
				editSelection = value;
				waveDisplayControl.EditSelection = value;
			}
		}
		private bool editSelection = true;

		public bool EditMarkers
		{
			get { return editMarkers; }
			set
			{
				editMarkers = value;
				waveDisplayControl.EditMarkers = value;
			}
		}
		private bool editMarkers = false;

		/// <summary>
		/// Stored only in the display control, with no local copy.
		/// </summary>
		public int SelectedWaveMarkerIndex
		{
			get { return waveDisplayControl.SelectedWaveMarkerIndex; }
			set { waveDisplayControl.SelectedWaveMarkerIndex = value; }
		}

		public int ZoomFactor
		{
			get { return zoomFactor; }
			set
			{
				// Valid range is 1 to 32. The buttons double and halve from 1, so they only
				// produce 1, 2, 4, 8, 16 and 32.
				if (value <= 0)
				{
					throw new System.ArgumentOutOfRangeException(
							"Can't zoom further out.");
				}

				if (value > 32)
				{
					throw new System.ArgumentOutOfRangeException(
							"Can't zoom further in.");
				}

				zoomFactor = value;
				AdjustWaveDisplay();
			}
		}
		private int zoomFactor = 1;

		private bool containsWaveFile = false;

		/// <summary>
		/// Example: panel client width 440 at zoom 4 gives an inner control 1760 wide.
		/// </summary>
		private void AdjustWaveDisplay()
		{
			waveDisplayControl.Size = new System.Drawing.Size(
					waveDisplayPanel.ClientSize.Width * zoomFactor,
					waveDisplayPanel.ClientSize.Height);
			
			if (containsWaveFile)
			{
				if (zoomFactor > 1)
				{
					waveDisplayScrollBar.Enabled = true;
					// Maximum is width-1 and LargeChange is one panel width, so a page step moves
					// exactly one visible window.
					waveDisplayScrollBar.Maximum = 
							waveDisplayControl.Size.Width - 1;
					waveDisplayScrollBar.LargeChange = 
							waveDisplayPanel.Size.Width;
					waveDisplayScrollBar.SmallChange = 
							waveDisplayScrollBar.LargeChange / 5;

					int value = waveDisplayScrollBar.Value;
					// After zooming out, the old offset can point past the end. For example, Value
					// 1300 at zoom 4, then zoom 2: width 880, Maximum 879, so Value is clamped to
					// 879-440=439. Setting Value raises ValueChanged and re-enters this method,
					// but the second pass is already in range and stops.
					if (value > waveDisplayScrollBar.Maximum - 
							waveDisplayPanel.Size.Width)
					{
						value = waveDisplayScrollBar.Maximum - 
								waveDisplayPanel.Size.Width;
						waveDisplayScrollBar.Value = value;
					}

					// A negative x slides the control left, so the panel shows pixels starting at
					// the scroll value.
					waveDisplayControl.Location = new System.Drawing.Point(
						- waveDisplayScrollBar.Value, 0);
				}
				else
				{
					// At zoom 1 the control fits the panel, so there is nothing to scroll.
					waveDisplayScrollBar.Enabled = false;

					waveDisplayControl.Location = new System.Drawing.Point(0, 0);
				}

				// These limits keep the button clicks inside the ZoomFactor range, so a click
				// never reaches the setter's exceptions.
				zoomIn.Enabled = ZoomFactor < 32;
				zoomOut.Enabled = zoomFactor > 1;
				playSelectionButton.Enabled = true;
				repeatSelectionButton.Enabled = true;
			}
			else
			{
				zoomIn.Enabled = false;
				zoomOut.Enabled = false;

				waveDisplayScrollBar.Enabled = false;

				playSelectionButton.Enabled = false;
				repeatSelectionButton.Enabled = false;
			}
		}

		//------------------------------------------------------
		//	Figure out initial size.

		private void waveDisplayPanel_Resize(object sender, EventArgs e)
		{
			// Keeps the control width equal to the new panel width times zoomFactor.
			AdjustWaveDisplay();
		}

		//------------------------------------------------------
		//	Set our sound path-name.  We could set our sound either
		//	by setting the sound path-name or from calls to other
		//	functions that set the sound.  Never mix the two ways
		//	of specifying what sound we are displaying.

		public void SetWaveFile(string path)
		{
			// Repeat playback of the old sound is stopped before the sound is replaced.
			if (repeatSelectionButton.ImageIndex == 2)
			{
				SoundPlayer.Stop();
			}

			waveDisplayControl.SetWaveFile(path);

			// A null path means no sound, which disables zoom, scroll and play.
			if (path != null)
			{
				containsWaveFile = true;
			}
			else
			{
				containsWaveFile = false;
			}
			
			AdjustWaveDisplay();
		}

		// 	Same as above, but instead of supplying a filename, we supply
		//	the contents of a wave file.

		public void SetWaveData(byte[] waveFileData)
		{
			if (repeatSelectionButton.ImageIndex == 2)
			{
				SoundPlayer.Stop();
			}

			waveDisplayControl.SetWaveData(waveFileData);

			// Null data, or an array of 0 or 1 bytes, counts as no sound.
			if (waveFileData != null && waveFileData.Length > 1)
			{
				containsWaveFile = true;
			}
			else
			{
				containsWaveFile = false;
			}

			AdjustWaveDisplay();
		}

		//------------------------------------------------------
		//	Handle zooming

		private void zoomIn_Click(object sender, EventArgs e)
		{
			ZoomFactor *= 2;
			AdjustWaveDisplay();
		}

		private void zoomOut_Click(object sender, EventArgs e)
		{
			// Integer halving. Zoom out is disabled at 1, so 1/2=0 never reaches the setter.
			ZoomFactor /= 2;
			AdjustWaveDisplay();
		}

		private void waveDisplayScrollBar_ValueChanged(object sender, 
				EventArgs e)
		{
			AdjustWaveDisplay();
		}
	
		//------------------------------------------------------
		//	Play control.

		private void RepeatSelectionStopCallback()
		{
			// Passed to SoundPlayer.Repeat so the button goes back to the play image when looping
			// ends.
			repeatSelectionButton.ImageIndex = 1;
		}

		private void playSelectionButton_Click(object sender, EventArgs e)
		{
			SoundPlayer.Play(waveDisplayControl.GetSelectedPCMData());
		}

		private void repeatSelectionButton_Click(object sender, EventArgs e)
		{
			// A click while looping only stops playback and leaves the image index unchanged here.
			if (repeatSelectionButton.ImageIndex == 2)
			{
				SoundPlayer.Stop();
				return;
			}

			// The repeat state is marked before playback starts.
			repeatSelectionButton.ImageIndex = 2;
			SoundPlayer.Repeat(waveDisplayControl.GetSelectedPCMData(), 
				new RepeatPlayStoppedDelegate(RepeatSelectionStopCallback));
		}

		//	Event fired when the user changes the selection.

		public event WaveSelectionChangedDelegate WaveSelectionChanged;

		private void OnWaveSelectionChanged(object sender)
		{
			// While looping, playback restarts on the new selection, so the loop follows what the
			// user marks. The image index is set to 2 again after Repeat returns.
			if (repeatSelectionButton.ImageIndex == 2)
			{
				SoundPlayer.Repeat(waveDisplayControl.GetSelectedPCMData(),
					new RepeatPlayStoppedDelegate(RepeatSelectionStopCallback));
				repeatSelectionButton.ImageIndex = 2;

			}

			// Null means nothing has subscribed.
			if (WaveSelectionChanged != null)
			{
				WaveSelectionChanged(this);
			}
		}

		//	Event fired when the user changes the selected marker.

		public event WaveSelectionChangedDelegate WaveSelectedMarkerChanged;

		private void OnWaveSelectedMarkerChanged(object sender)
		{
			if (WaveSelectedMarkerChanged != null)
			{
				WaveSelectedMarkerChanged(this);
			}
		}

		//	Properties to get/set the selection.

		public uint SelectionStart
		{
			// The selection lives in the display control, and these properties only pass it
			// through.
			get { return waveDisplayControl.SelectionStart; }
			set { waveDisplayControl.SelectionStart = value; }
		}

		public uint SelectionEnd
		{
			get { return waveDisplayControl.SelectionEnd; }
			set { waveDisplayControl.SelectionEnd = value; }
		}

		//-----------------------------------------------------
		
		public WaveFile WaveFile { get { return waveDisplayControl.WaveFile; } }

		//-----------------------------------------------------
		//	Context menu on right-click in the wave display control

		public event WaveControlContextMenuPopupDelegate 
				WaveControlContextMenuPopup;

		/// <summary>
		/// Hands over the menu, so the host can change it before it is shown.
		/// </summary>
		private void OnWaveControlContextMenuPopup(ContextMenu menu)
		{
			if (WaveControlContextMenuPopup != null)
			{
				WaveControlContextMenuPopup(menu);
			}
		}
	}
}
