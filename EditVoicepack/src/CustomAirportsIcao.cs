using System;
using System.Windows.Forms;

namespace EditVoicepack
{
	/// <summary>
	/// ICAO Node
	/// </summary>
	public class CustomAirportsIcao : MyTreeNode
	{
		/// <summary>
		/// Keep a reference to the CustomAirportsIcao, so any additional ATC
		/// can simply be added to the CustomAirportsIcao, without having to
		/// find the pointer to the CustomAirportsIcao first - and this node
		/// only exists as a single node in the tree.
		/// </summary>
		private static CustomAirportsIcao customAirportsIcao = null;

		/// <summary>
		/// Overwrites the static reference, so only the last ICAO node built is reachable through
		/// TreeNode.
		/// </summary>
		public CustomAirportsIcao() : base("ICAO")
		{
			// Keep a reference to this Node
			customAirportsIcao = this;
		}
		/// <summary>
		/// Returns the full description of this class
		/// Must be overridden in child nodes
		/// </summary>
		public override string TreeNodeComment
		{
			get
			{
				return "Additional and modified airport names.";
			}
		}
		public override void PopulateContextMenu(ContextMenu menu)
		{
			menu.MenuItems.Add("&Create", new EventHandler(OnAdd));
		}

		/// <summary>
		/// The new entry starts as a placeholder ID that the user is expected to replace with an
		/// ICAO code.
		/// </summary>
		private void OnAdd(object sender, System.EventArgs e)
		{
			// create a new child modification node
			MyTreeNode node = new ModificationAirportIcao();

			// show the newly added node in the tree
			Nodes.Add(node);

			// make it the current/selected node
			TreeView.SelectedNode = node;
		}
		/// <summary>
		/// Property TreeNode returns the static reference to the only node of this type.
		/// </summary>
		public static CustomAirportsIcao TreeNode
		{
			get
			{
				return customAirportsIcao;
			}
		}
	}
}
