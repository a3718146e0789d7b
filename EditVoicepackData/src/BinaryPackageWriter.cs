using System;
using System.IO;
using System.Collections;
using System.Text;

namespace EditVoicepack {
	/// <summary>
	/// Can compile a binary package from a collection of modifications.
	/// </summary>
	public class BinaryPackageWriter {
		/// <summary>
		/// The data of the whole package.
		/// </summary>
		private byte[] data;

		/// <summary>
		/// The creator id of the package.
		/// </summary>
		private string packageCreatorID;

		/// <summary>
		/// The name of the person creating the package.
		/// </summary>
		private string packageCreator;

		/// <summary>
		/// The name of the package.
		/// </summary>
		private string packageName;

		/// <summary>
		/// The version of this package.
		/// </summary>
		private uint version;

		/// <summary>
		/// The version number shown to the user.
		/// </summary>
		private string displayVersion;

		/// <summary>
		/// The copyright text of the package.
		/// </summary>
		private string copyright;

		/// <summary>
		/// Stores the strings we last saved, to reference them later.
		/// </summary>
		private string[] lastSavedStrings = new string[0x10];

		/// <summary>
		/// Our constructor. Will construct a binary buffer that can be saved as a file.
		/// </summary>
		/// <param name="packageCreatorID">The creator id of the package, usually a Guid string.</param>
		/// <param name="packageCreator">The name of the person creating the package.</param>
		/// <param name="packageName">The name of the package.</param>
		/// <param name="version">The version of this package, increased automatically by the toolbox.</param>
		/// <param name="displayVersion">A convenient version number, set by the creator of the package.</param>
		/// <param name="copyright">A convenient copyright text, set by the creator of the package.</param>
		/// <param name="modifications">The array of modifications to save.</param>
		public BinaryPackageWriter(string packageCreatorID, string packageCreator, string packageName, uint version, string displayVersion, string copyright, Modification[] modifications) {
			this.packageCreatorID = packageCreatorID;
			this.packageCreator = packageCreator;
			this.packageName = packageName;
			this.version = version;
			this.displayVersion = displayVersion;
			this.copyright = copyright;

			// The header and every modification are written to memory first, because the whole
			// buffer must be Huffman-compressed and then scrambled before it can be saved.
			MemoryStream ms = new MemoryStream();
			BinaryWriter bw = new BinaryWriter(ms);

			WriteGuid(bw, packageCreatorID);
			WriteUnicodeString(bw, packageCreator);
			WriteUnicodeString(bw, packageName);
			bw.Write(version);
			WriteUnicodeString(bw, displayVersion);
			WriteUnicodeString(bw, copyright);


			bw.Write(modifications.Length);
			foreach (var modification in modifications) {
				WriteModification(bw, modification);
			}

			bw.BaseStream.Flush();
			// Position, not the MemoryStream buffer length, gives the written size; GetBuffer may
			// return a larger array padded with unused bytes.
			int length = (int)bw.BaseStream.Position;
			bw.Close();

			data = new byte[length];
			Array.Copy(ms.GetBuffer(), 0, data, 0, length);
			// Compression must come before scrambling; the scrambled bytes would look random and
			// no longer compress.
			data = HuffmanCompress(data);
			data = ScrambleData(data);
		}

		private void WriteUnicodeString(BinaryWriter bw, string text) {
			byte[] tdata = Encoding.Unicode.GetBytes(text);
			// The length prefix counts bytes, two per UTF-16 character, and is cut to 16 bits, so
			// texts above 32767 characters get a wrong prefix.
			bw.Write((ushort)tdata.Length);
			bw.Write(tdata);
		}
		private void WriteGuid(BinaryWriter bw, string guid) {
			WriteGuid(bw, new Guid(guid));
		}
		private void WriteGuid(BinaryWriter bw, Guid guid) {
			bw.Write(guid.ToByteArray());
		}

		/// <summary>
		/// Writes a modification to the binary stream.
		/// </summary>
		/// <param name="bw">The binary writer.</param>
		/// <param name="m">The modification to write.</param>
		private void WriteModification(BinaryWriter bw, Modification m) {
			// Flag value 3 marks an airport entry, which is followed by two extra AGENT_NAME
			// strings; every other identifier type gets 1.
			byte flags1 = m.IdentifierType == "AIRPORT" ? (byte)3 : (byte)1;
			bw.Write(flags1);
			WriteAsciiString(bw, m.Identifier);
			if (m.IdentifierType == "AIRPORT") {
				WriteAsciiString(bw, "AGENT_NAME " + m.IdentifierName);
				// Requires a voice keyed "0" on airport modifications; its phrase, upper-cased,
				// becomes the second agent name.
				WriteAsciiString(bw, "AGENT_NAME " + m.Voices["0"].Phrase.ToUpper());
			}
			// The low nibble holds the variation, or 0x0f when none is used; the high nibble holds
			// the voice count, so only counts 0 to 15 survive the shift.
			byte flags2 = 0x0f;
			if (m.UseVariation) {
				flags2 = (byte)m.Variation;
			}
			flags2 |= (byte)(m.Voices.Count << 4);
			bw.Write(flags2);

			foreach (Voice v in m.Voices) {
				WriteVoice(bw, v);
			}
		}

