using System;
using System.Collections;
using System.Drawing;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace EditVoicepack
{
	/// <summary>
	/// Lists the callsigns (atc_airline), manufacturers (atc_type) and models (atc_model) used by
	/// the aircraft of Flight Simulator that neither the voicepack nor the included modifications
	/// contain, so that ATC cannot say them. Every fltsim.N section of every
	/// Aircraft\*\aircraft.cfg is read through ViewMissingEntry.
	/// </summary>
	public class ViewMissing : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labelInfo;
		private System.Windows.Forms.ListView listViewMissing;
		private System.Windows.Forms.ColumnHeader columnHeaderKind;
		private System.Windows.Forms.ColumnHeader columnHeaderName;
		private System.Windows.Forms.ColumnHeader columnHeaderSimilar;
		private System.Windows.Forms.ColumnHeader columnHeaderTitle;
		private System.Windows.Forms.ColumnHeader columnHeaderFolder;
		private System.Windows.Forms.ColumnHeader columnHeaderSection;
		private System.Windows.Forms.Button buttonClose;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		private Modification[] includedModifications;
		/// <summary>
		/// Upper-cased identifier -> identifier, of the included modifications.
		/// </summary>
		private Hashtable modificationIdentifiers = new Hashtable();
		/// <summary>
		/// Identifier without spaces and hyphens -> identifier, of the included modifications.
		/// </summary>
		private Hashtable modificationIdentifiersNoSpace = new Hashtable();

		public ViewMissing(Modification[] includedModifications)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			this.includedModifications = includedModifications;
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
			this.labelInfo = new System.Windows.Forms.Label();
			this.listViewMissing = new System.Windows.Forms.ListView();
			this.columnHeaderKind = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderName = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderSimilar = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderTitle = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderFolder = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderSection = new System.Windows.Forms.ColumnHeader();
			this.buttonClose = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelInfo
			// 
			this.labelInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.labelInfo.Location = new System.Drawing.Point(8, 8);
			this.labelInfo.Name = "labelInfo";
			this.labelInfo.Size = new System.Drawing.Size(672, 44);
			this.labelInfo.TabIndex = 0;
			// 
			// listViewMissing
			// 
			this.listViewMissing.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.listViewMissing.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																							  this.columnHeaderKind,
																							  this.columnHeaderName,
																							  this.columnHeaderSimilar,
																							  this.columnHeaderTitle,
																							  this.columnHeaderFolder,
																							  this.columnHeaderSection});
			this.listViewMissing.FullRowSelect = true;
			this.listViewMissing.HideSelection = false;
			this.listViewMissing.Location = new System.Drawing.Point(8, 56);
			this.listViewMissing.Name = "listViewMissing";
			this.listViewMissing.Size = new System.Drawing.Size(672, 304);
			this.listViewMissing.TabIndex = 1;
			this.listViewMissing.View = System.Windows.Forms.View.Details;
			this.listViewMissing.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listViewMissing_ColumnClick);
			// 
			// columnHeaderKind
			// 
			this.columnHeaderKind.Text = "Missing";
			this.columnHeaderKind.Width = 130;
			// 
			// columnHeaderName
			// 
			this.columnHeaderName.Text = "Name";
			this.columnHeaderName.Width = 100;
			// 
			// columnHeaderSimilar
			// 
			this.columnHeaderSimilar.Text = "Similar entry";
			this.columnHeaderSimilar.Width = 160;
			// 
			// columnHeaderTitle
			// 
			this.columnHeaderTitle.Text = "Aircraft";
			this.columnHeaderTitle.Width = 150;
			// 
			// columnHeaderFolder
			// 
			this.columnHeaderFolder.Text = "Folder";
			this.columnHeaderFolder.Width = 70;
			// 
			// columnHeaderSection
			// 
			this.columnHeaderSection.Text = "Section";
			this.columnHeaderSection.Width = 60;
			// 
			// buttonClose
			// 
			this.buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonClose.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonClose.Location = new System.Drawing.Point(605, 368);
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.Size = new System.Drawing.Size(75, 23);
			this.buttonClose.TabIndex = 2;
			this.buttonClose.Text = "Close";
			// 
			// ViewMissing
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonClose;
			this.ClientSize = new System.Drawing.Size(688, 399);
			this.Controls.Add(this.buttonClose);
			this.Controls.Add(this.listViewMissing);
			this.Controls.Add(this.labelInfo);
			this.MinimizeBox = false;
			this.Name = "ViewMissing";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "View Missing";
			this.Load += new System.EventHandler(this.ViewMissing_Load);
			this.ResumeLayout(false);

		}
		#endregion

		private void ViewMissing_Load(object sender, System.EventArgs e)
		{
			Cursor = Cursors.WaitCursor;
			foreach (Modification modification in includedModifications)
			{
				// Keys are upper-cased because CheckName upper-cases the aircraft name, which
				// makes the lookup case-insensitive.
				string identifier = modification.Identifier.ToUpper();
				// Hashtable.Add throws ArgumentException on a duplicate key, so only the first
				// modification with a given identifier is kept.
				if (!modificationIdentifiers.Contains(identifier))
				{
					modificationIdentifiers.Add(identifier, identifier);
				}
				// Spaces and hyphens are removed from the whole identifier, prefix included. For
				// example, "AIRLINE SPEED-BIRD" gives "AIRLINESPEEDBIRD". This must stay the same
				// stripping as in CheckName.
				string noSpaceKey = identifier.Replace(" ", "").Replace("-", "");
				if (!modificationIdentifiersNoSpace.Contains(noSpaceKey))
				{
					modificationIdentifiersNoSpace.Add(noSpaceKey, identifier);
				}
			}

			string aircraftPath = Path.Combine(MainForm.FSDirectory, "Aircraft");
			int aircraftCount = 0;
			listViewMissing.BeginUpdate();
			// GetDirectories() returns only the direct subfolders of Aircraft; deeper folders are
			// not searched.
			foreach (DirectoryInfo directory in new DirectoryInfo(aircraftPath).GetDirectories())
			{
				foreach (FileInfo file in directory.GetFiles("*.cfg"))
				{
					// Only aircraft.cfg counts, in any letter case. Other .cfg files in the same
					// folder are skipped.
					if (file.Name.ToLower() != "aircraft.cfg")
					{
						continue;
					}
					// The loop has no upper bound and ends only through the catch. Any exception,
					// including an unreadable file, also ends it for this aircraft.
					for (int variation = 0; ; variation++)
					{
						ViewMissingEntry entry;
						try
						{
							entry = new ViewMissingEntry(file.FullName, variation);
						}
						catch
						{
							// The first fltsim section without a title ends the aircraft's list.
							break;
						}
						// This counts fltsim sections, not folders. For example, a folder with
						// fltsim.0 to fltsim.2 adds 3.
						aircraftCount++;
						CheckName(entry, "Callsign", "AIRLINE", entry.AtcAirline);
						CheckName(entry, "Aircraft (Manufacturer)", "ATC_NAME", entry.AtcType);
						CheckName(entry, "Aircraft (Model)", "AC_MODEL", entry.AtcModel);
					}
				}
			}
			// The sorter is set after all rows are added. Because it starts on column 0 ascending,
			// the first click on "Missing" sorts descending.
			listViewMissing.ListViewItemSorter = new ListViewColumnComparer(0, SortOrder.Ascending);
			listViewMissing.Sort();
			listViewMissing.EndUpdate();

			labelInfo.Text = String.Format(
				"{0} aircraft in {1} were checked. ATC cannot say the {2} names below: they are " +
				"neither in the voicepack of Flight Simulator nor in the included modifications. " +
				"A similar entry differs only in spaces or hyphens; to use it, change the " +
				"aircraft.cfg.",
				aircraftCount, aircraftPath, listViewMissing.Items.Count);
			Cursor = Cursors.Default;
		}

		/// <summary>
		/// Adds a row when the identifier formed from the prefix and the name is neither in the
		/// voicepack nor among the included modifications. An empty or missing name is not
		/// checked.
		/// </summary>
		private void CheckName(ViewMissingEntry entry, string kind, string identifierPrefix, string name)
		{
			if ((name == null) || (name == ""))
			{
				return;
			}
			// For example, kind AIRLINE and name "Speedbird" give "AIRLINE SPEEDBIRD".
			string identifier = identifierPrefix + " " + name.ToUpper();
			if (MainForm.GvpHandler.IdentifierCollection[identifier] != null)
			{
				return;
			}
			if (modificationIdentifiers.Contains(identifier))
			{
				return;
			}

			string similar = "";
			// An exact match in either source hides the row. A similar voicepack entry is
			// preferred over a similar modification.
			GvpIdentifier gvpIdentifier = MainForm.GvpHandler.LookupIdentifierNoSpace(identifier);
			if (gvpIdentifier != null)
			{
				similar = NameOf(gvpIdentifier.Text) + " (Flight Simulator)";
			}
			else
			{
				string modificationIdentifier = (string)modificationIdentifiersNoSpace[identifier.Replace(" ", "").Replace("-", "")];
				if (modificationIdentifier != null)
				{
					similar = NameOf(modificationIdentifier) + " (EditVoicepack)";
				}
			}

			// The order must match the column headers: Missing, Name, Similar entry, Aircraft,
			// Folder, Section.
			ListViewItem item = new ListViewItem(new string[] {
				kind,
				name,
				similar,
				entry.Title,
				entry.AircraftDirectoryName,
				entry.Section});
			listViewMissing.Items.Add(item);
		}

		/// <summary>
		/// The identifier without its type, for example "AIRLINE SPEEDBIRD" gives "SPEEDBIRD".
		/// </summary>
		private static string NameOf(string identifier)
		{
			int firstSpacePosition = identifier.IndexOf(' ');
			if (firstSpacePosition >= 0)
			{
				// Only the first space splits, so "AC_MODEL BOEING 737" gives "BOEING 737".
				return identifier.Substring(firstSpacePosition + 1);
			}
			return identifier;
		}

		private void listViewMissing_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
		{
			// A second click on the same column reverses the order.
			SortOrder sortOrder = SortOrder.Ascending;
			ListViewColumnComparer comparer = listViewMissing.ListViewItemSorter as ListViewColumnComparer;
			// The comparer is null when no ListViewColumnComparer is set. Only an ascending sort
			// flips, so a third click on the same column returns to ascending.
			if ((comparer != null) && (comparer.ColumnIndex == e.Column) && (comparer.SortOrder == SortOrder.Ascending))
			{
				sortOrder = SortOrder.Descending;
			}
			listViewMissing.ListViewItemSorter = new ListViewColumnComparer(e.Column, sortOrder);
			listViewMissing.Sort();
		}
	}
}
