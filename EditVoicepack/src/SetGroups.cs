/*
 * Dialog that shows every group of the local data as a tree of checkboxes following the Groups
 * hierarchy, with the modification's current groups checked at the start. The constructor builds
 * the tree recursively from the root groups and expands it. Each node keeps its Group in Tag.
 * SelectedGroups walks the tree again and returns new references to every checked node at any
 * depth, so a checked child counts whether or not its parent is checked. This form does not change
 * the modification itself.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace EditVoicepack
{
	/// <summary>
	/// Lets the user choose the groups a modification belongs to. All groups of the data are
	/// shown as a tree; the groups the modification is in now start checked.
	/// </summary>
	public class SetGroups : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labelGroups;
		private System.Windows.Forms.TreeView treeViewGroups;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public SetGroups(Modification modification)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			labelGroups.Text = "Groups of the modification '" + modification.Identifier + "':";
			AddGroupNodes(treeViewGroups.Nodes, MainForm.LocalDataStorage.GroupsRoot.Items, modification.GroupReferences);
			treeViewGroups.ExpandAll();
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
			this.labelGroups = new System.Windows.Forms.Label();
			this.treeViewGroups = new System.Windows.Forms.TreeView();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelGroups
			// 
			this.labelGroups.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.labelGroups.Location = new System.Drawing.Point(8, 8);
			this.labelGroups.Name = "labelGroups";
			this.labelGroups.Size = new System.Drawing.Size(296, 16);
			this.labelGroups.TabIndex = 0;
			this.labelGroups.Text = "Groups:";
			// 
			// treeViewGroups
			// 
			this.treeViewGroups.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.treeViewGroups.CheckBoxes = true;
			this.treeViewGroups.HideSelection = false;
			this.treeViewGroups.Location = new System.Drawing.Point(8, 28);
			this.treeViewGroups.Name = "treeViewGroups";
			this.treeViewGroups.Size = new System.Drawing.Size(296, 256);
			this.treeViewGroups.Sorted = true;
			this.treeViewGroups.TabIndex = 1;
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOK.Location = new System.Drawing.Point(148, 292);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.TabIndex = 2;
			this.buttonOK.Text = "OK";
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.Location = new System.Drawing.Point(229, 292);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 3;
			this.buttonCancel.Text = "Cancel";
			// 
			// SetGroups
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(312, 323);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.treeViewGroups);
			this.Controls.Add(this.labelGroups);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SetGroups";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Set Groups";
			this.ResumeLayout(false);

		}
		#endregion

		private void AddGroupNodes(TreeNodeCollection nodes, Groups groups, GroupReferences references)
		{
			foreach (Group group in groups)
			{
				TreeNode node = new TreeNode(group.Name);
				node.Tag = group;
				// The checked state comes only from a GuidId match in the references; checking a
				// parent node does not check its children.
				node.Checked = references.Contains(group.GuidId);
				nodes.Add(node);
				AddGroupNodes(node.Nodes, group.Items, references);
			}
		}

		/// <summary>
		/// A new set of references to the checked groups.
		/// </summary>
		public GroupReferences SelectedGroups
		{
			get
			{
				GroupReferences references = new GroupReferences();
				AddCheckedGroups(treeViewGroups.Nodes, references);
				return references;
			}
		}

		private void AddCheckedGroups(TreeNodeCollection nodes, GroupReferences references)
		{
			foreach (TreeNode node in nodes)
			{
				if (node.Checked)
				{
					// The Tag set in AddGroupNodes returns the Group object, so the new reference
					// points at the same group the tree was built from.
					references.Add(new GroupReference((Group)node.Tag));
				}
				AddCheckedGroups(node.Nodes, references);
			}
		}
	}
}
