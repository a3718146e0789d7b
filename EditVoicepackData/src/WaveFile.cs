using System;
using System.Text;
using System.IO;
using System.Collections;

namespace EditVoicepack
{
    /// <summary>
    /// Decodes a mono 4-bit ADPCM wave into 16-bit samples, and writes plain 16-bit PCM or ADPCM
    /// wave data. Markers are read and written as cue points with labels.
    /// </summary>
    public class WaveFile
    {
        /// <summary>
        /// Delta scaling per 4-bit error code, in 1/256 units: code 8 multiplies delta by 768/256 =
        /// 3, code 0 by 230/256, about 0.9.
        /// </summary>
        private static short[] adaptationTable = {230, 230, 230, 230, 307, 409, 512, 614,
            768, 614, 512, 409, 307, 230, 230, 230};
        
        private UInt32 samplesPerSec;
        private UInt16 blockAlign;
        private AdpcmCoef[] coefList;
        private int samplesPerBlock;
        private UInt32 sampleLength;
        private Int16[] data;
        private WaveMarkerCollection waveMarkers = new WaveMarkerCollection();

        private byte nibbleReadByte;
        /// <summary>
        /// Nibble state persists across blocks and calls; a block with an odd count of coded
        /// samples shares a byte with the next.
        /// </summary>
        private bool firstNibbleRead = true;

        public WaveFile(string path)
        {
            Stream file = new System.IO.FileStream(path, System.IO.FileMode.Open,
                System.IO.FileAccess.Read);
            try
            {
                LoadFromStream(file);
            }
            finally
            {
                file.Close();
            }
        }

        public WaveFile(byte[] fileData)
        {
            Stream file = new MemoryStream(fileData, false);
            LoadFromStream(file);
            file.Close();
        }

        public void LoadFromStream(Stream stream)
        {
            // The whole stream is read into memory first; the cast to int limits input to int
            // range.
            int fileSize = (int) stream.Length;
            byte[] buffer = new byte[fileSize];

            int ofs = 0;
            while (ofs < fileSize)
                ofs += stream.Read(buffer, ofs, fileSize - ofs);

            BinaryReader br = new BinaryReader(new MemoryStream(buffer, false));

            // FourCCs are compared as little-endian Int32, so "RIFF" reads as 0x46464952.
            if (br.ReadInt32() != 0x46464952) // FourCC="RIFF"
                throw new FileLoadException("The stream does not contain wave data");
            // A declared size below the actual length is accepted; only a larger one fails.
            int riffSize = br.ReadInt32();
            if (riffSize > fileSize - 8) // File size
                throw new FileLoadException("The stream is corrupted - file sizes do not match.");
            if (br.ReadInt32() != 0x45564157) // FourCC="WAVE"
                throw new FileLoadException("The stream does not contain wave data");

            // fmt and fact must come before data. The markers are read from the "cue " chunk and
            // the "labl" chunks of a LIST chunk of type "adtl"; any other chunk is skipped.
            Hashtable cuePositions = new Hashtable();
            Hashtable cueNames = new Hashtable();
            while (br.BaseStream.Position + 8 <= riffSize + 8)
            {
                long chunkStart = br.BaseStream.Position;
                int chunkId = br.ReadInt32();
                int chunkSize = br.ReadInt32();
                br.BaseStream.Seek(chunkStart, SeekOrigin.Begin);
                if (chunkId == 0x20746d66) // FourCC="fmt "
                    this.ReadFmtChunk(br);
                else if (chunkId == 0x74636166) // FourCC="fact"
                    this.ReadFactChunk(br);
                else if (chunkId == 0x61746164) // FourCC="data"
                {
                    if (coefList == null || data == null)
                        throw new FileLoadException("Unhandled wave format");
                    this.ReadDataChunk(br);
                }
                else if (chunkId == 0x20657563) // FourCC="cue "
                    ReadCueChunk(br, cuePositions);
                else if (chunkId == 0x5453494c) // FourCC="LIST"
                    ReadListChunk(br, chunkSize, cueNames);
                // Chunks are padded to an even size.
                br.BaseStream.Seek(chunkStart + 8 + chunkSize + (chunkSize & 1), SeekOrigin.Begin);
            }
            if (data == null)
                throw new FileLoadException("The stream does not contain wave data");

            // Markers are added in the order of their cue point ids, which keeps markers at the
            // same position in the order they were written. A cue point without a label gets an
            // empty name.
            ArrayList cueIds = new ArrayList(cuePositions.Keys);
            cueIds.Sort();
            foreach (uint cueId in cueIds)
            {
                string name = cueNames.Contains(cueId) ? (string)cueNames[cueId] : "";
                waveMarkers.Add(new WaveMarker((uint)cuePositions[cueId], name));
            }

            br.Close();
        }

