using System.Xml;
using System.Xml.Serialization;

namespace EditVoicepack
{
	/// <summary>
	/// Default is treated as Included for top-level groups after loading (see
	/// LocalDataStorage.DeSerialize).
	/// </summary>
	public enum IncludedStates {
		[XmlEnum(Name="include")] Included,
		[XmlEnum(Name="exclude")] Excluded,
		[XmlEnum(Name="default")] Default
	}

	[XmlType(TypeName="group", Namespace="html://voicepack.example/FlightSimulator/EditVoicepack")]
	public class Group
	{
		private string             name;
		private GuidId             guidId            = GuidId.NewGuid();
		private string             comment           = "";
		private string             identifierPrefix  = null;
		private Groups             groups            = new Groups();
		private IncludedStates     includedState     = IncludedStates.Default;

		public Group() {}
		
		[XmlIgnore()]
		public GuidId GuidId {
			get { return guidId; }
			set { guidId = value; }
		}
		
		[XmlAttribute("id")]
		public string GuidIdText {
			get { return guidId.ToString();       }
			// The two-character prefix written by GuidId.ToString is stripped before the GUID is
			// parsed.
			set { guidId = new GuidId(new System.Guid(value.Substring(2))); }
		}

		[XmlAttribute("name")]
		public string Name {
			get { return name; }
			set { name = value; }
		}
		
		[XmlAttribute("comment")]
		public string Comment {
			get { return comment; }
			set { comment = value; }
		}
		
		[XmlAttribute("identifierprefix")]
		public string IdentifierPrefix {
			// An empty prefix reads back as null, so an empty attribute never matches an
			// identifier in LocateMatchingCustomGroup.
			get { return (identifierPrefix == "") ? null : identifierPrefix; }
			set { identifierPrefix = value; }
		}
		
		/// <summary>
		/// Child groups serialize as nested group elements, which makes the tree recursive.
		/// </summary>
		[XmlElement("group", typeof(Group))]
		public Groups Items {
			get { return groups; }
		}
		
		[XmlAttribute("included")]
		public IncludedStates IncludedState {
			get { return includedState;      }
			set { includedState = value; }
		}
		public int Count { get { return Items.Count; } }
		public Group this[int index] { get { return Items[index];  } }
	}
}
