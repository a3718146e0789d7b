/*
 * Builds aircraft manufacturer modifications on ModificationBase under "AC_NAME", either new with
 * default text or loaded from an XmlNode.
 */
using System.Windows.Forms;
using System.Xml;

namespace EditVoicepack
{
	public class ModificationAircraftManufacturer : ModificationBase
	{
		public ModificationAircraftManufacturer()
			: base(ModificationTypes.AircraftManufacturer, "AC_NAME", "NEW AIRCRAFT MANUFACTURER", 0, false)
		{
		}

		/// <summary>
		/// Loading constructor
		/// </summary>
		public ModificationAircraftManufacturer(XmlNode node)
			: base(ModificationTypes.AircraftManufacturer, "AC_NAME", node)
		{
		}
	}
}
