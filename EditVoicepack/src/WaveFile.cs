using System;
using System.IO;
using System.Text;

namespace EditVoicepack
{
	/// <summary>
	/// An adpcm encoded wave file. Uses the Microsoft ADPCM standard.
	/// </summary>
	public class WaveFile
	{
		uint samplesPerSec;
		ushort blockAlign;
		AdpcmCoef[] coefList;
		int samplesPerBlock;
		uint sampleLength;
		short[] data;
		
		/// <summary>
		/// Nibble state lives in the instance, so one partly used byte carries over between blocks.
		/// Only one file load per instance keeps this in step.
		/// </summary>
		bool firstNibbleRead = true;
		byte nibbleReadByte=0;

		/// <summary>
		/// Open and load an adpcm wave file from disk
		/// </summary>
		public WaveFile(string path)
		{
			Stream s = new FileStream(path, FileMode.Open, FileAccess.Read);
			try
			{
				LoadFromStream(s);
			}
			finally
			{
				s.Close();
			}
		}

		/// <summary>
		/// Open and load an adpcm wav file that is stored in an array
		/// </summary>
		public WaveFile(byte[] fileData)
		{
			Stream s = new MemoryStream(fileData, false);
			LoadFromStream(s);
			s.Close();
		}

		/// <summary>
		/// Load an adpcm wav file from any stream that supports seeking
		/// </summary>
		/// <param name="stream"></param>
		public void LoadFromStream(Stream stream)
		{
			int len = (int)stream.Length;
			byte[] data = new byte[len];
			int t = 0;

			while(t < len)
			{
				// Loops because Read may return fewer bytes than asked for.
				t+= stream.Read(data, t, len-t);
			}

			BinaryReader source = new BinaryReader(new MemoryStream(data, false));

			// Read RIFF header
			if(source.ReadInt32() != 0x46464952) // "RIFF"
			{
				throw new FileLoadException("The stream does not contain wave data");
			}
			// The declared RIFF size may be smaller than the stream but never larger.
			if(source.ReadInt32() > len-8)
			{
				throw new FileLoadException("The stream is corrupted - file sizes do not match.");
			}
			if(source.ReadInt32() != 0x45564157) // "WAVE"
			{
				throw new FileLoadException("The stream does not contain wave data");
			}

			ReadFmtChunk(source);
			ReadFactChunk(source);
			ReadDataChunk(source);

			source.Close();
		}

		public uint SamplesPerSec
		{
			get { return samplesPerSec; }
		}

		void ReadFmtChunk(BinaryReader br)
		{
			// Check magic
			if(br.ReadInt32() != 0x20746D66) // "fmt "
			{
				throw new FileLoadException("Unhandled wave format");
			}

			if(br.ReadInt32() != 50)
			{
				throw new FileLoadException("Unhandled wave format");
			}

			// Only accept adpcm mono
			if(br.ReadInt16() != 2)
			{
				throw new FileLoadException("Unhandled wave format"); // Only adpcm is handled
			}
			if(br.ReadUInt16() != 1)
			{
				throw new FileLoadException("Unhandled wave format"); // Only mono is handled
			}

			samplesPerSec = br.ReadUInt32();
			br.ReadUInt32(); // Bytes per second
			blockAlign = br.ReadUInt16();
			if(br.ReadUInt16() != 4)
			{
				throw new FileLoadException("Unhandled wave format"); // Only 4 bit per sample is handled.
			}

			br.ReadUInt16(); // Size of extra information
			samplesPerBlock = br.ReadUInt16(); // Number of samples per ADPCM block.

			int num_coefs = br.ReadUInt16();
			coefList = new AdpcmCoef[num_coefs];
			for(int i=0; i<num_coefs; i++)
			{
				coefList[i] = new AdpcmCoef();
				coefList[i].coef1 = br.ReadInt16();
				coefList[i].coef2 = br.ReadInt16();
			}
		}

		public uint SampleLength
		{
			get { return sampleLength; }
		}

		public short[] Data
		{
			// Returns a copy, so callers cannot change the decoded samples. GetRawData() returns
			// the array itself.
			get { return (short[])data.Clone(); }
		}

