using System;
using System.Windows.Forms;
using System.Collections;
using System.Diagnostics;

namespace EditVoicepack
{
	/// <summary>
	/// Base for every node in the voice pack tree. Each node maps its include state to a checkbox
	/// image and can supply a context menu, a tooltip, a details control and lazily built children.
	/// </summary>
	public abstract class MyTreeNode : TreeNode
	{
		protected abstract IncludedStates SetNextIncludedState();
		public abstract IncludedStates IncludedState { get; }

		public abstract void PopulateContextMenu(ContextMenu contextMenu);
		public abstract void ChangeText(string text);

		/// <summary>
		/// Called whenever the checkbox was clicked (only when enabled).
		/// </summary>
		public void OnCheckboxClick()
		{
			SetNextIncludedState();
		}

		/// <summary>
		/// Gets the tooltip to show when the mouse hovers over the node. If this function
		/// returns an empty string, no tooltip will be shown.
		/// </summary>
		public virtual string Tooltip
		{
			get
			{
				return "";
			}
		}

		/// <summary>
		/// Called when we are just about to open the node to populate the child nodes.
		/// </summary>
		public virtual void PopulateChildren()
		{
		}

		/// <summary>
		/// Sets the appropriate checkbox image for the given include state.
		/// </summary>
		/// <param name="isIncluded"></param>
		/// <param name="includedState"></param>
		public void SetCheckState(bool isIncluded, IncludedStates includedState)
		{
			// Select the appropriate check box.
			int index = 0;
			// Image index is 0 for excluded, 1 for included, plus 2 for mixed. For example,
			// included and mixed gives index 3, so the tree's image list must hold the four
			// checkbox images in that order.
			if(isIncluded)
				index++;
			if(includedState == IncludedStates.Default)
				index+=2;
			ImageIndex = index;
			SelectedImageIndex = index;
	
		}

		/// <summary>
		/// Called when a child node changed. This TreeNode tries to sort the
		/// subnodes, keeping the selection where it is. A top-level node is sorted among the
		/// tree's nodes.
		/// </summary>
		/// <param name="changedNode"></param>
		public void SortSubNodes(TreeNode changedNode)
		{
			TreeNode par = changedNode.Parent;
			TreeNodeCollection siblings = par != null ? par.Nodes : changedNode.TreeView.Nodes;

			// A node that is not selected is moved to the end of its parent's list. This reorders
			// it without touching the selection.
			if(changedNode != TreeView.SelectedNode)
			{
				changedNode.Remove();
				siblings.Add(changedNode);
			}
			else
			{
				// If it is currently selected, we leave it in place and instead move
				// the siblings that are out of order relative to it.

				Debug.Assert(changedNode is GroupTreeNode || changedNode is ModificationTreeNode);

				// Collect all siblings that are out of order relative to the changed node.
				
				ArrayList list = new ArrayList();
				TreeNode node;
				for(node = changedNode.PrevNode; node != null; node = node.PrevNode)
				{
					// Culture-aware string comparison. A preceding sibling that sorts
					// after the changed text is out of order.
					if(node.Text.CompareTo(changedNode.Text) > 0)
						list.Add(node);
				}
				for(node = changedNode.NextNode; node != null; node = node.NextNode)
				{
					if(node.Text.CompareTo(changedNode.Text) < 0)
						list.Add(node);
				}

				// Moving each out-of-order sibling to the end keeps the selected node where it is.
				foreach(TreeNode n in list)
				{
					n.Remove();
					siblings.Add(n);
				}
			}
			// This assumes a node is selected. A null SelectedNode would throw here.
			TreeView.SelectedNode.EnsureVisible();
		}

		/// <summary>
		/// Gets the control that goes with this node type. We should only ever return the one
		/// control, because .Net does some sort of garbage collection that we can't fight.
		/// </summary>
		virtual public Control Control
		{
			get
			{
				return new Button();
			}
		}

		/// <summary>
		/// Detaches every MyTreeNode in the subtree, depth first. Plain placeholder TreeNodes are
		/// skipped.
		/// </summary>
		virtual public void Release()
		{
			foreach(TreeNode node in Nodes)
				if(node is MyTreeNode)
					(node as MyTreeNode).Release();
		}
	}
}
