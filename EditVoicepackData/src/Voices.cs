/*
 * Fixed array of voice slots, sized from LocalDataStorage.NumberOfVoices at creation and
 * pre-filled with empty voices. Voices are placed and found by the first run of digits in their
 * name, so the slot number, not the order of Add calls, decides where a voice lands and the order
 * of enumeration.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace EditVoicepack
{
	public class Voices : IEnumerable
	{
		private Voice[] voices;
		
		#region Constructors
		
		public Voices()
		{
			voices = new Voice[LocalDataStorage.NumberOfVoices];
			for (int index = 0; index < LocalDataStorage.NumberOfVoices; index++)
				voices[index] = new Voice();
		}
		
		#endregion
		
		#region Methods
		
		public void Add(Voice voice) 
		{
			// "voice3" yields 3 and fills slot 3; "v12x" yields 12. A name with no digits leaves
			// the match failed, and Result throws.
			int index = Convert.ToInt32(Regex.Match(voice.Name, @"(\D|^)(\d+)(\D|$)").Result("$2"));
			// A number at or past the slot count is not stored, and the slot keeps its previous
			// voice.
			if (index < voices.Length)
				voices[index] = voice;
		}

		public void Add(object voice)
		{
			Add((Voice) voice);
		}
		
		public IEnumerator GetEnumerator()
		{
			return voices.GetEnumerator();
		}
		
		public Voice this[string voiceName] 
		{
			get { 
				// Uses the same number rule as Add; a number at or past Count makes the array
				// access throw.
				int index = Convert.ToInt32(Regex.Match(voiceName, @"(\D|^)(\d+)(\D|$)").Result("$2"));
				return voices[index]; 
			}
		}

		public int Count
		{
			// Counts the slots, empty ones included, not the voices added.
			get { return voices.Length; }
		}
		
		public Voices Clone() 
		{
			Voices clone = new Voices();
			// Slot by slot, so a slot that still holds the empty voice is copied as it is.
			for (int index = 0; index < voices.Length; index++)
				clone.voices[index] = voices[index].Clone();
			return clone;
		}
		
		#endregion
	}
}
