using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace EditVoicepack
{
	/// <summary>
	/// A control that displays a wave file and optionally allows for user
	/// selection of part of the wave file, selection of a wave marker, and
	/// adding new markers to a wave file..
	/// </summary>
	public class WaveDisplayControl : System.Windows.Forms.UserControl
	{
		private bool                    editSelection   = true;
		private bool                    editMarkers     = false;
		private WaveFile                originalWaveFile = null;
		private int                     selectedWaveMarkerIndex = -1;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.ContextMenu contextMenu;
		private System.Windows.Forms.ToolTip toolTip;

		/// <summary>
		/// The bitmap on then the unselected part of the wave file.
		/// </summary>
		private Bitmap	normalBufferImage;
		/// <summary>
		/// The bitmap used on the selected part of the wave file.
		/// </summary>
		private Bitmap	selectedBufferImage;

		private uint	selectionStart;
		private uint	selectionEnd;
		private uint	rightClickSampleIndex;

		private enum SelectionMarkers
		{
			None,
			Start,
			End
		}
		private SelectionMarkers	selectionDraggingMarker = SelectionMarkers.None;
		private int	draggingMarker = -1;
		private uint				draggingOriginalPosition = 0;
		private uint				draggingPosition;

		/// <summary>
		/// Is called when the selection has changed.
		/// </summary>
		public event WaveSelectionChangedDelegate WaveSelectionChanged;
		/// <summary>
		/// Is called just before the context menu is popuped.
		/// </summary>
		public event WaveControlContextMenuPopupDelegate WaveControlContextMenuPopup;
		/// <summary>
		/// Is called when the selected wave marker is changed.
		/// </summary>
		public event WaveSelectedMarkerChangedDelegate WaveSelectedMarkerChanged;

		/// <summary>
		/// Crreate a new WaveDisplayControl.
		/// </summary>
		public WaveDisplayControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if(disposing)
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
			this.components = new System.ComponentModel.Container();
			this.contextMenu = new System.Windows.Forms.ContextMenu();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);

			this.contextMenu.Popup += new System.EventHandler(this.ContextMenu_Popup);
			// 
			// WaveDisplayControl
			// 
			this.ContextMenu = this.contextMenu;
			this.Name = "WaveDisplayControl";
			this.Size = new System.Drawing.Size(264, 80);
			this.toolTip.SetToolTip(this, "Select the part of the sound you want to use. Right click on the scrollbar below it to move or remove it.");
			this.Resize += new System.EventHandler(this.SoundCutControl_Resize);
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.SoundCutControl_MouseUp);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.SoundCutControl_Paint);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.SoundCutControl_KeyDown);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.SoundCutControl_MouseMove);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.SoundCutControl_MouseDown);
		}
		#endregion

		/// <summary>
		/// If the user is to be prevented from changing the wave selection
		/// this property should be set to false.
		/// </summary>
		public bool EditSelection
		{
			get
			{
				return editSelection;
			}
			set
			{
				editSelection = value;
			}
		}

		/// <summary>
		/// If the user is to be prevented from adding new wave markers to the wave
		/// this property should be set to false.
		/// </summary>
		public bool EditMarkers
		{
			get
			{
				return editMarkers;
			}
			set
			{
				editMarkers = value;
			}
		}

		public WaveFile WaveFile
		{
			get
			{
				return originalWaveFile;
			}
		}

		/// <summary>
		/// Show a wave file on this control.
		/// The selection will be reset to the entire wave.
		/// </summary>
		/// <param name="path">Path to the wave file to display.</param>
		public void SetWaveFile(string path)
		{
			// This is cleared while the old file is still loaded, so the setter's SelectionEnd
			// update runs against the wave being replaced.
			SelectedWaveMarkerIndex = -1;

			if(path == null)
			{
				originalWaveFile = null;
			}
			else
			{
				originalWaveFile = new WaveFile(path);
				// The fields are set directly, skipping the property checks, because the old
				// selection may not fit the new wave.
				selectionEnd = originalWaveFile.SampleLength - 1;
				selectionStart = 0;
			}

			UpdateBufferBitmaps();
		}

		/// <summary>
		/// Show a wave file on this control.
		/// The selection will be reset to the entire wave.
		/// </summary>
		/// <param name="waveFileData">The actual data of the wave file.</param>
		public void SetWaveData(byte[] waveFileData)
		{
			SelectedWaveMarkerIndex = -1;

			// Data shorter than 2 bytes is treated the same as no file.
			if(waveFileData == null || waveFileData.Length < 2)
			{
				originalWaveFile = null;
			}
			else
			{
				originalWaveFile = new WaveFile(waveFileData);
				selectionEnd = originalWaveFile.SampleLength - 1;
				selectionStart = 0;
			}

			UpdateBufferBitmaps();
		}

		#region UI Updating/Drawing and events

		/// <summary>
		/// Paint the control. The bitmaps will be recreated if neccessary.
		/// The bitmaps with the wave data drawn will the copied to the control.
		/// </summary>
		private void SoundCutControl_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			// Without buffers there is nothing to copy. Building them ends in
			// UpdateBackgroundBitmap, which calls Invalidate, so a later paint draws the result.
			if(normalBufferImage == null)
			{
				UpdateBufferBitmaps();
				return;
			}

			// The selection is drawn from the navy buffer and everything else from the black one.
			// Without a file the pixel properties return -2 and -1, so this rectangle sits
			// entirely left of the control and the whole wave is drawn as unselected.
			Region selectionRegion = new Region(new
				Rectangle(SelectionStartPixel, 0, SelectionEndPixel - SelectionStartPixel + 1, ClientSize.Height));
			// This clips to the area Windows asked to repaint minus the selection, so each pixel
			// is drawn from exactly one of the two buffers.
			Region notSelectedRegion = e.Graphics.Clip;
			notSelectedRegion.Exclude(selectionRegion);
			e.Graphics.Clip = notSelectedRegion;
			e.Graphics.DrawImage(normalBufferImage, 0, 0);
			e.Graphics.Clip = selectionRegion;
			e.Graphics.DrawImage(selectedBufferImage, 0, 0);
			selectionRegion.Dispose();
			notSelectedRegion.Dispose();
		}

		/// <summary>
		/// Does not actually update the selected bitmap on the control,
		/// but combines the selected and unselected buffer bitmaps
		/// and sets the result as the background image of the control.
		/// This is so the selection marker can be moved without updating
		/// whole wave control.
		/// </summary>
		private void UpdateBackgroundBitmap()
		{
			// This combines both buffers into BackgroundImage. Selection moves only need this step
			// and not a redraw of the wave.
			Bitmap composedBitmap = new Bitmap(ClientSize.Width, ClientSize.Height, System.Drawing.Imaging.PixelFormat.Format32bppRgb);

			if(normalBufferImage == null)
			{
				UpdateBufferBitmaps();
				return;
			}

			Graphics composedGraphics = Graphics.FromImage(composedBitmap);

			Region selectionRegion = new Region(new
				Rectangle(SelectionStartPixel, 0, SelectionEndPixel - SelectionStartPixel + 1, ClientSize.Height));
			Region notSelectedRegion = composedGraphics.Clip;
			notSelectedRegion.Exclude(selectionRegion);

			composedGraphics.Clip = notSelectedRegion;
			composedGraphics.DrawImage(normalBufferImage, 0, 0);

			composedGraphics.Clip = selectionRegion;
			composedGraphics.DrawImage(selectedBufferImage, 0, 0);
			composedGraphics.Dispose();
			selectionRegion.Dispose();
			notSelectedRegion.Dispose();

			Image previousBackgroundImage = BackgroundImage;
			BackgroundImage = composedBitmap;
			if(previousBackgroundImage != null)
			{
				previousBackgroundImage.Dispose();
			}
			Invalidate();
		}

		/// <summary>
		/// Fill the selected and unselected bitmaps with the wave data
		/// and marker bars, than update the control with those bitmaps.
		/// </summary>
		private void UpdateBufferBitmaps()
		{
			// Both buffers match the client size, which is why a resize rebuilds them. The old ones
			// are released first.
			if(normalBufferImage != null)
				normalBufferImage.Dispose();
			if(selectedBufferImage != null)
				selectedBufferImage.Dispose();
			normalBufferImage = new Bitmap(ClientSize.Width, ClientSize.Height, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
			selectedBufferImage = new Bitmap(ClientSize.Width, ClientSize.Height, System.Drawing.Imaging.PixelFormat.Format32bppRgb);

			Graphics normalGraphics = Graphics.FromImage(normalBufferImage);
			Graphics selectedGraphics = Graphics.FromImage(selectedBufferImage);

			normalGraphics.FillRectangle(System.Drawing.Brushes.Black, -1, -1, ClientSize.Width + 2, ClientSize.Height + 2);
			selectedGraphics.FillRectangle(System.Drawing.Brushes.Navy, -1, -1, ClientSize.Width + 2, ClientSize.Height + 2);

			if(originalWaveFile != null)
			{
				short[] waveData = originalWaveFile.Data;
				if(waveData.Length > 1)
				{
					System.Drawing.Point[] points = new System.Drawing.Point[waveData.Length];
					for(int i = 0; i < waveData.Length; i++)
					{
						// This maps sample 0 to the left edge and the last sample to the right
						// edge. For example, with a width of 264 and 1000 samples, sample 999
						// lands on x = 999*263/999 = 263.
						points[i].X = (i * (ClientSize.Width - 1)) / (waveData.Length - 1);
						// This shifts the signed sample into 0..65535 so it can be scaled to the
						// height. For example, with a height of 80, sample 0 gives 32768*79/65535
						// = 39, which is mid-height, and short.MinValue gives row 0.
						int y = waveData[i] - short.MinValue;
						points[i].Y = (y * (ClientSize.Height - 1)) / (ushort.MaxValue);
					}
					normalGraphics.DrawLines(System.Drawing.Pens.DarkGreen, points);
					selectedGraphics.DrawLines(System.Drawing.Pens.Green, points);
				}

				// The gap is counted in samples and starts at one second. It is scaled by powers
				// of ten until the lines are at least 40 pixels apart, then divided by 5 or 2
				// while they stay over 40. For example, at 22050 samples/s with 22050 samples and
				// a width of 264, one second is 263 px, the first loop leaves it there, and /5
				// gives 52.6 px, so lines are drawn every 0.2 s.
				double gapBetweenShownTimes = originalWaveFile.SamplesPerSec;
				while(gapBetweenShownTimes * (ClientSize.Width - 1) / (waveData.Length - 1) > 40)
					gapBetweenShownTimes /= 10;
				while(gapBetweenShownTimes * (ClientSize.Width - 1) / (waveData.Length - 1) < 40)
					gapBetweenShownTimes *= 10;
				if(gapBetweenShownTimes / 5 * (ClientSize.Width - 1) / (waveData.Length - 1) > 40)
					gapBetweenShownTimes /= 5;
				else if(gapBetweenShownTimes / 2 * (ClientSize.Width - 1) / (waveData.Length - 1) > 40)
					gapBetweenShownTimes /= 2;

				Font smallFont = new Font("Small Fonts", 7f);
				normalGraphics.DrawString("Sec.", smallFont, System.Drawing.Brushes.Orange, 0,
					ClientSize.Height - smallFont.Height);
				selectedGraphics.DrawString("Sec.", smallFont, System.Drawing.Brushes.Yellow, 0,
					ClientSize.Height - smallFont.Height);

				// The loop runs in sample units, so the label divides by SamplesPerSec to show
				// seconds.
				for(double second = gapBetweenShownTimes; second < originalWaveFile.SampleLength; second += gapBetweenShownTimes)
				{
					int xPixel = (int)((second * (ClientSize.Width - 1)) / (waveData.Length - 1));

					normalGraphics.DrawLine(System.Drawing.Pens.Orange, xPixel, 0, xPixel, ClientSize.Height);
					selectedGraphics.DrawLine(System.Drawing.Pens.Yellow, xPixel, 0, xPixel, ClientSize.Height);

					string text = (second/originalWaveFile.SamplesPerSec).ToString("0.##########");
					normalGraphics.DrawString(text, smallFont, System.Drawing.Brushes.Orange, xPixel,
						ClientSize.Height - smallFont.Height);
					selectedGraphics.DrawString(text, smallFont, System.Drawing.Brushes.Yellow, xPixel,
						ClientSize.Height - smallFont.Height);
				}

				if(editMarkers)
				{
					Pen selectedPen = new Pen(Color.FromArgb(240, 255, 240, 240));
					Pen unselectedPen = new Pen(Color.FromArgb(200, 255, 180, 180));

					for(int i = 0; i < originalWaveFile.WaveMarkers.Count; i++)
					{
						Pen pen = (i == SelectedWaveMarkerIndex) ? selectedPen : unselectedPen;

						int position;
						// While a marker is being dragged, it is drawn at the drag position. Its
						// stored Position is only changed on mouse up.
						if(i == draggingMarker) {
							position = (int)((draggingPosition * (ClientSize.Width - 1)) / (waveData.Length - 1));
						} else {
							position = (int)((originalWaveFile.WaveMarkers[i].Position * (ClientSize.Width - 1)) /
							(waveData.Length - 1));
						}

						normalGraphics.DrawLine(pen, position, 0, position, ClientSize.Height);
						selectedGraphics.DrawLine(pen, position, 0, position, ClientSize.Height);

						// These six rows draw a small downward triangle at the top of the marker
						// line, 7, 7, 5, 5, 3 and 3 pixels wide.
						normalGraphics.DrawLine(pen, position - 3, 0, position + 3, 0);
						selectedGraphics.DrawLine(pen, position - 3, 0, position + 3, 0);
						normalGraphics.DrawLine(pen, position - 3, 1, position + 3, 1);
						selectedGraphics.DrawLine(pen, position - 3, 1, position + 3, 1);
						normalGraphics.DrawLine(pen, position - 2, 2, position + 2, 2);
						selectedGraphics.DrawLine(pen, position - 2, 2, position + 2, 2);
						normalGraphics.DrawLine(pen, position - 2, 3, position + 2, 3);
						selectedGraphics.DrawLine(pen, position - 2, 3, position + 2, 3);
						normalGraphics.DrawLine(pen, position - 1, 4, position + 1, 4);
						selectedGraphics.DrawLine(pen, position - 1, 4, position + 1, 4);
						normalGraphics.DrawLine(pen, position - 1, 5, position + 1, 5);
						selectedGraphics.DrawLine(pen, position - 1, 5, position + 1, 5);
					}

					selectedPen.Dispose();
					unselectedPen.Dispose();
				}
				smallFont.Dispose();
			}
			normalGraphics.Dispose();
			selectedGraphics.Dispose();

			UpdateBackgroundBitmap();
		}

		private void SoundCutControl_Resize(object sender, System.EventArgs e)
		{
			UpdateBufferBitmaps();
		}

		/// <summary>
		/// Returns the PCM data for the currently selected part of the
		/// wave file.
		/// </summary>
		/// <returns>Wave file data.</returns>
		public byte[] GetSelectedPCMData()
		{
			return originalWaveFile.GetPCMWaveData(SelectionStart, SelectionEnd);
		}

		/// <summary>
		/// Returns the PCM data for theentire wave file.
		/// </summary>
		/// <returns>Wave file data.</returns>
		public byte[] GetAllPCMData()
		{
			return originalWaveFile.GetPCMWaveData();
		}

		/// <summary>
		/// The index of the selected wave marker.
		/// </summary>
		public int SelectedWaveMarkerIndex
		{
			get
			{
				return selectedWaveMarkerIndex;
			}
			set
			{
				// Setting the same index does nothing, so no event is raised and SelectionEnd is
				// not moved. Mouse up sets -1 first to force a full update.
				if(value == selectedWaveMarkerIndex)
					return;
				selectedWaveMarkerIndex = value;

				if(WaveSelectedMarkerChanged != null)
					WaveSelectedMarkerChanged(this);

				// Selecting a marker moves the selection end to that marker. Clearing the
				// selection with -1 moves the end back to the last sample. This goes through
				// SelectionEnd, so the start-before-end check and the change event apply.
				if(originalWaveFile != null) {
					if(value == -1) {
						SelectionEnd = originalWaveFile.SampleLength - 1;
					} else {
						SelectionEnd = originalWaveFile.WaveMarkers[value].Position;
					}
				}
			}
		}

		#endregion

		#region Context menu and menu events

		/// <summary>
		/// Called when the context menu is shown.
		/// </summary>
		private void ContextMenu_Popup(object sender, System.EventArgs e)
		{
			bool canSetStart = false, canSetEnd = false;
			if(originalWaveFile != null)
			{
				// The sample under the mouse is stored when the menu opens, so the menu handlers
				// act on the point that was right-clicked and not where the mouse is on click.
				rightClickSampleIndex = GetSampleIndexFromPixel(PointToClient(Control.MousePosition).X);
				if(rightClickSampleIndex < selectionEnd)
					canSetStart = true;
				if(rightClickSampleIndex > selectionStart)
					canSetEnd = true;
			}

			contextMenu.MenuItems.Clear();

			bool addedItem = false;

			if(editSelection)
			{
				contextMenu.MenuItems.Add("Set &start position", new System.EventHandler(menuItemSetStart_Click));
				contextMenu.MenuItems.Add("Set &end position", new System.EventHandler(menuItemSetEnd_Click));

				// Item 0 sets the start, so it is enabled only when the clicked sample is before
				// the current end. Item 1 sets the end and needs the sample to be after the start.
				// This keeps start <= end.
				contextMenu.MenuItems[0].Enabled = canSetStart;
				contextMenu.MenuItems[1].Enabled = canSetEnd;

				addedItem = true;
			}

			if(editMarkers && originalWaveFile != null)
			{
				bool waveMarkerExists = false;
				foreach(WaveMarker existingWaveMarker in originalWaveFile.WaveMarkers)
				{
					if(existingWaveMarker.Position == rightClickSampleIndex)
					{
						waveMarkerExists = true;
						break;
					}
				}

				if(addedItem)
				{
					contextMenu.MenuItems.Add("-");
				}
			
				MenuItem menuItemAddMarker = new MenuItem("Add &marker", new System.EventHandler(menuItemAddMarker_Click));
				// Two markers are not allowed at the same sample.
				if(waveMarkerExists)
					menuItemAddMarker.Enabled = false;
				contextMenu.MenuItems.Add(menuItemAddMarker);
			}

			// Listeners get the finished menu and may add or change items.
			if(WaveControlContextMenuPopup != null)
				WaveControlContextMenuPopup(contextMenu);
		}

		#endregion

		#region Selection marker handling

		/// <summary>
		/// The index of the first sample in the selection.
		/// </summary>
		public uint SelectionStart
		{
			get
			{
				return selectionStart;
			}
			set
			{
				// Only the start is blocked when editing is off. SelectionEnd has no such check,
				// so the marker selection can still move it.
				if(!editSelection)
					throw new System.NotSupportedException("This wave display does not support changing the selection");
				if(value > selectionEnd)
					throw new ArgumentOutOfRangeException("The start point of the selection must be before the end point.");

				selectionStart = value;
				UpdateBackgroundBitmap();
				if(WaveSelectionChanged != null)
					WaveSelectionChanged(this);
			}
		}

		/// <summary>
		/// The index of the last sample in the selection.
		/// </summary>
		public uint SelectionEnd
		{
			get
			{
				return selectionEnd;
			}
			set
			{
				if(value < selectionStart)
					throw new ArgumentOutOfRangeException("The end point of the selection must be after the start point.");
				// This allows values up to SampleLength, which is one past the last sample index.
				if(value > originalWaveFile.SampleLength)
					throw new ArgumentOutOfRangeException("The end point can't be after the end of the wave file.");

				selectionEnd = value;
				UpdateBackgroundBitmap();
				if(WaveSelectionChanged != null)
					WaveSelectionChanged(this);
			}
		}

		/// <summary>
		/// The vertical line for the first sample in the selection.
		/// </summary>
		private int SelectionStartPixel
		{
			get
			{
				if(originalWaveFile == null)
					return -2;

				// The casts to long keep sample*width from overflowing int on long sounds.
				return (int)(((long)selectionStart * (ClientSize.Width - 1)) / (long)(originalWaveFile.SampleLength - 1));
			}
		}

		private int GetMarkerPixel(int index)
		{
			return (int)(((long)originalWaveFile.WaveMarkers[index].Position *
				(ClientSize.Width - 1)) / (long)(originalWaveFile.SampleLength - 1));
		}

		/// <summary>
		/// The vertical line for the last sample in the selection.
		/// </summary>
		private int SelectionEndPixel
		{
			get
			{
				if(originalWaveFile == null)
					return -1;
				
				return (int)(((long)selectionEnd * (ClientSize.Width - 1)) / (long)(originalWaveFile.SampleLength - 1));
			}
		}

		/// <summary>
		/// Get the index of the sample at a pixel position of the control.
		/// </summary>
		private uint GetSampleIndexFromPixel(int pixelPos)
		{
			// This is the inverse of the sample-to-pixel mapping, using float so that a pixel
			// spanning many samples does not divide by zero.
			return (uint)(pixelPos / ((ClientSize.Width - 1) / (float)(originalWaveFile.SampleLength - 1)));
		}

		#endregion

		#region Context menu events

		/// <summary>
		/// User wants to create a new marker.
		/// </summary>
		private void menuItemAddMarker_Click(object sender, System.EventArgs e)
		{
			WaveMarker newWaveMarker = new WaveMarker(rightClickSampleIndex, "set_value");
			SelectedWaveMarkerIndex = originalWaveFile.WaveMarkers.Add(newWaveMarker);
			UpdateBufferBitmaps();
		}

		/// <summary>
		/// Set the selection end from right click context menu.
		/// </summary>
		private void menuItemSetEnd_Click(object sender, System.EventArgs e)
		{
			SelectionEnd = rightClickSampleIndex;
		}

		/// <summary>
		/// Set the selection start from right click context menu.
		/// </summary>
		private void menuItemSetStart_Click(object sender, System.EventArgs e)
		{
			SelectionStart = rightClickSampleIndex;
		}

		#endregion

		#region Mouse selection handling

		private SelectionMarkers GetCloseSelectionMarker(MouseEventArgs e)
		{
			// During a drag the same marker keeps being returned, so the cursor and drag do not
			// switch to the other edge.
			if(selectionDraggingMarker != SelectionMarkers.None)
				return selectionDraggingMarker;
			// With no wave the edges have no pixels; the placeholder pixels are not edges.
			if(originalWaveFile == null)
				return SelectionMarkers.None;

			int startPixelDistance = e.X - SelectionStartPixel;
			if(startPixelDistance < 0) startPixelDistance = -startPixelDistance;
			int endPixelDistance = e.X - SelectionEndPixel;
			if(endPixelDistance < 0) endPixelDistance = -endPixelDistance;

			// This counts as a hit within 3 pixels. The start edge wins only when it is strictly
			// closer, so when both edges overlap the end is picked.
			if(startPixelDistance < endPixelDistance && startPixelDistance <= 3)
			{
				return SelectionMarkers.Start;
			}
			else if(endPixelDistance <= 3)
			{
				return SelectionMarkers.End;
			}
			return SelectionMarkers.None;
		}

		/// <summary>
		/// Returns the index of the wave marker the user is near,
		/// or -1 if the user is not near any wave marker.
		/// </summary>
		private int GetCloseMarker(MouseEventArgs e)
		{
			int foundMarker = -1;

			if(originalWaveFile != null)
			{
				if(draggingMarker >= 0)
					return draggingMarker;

				int smallestDistance = 1000;
				for(int i = 0; i < originalWaveFile.WaveMarkers.Count; i++)
				{
					int markerPixel = GetMarkerPixel(i);
					int pixelDistance = e.X - markerPixel;
					if(pixelDistance < 0) pixelDistance = -pixelDistance;
					// Only a marker within 2 pixels counts, and the nearest one wins. The 1000
					// start value just exceeds any hit distance.
					if(pixelDistance < 3 && pixelDistance < smallestDistance)
					{
						smallestDistance = pixelDistance;
						foundMarker = i;
					}
				}
			}

			return foundMarker;
		}

		private bool IsOverControl(MouseEventArgs e)
		{
			if(e.X < 0)
				return false;
			if(e.Y < 0)
				return false;
			if(e.X > ClientSize.Width - 1)
				return false;
			if(e.Y > ClientSize.Height - 1)
				return false;
			return true;
		}

		private void SetCursor(MouseEventArgs e)
		{
			Cursor = Cursors.Default;

			if(editSelection && GetCloseSelectionMarker(e) != SelectionMarkers.None)
			{
				Cursor = Cursors.SizeWE;
			}

			if(editMarkers && GetCloseMarker(e) >= 0)
			{
				Cursor = Cursors.SizeWE;
			}
		}

		/// <summary>
		/// Handle selection and wave marker dragging.
		/// </summary>
		private void SoundCutControl_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			SetCursor(e);

			if(selectionDraggingMarker == SelectionMarkers.Start)
			{
				// If the pointer leaves the control during a drag, the edge returns to where the
				// drag began, and it comes back if the pointer returns. The new start is clamped
				// so it never passes the end.
				if(IsOverControl(e))
				{
					uint sampleIndex = GetSampleIndexFromPixel(e.X);
					if(sampleIndex > selectionEnd)
						sampleIndex = selectionEnd;

					uint oldStartPoint = selectionStart;
					selectionStart = sampleIndex;
					if(oldStartPoint != selectionStart && WaveSelectionChanged != null)
						WaveSelectionChanged(this);
				}
				else
				{
					// Fields are written directly here, not through SelectionStart or
					// SelectionEnd, so there are no range checks and no rebuild per move. Mouse up
					// commits through the properties.
					uint oldStartPoint = selectionStart;
					selectionStart = draggingOriginalPosition;
					if(oldStartPoint != selectionStart && WaveSelectionChanged != null)
						WaveSelectionChanged(this);
				}
				UpdateBackgroundBitmap();
			}
			if(selectionDraggingMarker == SelectionMarkers.End)
			{
				if(IsOverControl(e))
				{
					uint sampleIndex = GetSampleIndexFromPixel(e.X);
					if(sampleIndex < selectionStart)
						sampleIndex = selectionStart;

					uint oldEndPoint = selectionEnd;
					selectionEnd = sampleIndex;
					if(oldEndPoint != selectionEnd && WaveSelectionChanged != null)
						WaveSelectionChanged(this);
				}
				else
				{
					uint oldEndPoint = selectionEnd;
					selectionEnd = draggingOriginalPosition;
					if(oldEndPoint != selectionEnd && WaveSelectionChanged != null)
						WaveSelectionChanged(this);
				}
				UpdateBackgroundBitmap();
			}

			if(draggingMarker >= 0)
			{
				uint sampleIndex = draggingPosition;
				if(IsOverControl(e))
				{
					sampleIndex = GetSampleIndexFromPixel(e.X);

					// The dragged marker will not take a sample already used by another marker and
					// stays at its starting position instead.
					for(int i = 0; i < originalWaveFile.WaveMarkers.Count; i++)
					{
						if(i != draggingMarker && originalWaveFile.WaveMarkers[i].Position == sampleIndex)
						{
							sampleIndex = draggingOriginalPosition;
							break;
						}
					}
				}
				else
				{
					sampleIndex = draggingOriginalPosition;
				}

				// Rebuilding the buffers redraws the whole wave, so it is done only when the drag
				// position actually changes.
				if(sampleIndex != draggingPosition)
				{
					draggingPosition = sampleIndex;
					UpdateBufferBitmaps();
				}
			}
		}

		/// <summary>
		/// Handle the beginning of selection and wave marker dragging.
		/// </summary>
		private void SoundCutControl_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(e.Button != System.Windows.Forms.MouseButtons.Left)
				return;

			// Selection edges take priority over wave markers when both are near the click.
			if(editSelection)
			{
				selectionDraggingMarker = GetCloseSelectionMarker(e);
				if(selectionDraggingMarker != SelectionMarkers.None)
				{
					if(selectionDraggingMarker == SelectionMarkers.Start)
						draggingOriginalPosition = SelectionStart;
					else
						draggingOriginalPosition = SelectionEnd;
					Capture = true;
					return;
				}
			}

			if(editMarkers)
			{
				draggingMarker = GetCloseMarker(e);
				// Clicking away from every marker sets -1, which clears the marker selection and
				// resets the selection end to the last sample.
				SelectedWaveMarkerIndex = draggingMarker;
				if(draggingMarker >= 0)
				{
					draggingOriginalPosition = originalWaveFile.WaveMarkers[draggingMarker].Position;
					draggingPosition = draggingOriginalPosition;
					Capture = true;
				}
				UpdateBufferBitmaps();
			}
		}

		private void SoundCutControl_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			Capture = false;

			if(IsOverControl(e))
			{
				// Reassigning through the properties runs their checks and raises
				// WaveSelectionChanged with the final value.
				if(selectionDraggingMarker == SelectionMarkers.Start)
					SelectionStart = selectionStart;
				if(selectionDraggingMarker == SelectionMarkers.End)
					SelectionEnd = selectionEnd;

				if(draggingMarker >= 0)
				{
					WaveMarker wm = originalWaveFile.WaveMarkers[draggingMarker];
					wm.Position = draggingPosition;
					// The marker is looked up again by reference after its Position is set, not
					// assumed to stay at draggingMarker.
					int newIndex = originalWaveFile.WaveMarkers.IndexOf(wm);
					SelectedWaveMarkerIndex = -1;
					SelectedWaveMarkerIndex = newIndex;
				}
			}

			// Drag state is always cleared, including when the button is released outside the
			// control, where the values already went back to their starting positions during the
			// move.
			selectionDraggingMarker = SelectionMarkers.None;
			draggingMarker = -1;
		}
		#endregion

		#region Keyboard shortcuts

		/// <summary>
		/// Handle keyboard shortcuts.
		/// </summary>
		private void SoundCutControl_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if(originalWaveFile != null)
			{
				if(e.KeyCode == System.Windows.Forms.Keys.Escape)
				{
					// Escape cancels a drag. It restores the starting position without raising
					// WaveSelectionChanged, and the rebuild also puts a dragged wave marker back
					// at its stored Position.
					if(selectionDraggingMarker == SelectionMarkers.Start)
					{
						selectionStart = draggingOriginalPosition;
					}
					if(selectionDraggingMarker == SelectionMarkers.End)
					{
						selectionEnd = draggingOriginalPosition;
					}

					Capture = false;
					selectionDraggingMarker = SelectionMarkers.None;
					draggingMarker = -1;

					UpdateBufferBitmaps();
				}
				if(e.KeyCode == System.Windows.Forms.Keys.A &&
					e.Control && editSelection)
				{
					// Start is set first. 0 always passes the start check, and then the end can be
					// set to the last sample without tripping the end check.
					SelectionStart = 0;
					SelectionEnd = originalWaveFile.SampleLength - 1;
					UpdateBackgroundBitmap();
				}
			}
		}
		#endregion
	}
}
