using System;
using System.Windows.Forms;

namespace EditVoicepack
{
	/// <summary>
	/// Airlines Node
	/// </summary>
	public class CustomAirlines : MyTreeNode
	{
		/// <summary>
		/// Keep a reference to the AirlinesNode, so any additional ATC
		/// can simply be added to the AirlinesNode, without having to
		/// find the pointer to the AirlinesNode first - and this node
		/// only exists as a single node in the tree.
		/// </summary>
		private static CustomAirlines customAirlines = null;

		/// <summary>
		/// The static field is overwritten by each new instance, so TreeNode always returns the
		/// most recently built node.
		/// </summary>
		public CustomAirlines()
			: base("Airlines")
		{
			// Keep a reference to this Node
			customAirlines = this;
		}

		public override void PopulateContextMenu(ContextMenu menu)
		{
			// Create is the only action this node offers in its menu.
			menu.MenuItems.Add("&Create", new EventHandler(OnAdd));
		}

		/// <summary>
		/// New entries get default values from the ModificationAirline constructor; selecting the
		/// node afterwards brings up its editor.
		/// </summary>
		private void OnAdd(object sender, System.EventArgs e)
		{
			// create a new child airline
			MyTreeNode node = new ModificationAirline();

			// show the newly added node in the tree
			Nodes.Add(node);

			// make it the current/selected node
			TreeView.SelectedNode = node;
		}
		/// <summary>
		/// Returns the full description of this class
		/// Must be overridden in child nodes
		/// </summary>
		public override string TreeNodeComment
		{
			get
			{
				return "Additional and changed airlines.";
			}
		}
		/// <summary>
		/// Property TreeNode returns the static reference to the only node of this type.
		/// </summary>
		public static CustomAirlines TreeNode
		{
			get
			{
				return customAirlines;
			}
		}
	}
}
