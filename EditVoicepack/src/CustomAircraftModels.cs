using System;
using System.Windows.Forms;

namespace EditVoicepack
{
	/// <summary>
	/// Aircraft Models Node
	/// </summary>
	public class CustomAircraftModels : MyTreeNode
	{
		/// <summary>
		/// Keep a reference to the AircraftModelsNode, so any additional ATC
		/// can simply be added to the AircraftModelsNode, without having to
		/// find the pointer to the AircraftModelsNode first - and this node
		/// only exists as a single node in the tree.
		/// </summary>
		private static CustomAircraftModels customAircraftModels = null;

		/// <summary>
		/// Overwrites the static reference, so only the last Models node built is reachable through
		/// TreeNode.
		/// </summary>
		public CustomAircraftModels()
			: base("Aircraft Models")
		{
			// Keep a reference to this Node
			customAircraftModels = this;
		}
		/// <summary>
		/// Returns the full description of this class
		/// Must be overridden in child nodes
		/// </summary>
		public override string TreeNodeComment
		{
			get
			{
				return "Modified and additional aircraft Models.";
			}
		}
		public override void PopulateContextMenu(ContextMenu menu)
		{
			menu.MenuItems.Add("&Create", new EventHandler(OnAdd));
		}

		/// <summary>
		/// New aircraft models start with default placeholder values and are selected at once so
		/// they can be edited.
		/// </summary>
		private void OnAdd(object sender, System.EventArgs e)
		{
			// create a new child aircraft mofication node
			MyTreeNode node = new ModificationAircraftModel();

			// show the newly added node in the tree
			Nodes.Add(node);

			// make it the current/selected node
			TreeView.SelectedNode = node;
		}
		/// <summary>
		/// Property TreeNode returns the static reference to the only node of this type.
		/// </summary>
		public static CustomAircraftModels TreeNode
		{
			get
			{
				return customAircraftModels;
			}
		}
	}
}
