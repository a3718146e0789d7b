/*
 * Shows the program's version and last update time, and keeps the local voicepack data current
 * from an update web service or from an offline update archive. An online check starts in
 * CheckForUpdate. Its asynchronous answers arrive on another thread and are marshalled through
 * InvokeUnlessClosed onto the form's thread. A reported update is then downloaded into
 * voicepackUpdate, which turns the Online Update button into an install button. InstallUpdate
 * merges that data into MainForm.LocalDataStorage while keeping the user's included settings, then
 * clears voicepackUpdate. Closing only hides the form until DoClose sets doClose, so the form and
 * its pending callbacks outlive the user's close.
 */
namespace EditVoicepack
{
	using System;
	using System.Drawing;
	using System.Collections;
	using System.IO;
	using System.ComponentModel;
	using System.Windows.Forms;
	using ICSharpCode.SharpZipLib.Zip;
	using AxSHDocVw;

	public class UpdateForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.CheckBox autoCheckCheckBox;
		private System.Windows.Forms.ToolTip toolTip;
		private System.Windows.Forms.Button manualCheckButton;
		private System.Windows.Forms.StatusBar statusBar;
		private System.Windows.Forms.Button buttonOfflineUpdate;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label labelVersion;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label labelLine;
		private System.Windows.Forms.LinkLabel linkLabelEmail;
		private System.Windows.Forms.Label labelLastUpdate;
		private System.Windows.Forms.Label labelLastUpdateText;
		private AxSHDocVw.AxWebBrowser axWebBrowser;
		private System.Windows.Forms.PictureBox pictureBox;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Last failure from either web call. It is cleared after a successful download and shown,
		/// with its inner exceptions, when the status bar is double-clicked.
		/// </summary>
		private Exception onlineException = null;
		/// <summary>
		/// Designer height of the client area, saved before the constructor shrinks the form so the
		/// browser pane stays hidden until a page finishes loading.
		/// </summary>
		private int originalHeight = 0;
		/// <summary>
		/// String returned with the server's page; it is stored in user preferences only once the
		/// user has seen the page, and that stored value is sent back on the next check.
		/// </summary>
		private string updateWebDisplayString = "";

		/// <summary>
		/// Update waiting to be installed, whether downloaded or unpacked from a file; while it is
		/// non-null the Online Update button installs instead of checking.
		/// </summary>
		private LocalDataStorage voicepackUpdate = null;

		/// <summary>
		/// Set only by DoClose. While it is false, closing hides the form and a failed Invoke is
		/// rethrown.
		/// </summary>
		private bool doClose = false;
		/// <summary>
		/// Becomes true on the first completed page; from then on the form keeps its full height,
		/// and being visible counts as seeing the web content.
		/// </summary>
		private bool alreadyShown = false;

