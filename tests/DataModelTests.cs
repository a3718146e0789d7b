/*
 * Tests of the voicepack data model, driven through LocalDataStorage. Each DataModelTests instance
 * copies the shipped data file and its schema into a new temp directory, and Dispose deletes it,
 * so a test can save over the file without touching the shipped copy. NewModification builds a
 * complete modification that the tests add to a loaded storage before checking round trips, schema
 * refusal, include-state inheritance, dirty flags, the flat group tree, deleted-group ids, the
 * missing-data validator and cloning. RequestTimeZoneTests changes the process time zone, so it
 * sits in a collection that runs without parallelization.
 */
using System;
using System.IO;
using Xunit;

namespace EditVoicepack.Tests
{
	/// <summary>
	/// The data file, the include states and the validators, through LocalDataStorage as the program uses it.
	/// </summary>
	public class DataModelTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for every test, so the fresh GUID gives each test its own
		/// directory.
		/// </summary>
		private readonly string dir = Path.Combine(Path.GetTempPath(), "evp-data-" + Guid.NewGuid().ToString("N"));

		public DataModelTests()
		{
			Directory.CreateDirectory(dir);
			string shipped = AppDomain.CurrentDomain.BaseDirectory;
			File.Copy(Path.Combine(shipped, "EditVoicepackData.xsd"), Path.Combine(dir, "EditVoicepackData.xsd"));
			File.Copy(Path.Combine(shipped, "EditVoicepackData.xml"), Path.Combine(dir, "EditVoicepackData.xml"));
		}

		public void Dispose()
		{
			Directory.Delete(dir, true);
		}

		private string DataFile { get { return Path.Combine(dir, "EditVoicepackData.xml"); } }

		/// <summary>
		/// One voice per LocalDataStorage.NumberOfVoices, named "Voice 0", "Voice 1" and so on,
		/// each with the same phrase, one segment ending at sample 100 and a "start" marker at
		/// position 10. The tests look voices up by these names, such as "Voice 3".
		/// </summary>
		private static Modification NewModification(string identifier, Group group, string phrase)
		{
			Modification m = new Modification();
			m.Identifier = identifier;
			for (int i = 0; i < LocalDataStorage.NumberOfVoices; i++)
			{
				Voice voice = new Voice();
				voice.Name = "Voice " + i;
				voice.Phrase = phrase;
				SoundSegment segment = new SoundSegment();
				segment.Identifier = "AIRLINE SPEEDBIRD";
				segment.EndSample = 100;
				voice.SoundSegments.Add(segment);
				voice.WaveMarkers.Add(new WaveMarker(10, "start"));
				m.Voices.Add(voice);
			}
			m.GroupReferences.Add(new GroupReference(group));
			return m;
		}

		[Fact]
		public void ShippedDataFileLoadsSavesAndReloadsTheSame()
		{
			LocalDataStorage lds = LocalDataStorage.DeSerialize(DataFile, 10);
			// The group is found from an identifier with the group's prefix, and the test then
			// checks its name.
			Group airlines = lds.GroupsRoot.LocateMatchingCustomGroup("AIRLINE X");
			Assert.Equal("Airlines", airlines.Name);
			foreach (string prefix in new string[] { "AGENT_NAME", "AIRPORT", "ATC_NAME", "AC_MODEL" })
				Assert.NotNull(lds.GroupsRoot.LocateMatchingCustomGroup(prefix + " X"));

			Modification m = NewModification("AIRLINE NEWAIR", airlines, "Newair");
			m.IgnoredValidations = new string[] { "Duplicate" };
			lds.Modifications.Add(m);
			lds.DiviatingCallsigns.Add(new DiviatingCallsign("NEWAIR", "NEWBIRD"));
			// This first saved text is the baseline. Saving the reloaded storage must give the
			// same text, so any field lost or reordered in a load and save fails the check at the
			// end.
			lds.Serialize(DataFile);
			string first = File.ReadAllText(DataFile);

			LocalDataStorage reloaded = LocalDataStorage.DeSerialize(DataFile, 10);
			Modification back = reloaded.Modifications[m.GuidId];
			Assert.Equal("Newair", back.Voices["Voice 3"].Phrase);
			Assert.Equal((uint) 10, back.Voices["Voice 3"].WaveMarkers[0].Position);
			Assert.Equal(new string[] { "Duplicate" }, back.IgnoredValidations);
			// Assert.Same checks that the reloaded reference points to the group object in the
			// reloaded tree, not to another object.
			Assert.Same(reloaded.GroupsRoot.LocateMatchingCustomGroup("AIRLINE X"), back.GroupReferences[0].Group);
			reloaded.Serialize(DataFile);
			Assert.Equal(first, File.ReadAllText(DataFile));
		}

