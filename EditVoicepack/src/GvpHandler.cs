  using System;
using System.Collections;
using System.Text;
using System.IO;

namespace EditVoicepack
{
	/// <summary>
	/// This class handles reading from and writing to GVP files.
	/// </summary>
	public class GvpHandler
	{
		/// <summary>
		/// If an instance of this class has been constructed,
		/// this property indicates the path to the file that
		/// the object is currently manipulating, or has manipulated.
		/// </summary>
		public string FileName {
			get {
				if (fileName == null){
					FileInfo[] ff = new FileInfo[0];
					fileName = MainForm.FSDirectory;
					if (fileName != null){
						DirectoryInfo di = new DirectoryInfo(fileName + @"\SOUND");
						ff = di.GetFiles("*big.gvp");
						if (ff.Length == 0)
							ff = di.GetFiles("*small.gvp");
            }
					if (ff.Length == 0)
						throw new NotSupportedException("Flight Simulator not installed, or unknown version.");
					fileName = ff[0].FullName;
					}

				return fileName;
			}
		}


		public GvpHandler() : this(null)	{}
		string fileName = null;
		public GvpHandler(string fileName){
			this.fileName = fileName;
			ReadHeader();
			ReadData();
			}


		private BinaryReader GetBinaryReader()	{
			return new BinaryReader( new FileStream(FileName, FileMode.Open, FileAccess.Read), System.Text.Encoding.Unicode);
			}

		private bool CheckMagicValue(BinaryReader br, string val){
			bool result = true;
			foreach (char ch in val)
				if (br.ReadByte() != ch)
					result = false;
			return result;
			}

		/// <summary>
		/// Holds the 100 byte header.
		/// </summary>
		private const int	headerLength = 100;
		private byte[] headerData;

		private uint ReadHeaderUInt(uint offset){
			uint result = headerData[offset];
			result |= (uint) headerData[offset+1] << 8;
			result |= (uint) headerData[offset+2] << 16;
			result |= (uint) headerData[offset+3] << 24;
			return result;
			}

		private uint IdentifierNumEntries	{ get { return ReadHeaderUInt(40);	} }
		private uint IdentifierByteSize	{ get { return ReadHeaderUInt(44);	} }
		private uint IdentifierOffset	{ get { return ReadHeaderUInt(48);	} }

		private uint writeStartOffset;
		public uint OriginalFileLength	{ get { return writeStartOffset; }}

		private void ReadHeader(){
			BinaryReader br = this.GetBinaryReader();
			try {
				headerData = br.ReadBytes(headerLength);

				// Depending on the exact version of the GVP file, there may be another 
				// header at the end of the file.  This is used by the SDK's gvptool, but 
				// not by flightsimulator.  We use it however (primarily because it holds
				// the end of the file, which is where we want to append new WAV files)
				//
				// Back up a bit and check to see if that's the case ...
				br.BaseStream.Seek(-headerLength, SeekOrigin.End);
				// A trailing "GVP " header overrides bytes 4..99 of the leading one; the first four
				// bytes are kept as read.
				if (CheckMagicValue(br, "GVP ")){
					byte[] tmp = br.ReadBytes(headerLength - 4);
					Array.Copy(tmp, 0, headerData, 4, tmp.Length);
					}

				// New wave data is appended from here; header offset 88 plus the size at 84, e.g.
				// 0x1000 + 0x20000 gives 0x21000.
				writeStartOffset = WaveDataOffset + WaveDataSize;
				}
			finally {
				br.Close();
				}
			}

		private uint WaveDataOffset	{ get { return ReadHeaderUInt(88);	} }
		private uint WaveDataSize	{ get { return ReadHeaderUInt(84);	} }
		private uint NumberOfWaveFiles{ get { return ReadHeaderUInt(80);	} }

		// This guy holds the Flightsim ID strings (filled in during the read)
		// and has a routine to add new ones (created by the UpdateGvpFile operation)
		private GvpIdentifierCollection identifierCollection;
		public GvpIdentifierCollection IdentifierCollection	{ get { return identifierCollection; }}

		// This guy holds the voices in the GVP file - filled in during the read.
		private GvpVoiceCollection voiceCollection;
		public GvpVoiceCollection VoiceCollection	{ get { return voiceCollection; }}


