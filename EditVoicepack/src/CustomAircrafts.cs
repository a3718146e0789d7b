using System.Windows.Forms;

namespace EditVoicepack
{
	/// <summary>
	/// Aircrafts Node
	/// </summary>
	public class CustomAircrafts : MyTreeNode
	{
		/// <summary>
		/// Keep a reference to the AircraftsNode, so any additional ATC
		/// can simply be added to the AircraftsNode, without having to
		/// find the pointer to the AircraftsNode first - and this node
		/// only exists as a single node in the tree.
		/// </summary>
		private static CustomAircrafts customAircrafts = null;

		/// <summary>
		/// Also builds the Models and Manufacturers child nodes, in that order.
		/// </summary>
		public CustomAircrafts()
			: base("Aircrafts")
		{
			// Keep a reference to this Node
			customAircrafts = this;

			Nodes.Add(new CustomAircraftModels());
			Nodes.Add(new CustomAircraftManufacturers());
		}

		/// <summary>
		/// Returns the full description of this class
		/// Must be overridden in child nodes
		/// </summary>
		public override string TreeNodeComment
		{
			get
			{
				return "Additional and changed aircraft manufactures and Models.";
			}
		}
		/// <summary>
		/// Property TreeNode returns the static reference to the only node of this type.
		/// </summary>
		public static CustomAircrafts TreeNode
		{
			get
			{
				return customAircrafts;
			}
		}
	}
}
