using System;
using System.IO;
using System.Collections;
using System.Text;
using System.Globalization;
using System.Text.RegularExpressions;

namespace EditVoicepack
{
    /// <summary>
    /// Tools for working with the gvp voice collections (VoicePacks).
    /// </summary>
    public class GvpHandler
    {
        const int headerLength = 100;
        private string fsDirectory;

        /// <summary>
        /// The end of the wave data in the file as it was loaded when the GvpHandler was created.
        /// If the file changes while this object is around - this value will not change.
        /// </summary>
        public uint OriginalFileLength
        {
            get
            {
                return writeStartOffset;
            }
        }


        private string fileName = null;
        /// <summary>
        /// The name of the gvp file that this gvp handler is handling
        /// </summary>
        public string FileName
        {
            get
            {
                return fileName;
            }
        }

        /// <summary>
        /// The location of the FS9/10 install directory. Used for loading the traffic overlay.
        /// </summary>
        public string FsDirectory
        {
            get
            {
                return fsDirectory;
            }
        }

        /// <summary>
        /// Write starts at the end of the wave data. Everything after it is
        /// rewritten when the file is updated.
        /// </summary>
        private uint writeStartOffset;
        /// <summary>
        /// The header of the file is 100 bytes long and contains information about
        /// the contents of the rest of the file.
        /// </summary>
        private byte[] headerData;
        private GvpIdentifierCollection identifierCollection;
        private GvpVoiceCollection voiceCollection;
        private Hashtable existingEntriesFromIdentifier = new Hashtable();

        public GvpHandler(string gvpFileName, string fsDirectory)
        {
            fileName = gvpFileName;
            this.fsDirectory = fsDirectory;
            // MainForm constructs a handler on the increased speed file only to leave a file that
            // marks increased speed as enabled. A missing file is created empty, and an empty file
            // is not read.
            if (!File.Exists(gvpFileName)) File.Create(gvpFileName).Close();
            if (new FileInfo(gvpFileName).Length == 0) return;
            // ReadData takes all its offsets and counts from headerData, so the header must be
            // read first.
            ReadHeader();
            ReadData();
            string noSpaceKey;
            foreach (GvpIdentifier identifier in IdentifierCollection)
            {
                // Keys drop spaces and hyphens, so "K JFK" and "KJFK" collide. The first
                // identifier enumerated keeps the key, and enumeration follows hashtable order,
                // not id order.
                noSpaceKey = identifier.Text.Replace(" ", "").Replace("-", "");
                if (!existingEntriesFromIdentifier.Contains(noSpaceKey)) existingEntriesFromIdentifier.Add(noSpaceKey, identifier);
            }
        }

        public GvpIdentifier LookupIdentifierNoSpace(string identifierText)
        {
            // Uses the same normalisation as the constructor and returns null when nothing
            // matches.
            string noSpaceKey = identifierText.Replace(" ", "").Replace("-", "");
            return (GvpIdentifier) existingEntriesFromIdentifier[noSpaceKey];
        }

        private BinaryReader GetBinaryReader()
        {
            // Encoding.Unicode makes ReadChar consume two bytes per character, which matches the
            // UTF-16 zero-terminated strings that WriteZeroTerminatedString writes.
            return new BinaryReader(new FileStream(FileName, FileMode.Open, FileAccess.Read), Encoding.Unicode);
        }

