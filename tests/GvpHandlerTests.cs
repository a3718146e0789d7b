using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace EditVoicepack.Tests
{
	/// <summary>
	/// The voicepack of the simulator stand-in (stubs/make_simulator.py), made once in a temporary
	/// folder.
	/// </summary>
	public class StandInVoicepack : IDisposable
	{
		/// <summary>
		/// Unique temporary folder holding the generated fs and registry trees; Dispose deletes it
		/// and everything in it.
		/// </summary>
		private string directory;
		private string gvpFile;

		public StandInVoicepack()
		{
			// Starts from the folder of the test assembly and climbs parent folders until one
			// holds a stubs folder, where the generator script lives.
			string repository = Path.GetDirectoryName(new Uri(typeof(StandInVoicepack).Assembly.CodeBase).LocalPath);
			while (!Directory.Exists(Path.Combine(repository, "stubs")))
				repository = Path.GetDirectoryName(repository);
			// A hyphen-free GUID in the name keeps folders of separate fixture runs apart.
			directory = Path.Combine(Path.GetTempPath(), "StandInVoicepack-" + Guid.NewGuid().ToString("N"));
			// Each path is quoted so a folder with spaces reaches the script as one argument; the
			// script gets the fs root first, then the registry folder.
			ProcessStartInfo startInfo = new ProcessStartInfo("python3", "\"" + Path.Combine(repository, "stubs/make_simulator.py") + "\" \"" +
				Path.Combine(directory, "fs") + "\" \"" + Path.Combine(directory, "registry") + "\"");
			startInfo.UseShellExecute = false;
			Process process = Process.Start(startInfo);
			// Waits for the script to finish so the generated files exist before the search below.
			process.WaitForExit();
			// Takes the first file in fs/SOUND whose name ends in big.gvp; every test copies from
			// this one path.
			gvpFile = Directory.GetFiles(Path.Combine(directory, "fs/SOUND"), "*big.gvp")[0];
		}

		public string GvpFile
		{
			get { return gvpFile; }
		}

		/// <summary>
		/// The Mono registry folder whose value points at the stand-in simulator folder.
		/// </summary>
		public string RegistryPath
		{
			get { return Path.Combine(directory, "registry"); }
		}

		public void Dispose()
		{
			Directory.Delete(directory, true);
		}
	}

	/// <summary>
	/// Voicepack updates and wave markers, each test on its own copy of the stand-in voicepack.
	/// </summary>
	public class GvpHandlerTests : IClassFixture<StandInVoicepack>, IDisposable
	{
		/// <summary>
		/// Per-test folder, deleted in Dispose; its fs subfolder serves as the simulator root
		/// passed to each GvpHandler.
		/// </summary>
		private string tempDirectory;
		private string fsDirectory;
		private string gvpFile;
		/// <summary>
		/// Counts calls to CancelOnSecondPoll; xUnit builds a new instance for each test, so the
		/// count starts at zero every time.
		/// </summary>
		private int cancelPolls = 0;

		public GvpHandlerTests(StandInVoicepack standIn)
		{
			tempDirectory = Path.Combine(Path.GetTempPath(), "GvpHandlerTests-" + Guid.NewGuid().ToString("N"));
			fsDirectory = Path.Combine(tempDirectory, "fs");
			Directory.CreateDirectory(Path.Combine(fsDirectory, "SOUND"));
			gvpFile = Path.Combine(Path.Combine(fsDirectory, "SOUND"), Path.GetFileName(standIn.GvpFile));
			File.Copy(standIn.GvpFile, gvpFile);
		}

		public void Dispose()
		{
			Directory.Delete(tempDirectory, true);
		}

		[Fact]
		public void UpdateWithOneModificationWritesItsPhraseAndSoundForEachVoice()
		{
			GvpHandler original = new GvpHandler(gvpFile, fsDirectory);
			Modification modification = NewModification(original, "AIRLINE TESTAIR");

			// false selects the plain update, which rewrites gvpFile in place, with original as
			// the source of the existing entries.
			GvpHandler.UpdateGvpFile(false, original, gvpFile, fsDirectory, new Modification[] {modification});

			// Read without the trailing header copy, which would otherwise make the handler show
			// the entries from before the update.
			GvpHandler updated = ReadAsSimulator(gvpFile);
			GvpIdentifier added = updated.IdentifierCollection["AIRLINE TESTAIR"];
			for (int voiceIndex = 0; voiceIndex < original.VoiceCollection.Count; voiceIndex++)
			{
				// Voices is looked up by voice name, so each voice of the modification is matched
				// to its column in the file.
				Voice voice = modification.Voices[original.VoiceCollection[voiceIndex]];
				Assert.Equal(voice.Phrase, added[0][voiceIndex].Phrase);
				// The stored sound must equal a fresh GetAdpcmData result for the same segments,
				// name and markers, so the encoding has to be repeatable.
				Assert.Equal(original.GetAdpcmData(voice.SoundSegments, voice.Name, voice.WaveMarkers), added[0][voiceIndex].WaveFileData);
			}
			// Every original identifier keeps identical phrases and sound bytes beside the added
			// one.
			AssertSameEntries(original, updated, true);
		}

		[Fact]
		public void UpdateWithNoModificationsRestoresTheOriginalEntries()
		{
			GvpHandler original = new GvpHandler(gvpFile, fsDirectory);
			// A first update adds TESTAIR, so the second one has something to take out.
			GvpHandler.UpdateGvpFile(false, original, gvpFile, fsDirectory, new Modification[] {NewModification(original, "AIRLINE TESTAIR")});

			// An empty modification list rewrites the file back to the entries of the original
			// handler.
			GvpHandler.UpdateGvpFile(false, original, gvpFile, fsDirectory, new Modification[0]);

			GvpHandler restored = new GvpHandler(gvpFile, fsDirectory);
			// The indexer gives null for an identifier that is not in the file.
			Assert.Null(restored.IdentifierCollection["AIRLINE TESTAIR"]);
			Assert.Equal(original.IdentifierCollection.Count, restored.IdentifierCollection.Count);
			AssertSameEntries(original, restored, true);
		}

		[Fact]
		public void UpdateWithAnAirportWritesAliasesThatReadBack()
		{
			GvpHandler original = new GvpHandler(gvpFile, fsDirectory);
			GvpHandler.UpdateGvpFile(false, original, gvpFile, fsDirectory, new Modification[] {NewModification(original, "AIRPORT KXYZ")});

			GvpHandler updated = ReadAsSimulator(gvpFile);
			GvpIdentifier airport = updated.IdentifierCollection["AIRPORT KXYZ"];
			Assert.NotNull(airport);
			// Assert.Same: the agent name key must reach the very same GvpIdentifier object as the
			// airport key, not an equal copy.
			Assert.Same(airport, updated.IdentifierCollection["AGENT_NAME KXYZ"]);
			AssertSameEntries(original, updated, true);
		}

		[Fact]
		public void CancelledUpdateLeavesTheFileAsItWas()
		{
			// Raw bytes are captured before any handler opens the file.
			byte[] before = File.ReadAllBytes(gvpFile);
			GvpHandler original = new GvpHandler(gvpFile, fsDirectory);
			Modification[] modifications = new Modification[] {
				NewModification(original, "AIRLINE TESTAIR"), NewModification(original, "AIRLINE OTHERAIR")};

			// With two modifications the cancel callback is polled at least twice; it answers
			// false first, then true.
			GvpHandler.UpdateGvpFile(false, original, gvpFile, fsDirectory, modifications,
				new GvpProgressDelegate(IgnoreProgress), new GvpCancelRequestedDelegate(CancelOnSecondPoll));

			// Byte-for-byte equality: a cancelled update must leave the file unwritten.
			Assert.Equal(before, File.ReadAllBytes(gvpFile));
			Assert.Null(new GvpHandler(gvpFile, fsDirectory).IdentifierCollection["AIRLINE TESTAIR"]);
		}

		[Fact]
		public void MarkersSurviveWriteAndRead()
		{
			GvpHandler handler = new GvpHandler(gvpFile, fsDirectory);
			Voice voice = NewModification(handler, "AIRLINE TESTAIR").Voices[handler.VoiceCollection[0]];
			WaveMarkerCollection markers = new WaveMarkerCollection();
			// Added out of order (120, then 35); after the write and read they come back sorted by
			// position.
			markers.Add(new WaveMarker(120, "flight"));
			markers.Add(new WaveMarker(35, "airline"));

			WaveFile waveFile = new WaveFile(handler.GetAdpcmData(voice.SoundSegments, voice.Name, markers));

			Assert.Equal(2, waveFile.WaveMarkers.Count);
			Assert.Equal(35u, waveFile.WaveMarkers[0].Position);
			Assert.Equal("airline", waveFile.WaveMarkers[0].Name);
			Assert.Equal(120u, waveFile.WaveMarkers[1].Position);
			Assert.Equal("flight", waveFile.WaveMarkers[1].Name);
		}

		[Fact]
		public void EncodedSoundDecodesCloseToItsSamples()
		{
			GvpHandler handler = new GvpHandler(gvpFile, fsDirectory);
			// First variation, first voice of a known identifier supplies the sample source.
			WaveFile source = new WaveFile(handler.IdentifierCollection["AIRLINE SPEEDBIRD"][0][0].WaveFileData);
			short[] samples = source.GetRawData();

			// The source samples are encoded at their own rate and then decoded again for
			// comparison.
			short[] decoded = new WaveFile(WaveFile.GetAdpcmWaveData(source.SamplesPerSec, samples)).GetRawData();

			// The decoder rebuilds each sample to within about one step; on average that stays well
			// under a twentieth of the sound's peak.
			long errorSum = 0;
			int peak = 0;
			for (int i = 0; i < samples.Length; i++)
			{
				errorSum += Math.Abs(decoded[i] - samples[i]);
				peak = Math.Max(peak, Math.Abs((int) samples[i]));
			}
			// Integer division on both sides: with a peak of 8000 the mean absolute error may be
			// at most 400.
			Assert.InRange(errorSum / samples.Length, 0, peak / 20);
		}

		[Fact]
		public void AcceleratedUpdateWritesTheAcceleratedFileAndKeepsTheOriginal()
		{
			// The calls MainForm makes when the user turns acceleration on.
			byte[] before = File.ReadAllBytes(gvpFile);
			string acceleratedFile = Path.Combine(Path.GetDirectoryName(gvpFile), "Evp_Accelerated.gvp");
			GvpHandler.CreateIncreasedSpeedGvpFile(gvpFile, acceleratedFile, fsDirectory, null, null);
			// The original moves aside under the .evpOrg suffix; the handler on that file, hidden,
			// is the source for every later update.
			File.Move(gvpFile, gvpFile + ".evpOrg");
			new GvpHandler(acceleratedFile, fsDirectory);
			GvpHandler hidden = new GvpHandler(gvpFile + ".evpOrg", fsDirectory);
			// true with an empty list: the accelerated mode run against the hidden file's own
			// path.
			GvpHandler.UpdateGvpFile(true, hidden, hidden.FileName, fsDirectory, new Modification[0]);
			Modification modification = NewModification(hidden, "AIRLINE TESTAIR");

			// Source stays the hidden original while the target is the accelerated file.
			GvpHandler.UpdateGvpFile(true, hidden, acceleratedFile, fsDirectory, new Modification[] {modification}, null, null);

			// The hidden original must still match, byte for byte, the file as it was before
			// acceleration.
			Assert.Equal(before, File.ReadAllBytes(hidden.FileName));
			GvpHandler accelerated = ReadAsSimulator(acceleratedFile);
			// false: the accelerated sounds are PCM and no longer equal the ADPCM originals, so
			// only phrases are compared.
			AssertSameEntries(hidden, accelerated, false);
			for (int voiceIndex = 0; voiceIndex < hidden.VoiceCollection.Count; voiceIndex++)
			{
				Voice voice = modification.Voices[hidden.VoiceCollection[voiceIndex]];
				GvpSoundAndPhrase added = accelerated.IdentifierCollection["AIRLINE TESTAIR"][0][voiceIndex];
				WaveFile adpcm = new WaveFile(hidden.GetAdpcmData(voice.SoundSegments, voice.Name, voice.WaveMarkers));
				Assert.Equal(voice.Phrase, added.Phrase);
				// PCM: format 1, two bytes per sample.
				Assert.Equal(1, BitConverter.ToInt16(added.WaveFileData, 20));
				// Offset 40 is the data size in a canonical 44-byte WAVE header: one 16-bit sample
				// per ADPCM sample, so 210 samples give 420 bytes.
				Assert.Equal(adpcm.SampleLength * 2, BitConverter.ToUInt32(added.WaveFileData, 40));
			}
		}

		/// <summary>
		/// The simulator reads the header at the start of the file. GvpHandler prefers the copy an
		/// update leaves at the end, which still describes the entries from before the update, so
		/// the entries the simulator sees are read from a copy without it.
		/// </summary>
		private GvpHandler ReadAsSimulator(string file)
		{
			byte[] data = File.ReadAllBytes(file);
			string copy = Path.Combine(tempDirectory, "simulator-view.gvp");
			FileStream stream = new FileStream(copy, FileMode.Create);
			// Leaves out the last 100 bytes, the header copy an update appends, so the handler
			// falls back to the header at the start.
			stream.Write(data, 0, data.Length - 100);
			stream.Close();
			return new GvpHandler(copy, fsDirectory);
		}

		/// <summary>
		/// A modification that gives each voice a phrase, a part of a sound of AIRLINE SPEEDBIRD and a
		/// marker.
		/// </summary>
		private Modification NewModification(GvpHandler handler, string identifier)
		{
			Modification modification = new Modification();
			modification.Identifier = identifier;
			for (int voiceIndex = 0; voiceIndex < handler.VoiceCollection.Count; voiceIndex++)
			{
				Voice voice = new Voice();
				voice.Name = handler.VoiceCollection[voiceIndex];
				// Phrases such as airline testair 0 differ per voice, so a voice written to the
				// wrong column shows up.
				voice.Phrase = identifier.ToLower() + " " + voiceIndex;
				SoundSegment segment = new SoundSegment();
				segment.Identifier = "AIRLINE SPEEDBIRD";
				segment.StartSample = 100;
				// Voice 0 takes samples 100 to 300, voice 1 100 to 310, and so on, so each voice's
				// sound has its own length.
				segment.EndSample = (uint)(300 + voiceIndex * 10);
				voice.SoundSegments.Add(segment);
				// One marker at sample 50 per voice, carried into GetAdpcmData by the tests that
				// compare sounds.
				voice.WaveMarkers.Add(new WaveMarker(50, "airline"));
				modification.Voices.Add(voice);
			}
			return modification;
		}

		/// <summary>
		/// Every identifier of expected is in actual with the same phrases, and with the same sounds
		/// when compareSounds is set.
		/// </summary>
		private void AssertSameEntries(GvpHandler expected, GvpHandler actual, bool compareSounds)
		{
			// Only the identifiers of expected are walked, so extra ones in actual, such as an
			// added entry, pass.
			foreach (GvpIdentifier identifier in expected.IdentifierCollection)
			{
				GvpIdentifier same = actual.IdentifierCollection[identifier.Text];
				Assert.Equal(identifier.Count, same.Count);
				for (int variation = 0; variation < identifier.Count; variation++)
				{
					// The voice count comes from expected; both handlers read voicepacks with the
					// same voices.
					for (int voiceIndex = 0; voiceIndex < expected.VoiceCollection.Count; voiceIndex++)
					{
						Assert.Equal(identifier[variation][voiceIndex].Phrase, same[variation][voiceIndex].Phrase);
						if (compareSounds)
							Assert.Equal(identifier[variation][voiceIndex].WaveFileData, same[variation][voiceIndex].WaveFileData);
					}
				}
			}
		}

		private void IgnoreProgress(string actionText, int progressPercentage)
		{
		}

		private bool CancelOnSecondPoll()
		{
			cancelPolls++;
			// false on the first poll, true from the second on.
			return cancelPolls > 1;
		}
	}
}