        /// <summary>
        /// The markers of the wave: positions in samples, with names.
        /// </summary>
        public WaveMarkerCollection WaveMarkers { get { return waveMarkers; } }

        private void ReadCueChunk(BinaryReader br, Hashtable cuePositions)
        {
            br.ReadInt32(); // FourCC="cue "
            br.ReadInt32(); // Size of chunk
            uint count = br.ReadUInt32();
            for (uint i = 0; i < count; i++)
            {
                uint cueId = br.ReadUInt32();
                br.ReadUInt32(); // Position in play order
                br.ReadUInt32(); // FourCC of the chunk holding the sample, "data"
                br.ReadUInt32(); // Chunk start, 0 with one data chunk
                br.ReadUInt32(); // Block start, 0 with one data chunk
                cuePositions[cueId] = br.ReadUInt32(); // Sample offset
            }
        }

        private void ReadListChunk(BinaryReader br, int chunkSize, Hashtable cueNames)
        {
            long listEnd = br.BaseStream.Position + 8 + chunkSize;
            br.ReadInt32(); // FourCC="LIST"
            br.ReadInt32(); // Size of chunk
            if (br.ReadInt32() != 0x6c746461) // FourCC="adtl"
                return;
            while (br.BaseStream.Position + 8 <= listEnd)
            {
                long subChunkStart = br.BaseStream.Position;
                int subChunkId = br.ReadInt32();
                int subChunkSize = br.ReadInt32();
                if (subChunkId == 0x6c62616c) // FourCC="labl"
                {
                    uint cueId = br.ReadUInt32();
                    // The text is zero terminated and may be followed by padding.
                    string text = Encoding.UTF8.GetString(br.ReadBytes(subChunkSize - 4));
                    int end = text.IndexOf('\0');
                    cueNames[cueId] = end >= 0 ? text.Substring(0, end) : text;
                }
                br.BaseStream.Seek(subChunkStart + 8 + subChunkSize + (subChunkSize & 1), SeekOrigin.Begin);
            }
        }

        public UInt32 SamplesPerSec { get { return samplesPerSec; } }

        private void ReadFmtChunk(BinaryReader br)
        {
            if (br.ReadInt32() != 0x20746d66) // FourCC="fmt "
                throw new FileLoadException("Unhandled wave format");

            if (br.ReadInt32() != 50) // Always 50
                throw new FileLoadException("Unhandled wave format");

            if (br.ReadInt16() != 2) // ADPCM identifier
                throw new FileLoadException("Unhandled wave format");
            if (br.ReadUInt16() != 1) // Mono
                throw new FileLoadException("Unhandled wave format");
            samplesPerSec = br.ReadUInt32(); // Usually 22050
            br.ReadUInt32(); // Average bytes per second, ignored
            blockAlign = br.ReadUInt16(); // Size of block
            if (br.ReadUInt16() != 4) // 4 bits per sample
                throw new FileLoadException("Unhandled wave format");
            br.ReadUInt16(); // WaveFormatExSize, always 32
            samplesPerBlock = br.ReadUInt16(); // 500 samples per block
            int coefCount = br.ReadUInt16(); // 7 ADPCM coefficients
            coefList = new AdpcmCoef[coefCount];
            for (int i = 0; i < coefCount; i++)
            {
                coefList[i] = new AdpcmCoef();
                coefList[i].coef1 = br.ReadInt16();
                coefList[i].coef2 = br.ReadInt16();
            }
        }

        public UInt32 SampleLength { get { return sampleLength; } }

        public Int16[] Data
        {
            get { return (Int16[])data.Clone(); }
        }