		private void WriteVoice(BinaryWriter bw, Voice v) {
			WriteAsciiString(bw, v.Phrase);
			// The segment count is stored in one byte; more than 255 segments would wrap.
			bw.Write((byte)v.SoundSegments.Count);
			foreach (SoundSegment ss in v.SoundSegments) {
				WriteSoundSegment(bw, ss);
			}
		}

		private void WriteSoundSegment(BinaryWriter bw, SoundSegment ss) {
			WriteAsciiString(bw, ss.Identifier);
			// Each sample position is stored as 20 bits: two low bytes here, plus a shared flags
			// byte with StartSample bits 16-19 in the low nibble and EndSample bits 16-19 in the
			// high nibble. For example StartSample 0x12345 gives bytes 0x45, 0x23 and low nibble
			// 0x1.
			bw.Write((byte)(ss.StartSample & 0xff));
			bw.Write((byte)((ss.StartSample >> 8) & 0xff));
			bw.Write((byte)(ss.EndSample & 0xff));
			bw.Write((byte)((ss.EndSample >> 8) & 0xff));
			byte flags = (byte)((ss.StartSample >> 16) & 0xf);
			flags |= (byte)((ss.EndSample >> 12) & 0xf0);
			bw.Write(flags);
		}

		/// <summary>
		/// Strings seen among the last 16 written are replaced by a one-byte back reference 0x80 |
		/// slot, so the reader must keep the same most-recent-first table in the same order.
		/// </summary>
		private void WriteAsciiString(BinaryWriter bw, string text) {
			for (int i = 0; i < lastSavedStrings.Length; i++) {
				if (lastSavedStrings[i] != null && lastSavedStrings[i] == text) {
					bw.Write((byte)(0x80 | i));
					return;
				}
			}

			// Shifts the table down by one, dropping the oldest entry, so slot 0 always holds the
			// newest string.
			for (int i = 0xF; i > 0; i--) {
				lastSavedStrings[i] = lastSavedStrings[i - 1];
			}
			lastSavedStrings[0] = text;


			// A known keyword before the first space is stored as a type code in place of the
			// word, and only the rest of the text is written.
			string prefix = text;
			if (prefix.IndexOf(' ') >= 0) {
				prefix = prefix.Substring(0, prefix.IndexOf(' '));
			}
			byte type = 0;
			switch (prefix) {
				case "AIRLINE":
					type = 0x2;
					break;
				case "AGENT_NAME":
					type = 0x3;
					break;
				case "AIRPORT":
					type = 0x4;
					break;
				case "ATC_NAME":
					type = 0x5;
					break;
				case "AC_MODEL":
					type = 0x6;
					break;
			}


			if (type != 0) {
				text = text.Substring(text.IndexOf(' ') + 1);
			}


			// Plain strings use a single length byte below 0x80, which keeps them apart from the
			// 0x80 back-reference and 0xc0 typed markers; longer ones switch to typed form with
			// type 1.
			if (type == 0 && text.Length > 0x7F) {
				type = 0x1;
			}

			byte[] bytes = Encoding.ASCII.GetBytes(text);
			if (type > 0) {
				// The typed form also has a one-byte length, so anything above 255 bytes cannot be
				// stored.
				if (bytes.Length > 0xFF) {
					throw new Exception("Unable to save ANSI strings longer than 255 characters");
				}
				bw.Write((byte)(0xc0 | type));
				bw.Write((byte)bytes.Length);
				bw.Write(bytes);
				return;
			} else {
				bw.Write((byte)bytes.Length);
				bw.Write(bytes);
				return;
			}


		}

		/// <summary>
		/// Saves the binary package data to a file.
		/// </summary>
		/// <param name="filename">The filename.</param>
		public void Save(string filename) {
			BinaryWriter bw = new BinaryWriter(new FileStream(filename, FileMode.Create, FileAccess.Write));
			// The file header is four signature bytes and a format byte, then the payload length
			// as a 32-bit little-endian integer.
			bw.Write((byte)'E');
			bw.Write((byte)'V');
			bw.Write((byte)'p');
			bw.Write((byte)'B');
			bw.Write((byte)1);
			bw.Write(data.Length);
			bw.Write(data);
			bw.Close();
		}

		/// <summary>
		/// Scrambles data with a simple stream cipher behind five random bytes.
		/// </summary>
		/// <param name="data">A byte array.</param>
		/// <returns>Scrambled byte array.</returns>
		private static byte[] ScrambleData(byte[] data) {
			// syncronis stream cipher
			ulong c1 = 52845;
			ulong c2 = 22719;
			ulong key = 55665;
			// Five random leading bytes go through the cipher first, so the same payload scrambles
			// differently every time it is saved.
			byte[] encrypt = new byte[data.Length + 5];
			Random r = new Random();
			byte[] randb = new byte[5];
			r.NextBytes(randb);
			randb.CopyTo(encrypt, 0);
			Array.Copy(data, 0, encrypt, 5, data.Length);
			for (int i = 0; i < encrypt.Length; i++) {
				// The key is fed back from the output byte, so each byte depends on all bytes
				// before it; the reader must undo the bytes in order.
				encrypt[i] = (byte)(encrypt[i] ^ (key >> 8));
				key = ((encrypt[i] + key) * c1 + c2);
			}
			return encrypt;
		}

