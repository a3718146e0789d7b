using System;
using System.Xml.Serialization;

namespace EditVoicepack {
	/// <summary>
	/// A class containing information about a deleted diviating callsign
	/// with timestamp for the .evpkg file.
	/// </summary>
	public class DeletedDiviatingCallsign {
		private Guid id;
		/// <summary>
		/// New records are stamped with the current UTC time; deserialization replaces it through
		/// TimestampText.
		/// </summary>
		private DateTime timestamp = DateTime.UtcNow;
		/// <summary>
		/// Initializes a new instance of the <see cref="DeletedDiviatingCallsign"/> class.
		/// This constructor is used by the .NET Framework when this class gets deserialized.
		/// </summary>
		public DeletedDiviatingCallsign() {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DeletedDiviatingCallsign"/> class.
		/// </summary>
		/// <param name="id">The id.</param>
		public DeletedDiviatingCallsign(Guid id) {
			this.id = id;
		}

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
				// The underscores stand in for colons so ToString does not treat them as the
				// culture's time separator; the result reads as e.g. 2000-01-02T03:04:05Z.
				return Timestamp.ToString("yyyy-MM-ddTHH_mm_ssZ").Replace("_", ":");
			}
			set {
				// The parsed text is turned to UTC, so the Z suffix written above round-trips to
				// the same instant.
				Timestamp = Convert.ToDateTime(value).ToUniversalTime();
			}
		}
	}
}