        private void ReadFactChunk(BinaryReader br)
        {
            if (br.ReadInt32() != 0x74636166) // FourFC="fact"
                throw new FileLoadException("Unhandled wave format");

            int factSize = br.ReadInt32(); // Size of fact chunk, always 4
            sampleLength = br.ReadUInt32(); // Total amount of samples

            // Every encoded byte holds at most two samples
            long remainingBytes = br.BaseStream.Length - br.BaseStream.Position;
            // Example: 1000 samples need at least 500 remaining bytes; this check comes before
            // allocating data.
            if (sampleLength > remainingBytes * 2)
                throw new FileLoadException("The stream is corrupted - sample length does not match the data.");

            data = new Int16[sampleLength];

            if (factSize > 4)
                br.ReadBytes(factSize - 4); // Just in case there's more info
        }

        private void ReadDataChunk(BinaryReader br)
        {
            if (br.ReadInt32() != 0x61746164) // FourCC="data"
                throw new FileLoadException("Unhandled wave format");

            br.ReadInt32(); // Size of data, not used.

            int sampleIndex = 0;

            // Decodes whole blocks until sampleLength samples are stored; surplus samples in the
            // last block are decoded but dropped.
            while (sampleIndex < SampleLength)
            {
                // Header
                byte predictor = br.ReadByte();
                if (predictor >= coefList.Length)
                    throw new FileLoadException("Something went wrong reading the file");
                Int16 delta = br.ReadInt16();
                Int16 samp1 = br.ReadInt16();
                Int16 samp2 = br.ReadInt16();

                // The header holds samp2 before samp1 in stream order, and the earlier sample
                // comes out first.
                if (sampleIndex < SampleLength)
                    data[sampleIndex++] = samp2;
                if (sampleIndex < SampleLength)
                    data[sampleIndex++] = samp1;

                for (int i = 0; i < samplesPerBlock - 2; i++)
                {
                    // Calculate prediction
                    int predictedValue = (samp1 * coefList[predictor].coef1 + samp2 * coefList[predictor].coef2) / 256;

                    // Read error                    
                    short error = ReadNibble(br);
                    // Sign-extends the nibble, so 8..15 becomes -8..-1.
                    if ((error & 8) != 0)
                        error |= unchecked((short)0xfff0);

                    // Calculate result
                    int result = predictedValue + delta * error;
                    if (result > 32767)
                        result = 32767;
                    if (result < -32768)
                        result = -32768;

                    // Update delta
                    delta = (short)(delta * adaptationTable[error & 15] / 256);
                    // Delta never falls below 16, so it can always grow again.
                    if (delta < 16)
                        delta = 16;

                    if (sampleIndex < SampleLength)
                        data[sampleIndex++] = (short)result;

                    samp2 = samp1;
                    samp1 = (short)result;
                }
            }
        }

        private short ReadNibble(BinaryReader br)
        {
            if (firstNibbleRead)
            {
                nibbleReadByte = br.ReadByte();
                firstNibbleRead = false;
                return (short)(nibbleReadByte >> 4);
            }
            else
            {
                firstNibbleRead = true;
                return (short)(nibbleReadByte & 0xf);
            }
        }

        public byte[] GetPCMWaveData()
        {
            // The inclusive range 0 to SampleLength - 1 cannot describe an empty wave; start 1,
            // end 0 gives a data chunk with no samples.
            if (SampleLength == 0)
                return GetPCMWaveData(1, 0);
            return GetPCMWaveData(0, SampleLength - 1);
        }

        public byte[] GetPCMWaveData(UInt32 startSample, UInt32 endSample)
        {
    	    return GetPCMWaveData(samplesPerSec, this.data, startSample, endSample);
        }

        public Int16[] GetRawData()
        {
            return data;
        }

        public Int16[] GetRawData(UInt32 startSample, UInt32 endSample)
        {
            // Both bounds are inclusive: start 10, end 19 copies 10 samples.
            Int16[] rawData = new Int16[endSample - startSample + 1];
            Array.Copy(data, (int) startSample, rawData, 0, (int)(endSample-startSample)+1);
            return rawData;
        }

        public static byte[] GetPCMWaveData(UInt32 samplesPerSec, Int16[] rawData)
        {
            return GetPCMWaveData(samplesPerSec, rawData, 0, (UInt32) rawData.Length-1);
        }

