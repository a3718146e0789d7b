using System;
using System.IO;

namespace EditVoicepack {
	/// <summary>
	/// Provides a bit-stream into a byte-stream.
	/// </summary>
	/// <remarks>
	/// This class is used to write huffman-encoded binary streams.
	/// </remarks>
	public class BitWriter {
		Stream s;

		byte currentBitIndex = 0;
		byte currentByte = 0;

		/// <summary>
		/// Creates a new BitWriter attached to a stream.
		/// </summary>
		/// <param name="parentStream">
		/// The stream to attach the BitWriter to.
		/// </param>
		public BitWriter(Stream parentStream) {
			s = parentStream;
			if (!s.CanWrite) throw new NotImplementedException("I do not support reading bit streams yet!");
		}

		/// <summary>
		/// Writes one bit to the attached stream.
		/// </summary>
		/// <param name="bit">
		/// The bit to write. <c>true</c> resembles 1 and <c>false</c> 0.
		/// </param>
		public void WriteBit(bool bit) {
			if (bit) {
				// Bits fill each byte from the least significant bit up.
				currentByte |= (byte)(1 << currentBitIndex);
			}
			currentBitIndex++;
			if (currentBitIndex == 8) {
				s.WriteByte(currentByte);
				currentByte = 0;
				currentBitIndex = 0;
			}
		}


		/// <summary>
		/// Writes bits given as a string of '0' and '1' characters to the byte stream. Spaces are skipped.
		/// </summary>
		/// <param name="bits">The bits queue to write out.</param>
		public void WriteBits(string bits) {
			foreach (char c in bits) {
				if (c == '0') {
					WriteBit(false);
					continue;
				}
				if (c == '1') {
					WriteBit(true);
					continue;
				}
				if (c == ' ') {
					continue;
				}
				throw new ArgumentException("Bit strings should only contain '0' or '1'");
			}
		}

		/// <summary>
		/// Writes a full byte to the byte stream, least significant bit first.
		/// </summary>
		/// <param name="bits">The byte to write.</param>
		public void WriteByte(byte bits) {
			// When the stream is byte-aligned the byte is written directly; otherwise it is split
			// into bits, lowest bit first, with the same result.
			if (currentBitIndex == 0) {
				s.WriteByte(bits);
				return;
			}

			for (int i = 0; i < 8; i++) {
				WriteBit((bits & 1) != 0);
				bits >>= 1;
			}
		}

		/// <summary>
		/// Indicates that no more bits will be written. Pads the last byte with zero bits and flushes the stream.
		/// </summary>
		public void Flush() {
			// Pads with zero bits up to the next byte boundary; calling it again when aligned
			// writes nothing more.
			while (currentBitIndex != 0) {
				WriteBit(false);
			}
			s.Flush();
		}
	}
}