		void ReadFactChunk(BinaryReader br)
		{
			// Check magic
			if(br.ReadInt32() != 0x74636166) // "fact"
			{
				throw new FileLoadException("Unhandled wave format");
			}

			int chunkLength = br.ReadInt32();
			sampleLength = br.ReadUInt32();
			// Each remaining byte can hold at most two 4-bit samples
			long remainingBytes = br.BaseStream.Length - br.BaseStream.Position;
			// Rejects a sample count that the remaining bytes could not hold, before the array of
			// that size is allocated.
			if((long)sampleLength > remainingBytes * 2)
			{
				throw new FileLoadException("The stream is corrupted - sample count does not match the file size.");
			}
			data = new short[sampleLength];
			// Consume the rest of the chunk
			if(chunkLength > 4)
			{
				br.ReadBytes(chunkLength-4);
			}
		}

		void ReadDataChunk(BinaryReader br)
		{
			// Check magic
			if(br.ReadInt32() != 0x61746164) // "data"
			{
				throw new FileLoadException("Unhandled wave format");
			}

			br.ReadInt32(); // Chunk length

			int sampleIndex = 0;
			while(sampleIndex < SampleLength)
			{
				byte coef_idx = br.ReadByte();
				if(coef_idx >= coefList.Length)
				{
					throw new FileLoadException("Something went wrong reading the file");
				}

				short delta = br.ReadInt16();
				short sample1 = br.ReadInt16();
				short sample2 = br.ReadInt16();

				// Each block header yields two ready samples, the older one (sample2) first. The sampleIndex
				// checks stop the last, padded block from writing past the sample count taken from
				// the fact chunk.
				if(sampleIndex < SampleLength) data[sampleIndex++] = sample2;
				if(sampleIndex < SampleLength) data[sampleIndex++] = sample1;

				for(int i=0; i<samplesPerBlock-2; i++)
				{
					// Coefficients are fixed point, with 256 standing for 1.0, hence the division
					// by 256.
					int predictedSample = (sample1 * coefList[coef_idx].coef1 + sample2 * coefList[coef_idx].coef2) / 256;
					// The nibble is read as 0..15. The same value indexes adaptationTable, while
					// its signed form scales the step.
					short encodedSample = ReadNibble(br);

					short extendedEncodedSample = encodedSample;
					if((encodedSample & 8) != 0)
					{
						// One must sign extend the nibble
						extendedEncodedSample = (short)((int)extendedEncodedSample | ~0xf);
					}

					int sample = predictedSample + delta * extendedEncodedSample;

					// Clamp to the 16-bit range before the narrowing cast so a large step cannot
					// wrap the sample around.
					if(sample > 0x7fff)
					{
						sample = 0x7fff;
					}
					if(sample < -0x8000)
					{
						sample = -0x8000;
					}

					delta = (short)(delta * adaptationTable[encodedSample] / 256);
					// The step never falls below 16. Without this floor it could shrink to zero
					// and stop the decoder from adapting.
					if(delta < 16)
					{
						delta = 16;
					}

					if(sampleIndex < SampleLength) data[sampleIndex++] = (short)sample;

					sample2 = sample1;
					sample1 = (short)sample;
				}
			}
		}