        public static byte[] GetPCMWaveData(UInt32 samplesPerSec, Int16[] rawData,
            UInt32 startSample, UInt32 endSample)
        {
            // 44 header bytes plus 2 per sample, bounds inclusive: 100 samples gives 244 bytes.
            byte[] buffer = new byte[((endSample - startSample + 1) * 2) + 44];

            BinaryWriter w = new BinaryWriter(new MemoryStream(buffer, true),
                System.Text.Encoding.ASCII);

            // Chars are written through ASCII encoding, so each takes one byte.
            w.Write('R');
            w.Write('I');
            w.Write('F');
            w.Write('F');

            w.Write(buffer.Length - 8);

            w.Write('W');
            w.Write('A');
            w.Write('V');
            w.Write('E');

            w.Write('f');
            w.Write('m');
            w.Write('t');
            w.Write(' '); // fmt

            w.Write(16); // Size of fmt chunk

            w.Write((short) 1); // No compression
            w.Write((short) 1); // Mono
            w.Write(samplesPerSec); // Sample rate
            w.Write(samplesPerSec * 2); // Nr of bytes per second
            w.Write((short) 2); // Block align
            w.Write((short) 16); // Bits per sample

            w.Write('d');
            w.Write('a');
            w.Write('t');
            w.Write('a');

            w.Write((int)(endSample - startSample + 1) * 2); // Data size

            for (uint i=startSample; i <= endSample; i++)
                w.Write(rawData[i]);

            w.Close();

            return buffer;
        }

        /// <summary>
        /// Plain 16 bit PCM wave data of all the samples, with the markers.
        /// </summary>
        public static byte[] GetPCMWaveData(UInt32 samplesPerSec, Int16[] rawData, WaveMarkerCollection markers)
        {
            // The inclusive range 0 to Length - 1 cannot describe an empty wave; start 1, end 0
            // gives a data chunk with no samples.
            if (rawData.Length == 0)
                return AddMarkerChunks(GetPCMWaveData(samplesPerSec, rawData, 1, 0), markers);
            return AddMarkerChunks(GetPCMWaveData(samplesPerSec, rawData), markers);
        }

        public static Int16[] CombineRawWaveData(Int16[][] rawData)
        {
            return CombineRawWaveData(rawData, true);
        }

        public static Int16[] CombineRawWaveData(Int16[][] rawData, bool avoidNoice)
        {
            UInt32[] startSample = new uint[rawData.Length], endSample = new uint[rawData.Length];
            Int16[][] newRawData = new Int16[rawData.Length][];

            UInt32 totalSize = 0;

            for (int i = 0; i < rawData.Length; i++)
            {
                if (rawData[i].Length == 0)
                    continue; // Nothing in this audio segment

                startSample[i] = 0;
                endSample[i] = (UInt32) (rawData[i].Length - 1);

                if (avoidNoice)
                {
                    // Remove potential noice from beginning and end

                    for (uint j = startSample[i]; j < rawData[i].Length - 1 &&
                        j - startSample[i] < 50; j++)
                    {
                        bool good = false; // Good start sample

                        // The next sample of the same segment; the loop stops before the last
                        // sample, so there always is one.
                        short item = rawData[i][j],
                            nextItem = rawData[i][j + 1];

                        if (item < 100 && item > -100 && nextItem < 100 && nextItem > -100)
                            good = true; // Flat on both sides must mean not noice
                        else if (item > 0 && nextItem < 0)
                            good = true; // Start of a wave

                        if (good)
                        {
                            startSample[i] = j;
                            break;
                        }
                    }

                    // Moves the end back at most 50 samples, to a quiet pair or a rise from
                    // negative to positive; index 0 is never tested.
                    for (uint j = endSample[i]; j > 0 &&
                        endSample[i] - j < 50; j--)
                    {
                        bool good = false; // Good end sample

                        short item = rawData[i][j],
                            prevItem = rawData[i][j - 1];

                        if (item < 100 && item > -100 && prevItem < 100 && prevItem > -100)
                            good = true; // Flat on both sides must mean not noice
                        else if (item < 0 && prevItem > 0)
                            good = true; // End of a wave

                        if (good)
                        {
                            endSample[i] = j;
                            break;
                        }
                    }
                }

                totalSize += endSample[i] - startSample[i] + 1;
            }

            Int16[] combineData = new Int16[totalSize];
            int p = 0;

            for (int i = 0; i < newRawData.Length; i++)
            {
                // Empty segments contribute nothing and keep default bounds of 0..0, so they must
                // be skipped here as in the sizing pass.
                if (rawData[i].Length == 0)
                    continue;

                int size = (int)(endSample[i] - startSample[i]) + 1;
                Array.Copy(rawData[i], (int)startSample[i], combineData, p, size);
                p += size;
            }

            return combineData;
        }

