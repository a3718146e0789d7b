/*
 * Main window of a Flight Simulator voicepack editor and the program's entry point: it finds the
 * simulator folder from the registry, loads the .gvp voicepack and the XML data file on a
 * background thread, and shows a tree whose selected node's control fills the right-hand panel.
 * Long tasks (load, save, voicepack update and restore) each run on their own thread, bracketed by
 * DisableMenues and EnableMenues, which remember which menu items to turn back on and replay a
 * close the user asked for meanwhile. The voicepack handler, the data storage and the user
 * preferences are held in static fields that other classes read through static properties. Update
 * Voicepack rewrites the voicepack from the included modifications, optionally swapping in an
 * accelerated copy and hiding the original under an .evpOrg suffix. Admin menu items exchange
 * modification requests with a SendModificationService client and publish the data file and an
 * update file to a file share.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;
using System.IO;
using ICSharpCode.SharpZipLib.Checksums;
using Microsoft.Win32;
using System.Threading;
using System.Xml;

namespace EditVoicepack
{
	/// <summary>
	/// Main window of the voicepack editor.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.StatusBar statusBar;
		private EditVoicepack.MainTreeView mainTreeView;
		/// <summary>
		/// Cached simulator folder; it stays null until the first successful FSDirectory read sets
		/// it.
		/// </summary>
		private static string fsDirectory = null;
		private System.Windows.Forms.Splitter mainSplitter;
		private System.Windows.Forms.Panel panelMain;
		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.MenuItem menuItemFile;
		private System.Windows.Forms.MenuItem menuItemSave;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItemCreateBackup;
		private System.Windows.Forms.MenuItem menuItemRestoreBackup;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem menuItemExit;
		private System.Windows.Forms.MenuItem menuItemTools;
		private System.Windows.Forms.MenuItem menuItemUpdateVoicepack;
		private System.Windows.Forms.MenuItem menuItemRestoreVoicepack;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuItemUpdateAirlinesCfg;
		private System.Windows.Forms.MenuItem menuItemLoadGvpFile;
		private System.Windows.Forms.MenuItem menuItemHelp;
		private System.Windows.Forms.MenuItem menuItemAbout;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem menuItemImport;
		private System.Windows.Forms.MenuItem menuItemUserGuide;
		private System.Windows.Forms.MenuItem menuItemReviewUploads;
		private System.Windows.Forms.MenuItem menuItemSendToServer;
		/// <summary>
		/// Static so Main can join the most recent load thread after the message loop ends.
		/// </summary>
		private static Thread initializeThread = null;
		/// <summary>
		/// Set in Main before Application.Run; TheMainForm returns it, and DisplayLoadError and
		/// FSDirectory use it as the owner of their message boxes.
		/// </summary>
		private static MainForm mainForm;
		private System.Windows.Forms.MenuItem menuItemViewMissing;
		private System.Windows.Forms.MenuItem menuItemHomepage;
		/// <summary>
		/// Created only when AdminMode is false (in mainForm_Load); every use checks it for null
		/// first.
		/// </summary>
		private UpdateForm updateForm;
		private System.Windows.Forms.MenuItem menuItemExportInstallationPackage;
		private String binaryPackageCreator = null;
		private String binaryPackageCreatorID = null;
		private System.Windows.Forms.MenuItem menuItemDiviatingCallsigns;
		private System.Windows.Forms.MenuItem menuItemValidateDeletions;
		private System.Windows.Forms.MenuItem menuItemToolDiv1;
		private System.Windows.Forms.MenuItem menuItemToolDiv2;
		private delegate void SetStatusBarTextDelegate(String text);

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// asyncLoadFileName and asyncSetDirtyWhenLoaded carry AsyncLoad's arguments to
		/// InitializeThread, which as a ThreadStart target takes no parameters.
		/// </summary>
		private String asyncLoadFileName = null;
		private Boolean asyncSetDirtyWhenLoaded = false;
		/// <summary>
		/// True while the original voicepack is hidden as .evpOrg and the accelerated copy is in
		/// use; set by InitializeGvpHandler and by the update and restore code.
		/// </summary>
		private Boolean useIncreasedSpeedData = false;
		private static EditVoicepack.LocalDataStorage localDataStorage = null;
		private static EditVoicepack.GvpHandler gvpHandler = null;
		/// <summary>
		/// Set by MainForm_Closing when a close arrives during a task. EnableMenues closes the form
		/// again once the task ends, and DisableMenuItems clears it when a task starts.
		/// </summary>
		private bool closeRequestedWhenBusy = false;
		/// <summary>
		/// Target path handed from Save(string) to the AsyncSave thread.
		/// </summary>
		private string asyncSaveFileName = null;						
		/// <summary>
		/// True from DisableMenues until EnableMenues; while it is set, MainForm_Closing cancels
		/// every close.
		/// </summary>
		private bool uinterruptableTaskInProgress = false;
		/// <summary>
		/// Marks a close that waits for the save begun by its own Yes answer, so the replayed close
		/// does not show the Update Voicepack warning a second time.
		/// </summary>
		private bool closeAfterSave = false;
		/// <summary>
		/// Items that DisableMenues switched off. EnableMenues turns back on only these, so items
		/// that were already disabled, such as Save on clean data, stay disabled.
		/// </summary>
		private ArrayList enabledMenuItems = new ArrayList();
		private ProgressForm updateVoicepackProgressForm = null;
		/// <summary>
		/// Set by the progress form's Cancel event on the UI thread and polled by the update thread
		/// through UpdateGvpFileCancelCallback.
		/// </summary>
		private bool updateVoicepackCancel = false;
		private bool updateVoicepackCreateAccelerated = false;
		private bool updateVoicepackRemoveAccelerated = false;
		/// <summary>
		/// 0 while the accelerated copy is being built and 1 for the main update;
		/// UpdateGvpFileProgressCallback uses it to split the progress bar into two halves.
		/// </summary>
		private int updateVoicepackStage = 0;
		private delegate void DisplayLoadErrorDelegate(string message);
		private delegate void VoidDelegate();
		private CreateBinaryPackageWizard createBinaryPackageWizard = new CreateBinaryPackageWizard();
		/// <summary>
		/// Read once when the class is initialized, before the form exists, so mainForm_Load can
		/// apply the stored window and tree sizes.
		/// </summary>
		private static UserPreferences userPreferences = EditVoicepack.UserPreferences.Deserialize();
		
		/// <summary>
		/// Builds the controls, tells Validator whether admin-client checks run, routes tree
		/// selections to OnNodeSelected and hides the User's Guide item when readme.html is absent;
		/// the export and callsign items are hidden in every case.
		/// </summary>
		public MainForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			Validator.RunAdminClientValidators = MainForm.AdminMode;

			mainTreeView.NewNodeSelectedEvent += new NewNodeSelectedDelegate(this.OnNodeSelected);
			System.IO.FileInfo fi = new FileInfo(DocumentationPath);
			if (!fi.Exists)
			{
				menuItemUserGuide.Visible = false;
			}
			menuItemExportInstallationPackage.Visible = false;
			menuItemDiviatingCallsigns.Visible = false;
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainForm));
			this.statusBar = new System.Windows.Forms.StatusBar();
			this.mainTreeView = new EditVoicepack.MainTreeView();
			this.mainSplitter = new System.Windows.Forms.Splitter();
			this.panelMain = new System.Windows.Forms.Panel();
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.menuItemFile = new System.Windows.Forms.MenuItem();
			this.menuItemSave = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItemCreateBackup = new System.Windows.Forms.MenuItem();
			this.menuItemRestoreBackup = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.menuItemUpdateVoicepack = new System.Windows.Forms.MenuItem();
			this.menuItemRestoreVoicepack = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.menuItemImport = new System.Windows.Forms.MenuItem();
			this.menuItemExportInstallationPackage = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.menuItemExit = new System.Windows.Forms.MenuItem();
			this.menuItemTools = new System.Windows.Forms.MenuItem();
			this.menuItemUpdateAirlinesCfg = new System.Windows.Forms.MenuItem();
			this.menuItemViewMissing = new System.Windows.Forms.MenuItem();
			this.menuItemToolDiv1 = new System.Windows.Forms.MenuItem();
			this.menuItemDiviatingCallsigns = new System.Windows.Forms.MenuItem();
			this.menuItemLoadGvpFile = new System.Windows.Forms.MenuItem();
			this.menuItemValidateDeletions = new System.Windows.Forms.MenuItem();
			this.menuItemToolDiv2 = new System.Windows.Forms.MenuItem();
			this.menuItemReviewUploads = new System.Windows.Forms.MenuItem();
			this.menuItemSendToServer = new System.Windows.Forms.MenuItem();
			this.menuItemHelp = new System.Windows.Forms.MenuItem();
			this.menuItemUserGuide = new System.Windows.Forms.MenuItem();
			this.menuItemHomepage = new System.Windows.Forms.MenuItem();
			this.menuItemAbout = new System.Windows.Forms.MenuItem();
			this.SuspendLayout();
			// 
			// statusBar
			// 
			this.statusBar.Location = new System.Drawing.Point(0, 424);
			this.statusBar.Name = "statusBar";
			this.statusBar.Size = new System.Drawing.Size(768, 22);
			this.statusBar.TabIndex = 0;
			// 
			// mainTreeView
			// 
			this.mainTreeView.Dock = System.Windows.Forms.DockStyle.Left;
			this.mainTreeView.HideSelection = false;
			this.mainTreeView.LabelEdit = true;
			this.mainTreeView.Location = new System.Drawing.Point(0, 0);
			this.mainTreeView.Name = "mainTreeView";
			this.mainTreeView.Size = new System.Drawing.Size(216, 424);
			this.mainTreeView.Sorted = true;
			this.mainTreeView.TabIndex = 1;
			// 
			// mainSplitter
			// 
			this.mainSplitter.Location = new System.Drawing.Point(216, 0);
			this.mainSplitter.Name = "mainSplitter";
			this.mainSplitter.Size = new System.Drawing.Size(3, 424);
			this.mainSplitter.TabIndex = 2;
			this.mainSplitter.TabStop = false;
			// 
			// panelMain
			// 
			this.panelMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelMain.Location = new System.Drawing.Point(219, 0);
			this.panelMain.Name = "panelMain";
			this.panelMain.Size = new System.Drawing.Size(549, 424);
			this.panelMain.TabIndex = 3;
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.menuItemFile,
																					 this.menuItemTools,
																					 this.menuItemHelp});
			// 
			// menuItemFile
			// 
			this.menuItemFile.Index = 0;
			this.menuItemFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.menuItemSave,
																						 this.menuItem1,
																						 this.menuItemCreateBackup,
																						 this.menuItemRestoreBackup,
																						 this.menuItem2,
																						 this.menuItemUpdateVoicepack,
																						 this.menuItemRestoreVoicepack,
																						 this.menuItem3,
																						 this.menuItemImport,
																						 this.menuItemExportInstallationPackage,
																						 this.menuItem4,
																						 this.menuItemExit});
			this.menuItemFile.Text = "&File";
			// 
			// menuItemSave
			// 
			this.menuItemSave.Enabled = false;
			this.menuItemSave.Index = 0;
			this.menuItemSave.Shortcut = System.Windows.Forms.Shortcut.CtrlS;
			this.menuItemSave.Text = "&Save";
			this.menuItemSave.Click += new System.EventHandler(this.menuItemSave_Click);
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 1;
			this.menuItem1.Text = "-";
			// 
			// menuItemCreateBackup
			// 
			this.menuItemCreateBackup.Index = 2;
			this.menuItemCreateBackup.Text = "&Create Backup...";
			this.menuItemCreateBackup.Click += new System.EventHandler(this.menuItemCreateBackup_Click);
			// 
			// menuItemRestoreBackup
			// 
			this.menuItemRestoreBackup.Index = 3;
			this.menuItemRestoreBackup.Text = "&Restore Backup...";
			this.menuItemRestoreBackup.Click += new System.EventHandler(this.menuItemRestoreBackup_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 4;
			this.menuItem2.Text = "-";
			// 
			// menuItemUpdateVoicepack
			// 
			this.menuItemUpdateVoicepack.Index = 5;
			this.menuItemUpdateVoicepack.Shortcut = System.Windows.Forms.Shortcut.CtrlU;
			this.menuItemUpdateVoicepack.Text = "&Update Voicepack...";
			this.menuItemUpdateVoicepack.Click += new System.EventHandler(this.menuItemUpdateVoicepack_Click);
			// 
			// menuItemRestoreVoicepack
			// 
			this.menuItemRestoreVoicepack.Index = 6;
			this.menuItemRestoreVoicepack.Text = "R&estore Original Voicepack";
			this.menuItemRestoreVoicepack.Click += new System.EventHandler(this.menuItemRestoreVoicepack_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 7;
			this.menuItem3.Text = "-";
			// 
			// menuItemImport
			// 
			this.menuItemImport.Index = 8;
			this.menuItemImport.Text = "&Import...";
			this.menuItemImport.Click += new System.EventHandler(this.menuItemImport_Click);
			// 
			// menuItemExportInstallationPackage
			// 
			this.menuItemExportInstallationPackage.Index = 9;
			this.menuItemExportInstallationPackage.Text = "&Export Installation Package...";
			this.menuItemExportInstallationPackage.Click += new System.EventHandler(this.menuItemExportInstallationPackage_Click);
			// 
			// menuItem4
			// 
			this.menuItem4.Index = 10;
			this.menuItem4.Text = "-";
			// 
			// menuItemExit
			// 
			this.menuItemExit.Index = 11;
			this.menuItemExit.Text = "E&xit";
			this.menuItemExit.Click += new System.EventHandler(this.menuItemExit_Click);
			// 
			// menuItemTools
			// 
			this.menuItemTools.Index = 1;
			this.menuItemTools.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						   this.menuItemUpdateAirlinesCfg,
																						   this.menuItemViewMissing,
																						   this.menuItemToolDiv1,
																						   this.menuItemDiviatingCallsigns,
																						   this.menuItemLoadGvpFile,
																						   this.menuItemValidateDeletions,
																						   this.menuItemToolDiv2,
																						   this.menuItemReviewUploads,
																						   this.menuItemSendToServer});
			this.menuItemTools.Text = "&Tools";
			// 
			// menuItemUpdateAirlinesCfg
			// 
			this.menuItemUpdateAirlinesCfg.Index = 0;
			this.menuItemUpdateAirlinesCfg.Text = "Update &airlines.cfg";
			this.menuItemUpdateAirlinesCfg.Click += new System.EventHandler(this.menuItemUpdateAirlinesCfg_Click);
			// 
			// menuItemViewMissing
			// 
			this.menuItemViewMissing.Index = 1;
			this.menuItemViewMissing.Shortcut = System.Windows.Forms.Shortcut.CtrlM;
			this.menuItemViewMissing.Text = "View &Missing...";
			this.menuItemViewMissing.Click += new System.EventHandler(this.menuItemViewMissing_Click);
			// 
			// menuItemToolDiv1
			// 
			this.menuItemToolDiv1.Index = 2;
			this.menuItemToolDiv1.Text = "-";
			// 
			// menuItemDiviatingCallsigns
			// 
			this.menuItemDiviatingCallsigns.Index = 3;
			this.menuItemDiviatingCallsigns.Text = "&Diviating Callsigns...";
			this.menuItemDiviatingCallsigns.Click += new System.EventHandler(this.menuItemDiviatingCallsigns_Click);
			// 
			// menuItemLoadGvpFile
			// 
			this.menuItemLoadGvpFile.Index = 4;
			this.menuItemLoadGvpFile.Text = "Load new Gvp File...";
			this.menuItemLoadGvpFile.Click += new System.EventHandler(this.menuItemLoadGvpFile_Click);
			// 
			// menuItemValidateDeletions
			// 
			this.menuItemValidateDeletions.Index = 5;
			this.menuItemValidateDeletions.Text = "Validate Deletions";
			this.menuItemValidateDeletions.Click += new System.EventHandler(this.menuItemValidateDeletions_Click);
			// 
			// menuItemToolDiv2
			// 
			this.menuItemToolDiv2.Index = 6;
			this.menuItemToolDiv2.Text = "-";
			// 
			// menuItemReviewUploads
			// 
			this.menuItemReviewUploads.Index = 7;
			this.menuItemReviewUploads.Text = "&Review Uploads...";
			this.menuItemReviewUploads.Click += new System.EventHandler(this.menuItemReviewUploads_Click);
			// 
			// menuItemSendToServer
			// 
			this.menuItemSendToServer.Index = 8;
			this.menuItemSendToServer.Text = "Send to Server";
			this.menuItemSendToServer.Click += new System.EventHandler(this.menuItemSendToServer_Click);
			// 
			// menuItemHelp
			// 
			this.menuItemHelp.Index = 2;
			this.menuItemHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.menuItemUserGuide,
																						 this.menuItemHomepage,
																						 this.menuItemAbout});
			this.menuItemHelp.Text = "&Help";
			// 
			// menuItemUserGuide
			// 
			this.menuItemUserGuide.Index = 0;
			this.menuItemUserGuide.Text = "&User\'s Guide...";
			this.menuItemUserGuide.Click += new System.EventHandler(this.menuItemUserGuide_Click);
			// 
			// menuItemHomepage
			// 
			this.menuItemHomepage.Index = 1;
			this.menuItemHomepage.Text = "&Homepage...";
			this.menuItemHomepage.Click += new System.EventHandler(this.menuItemHomepage_Click);
			// 
			// menuItemAbout
			// 
			this.menuItemAbout.Index = 2;
			this.menuItemAbout.Text = "&About...";
			this.menuItemAbout.Click += new System.EventHandler(this.menuItemAbout_Click);
			// 
			// MainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(768, 446);
			this.Controls.Add(this.panelMain);
			this.Controls.Add(this.mainSplitter);
			this.Controls.Add(this.mainTreeView);
			this.Controls.Add(this.statusBar);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.mainMenu;
			this.Name = "MainForm";
			this.Text = "EditVoicepack";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.MainForm_Closing);
			this.Load += new System.EventHandler(this.mainForm_Load);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			// The form is stored before Application.Run so TheMainForm returns it while loading is
			// under way.
			mainForm = new MainForm();
			Application.Run(mainForm);
			// The Join keeps the process alive until the last load thread started by AsyncLoad has
			// ended.
			if (initializeThread != null)
			{
				initializeThread.Join();
			}
		}

		public static MainForm TheMainForm
		{
			get
			{
				return mainForm;
			}
		}

		public static LocalDataStorage LocalDataStorage
		{
			get
			{
				return localDataStorage;
			}
		}

		public static GvpHandler GvpHandler
		{
			get
			{
				return gvpHandler;
			}
		}

		public MainTreeView MainTreeView
		{
			get
			{
				return mainTreeView;
			}
		}

		public static UserPreferences UserPreferences
		{
			get
			{
				return userPreferences;
			}
		}

		private void mainForm_Load(object sender, System.EventArgs e)
		{
			// The form has been scaled for its font (AutoScaleBaseSize) when it loads, so the stored
			// sizes are applied here. A value of -1 means no size was stored, and the designer size
			// is kept.
			if ((MainForm.UserPreferences.MainFormWidth != -1) &&
				(MainForm.UserPreferences.MainFormHeight != -1))
			{
				this.Size = new System.Drawing.Size(MainForm.UserPreferences.MainFormWidth,
					MainForm.UserPreferences.MainFormHeight);
			}
			if (MainForm.UserPreferences.Maximized)
			{
				this.WindowState = FormWindowState.Maximized;
			}
			else
			{
				this.WindowState = FormWindowState.Normal;
			}
			if (MainForm.UserPreferences.MainTreeWidth != -1)
			{
				this.mainTreeView.Width = MainForm.UserPreferences.MainTreeWidth;
			}
			// Caps the tree at 80% of the form width using integer arithmetic: with the form 768
			// pixels wide, a stored tree width above 614 becomes 614.
			if (this.mainTreeView.Width > this.Width * 80 / 100)
			{
				this.mainTreeView.Width = this.Width * 80 / 100;
			}
			// AdminMode returns false in this class, so this branch creates the update window and
			// hides the admin-only Tools items and their separators.
			if (!MainForm.AdminMode)
			{
				updateForm = new UpdateForm();
				updateForm.Owner = this;
				menuItemLoadGvpFile.Visible = false;
				menuItemReviewUploads.Visible = false;
				menuItemSendToServer.Visible = false;
				menuItemValidateDeletions.Visible = false;
				menuItemToolDiv1.Visible = false;
				menuItemToolDiv2.Visible = false;
			}

			// Sets the title and disables Save before any data exists; the Invoke inside can fail
			// this early, which OnDirtyChanged ignores.
			OnDirtyChanged(false);
			// Reading FSDirectory ends the process itself when no valid installation is found.
			if (FSDirectory == null)
			{
				return;
			}

			// Returns false only when the user cancels the prompt about an older data file.
			Boolean shouldLoad = PreviousVersionDataFile();

			if (shouldLoad)
			{
				AsyncLoad(XmlDirectory + @"\EditVoicepackData.xml", false);
			}
			else
			{
				// Cancel on the import prompt ends the application without loading anything. With
				// no data loaded, MainForm_Closing (which Application.Exit raises) cannot run: the
				// program ends here instead.
				Environment.Exit(0);
			}

		}

		/// <summary>
		/// Computes a CRC-32 over the whole file, reading 32 KB at a time, so two data files can be
		/// compared by content. A missing file makes File.OpenRead throw.
		/// </summary>
		private long GetFileChecksum(String path)
		{
			Crc32 crc = new Crc32();
			byte[] buffer = new byte[32768];
			System.IO.Stream stream = File.OpenRead(path);
			try
			{
				int numRead;
				while ((numRead = stream.Read(buffer, 0, buffer.Length)) > 0)
					crc.Update(buffer, 0, numRead);
			}
			finally
			{
				stream.Close();
			}
			return crc.Value;
		}

		/// <summary>
		/// Handles a data file that an earlier version left in the temp folder under a fixed name.
		/// If its checksum equals the current data file's, result stays No and the temp copy is
		/// deleted without asking. Otherwise Yes copies it over the data file and then deletes it,
		/// No just deletes it, and Cancel keeps it and makes the method return false. With no temp
		/// file the method returns true.
		/// </summary>
		private bool PreviousVersionDataFile()
		{
			Boolean returnValue = true;
			String tempFile = Path.GetTempPath() + "EditVoicepack1D24A800-66F5-466f-B9D4-CE44251D0DA8.XML";
			if (File.Exists(tempFile))
			{
				String newFile = XmlDirectory + @"\EditVoicepackData.xml";
				DialogResult result = DialogResult.No;
				if (GetFileChecksum(tempFile) != GetFileChecksum(newFile))
				{
					String message;
					message = "A data file from a previous version of EditVoicepack has been detected.\r\n\r\n" +
							  "Do you want to import it into this version?\r\n\r\n" +
							  "- Select \"Yes\" if you had custom modifications you would like to preserve.\r\n" +
							  "- Select \"No\" if you have used the official updates only.\r\n\r\n" +
							  "If in doubt, select \"Yes\".";
					result = MessageBox.Show(
						this, 
						message,
						"EditVoicepack", 
						MessageBoxButtons.YesNoCancel, 
						MessageBoxIcon.Question);
				}

				switch (result)
				{
					case DialogResult.Cancel:
						returnValue = false;
						break;

					case DialogResult.Yes:
						File.Copy(tempFile, newFile, true);
						File.Delete(tempFile);
						break;

					case DialogResult.No:
						File.Delete(tempFile);
						break;
				}
			}
			return returnValue;
		}

		/// <summary>
		/// Starts loading fileName on a background thread. The tree is cleared first so no node
		/// refers to the old data, and the menus are disabled so nothing acts on the data while
		/// localDataStorage is replaced; InitializeThread re-enables them when it finishes.
		/// </summary>
		private void AsyncLoad(String fileName, Boolean setDirtyWhenLoaded)
		{	
			this.MainTreeView.Nodes.Clear();
			asyncLoadFileName = fileName;
			asyncSetDirtyWhenLoaded = setDirtyWhenLoaded;
			DisableMenues();

			// A new thread replaces the field on each call; Main joins whichever one was started
			// last.
			initializeThread = new Thread(new ThreadStart(InitializeThread));
			initializeThread.Name = "InitializeThread";
			initializeThread.Priority = ThreadPriority.BelowNormal;
			initializeThread.Start();
		}

		private void ClearStatusBarText()
		{
			SetStatusBarText(null);
		}

		/// <summary>
		/// Can be called from any thread: off the UI thread it re-enters itself through Invoke. A
		/// null text shows Ready. Any exception, such as Invoke failing once the window is gone, is
		/// swallowed.
		/// </summary>
		private void SetStatusBarText(String text)
		{
			try
			{
				if (this.InvokeRequired)
				{
					this.Invoke(
						new SetStatusBarTextDelegate(this.SetStatusBarText),
						new object[] {text});
				} 
				else
				{ 
					if (text == null)
					{
						this.statusBar.Text = "Ready";
					}
					else
					{
						this.statusBar.Text = text;
					}
				}
			}
			catch
			{
			}
		}
		
		/// <summary>
		/// Body of the load thread. It reads the voicepack, then the data file sized to the
		/// voicepack's voice count, then builds the tree, installs any offline update file and
		/// re-enables the menus. Failures go to DisplayLoadError, which ends the process. The
		/// deleted-item lists are emptied right after loading, so they start empty in each session.
		/// </summary>
		private void InitializeThread()
		{
			SetStatusBarText("Reading voicepack...");
			try
			{
				InitializeGvpHandler();
			}
			catch
			{
				DisplayLoadError("An error occured loading the Microsoft Voicepack - it might have been damaged.\r\n\r\n" +
					"Please read the EditVoicepack readme file (search for \".CAB\") for details on how to restore " +
					"the original voicepack from the Flight Simulator CD.");
				return;
			}

			SetStatusBarText("Loading data...");
			try
			{
				localDataStorage = LocalDataStorage.DeSerialize(asyncLoadFileName, gvpHandler.VoiceCollection.Count);
				localDataStorage.DeletedGroups.Clear();
				localDataStorage.DeletedModifications.Clear();
				localDataStorage.DeletedDiviatingCallsigns.Clear();
				Validator.Validate(gvpHandler, localDataStorage);
			}
			catch (System.Exception e)
			{
				DisplayLoadError("An error occured loading the data file - it might have been damaged.\r\n\r\n" +
					"Please restore a backup or reinstall EditVoicepack.\r\n\r\n" +
					e.Message);
				if (localDataStorage == null)
				{
					return;
				}
			}

			SetStatusBarText("Initializing user interface...");

			mainTreeView.Populate();
			// The storage object is new on each load, so the handler is attached again every time.
			localDataStorage.DirtyChangedEvent += new DirtyChangedDelegate(OnDirtyChanged);
			// Only in non-admin mode: a MinimumUpdate.evpdata file beside the program is installed
			// into the fresh data before the update window is told that loading is done.
			if (updateForm != null)
			{
				try
				{
					String fileName = XmlDirectory + @"\MinimumUpdate.evpdata";
					if (System.IO.File.Exists(fileName))
					{
						SetStatusBarText("Loading updates...");
						updateForm.InstallOfflineUpdateFile(fileName);
					}
				}
				catch (System.Exception e)
				{
					DisplayLoadError("Unable to load the update file: " + e.Message);
				}
				updateForm.LocalDataLoaded();
			}

			// Set for restored backups, so the restored content counts as unsaved until it is
			// written to the main data file.
			if (asyncSetDirtyWhenLoaded)
			{
				LocalDataStorage.SetDirty(true);
			}

			EnableMenues();
		}

		/// <summary>
		/// Marshals to the UI thread, shows the error with the main form as owner, then ends the
		/// process.
		/// </summary>
		private void DisplayLoadError(String message)
		{
			if (this.InvokeRequired)
			{
				this.Invoke(
					new DisplayLoadErrorDelegate(this.DisplayLoadError),
					new object[] {message});
			}
			else
			{
				MessageBox.Show(
					TheMainForm, 
					message,
					"EditVoicepack", 
					MessageBoxButtons.OK, 
					MessageBoxIcon.Error);
				// The load still counts as a task in progress, so MainForm_Closing would refuse the
				// close that Application.Exit asks for: the program ends here instead.
				Environment.Exit(0);
			}
		}

		/// <summary>
		/// Chooses the voicepack file in the SOUND folder: *big.gvp is preferred over *small.gvp,
		/// and only when neither exists are the .evpOrg copies tried, which turns on
		/// useIncreasedSpeedData. When several files match, the first one returned is used. Throws
		/// NotSupportedException when nothing is found, which InitializeThread reports as a damaged
		/// voicepack.
		/// </summary>
		private void InitializeGvpHandler()
		{		
			FileInfo[] fileList = new FileInfo[0];
			String fsDir = FSDirectory;
			if (fsDir != null)
			{
				DirectoryInfo dirInfoSound = new DirectoryInfo(fsDir + @"\SOUND");
				fileList = dirInfoSound.GetFiles("*big.gvp");
				if (fileList.Length == 0)
				{
					fileList = dirInfoSound.GetFiles("*small.gvp");
				}
				if (fileList.Length == 0)
				{
					fileList = dirInfoSound.GetFiles("*big.gvp.evpOrg");
					if (fileList.Length == 0)
					{
						fileList = dirInfoSound.GetFiles("*small.gvp.evpOrg");
					}
					if (fileList.Length != 0)
					{
						//Create an empty file to mark that increased speed
						//is enabled. We do not check the content of the file at
						//this stage.
						new GvpHandler(IncreasedSpeedGvpFileName, FSDirectory); 
						useIncreasedSpeedData = true;
					}
				}
			}
			if (fileList.Length == 0)
			{
				throw new System.NotSupportedException("Flight Simulator not installed, or unknown version.");
			}
			// In the accelerated case this is the hidden .evpOrg original, not the accelerated
			// copy; RemoveAcceleration cuts that last extension to restore the original name.
			String gvpFileName = fileList[0].FullName;
			gvpHandler = new GvpHandler(gvpFileName, FSDirectory);
		}

		/// <summary>
		/// Reads the simulator folder from the registry once and caches it. Doubled backslashes
		/// after the first character collapse to single ones (keeping the first character lets a
		/// leading double backslash survive), and a trailing one is dropped, so C:\\FS9\\ becomes
		/// C:\FS9. The folder must contain SOUND and Aircraft subfolders; otherwise an error is
		/// shown and the process exits, so callers never get null.
		/// </summary>
		public static String FSDirectory
		{
			get
			{
				if (fsDirectory == null)
				{
					RegistryKey key = Registry.LocalMachine;
					key = key.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft Games\Flight Simulator\9.0");
					if (key != null)
					{
						fsDirectory = (String)key.GetValue("EXE Path");
						key.Close();
						if (fsDirectory != null)
						{
							if (fsDirectory.Length > 0)
							{
								fsDirectory = fsDirectory[0] + fsDirectory.Substring(1).Replace(@"\\", @"\");
							}
							if (fsDirectory.EndsWith(@"\"))
							{
								fsDirectory = fsDirectory.Substring(0, fsDirectory.Length - 1);
							}
							DirectoryInfo dirSndCheck = new DirectoryInfo(fsDirectory + @"\SOUND");
							if (!dirSndCheck.Exists)
							{
								fsDirectory = null;
							}
							else
							{
								DirectoryInfo dirAcfCheck = new DirectoryInfo(fsDirectory + @"\Aircraft");
								if (!dirAcfCheck.Exists)
								{
									fsDirectory = null;
								}
							}
						}
					}
				}
				if (fsDirectory == null)
				{

					MessageBox.Show(
						TheMainForm,
						"The Registry key 'HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Microsoft Games\\Flight Simulator\\9.0'"
						+ " is missing or does not point to a valid installation of Flight Simulator.\n\n"
						+ "If you do not know how to fix this problem manually, please reinstall Flight Simulator.",
						"EditVoicepack",
						MessageBoxButtons.OK,
						MessageBoxIcon.Error);
					// The first access is mainForm_Load's, before any data is loaded, so
					// MainForm_Closing (which Application.Exit raises) cannot run: the program
					// ends here instead.
					Environment.Exit(0);
				}
				return fsDirectory;
			}
		}

		/// <summary>
		/// Path of the accelerated voicepack copy inside the simulator's Sound folder; building it
		/// goes through FSDirectory.
		/// </summary>
		private static String IncreasedSpeedGvpFileName
		{
			get
			{
				return FSDirectory + "\\Sound" + "\\Evp_Accelerated.gvp";
			}
		}

		/// <summary>
		/// Handler for the storage's dirty event, which can fire on any thread; Invoke runs the
		/// title and Save update on the UI thread and waits for it to finish.
		/// </summary>
		private void OnDirtyChanged(Boolean dirty)
		{
			try
			{
				this.Invoke(
					new DirtyChangedDelegate(this.OnDirtyChangedRightThread),
					new object[] {dirty});
			}
			catch (System.InvalidOperationException)
			{
				// This will throw an exception when OnDirtyChanged(false) is called before
				// the Form.Handle has been created.
			}
		}

		/// <summary>
		/// Builds the title, for example EditVoicepack* for unsaved data in non-admin mode, and
		/// enables Save exactly when dirty is true.
		/// </summary>
		private void OnDirtyChangedRightThread(Boolean dirty)
		{
			string windowText = "EditVoicepack";
			if (AdminMode)
			{
				windowText += " Administration Tool";
			}
			if (dirty)
			{
				windowText += "*";
			}
			this.Text = windowText;
			menuItemSave.Enabled = dirty;
		}

		private void menuItemSave_Click(object sender, System.EventArgs e)
		{
			Save();
		}

		/// <summary>
		/// Shows the control for the selected node in the main panel. Each control is added once
		/// and docked to fill; after that it is only hidden and shown, so it keeps its state
		/// between selections.
		/// </summary>
		public void OnNodeSelected(Control control)
		{
			foreach (Control ctrl in panelMain.Controls)
			{
				if (ctrl != control)
				{
					ctrl.Hide();
				}
			}
			if (!panelMain.Controls.Contains(control))
			{
				control.Dock = System.Windows.Forms.DockStyle.Fill;
				panelMain.Controls.Add(control);
			}
			control.Show();
		}

		/// <summary>
		/// Refuses to close while a task runs and remembers the request instead. Otherwise it asks
		/// about unsaved data; after confirmation it closes the update window and stores the window
		/// size, maximized state, tree width and the preferences of the list controls in the panel.
		/// </summary>
		private void MainForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (uinterruptableTaskInProgress)
			{
				this.closeRequestedWhenBusy = true;
				e.Cancel = true;
				return;
			}
			// The close replayed after a save that its own Yes started does not warn again.
			bool warnMissingUpdateVoicepack = !closeAfterSave;
			closeAfterSave = false;
			if (ConfirmProceedLoosingData(warnMissingUpdateVoicepack))
			{
				// Yes saves on a thread: the close waits for it like one asked for while busy.
				if (uinterruptableTaskInProgress)
				{
					closeAfterSave = true;
					this.closeRequestedWhenBusy = true;
					e.Cancel = true;
					return;
				}
				if (updateForm != null)
				{
						updateForm.DoClose();
				}
				// The window is restored from maximized before its size is read, so the stored
				// width and height are those of the normal window.
				MainForm.UserPreferences.Maximized = (WindowState == FormWindowState.Maximized);
				if (MainForm.UserPreferences.Maximized)
				{
					WindowState = FormWindowState.Normal;
				}
				MainForm.UserPreferences.MainFormWidth = Size.Width;
				MainForm.UserPreferences.MainFormHeight = Size.Height;
				MainForm.UserPreferences.MainTreeWidth = mainTreeView.Width;
				foreach (Control ctrl in this.panelMain.Controls)
				{
					if (ctrl is DefaultListControl)
					{
						((DefaultListControl)ctrl).StorePreferences();
					}
					if (ctrl is ModificationControl)
					{
						((ModificationControl)ctrl).StorePreferences();
					}
				}
				MainForm.UserPreferences.Serialize();
			}
			else
			{
				e.Cancel = true;
			}
		}


		private void menuItemUpdate_Click(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Fixed to false, which hides the admin menu items, skips the admin steps in Save and
		/// UpdateTimeStamp, and leaves the title without the administration suffix.
		/// </summary>
		public static Boolean AdminMode
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Folder of the running executable; the data file, readme and offline update file are
		/// looked up there through XmlDirectory and DocumentationPath.
		/// </summary>
		public static String InstallDirectory
		{
			get
			{
				FileInfo applicationFile = new FileInfo(Application.ExecutablePath);
				return applicationFile.DirectoryName;
			}
		}

		private String XmlDirectory
		{
			get
			{
				return InstallDirectory;
			}
		}

		public String DocumentationPath
		{
			get
			{
				return InstallDirectory + @"\readme.html";
			}
		}
							
		private bool ConfirmProceedLoosingData()
		{
			return ConfirmProceedLoosingData(false);
		}

		/// <summary>
		/// Asks before data could be lost and returns false only for Cancel. Unsaved data gives
		/// Yes/No/Cancel with a save prompt; otherwise a pending Update Voicepack, when
		/// warnMissingUpdateVoicepack is set, gives OK/Cancel. With neither, no box is shown and
		/// the result is true.
		/// </summary>
		private bool ConfirmProceedLoosingData(bool warnMissingUpdateVoicepack )
		{
			bool confirmed = true;
			String message = "";
			MessageBoxButtons buttons = MessageBoxButtons.OKCancel;
			if (localDataStorage.Dirty)
			{
				message = "Save before proceding?\n\n" + "If you do not save, your modifications will be lost.\n";
				buttons = MessageBoxButtons.YesNoCancel;
			}
			if ( localDataStorage.UpdateVoicepackDirty )
			{
				if ( warnMissingUpdateVoicepack )
				{
					message += "Until you run \"Update Voicepack\" from the \"File\" menu, your modifications will not be available in Flight Simulator.";
					if (!localDataStorage.Dirty)
					{
						message += "\r\n\r\nPress OK to exit EditVoicepack without making the modifications available in Flight Simulator.";
					}
				}
			}

			if (message.Length > 0)
			{							   
				DialogResult result = MessageBox.Show(
					this, 
					message,
					"EditVoicepack", 
					buttons, 
					MessageBoxIcon.Exclamation);
				// Yes only starts the save thread, which sets uinterruptableTaskInProgress;
				// MainForm_Closing checks that flag to wait for the save before closing.
				if (result == DialogResult.Yes)
				{
					Save();
				}
				else if (result == DialogResult.Cancel)
				{
					confirmed = false;
				}
			}
			return confirmed;
		}

		/// <summary>
		/// In admin mode the review feedback file is read and written back before the data is saved
		/// to the main data file.
		/// </summary>
		private void Save()
		{
			if (AdminMode)
			{
				ReviewUpdateRequestFeedbacks feedbacks = ReviewUpdateRequestFeedbacks.Deserialize(InstallDirectory);
				feedbacks.Serialize(InstallDirectory);
			}
			Save(XmlDirectory + @"\EditVoicepackData.xml");
		}

		/// <summary>
		/// Starts an asynchronous save of the current data to fileName; AsyncSave re-enables the
		/// menus when it is done.
		/// </summary>
		private void Save(String fileName)
		{
			DisableMenues();
			SetStatusBarText("Saving...");
			asyncSaveFileName = fileName;
			Thread saveThread = new Thread(new ThreadStart(AsyncSave));
			saveThread.Name = "SaveThread";
			saveThread.Priority = ThreadPriority.BelowNormal;
			saveThread.Start();
		}

		/// <summary>
		/// In admin mode, sets LastUpdate to the newest timestamp among modifications, deleted
		/// modifications, callsigns, deleted callsigns, groups and deleted groups; if all are empty
		/// it becomes DateTime.MinValue. Send to Server uses this value to name and date the update
		/// file.
		/// </summary>
		void UpdateTimeStamp()
		{
			if (EditVoicepack.MainForm.AdminMode)
			{
				DateTime latestUpdate = DateTime.MinValue;
				foreach (Modification mod in LocalDataStorage.Modifications)
				{
					if (mod.Timestamp > latestUpdate)
					{
						latestUpdate = mod.Timestamp;
					}
				}
				foreach (DeletedModification mod in LocalDataStorage.DeletedModifications)
				{
					if (mod.Timestamp > latestUpdate)
					{
						latestUpdate = mod.Timestamp;
					}
				}
				foreach (DiviatingCallsign mod in LocalDataStorage.DiviatingCallsigns)
				{
					if (mod.Timestamp > latestUpdate)
					{
						latestUpdate = mod.Timestamp;
					}
				}
				foreach (DeletedDiviatingCallsign mod in LocalDataStorage.DeletedDiviatingCallsigns)
				{
					if (mod.Timestamp > latestUpdate)
					{
						latestUpdate = mod.Timestamp;
					}
				}
				foreach (GroupFlatSerializable group in LocalDataStorage.GroupsSerializable)
				{
					if (group.Group.Timestamp > latestUpdate)
					{
						latestUpdate = group.Group.Timestamp;
					}
				}
				foreach (DeletedGroup group in LocalDataStorage.DeletedGroups)
				{
					if (group.Timestamp > latestUpdate)
					{
						latestUpdate = group.Timestamp;
					}
				}
				LocalDataStorage.LastUpdate = latestUpdate;
			}
		}

		/// <summary>
		/// Body of the save thread. UpdateTimeStamp runs before Serialize so the stored LastUpdate
		/// matches the data written. On failure the error is shown and the menus are re-enabled
		/// without changing the dirty state.
		/// </summary>
		void AsyncSave()
		{
			try
			{
				UpdateTimeStamp();
				bool dirty = localDataStorage.Dirty;
				localDataStorage.Serialize(asyncSaveFileName);
				// A backup (Create Backup) leaves the data file unsaved, so dirty data stays dirty.
				if (dirty && (asyncSaveFileName != XmlDirectory + @"\EditVoicepackData.xml"))
				{
					localDataStorage.SetDirty(false);
				}
				EnableMenues();
				OnDirtyChanged(localDataStorage.Dirty);
			}
			catch (System.Exception saveError)
			{
				MessageBox.Show(
					this, 
					"Unable to save:\r\n" + saveError.Message, 
					"EditVoicepack",
					MessageBoxButtons.OK, 
					MessageBoxIcon.Error);
				EnableMenues();
			}
		}

		private void menuItemExit_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Writes the current data to a chosen backup file through the same asynchronous save used
		/// for the main data file.
		/// </summary>
		private void menuItemCreateBackup_Click(object sender, System.EventArgs e)
		{
			SaveFileDialog dlg = new SaveFileDialog();
			dlg.Filter = "EditVoicepack Backup (*.evpbackup)|*.evpbackup|All Files (*.*)|*.*";
			if (dlg.ShowDialog() == DialogResult.OK)
			{
				Save(dlg.FileName);
			}
		}

		/// <summary>
		/// After the data-loss check, the chosen backup is loaded in place of the current data and
		/// marked dirty, so closing will offer to save it as the main data file.
		/// </summary>
		private void menuItemRestoreBackup_Click(object sender, System.EventArgs e)
		{
			if (ConfirmProceedLoosingData())
			{
				OpenFileDialog dlg = new OpenFileDialog();
				dlg.Filter = "EditVoicepack Backup (*.evpbackup)|*.evpbackup|All Files (*.*)|*.*";
				if (dlg.ShowDialog() == DialogResult.OK)
				{
					localDataStorage = null;	// Make sure nobody uses the current one during initialization
					AsyncLoad(dlg.FileName, true);
				}
			}
		}

		/// <summary>
		/// Starts an uninterruptable task: records and disables every enabled menu item at any
		/// depth, and marks the form busy.
		/// </summary>
		public void DisableMenues()
		{
			enabledMenuItems.Clear();
			uinterruptableTaskInProgress = true;
			DisableMenuItems(mainMenu.MenuItems);
		}

		public void DisableMenuItems(Menu.MenuItemCollection mic)
		{
			foreach (MenuItem item in mic)
			{
				if (item.Enabled)
				{
					enabledMenuItems.Add(item);
					item.Enabled = false;
				}
				DisableMenuItems(item.MenuItems);
			}
			// Runs at each level of the recursion; starting a task discards any close request left
			// over from before.
			closeRequestedWhenBusy = false;
		}

		/// <summary>
		/// Ends a task from any thread: re-enables the recorded items, clears the busy flag and the
		/// status text, then performs a close that was asked for during the task, which runs
		/// MainForm_Closing again.
		/// </summary>
		public void EnableMenues()
		{
			if (this.InvokeRequired)
			{
				this.Invoke(
					new VoidDelegate(this.EnableMenues));
				return;
			}
			foreach (MenuItem item in enabledMenuItems)
			{
				item.Enabled = true;
			}
			uinterruptableTaskInProgress = false;
			ClearStatusBarText();
			if (closeRequestedWhenBusy)
			{
				this.Close();
			}
		}

		/// <summary>
		/// Compares the dialog's acceleration choice with the current state: turning it on sets
		/// updateVoicepackCreateAccelerated, turning it off sets updateVoicepackRemoveAccelerated,
		/// and an unchanged choice sets neither. The progress dialog is modal, and its Load event
		/// starts the worker thread, so the work begins only once the dialog is on screen.
		/// </summary>
		private void menuItemUpdateVoicepack_Click(object sender, System.EventArgs e)
		{
			UpdateVoicepackForm form = new UpdateVoicepackForm();
			form.AccelerateVoicepack = useIncreasedSpeedData;
			if (form.ShowDialog() == DialogResult.OK)
			{

				updateVoicepackCreateAccelerated = false;
				updateVoicepackRemoveAccelerated = false;
				updateVoicepackStage = 0;
				if (useIncreasedSpeedData && !form.AccelerateVoicepack)
				{
					updateVoicepackRemoveAccelerated = true;
				}
				if (!useIncreasedSpeedData && form.AccelerateVoicepack)
				{
					updateVoicepackCreateAccelerated = true;
				}
				updateVoicepackCancel = false;
				updateVoicepackProgressForm = new ProgressForm();
				updateVoicepackProgressForm.MainTitle = "Updating Flight Simulator Voicepack...";
				updateVoicepackProgressForm.Load += new EventHandler(updateVoicepackProgressForm_Load);
				updateVoicepackProgressForm.Cancel += new EventHandler(updateVoicepackProgressForm_Cancel);
				DisableMenues();
				SetStatusBarText(updateVoicepackProgressForm.MainTitle);
				if (updateVoicepackCreateAccelerated || updateVoicepackRemoveAccelerated)
				{
					updateVoicepackProgressForm.Comment = "Next time you start Flight Simulator please " +
						"go to Settings/ATC and ensure a Pilot Voice is assigned.";
				}
				updateVoicepackProgressForm.ShowDialog(this);
			}
		}

		private void updateVoicepackProgressForm_Load(object sender, EventArgs e)
		{
			Thread thread = new Thread(new ThreadStart(AsyncUpdateVoicepack));
			thread.Name = "UpdateVoicepack";
			thread.Priority = ThreadPriority.BelowNormal;
			thread.Start();
		}
		private void updateVoicepackProgressForm_Cancel(object sender, EventArgs e)
		{
			updateVoicepackCancel = true;
		}

		/// <summary>
		/// Worker for Update Voicepack. When enabling acceleration it builds the accelerated copy
		/// from the current voicepack, hides the original as .evpOrg, reloads the handler and fills
		/// the copy with no modifications; when disabling it removes the copy. Stage 1 then writes
		/// the included modifications into the accelerated copy or the plain voicepack. The
		/// progress form is completed and the menus re-enabled in every case.
		/// </summary>
		private void AsyncUpdateVoicepack()
		{
			try
			{
				if (updateVoicepackCreateAccelerated)
				{
					//Create full sized increased speed gvp file:
					GvpHandler.CreateIncreasedSpeedGvpFile(
						GvpHandler.FileName,
						IncreasedSpeedGvpFileName,
						FSDirectory,
						new GvpProgressDelegate(UpdateGvpFileProgressCallback),
						new GvpCancelRequestedDelegate(UpdateGvpFileCancelCallback));
					// A cancelled build leaves the original voicepack in place and acceleration
					// off; stage 1 is then skipped because the cancel flag is still set.
					if (!updateVoicepackCancel)
					{
						//Hide the original sized voicepacket:
						File.Move(GvpHandler.FileName, GvpHandler.FileName + ".evpOrg");
						//Init Gvp object to the increased speed gvp file: 
						InitializeGvpHandler();
						//Update the increased speed gpv file:
						GvpHandler.UpdateGvpFile(
							useIncreasedSpeedData,
							GvpHandler,
							GvpHandler.FileName,
							FSDirectory,
							new Modification[0]);
						useIncreasedSpeedData = true;
					}
				}
				if (updateVoicepackRemoveAccelerated)
				{
					updateVoicepackProgressForm.SetProgress("Removing acceleration...", 0);
					RemoveAcceleration();
				}
				updateVoicepackStage = 1;
				if (!updateVoicepackCancel)
				{
					String targetFileName = GvpHandler.FileName;
					if (useIncreasedSpeedData)
					{
						targetFileName = IncreasedSpeedGvpFileName;
					}
					GvpHandler.UpdateGvpFile(
						useIncreasedSpeedData,
						GvpHandler,
						targetFileName,
						FSDirectory,
						LocalDataStorage.IncludedModifications,
						new GvpProgressDelegate(UpdateGvpFileProgressCallback),
						new GvpCancelRequestedDelegate(UpdateGvpFileCancelCallback));
					// Only a finished update brings the voicepack up to the data.
					if (!updateVoicepackCancel)
					{
						localDataStorage.ClearUpdateVoicepackDirty();
					}
				}
			}
			catch (System.Exception e)
			{
				MessageBox.Show(this, e.Message, "EditVoicepack", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				updateVoicepackProgressForm.Completed();
				updateVoicepackProgressForm = null;
				EnableMenues();
			}
		}

		/// <summary>
		/// Does nothing unless acceleration is active. Deletes the accelerated copy, renames the
		/// hidden original by cutting its last extension (X_big.gvp.evpOrg becomes X_big.gvp) and
		/// reloads the handler from it.
		/// </summary>
		private void RemoveAcceleration()
		{
			if(useIncreasedSpeedData)
			{
				//Delete the increasd speed gvp file:
				if (System.IO.File.Exists(IncreasedSpeedGvpFileName))
				{
					File.Delete(IncreasedSpeedGvpFileName);
				}
				//Show the original gvp file:
				string backupFileName = GvpHandler.FileName.Substring(
					0,
					GvpHandler.FileName.LastIndexOf('.'));
				System.IO.File.Move(
					GvpHandler.FileName,
					backupFileName);
				//Init Gvp object to the original gvp file:
				InitializeGvpHandler();
				useIncreasedSpeedData = false;		
			}
		}

		/// <summary>
		/// Maps progress onto one bar. When acceleration is being created, stage 0 fills the first
		/// half and stage 1 the second: 60% reported in stage 0 shows as 30%, and in stage 1 as
		/// 80%. Values over 100 are clamped.
		/// </summary>
		private void UpdateGvpFileProgressCallback(string actionText, int progressPercentage)
		{
			if (updateVoicepackCreateAccelerated)
			{
				if (updateVoicepackStage == 0)
				{
					progressPercentage = progressPercentage / 2;
				}
				else
				{
					progressPercentage = 50 + progressPercentage / 2;
				}
			}
			if (progressPercentage > 100)
			{
				progressPercentage = 100;
			}
			updateVoicepackProgressForm.SetProgress(actionText, progressPercentage);
		}

		private bool UpdateGvpFileCancelCallback()
		{
			return updateVoicepackCancel;
		}

		/// <summary>
		/// Rewrites the voicepack with no modifications on a thread, after removing any
		/// acceleration. The dirty value is read before SetDirty(true), and ClearDirty follows only
		/// when that value was false.
		/// </summary>
		private void menuItemRestoreVoicepack_Click(object sender, System.EventArgs e)
		{
			DisableMenues();
			SetStatusBarText("Restoring Flight Simulator voicepack...");

			Thread thread = new Thread(new ThreadStart(AsyncRestoreVoicepack));
			thread.Name = "RestoreVoicepack";
			thread.Priority = ThreadPriority.BelowNormal;
			bool wasDirty = localDataStorage.Dirty;
			localDataStorage.SetDirty(true);
			if (!wasDirty)
			{
				localDataStorage.ClearDirty();
			}
			thread.Start();
		}

		private void AsyncRestoreVoicepack()
		{
			try
			{
				RemoveAcceleration();
				String targetFileName = GvpHandler.FileName;
				if (useIncreasedSpeedData)
				{
					targetFileName = IncreasedSpeedGvpFileName;
				}
				GvpHandler.UpdateGvpFile(
					useIncreasedSpeedData,
					GvpHandler,
					targetFileName,
					FSDirectory,
					new Modification[0]);
			}
			catch (System.Exception err)
			{
				MessageBox.Show(this, err.Message, "EditVoicepack", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				EnableMenues();
			}
		}

		/// <summary>
		/// Rebuilds Airlines.cfg from the text after AIRLINE in each voicepack identifier starting
		/// with AIRLINE and a space, upper-cased (Airline Speedbird gives SPEEDBIRD), plus the
		/// names of included AIRLINE modifications not already listed, kept in their own case. The
		/// sorted list is written one name per line in the system ANSI code page. Only IOException
		/// is caught.
		/// </summary>
		private void menuItemUpdateAirlinesCfg_Click(object sender, System.EventArgs e)
		{
			FileInfo airlinesCfgFile = new FileInfo(FSDirectory + @"\Aircraft\Airlines.cfg");
			try
			{
				ArrayList airlines = new ArrayList();
				foreach (GvpIdentifier ident in GvpHandler.IdentifierCollection)
				{
					if (ident.Text.ToUpper().StartsWith("AIRLINE "))
					{
						airlines.Add(ident.Text.Substring(8).ToUpper());
					}
				}
				foreach (Modification modification in LocalDataStorage.IncludedModifications)
				{
					if ((modification.IdentifierType.ToUpper() == "AIRLINE") &&
						(!airlines.Contains(modification.IdentifierName.ToUpper())))
					{
						airlines.Add(modification.IdentifierName);
					}
				}
				airlines.Sort();

				// OpenWrite does not shorten an existing file, so the length is reset before
				// writing.
				System.IO.Stream airlinesCfgStream = airlinesCfgFile.OpenWrite();
				airlinesCfgStream.SetLength(0);
				foreach (string airline in airlines)
				{
					byte[] line = System.Text.Encoding.Default.GetBytes(airline + "\r\n");
					airlinesCfgStream.Write(line, 0, line.Length);
				}
				airlinesCfgStream.Close();
			}
			catch (System.IO.IOException ioe)
			{
				MessageBox.Show(this, ioe.Message, "EditVoicepack");
			}
		}

		/// <summary>
		/// Replaces the voicepack handler with one built on the chosen file; the tree and data are
		/// not reloaded.
		/// </summary>
		private void menuItemLoadGvpFile_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog openFileDialog = new OpenFileDialog();
			openFileDialog.Filter = "Voicepack Files (*.gvp)|*.gvp|All Files (*,*)|*.*";
			if (openFileDialog.ShowDialog(this) == DialogResult.OK)
			{
				gvpHandler = new GvpHandler(openFileDialog.FileName, FSDirectory);
			}
		}

		private void menuItemAbout_Click(object sender, System.EventArgs e)
		{
			if (updateForm != null)
			{
				updateForm.Show();
			}
		}

		/// <summary>
		/// Once the warning dialog is accepted, reads each chosen file as XML and passes every
		/// custom_modification element to ReadFromV10Format along with the storage and the handler.
		/// Afterwards the tree is rebuilt, the data marked dirty and validated. Errors are shown in
		/// a message box.
		/// </summary>
		private void menuItemImport_Click(object sender, System.EventArgs e)
		{
			bool importAllowed = false;
			ImportWarningForm iwf = new ImportWarningForm();
			if (iwf.ShowDialog(this) == DialogResult.OK)
			{
				importAllowed = true;
			}

			if (importAllowed)
			{
				OpenFileDialog dlg = new OpenFileDialog();
				dlg.Multiselect = true;
				dlg.Filter = "Voicepack Modifications (*.vcpmod)|*.vcpmod|All files (*.*)|*.*";
				if (dlg.ShowDialog() == DialogResult.OK)
				{
					try
					{
						foreach (String fileName in dlg.FileNames)
						{
							XmlDocument document = new XmlDocument();
							// With no resolver, external DTDs and entities named in the imported
							// files are not fetched.
							document.XmlResolver = null;
							document.Load(fileName);
							foreach (XmlNode modNode in document.GetElementsByTagName("custom_modification"))
							{
								Modification modification = new Modification();
								modification.ReadFromV10Format(modNode, LocalDataStorage, GvpHandler);
							}
						}
						mainTreeView.Populate();
						localDataStorage.SetDirty(true);
						Validator.Validate(GvpHandler, LocalDataStorage);
					}
					catch (System.Exception err)
					{
						MessageBox.Show(TheMainForm, err.Message, "EditVoicepack - Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
				}
			}
		}

		private void menuItemUserGuide_Click(object sender, System.EventArgs e)
		{
			// Opens readme.html with the program associated with its file type.
			Process.Start(DocumentationPath);
		}

		/// <summary>
		/// Pulls pending modification requests from the service and adds each one whose GUID is not
		/// already on a modification carrying a request, attaching it to the matching custom group.
		/// The new Modification keeps its Request, while the Request's own Modification reference
		/// is set to null. The tree is rebuilt and the data validated only if something was added.
		/// </summary>
		private void menuItemReviewUploads_Click(object sender, System.EventArgs e)
		{
			ArrayList alreadyReviewed = new ArrayList();
			foreach(Modification mod in LocalDataStorage.Modifications)
			{
				if (mod.Request != null)
				{
					alreadyReviewed.Add(mod.GuidIdText);
				}
			}

			EditVoicepack.SendModificationService.SendModificationRequest modificationRequest = 
				new EditVoicepack.SendModificationService.SendModificationRequest();

			Request[] pendingArray = modificationRequest.GetPending();
			Boolean modified = false;
			foreach(Request request in pendingArray)
			{
				if(!alreadyReviewed.Contains(request.Modification.GuidIdText))
				{
					request.Modification.Request = request;
					LocalDataStorage.Modifications.Add(request.Modification);
					request.Modification.IgnoredValidations = new string[0];
					Group customGroup = LocalDataStorage.GroupsRoot.LocateMatchingCustomGroup(request.Modification.Identifier);
					request.Modification.GroupReferences.Add(new GroupReference(customGroup));
					request.Modification = null;
					modified = true;
				}
			}
			if (modified)
			{
				LocalDataStorage.SetDirty(true);
				this.MainTreeView.Populate();
				Validator.Validate(gvpHandler, localDataStorage);
			}
		}

		/// <summary>
		/// Publishes the data: refuses if any modification has a validation error, then after
		/// confirmation sends review states to the service, backs up and rewrites the data file,
		/// copies it to the share, builds a zipped update file and moves both into place.
		/// completedSteps lists the finished steps for the failure message.
		/// </summary>
		private void menuItemSendToServer_Click(object sender, System.EventArgs e)
		{
			foreach (Modification mod in LocalDataStorage.Modifications)
			{
				if (mod.ValidationError)
				{
					MessageBox.Show(this, "Upload not possible with validation errors.", "EditVoicepack");
					return;
				}
			}
			if (MessageBox.Show(
					this,
					"Are you sure you want to update the server?",
					"EditVoicepack", 
					MessageBoxButtons.YesNo,
					MessageBoxIcon.Question) != DialogResult.Yes)
			{
				return;
			}
			String machine = "fileserver.example";
			String completedSteps = "  Sanity Check\n";

			try
			{
				ReviewUpdateRequestFeedbacks requestFeedback = new ReviewUpdateRequestFeedbacks();
				foreach(Modification mod in LocalDataStorage.Modifications)
				{
					if (mod.Request != null)
					{
						requestFeedback.Add(mod.Request.State, mod.Identifier, mod.GuidIdText, mod.Request.ReviewComment);
					}
				}

				EditVoicepack.SendModificationService.SendModificationRequest modificationRequest = 
					new EditVoicepack.SendModificationService.SendModificationRequest();
				modificationRequest.UpdateStates(requestFeedback);

				completedSteps += "  Modification Request Tracking system updated\n";


				String sharePath = String.Format(@"\\{0}\InetPub\wwwroot\FlightSimulator\EditVoicepack", machine);

				sharePath += "31";


				DirectoryInfo backupDirectory;
				// Backup folders are named by UTC time to the second; the loop keeps building
				// names until one does not exist yet.
				do
				{
					backupDirectory = new DirectoryInfo(sharePath + @"\OldDataFiles\" + DateTime.UtcNow.ToString("yyyy-MM-dd HHmmss"));
				} while (backupDirectory.Exists);
				backupDirectory.Create();
				completedSteps += "  Create backup directory: " + backupDirectory + "\n";
				FileInfo sourceXmlFileName = new FileInfo(XmlDirectory + @"\EditVoicepackData.xml");
				

				ArrayList toBeRemovedFromFile = new ArrayList();
				ArrayList toBeAdded = new ArrayList();
				// Handles each modification that has a request: approved ones and deletion
				// requests are dropped from the file, a pending one aborts the whole upload, and
				// the rest are kept; the request link is then cleared.
				foreach(Modification mod in LocalDataStorage.Modifications)
				{
					if (mod.Request != null)
					{
						if (mod.Request.State == States.Approved)
						{
							toBeRemovedFromFile.Add(mod);
						}
						else if (mod.Request.State == States.Pending)
						{
							throw new System.Exception("Check has failed - there is a pending request in here!");
						}
						else if (mod.Request.Type == Types.Delete)
						{
							toBeRemovedFromFile.Add(mod);
						}
						else
						{
							toBeAdded.Add(mod);
						}
						mod.Request = null;
					}
				}
				foreach (Modification mod in toBeRemovedFromFile)
				{
					LocalDataStorage.Modifications.Remove(mod);
				}
				// While deleted entries remain, each kept modification takes over the GUID of the
				// first one and that entry is removed; once none are left, GUIDs stay as they are.
				foreach (Modification mod in toBeAdded)
				{
					if (LocalDataStorage.DeletedModifications.Count > 0)
					{
						DeletedModification deletedMod = LocalDataStorage.DeletedModifications[0];
						LocalDataStorage.DeletedModifications.Remove(deletedMod);
						LocalDataStorage.Modifications.Remove(mod);
						mod.GuidIdText = deletedMod.GuidIdText;
						LocalDataStorage.Modifications.Add(mod);
					}
				}

				
				UpdateTimeStamp();
				localDataStorage.Serialize(sourceXmlFileName.FullName);
				OnDirtyChanged(localDataStorage.Dirty);

				sourceXmlFileName.CopyTo(backupDirectory.FullName + @"\" + sourceXmlFileName.Name);
				completedSteps += "  Copy files to backup directory\n";


				String filenameTempUpload = sharePath + @"\TemporaryUploadFile.xml";
				FileInfo temporaryUploadXmlFile = new FileInfo(filenameTempUpload);
				sourceXmlFileName.CopyTo(temporaryUploadXmlFile.FullName, true);
				completedSteps += "  Source file copied to server directory\n";



				DirectoryInfo offlineUpdates = new DirectoryInfo(sharePath + @"\OfflineUpdates");
				offlineUpdates.Create();
				FileInfo updateFile = new FileInfo(offlineUpdates.FullName + @"\Temp.deleteme");
				if (updateFile.Exists)
				{
					updateFile.Delete();
				}
				
				//Create the update file:
				Crc32 crc = new Crc32();
				// The update file starts with the four ASCII bytes E, D, V and P, followed by a
				// zip stream at maximum compression holding one entry; the entry's size and CRC-32
				// are set before writing, and its date and the archive comment carry LastUpdate.
				Stream fileStream = File.Create(updateFile.FullName);
				try
				{
					fileStream.WriteByte((byte)'E');
					fileStream.WriteByte((byte)'D');
					fileStream.WriteByte((byte)'V');
					fileStream.WriteByte((byte)'P');
					ICSharpCode.SharpZipLib.Zip.ZipOutputStream zipOut = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(fileStream); 
					zipOut.SetLevel(9);
					System.IO.BinaryReader reader = new System.IO.BinaryReader(temporaryUploadXmlFile.OpenRead());
					Byte[] fileData;
					try
					{
						fileData = reader.ReadBytes((int)reader.BaseStream.Length);
					}
					finally
					{
						reader.Close();
					}

					ICSharpCode.SharpZipLib.Zip.ZipEntry ze;
					ze = new ICSharpCode.SharpZipLib.Zip.ZipEntry("EditVoicepack31Update.xml");
					ze.DateTime = LocalDataStorage.LastUpdate;
					ze.Size = fileData.Length;
					crc.Reset();
					crc.Update(fileData);
					ze.Crc = crc.Value;
					zipOut.SetComment("Date:" + LocalDataStorage.LastUpdate.ToString("s"));
					zipOut.PutNextEntry(ze);
					zipOut.Write(fileData, 0, fileData.Length);
					zipOut.Finish();
					zipOut.Close();
				}
				finally
				{
					fileStream.Close();
				}
			
				//Activate the xml file:
				FileInfo finalDestination = new FileInfo(sharePath + @"\" + sourceXmlFileName.Name);
				// Each file is first written under a temporary name and only then moved to the
				// live name, after any old file there has been deleted.
				if (finalDestination.Exists)
				{
					finalDestination.Delete();
				}
				temporaryUploadXmlFile.MoveTo(finalDestination.FullName);
				completedSteps += "  Source xml file is now active\n";
				
				//Activate the update file:
				FileInfo finalUpdateDestination = new FileInfo(
					offlineUpdates.FullName 
					+ String.Format(@"\EditVoicepackUpdate{0}.EvpUpd", LocalDataStorage.LastUpdate.ToString("yyyy-MM-dd_HHmmss")));
				// The live update file's name carries LastUpdate, so a second upload with the same
				// timestamp replaces the earlier file.
				if (finalUpdateDestination.Exists)
				{
					finalUpdateDestination.Delete();
				}
				updateFile.MoveTo(finalUpdateDestination.FullName);
				MessageBox.Show(this, "Server updated", "EditVoicepack");
			}
			catch(System.Exception ex)
			{
				MessageBox.Show(this, "The update failed after completing the following sub tasks: \n" + completedSteps + "\n\n" + ex.Message + "\n\n" + ex.StackTrace);
			}
			
			// Runs after success and after failure alike.
			this.MainTreeView.Populate();
		}

		/// <summary>
		/// True if the node is a ModificationTreeNode or has one anywhere below it; once one is
		/// found, the remaining children are looped over but not searched.
		/// </summary>
		Boolean ContainsModifications(TreeNode node)
		{
			Boolean returnValue = false;
			if (node is ModificationTreeNode)
			{
				returnValue = true;
			}
			else
			{
				foreach (TreeNode subNode in node.Nodes)
				{
					if (!returnValue)
					{
						returnValue = ContainsModifications(subNode);
					}
				}
			}
			return returnValue;
		}

		private void menuItemViewMissing_Click(object sender, System.EventArgs e)
		{
			// Passes the included modifications to the ViewMissing dialog.
			ViewMissing vm = new ViewMissing(LocalDataStorage.IncludedModifications);
			vm.ShowDialog();
		}

		private void menuItemHomepage_Click(object sender, System.EventArgs e)
		{
			Process.Start("http://www.editvoicepack.example");
		}

		public static Version Version
		{
			get
			{
				return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
			}
		}

		/// <summary>
		/// Hands the creator fields and the included modifications to the one wizard instance kept
		/// for the form's lifetime, so its state carries over between uses.
		/// </summary>
		private void menuItemExportInstallationPackage_Click(object sender, System.EventArgs e)
		{
			createBinaryPackageWizard.PackageCreator = binaryPackageCreator;
			createBinaryPackageWizard.PackageCreatorID = binaryPackageCreatorID;
			createBinaryPackageWizard.SetIncludedModifications(LocalDataStorage.IncludedModifications);
			createBinaryPackageWizard.ShowDialog(this);
		}

		private void menuItemDiviatingCallsigns_Click(object sender, System.EventArgs e)
		{
			DiviatingCallsignForm diviatingCallsignForm = new DiviatingCallsignForm();
			diviatingCallsignForm.ShowDialog();
			// Validates again after the callsign dialog closes, since the dialog may have changed
			// the data.
			Validator.Validate(gvpHandler, LocalDataStorage);
		}

		private void menuItemValidateDeletions_Click(object sender, System.EventArgs e)
		{
			// Passes the share's OldDataFiles folder, where Send to Server puts its backups, to
			// ValidateDeletions.
			LocalDataStorage.ValidateDeletions(@"\\fileserver.example\Inetpub\wwwroot\FlightSimulator\EditVoicepack31\OldDataFiles");
		}

	}
}
