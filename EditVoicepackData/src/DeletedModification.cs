/*
 * Records that a modification was removed, keeping its id and the UTC time of removal as the idref
 * and timestamp attributes of an XML element. The text properties are what the serializer reads
 * and writes, and they convert to and from the typed Timestamp and GuidId.
 */
using System;
using System.Xml.Serialization;

namespace EditVoicepack
{
	public class DeletedModification
	{
		private GuidId             guidId;
		private DateTime           timestamp = DateTime.UtcNow;
		
		#region Constructors
		
		public DeletedModification() {}
		
		/// <summary>
		/// Copies only the id. The timestamp keeps the time this record was created.
		/// </summary>
		public DeletedModification(Modification mod)
		{
			this.guidId = mod.GuidId;
		}
		
		#endregion

		#region Properties

		[XmlIgnore()]
		public DateTime Timestamp {
			get { return timestamp; }
			set { timestamp = value; }
		}
		
		[XmlAttribute("timestamp")]
		public string TimestampText {
			// In a custom format ':' is the culture's time separator, so underscores are written
			// and then replaced, giving literal colons in every culture. 'Z' is not a format
			// letter and is copied as it stands.
			get { return Timestamp.ToString("yyyy-MM-ddTHH_mm_ssZ").Replace("_", ":"); }
			set { Timestamp = Convert.ToDateTime(value).ToUniversalTime(); }
		}
		
		[XmlIgnore()]
		public GuidId GuidId {
			get { return guidId; }
			set { guidId = value; }
		}
		
		[XmlAttribute("idref")]
		public string GuidIdText {
			get { return guidId.ToString();       }
			// Substring(2) drops the two letters that GuidId.ToString puts before the GUID, so the
			// text read back must carry them; text without a valid GUID after them throws.
			set { guidId = new GuidId(new Guid(value.Substring(2))); }
		}
		
		#endregion
	}
}