		private class HuffmanEncodingTreeNode {
			private byte data;
			private int count;
			private HuffmanEncodingTreeNode left;
			private HuffmanEncodingTreeNode right;

			public byte Data { get { return data; } }

			private string bits = "";

			public HuffmanEncodingTreeNode(byte data) {
				count = 0;
				this.data = data;
				left = null;
				right = null;
			}

			public HuffmanEncodingTreeNode(HuffmanEncodingTreeNode left, HuffmanEncodingTreeNode right) {
				// Merging two nodes prefixes a 0 to every code in the left subtree and a 1 to
				// every code in the right, so leaf codes are built up from the leaves toward the
				// root.
				count = left.Count + right.Count;
				data = 0;
				this.left = left;
				this.right = right;
				left.InsertBit(false);
				right.InsertBit(true);
			}

			public void IncreaseCount() {
				count++;
			}

			public int Count {
				get {
					return count;
				}
			}

			private void InsertBit(bool bit) {
				if (left == null) {
					bits = (bit ? "1" : "0") + bits;
				} else {
					left.InsertBit(bit);
					right.InsertBit(bit);
				}

			}
			public string Bits {
				get {
					return bits;
				}
			}

			/// <summary>
			/// The tree is written pre-order: bit 1 for an inner node followed by both children,
			/// bit 0 for a leaf followed by its byte value.
			/// </summary>
			public void WriteEncoding(BitWriter bw) {
				if (left != null) {
					bw.WriteBits("1");
					left.WriteEncoding(bw);
					right.WriteEncoding(bw);
				} else {
					bw.WriteBits("0");
					bw.WriteByte(Data);
				}
			}
		}

		/// <summary>
		/// Compresses data via Huffman code.
		/// </summary>
		/// <param name="data">Uncompressed data.</param>
		/// <returns>Compressed data with Huffman code.</returns>
		private static byte[] HuffmanCompress(byte[] data) {
			// Empty input yields only a four-byte zero length and no tree.
			if (data.Length == 0) { return new byte[4]; }

			// Create initial leaf list
			ArrayList nodes = new ArrayList(256);
			// All 256 byte values get a leaf, even ones with zero count, so the tree always has
			// 256 leaves and every byte has a code.
			for (int i = 0; i < 256; i++) {
				nodes.Add(new HuffmanEncodingTreeNode((byte)i));
			}


			// Create an array for quick access to the leave nodes
			HuffmanEncodingTreeNode[] allbytes = (HuffmanEncodingTreeNode[])nodes.ToArray(typeof(HuffmanEncodingTreeNode));

			// Calculate occurences for each byte
			for (int i = 0; i < data.Length; i++) {
				((HuffmanEncodingTreeNode)nodes[(int)data[i]]).IncreaseCount();
			}

			while (nodes.Count > 1) {
				// Search for two lowest
				int smallest = int.MaxValue, secondsmallest = int.MaxValue;
				int i1 = 0, i2 = 0;
				// Finds the two nodes with the lowest counts, i1 and i2, to merge next.
				for (int i = 0; i < nodes.Count; i++) {
					HuffmanEncodingTreeNode hetn = (HuffmanEncodingTreeNode)nodes[i];
					if (smallest > hetn.Count) {
						if (secondsmallest > smallest) {
							secondsmallest = hetn.Count;
							i2 = i;
						} else {
							smallest = hetn.Count;
							i1 = i;
						}
					} else if (secondsmallest > hetn.Count) {
						secondsmallest = hetn.Count;
						i2 = i;
					}
				}
				HuffmanEncodingTreeNode newNode = new HuffmanEncodingTreeNode((HuffmanEncodingTreeNode)nodes[i1], (HuffmanEncodingTreeNode)nodes[i2]);
				// The merged node replaces i1 before i2 is removed, which keeps i1 valid whatever
				// order the two indexes are in.
				nodes[i1] = newNode;
				nodes.RemoveAt(i2);
			}

			// Write tree
			MemoryStream ms = new MemoryStream();
			// The uncompressed length comes first as four little-endian bytes, so the reader knows
			// when to stop decoding despite the padding bits.
			ms.WriteByte((byte)(data.Length & 0xFF));
			ms.WriteByte((byte)((data.Length >> 8) & 0xFF));
			ms.WriteByte((byte)((data.Length >> 16) & 0xFF));
			ms.WriteByte((byte)((data.Length >> 24) & 0xFF));

			BitWriter bw = new BitWriter(ms);
			((HuffmanEncodingTreeNode)nodes[0]).WriteEncoding(bw);
			foreach (byte b in data) {
				bw.WriteBits(allbytes[b].Bits);
			}
			bw.Flush();
			int length = (int)ms.Position;
			ms.Close();
			byte[] result = new byte[length];
			Array.Copy(ms.GetBuffer(), 0, result, 0, length);
			return result;
		}


	}
}
