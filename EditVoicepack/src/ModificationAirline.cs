using System.Windows.Forms;
using System.Xml;

namespace EditVoicepack
{
	/// <summary>
	/// This is the actual airline.
	/// </summary>
	public class ModificationAirline : ModificationBase
	{
		/// <summary>
		/// Creates a new airline entry with a placeholder ID, variation 0 and no forced variation.
		/// </summary>
		public ModificationAirline()
			: base(ModificationTypes.Airline, "AIRLINE", "NEW AIRLINE", 0, false)
		{
		}

		/// <summary>
		/// Loading constructor
		/// </summary>
		public ModificationAirline(XmlNode node)
			: base(ModificationTypes.Airline, "AIRLINE", node)
		{
		}
	}
}