		short ReadNibble(BinaryReader br)
		{
			if(firstNibbleRead)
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

		static short[] adaptationTable = new short[] {230, 230, 230, 230, 307, 409, 512,
			                                   614, 768, 614, 512, 409, 307, 230, 230, 230};

		public byte[] GetPCMWaveData()
		{
			return GetPCMWaveData(0, SampleLength-1);
		}

		public byte[] GetPCMWaveData(uint startSample, uint endSample)
		{
			return GetPCMWaveData(samplesPerSec, data, startSample, endSample);
		}

		#region Raw wave data methods

		/// <summary>
		/// Return the whole raw 16 bit pcm data.
		/// </summary>
		public short[] GetRawData()
		{
			return data;
		}

		/// <summary>
		/// Return a slice of the raw 16 bit pcm data.
		/// </summary>
		/// <param name="startSample">First sample to be returned, inclusive.</param>
		/// <param name="endSample">Last sample to be returned, inclusive.</param>
		/// <returns></returns>
		public short[] GetRawData(uint startSample, uint endSample)
		{
			// Both bounds are inclusive, so 10..19 returns 10 samples.
			short[] ret = new short[endSample-startSample+1];
			Array.Copy(data, (int)startSample, ret, 0, (int)endSample-(int)startSample+1);
			return ret;
		}

		public static byte[] GetPCMWaveData(uint samplesPerSec, short[] rawData)
		{
			return GetPCMWaveData(samplesPerSec, rawData, 0, (uint)rawData.Length-1);
		}

		public static byte[] GetPCMWaveData(uint samplesPerSec, short[] rawData, uint startSample, uint endSample)
		{
			// The 44-byte header plus 2 bytes per sample, with both ends inclusive. For example,
			// samples 0..99 give 244 bytes.
			byte[] ret = new byte[(int)(endSample-startSample+1)*2 + 44];

			BinaryWriter w = new BinaryWriter(new MemoryStream(ret, true), Encoding.ASCII);

			w.Write('R');
			w.Write('I');
			w.Write('F');
			w.Write('F');
			w.Write(ret.Length-8);
			w.Write('W');
			w.Write('A');
			w.Write('V');
			w.Write('E');
			w.Write('f');
			w.Write('m');
			w.Write('t');
			w.Write(' ');
			w.Write(16);
			w.Write((short)1);
			w.Write((short)1);
			w.Write(samplesPerSec);
			// Byte rate is rate * 1 channel * 2 bytes, matching a block align of 2 and 16 bits per
			// sample.
			w.Write(samplesPerSec*1*2);
			w.Write((short)2);
			w.Write((short)16);
			w.Write('d');
			w.Write('a');
			w.Write('t');
			w.Write('a');
			w.Write((endSample-startSample+1)*2);

			for(uint i = startSample; i <= endSample; i++)
			{
				w.Write(rawData[i]);
			}

			w.Close();

			return ret;
		}

		public static short[] CombineRawWaveData(short[][] rawData)
		{
			return CombineRawWaveData(rawData, true);
		}

		/// <summary>
		/// Trims each clip at both ends to a quiet or zero-crossing point so the joins do not
		/// click. Empty clips are skipped and add nothing.
		/// </summary>
		public static short[] CombineRawWaveData(short[][] rawData, bool avoidNoice)
		{
			uint[] start = new uint[rawData.Length];
			uint[] end = new uint[rawData.Length];

			uint fullLength = 0;
			for(int i=0; i<rawData.Length; i++)
			{
				if(rawData[i].Length==0)
				{
					continue;
				}
				start[i] = 0;
				end[i] = (uint)(rawData[i].Length-1);

				// Try to find a good place to concatenate the files
				if(avoidNoice)
				{
					// Looks at most 50 samples in from the start for two samples both within ±99,
					// or a fall from positive to negative.
					for(uint j=start[i]; j<rawData[i].Length-1 // j is valid
						    && j-start[i] < 50; j++) // Only search for 50 samples away
					{
						bool found = false;
						short sample1 = rawData[i][j];
						// The next sample of the same clip, also for the last clip: a start found
						// at j makes j+1 a good end, so the end found below is never before it.
						short sample2 = rawData[i][j+1];
						if(sample1 < 100 && sample1 > -100 && sample2 < 100 && sample2 > -100)
						{
							found = true;
						}
						else if(sample1 > 0 && sample2 < 0)
						{
							found = true;
						}
						if(found)
						{
							start[i] = j;
							break;
						}
					}

					// The same search runs backwards from the end, at most 50 samples. j > 0 keeps
					// j-1 inside the array.
					for(uint j=end[i]; j>0 && end[i]-j < 50; j--)
					{
						bool found = false;
						short sample1 = rawData[i][j];
						short sample2 = rawData[i][j-1];
						if(sample1 < 100 && sample1 > -100 && sample2 < 100 && sample2 > -100)
						{
							found = true;
						}
						else if(sample1 < 0 && sample2 > 0)
						{
							found = true;
						}
						if(found)
						{
							end[i] = j;
							break;
						}
					}
				}

				fullLength+= end[i]-start[i] + 1;
			}

			short[] ret = new short[fullLength];
			int pos = 0;
			for(int i=0; i<rawData.Length; i++)
			{
				if(rawData[i].Length==0)
				{
					continue;
				}

				int len = (int)(end[i]-start[i]) + 1;
				Array.Copy(rawData[i], (int)start[i], ret, pos, len);
				pos+= len;
			}

			return ret;
		}
		#endregion

		#region Adpcm encoder

		public static byte[] GetAdpcmWaveData(uint samplesPerSec, short[] data)
		{
			int outputlength = 12; // riff+len+wave
			// 8-byte chunk header plus a 50-byte body. The reader only accepts a body of exactly
			// 50 bytes.
			outputlength += 58; // fmt chunk
			outputlength += 12; // fact chunk
			const ushort samplesPerBlock = 500;
			// Round up to whole blocks, with zeros as padding. For example, 1001 samples give 3
			// blocks. Each 500-sample block takes 7 header bytes plus 498 nibbles (249 bytes),
			// which is 256 bytes and matches the block align written below.
			int blocksInChunk = (data.Length+samplesPerBlock-1)/samplesPerBlock;
			// 12 + 58 + 12 + blocks*256 + 8. For 3 blocks that is 860 bytes. The check after the
			// loop throws if the bytes written differ from this.
			outputlength += blocksInChunk * 256 + 8; // data chunk

			byte[] ret = new byte[outputlength];
			// ASCII encoding makes each Write(char) emit a single byte. The fixed header sizes
			// depend on this.
			BinaryWriter w = new BinaryWriter(new MemoryStream(ret, true), Encoding.ASCII);

			// RIFF header
			w.Write('R');
			w.Write('I');
			w.Write('F');
			w.Write('F');
			w.Write(ret.Length-8);
			w.Write('W');
			w.Write('A');
			w.Write('V');
			w.Write('E');
			// fmt chunk
			w.Write((uint)0x20746D66); // "fmt "
			w.Write(50);
			w.Write((short)2);
			w.Write((short)1);
			w.Write(samplesPerSec);
			w.Write(samplesPerSec/2);
			w.Write((ushort)256);
			w.Write((ushort)4);
			w.Write((ushort)32);

			w.Write(samplesPerBlock);
			w.Write((ushort)7);
			short[] coefTable = new short[] {256, 0, 512, -256, 0, 0, 192, 64, 240, 0, 460, -208, 392, -232};
			foreach(short s in coefTable)
			{
				w.Write(s);
			}

			// fact chunk
			w.Write('f');
			w.Write('a');
			w.Write('c');
			w.Write('t');
			w.Write(4);
			w.Write((uint)data.Length);
			// data chunk
			w.Write('d');
			w.Write('a');
			w.Write('t');
			w.Write('a');
			w.Write((uint)(blocksInChunk*256));

			// Every block is written with predictor 6. The step carries over from the previous
			// block instead of restarting.
			byte predictor = 6;
			short delta = 16;
			uint idxOfInputSample = 0;

			for(int i=0; i<blocksInChunk; i++)
			{
				w.Write(predictor);
				w.Write(delta);

				short sample1 = idxOfInputSample < data.Length ? data[idxOfInputSample++] : (short)0;
				short sample2 = idxOfInputSample < data.Length ? data[idxOfInputSample++] : (short)0;
				// Block headers hold the older sample first, which is the order ReadDataChunk
				// emits them.
				w.Write(sample2);
				w.Write(sample1);

				byte nibbleBuf = 0;

				for(int j=0; j<samplesPerBlock-2; j++)
				{
					short dat = idxOfInputSample < data.Length ? data[idxOfInputSample++] : (short)0;

					int predictedSample = (sample2 * coefTable[2*predictor] + sample1 * coefTable[2*predictor+1])/256;

					// The residual is divided by the current step and clamped to the signed 4-bit
					// range -8..7. The decoder multiplies it back by the same step, so each output
					// sample is rebuilt only to within one step.
					int srcNibble = (dat-predictedSample)/delta;
					if(srcNibble > 7)
					{
						srcNibble = 7;
					}
					if(srcNibble < -8)
					{
						srcNibble = -8;
					}

					// Two nibbles go into each byte, with the earlier sample in the high half,
					// matching ReadNibble. 498 nibbles per block is even, so each block ends on a
					// whole byte.
					if((j&1) == 0)
					{
						nibbleBuf = (byte)(srcNibble & 0xf);
					}
					else
					{
						w.Write((byte)((nibbleBuf<<4) | (srcNibble&0xf)));
					}

					// The next prediction starts from the sample the decoder rebuilds, not from
					// the input, so the two stay in step.
					int decodedSample = predictedSample + srcNibble*delta;
					if(decodedSample > 32767)
					{
						decodedSample = 32767;
					}
					if(decodedSample < -32768)
					{
						decodedSample = -32768;
					}

					// The step adapts from the unsigned nibble in the same way as the decoder does.
					// The decoder can only track the step if both sides apply the
					// same table, the same /256 and the same floor of 16.
					delta = (short)(delta * adaptationTable[srcNibble&0xf] / 256);
					if(delta < 16)
					{
						delta = 16;
					}

					sample1 = sample2;
					sample2 = (short)decodedSample;
				}
			}

			if(w.BaseStream.Position != ret.Length)
			{
				throw new Exception("Ups, wave encoder messed up");
			}

			w.Close();
			return ret;
		}
		#endregion
	}

	internal struct AdpcmCoef
	{
		public short coef1;
		public short coef2;
	}
}
