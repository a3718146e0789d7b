using System;
using System.Windows.Forms;

namespace EditVoicepack
{
	/// <summary>
	/// Aircraft Manufacturers Node
	/// </summary>
	public class CustomAircraftManufacturers : MyTreeNode
	{
		/// <summary>
		/// Keep a reference to the AircraftManufacturersNode, so any additional ATC
		/// can simply be added to the AircraftManufacturersNode, without having to
		/// find the pointer to the AircraftManufacturersNode first - and this node
		/// only exists as a single node in the tree.
		/// </summary>
		private static CustomAircraftManufacturers customAircraftManufacturers = null;

		/// <summary>
		/// The displayed label spells "Manufactures"; any code that looks the node up by its text
		/// must use that exact spelling.
		/// </summary>
		public CustomAircraftManufacturers()
			: base("Aircraft Manufactures")
		{
			// Keep a reference to this Node
			customAircraftManufacturers = this;
		}
		/// <summary>
		/// Returns the full description of this class
		/// Must be overridden in child nodes
		/// </summary>
		public override string TreeNodeComment
		{
			get
			{
				return "Modified and additional aircraft manufactures.";
			}
		}
		public override void PopulateContextMenu(ContextMenu menu)
		{
			menu.MenuItems.Add("&Create", new EventHandler(OnAdd));
		}

		/// <summary>
		/// New manufacturer entries start with default placeholder values and are selected at once
		/// so they can be edited.
		/// </summary>
		private void OnAdd(object sender, System.EventArgs e)
		{
			// create a new child aircraft modification node
			MyTreeNode node = new ModificationAircraftManufacturer();

			// show the newly added node in the tree
			Nodes.Add(node);

			// make it the current/selected node
			TreeView.SelectedNode = node;
		}
		/// <summary>
		/// Property TreeNode returns the static reference to the only node of this type.
		/// </summary>
		public static CustomAircraftManufacturers TreeNode
		{
			get
			{
				return customAircraftManufacturers;
			}
		}
	}
}
