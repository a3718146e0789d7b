using System;
using System.Windows.Forms;

namespace EditVoicepack
{
	/// <summary>
	/// Agent Node
	/// </summary>
	public class CustomAirportsAgent : MyTreeNode
	{
		/// <summary>
		/// Keep a reference to the CustomAirportsAgent, so any additional ATC
		/// can simply be added to the CustomAirportsAgent, without having to
		/// find the pointer to the CustomAirportsAgent first - and this node
		/// only exists as a single node in the tree.
		/// </summary>
		private static CustomAirportsAgent customAirportsAgent = null;

		/// <summary>
		/// Overwrites the static reference, so only the last Agent Names node built is reachable
		/// through TreeNode.
		/// </summary>
		public CustomAirportsAgent() : base("Agent Names")
		{
			// Keep a reference to this Node
			customAirportsAgent = this;
		}
		/// <summary>
		/// Returns the full description of this class
		/// Must be overridden in child nodes
		/// </summary>
		public override string TreeNodeComment
		{
			get
			{
				// The text tells the user that only entries changing existing names take effect.
				return "Modified airport names (new entries under this category will be ignored).";
			}
		}
		public override void PopulateContextMenu(ContextMenu menu)
		{
			menu.MenuItems.Add("&Create", new EventHandler(OnAdd));
		}

		/// <summary>
		/// Adds an agent-name entry; the node's description says entries that are not already
		/// present are ignored.
		/// </summary>
		private void OnAdd(object sender, System.EventArgs e)
		{
			// create a new child modification node
			MyTreeNode node = new ModificationAgentName();

			// show the newly added node in the tree
			Nodes.Add(node);

			// make it the current/selected node
			TreeView.SelectedNode = node;
		}
		/// <summary>
		/// Property TreeNode returns the static reference to the only node of this type.
		/// </summary>
		public static CustomAirportsAgent TreeNode
		{
			get
			{
				return customAirportsAgent;
			}
		}
	}
}
