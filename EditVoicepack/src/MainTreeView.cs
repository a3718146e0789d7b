/*
 * Shows the groups and modifications of MainForm.LocalDataStorage as a tree of GroupTreeNode and
 * ModificationTreeNode items. Populate hands the rebuild to the control's own thread. The rebuild
 * saves which groups are expanded and which node is selected, keyed by GuidIdText, then releases
 * and clears the old nodes, builds the top-level group nodes again and restores that state.
 * Clicking the small square left of a node's label switches whether it is included, and then the
 * whole storage is validated again. Tooltips, context menus, child nodes and label changes are
 * passed on to the nodes themselves, and each new selection raises NewNodeSelectedEvent with the
 * node's Control.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace EditVoicepack
{
	public class MainTreeView : System.Windows.Forms.TreeView
	{
        /// <summary>
        /// MouseMove treats an odd ImageIndex as included through a parent, so the order of images
        /// in this stream decides how that state is reported.
        /// </summary>
        private System.Windows.Forms.ImageList imageList;
        /// <summary>
        /// Emptied and filled again by the clicked node each time it opens.
        /// </summary>
        private System.Windows.Forms.ContextMenu contextMenu;
        private System.Windows.Forms.ToolTip toolTip;
        private delegate void PopulateDelegate();
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Raised from AfterSelect with the Control of the newly selected node, and only when
        /// something has subscribed.
        /// </summary>
        public event NewNodeSelectedDelegate NewNodeSelectedEvent;

        public MainTreeView()
        {
            this.InitializeComponent();
        }


        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(EditVoicepack.MainTreeView));
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.contextMenu = new System.Windows.Forms.ContextMenu();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            // 
            // imageList
            // 
            this.imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this.imageList.ImageSize = new System.Drawing.Size(16, 16);
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Yellow;
            // 
            // contextMenu
            // 
            this.contextMenu.Popup += new EventHandler(this.contextMenu_Popup);
            // 
            // MainTreeView
            // 
            this.ContextMenu = this.contextMenu;
            this.ImageIndex = 0;
            this.ImageList = this.imageList;
            this.LabelEdit = true;
            this.SelectedImageIndex = 0;
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.MainTreeView_MouseDown);
            this.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.MainTreeView_AfterSelect);
            this.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.MainTreeView_AfterLabelEdit);
            this.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.MainTreeView_BeforeExpand);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.MainTreeView_MouseMove);
            this.BeforeLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.MainTreeView_BeforeLabelEdit);
        }


        /// <summary>
        /// Populates the tree with GroupTreeNodes and ModificationTreeNodes presenting the groups and modifications of the local data storage
        /// </summary>
        public void Populate()
        {
            // When there is no GroupsRoot the call does nothing, and the nodes already shown stay
            // as they are.
            if (MainForm.LocalDataStorage.GroupsRoot != null)
            {
                // Invoke runs the rebuild on the thread that owns the control and waits until it
                // ends, so Populate can be called from another thread.
                this.Invoke(new PopulateDelegate(PopulateCorrectThread));
            }
        }


        private void PopulateCorrectThread()
        {
            // Keys are the GuidIdText values of expanded groups; the stored value is not read.
            Hashtable expandedNodes = new Hashtable();
            RecordExpandedNodes(Nodes, expandedNodes);
            // An empty tree means this is the first fill, so the top-level groups are expanded at
            // the end instead of restoring a saved state.
            bool populateFully = (Nodes.Count == 0);

            // The key is a group's GuidIdText, or "group|modification" for a modification, such as
            // "G1|M7". It stays empty when nothing is selected.
            string selectedGuidIdText = "";
            if (SelectedNode != null)
            {
                GroupTreeNode gtn = SelectedNode as GroupTreeNode;
                if (gtn != null)
                {
                    selectedGuidIdText = gtn.Group.GuidIdText;
                }
                else
                {
                    ModificationTreeNode mtn = SelectedNode as ModificationTreeNode;
                    if (mtn != null)
                    {
                        gtn = mtn.Parent as GroupTreeNode;
                        selectedGuidIdText = gtn.Group.GuidIdText + "|" + mtn.Modification.GuidIdText;
                    }
                }
            }


            // Only the top-level nodes are released directly, before the collection is cleared.
            foreach (MyTreeNode node in Nodes)
            {
                node.Release();
            }
            Nodes.Clear();

            
            // The reset happens before any new node is built. Only top-level groups get nodes
            // here; deeper levels are filled by PopulateChildren when a group is expanded.
            MainForm.LocalDataStorage.ResetGroupAssignment();
            foreach (Group group in MainForm.LocalDataStorage.GroupsRoot.Items)
            {
                GroupTreeNode tn = new GroupTreeNode(group);
                Nodes.Add(tn);
            }


            ReexpandNodes(Nodes, expandedNodes, selectedGuidIdText);


            // The first fill opens each top-level group, and this fills its children through
            // BeforeExpand.
            if (populateFully)
            {
                foreach (TreeNode node in Nodes)
                {
                    node.Expand();
                }
            }
        }


        /// <summary>
        /// Walks the tree depth first and returns true once the saved selection has been found at
        /// this level or below. Expanding a group fires BeforeExpand, which fills its children
        /// before the recursion walks them. Expansion goes on after a match; only the selection
        /// checks stop. Example: saved {A} and "A|M2" gives this path: A expands, the recursion
        /// selects M2 under A and returns true, so A itself is not selected.
        /// </summary>
        private bool ReexpandNodes(TreeNodeCollection nodes, Hashtable expandedNodes, string selectedId)
        {
            bool foundSelected = false;

            foreach (TreeNode node in nodes)
            {
                GroupTreeNode gnode = node as GroupTreeNode;
                if (gnode != null)
                {
                    if (expandedNodes.ContainsKey(gnode.Group.GuidIdText))
                    {
                        gnode.Expand();
                        foundSelected |= ReexpandNodes(gnode.Nodes, expandedNodes, selectedId);
                    }
                    if (!foundSelected && gnode.Group.GuidIdText == selectedId)
                    {
                        foundSelected = true;
                        this.SelectedNode = gnode;
                    }
                }
                else if (!foundSelected)
                {
                    ModificationTreeNode mnode = node as ModificationTreeNode;
                    if (mnode != null)
                    {
                        gnode = mnode.Parent as GroupTreeNode;
                        string nodeId = gnode.Group.GuidIdText + "|" + mnode.Modification.GuidIdText;
                        if (nodeId == selectedId)
                        {
                            foundSelected = true;
                            this.SelectedNode = mnode;
                        }
                    }
                }
            }
            return foundSelected;
        }


        /// <summary>
        /// Records only expanded groups and goes down only into those. Hashtable.Add throws on a
        /// duplicate key, so two expanded groups with the same GuidIdText would end the rebuild.
        /// </summary>
        private void RecordExpandedNodes(TreeNodeCollection nodes, Hashtable table)
        {
            foreach (TreeNode node in nodes)
            {
                GroupTreeNode gnode = node as GroupTreeNode;
                if (gnode != null && gnode.IsExpanded)
                {
                    table.Add(gnode.Group.GuidIdText, 1);
                    RecordExpandedNodes(gnode.Nodes, table);
                }
            }
        }


        /// <summary>
        /// Follows only the first group reference of the modification. If the path or the node is
        /// not found, the selection stays as it was.
        /// </summary>
        public void SelectModification(Modification m)
        {
            Group[] path = MainForm.LocalDataStorage.GroupsRoot.Items.GetPathToGroup(m.GroupReferences[0].GuidId);
            GroupTreeNode gtn = ExpandGroupPath(Nodes, path, 0);
            if (gtn != null)
            {
                foreach (TreeNode tn in gtn.Nodes)
                {
                    ModificationTreeNode mtn = tn as ModificationTreeNode;
                    if (mtn != null && mtn.Modification.GuidId.Equals(m.GuidId))
                    {
                        this.SelectedNode = mtn;
                        mtn.EnsureVisible();
                        break;
                    }
                }
            }

        }

        /// <summary>
        /// Expands all nodes that are contained in groupsPath
        /// </summary>
        /// <param name="groupsPath">An array of groups leading to a single group.</param>
        private GroupTreeNode ExpandGroupPath(TreeNodeCollection nodes, Group[] groupsPath, int index)
        {
            // Covers both an empty path and a path that has been used up.
            if (index >= groupsPath.Length) return null;

            // The post-increment leaves index pointing at the next level for the recursive call.
            Group currentGroup = groupsPath[index++];
            foreach (TreeNode tn in nodes)
            {
                GroupTreeNode gtn = tn as GroupTreeNode;
                if (gtn != null)
                {
                    if (currentGroup.GuidId.Equals(gtn.Group.GuidId))
                    {
                        if (!gtn.IsExpanded)
                        {
                            // Expanding before going down fills the child collection through
                            // BeforeExpand, so the next level has nodes to search.
                            gtn.Expand();
                        }
                        // Example: for the path [A, B], A matches with index 1 and the call goes
                        // into A's children. There B matches, index becomes 2 and B's node is
                        // returned.
                        if (index >= groupsPath.Length)
                        {
                            return gtn;
                        }
                        else
                        {
                            return ExpandGroupPath(gtn.Nodes, groupsPath, index);
                        }
                    }
                }
            }
            // No group at this level matches the path entry.
            return null;
        }

        private void UpdateNodeStates()
        {
            UpdateNodeStates(Nodes);
        }

        /// <summary>
        /// Visits every node depth first, and the foreach cast expects every node to be a
        /// MyTreeNode.
        /// </summary>
        private void UpdateNodeStates(TreeNodeCollection tnc)
        {
            foreach (MyTreeNode node in tnc)
            {
                UpdateNodeStates(node.Nodes);
            }
        }


        private void MainTreeView_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Only a left click inside the image square counts, and each switch is followed by
            // validating the whole local storage.
            if (e.Button == MouseButtons.Left)
            {
                MyTreeNode treeNode = GetNodeAt(e.X, e.Y, true);
                if (treeNode != null)
                {
                    treeNode.OnCheckboxClick();
                    Validator.Validate(MainForm.GvpHandler, MainForm.LocalDataStorage);
                }
            }
        }

        /// <summary>
        /// With imageOnly set, a node is returned only when x lies in the square as wide as the
        /// row's height just left of the label. Example: Bounds.X 40 and Height 16 give the node
        /// for x from 24 up to 39, and null for x 20 or 45.
        /// </summary>
        private MyTreeNode GetNodeAt(int x, int y, bool imageOnly)
        {
            MyTreeNode node = (MyTreeNode) base.GetNodeAt(x, y);
            if (node != null)
            {
                if (imageOnly)
                {
                    if (x >= node.Bounds.X)
                    {
                        node = null; // user clicked outside of checkbox
                    }
                    else if (x < node.Bounds.X - node.Bounds.Height)
                    {
                        node = null;
                    }
                }
            }
            return node;
        }

        private void contextMenu_Popup(object sender, EventArgs e)
        {
            contextMenu.MenuItems.Clear();
            // Cursor.Position is in screen coordinates, so it is turned into control coordinates
            // before the hit test.
            Point point = this.PointToClient(Cursor.Position);
            MyTreeNode node = (MyTreeNode) this.GetNodeAt(point);
            if (node != null)
            {
                node.PopulateContextMenu(contextMenu);
            }
        }


        private void MainTreeView_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {

            // Stays empty when the pointer is over neither a square nor a label, and that clears
            // the tooltip.
            string toolTipText = "";
            // first check include checkbox
            MyTreeNode node = GetNodeAt(e.X, e.Y, true);
            if (node != null)
            {
                if (node is GroupTreeNode)
                {
                    toolTipText = "Determines if items in this branch should be included";
                }
                else
                {
                    toolTipText = "Determines if this item should be included";
                }

                switch (node.IncludedState)
                {
                    case IncludedStates.Included:
                        toolTipText += " (currently included)";
                        break;
                    case IncludedStates.Excluded:
                        toolTipText += " (currently excluded)";
                        break;
                    // The node is neither included nor excluded itself, so the state it inherits
                    // is read from the lowest bit of its image index.
                    default:
                        if ((node.ImageIndex & 1) == 1)
                        {
                            toolTipText += " (currently included as a parent node is included)";
                        }
                        else
                        {
                            toolTipText += " (currently excluded as no parent node is included)";
                        }
                        break;
                }
            }
            else
            {
                // Away from the square, the text comes from the node under the pointer.
                node = GetNodeAt(e.X, e.Y, false);
                if (node != null)
                {
                    toolTipText = node.Tooltip;
                }
            }

            // The text is only set when it changes, because resetting on every mouse move would
            // restart the tooltip. Toggling Active before the change makes the new text appear
            // (Mono shows the new text only when it is set while the tooltip is active).
            if (toolTip.GetToolTip(this) != toolTipText)
            {
                toolTip.Active = false;
                toolTip.Active = true;
                toolTip.SetToolTip(this, toolTipText);
            }
        }

        private void MainTreeView_AfterLabelEdit(object sender, System.Windows.Forms.NodeLabelEditEventArgs e)
        {
            // Don't allow edits to empty strings (causes nasty errors)
            string s = e.Label;

            // A label that is null or already cancelled means there is no new text, so nothing
            // changes.
            if (e.CancelEdit || s == null)
            {
                return;
            }

            if (s.Length == 0)
            {
                // Cancelling keeps the old label in place of an empty one.
                e.CancelEdit = true;
                return;
            }

            MyTreeNode node = (MyTreeNode)e.Node;
            // The node applies the new text to its own data and sets its own label (upper case
            // for a modification), so the edited text is not put over it.
            node.ChangeText(s);
            e.CancelEdit = true;
        }

        private void MainTreeView_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            if (NewNodeSelectedEvent != null)
            {
                MyTreeNode node = (MyTreeNode)e.Node;
                NewNodeSelectedEvent(node.Control);
            }
        }

        private void MainTreeView_BeforeLabelEdit(object sender, System.Windows.Forms.NodeLabelEditEventArgs e)
        {
            // In admin mode any label may be edited.
            if (!MainForm.AdminMode)
            {
                // Only allow changing the labels of:
                // Modifications if they are custom
                if (e.Node is ModificationTreeNode)
                {
                    // Outside admin mode only custom modifications may be renamed; groups and
                    // other nodes may not.
                    if (!((ModificationTreeNode)e.Node).IsCustom)
                    {
                        e.CancelEdit = true;
                    }
                }
                else
                {
                    e.CancelEdit = true;
                }
            }
        }

        /// <summary>
        /// Runs before every expansion, including those started by Expand in this class, so the
        /// children exist before they are shown or searched.
        /// </summary>
        private void MainTreeView_BeforeExpand(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
        {
            ((MyTreeNode)e.Node).PopulateChildren();
        }
    }
}