		public UpdateForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			autoCheckCheckBox.Checked = MainForm.UserPreferences.CheckForUpdatesOnStartup;
			originalHeight = this.ClientSize.Height;
			// Cuts the client area to end just above the browser, plus room for the status bar;
			// with the unscaled designer values this is 168 + 22 = 190 instead of 360.
			this.ClientSize = new Size(this.ClientSize.Width, axWebBrowser.Top + statusBar.Size.Height);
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(UpdateForm));
			this.autoCheckCheckBox = new System.Windows.Forms.CheckBox();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.manualCheckButton = new System.Windows.Forms.Button();
			this.buttonOfflineUpdate = new System.Windows.Forms.Button();
			this.labelVersion = new System.Windows.Forms.Label();
			this.labelLastUpdate = new System.Windows.Forms.Label();
			this.linkLabelEmail = new System.Windows.Forms.LinkLabel();
			this.statusBar = new System.Windows.Forms.StatusBar();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.labelLastUpdateText = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.labelLine = new System.Windows.Forms.Label();
			this.axWebBrowser = new AxSHDocVw.AxWebBrowser();
			this.pictureBox = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.axWebBrowser)).BeginInit();
			this.SuspendLayout();
			// 
			// autoCheckCheckBox
			// 
			this.autoCheckCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.autoCheckCheckBox.Location = new System.Drawing.Point(8, 112);
			this.autoCheckCheckBox.Name = "autoCheckCheckBox";
			this.autoCheckCheckBox.Size = new System.Drawing.Size(256, 22);
			this.autoCheckCheckBox.TabIndex = 1;
			this.autoCheckCheckBox.Text = "&Automatically check for updates on startup";
			this.toolTip.SetToolTip(this.autoCheckCheckBox, "When enabled, EditVoicepack will automatically contact it\'s server to see if there" +
				" are new updates available every time the program is started.");
			this.autoCheckCheckBox.Click += new System.EventHandler(this.autoCheckCheckBox_Click);
			// 
			// manualCheckButton
			// 
			this.manualCheckButton.Enabled = false;
			this.manualCheckButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.manualCheckButton.Location = new System.Drawing.Point(8, 136);
			this.manualCheckButton.Name = "manualCheckButton";
			this.manualCheckButton.Size = new System.Drawing.Size(120, 23);
			this.manualCheckButton.TabIndex = 2;
			this.manualCheckButton.Text = "&Online Update";
			this.toolTip.SetToolTip(this.manualCheckButton, "Connects to the EditVoicepack Server to determin if there are any updates availab" +
				"le.");
			this.manualCheckButton.Click += new System.EventHandler(this.manualCheckButton_Click);
			// 
			// buttonOfflineUpdate
			// 
			this.buttonOfflineUpdate.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.buttonOfflineUpdate.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOfflineUpdate.Location = new System.Drawing.Point(208, 136);
			this.buttonOfflineUpdate.Name = "buttonOfflineUpdate";
			this.buttonOfflineUpdate.Size = new System.Drawing.Size(120, 23);
			this.buttonOfflineUpdate.TabIndex = 4;
			this.buttonOfflineUpdate.Text = "O&ffline Update...";
			this.toolTip.SetToolTip(this.buttonOfflineUpdate, "Allows updates from an offline copy of the servers data file.");
			this.buttonOfflineUpdate.Click += new System.EventHandler(this.buttonOfflineUpdate_Click);
			// 
			// labelVersion
			// 
			this.labelVersion.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.labelVersion.Location = new System.Drawing.Point(176, 8);
			this.labelVersion.Name = "labelVersion";
			this.labelVersion.Size = new System.Drawing.Size(160, 16);
			this.labelVersion.TabIndex = 8;
			this.labelVersion.Text = "labelVersion";
			this.toolTip.SetToolTip(this.labelVersion, "This is the version number of the EditVoicepack program itself.");
			// 
			// labelLastUpdate
			// 
			this.labelLastUpdate.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.labelLastUpdate.Location = new System.Drawing.Point(176, 32);
			this.labelLastUpdate.Name = "labelLastUpdate";
			this.labelLastUpdate.Size = new System.Drawing.Size(160, 16);
			this.labelLastUpdate.TabIndex = 10;
			this.labelLastUpdate.Text = "labelLastUpdate";
			this.toolTip.SetToolTip(this.labelLastUpdate, "This contains the date of the last installed update.");
			// 
			// linkLabelEmail
			// 
			this.linkLabelEmail.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.linkLabelEmail.Location = new System.Drawing.Point(176, 56);
			this.linkLabelEmail.Name = "linkLabelEmail";
			this.linkLabelEmail.Size = new System.Drawing.Size(160, 16);
			this.linkLabelEmail.TabIndex = 14;
			this.linkLabelEmail.TabStop = true;
			this.linkLabelEmail.Text = "http://www.vp-support.example";
			this.toolTip.SetToolTip(this.linkLabelEmail, "If you have questions or suggestions, please send me an email - but read the docu" +
				"mentation first!");
			this.linkLabelEmail.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelEmail_LinkClicked);
			// 
			// statusBar
			// 
			this.statusBar.Location = new System.Drawing.Point(0, 338);
			this.statusBar.Name = "statusBar";
			this.statusBar.Size = new System.Drawing.Size(338, 22);
			this.statusBar.SizingGrip = false;
			this.statusBar.TabIndex = 3;
			this.statusBar.Text = "Initializing...";
			this.statusBar.DoubleClick += new System.EventHandler(this.statusBar_DoubleClick);
			// 
			// label1
			// 
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.75F);
			this.label1.ForeColor = System.Drawing.SystemColors.GrayText;
			this.label1.Location = new System.Drawing.Point(0, 82);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(336, 16);
			this.label1.TabIndex = 5;
			this.label1.Text = "Copyright  © 2002-2004 Jane Sample. All rights reserved.";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(48, 8);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(128, 16);
			this.label2.TabIndex = 7;
			this.label2.Text = "EditVoicepack Version:";
			// 
			// labelLastUpdateText
			// 
			this.labelLastUpdateText.Location = new System.Drawing.Point(48, 32);
			this.labelLastUpdateText.Name = "labelLastUpdateText";
			this.labelLastUpdateText.Size = new System.Drawing.Size(136, 16);
			this.labelLastUpdateText.TabIndex = 9;
			this.labelLastUpdateText.Text = "Last Modification Update:";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(48, 56);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(128, 16);
			this.label3.TabIndex = 11;
			this.label3.Text = "For support please visit:";
			// 
			// labelLine
			// 
			this.labelLine.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.labelLine.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.labelLine.Location = new System.Drawing.Point(0, 100);
			this.labelLine.Name = "labelLine";
			this.labelLine.Size = new System.Drawing.Size(344, 2);
			this.labelLine.TabIndex = 13;
			this.labelLine.Text = "label6";
			// 
			// axWebBrowser
			// 
			this.axWebBrowser.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.axWebBrowser.Enabled = true;
			this.axWebBrowser.Location = new System.Drawing.Point(8, 168);
			this.axWebBrowser.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axWebBrowser.OcxState")));
			this.axWebBrowser.Size = new System.Drawing.Size(320, 160);
			this.axWebBrowser.TabIndex = 15;
			this.axWebBrowser.DocumentComplete += new AxSHDocVw.DWebBrowserEvents2_DocumentCompleteEventHandler(this.axWebBrowser_DocumentComplete);
			// 
			// pictureBox
			// 
			this.pictureBox.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox.Image")));
			this.pictureBox.Location = new System.Drawing.Point(8, 8);
			this.pictureBox.Name = "pictureBox";
			this.pictureBox.Size = new System.Drawing.Size(32, 32);
			this.pictureBox.TabIndex = 16;
			this.pictureBox.TabStop = false;
			// 
			// UpdateForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(338, 360);
			this.Controls.Add(this.pictureBox);
			this.Controls.Add(this.linkLabelEmail);
			this.Controls.Add(this.labelLine);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.labelLastUpdate);
			this.Controls.Add(this.labelLastUpdateText);
			this.Controls.Add(this.labelVersion);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.buttonOfflineUpdate);
			this.Controls.Add(this.statusBar);
			this.Controls.Add(this.manualCheckButton);
			this.Controls.Add(this.autoCheckCheckBox);
			this.Controls.Add(this.axWebBrowser);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "UpdateForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "About EditVoicepack";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.UpdateForm_Closing);
			this.Load += new System.EventHandler(this.UpdateForm_Load);
			this.VisibleChanged += new System.EventHandler(this.UpdateForm_VisibleChanged);
			((System.ComponentModel.ISupportInitialize)(this.axWebBrowser)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The same button checks or installs, depending on whether an update is waiting.
		/// </summary>
		private void manualCheckButton_Click(object sender, System.EventArgs e)
		{
			if (voicepackUpdate == null)
			{
				CheckForUpdate();
			}
			else
			{
				InstallUpdate();
			}
		}

		private void UpdateForm_Load(object sender, System.EventArgs e)
		{
			labelVersion.Text = MainForm.Version.ToString();
			DateTime lastUpdate = MainForm.LocalDataStorage.LastUpdate.ToLocalTime();
			labelLastUpdate.Text = lastUpdate.ToShortDateString() + " " + lastUpdate.ToLongTimeString();
		}

		/// <summary>
		/// Called once the local data exists, either starting an automatic check or just enabling
		/// manual checks; the button starts disabled in the designer, so no check can begin before
		/// this runs.
		/// </summary>
		public void LocalDataLoaded()
		{
			if (autoCheckCheckBox.Checked)
				CheckForUpdate();
			else
			{
				manualCheckButton.Enabled = true;
				statusBar.Text = "Ready";
			}
		}

		/// <summary>
		/// Begins the asynchronous version check, passing the service object as state so the
		/// callback can call the matching End method on it; the button stays disabled until a
		/// callback re-enables it.
		/// </summary>
		private void CheckForUpdate()
		{
			manualCheckButton.Enabled = false;
			statusBar.Text = "Checking for update...";
			EditVoicepack.UpdateService.Update updateService = new EditVoicepack.UpdateService.Update();
			// Rewrites the service URL only when it still contains the development path; any other
			// URL is left unchanged.
			updateService.Url = updateService.Url.Replace("localhost/FlightSimulator/EditVoicepack/", "www.vp-support.example/");

			DateTime lastupdate = MainForm.LocalDataStorage.LastUpdate.ToLocalTime();
			string currentVersion = MainForm.Version.ToString();
			string lastWebDisplayString = MainForm.UserPreferences.UpdateWebDisplayString;
			string gvpFile = this.GvpFilename;
			// The bare gvp file name and its original length are sent along with the version, the
			// last update time and the last displayed string.
			uint gvpFileSize = MainForm.GvpHandler.OriginalFileLength;

			System.AsyncCallback checkVersionCallback = new AsyncCallback(this.CheckVersionCallback);
			updateService.BeginCheckVersion(currentVersion, lastupdate, lastWebDisplayString, gvpFile, gvpFileSize, checkVersionCallback, updateService);
		}

		private string GvpFilename
		{
			get 
			{
				// Only the name part of the handler's path is kept, so a full path with
				// directories yields just the file name.
				FileInfo fileInfo = new FileInfo(MainForm.GvpHandler.FileName);
				return fileInfo.Name;
			}
		}

		public void CheckVersionCallback(IAsyncResult ar)
		{
			// This runs on the thread that completed the web call; handing off to the form's
			// thread lets the handler touch controls.
			AsyncCallbackDelegate del = new AsyncCallbackDelegate(CheckVersionCallbackCorrectThread);
			InvokeUnlessClosed(del, ar);
		}

		/// <summary>
		/// An answer that arrives after DoClose has closed the window is dropped.
		/// </summary>
		private void InvokeUnlessClosed(AsyncCallbackDelegate del, IAsyncResult ar)
		{
			try
			{
				this.Invoke(del, new object[] {ar});
			}
			catch (InvalidOperationException)
			{
				if (!doClose)
					throw;
			}
		}

		/// <summary>
		/// Ends the version call, loads the server page if one is given, shows the form when the
		/// server forces it or updates exist, and chains the update download. Any exception,
		/// including one from EndCheckVersion, is stored and leaves the button usable, with its
		/// text reset to checking.
		/// </summary>
		public void CheckVersionCallbackCorrectThread(IAsyncResult ar)
		{
			try
			{
				EditVoicepack.UpdateService.Update updateService = (EditVoicepack.UpdateService.Update)ar.AsyncState;
				EditVoicepack.UpdateService.CheckVersionResult result  = null;
				result = updateService.EndCheckVersion(ar);
				object dummy = null;
				// An empty WebDisplay means there is no page, so the browser stays hidden and the
				// form stays short.
				if (result.WebDisplay != "")
					axWebBrowser.Navigate(result.WebDisplay, ref dummy, ref dummy, ref dummy, ref dummy);
				
				// Held until the user has actually seen the page; see CheckIfUserSeeWeb.
				updateWebDisplayString = result.WebDisplayedString;

				if ((result.ForceWebDisplay) || (result.VoicepackUpdatesAvailable))
					this.Show();

				if (result.VoicepackUpdatesAvailable)
				{
					statusBar.Text = "Downloading update...";
					// The button stays disabled during the download; its new text only matters
					// once the download callback enables it with voicepackUpdate set.
					manualCheckButton.Text = "&Install Update";
					string gvpFile = this.GvpFilename;
					System.AsyncCallback getVoicepackUpdatesCallback = new AsyncCallback(this.GetVoicepackUpdatesCallback);
					DateTime lastupdate = MainForm.LocalDataStorage.LastUpdate.ToLocalTime();
					updateService.BeginGetVoicepackUpdates(lastupdate, gvpFile, MainForm.GvpHandler.OriginalFileLength, getVoicepackUpdatesCallback, updateService);
				}
				else
				{
					statusBar.Text = "Ready";
					manualCheckButton.Enabled = true;
				}
			}
			catch (Exception e)
			{
				onlineException = e;
				statusBar.Text = "Ready (Last attempt to contact the server failed)";
				manualCheckButton.Enabled = true;
				manualCheckButton.Text = "&Check for Update";
				e.ToString();
			}
		}

		public void GetVoicepackUpdatesCallback(IAsyncResult ar)
		{
			AsyncCallbackDelegate del = new AsyncCallbackDelegate(GetVoicepackUpdatesCallbackCorrectThread);
			InvokeUnlessClosed(del, ar);
		}

		/// <summary>
		/// Stores the downloaded update so that the next button click installs it, and shows the
		/// form so the user can do so.
		/// </summary>
		public void GetVoicepackUpdatesCallbackCorrectThread(IAsyncResult ar)
		{
			try
			{
				EditVoicepack.UpdateService.Update updateService = (EditVoicepack.UpdateService.Update)ar.AsyncState;
				voicepackUpdate = updateService.EndGetVoicepackUpdates(ar);
				statusBar.Text = "Ready";
				manualCheckButton.Enabled = true;
				this.Show();
				onlineException = null;
			}
			catch (Exception e)
			{
				onlineException = e;
				statusBar.Text = "Ready (Last attempt to contact the server failed)";
				manualCheckButton.Enabled = true;
				manualCheckButton.Text = "&Check for Update";
				e.ToString();
			}
		}

		public void DoClose()
		{
			// Lets the following Close really close the form instead of hiding it, and makes
			// callbacks that arrive late be dropped.
			doClose = true;
			this.Close();
		}

		private void UpdateForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Without DoClose, a close only hides the form, so its state and any pending download
			// survive.
			if (!doClose)
			{
				e.Cancel = true;
				Hide();
			}
		}

		private void axWebBrowser_DocumentComplete(object sender, AxSHDocVw.DWebBrowserEvents2_DocumentCompleteEvent e)
		{
			// The first finished page restores the designer height and reveals the browser; later
			// pages leave the size alone.
			if (!alreadyShown)
			{
				this.ClientSize = new Size(this.ClientSize.Width, originalHeight);
				alreadyShown = true;
				this.Invalidate(true);
			}
			CheckIfUserSeeWeb();
		}

		/// <summary>
		/// Requires voicepackUpdate to be non-null. Groups are replaced by GUID and new ones are
		/// appended; deleted GUIDs are removed; modifications and callsigns are then merged by id.
		/// </summary>
		private void InstallUpdate()
		{
			try
			{
				buttonOfflineUpdate.Enabled = false;
				statusBar.Text = "Installing update...";
				
				// Included states are recorded by GUID before the group array is replaced and
				// reapplied afterwards; otherwise the states carried in the update would overwrite
				// the user's choices.
				Hashtable groupsIncludesSettings = new Hashtable();
				RecordGroupIncludedSettings(MainForm.LocalDataStorage.GroupsRoot.Items, groupsIncludesSettings);

				ArrayList groups = new ArrayList(MainForm.LocalDataStorage.GroupsSerializable);
				// Maps each current group's GUID text to its position, so updated groups replace
				// entries in place and keep their order. Hashtable.Add throws on a duplicate GUID,
				// aborting before any stored data changes.
				Hashtable hash = new Hashtable();
				for (int i = 0; i < groups.Count; i++)
				{
					GroupFlatSerializable g = (GroupFlatSerializable)groups[i];
					hash.Add(g.Group.GuidIdText, i);
				}
				foreach(GroupFlatSerializable group in voicepackUpdate.GroupsSerializable)
				{
					// For example, local groups A, B and update groups B', C give A, B', C.
					int index = -1;
					if (hash.ContainsKey(group.Group.GuidIdText))
						index = (int)hash[group.Group.GuidIdText];
					if (index >= 0)
						groups[index] = group;
					else
						groups.Add(group);
				}
				// BinarySearch needs a sorted list; walking backwards keeps the remaining indexes
				// valid while items are removed.
				voicepackUpdate.DeletedGroups.Sort();
				for (int i = groups.Count-1; i >= 0; i--)
				{
					if (voicepackUpdate.DeletedGroups.BinarySearch(((GroupFlatSerializable)groups[i]).Group.GuidId) >= 0)
						groups.RemoveAt(i);
				}
				MainForm.LocalDataStorage.GroupsSerializable = (GroupFlatSerializable[])groups.ToArray(typeof(GroupFlatSerializable));

				RestoreGroupIncludedSettings(MainForm.LocalDataStorage.GroupsRoot.Items, groupsIncludesSettings);

				foreach (Modification modification in voicepackUpdate.Modifications)
				{
					// An existing modification's included state wins over the update's; a new
					// modification keeps the state it came with.
					IncludedStates includedState = modification.IncludedState;
					Modification existing = MainForm.LocalDataStorage.Modifications[modification.GuidId];	
					if (existing != null)
					{
						includedState = existing.IncludedState;	
						MainForm.LocalDataStorage.Modifications.Remove(existing);
					}
					modification.IncludedState = includedState;
					MainForm.LocalDataStorage.Modifications.Add(modification);
				}

				// Deletions run after additions, so an id that is both added and deleted ends up
				// removed.
				foreach (DeletedModification deletedModification in voicepackUpdate.DeletedModifications)
				{
					 Modification existing = MainForm.LocalDataStorage.Modifications[deletedModification.GuidId];
					 if (existing != null)
						MainForm.LocalDataStorage.Modifications.Remove(existing);
				}

				// Callsigns are replaced whole; no state from the old entry is kept.
				foreach (DiviatingCallsign dc in voicepackUpdate.DiviatingCallsigns)
				{
					DiviatingCallsign existing = MainForm.LocalDataStorage.DiviatingCallsigns[dc.Id];
					if (existing != null)
						MainForm.LocalDataStorage.DiviatingCallsigns.Remove(existing);
					MainForm.LocalDataStorage.DiviatingCallsigns.Add(dc);
				}
				foreach (DeletedDiviatingCallsign ddc in voicepackUpdate.DeletedDiviatingCallsigns)
				{
					DiviatingCallsign existing = MainForm.LocalDataStorage.DiviatingCallsigns[ddc.Id];
					if (existing != null)
						MainForm.LocalDataStorage.DiviatingCallsigns.Remove(existing);
				}

				// Takes the update's timestamp, which later online checks and offline files are
				// compared against.
				MainForm.LocalDataStorage.LastUpdate = this.voicepackUpdate.LastUpdate;
				MainForm.LocalDataStorage.SetDirty(true);

				// Rebuilds the tree view from the merged data and validates it against the loaded
				// gvp file.
				MainForm.TheMainForm.MainTreeView.Populate();
				Validator.Validate(MainForm.GvpHandler, MainForm.LocalDataStorage);

				voicepackUpdate = null;

				statusBar.Text = "Ready";
				manualCheckButton.Text = "&Check for Update";
				this.Hide();

				DateTime lastUpdate = MainForm.LocalDataStorage.LastUpdate.ToLocalTime();
				labelLastUpdate.Text = lastUpdate.ToShortDateString() + " " + lastUpdate.ToLongTimeString();
			}
			finally 
			{
				// Re-enabled even when the merge throws; the exception still propagates to the
				// caller.
				buttonOfflineUpdate.Enabled = true;
			}
		}
		/// <summary>
		/// Walks the whole group tree depth-first; Add throws if the same GUID appears twice.
		/// </summary>
		private void RecordGroupIncludedSettings(Groups groups, Hashtable table)
		{
			foreach (Group group in groups)
			{
				table.Add(group.GuidId, group.IncludedState);
				RecordGroupIncludedSettings(group.Items, table);
			}
		}
		/// <summary>
		/// Groups missing from the table, such as newly added ones, keep the state they arrived
		/// with.
		/// </summary>
		private void RestoreGroupIncludedSettings(Groups groups, Hashtable table)
		{
			foreach (Group group in groups)
			{
				object o = table[group.GuidId];
				if (o != null)
					group.IncludedState = (IncludedStates)o;

				RestoreGroupIncludedSettings(group.Items, table);
			}
		}

		private void autoCheckCheckBox_Click(object sender, System.EventArgs e)
		{
			// Saved on every click, not only when the form closes.
			MainForm.UserPreferences.CheckForUpdatesOnStartup = autoCheckCheckBox.Checked;
		}

		private void UpdateForm_VisibleChanged(object sender, System.EventArgs e)
		{
			CheckIfUserSeeWeb();
		}

		/// <summary>
		/// Records the displayed string only when the form is visible and a page has loaded. It is
		/// called from both events because either one may happen last.
		/// </summary>
		private void CheckIfUserSeeWeb()
		{
			if (!Visible)
				return;
			if (!alreadyShown)
				return;
			MainForm.UserPreferences.UpdateWebDisplayString = updateWebDisplayString;
		}

		/// <summary>
		/// Returns false when the file is not newer than the installed data, and throws when the
		/// update entry is missing. Otherwise it installs at once, after all streams are closed.
		/// </summary>
		public bool InstallOfflineUpdateFile(string filename)
		{
			Stream file = null;
			Stream input = null;
			ZipFile zipFile = null;
			voicepackUpdate = null;
			try
			{
				file = new FileStream(filename, FileMode.Open, FileAccess.Read);
				file.Seek(4, SeekOrigin.Begin);
				// The first four bytes are skipped, and the archive is read from a sub-stream of
				// the remaining length.
				input = new SubStream(file, file.Length-4);
				zipFile = new ZipFile(input);

				string fileComment = zipFile.ZipFileComment;
				// A missing comment, or one that does not parse after "Date:", leaves MaxValue,
				// which always passes the check below, so the decision falls to the timestamp
				// inside the data.
				DateTime date = DateTime.MaxValue;
				if (fileComment != null)
				{
					try
					{
						if (fileComment.StartsWith("Date:"))
						{
							date = Convert.ToDateTime(fileComment.Substring(5));
						}
					}
					catch {}
				}
				if (date <= MainForm.LocalDataStorage.LastUpdate)
					return false;

				int index = zipFile.FindEntry("EditVoicepack31Update.xml", true);
				if (index < 0)
					throw new Exception("This is not a valid update file. It might be for another version of EditVoicepack.");

				voicepackUpdate = LocalDataStorage.DeSerialize(MainForm.InstallDirectory, new SubStream(zipFile.GetInputStream(index), zipFile[index].Size), 10);

				// This second check uses the data's own timestamp, which matters when the comment
				// date is absent or unparseable.
				if (voicepackUpdate.LastUpdate <= MainForm.LocalDataStorage.LastUpdate)
				{
					// The refused update is not kept for the Install button.
					voicepackUpdate = null;
					return false;
				}

			}
			finally
			{
				if (zipFile != null)
					zipFile.Close();
				if (input != null)
					input.Close();
				if (file != null)
					file.Close();
			}
			if (voicepackUpdate != null)
				InstallUpdate();

			return true;
		}

		private void buttonOfflineUpdate_Click(object sender, System.EventArgs e)
		{
			try
			{
				OpenFileDialog dialog = new OpenFileDialog();
				dialog.Filter = "EditVoicepack Update Files (*.EvpUpd)|*.EvpUpd";
				if (dialog.ShowDialog() == DialogResult.OK)
				{
					// A false result is turned into an exception so that it appears in the same
					// error box.
					if (!InstallOfflineUpdateFile(dialog.FileName) )
						throw new Exception("A similar or newer update is already installed");
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, "Unable to load update: \n"+ex.Message, "EditVoicepack", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void linkLabelEmail_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			System.Diagnostics.Process.Start(linkLabelEmail.Text);
		}

		private void statusBar_DoubleClick(object sender, System.EventArgs e)
		{
			if (onlineException != null)
			{
				// Joins the message and stack trace of each exception down the inner chain,
				// outermost first, separated by dashed lines.
				string errorMessage = "";
				Exception exception = onlineException;
				while (exception != null)
				{
					errorMessage = errorMessage + exception.Message+"\r\n"+exception.StackTrace+"\r\n--------\r\n";
					exception = exception.InnerException;
				}
				MessageBox.Show(this, errorMessage, "EditVoicepack", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
	}
}