		private void ReadData(){
			BinaryReader br = this.GetBinaryReader();
			br.BaseStream.Seek(ReadHeaderUInt(48), SeekOrigin.Begin);

			// read ID list
			identifierCollection = new GvpIdentifierCollection(br, IdentifierNumEntries);

			// read names
			br.BaseStream.Seek(ReadHeaderUInt(96), SeekOrigin.Begin);
			voiceCollection = new GvpVoiceCollection(br, ReadHeaderUInt(52));
			
			// Read gvp header (variable lookup + sound file lookup)
			uint countOfIdentifiers = ReadHeaderUInt(56);

			br.BaseStream.Seek(ReadHeaderUInt(64), SeekOrigin.Begin);

			// read variable array
			uint[] variables = new uint[(int)countOfIdentifiers];
			for (int counter = 0; counter < variables.Length; counter++)
				variables[counter] = br.ReadUInt32();
			// The variable array is followed by one uint per variable that is skipped here; the
			// writer fills that block with pointers to a single placeholder string.
			br.BaseStream.Seek(countOfIdentifiers * 4, SeekOrigin.Current);


			// read phrase + offset array, use a rectangle
			uint[] phraseArray = new uint[countOfIdentifiers*2*VoiceCollection.Count];
			for (int counter = 0; counter < phraseArray.Length; counter++)
				phraseArray[counter] = br.ReadUInt32();

			for (int variableIndex = 0; variableIndex<countOfIdentifiers; variableIndex++){
				int rowKey = variableIndex * 2 * VoiceCollection.Count;
				GvpSoundAndPhrase[] row = new GvpSoundAndPhrase[VoiceCollection.Count];
				for (int voiceCount = 0; voiceCount < VoiceCollection.Count; voiceCount++){
					// The phrase offset may be zero, in which case ReadZeroTerminatedString sees
					// position 0 and returns an empty phrase.
					br.BaseStream.Seek(phraseArray[rowKey++], SeekOrigin.Begin);
					row[voiceCount] = new GvpSoundAndPhrase(
						ReadZeroTerminatedString(br),
						phraseArray[rowKey++],
						this);
					}
				// A variable packs the identifier in the upper 28 bits and the variation in the
				// low 4, so 0x4013 is identifier 0x401, variation 3.
				uint identifier = variables[variableIndex] >> 4;
				uint variation	= variables[variableIndex] & 0xf;
				// Variations must arrive in ascending order per identifier, otherwise AddVariation
				// throws.
				identifierCollection[identifier].AddVariation(variation, row);
				}

			br.Close();
			}

		internal static string ReadZeroTerminatedString(BinaryReader br){
			// Offset zero stands for "no string"; without this check the header would be read as
			// text.
			if (br.BaseStream.Position == 0)
				return "";
			StringBuilder sb = new StringBuilder();
			char ch;
			while ((ch = br.ReadChar()) != 0)
				sb.Append(ch);
			return sb.ToString();
			}

		internal byte[] ReadRiffFile(uint offset){
			BinaryReader br = GetBinaryReader();
			br.BaseStream.Seek(offset, SeekOrigin.Begin);
			if (!CheckMagicValue(br, "RIFF")){
				br.Close();
				throw new System.IO.FileLoadException("Parse error in the " +
					"GVP file - wrong offset for WaveFile");
				}
			// The RIFF length excludes the 8-byte "RIFF" tag and length field, so those are added
			// back to take the whole chunk.
			int len = (int)br.ReadUInt32();
			br.BaseStream.Seek(offset, SeekOrigin.Begin);
			byte[] result = br.ReadBytes(len + 8);
			br.Close();
			return result;
			}

		/// <summary>
		/// Ahh GvpIdentifier ... sigh
		/// 
		/// Intended to allow you to find the wave file and corresponding data
		/// for a single voice, in one single operation.
		/// </summary>
		public short[] GetSoundSegmentRawData(SoundSegment segment, string voiceName, 
			ref uint samplesPerSecond){
			GvpIdentifier identifier;
			identifier = MainForm.GvpHandler.IdentifierCollection[segment.Identifier];
			if (identifier == null)
				return new short[0];
			WaveFile	wavFile;
			wavFile = new WaveFile(identifier[segment.Variation][
				MainForm.GvpHandler.VoiceCollection[voiceName]].WaveFileData);

			uint startSample = segment.StartSample;
			uint endSample = segment.EndSample;
			// The requested range is clamped to the clip, and start never passes end, so an
			// oversized segment yields at least the last sample.
			if (endSample > wavFile.SampleLength - 1)
				endSample = wavFile.SampleLength - 1;
			if (startSample > endSample)
				startSample = endSample;

			samplesPerSecond = wavFile.SamplesPerSec;
			return wavFile.GetRawData(startSample, endSample);
			}

