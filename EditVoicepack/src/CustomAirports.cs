using System.Windows.Forms;

namespace EditVoicepack
{
	/// <summary>
	/// Airports Node
	/// </summary>
	public class CustomAirports : MyTreeNode
	{
		/// <summary>
		/// Builds both child categories up front, so ICAO comes before Agent Names in the tree.
		/// </summary>
		public CustomAirports()
			: base("Airports")
		{
			// Add a new custom ICAO node
			MyTreeNode icaoNode = new CustomAirportsIcao();
			Nodes.Add(icaoNode);

			// Add a new custom Agent node
			MyTreeNode agentNode = new CustomAirportsAgent();
			Nodes.Add(agentNode);
		}

		/// <summary>
		/// Returns the full description of this class
		/// Must be overridden in child nodes
		/// </summary>
		public override string TreeNodeComment
		{
			get
			{
				return "Custom airport modifications";
			}
		}
	}
}