        /// <summary>
        /// Get ADPCM data using same encoding as used in Microsoft Flight Simulator 2004.
        /// </summary>
        public static byte[] GetAdpcmWaveData(UInt32 samplesPerSec, Int16[] data)
        {
            // The first ~90 bytes is always the same, except for dynamic samplesPerSec

            int dataSize = 12;
            // 12 RIFF header bytes, 58 for the fmt chunk (8 plus 50), 12 for fact.
            dataSize += 58;
            dataSize += 12;
            int samplesPerBlock = 500; // Fixed amount for flight sim
            int nibbleBytesPerBlock = (samplesPerBlock - 2) / 2;
            // Blocks round up: 1001 samples at 500 per block gives 3 blocks, the tail padded with
            // zeros.
            int blockCount = (data.Length + samplesPerBlock-1) / samplesPerBlock;
            // Each block is 256 bytes: 7 header bytes plus 498 nibbles in 249 bytes; the 8 is the
            // data chunk header.
            dataSize += blockCount * 256 + 8;

            byte[] buffer = new byte[dataSize];
            BinaryWriter w = new BinaryWriter(new MemoryStream(buffer, true),
                System.Text.Encoding.ASCII);

            w.Write('R');
            w.Write('I');
            w.Write('F');
            w.Write('F');

            w.Write(buffer.Length - 8);

            w.Write('W');
            w.Write('A');
            w.Write('V');
            w.Write('E');

            w.Write((UInt32)0x20746d66); // FourCC="fmt "
            w.Write((UInt32)50); // Size of fmt chunk, always 50
            w.Write((Int16)2); // ADPCM identifier
            w.Write((Int16)1); // Mono 
            w.Write(samplesPerSec); // Samples per second
            // 256 bytes per 500 samples is about half a byte per sample.
            w.Write(samplesPerSec / 2); // Average bytes per second
            w.Write((Int16)256); // Block size in bytes
            w.Write((Int16)4); // Bits per sample
            w.Write((Int16)32); // WaveFormatExSize, always 32
            w.Write((Int16)samplesPerBlock); // Always 500
            w.Write((Int16)7); // Always 7 ADPCM ceofficients

            // Seven coefficient pairs in 1/256 units, matching the count written above.
            Int16[] adpcmCoef = { 256, 0, 512, -256,
                    0, 0, 192, 64,
                    240, 0, 460, -208,
                    392, -232
            };

            foreach (Int16 c in adpcmCoef)
                w.Write(c);

            w.Write((UInt32)0x74636166); // FourCC="fact"
            w.Write((UInt32)4); // Size of fact chunk (4)
            w.Write((UInt32)data.Length); // Sample length

            w.Write((UInt32)0x61746164); // FourCC="data"
            w.Write((UInt32)(blockCount * 256)); // Data size

            // Every block uses coefficient pair 6 (392, -232).
            byte predictor = 6; // Always 6
            // Delta carries over between blocks rather than restarting at 16; each header records
            // the current value.
            Int16 delta = 16; // Initial delta
            uint pData = 0;
            for (int blocks = 0; blocks < blockCount; blocks++)
            {
                // Header
                w.Write(predictor);
                w.Write(delta);
                // The first sample is written as samp2 in the header, so the decoder reads it back
                // first.
                Int16 samp1 = pData < data.Length ? data[pData++] : (Int16)0;
                Int16 samp2 = pData < data.Length ? data[pData++] : (Int16)0;
                w.Write(samp2); // samp2
                w.Write(samp1); // samp1

                byte hByte = 0;

                for (int i = 0; i < nibbleBytesPerBlock * 2; i++)
                {
                    Int16 thisSamp = pData < data.Length ? data[pData++] : (Int16)0;

                    int predictedValue = (samp2 *
                        adpcmCoef[predictor * 2] +
                        samp1 * adpcmCoef[predictor * 2 + 1]) / 256;

                    // Integer division truncates toward zero, then the code is clamped to the
                    // signed 4-bit range -8..7.
                    int error = (thisSamp - predictedValue) / delta;
                    if (error > 7) error = 7;
                    if (error < -8) error = -8;

                    // The even sample goes in the high nibble, matching ReadNibble, which returns
                    // the high nibble first.
                    if ((i & 1) == 0)
                        hByte = (byte)(error & 0xf);
                    else
                     w.Write((byte)((hByte << 4) | (error & 0xf)));

                    // The next prediction starts from the sample the decoder rebuilds, not from
                    // the input, so the two stay in step.
                    int decoded = predictedValue + error * delta;
                    if (decoded > 32767) decoded = 32767;
                    if (decoded < -32768) decoded = -32768;

                    delta = (short)(delta * adaptationTable[error & 15] / 256);
                    if (delta < 16) delta = 16;

                    samp1 = samp2;
                    samp2 = (Int16)decoded;
                }
            }

            // Written bytes must fill the buffer exactly, or the size arithmetic and chunk sizes
            // disagree.
            if (w.BaseStream.Position != buffer.Length)
                throw new Exception("Ups, wave encoder messed up");
            w.Close();

            return buffer;
        }