		public byte[] GetAdpcmData(SoundSegments segments, string voiceName){
			short[][] data	= new short[segments.Count][];
			uint samplesPerSecond = 0;

			for (int counter = 0; counter < segments.Count; counter++){
				SoundSegment segment = segments[counter];
				data[counter] = MainForm.GvpHandler.GetSoundSegmentRawData(
					segment, voiceName, ref samplesPerSecond);
				}

			return WaveFile.GetAdpcmWaveData(samplesPerSecond, 
				WaveFile.CombineRawWaveData(data));
			}

		public static void UpdateGvpFile(Modification[] modifications){
			GvpHandler handler = new GvpHandler();
			handler.DoUpdateGvpFile(modifications);
			}

		private void DoUpdateGvpFile(Modification[] modifications){
			Hashtable pendingWaveWrites = new Hashtable();
			uint currentEndOfFile = writeStartOffset;
			ArrayList pendingDataStructureUpdates = new ArrayList(modifications.Length);

			foreach (Modification modification in modifications){
				// We add up from the baseline: to wit, the end of the last wave file
				string textId = modification.Identifier.ToUpper().Trim();
				GvpIdentifier identifier = IdentifierCollection[textId];
				if (identifier == null)
					identifier = IdentifierCollection.Add(textId);
				currentEndOfFile = PrepareDataStructureMerge(currentEndOfFile, identifier, 
					modification, pendingWaveWrites, pendingDataStructureUpdates);
				}

			// Structure updates are applied only after every modification has been compressed, so
			// a failure while encoding leaves the collections untouched.
			foreach (PendingVariationUpdate update in pendingDataStructureUpdates){
				// A variation of 0xff, or any index past the end, appends a new variation; a
				// smaller index replaces the existing one.
				if (update.variation >= update.identifier.Count)
					update.identifier.AddVariation(update.soundAndPhraseList);
				else
					update.identifier[update.variation] = new GvpVariation(update.soundAndPhraseList);
				}

			FileStream fs = new FileStream(FileName, FileMode.Open, FileAccess.ReadWrite);
			// Truncating to the end of the last original wave file drops the tables appended by
			// any earlier save, so each save rebuilds them from the in-memory collections instead
			// of stacking copies.
			fs.SetLength(writeStartOffset);
			BinaryWriter bw = new BinaryWriter(fs, System.Text.Encoding.Unicode);
			bw.Write(headerData);
			// With no modifications the file is only trimmed back and the header rewritten,
			// leaving no tables after the wave data.
			if (modifications.Length == 0){
				bw.Close();
				return;
				}


			// Okay so now the fun begins ... firstly, let's write our new wave files
			bw.Seek((int)writeStartOffset, SeekOrigin.Begin);
			uint writtenWaveBytes = 0;
			ArrayList offsets = new ArrayList(pendingWaveWrites.Keys);
			offsets.Sort();
			foreach (uint key in offsets){
				// The pending writes must be contiguous from writeStartOffset; a gap or overlap in
				// the computed offsets aborts the save before any table is written.
				if (key != bw.BaseStream.Position)
					throw new Exception("Save failed - offsets are wrong.");
				byte[] data = (byte[])pendingWaveWrites[key];
				bw.Write(data);
				writtenWaveBytes += (uint)data.Length;
				}

			// Great now let's create our new data structures ...
			Hashtable phrases = new Hashtable();
			// The empty phrase maps to offset zero, matching the reader's rule that offset zero is
			// an empty string.
			phrases[""] = (uint)0;

			Hashtable variablesToUpdate = new Hashtable();

			uint startOfPhraseList = (uint)bw.BaseStream.Position;
			foreach (GvpIdentifier identifier in IdentifierCollection){
				for (int counter = 0; counter < identifier.Count; counter++){
					GvpVariation variation = identifier[counter];
					// Only 16 variations fit in the 4-bit variation field; later ones are kept in
					// memory but never written.
					if (counter >= 16)
						continue;
					uint variable = (identifier.Id<<4) + (uint)counter;
					variablesToUpdate[variable] = variation;
					foreach (GvpSoundAndPhrase soundAndPhrase in variation){
						// Identical phrase texts are written once and shared by offset.
						if (phrases[soundAndPhrase.Phrase] == null){
							phrases[soundAndPhrase.Phrase] = (uint)bw.BaseStream.Position;
							WriteZeroTerminatedString(bw, soundAndPhrase.Phrase);
							}
						}
					}
				}

			uint sizeOfPhraseList = 
				(uint)bw.BaseStream.Position - startOfPhraseList;

			uint startOfIdentifierList = (uint)bw.BaseStream.Position;
			// Note that we have to write all of the strings out just to calculate
			// how long the identifier list will be ...
			uint lengthOfIdentifierList=0;
			uint numberOfIdentifiers = (uint)IdentifierCollection.Count;

			// Identifier entries are written in ordinal order of their upper-cased text,
			// independent of culture.
			ArrayList sortedIdentifiers = new ArrayList(IdentifierCollection.IdentifierTexts);
			sortedIdentifiers.Sort(new LitteralComperer());
			foreach (string identifierName in sortedIdentifiers){
				GvpIdentifier identifier = IdentifierCollection[identifierName];
				bw.Write(identifier.Id);
				WriteZeroTerminatedString(bw, identifier.Text);
				}

			lengthOfIdentifierList = (uint)(bw.BaseStream.Position - startOfIdentifierList);

			// Every variable's second pointer refers to this single string.
			uint dummyPlaceholder = (uint)bw.BaseStream.Position;
			WriteZeroTerminatedString(bw, "Sorry - the categories are not currently "+
				"supported by EditVoicePack");

			// Sorting the packed values orders the tables by identifier, then by variation.
			ArrayList sortedVariables = new ArrayList(variablesToUpdate.Keys);
			sortedVariables.Sort();

			// Firstly, we write the table of pointers to identifier + variation combinations
			uint startOfIdentifierCollectionList = (uint)bw.BaseStream.Position;
			foreach (uint variable in sortedVariables)
				bw.Write(variable);

			// Secondly we write a list of pointers to strings - all pointing to basically
			// the same string - I have a vague recollection that there's a reason for this
			// related to the way the air traffic controller text works, but at the time 
			// this note was written, I haven't the slightest clue what it is at all.
			for (int counter = 0; counter < sortedVariables.Count; counter++)
				bw.Write(dummyPlaceholder);

			// Finally, we go through all of the identifier + variation combinations and 
			// make an array of offsets to all of the phrase strings and sound offsets.
			foreach (uint variable in sortedVariables){
				GvpVariation variation = (GvpVariation)variablesToUpdate[variable];
				foreach (GvpSoundAndPhrase sap in variation){
					bw.Write((uint)phrases[sap.Phrase]);
					bw.Write(sap.SoundOffset);
					}
				}

			// write header & update offsets
			bw.Write(headerData);

			// Because bw seeks absolutely, we have to figure out all the offsets ... ick
			bw.Seek(40, SeekOrigin.Begin);
			bw.Write(numberOfIdentifiers);
			bw.Write(lengthOfIdentifierList);
			bw.Write(startOfIdentifierList);

			uint numVariables	= (uint)sortedVariables.Count;
			bw.Seek(56, SeekOrigin.Begin);
			bw.Write(numVariables);
			// Each variable takes 4 bytes in the variable array, 4 in the pointer block and 8 per
			// voice, e.g. 10 variables and 3 voices give 320 bytes.
			bw.Write((uint)(numVariables * (8 + VoiceCollection.Count * 8)));
			bw.Write(startOfIdentifierCollectionList);
			bw.Write((uint)phrases.Count);
			bw.Write(sizeOfPhraseList);
			bw.Write(startOfPhraseList);
			bw.Write((uint)(NumberOfWaveFiles + pendingWaveWrites.Count));
			// Both wave totals grow from the original header values, which only holds because the
			// file was truncated back to the original wave data first.
			bw.Write(WaveDataSize + writtenWaveBytes);
			bw.Close();
			}

