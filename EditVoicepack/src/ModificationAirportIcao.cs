/*
 * Builds airport ICAO modifications on ModificationBase under "AIRPORT", either new with an ICAO
 * prompt or loaded from an XmlNode.
 */
using System.Windows.Forms;
using System.Xml;

namespace EditVoicepack
{
	public class ModificationAirportIcao : ModificationBase
	{
		public ModificationAirportIcao()
			: base(ModificationTypes.AirportIcao, "AIRPORT", "USE ICAO CODE HERE", 0, false)
		{
		}

		/// <summary>
		/// Loading constructor
		/// </summary>
		public ModificationAirportIcao(XmlNode node)
			: base(ModificationTypes.AirportIcao, "AIRPORT", node)
		{
		}
	}
}
