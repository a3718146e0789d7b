/*
 * Describes one piece of sound within a voice: a sound identifier, a start and an end sample
 * position, and a variation number from 0 to 15, each written as an attribute of a sound_segment
 * element.
 */
using System;
using System.Xml.Serialization;

namespace EditVoicepack
{
	[XmlType(TypeName="sound_segment", Namespace="html://voicepack.example/FlightSimulator/EditVoicepack")]
	public class SoundSegment
	{
		private string             identifier        = "";
		private uint               startSample       = 0;
		private uint               endSample         = 0;
		private int                variation         = 0;
		
		[XmlAttribute("identifier")]
		public string Identifier {
			get { return identifier; }
			set { identifier = value; }
		}
		
		[XmlAttribute("start_sample")]
		public uint StartSample {
			get { return startSample; }
			set { startSample = value; }
		}
		
		[XmlAttribute("end_sample")]
		public uint EndSample {
			get { return endSample; }
			set { endSample = value; }
		}
	
		[XmlAttribute("variation")]
		public int Variation {
			get { return variation;  }
			set {
				// Same range as Modification.Variation. A value outside it throws, also while a
				// file is read, which aborts the load.
				if (value < 0 || value > 15) {
					throw new ArgumentOutOfRangeException("value", "The variation must be between 0 and 15 (both inclusive)");
				}
				variation = value;
				}
		}
		
		/// <summary>
		/// Field-by-field copy through the setters, so the range check runs again but cannot fail
		/// for a value that passed once. No order between StartSample and EndSample is enforced.
		/// </summary>
		public SoundSegment Clone()
		{
			SoundSegment clone = new SoundSegment();
			clone.Identifier = identifier;
			clone.EndSample = endSample;
			clone.StartSample = startSample;
			clone.Variation = variation;
			return clone;
		}
	}
}