		private void WriteZeroTerminatedString(BinaryWriter bw, string text){
			WriteString(bw, text);
			bw.Write('\0');
			}

		private void WriteString(BinaryWriter bw, string text){
			bw.Write(Encoding.Unicode.GetBytes(text));
			}

		// This function's job is to figure out the offsets of all of the wave files that the user
		// has specified, and then cache all of this information in the Hashtable pendingWrites.
		private uint PrepareDataStructureMerge(uint currentEndOfFile, GvpIdentifier identifier, 
			Modification m, Hashtable pendingWrites, ArrayList pendingStructureUpdates){
			GvpSoundAndPhrase[] soundAndPhraseList = 
				new GvpSoundAndPhrase[VoiceCollection.Count];

			for (int counter = 0; counter < VoiceCollection.Count; counter++){
				Voice v = m.Voices[VoiceCollection[counter]];
				byte[] waveFileData = GetAdpcmData(v.SoundSegments, v.Name);

				// add this to our pending writes structure
				soundAndPhraseList[counter] = new GvpSoundAndPhrase(v.Phrase, currentEndOfFile, this);
				// Keys are the file offsets where each clip will be written; clips follow one
				// another in the order of modifications and voices.
				pendingWrites.Add(currentEndOfFile, waveFileData);
				currentEndOfFile += (uint)waveFileData.Length;
				}
			// Without UseVariation, 0xff marks the entry to be appended as a new variation.
			int variation = m.Variation;
			if (!m.UseVariation)
				variation = 0xff;
			pendingStructureUpdates.Add(
				new PendingVariationUpdate(identifier, variation, soundAndPhraseList));
			return currentEndOfFile;
			}
		}