		[Fact]
		public void FileBreakingTheSchemaIsRefused()
		{
			// The value "sometimes" breaks the schema. The load then throws, with a
			// FileLoadException as its inner exception.
			File.WriteAllText(DataFile, File.ReadAllText(DataFile).Replace("included=\"include\"", "included=\"sometimes\""));
			Exception e = Assert.ThrowsAny<Exception>(delegate { LocalDataStorage.DeSerialize(DataFile, 10); });
			Assert.IsType<FileLoadException>(e.InnerException);
		}

		[Fact]
		public void IncludeStatesDecideIncludedModifications()
		{
			LocalDataStorage lds = LocalDataStorage.DeSerialize(DataFile, 10);
			Group airlines = lds.GroupsRoot.LocateMatchingCustomGroup("AIRLINE X");
			Group custom = lds.GroupsRoot[0];
			Modification inherits = NewModification("AIRLINE ONE", airlines, "One");
			Modification always = NewModification("AIRLINE TWO", airlines, "Two");
			Modification excluded = NewModification("AIRLINE THREE", airlines, "Three");
			always.IncludedState = IncludedStates.Included;
			excluded.IncludedState = IncludedStates.Excluded;
			lds.Modifications.Add(inherits);
			lds.Modifications.Add(always);
			lds.Modifications.Add(excluded);
			// Places the three new modifications in the airlines group, as the count of 3 checks.
			lds.ResetGroupAssignment();
			Assert.Equal(3, airlines.Modifications.Count);

			// The modification left to inherit follows its group, and the Excluded one drops out.
			// Sorted makes the check independent of the storage's order.
			Assert.Equal(new Modification[] { inherits, always }, Sorted(lds.IncludedModifications));

			// The top group excluded: its sub-groups follow it, a modification set to Included stays.
			int changes = 0;
			// This counts IncludeStateChanged on the inheriting modification. Excluding the top
			// group changes its effective state once, though its own state is never set.
			inherits.IncludeStateChanged += delegate { changes++; };
			custom.IncludedState = IncludedStates.Excluded;
			Assert.False(airlines.IsIncluded);
			Assert.Equal(1, changes);
			Assert.Equal(new Modification[] { always }, lds.IncludedModifications);

			// The sub-group included on its own brings its modifications back.
			airlines.IncludedState = IncludedStates.Included;
			Assert.Equal(new Modification[] { inherits, always }, Sorted(lds.IncludedModifications));
		}

		/// <summary>
		/// Sorts in place by identifier, so "AIRLINE ONE" comes before "AIRLINE TWO".
		/// </summary>
		private static Modification[] Sorted(Modification[] modifications)
		{
			Array.Sort(modifications, delegate(Modification a, Modification b) { return a.Identifier.CompareTo(b.Identifier); });
			return modifications;
		}

		[Fact]
		public void UpdateVoicepackDirtyFollowsTheKindOfChange()
		{
			LocalDataStorage lds = LocalDataStorage.DeSerialize(DataFile, 10);
			// SetDirty(false) marks only the data file dirty, and Serialize clears only that flag.
			// The update flag set by SetDirty(true) survives Serialize and is cleared only by
			// ClearUpdateVoicepackDirty.
			lds.SetDirty(false);
			Assert.True(lds.Dirty);
			Assert.False(lds.UpdateVoicepackDirty);
			lds.Serialize(DataFile);
			Assert.False(lds.Dirty);
			lds.SetDirty(true);
			Assert.True(lds.UpdateVoicepackDirty);
			lds.Serialize(DataFile);
			Assert.True(lds.UpdateVoicepackDirty);
			lds.ClearUpdateVoicepackDirty();
			Assert.False(lds.UpdateVoicepackDirty);
		}

		[Fact]
		public void GroupsSerializableRebuildsTheTreeById()
		{
			LocalDataStorage lds = LocalDataStorage.DeSerialize(DataFile, 10);
			GroupFlatSerializable[] flat = lds.GroupsSerializable;
			Assert.Equal(8, flat.Length);
			Group models = lds.GroupsRoot.LocateMatchingCustomGroup("AC_MODEL X");
			// The path runs from the top group down to the group itself.
			Assert.Equal(new string[] { "Custom", "Aircrafts", "Aircraft Models" }, Names(lds.GroupsRoot.Items.GetPathToGroup(models.GuidId)));

			// Replaced by a group of the same id that sits at the top level.
			Group replacement = new Group();
			replacement.GuidId = models.GuidId;
			replacement.Name = "Models";
			for (int i = 0; i < flat.Length; i++)
				if (flat[i].Group == models)
					flat[i] = new GroupFlatSerializable(replacement, null);
			// The setter rebuilds the tree from the parent ids. The replacement has a null parent,
			// so it lands at the top level and its path is just "Models". The flat count stays 8
			// because it took the old group's place.
			lds.GroupsSerializable = flat;
			Assert.Equal(new string[] { "Models" }, Names(lds.GroupsRoot.Items.GetPathToGroup(models.GuidId)));
			Assert.Equal(8, lds.GroupsSerializable.Length);
		}