        /// <summary>
        /// ADPCM data as GetAdpcmWaveData, with the markers.
        /// </summary>
        public static byte[] GetAdpcmWaveData(UInt32 samplesPerSec, Int16[] data, WaveMarkerCollection markers)
        {
            return AddMarkerChunks(GetAdpcmWaveData(samplesPerSec, data), markers);
        }

        /// <summary>
        /// Append the markers to the wave data as a "cue " chunk with one cue point per marker
        /// (ids 1, 2, 3 and so on, in marker order) and a LIST chunk of type "adtl" holding a
        /// "labl" chunk with each marker's name, and correct the RIFF size. Without markers the
        /// wave data is returned as it is.
        /// </summary>
        private static byte[] AddMarkerChunks(byte[] waveData, WaveMarkerCollection markers)
        {
            if (markers.Count == 0)
                return waveData;

            MemoryStream stream = new MemoryStream();
            BinaryWriter w = new BinaryWriter(stream, System.Text.Encoding.ASCII);
            w.Write(waveData);

            w.Write((UInt32)0x20657563); // FourCC="cue "
            w.Write((UInt32)(4 + markers.Count * 24)); // Size of cue chunk
            w.Write((UInt32)markers.Count);
            for (int i = 0; i < markers.Count; i++)
            {
                w.Write((UInt32)(i + 1)); // Cue point id
                w.Write(markers[i].Position); // Position in play order
                w.Write((UInt32)0x61746164); // FourCC="data"
                w.Write((UInt32)0); // Chunk start
                w.Write((UInt32)0); // Block start
                w.Write(markers[i].Position); // Sample offset
            }

            // Each name is zero terminated, and a chunk of odd size is followed by a pad byte.
            byte[][] names = new byte[markers.Count][];
            int listSize = 4;
            for (int i = 0; i < markers.Count; i++)
            {
                names[i] = Encoding.UTF8.GetBytes(markers[i].Name + "\0");
                listSize += 12 + names[i].Length + (names[i].Length & 1);
            }
            w.Write((UInt32)0x5453494c); // FourCC="LIST"
            w.Write((UInt32)listSize); // Size of LIST chunk
            w.Write((UInt32)0x6c746461); // FourCC="adtl"
            for (int i = 0; i < markers.Count; i++)
            {
                w.Write((UInt32)0x6c62616c); // FourCC="labl"
                w.Write((UInt32)(4 + names[i].Length)); // Size of labl chunk
                w.Write((UInt32)(i + 1)); // Cue point id
                w.Write(names[i]);
                if ((names[i].Length & 1) != 0)
                    w.Write((byte)0);
            }

            w.Seek(4, SeekOrigin.Begin);
            w.Write((Int32)(stream.Length - 8)); // File size
            w.Close();
            return stream.ToArray();
        }
    }

    /// <summary>
    /// One ADPCM predictor coefficient pair, in 1/256 units.
    /// </summary>
    struct AdpcmCoef
    {
        public Int16 coef1, coef2;
    }
}
