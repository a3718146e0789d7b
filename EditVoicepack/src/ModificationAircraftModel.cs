/*
 * Builds aircraft model modifications on ModificationBase under "AC_TYPE", either new with default
 * text or loaded from an XmlNode.
 */
using System.Windows.Forms;
using System.Xml;

namespace EditVoicepack
{
	public class ModificationAircraftModel : ModificationBase
	{
		public ModificationAircraftModel()
			: base(ModificationTypes.AircraftModel, "AC_TYPE", "NEW AIRCRAFT MODEL", 0, false)
		{
		}

		/// <summary>
		/// Loading constructor
		/// </summary>
		public ModificationAircraftModel(XmlNode node)
			: base(ModificationTypes.AircraftModel, "AC_TYPE", node)
		{
		}
	}
}