		private static string[] Names(Group[] groups)
		{
			string[] names = new string[groups.Length];
			for (int i = 0; i < groups.Length; i++)
				names[i] = groups[i].Name;
			return names;
		}

		[Fact]
		public void DeletedGroupsGiveBackTheirIdsAndAreFoundById()
		{
			LocalDataStorage lds = LocalDataStorage.DeSerialize(DataFile, 10);
			GroupFlatSerializable[] flat = lds.GroupsSerializable;
			foreach (GroupFlatSerializable g in flat)
				lds.DeletedGroups.Add(g.Group);
			// BinarySearch needs the sorted order. It works with a GuidId because
			// DeletedGroup.CompareTo accepts either type and compares id texts ordinally.
			lds.DeletedGroups.Sort();
			foreach (GroupFlatSerializable g in flat)
				Assert.True(lds.DeletedGroups.BinarySearch(g.Group.GuidId) >= 0);
			Assert.True(lds.DeletedGroups.BinarySearch(GuidId.NewGuid()) < 0);
			// After sorting, the last entry holds the greatest id text. ReuseGuidId hands that id
			// back and removes the entry, so the count drops by one.
			GuidId last = lds.DeletedGroups[flat.Length - 1].GuidId;
			Assert.Equal(last, lds.DeletedGroups.ReuseGuidId());
			Assert.Equal(flat.Length - 1, lds.DeletedGroups.Count);
		}

		[Fact]
		public void MissingDataValidatorFlagsOnlyTheIncompleteModification()
		{
			LocalDataStorage lds = LocalDataStorage.DeSerialize(DataFile, 10);
			Group airlines = lds.GroupsRoot.LocateMatchingCustomGroup("AIRLINE X");
			Modification good = NewModification("AIRLINE GOOD", airlines, "Good");
			Modification bad = NewModification("AIRLINE [NEW]", airlines, "Bad");
			// The "[NEW]" identifier and one voice with an empty phrase make up the single
			// violation the validator reports. The complete modification gets null.
			bad.Voices["Voice 4"].Phrase = "";
			Assert.Null(ValidatorMissingData.Validate(good));
			Validator v = ValidatorMissingData.Validate(bad);
			Assert.Equal("Missing identifier and phrase.", v.Text);

			// An ignored violation is no longer active, so the modification shows no error.
			bad.ValidationViolations = new Validator[] { v };
			Assert.True(bad.ValidationError);
			// Putting the violation's code in IgnoredValidations is enough to clear
			// ValidationError. The violation itself stays in the list.
			bad.IgnoredValidations = new string[] { v.Code };
			Assert.False(bad.ValidationError);
		}

		[Fact]
		public void CopyKeepsVoicesNotSetYet()
		{
			Modification m = new Modification();
			m.Identifier = "AIRLINE NEWAIR";
			Voice voice = new Voice();
			voice.Name = "Voice 3";
			voice.Phrase = "Newair";
			m.Voices.Add(voice);
			// The copy answers "Voice 4", which was never added, with an empty name instead of
			// failing.
			Modification copy = m.Clone();
			Assert.Equal("Newair", copy.Voices["Voice 3"].Phrase);
			Assert.Equal("", copy.Voices["Voice 4"].Name);
		}
	}

	/// <summary>
	/// Tests that change the time zone of the tests' process run alone, after the others.
	/// </summary>
	[CollectionDefinition("Time zone", DisableParallelization = true)]
	public class TimeZoneCollection
	{
	}

	/// <summary>
	/// TZ is shared by the whole process, so this test runs in the collection that turns off
	/// parallel runs.
	/// </summary>
	[Collection("Time zone")]
	public class RequestTimeZoneTests
	{
		[Fact]
		public void UnreviewedUploadRequestReadsBackBehindUtc()
		{
			// The upload server's request store, written and read where the time zone is behind UTC.
			string zone = Environment.GetEnvironmentVariable("TZ");
			// The zone is behind UTC. ClearCachedData makes TimeZoneInfo read the new TZ, and the
			// finally block puts back the old value.
			Environment.SetEnvironmentVariable("TZ", "America/New_York");
			TimeZoneInfo.ClearCachedData();
			try
			{
				Request request = new Request();
				// A new request's time is passed through its own text form and back. It must come
				// back as DateTime.MinValue, not shifted by the zone.
				request.StateChangeTimeText = request.StateChangeTimeText;
				Assert.Equal(DateTime.MinValue, request.StateChangeTime);
			}
			finally
			{
				Environment.SetEnvironmentVariable("TZ", zone);
				TimeZoneInfo.ClearCachedData();
			}
		}
	}
}