        private bool CheckMagicValue(System.IO.BinaryReader br, string val)
        {
            bool retVal = true;
            foreach (char c in val)
            {
                // Every byte of the magic value is read even after a mismatch, so the stream
                // always advances by val.Length bytes. ReadHeader relies on this to read the 96
                // bytes that follow.
                if (br.ReadByte() != c) retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Access the header data byte array as a uint field located at offset
        /// </summary>
        private uint ReadHeaderUInt(uint offset)
        {
            // Fields are little-endian: bytes 10 00 00 00 at offset read as 16. offset + 3 must
            // stay below 100.
            uint retVal = (uint)headerData[offset];
            retVal |= ((uint)headerData[offset + 1]) << 8;
            retVal |= ((uint)headerData[offset + 2]) << 16;
            retVal |= ((uint)headerData[offset + 3]) << 24;
            return retVal;
        }

        private uint IdentifierNumEntries
        {
            get
            {
                return ReadHeaderUInt(40);
            }
        }

        private uint IdentifierByteSize
        {
            get
            {
                return ReadHeaderUInt(44);
            }
        }

        private uint IdentifierOffset
        {
            get
            {
                return ReadHeaderUInt(48);
            }
        }

        /// <summary>
        /// Read and store the 100byte header. If the file ends with a "GVP " block,
        /// the last 96 bytes of the header are taken from there
        /// </summary>
        private void ReadHeader()
        {
            BinaryReader br = GetBinaryReader();
            try
            {
                headerData = br.ReadBytes(headerLength);
                // A trailing 100-byte block starting with "GVP " overrides header bytes 4 to 99. The
                // first four bytes always come from the start of the file.
                br.BaseStream.Seek(-1 * headerLength, SeekOrigin.End);
                if (CheckMagicValue(br, "GVP "))
                {
                    byte[] moreHeaderData = br.ReadBytes(96);
                    Array.Copy(moreHeaderData, 0, headerData, 4, moreHeaderData.Length);
                }
                // Everything past the wave data is regenerated on save. For example, wave data at
                // offset 1000 with size 5000 gives 6000.
                writeStartOffset = WaveDataOffset + WaveDataSize;
            }
            finally
            {
                br.Close();
            }
        }

        /// <summary>
        /// Offset in the file where the wave data starts.
        /// </summary>
        private uint WaveDataOffset
        {
            get
            {
                return ReadHeaderUInt(88);
            }
        }

        /// <summary>
        /// the number of bytes that the riff files occupy in the file
        /// </summary>
        private uint WaveDataSize
        {
            get
            {
                return ReadHeaderUInt(84);
            }
        }

        /// <summary>
        /// The number of riff files in the file
        /// </summary>
        private uint NumberOfWaveFiles
        {
            get
            {
                return ReadHeaderUInt(80);
            }
        }

        /// <summary>
        /// The collection of identifiers ('LEFR', 'DEP', 'KIAD' etc) 
        /// </summary>
        public GvpIdentifierCollection IdentifierCollection 
        {
            get
            {
                return identifierCollection;
            }
        }
        /// <summary>
        /// The voices that the VoicePack contains
        /// </summary>
        public GvpVoiceCollection VoiceCollection 
        {
            get 
            {
                return voiceCollection;
            }
        }
        /// <summary>
        /// Read and interpret all the data in the file - except the riff files
        /// </summary>
        private void ReadData()
        {
            BinaryReader br = GetBinaryReader();

            // Read the identifiers ('LEFR', 'DEP', 'KIAD' etc)
            br.BaseStream.Seek(ReadHeaderUInt(48), SeekOrigin.Begin);
            identifierCollection = new GvpIdentifierCollection(br, IdentifierNumEntries);
            
            // Read the voice names
            br.BaseStream.Seek(ReadHeaderUInt(96), SeekOrigin.Begin);
            voiceCollection =  new GvpVoiceCollection(br, ReadHeaderUInt(52));

            /* The number of (different) identifiers (including the number 0 airport)    */
            uint numEntries = ReadHeaderUInt(56);

            /* The "use" index that maps from identifier number to a list of 16 sound
             * offsets and 16 filename offsets.
             */
            br.BaseStream.Seek(ReadHeaderUInt(64), SeekOrigin.Begin);
            uint[] names = new uint[numEntries];
            int i;
            for (i = 0; i < names.Length; i++)
            {
                names[i] = br.ReadUInt32();
            }
            // Skips the per-entry category offset table, which holds one uint per entry. The
            // writer fills it with copies of a single category string offset.
            br.BaseStream.Seek(numEntries*4, SeekOrigin.Current);

            /* This is the offset to this byte array that is a map from combined sound index and voice index
             * to the offset of the specific voice file.  
             * 
             */
            uint[] offsetToSoundsArray = new uint[numEntries * 2 * VoiceCollection.Count];
            // The table holds a (phrase offset, sound offset) pair for every entry and voice,
            // entry by entry. With 3 voices, entry 2 voice 1 has its phrase offset at index 14 and
            // its sound offset at 15.
            for (int s = 0; s < offsetToSoundsArray.Length; s++)
            {
                offsetToSoundsArray[s] = br.ReadUInt32();               
            }



            for (int soundIdentifier=0; soundIdentifier < numEntries; soundIdentifier++) {
                int soundOffset   = 2*soundIdentifier*VoiceCollection.Count;

                GvpSoundAndPhrase[] soundAndPhraseList = new GvpSoundAndPhrase[VoiceCollection.Count];

                for (int voiceId = 0; voiceId < VoiceCollection.Count; voiceId++) {
                    br.BaseStream.Seek(offsetToSoundsArray[soundOffset++], SeekOrigin.Begin);

                    string phrase = ReadZeroTerminatedString(br);
                    soundAndPhraseList[voiceId] = new GvpSoundAndPhrase(phrase, offsetToSoundsArray[soundOffset++],this);
                }
                // Each name entry packs the identifier id and the variation. For example, id 1024
                // with variation 2 is stored as 16386. Variations must arrive in ascending order
                // per identifier or AddVariation throws.
                uint identifier = names[soundIdentifier] >> 4;
                uint variation  = names[soundIdentifier] & 0xF;
                identifierCollection[identifier].AddVariation(variation, soundAndPhraseList);
            }

            br.Close();
        }

        /// <summary>
        /// Read characters until a \0 
        /// </summary>
        internal static string ReadZeroTerminatedString(BinaryReader br)
        {
            // A stored offset of 0 means no phrase. The caller has just seeked to it, so position
            // 0 yields an empty string.
            if (br.BaseStream.Position == 0) return "";

            StringBuilder builder = new StringBuilder();
            char c;
            while ((c = br.ReadChar()) != 0) {
                builder.Append(c);
            }
            return builder.ToString();
        }
        /// <summary>
        /// Read a RIFF file - return the file header
        /// and all the actual wave data
        /// </summary>
        internal byte[] ReadRiffFile(uint offset)
        {
            BinaryReader br = GetBinaryReader();
            br.BaseStream.Seek(offset, SeekOrigin.Begin);
            if (!CheckMagicValue(br, "RIFF")) {
                br.Close();
                throw new FileLoadException("Parse error in the GVP file - wrong offset for WaveFile");
            }
            // The RIFF size field excludes the 8-byte tag and size, so a stored 36 means 44 bytes
            // are read from offset.
            int fileLength = (int) br.ReadUInt32();
            br.BaseStream.Seek(offset, SeekOrigin.Begin);
            byte[] fileData = br.ReadBytes(fileLength + 8);
            br.Close();
            return fileData;
        }
        /// <summary>
        /// Get the raw data for a given segment - the unit is "sample" - that is,
        /// mono, 16bit blocks
        /// </summary>
        public short[] GetSoundSegmentRawData(SoundSegment segment, string voiceName, ref uint samplesPerSecond)
        {
            GvpIdentifier identifier = IdentifierCollection[segment.Identifier];
            // An unknown identifier yields no samples and leaves samplesPerSecond unchanged.
            if (identifier == null) return new short[] {};

            WaveFile file;
            try {
                file = new WaveFile(identifier[segment.Variation][VoiceCollection[voiceName]].WaveFileData);
            } catch (Exception e) {
                throw new Exception(e.Message, e);
            }
            uint startSample = segment.StartSample;
            uint endSample   = segment.EndSample;
            // Clamps the range to the recording: end to the last sample, and start to no later
            // than end.
            if (endSample > file.SampleLength - 1) endSample = file.SampleLength - 1;
            if (startSample > endSample) startSample = endSample;
            samplesPerSecond = file.SamplesPerSec;
            return file.GetRawData(startSample, endSample);
        }

        /// <summary>
        /// Concatenate all the sound segments together and get adpcmdata, with the markers
        /// </summary>

        public byte[] GetAdpcmData(SoundSegments segments, string voiceName, WaveMarkerCollection markers)
        {
            short[][] data = new short[segments.Count][];
            uint samplesPerSecond = 0;
            for (int i=0; i<segments.Count; i++) {
                SoundSegment segment = segments[i];
                // The sample rate comes from the last segment that had data and applies to the
                // whole combined buffer. If no segment had data, it stays 0.
                data[i] = GetSoundSegmentRawData(segment, voiceName, ref samplesPerSecond);
            }
            return WaveFile.GetAdpcmWaveData(samplesPerSecond, WaveFile.CombineRawWaveData(data), markers);
        }


        /// <summary>
        /// Make a number of mofications to the file
        /// </summary>
        public static void UpdateGvpFile(string gvpFileName, string fsDirectory, Modification[] modifications)
        {
            GvpHandler handler = new GvpHandler(gvpFileName, fsDirectory);
            handler.DoUpdateGvpFile(modifications, handler, false, null, null);
        }

        /// <summary>
        /// Make a number of modifications to the file targetFile, building the new sounds from the
        /// sounds of source. With useIncreasedSpeed the new sounds are written as in an increased
        /// speed file (see CreateIncreasedSpeedGvpFile).
        /// </summary>
        public static void UpdateGvpFile(bool useIncreasedSpeed, GvpHandler source, string targetFile, string fsDir, Modification[] modifications)
        {
            UpdateGvpFile(useIncreasedSpeed, source, targetFile, fsDir, modifications, null, null);
        }

        /// <summary>
        /// As above, reporting progress and asking cancel before each modification. A cancelled
        /// update leaves targetFile as it was.
        /// </summary>
        public static void UpdateGvpFile(bool useIncreasedSpeed, GvpHandler source, string targetFile, string fsDir, Modification[] modifications, GvpProgressDelegate progress, GvpCancelRequestedDelegate cancel)
        {
            // An empty increased speed file is only the mark MainForm leaves; it is filled from
            // source first.
            if (useIncreasedSpeed && new FileInfo(targetFile).Length == 0) {
                CreateIncreasedSpeedGvpFile(source.FileName, targetFile, fsDir, progress, cancel);
                if (cancel != null && cancel()) return;
            }
            new GvpHandler(targetFile, fsDir).DoUpdateGvpFile(modifications, source, useIncreasedSpeed, progress, cancel);
        }

        /// <summary>
        /// Write the increased speed copy of the voicepack srcGvp to dstGvp: the same voicepack
        /// with every sound stored "full sized", as plain 16 bit PCM decoded from its ADPCM data,
        /// so the simulator does not have to decode it. The entries are those of srcGvp as
        /// loaded, without earlier modifications. A cancel deletes dstGvp.
        /// </summary>
        public static void CreateIncreasedSpeedGvpFile(string srcGvp, string dstGvp, string fsDir, GvpProgressDelegate progress, GvpCancelRequestedDelegate cancel)
        {
            new GvpHandler(srcGvp, fsDir).WriteIncreasedSpeedGvpFile(dstGvp, progress, cancel);
        }

        private void WriteIncreasedSpeedGvpFile(string dstGvp, GvpProgressDelegate progress, GvpCancelRequestedDelegate cancel)
        {
            // Everything before the wave data (header, voice names, phrases, identifiers and the
            // tables) is copied; only the sound offsets in the table of phrase and sound offsets
            // change. That table follows the entry names and category offsets (see ReadData).
            uint numEntries = ReadHeaderUInt(56);
            uint soundTableOffset = ReadHeaderUInt(64) + numEntries * 8;
            BinaryReader br = GetBinaryReader();
            byte[] dataBeforeWaves = br.ReadBytes((int) WaveDataOffset);
            br.BaseStream.Seek(soundTableOffset, SeekOrigin.Begin);
            uint[] soundTable = new uint[numEntries * 2 * VoiceCollection.Count];
            for (int i = 0; i < soundTable.Length; i++) {
                soundTable[i] = br.ReadUInt32();
            }
            br.Close();

            // Each sound in use is converted once, in the order of the original offsets. Offset 0
            // means no sound and stays 0.
            Hashtable newSoundOffsets = new Hashtable();
            newSoundOffsets[(uint) 0] = (uint) 0;
            ArrayList soundOffsets = new ArrayList();
            for (int i = 1; i < soundTable.Length; i += 2) {
                if (soundTable[i] == 0 || newSoundOffsets.Contains(soundTable[i])) continue;
                newSoundOffsets[soundTable[i]] = (uint) 0;
                soundOffsets.Add(soundTable[i]);
            }
            soundOffsets.Sort();

            BinaryWriter bw = new BinaryWriter(new FileStream(dstGvp, FileMode.Create, FileAccess.Write));
            bw.Write(dataBeforeWaves);
            for (int i = 0; i < soundOffsets.Count; i++) {
                if (cancel != null && cancel()) {
                    bw.Close();
                    File.Delete(dstGvp);
                    return;
                }
                if (progress != null) progress("Creating accelerated voicepack...", i * 100 / soundOffsets.Count);
                newSoundOffsets[soundOffsets[i]] = (uint) bw.BaseStream.Position;
                bw.Write(GetIncreasedSpeedWaveData(ReadRiffFile((uint) soundOffsets[i])));
            }
            uint waveDataSize = (uint) bw.BaseStream.Position - WaveDataOffset;

            bw.Seek((int) soundTableOffset, SeekOrigin.Begin);
            for (int i = 0; i < soundTable.Length; i += 2) {
                bw.Write(soundTable[i]);
                bw.Write((uint) newSoundOffsets[soundTable[i + 1]]);
            }
            // The header as loaded, with the new number and size of the wave files. The wave data
            // starts where it did.
            bw.Seek(0, SeekOrigin.Begin);
            bw.Write(headerData);
            bw.Seek(80, SeekOrigin.Begin);
            bw.Write((uint) soundOffsets.Count);
            bw.Write(waveDataSize);
            bw.Close();
            if (progress != null) progress("Creating accelerated voicepack...", 100);
        }

        /// <summary>
        /// The sound as it is stored in an increased speed file: plain 16 bit PCM with the markers
        /// of the ADPCM sound.
        /// </summary>
        private static byte[] GetIncreasedSpeedWaveData(byte[] adpcmWaveData)
        {
            WaveFile waveFile = new WaveFile(adpcmWaveData);
            return WaveFile.GetPCMWaveData(waveFile.SamplesPerSec, waveFile.GetRawData(), waveFile.WaveMarkers);
        }
       

        /// <summary>
        /// Make a number of mofications to the file. New sounds are built from the sounds of
        /// soundSource, and written as in an increased speed file when useIncreasedSpeed is set.
        /// </summary>
        private void DoUpdateGvpFile(Modification[] modifications, GvpHandler soundSource, bool useIncreasedSpeed, GvpProgressDelegate progress, GvpCancelRequestedDelegate cancel)
        {
            // this hashtable will keep a list of the binary updates that must be written at the end of the file.
            // The keys are byte offsets and the values is the byte arrays to write at those byte offsets
            Hashtable pendingWrites = new Hashtable();
            uint currentEndOfFile = writeStartOffset;

            // As we write we will be missing some fields in the header. we need to store up these structure updates and
            // write them once we have done everything else. these structure updates are basically data structure nodes (referment to
            // the names of stuff, or the combinations of sounds and names they are playing with.
            ArrayList pendingStructureUpdates = new ArrayList(modifications.Length);


            /*
             * First, update the 'back' of the file - that is, create a number of new riff files and
             * come up with identifier/sound/phrase structures.
             * 
             * This works like this:
             * - For each identifier that needs to be updated
             * - For each modification variation that must be made to that identifier
             * - For each voice that is to be used in this variation
             * - Look through the lists of segments inside that voice. 
             *   If there is only one segment and it is a pointer to the beginning 
             *   of a another segment - point this sound to that file
             * - Otherwise, create a brand new wave file with the adpcm wave data inside
             *   (PCM data in an increased speed file)
             */
            for (int i = 0; i < modifications.Length; i++) {
                Modification mod = modifications[i];
                // Nothing has been written yet, so a cancel leaves the file as it was.
                if (cancel != null && cancel()) return;
                if (progress != null) progress("Updating voicepack...", i * 100 / modifications.Length);
                try {
                    string identifierText = mod.Identifier.ToUpper().Trim();
                    GvpIdentifier identifier = IdentifierCollection[identifierText];
                    if (identifier == null) identifier = IdentifierCollection.Add(identifierText);
                    // Variations are not changed yet. Later modifications that reuse recordings
                    // must still find the identifiers as loaded, whose sounds are already in the
                    // file.
                    currentEndOfFile = PrepareDataStructureMerge(currentEndOfFile, identifier, mod, pendingWrites, pendingStructureUpdates, soundSource, useIncreasedSpeed);

                    if (mod.IdentifierType == "AIRPORT") {
                        // Airports also get aliases for their name and for the phrase of voice
                        // "0". Names already in use keep their current target.
                        identifierCollection.AddAlias("AGENT_NAME " + mod.IdentifierName, mod.Identifier);
                        identifierCollection.AddAlias("AGENT_NAME " + mod.Voices["0"].Phrase.ToUpper().Trim(), mod.Identifier);
                    }

                } catch {
                    // Any failure for this modification, such as an unknown voice or source
                    // identifier, is reported as SourceDataNotAvailableException for that
                    // modification. The original exception is not kept.
                    throw new SourceDataNotAvailableException(mod);
                }
            }
            /* this is kind of funny. we wait until we are done with our calculations before we
             * actually update the variations in the identifioers.  This makes sure that all links
             * work.
             */
            foreach (PendingVariationUpdate update in pendingStructureUpdates) {
                // An index at or past the current count appends a new variation at the end. A
                // smaller index replaces that variation for all voices.
                if (update.variation >= update.identifier.Count) {
                    update.identifier.AddVariation(update.soundAndPhraseList);
                } else {
                    update.identifier[update.variation] = new GvpVariation(update.soundAndPhraseList);
                }
            }

            /*
             * Now write the file
             */
            FileStream fs = new FileStream(FileName, FileMode.Open, FileAccess.ReadWrite);
            // Cuts off the phrase strings, identifier list, tables and any trailing header block.
            // The code below writes them again when there are modifications.
            fs.SetLength(writeStartOffset);
            BinaryWriter bw = new BinaryWriter(fs, Encoding.Unicode);
            bw.Write(headerData); // so we don't loose the fields not stored in the header structures

            if (modifications.Length == 0) { // nothing special is being done - let's get out of here
                bw.Close();
                return;
            }



            // write the wave file data
            bw.Seek((int) writeStartOffset, SeekOrigin.Begin);
            uint writtenWaveBytes = 0;
            ArrayList keylist = new ArrayList(pendingWrites.Keys);
            keylist.Sort();
            foreach (uint offset in keylist) {
                // New wave files were placed back to back starting at writeStartOffset, so after
                // sorting each key must equal the current position. A gap or overlap stops the
                // save with an exception.
                if (offset != bw.BaseStream.Position) throw new Exception("Save failed - offsets are wrong.");
                byte[] data = (byte[]) pendingWrites[offset];
                bw.Write(data);
                writtenWaveBytes += (uint)data.Length;
            }

            Hashtable phraseOffsets = new Hashtable();
            // Offset 0 is reserved for the empty phrase and nothing is written for it. The loader
            // turns offset 0 back into an empty string.
            phraseOffsets[""] = (uint)0;

            // and write all the zero terminated strings, but more importantly - record the location of the strings
            Hashtable variations = new Hashtable();
            uint phraseListOffset = (uint)bw.BaseStream.Position;
            foreach (GvpIdentifier identifier in IdentifierCollection) {
                for (int i = 0; i < identifier.Count; i++) {
                    GvpVariation variation = identifier[i];
                    if (i >= 16) continue;
                    // This is the same packing as on load, so a variation index above 15 cannot be
                    // stored and is skipped above. Sorting these keys later groups each
                    // identifier's variations in ascending order, which the loader requires.
                    uint combinedKey = identifier.Id<<4 | (uint) i;
                    variations[combinedKey] = variation;

                    foreach (GvpSoundAndPhrase soundAndPhrase in variation) {
                        if (phraseOffsets[soundAndPhrase.Phrase] != null) continue;
                        phraseOffsets[soundAndPhrase.Phrase] = (uint) bw.BaseStream.Position;
                        WriteZeroTerminatedString(bw, soundAndPhrase.Phrase);
                    }
                }
            }
            // Byte size of the phrase string block. Each distinct phrase is written once and
            // shared by every entry that uses it.
            uint extraSpace = (uint)bw.BaseStream.Position - phraseListOffset;
            uint identifierOffset = (uint)bw.BaseStream.Position;
            uint identifierByteSize = 0;
            // Counts every name, aliases included. Each alias is written as its own record
            // carrying its target's id.
            uint identifierCount = (uint)IdentifierCollection.IdentifierTexts.Count;

            // and finaly write all the identifier texts sorted by name, each preceded by its id
            ArrayList identifierTexts = new ArrayList(IdentifierCollection.IdentifierTexts);
            // Records are sorted by their lower-cased text compared ordinally.
            identifierTexts.Sort(new LitteralComparer());
            foreach (string identifierText in identifierTexts) {
                GvpIdentifier identifier = IdentifierCollection[identifierText];
                bw.Write(identifier.Id);
                WriteZeroTerminatedString(bw, identifierText);
            }
            identifierByteSize = (uint) (bw.BaseStream.Position - identifierOffset);

            uint categoryOffset = (uint)bw.BaseStream.Position;
            // Every entry's category offset points at this one string.
            WriteZeroTerminatedString(bw, "Sorry - the categories are not currently supported by EditVoicePack");
             

            ArrayList variationXrefList = new ArrayList(variations.Keys);
            variationXrefList.Sort();
            uint variationXrefOffset = (uint)bw.BaseStream.Position;
            foreach (uint index in variationXrefList) {
                bw.Write(index);
            }

            for (int i = 0; i < variationXrefList.Count; i++) {
                bw.Write(categoryOffset);
            }

            /* And finalize the variations */
            foreach (uint index in variationXrefList) {
                GvpVariation variation = (GvpVariation)variations[index];
                foreach (GvpSoundAndPhrase soundAndPhrase in variation) {
                    bw.Write((uint)phraseOffsets[soundAndPhrase.Phrase]);
                    bw.Write(soundAndPhrase.SoundOffset);
                }
            }
            bw.Write(headerData);

            // update the foreach identifier -> foreach variation - table
            bw.Seek(40, SeekOrigin.Begin);
            // Header fields 40, 44 and 48 hold the identifier count, byte size and offset, as
            // ReadData reads them.
            bw.Write(identifierCount);
            bw.Write(identifierByteSize);
            bw.Write(identifierOffset);

            // update the xref-table
            uint variationCount = (uint) variationXrefList.Count;
            // Header fields from 56 on are consecutive uints: entry count, table byte size, table
            // offset, string count, string block size, string block offset, wave file count and
            // wave data size. The wave data offset at 88 keeps its value.
            bw.Seek(56, SeekOrigin.Begin);
            bw.Write(variationCount); // number of variations
            // Each entry takes 4 bytes in the name table, 4 in the category table and 8 per voice.
            // For example, 10 entries with 3 voices give 10 * (8 + 24) = 320.
            bw.Write((uint)(variationCount*(8 + VoiceCollection.Count * 8))); // the byte size, or length that they all occupy
            bw.Write(variationXrefOffset); // offset
            bw.Write((uint)phraseOffsets.Count);  // the number of zero terminated strings
            bw.Write(extraSpace); // the size of this extra space
            bw.Write(phraseListOffset);  // the offset
            // Each pending write is one new wave file.
            bw.Write((uint)(NumberOfWaveFiles+pendingWrites.Count)); // the new number of wave files
            bw.Write(WaveDataSize + writtenWaveBytes); // the new length of the wave data
            bw.Close();
            if (progress != null) progress("Updating voicepack...", 100);
        }

        private void WriteZeroTerminatedString(BinaryWriter bw, string text)
        {
            WriteString(bw, text);
            bw.Write('\0');
        }

        private void WriteString(BinaryWriter bw, string text)
        {
            bw.Write(Encoding.Unicode.GetBytes(text));
        }

        private uint PrepareDataStructureMerge(uint currentEndOfFile, GvpIdentifier identifier, Modification m, Hashtable pendingWrites, ArrayList pendingStructureUpdates, GvpHandler soundSource, bool useIncreasedSpeed)
        {
            GvpSoundAndPhrase[] soundAndPhraseList = new GvpSoundAndPhrase[VoiceCollection.Count];
            // Prepare the phrases and sound-file (or soundfile pointers) for all voices
            for (int voiceId = 0; voiceId < VoiceCollection.Count; voiceId++) {
                Voice source = m.Voices[VoiceCollection[voiceId]];
                // A value of 0 means no reusable recording. Offset 0 lies in the header, so no
                // wave file can start there.
                uint soundOffset = 0;
                // if the first (only) entry is the beginning of another wave-file, 
                // then just copy over a pointer to that file rather than merge the data.
                // A voice with markers gets a new file, which carries them.
                if (source.SoundSegments.Count == 1 && source.WaveMarkers.Count == 0) {
                    SoundSegment wav = source.SoundSegments[0];
                    // ok, this may be the beginning of a file
                    if (wav.StartSample == 0) {
                        // An unknown source identifier leaves id null, so the next line throws and
                        // the caller reports the modification.
                        GvpIdentifier id = soundSource.IdentifierCollection[wav.Identifier];
                        WaveFile f;
                        try {
                            f = new WaveFile(id[wav.Variation][soundSource.VoiceCollection[source.Name]].WaveFileData);
                        } catch (Exception e) {
                            throw e;
                        }
                        // The pointer is to this file's own copy of the recording; in an increased
                        // speed file it is the PCM copy of the sound measured in soundSource.
                        if (f.SampleLength-1 <= wav.EndSample) {
                            soundOffset = IdentifierCollection[wav.Identifier][wav.Variation][VoiceCollection[source.Name]].SoundOffset;
                        }
                    }
                }

                // if we couldn't 'just use' an existing wav file, then create a new one
                soundAndPhraseList[voiceId] = new GvpSoundAndPhrase(source.Phrase, soundOffset!=0 ? soundOffset : currentEndOfFile, this);
                if (soundOffset == 0) {
                    // New data goes at the running end of file, and the offset advances by its
                    // length so the next file follows directly.
                    byte[] data = soundSource.GetAdpcmData(source.SoundSegments, source.Name, source.WaveMarkers);
                    if (useIncreasedSpeed) data = GetIncreasedSpeedWaveData(data);
                    pendingWrites.Add(currentEndOfFile, data);
                    currentEndOfFile += (uint)data.Length;
                }
            }
            // remember to update the structure later when everything else is hunky dory
            int variation = m.Variation;
            // 0xff is at or beyond any variation count, so the deferred update appends a new
            // variation.
            if (!m.UseVariation) variation = 0xff;
            pendingStructureUpdates.Add(new PendingVariationUpdate(identifier, variation, soundAndPhraseList));
            return currentEndOfFile;
        }

        /// <summary>
        /// This method reads the traffic.bgl file, which is where the airport names from the overlay are
        /// stored, and adds aliases for airports that share an entry with an identifier we already know.
        /// </summary>
        private void AddOverlayAliasList() {
            BinaryReader br = null;
            // A missing or unreadable Traffic.bgl is ignored through the IOException catch,
            // leaving the aliases as they were.
            try {
                br = new BinaryReader(new FileStream(FsDirectory + @"\SCENEDB\ATC\Scenery\Traffic.bgl", FileMode.Open, FileAccess.Read));
                // The object count is at byte 168, followed by records of five uints: airport
                // count, two skipped values, object type and offset. Type 1 is the airport list.
                br.BaseStream.Seek(168, SeekOrigin.Begin);
                uint numObjects = br.ReadUInt32();
                uint numAirports = 0;
                uint id = 0;
                uint airportOffset = 0;
                bool foundAirportList = false;
                for (int i = 0; i < numObjects; i++) {
                    numAirports = br.ReadUInt32();
                    br.ReadUInt32();
                    br.ReadUInt32();
                    id = br.ReadUInt32(); // this is the identifying key for the "airport object" - 1 indicates the airport object
                    airportOffset = br.ReadUInt32(); // offset from beginning of file to the airports
                    if (id == 1) {
                        foundAirportList = true;
                        break;
                    }
                }
                if (foundAirportList) {
                    Hashtable airports = new Hashtable((int)numAirports);
                    br.BaseStream.Seek(airportOffset, SeekOrigin.Begin);
                    ArrayList nameOffsets = new ArrayList((int)numAirports);
                    for (int i = 0; i < numAirports; i++) {
                        // Each airport record is 8 bytes: 4 skipped, then the offset of its name.
                        br.BaseStream.Seek(4, SeekOrigin.Current);
                        nameOffsets.Add(br.ReadUInt32());
                    }
                    foreach (uint offset in nameOffsets) {
                        br.BaseStream.Seek(offset, SeekOrigin.Begin);
                        // Four ASCII bytes form the code, and the following 8-byte value groups
                        // airports. Only the first occurrence of a code is kept.
                        string airportText = "AIRPORT " + Encoding.ASCII.GetString(br.ReadBytes(4)).Trim().ToUpper();
                        if (!airports.ContainsKey(airportText))
                            airports.Add(airportText, br.ReadUInt64());
                    }
                    Hashtable byOffset = new Hashtable(nameOffsets.Count);
                    ArrayList missingIdentifiers = new ArrayList();
                    foreach (string text in airports.Keys) {
                        GvpIdentifier identifier = identifierCollection[text];
                        if (identifier != null) {
                            ulong offset = (ulong) airports[text];
                            if (!byOffset.Contains(offset)) byOffset.Add(offset, identifier);
                        } else {
                            missingIdentifiers.Add(text);
                        }
                       
                    } 
                    // A code with no identifier of its own becomes an alias of a known airport
                    // that shares its 8-byte value. The first known airport seen for a value wins.
                    foreach (string text in missingIdentifiers) {
                        ulong offset = (ulong) airports[text];
                        GvpIdentifier toId = (GvpIdentifier) byOffset[offset];
                        if (toId != null) {
                            identifierCollection.AddAlias(text, toId);
                        }
                    }
                                              
                    }
            } catch (IOException) {
            } finally {
                if (br != null) br.Close();
            }
        }
    }

    #region Miscellanous classes

    internal struct PendingVariationUpdate
    {
        public GvpIdentifier identifier;
        public int variation;
        public GvpSoundAndPhrase[] soundAndPhraseList;

        public PendingVariationUpdate(GvpIdentifier identifier, int variation, GvpSoundAndPhrase[] soundAndPhraseList)
        {
            this.identifier = identifier;
            this.variation = variation;
            this.soundAndPhraseList = soundAndPhraseList;
        }
    }
        
    /// <summary>
    /// Case-insensitive ordinal string comparer
    /// </summary>
    internal class LitteralComparer : IComparer
    {
        private static System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo("en-US");
        #region IComparer Members

        public int Compare(object o1, object o2)
        {
            // Both strings are lower-cased with the current culture, then compared ordinally.
            return ci.CompareInfo.Compare(((string)o1).ToLower(), ((string)o2).ToLower(), System.Globalization.CompareOptions.Ordinal);
        }

        #endregion
    }

    /// <summary>
    /// An identifier in GVP files is the 'FLIGHT_ATTENDANT.LEFR' etc, 'DEP' 'ASC' 'FLCA' file names.
    /// Key is the numeric value of the identifier - a string isn't used because it could be one of
    /// hundreds of characters long
    /// </summary>
    public class GvpIdentifierCollection : IEnumerable
    {
        Hashtable lookupFromId = new Hashtable();
        Hashtable lookupFromName = new Hashtable();

        /// <summary>
        /// New ids start at 1024 and skip any id already taken.
        /// </summary>
        private uint nextAvailableId = 1024;
        /// <summary>
        /// Read the identifiers ('DEP' etc) from the GVP file
        /// </summary>
        /// <param name="br">The reader, positioned at the start of the identifier list</param>
        /// <param name="numEntries">The number of identifiers to read</param>
        public GvpIdentifierCollection(BinaryReader br, uint numEntries)
        {
            for (; numEntries-- > 0;) {
                GvpIdentifier identifier = new GvpIdentifier(br.ReadUInt32(), GvpHandler.ReadZeroTerminatedString(br));
                // A record with an id already read is an alias of that identifier, as the writer
                // stores aliases. A duplicate upper-cased text in the file makes Hashtable.Add throw.
                if (lookupFromId.Contains(identifier.Id)) {
                    lookupFromName.Add(identifier.Text.ToUpper(), lookupFromId[identifier.Id]);
                    continue;
                }
                lookupFromId.Add(identifier.Id, identifier);
                lookupFromName.Add(identifier.Text.ToUpper(), identifier);
            }
        }

        public IEnumerator GetEnumerator()
        {
            return lookupFromId.Values.GetEnumerator();
        }

        /// <summary>
        /// Create a brand new identifier with the given text. Automatically positions it properly.
        /// </summary>
        public GvpIdentifier Add(string identifierText)
        {
            while (this[nextAvailableId] != null) nextAvailableId++;
            GvpIdentifier retVal = new GvpIdentifier(nextAvailableId++, identifierText);
            lookupFromId.Add(retVal.Id, retVal);
            lookupFromName.Add(retVal.Text.ToUpper(), retVal);
            return retVal;
        }

        /// <summary>
        /// Create a new alias that refers to an identifier that we already know.
        /// </summary>
        public void AddAlias(string from, string to)
        {
            GvpIdentifier id = this[to];
            if (id == null) throw new ArgumentException("Trying to create an alias to an unknown identifier");
            AddAlias(from, id);
        }

        /// <summary>
        /// Create a new alias name for an identifier
        /// </summary>
        public void AddAlias(string from, GvpIdentifier to)
        {

            string text = from.ToUpper();
            // Existing names, real or alias, are never redirected, so the first mapping wins.
            if (lookupFromName.Contains(text))
            {
                return;
            }

            lookupFromName.Add(text, to);

        }
        /// <summary>
        /// lookup using the numeric id
        /// </summary>
        public GvpIdentifier this[uint id] {
            get {
                return (GvpIdentifier)lookupFromId[id];
            }
        }

        /// <summary>
        /// lookup using the name
        /// </summary>
        public GvpIdentifier this[string text] {
            get {
                return (GvpIdentifier)lookupFromName[text.ToUpper()];
            }
        }

        /// <summary>
        /// Fetch all identifier texts, including aliases
        /// </summary>
        public ICollection IdentifierTexts {
            get {
                // Includes aliases, so this can be larger than Count, which counts ids only.
                return lookupFromName.Keys;
            }
            
        }

        public int Count {
            get {
                return lookupFromId.Count;
            }
        }
    }

    /// <summary>
    /// A singel identifier (like LEFR or DEP), combined with the number and identify of this identifier (the id)
    /// </summary>
    public class GvpIdentifier : System.Collections.CollectionBase
    {
        private uint id;

        /// <summary>
        /// The id is the number that we have seen identified by names like 'LEFR'.  Use this number to combine
        /// different data-sets into a single voicepack
        /// </summary>
        public uint Id
        {
            get
            {
                return id;
            }
        }
        private string text;

        /// <summary>
        /// The text is the more readable identifier (like 'LEFR' or 'DEP'). Currently, this can contain spaces.
        /// </summary>
        public string Text
        {
            get
            {
                return text;
            }

        }
        public GvpIdentifier(uint id, string text)
        {
            this.id = id;
            this.text = text;

        }

        public GvpVariation this[int index]
        {
            get
            {
                try
                {
                    return (GvpVariation)InnerList[index];

                }
                catch (Exception e) {
                    throw e;
                
                
                }
            }
            set
            {
                InnerList[index] = value;
            }
        }

        public void AddVariation(GvpSoundAndPhrase[] soundAndPhraseList)
        {
            AddVariation((uint)Count, soundAndPhraseList);
        }

        public void AddVariation(uint variation, GvpSoundAndPhrase[] soundAndPhraseList)
        {
            // Variations must be added as 0, 1, 2 and so on, so the index must equal the current
            // count.
            if (Count != variation) throw new FileLoadException("Parse error in GVP file - the variations were not stored in order");
            InnerList.Add(new GvpVariation(soundAndPhraseList));
        }
    }

    /// <summary>
    /// One variation from a given identifier. Variations are for example "I have arrived in VLHJ", "I have arrived in KJFK" etc. The reason I simply
    /// don't store translation from identifier to wave file is that you can't record one voice at a time, but only record one variation across all voices.
    /// Don't confuse this with the actual phrase that the sentence is made up of - the variation is the index into the identifiers for the different phrases.
    /// </summary>
    public class GvpVariation : CollectionBase
    {
        #region GvpVariationCollection

        public GvpSoundAndPhrase this[int voiceIdx]
        {
            get
            {
                return (GvpSoundAndPhrase)InnerList[voiceIdx];
            }
        }

        public GvpVariation(GvpSoundAndPhrase[] soundAndPhraseList)
        {
            foreach (GvpSoundAndPhrase soundAndPhrase in soundAndPhraseList)
            {
                InnerList.Add(soundAndPhrase);
            }
        }


        #endregion

    }

    /// <summary>
    /// This is just a simple structure - containing the sound (wav-file) used for something
    /// and the phrase text. One variation contains multiple sounds and multiple phrases.
    /// The voice used is given in the gvp file, and are normally the same across a number of
    /// different variation
    /// </summary>
    public class GvpSoundAndPhrase
    {
        private string phrase;
        private uint soundOffset;
        private byte[] waveFileData;

        private GvpHandler gvpHandler;

        public GvpSoundAndPhrase(string phrase, uint soundOffset, GvpHandler gvpHandler)
        {
            this.phrase = phrase;
            this.soundOffset = soundOffset;
            this.gvpHandler = gvpHandler;
            waveFileData = null;
        }

        public GvpSoundAndPhrase(string phrase, byte[] waveFileData)
        {
            this.phrase = phrase;
            this.waveFileData = waveFileData;
            this.soundOffset = 0;
        }

        public string Phrase
        {
            get
            {
                return phrase;
            }
        }

        public byte[] WaveFileData
        {
            get
            {
                // Data not held in memory is read from the file on every access, and offset 0
                // means there is none.
                if (waveFileData != null) return waveFileData;
                if (soundOffset == 0) return null;
                return gvpHandler.ReadRiffFile(soundOffset);
            }
        }

        public uint SoundOffset
        {
            get
            {
                // In-memory data has no offset in the file, so asking for one throws.
                if (soundOffset == 0 && waveFileData != null) throw new Exception("Oops, this wave file isn't on the disk");
                return soundOffset;
            }
        }

    }

    /// <summary>
    /// The VoiceCollection is an ordered collection of strings
    /// </summary>
    public class GvpVoiceCollection : CollectionBase
    {
        /// Read all the strings
        public GvpVoiceCollection(BinaryReader br, uint numEntries)
        {
            for (; numEntries-- > 0;)
            {
                InnerList.Add(GvpHandler.ReadZeroTerminatedString(br));
            }
        }
        /// <summary>
        /// Get the voice at the given position.
        /// </summary>
        public string this[int idx] {
            get {
                return (string) InnerList[idx];
            }
        }

        public int this[string name]
        {
            get
            {
                // The exact match ignores case and the requested name's surrounding spaces.
                name = name.ToLower().Trim();
                for (int i = 0; i < Count; i++)
                {
                    if (this[i].ToLower() == name) return i;
                   
                }

                // ok, we haven't found the voice yet, and it seems we don't actually have that name.  We will check to see if we can match a number in the name
                // the rational is that we currently still have Voice # 1, Voice # 2 etc from the previous GVP format.  
                Match m = Regex.Match(name, @"(^|\D)(\d+)(\D|$)");
                if (m.Success)
                {
                    Regex r = new Regex(@"(^|\D)" + m.Result("$2") + @"(\D|$)");
                    for (int i = 0; i < Count; i++)
                    {
                        if (r.IsMatch(this[i])) return i;
                        
                    }
                }
                // Throws when neither the name nor a number matches.
                throw new ArgumentOutOfRangeException("Unknow voice");
            }
        }
        public string[] ToStringArray()
        {
            return (string[])InnerList.ToArray(typeof(string));
        }
    }
    #endregion
}
