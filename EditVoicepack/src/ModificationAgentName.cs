using System.Windows.Forms;
using System.Xml;

namespace EditVoicepack
{
	/// <summary>
	/// This is the airport name modification class.
	/// </summary>
	public class ModificationAgentName : ModificationBase
	{
		/// <summary>
		/// Uses the AirportName type with the AGENT_NAME tag; the type and the tag differ in name.
		/// </summary>
		public ModificationAgentName()
			: base(ModificationTypes.AirportName, "AGENT_NAME", "NEW AGENT", 0, false)
		{
		}

		/// <summary>
		/// Loading constructor
		/// </summary>
		public ModificationAgentName(XmlNode node)
			: base(ModificationTypes.AirportName, "AGENT_NAME", node)
		{
		}
	}
}