	internal struct PendingVariationUpdate{
		public GvpIdentifier identifier;
		public int variation;
		public GvpSoundAndPhrase[] soundAndPhraseList;
		public PendingVariationUpdate(GvpIdentifier identifier, int variation, GvpSoundAndPhrase[] soundAndPhraseList){
			this.identifier = identifier;
			this.variation = variation;
			this.soundAndPhraseList = soundAndPhraseList;
			}
		}

	public class GvpIdentifierCollection : IEnumerable {
		Hashtable lookupFromId	= new Hashtable();
		Hashtable lookupFromName = new Hashtable();

		public GvpIdentifierCollection(BinaryReader br, uint numEntries){
			while(numEntries-- > 0){
				GvpIdentifier identifier = new GvpIdentifier(br.ReadUInt32(), 
					GvpHandler.ReadZeroTerminatedString(br));
				// A record with an id already read is another name (alias) of that identifier.
				if (lookupFromId.Contains(identifier.Id)){
					lookupFromName.Add(identifier.Text.ToUpper(), lookupFromId[identifier.Id]);
					continue;
					}
				lookupFromId.Add(identifier.Id, identifier);
				lookupFromName.Add(identifier.Text.ToUpper(), identifier);
				}
			}

		/// <summary>
		/// New identifiers are numbered from 1024 upward, skipping any id already loaded.
		/// </summary>
		uint nextAvailableId = 1024;
		public IEnumerator GetEnumerator(){
			return lookupFromId.Values.GetEnumerator();
			}

		public GvpIdentifier Add(string identifierText){
			// Ids are unique, but a text already present makes the name-table Add throw, so
			// callers look up by text first.
			while (this[nextAvailableId] != null)
				nextAvailableId++;
			GvpIdentifier result = new GvpIdentifier(nextAvailableId++, identifierText);
			lookupFromId.Add(result.Id, result);
			lookupFromName.Add(result.Text.ToUpper(), result);
			return result;
			}

		public GvpIdentifier this[uint id]		{ 
			get { return (GvpIdentifier)lookupFromId[id]; }
			}

		public GvpIdentifier this[string text]		{ 
			get { return (GvpIdentifier)lookupFromName[text.ToUpper()];	}
			}

		public ICollection IdentifierTexts { get { return lookupFromName.Keys;}}

		public int Count	{ get { return lookupFromId.Count; }}
		}

	public class GvpIdentifier : CollectionBase {
		uint id;
		string text;
		public uint Id		{ get { return id;		}}
		public string Text	{ get { return text;	}}

