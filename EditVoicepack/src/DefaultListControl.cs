using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace EditVoicepack
{
	/// <summary>
	/// The list shown in the main panel while a group node is selected: one row per child node
	/// (sub-groups and modifications) with its name and its description.
	/// </summary>
	public class DefaultListControl : UserControl
	{
		private System.Windows.Forms.ListView listView;
		private System.Windows.Forms.ColumnHeader columnHeaderName;
		private System.Windows.Forms.ColumnHeader columnHeaderDescription;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// The one instance is created in a static field initializer of GroupTreeNode, so nothing
		/// here reads MainForm; the stored column widths are applied on Load.
		/// </summary>
		public DefaultListControl()
		{
			// This call is required by the Windows.Forms Form Designer.
			InitializeComponent();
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
			this.listView = new System.Windows.Forms.ListView();
			this.columnHeaderName = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderDescription = new System.Windows.Forms.ColumnHeader();
			this.SuspendLayout();
			// 
			// listView
			// 
			this.listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																					   this.columnHeaderName,
																					   this.columnHeaderDescription});
			this.listView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listView.FullRowSelect = true;
			this.listView.Location = new System.Drawing.Point(0, 0);
			this.listView.Name = "listView";
			this.listView.Size = new System.Drawing.Size(632, 624);
			this.listView.TabIndex = 0;
			this.listView.View = System.Windows.Forms.View.Details;
			this.listView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listView_ColumnClick);
			// 
			// columnHeaderName
			// 
			this.columnHeaderName.Text = "Name";
			this.columnHeaderName.Width = 200;
			// 
			// columnHeaderDescription
			// 
			this.columnHeaderDescription.Text = "Description";
			this.columnHeaderDescription.Width = 400;
			// 
			// DefaultListControl
			// 
			this.Controls.Add(this.listView);
			this.Name = "DefaultListControl";
			this.Size = new System.Drawing.Size(632, 624);
			this.Load += new System.EventHandler(this.DefaultListControl_Load);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Fills the list with the child nodes of the given node. Children that were never
		/// expanded are built first, since until then the node holds only a placeholder.
		/// </summary>
		public void SetFromNode(MyTreeNode node)
		{
			node.PopulateChildren();

			listView.BeginUpdate();
			listView.Items.Clear();
			foreach(TreeNode child in node.Nodes)
			{
				MyTreeNode childNode = child as MyTreeNode;
				if(childNode != null)
				{
					listView.Items.Add(new ListViewItem(new string[] {childNode.Text, childNode.Tooltip}));
				}
			}
			listView.EndUpdate();
		}

		public void StorePreferences()
		{
			MainForm.UserPreferences.DefaultListColWidth1 = columnHeaderName.Width;
			MainForm.UserPreferences.DefaultListColWidth2 = columnHeaderDescription.Width;
		}

		private void DefaultListControl_Load(object sender, System.EventArgs e)
		{
			// -1 means no width has been stored yet, so the designer width stays.
			if(MainForm.UserPreferences.DefaultListColWidth1 != -1)
			{
				columnHeaderName.Width = MainForm.UserPreferences.DefaultListColWidth1;
			}
			if(MainForm.UserPreferences.DefaultListColWidth2 != -1)
			{
				columnHeaderDescription.Width = MainForm.UserPreferences.DefaultListColWidth2;
			}
		}

		/// <summary>
		/// Sorts by the clicked column; a second click on the same column reverses the order.
		/// </summary>
		private void listView_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
		{
			SortOrder sortOrder = SortOrder.Ascending;
			ListViewColumnComparer comparer = listView.ListViewItemSorter as ListViewColumnComparer;
			if(comparer != null && comparer.ColumnIndex == e.Column && comparer.SortOrder == SortOrder.Ascending)
			{
				sortOrder = SortOrder.Descending;
			}
			listView.ListViewItemSorter = new ListViewColumnComparer(e.Column, sortOrder);
		}
	}
}
