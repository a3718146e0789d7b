using System;


namespace EditVoicepack
{
	#region FlatSoundItem
	/// <summary>
	/// FlatSoundItem is used to transfer the information of the Identifier class to the MainForm Data GridView
	/// </summary>
	public class FlatSoundItem
	{
		private Identifier identifier;
		private int variationIndex;

		/// <summary>
		/// Constructor
		/// </summary>
		public FlatSoundItem(Identifier identifier, int variationIndex)
		{
			this.identifier = identifier;
			this.variationIndex = variationIndex;
		}

		/// <summary>
		/// The Type, e.g. ARRIVING
		/// </summary>
		public string Type
		{
			get
			{
				// Takes the first space-separated word, so a Text of "ARRIVING from" gives
				// "ARRIVING".
				return identifier.Text.Split(' ')[0];
			}
		}

		/// <summary>
		/// The Text, e.g. 'from' or '(AIRLINE NAME)'
		/// </summary>
		public string Text
		{
			get
			{
				// The displayed text always comes from voice 0 of this variation.
				return identifier[variationIndex][0].Phrase;
			}
		}

		/// <summary>
		/// Function to get the wave data of the given voice.
		/// </summary>
		public byte[] GetWaveData(int voice)
		{
			return identifier[variationIndex][voice].WaveFileData;
		}

		/// <summary>
		/// Complete identifier text
		/// </summary>
		public string IdentifierText
		{
			get
			{
				return identifier.Text;
			}
		}

		/// <summary>
		/// Variation index
		/// </summary>
		public int VariationIndex
		{
			get
			{
				return variationIndex;
			}
		}
	}
	#endregion
}
