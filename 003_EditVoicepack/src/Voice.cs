using System.Xml.Serialization;

namespace EditVoicepack
{
	[XmlType(TypeName="voice", Namespace="html://voicepack.example/FlightSimulator/EditVoicepack")]
	public class Voice
	{
		private string             name              = "";
		private string             phrase            = "";
		private SoundSegments      soundSegments     = new SoundSegments();

		#region Constructors
		public Voice() {}
		#endregion

		#region Properties
		
		[XmlAttribute("name")]
		public string Name {
			get { return name; }
			set { name = value; }
		}
		
		[XmlAttribute("phrase")]
		public string Phrase {
			get { return phrase; }
			set { phrase = value; }
		}

		[XmlArray("sound_segments"), XmlArrayItem("sound_segment", typeof(SoundSegment))]
		public SoundSegments SoundSegments {
			get { return soundSegments;      }
			set { soundSegments = value; }
		}

		#endregion

		public Voice Clone()
		{
			Voice clone = new Voice();
			clone.Name      = Name;
			clone.Phrase    = Phrase;
			// The segments are deep-copied, so editing the clone leaves this voice unchanged.
			clone.SoundSegments    = this.SoundSegments.Clone();
			return clone;
		}
	}
}
