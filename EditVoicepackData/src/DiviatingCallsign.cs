using System;
using System.Xml.Serialization;

namespace EditVoicepack {
	/// <summary>
	/// A class containing information about a diviating callsign
	/// with timestamp for the .evpkg file.
	/// </summary>
	public class DiviatingCallsign {
		private string airline;
		private string callsign;
		/// <summary>
		/// Each new record gets its own GUID, which deserialization overwrites with the stored
		/// idref.
		/// </summary>
		private Guid id = Guid.NewGuid();
		/// <summary>
		/// Stamped with the current UTC time at creation, later replaced when TimestampText is read
		/// from XML.
		/// </summary>
		private DateTime timestamp = DateTime.UtcNow;
		/// <summary>
		/// Initializes a new instance of the <see cref="DiviatingCallsign"/> class.
		/// This constructor is used by the .NET Framework when this class gets deserialized.
		/// </summary>
		public DiviatingCallsign() {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DiviatingCallsign"/> class.
		/// </summary>
		/// <param name="airline">The airline.</param>
		/// <param name="callsign">The callsign.</param>
		public DiviatingCallsign(string airline, string callsign) {
			this.airline = airline;
			this.callsign = callsign;
		}

		/// <summary>
		/// Gets or sets the airline.
		/// </summary>
		/// <value>The airline.</value>
		[XmlAttribute("airline")]
		public string Airline { get { return airline; } set { airline = value; } }
		/// <summary>
		/// Gets or sets the callsign.
		/// </summary>
		/// <value>The callsign.</value>
		[XmlAttribute("callsign")]
		public string Callsign { get { return callsign; } set { callsign = value; } }
		/// <summary>
		/// Gets or sets the id.
		/// </summary>
		/// <value>The id.</value>
		[XmlAttribute("idref")]
		public Guid Id { get { return id; } set { id = value; } }

		/// <summary>
		/// Gets the timestamp, we'll just have to parse it twice.
		/// </summary>
		/// <value>The timestamp.</value>
		[XmlIgnore]
		public DateTime Timestamp { get { return timestamp; } set { timestamp = value; } }

		/// <summary>
		/// Gets the timestamp in a formatted way, used when serializing this XML element.
		/// </summary>
		/// <value>The timestamp text.</value>
		[XmlAttribute("timestamp")]
		public string TimestampText {
			get {
				// Underscores replace colons in the format so that the culture's time separator is
				// never used; the Z marks UTC.
				return Timestamp.ToString("yyyy-MM-ddTHH_mm_ssZ").Replace("_", ":");
			}
			set {
				// Convert.ToDateTime uses the current culture and converts to local time when a
				// zone is given, so ToUniversalTime brings the value back to UTC.
				Timestamp = Convert.ToDateTime(value).ToUniversalTime();
			}
		}
	}
}
