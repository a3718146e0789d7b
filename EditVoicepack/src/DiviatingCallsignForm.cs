/*
 * Edits the shared callsign list in MainForm.LocalDataStorage directly, with no OK step: each add
 * or remove changes storage and calls SetDirty at once. Each row keeps its DiviatingCallsign in
 * Tag so removal can reach the storage object. Adding needs both boxes to be non-blank and rejects
 * an airline whose normalized key already exists. Removing records the entry's id as a deletion.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace EditVoicepack
{
	/// <summary>
	/// Edits the list of airlines whose callsign differs from the airline's name
	/// (LocalDataStorage.DiviatingCallsigns). Removed entries are recorded in
	/// LocalDataStorage.DeletedDiviatingCallsigns so that the removal reaches other data files
	/// through updates.
	/// </summary>
	public class DiviatingCallsignForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ListView listViewCallsigns;
		private System.Windows.Forms.ColumnHeader columnHeaderAirline;
		private System.Windows.Forms.ColumnHeader columnHeaderCallsign;
		private System.Windows.Forms.Label labelAirline;
		private System.Windows.Forms.TextBox textBoxAirline;
		private System.Windows.Forms.Label labelCallsign;
		private System.Windows.Forms.TextBox textBoxCallsign;
		private System.Windows.Forms.Button buttonAdd;
		private System.Windows.Forms.Button buttonRemove;
		private System.Windows.Forms.Button buttonClose;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public DiviatingCallsignForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			foreach (DiviatingCallsign diviatingCallsign in MainForm.LocalDataStorage.DiviatingCallsigns)
			{
				AddItem(diviatingCallsign);
			}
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
			this.listViewCallsigns = new System.Windows.Forms.ListView();
			this.columnHeaderAirline = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderCallsign = new System.Windows.Forms.ColumnHeader();
			this.labelAirline = new System.Windows.Forms.Label();
			this.textBoxAirline = new System.Windows.Forms.TextBox();
			this.labelCallsign = new System.Windows.Forms.Label();
			this.textBoxCallsign = new System.Windows.Forms.TextBox();
			this.buttonAdd = new System.Windows.Forms.Button();
			this.buttonRemove = new System.Windows.Forms.Button();
			this.buttonClose = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// listViewCallsigns
			// 
			this.listViewCallsigns.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.listViewCallsigns.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																								this.columnHeaderAirline,
																								this.columnHeaderCallsign});
			this.listViewCallsigns.FullRowSelect = true;
			this.listViewCallsigns.HideSelection = false;
			this.listViewCallsigns.Location = new System.Drawing.Point(8, 8);
			this.listViewCallsigns.Name = "listViewCallsigns";
			this.listViewCallsigns.Size = new System.Drawing.Size(320, 200);
			this.listViewCallsigns.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.listViewCallsigns.TabIndex = 0;
			this.listViewCallsigns.View = System.Windows.Forms.View.Details;
			// 
			// columnHeaderAirline
			// 
			this.columnHeaderAirline.Text = "Airline";
			this.columnHeaderAirline.Width = 150;
			// 
			// columnHeaderCallsign
			// 
			this.columnHeaderCallsign.Text = "Callsign";
			this.columnHeaderCallsign.Width = 150;
			// 
			// labelAirline
			// 
			this.labelAirline.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.labelAirline.Location = new System.Drawing.Point(8, 220);
			this.labelAirline.Name = "labelAirline";
			this.labelAirline.Size = new System.Drawing.Size(56, 16);
			this.labelAirline.TabIndex = 1;
			this.labelAirline.Text = "A&irline:";
			// 
			// textBoxAirline
			// 
			this.textBoxAirline.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.textBoxAirline.Location = new System.Drawing.Point(64, 216);
			this.textBoxAirline.Name = "textBoxAirline";
			this.textBoxAirline.Size = new System.Drawing.Size(176, 20);
			this.textBoxAirline.TabIndex = 2;
			this.textBoxAirline.Text = "";
			this.textBoxAirline.TextChanged += new System.EventHandler(this.textBox_TextChanged);
			// 
			// labelCallsign
			// 
			this.labelCallsign.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.labelCallsign.Location = new System.Drawing.Point(8, 248);
			this.labelCallsign.Name = "labelCallsign";
			this.labelCallsign.Size = new System.Drawing.Size(56, 16);
			this.labelCallsign.TabIndex = 3;
			this.labelCallsign.Text = "&Callsign:";
			// 
			// textBoxCallsign
			// 
			this.textBoxCallsign.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.textBoxCallsign.Location = new System.Drawing.Point(64, 244);
			this.textBoxCallsign.Name = "textBoxCallsign";
			this.textBoxCallsign.Size = new System.Drawing.Size(176, 20);
			this.textBoxCallsign.TabIndex = 4;
			this.textBoxCallsign.Text = "";
			this.textBoxCallsign.TextChanged += new System.EventHandler(this.textBox_TextChanged);
			// 
			// buttonAdd
			// 
			this.buttonAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.buttonAdd.Enabled = false;
			this.buttonAdd.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonAdd.Location = new System.Drawing.Point(248, 243);
			this.buttonAdd.Name = "buttonAdd";
			this.buttonAdd.Size = new System.Drawing.Size(80, 23);
			this.buttonAdd.TabIndex = 5;
			this.buttonAdd.Text = "&Add";
			this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
			// 
			// buttonRemove
			// 
			this.buttonRemove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.buttonRemove.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonRemove.Location = new System.Drawing.Point(8, 280);
			this.buttonRemove.Name = "buttonRemove";
			this.buttonRemove.Size = new System.Drawing.Size(80, 23);
			this.buttonRemove.TabIndex = 6;
			this.buttonRemove.Text = "&Remove";
			this.buttonRemove.Click += new System.EventHandler(this.buttonRemove_Click);
			// 
			// buttonClose
			// 
			this.buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonClose.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonClose.Location = new System.Drawing.Point(248, 280);
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.Size = new System.Drawing.Size(80, 23);
			this.buttonClose.TabIndex = 7;
			this.buttonClose.Text = "Close";
			// 
			// DiviatingCallsignForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonClose;
			this.ClientSize = new System.Drawing.Size(336, 311);
			this.Controls.Add(this.buttonClose);
			this.Controls.Add(this.buttonRemove);
			this.Controls.Add(this.buttonAdd);
			this.Controls.Add(this.textBoxCallsign);
			this.Controls.Add(this.labelCallsign);
			this.Controls.Add(this.textBoxAirline);
			this.Controls.Add(this.labelAirline);
			this.Controls.Add(this.listViewCallsigns);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DiviatingCallsignForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Diviating Callsigns";
			this.ResumeLayout(false);

		}
		#endregion

		private ListViewItem AddItem(DiviatingCallsign diviatingCallsign)
		{
			ListViewItem item = new ListViewItem(new string[] {diviatingCallsign.Airline, diviatingCallsign.Callsign});
			// buttonRemove_Click uses this Tag to remove the very same instance from storage.
			item.Tag = diviatingCallsign;
			listViewCallsigns.Items.Add(item);
			return item;
		}

		/// <summary>
		/// The validator keys the list on the airline without spaces and hyphens, so each such
		/// airline may appear only once.
		/// </summary>
		private static string AirlineKey(string airline)
		{
			// For example, "Blue Sky-Air" and "blue skyair" both give "BLUESKYAIR".
			return airline.Replace(" ", "").Replace("-", "").ToUpper();
		}

		private void textBox_TextChanged(object sender, System.EventArgs e)
		{
			// Whitespace-only text in either box keeps Add disabled, and buttonAdd_Click relies on
			// this rather than checking for blanks again.
			buttonAdd.Enabled = (textBoxAirline.Text.Trim() != "") && (textBoxCallsign.Text.Trim() != "");
		}

		private void buttonAdd_Click(object sender, System.EventArgs e)
		{
			string airline = textBoxAirline.Text.Trim();
			string callsign = textBoxCallsign.Text.Trim();
			// The check runs against storage, not the list view, and compares normalized keys, so
			// "Blue Sky" is rejected when "BLUE-SKY" exists.
			foreach (DiviatingCallsign existing in MainForm.LocalDataStorage.DiviatingCallsigns)
			{
				if (AirlineKey(existing.Airline) == AirlineKey(airline))
				{
					MessageBox.Show(this, "The airline '" + existing.Airline + "' is already in the list.", "EditVoicepack", MessageBoxButtons.OK, MessageBoxIcon.Information);
					return;
				}
			}
			DiviatingCallsign diviatingCallsign = new DiviatingCallsign(airline, callsign);
			// Takes the id of an entry deleted earlier, if there is one, and drops that deletion.
			diviatingCallsign.Id = MainForm.LocalDataStorage.DeletedDiviatingCallsigns.ReusableId;
			MainForm.LocalDataStorage.DiviatingCallsigns.Add(diviatingCallsign);
			MainForm.LocalDataStorage.SetDirty(false);

			ListViewItem item = AddItem(diviatingCallsign);
			// Clears any other selection so only the new row is selected, then scrolls to it,
			// since ascending sorting may place the row anywhere.
			listViewCallsigns.SelectedItems.Clear();
			item.Selected = true;
			item.EnsureVisible();
			// Clearing both boxes fires TextChanged, which disables Add again.
			textBoxAirline.Text = "";
			textBoxCallsign.Text = "";
		}

		private void buttonRemove_Click(object sender, System.EventArgs e)
		{
			// The selection is copied into an array first because removing items from the list
			// view changes SelectedItems during the loop.
			ListViewItem[] selectedItems = new ListViewItem[listViewCallsigns.SelectedItems.Count];
			listViewCallsigns.SelectedItems.CopyTo(selectedItems, 0);
			foreach (ListViewItem item in selectedItems)
			{
				DiviatingCallsign diviatingCallsign = (DiviatingCallsign)item.Tag;
				MainForm.LocalDataStorage.DiviatingCallsigns.Remove(diviatingCallsign);
				// The deletion is recorded under the removed entry's id, which ReusableId may
				// later hand to a new entry.
				MainForm.LocalDataStorage.DeletedDiviatingCallsigns.Add(new DeletedDiviatingCallsign(diviatingCallsign.Id));
				listViewCallsigns.Items.Remove(item);
				MainForm.LocalDataStorage.SetDirty(false);
			}
		}
	}
}
