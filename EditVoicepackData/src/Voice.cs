/*
 * One voice slot of a modification, holding the voice name, its phrase and its ordered sound
 * segments and wave markers, serialized as a voice element with sound_segments and markers lists.
 */
using System.Xml.Serialization;

namespace EditVoicepack
{
	[XmlType(TypeName="voice", Namespace="html://voicepack.example/FlightSimulator/EditVoicepack")]
	public class Voice
	{
		private string             name              = "";
		private string             phrase            = "";
		private SoundSegments      soundSegments     = new SoundSegments();
		private WaveMarkerCollection waveMarkers     = new WaveMarkerCollection();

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

		[XmlArray("markers"), XmlArrayItem("marker", typeof(WaveMarker))]
		public WaveMarkerCollection WaveMarkers {
			// No setter: the serializer fills the existing collection through the getter.
			get { return waveMarkers; }
		}

		#endregion

		/// <summary>
		/// Segments are cloned one by one and each marker is rebuilt from its position and name, so
		/// the copy holds new segment and marker objects.
		/// </summary>
		public Voice Clone()
		{
			Voice clone = new Voice();
			clone.Name      = Name;
			clone.Phrase    = Phrase;
			clone.SoundSegments    = this.SoundSegments.Clone();
			foreach (WaveMarker marker in WaveMarkers)
				clone.WaveMarkers.Add(new WaveMarker(marker.Position, marker.Name));
			return clone;
		}
	}
}