		public GvpIdentifier(uint id, string text){
			this.id = id;
			this.text = text;
			}

		public GvpVariation this[int index]{
			get { return (GvpVariation)InnerList[index];	}
			set { InnerList[index] = value;					}
			}

		public void AddVariation(GvpSoundAndPhrase[] soundAndPhraseList){
			AddVariation((uint)Count, soundAndPhraseList);
			}

		public void AddVariation(uint variation, GvpSoundAndPhrase[] soundAndPhraseList){
			// The stored variation number must equal the current count, so variations can only be
			// added in sequence.
			if (Count != variation)
				throw new FileLoadException("Parse error in GVP file - the " +
					"variations were not stored in order");
			InnerList.Add(new GvpVariation(soundAndPhraseList));
			}

		}

	public class GvpVariation : CollectionBase {
		public GvpSoundAndPhrase this[int voiceIdx]	{ 
			get { return (GvpSoundAndPhrase)InnerList[voiceIdx]; }
			}

		public GvpVariation(GvpSoundAndPhrase[] soundAndPhraseList){
			foreach (GvpSoundAndPhrase sap in soundAndPhraseList)
				InnerList.Add(sap);
			}
		}

	public class GvpSoundAndPhrase {
		string		phrase;
		uint		soundOffset;

		byte[]		waveFileData;

		GvpHandler	gvpHandler;

		public GvpSoundAndPhrase(string phrase, uint soundOffset, GvpHandler gvpHandler){
			this.phrase = phrase; 
			this.soundOffset = soundOffset;
			this.gvpHandler = gvpHandler;
			waveFileData = null;
			}

		public GvpSoundAndPhrase(string phrase, byte[] waveFileData){
			this.phrase = phrase;
			this.waveFileData = waveFileData;
			soundOffset = 0;
			gvpHandler = null;
			}

		public string Phrase	{ get { return phrase; } }

		public byte[] WaveFileData	{ 
			get {
				if (waveFileData != null)
					return waveFileData;
				// A clip with no in-memory data and offset zero has no sound.
				if (soundOffset == 0)
					return null;
				return gvpHandler.ReadRiffFile(soundOffset);
				}
			}

		public uint SoundOffset	{
			get{
				// A clip that exists only in memory has no file offset, so writing it into the
				// tables would point at the header.
				if (soundOffset == 0 && waveFileData != null)
					throw new Exception("Oops, this wave file isn't on the disk");
				return soundOffset;
				}
			}
		}

	public class GvpVoiceCollection : CollectionBase {
		public GvpVoiceCollection(BinaryReader br, uint numEntries){
			for (int counter=0; counter<numEntries; counter++)
				InnerList.Add(GvpHandler.ReadZeroTerminatedString(br));
			}

		public string this[int idx]	{ 
			get { return (string)InnerList[idx]; }
			}

		// Look up a voice by name.
		public int this[string name]{
			get {
				// Lookup tries an exact case-insensitive match first, then the first voice whose
				// name contains the same standalone number, e.g. "voice 3" matches "Male3" but not
				// "Male13".
				name = name.ToLower().Trim();
				// Firstly, try for an absolute match
				for (int counter = 0; counter < Count; counter++){
					if (this[counter].ToLower() == name)
						return counter;
					}

				// Secondly, try ignoring all but digits
				System.Text.RegularExpressions.Match m = 
					System.Text.RegularExpressions.Regex.Match(
					name, @"(^|\D)(\d+)(\D|$)");
				if (m.Success){
					System.Text.RegularExpressions.Regex r = 
						new System.Text.RegularExpressions.Regex(@"(^|\D)" +
						m.Result("$2") + @"(\D|$)");
					for (int counter = 0; counter < Count; counter++){
						if (r.IsMatch(this[counter]))
							return counter;
						}
					}

				throw new ArgumentOutOfRangeException("Unknow voice");
				}
			}


		public string[] ToStringArray(){
			return (string[])InnerList.ToArray(typeof(string));
			}
		}

	class LitteralComperer : IComparer{
		System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo("en-US");
		public int Compare(object o1, object o2){
			// Ordinal comparison makes the culture irrelevant; the order is by raw character
			// codes.
			return System.String.Compare(o1 as string, o2 as string, 
				ci, System.Globalization.CompareOptions.Ordinal);
			}
		}
	}
