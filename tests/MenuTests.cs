using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace EditVoicepack.Tests
{
	/// <summary>
	/// The jobs of the File and Tools menus, through MainForm's handlers as the menus call them. Each
	/// test has its own stand-in simulator and data file. (Help > User's Guide and Homepage are left
	/// out: Process.Start of a document or URL does not run the opener under this machine's Mono.)
	/// </summary>
	public class MenuTests : IDisposable
	{
		/// <summary>
		/// Unique to each test instance; Dispose deletes it along with everything the program wrote
		/// there.
		/// </summary>
		private string folder = Path.Combine(Path.GetTempPath(), "evp-menu-" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// The data file beside the test binaries; WriteData and the comparisons start from it.
		/// </summary>
		private string shippedData = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EditVoicepackData.xml");
		/// <summary>
		/// Untouched copy of the generated voicepack, used for byte comparisons after updates,
		/// cancels and restores.
		/// </summary>
		private string originalGvp;

		public MenuTests()
		{
			// Climbs from the binaries folder until a parent holds the stubs folder with the
			// generator script.
			string repository = AppDomain.CurrentDomain.BaseDirectory;
			while (!Directory.Exists(Path.Combine(repository, "stubs")))
				repository = Path.GetDirectoryName(repository);
			ProcessStartInfo startInfo = new ProcessStartInfo("python3", "\"" + Path.Combine(repository, "stubs/make_simulator.py") + "\" \"" +
				Path.Combine(folder, "fs") + "\" \"" + Path.Combine(folder, "registry") + "\"");
			startInfo.UseShellExecute = false;
			// Waits so the fs and registry trees exist before the voicepack is copied below.
			Process.Start(startInfo).WaitForExit();
			// tmp becomes the run's TMPDIR; the previous-version test places its file there.
			Directory.CreateDirectory(Path.Combine(folder, "tmp"));
			originalGvp = Path.Combine(folder, "original.gvp");
			File.Copy(GvpFile, originalGvp);
		}

		public void Dispose()
		{
			Directory.Delete(folder, true);
		}

		private string GvpFile
		{
			get { return Path.Combine(folder, "fs/SOUND/evpstandin_big.gvp"); }
		}

		private string DataFile
		{
			get { return Path.Combine(folder, "EditVoicepackData.xml"); }
		}

		/// <summary>
		/// The run's temporary files (PreviousVersionDataFile) and Mono's settings (the file dialog's
		/// last folder) stay in the test's folder.
		/// </summary>
		private ProgramRun.Outcome Drive(string step, params string[] environment)
		{
			// Four fixed entries come first, then the caller's flat name, value pairs: Drive("X",
			// "EVP_TEST_ANSWER", "No") gives six entries.
			string[] all = new string[environment.Length + 4];
			all[0] = "TMPDIR";
			all[1] = Path.Combine(folder, "tmp");
			all[2] = "HOME";
			all[3] = folder;
			environment.CopyTo(all, 4);
			// GetType() tells ProgramRun which class holds the step method named by step.
			return ProgramRun.Drive(folder, Path.Combine(folder, "registry"), GetType(), step, all);
		}

		/// <summary>
		/// A modification whose every voice has the phrase and a part of a sound of AIRLINE SPEEDBIRD.
		/// </summary>
		private static Modification NewModification(string identifier, string phrase, IncludedStates state)
		{
			Modification modification = new Modification();
			modification.Identifier = identifier;
			modification.Author = "Tests";
			modification.Comment = phrase + " (Testland)";
			modification.IncludedState = state;
			for (int i = 0; i < 10; i++)
			{
				Voice voice = new Voice();
				voice.Name = "Voice " + i;
				voice.Phrase = phrase;
				SoundSegment segment = new SoundSegment();
				segment.Identifier = "AIRLINE SPEEDBIRD";
				segment.StartSample = 100;
				// EndSample runs from 400 for voice 0 to 490 for voice 9.
				segment.EndSample = (uint) (400 + 10 * i);
				voice.SoundSegments.Add(segment);
				modification.Voices.Add(voice);
			}
			return modification;
		}

		/// <summary>
		/// The shipped data file with the modifications added to their custom groups, as the program's
		/// data file of the run.
		/// </summary>
		private void WriteData(params Modification[] modifications)
		{
			LocalDataStorage data = LocalDataStorage.DeSerialize(shippedData, 10);
			foreach (Modification modification in modifications)
			{
				// Each modification is referenced from the custom group whose prefix matches its
				// identifier; AIRLINE NEWAIR goes under Airlines.
				modification.GroupReferences.Add(new GroupReference(data.GroupsRoot.LocateMatchingCustomGroup(modification.Identifier)));
				data.Modifications.Add(modification);
			}
			// Written to the test folder's data file, which the run then loads.
			data.Serialize(DataFile);
		}

		/// <summary>
		/// The voicepack as the simulator reads it (through a copy): from the header at its start, not
		/// from the copy of the original header that an update leaves at its end.
		/// </summary>
		private static GvpHandler ReadAsSimulator(string file, string copy)
		{
			byte[] data = File.ReadAllBytes(file);
			FileStream stream = new FileStream(copy, FileMode.Create);
			// The last 100 bytes are the header copy an update appends; leaving them out makes the
			// handler use the header at the start.
			stream.Write(data, 0, data.Length - 100);
			stream.Close();
			return new GvpHandler(copy, Path.GetDirectoryName(file));
		}

		// Steps: they run in the program's process.

		private static Group Airlines()
		{
			// Any identifier with the AIRLINE prefix finds the Airlines group; AIRLINE X serves
			// only as that key.
			return MainForm.LocalDataStorage.GroupsRoot.LocateMatchingCustomGroup("AIRLINE X");
		}

		/// <summary>
		/// A change as the tree makes it: the Airlines group included or excluded.
		/// </summary>
		private static void SetAirlines(ProgramRun run, IncludedStates state)
		{
			// Runs on the UI thread, which owns the tree and data; SetDirty(true) marks the
			// change, and the tests expect the title to gain its star from it.
			run.OnUiThread(delegate {
				Airlines().IncludedState = state;
				MainForm.LocalDataStorage.SetDirty(true);
				return null;
			});
		}

		private static string TitleAndSave(ProgramRun run)
		{
			// Gives a string such as EditVoicepack* True: the window title, then whether File >
			// Save is enabled.
			return (string) run.OnUiThread(delegate { return run.MainForm.Text + " " + ((MenuItem) run.Field("menuItemSave")).Enabled; });
		}

		/// <summary>
		/// Clicks the menu item without waiting for its handler, which may open dialogs.
		/// </summary>
		private static IAsyncResult Click(ProgramRun run, string menuItem)
		{
			// BeginInvoke queues the click and returns at once, so this thread stays free to
			// answer the dialogs the handler opens; Wait polls the returned IAsyncResult.
			return run.MainForm.BeginInvoke(new MethodInvoker(((MenuItem) run.Field(menuItem)).PerformClick));
		}

		/// <summary>
		/// Clicks the menu item and waits until its work (on a thread of its own) is done.
		/// </summary>
		private static void ClickAndWait(ProgramRun run, string menuItem)
		{
			// PerformClick runs to its end on the UI thread; WaitUntilReady then waits for the
			// background work it started.
			run.OnUiThread(delegate { ((MenuItem) run.Field(menuItem)).PerformClick(); return null; });
			run.WaitUntilReady();
		}

		private static void Wait(IAsyncResult handler)
		{
			// Polls every 100 ms, at most 600 times, so about a minute before the timeout.
			for (int i = 0; i < 600 && !handler.IsCompleted; i++)
				Thread.Sleep(100);
			if (!handler.IsCompleted)
				throw new TimeoutException("The handler did not return.");
		}

		// File > Save

		[Fact]
		public void SaveWritesTheDataFileThatTheNextStartShowsAndTheTitleFollowsDirty()
		{
			ProgramRun.Outcome outcome = Drive("ChangeAndSave");
			// Clean with Save disabled at start, dirty with Save enabled after the change, clean
			// again after Save.
			Assert.Equal("EditVoicepack False|EditVoicepack* True|EditVoicepack False", outcome.Result);
			// A second run reads the saved data file and finds Airlines still excluded.
			Assert.Equal("Excluded", Drive("AirlinesState").Result);
		}

		public static string ChangeAndSave(ProgramRun run)
		{
			run.WaitUntilReady();
			string states = TitleAndSave(run);
			SetAirlines(run, IncludedStates.Excluded);
			states += "|" + TitleAndSave(run);
			ClickAndWait(run, "menuItemSave");
			states += "|" + TitleAndSave(run);
			run.Close();
			return states;
		}

		public static string AirlinesState(ProgramRun run)
		{
			run.WaitUntilReady();
			string state = Airlines().IncludedState.ToString();
			run.Close();
			return state;
		}

		// File > Create Backup, File > Restore Backup

		[Fact]
		public void BackupKeepsTheDataDirtyAndRestoreComesAfterTheSavePrompt()
		{
			string shipped = File.ReadAllText(shippedData);
			// Away from the program's folder, where the schema of the data file is.
			Directory.CreateDirectory(Path.Combine(folder, "backups"));
			ProgramRun.Outcome outcome = Drive("BackupChangeRestore");
			Assert.Equal("EditVoicepack* True|Excluded EditVoicepack* True", outcome.Result);
			// The first recorded message box is the save prompt raised by Restore Backup.
			Assert.StartsWith("Save before proceding?", (string) outcome.Messages[0]);
			// The backup carries the Excluded state that was set before it was made.
			Assert.Contains("name=\"Airlines\" comment=\"Additional and changed airlines.\" identifierprefix=\"AIRLINE\" included=\"exclude\"",
				File.ReadAllText(Path.Combine(folder, "backups/saved.evpbackup")));
			// "No" at the prompts: the data file is as it was.
			Assert.Equal(shipped, File.ReadAllText(DataFile));
		}

		public static string BackupChangeRestore(ProgramRun run)
		{
			run.WaitUntilReady();
			SetAirlines(run, IncludedStates.Excluded);
			IAsyncResult backup = Click(run, "menuItemCreateBackup");
			// Answers the backup's save dialog while the queued handler waits in it.
			run.ChooseFiles("backups/saved.evpbackup");
			Wait(backup);
			run.WaitUntilReady();
			// Making a backup leaves the data dirty: still EditVoicepack* True.
			string result = TitleAndSave(run);
			SetAirlines(run, IncludedStates.Included);
			// Queued before the click, so the save prompt that Restore Backup raises is answered
			// No.
			run.Answer(DialogResult.No);
			IAsyncResult restore = Click(run, "menuItemRestoreBackup");
			run.ChooseFiles("backups/saved.evpbackup");
			Wait(restore);
			run.WaitUntilReady();
			// The restore brings back Excluded, and the title still shows the data as dirty.
			result += "|" + Airlines().IncludedState + " " + TitleAndSave(run);
			// No at the closing save prompt, so the data file stays as shipped.
			run.Answer(DialogResult.No);
			run.Close();
			return result;
		}

		// File > Update Voicepack

		private static void UpdateVoicepack(ProgramRun run, bool accelerate)
		{
			IAsyncResult update = Click(run, "menuItemUpdateVoicepack");
			// Waits for the options dialog the update handler opens.
			Form form = run.WaitForForm("UpdateVoicepackForm");
			run.OnUiThread(delegate {
				((UpdateVoicepackForm) form).AccelerateVoicepack = accelerate;
				((IButtonControl) form.AcceptButton).PerformClick();
				return null;
			});
			Wait(update);
			run.WaitUntilReady();
		}

		private static string SoundFiles()
		{
			// File names only, sorted ordinally: Evp_Accelerated.gvp comes before
			// evpstandin_big.gvp.evpOrg because uppercase E sorts before lowercase e.
			string[] files = Directory.GetFiles(Path.Combine(MainForm.FSDirectory, "SOUND"));
			for (int i = 0; i < files.Length; i++)
				files[i] = Path.GetFileName(files[i]);
			Array.Sort(files, StringComparer.Ordinal);
			return String.Join(",", files);
		}

		[Fact]
		public void UpdateVoicepackWritesTheIncludedModificationsWithOrWithoutAcceleration()
		{
			Modification included = NewModification("AIRLINE NEWAIR", "Newair", IncludedStates.Default);
			// ZEPHYR is excluded and must not reach the voicepack; NEWAIR, in the Default state,
			// is written.
			WriteData(included, NewModification("AIRLINE ZEPHYR", "Zephyr", IncludedStates.Excluded));

			ProgramRun.Outcome outcome = Drive("UpdateAccelerateAndBack");

			// After the plain update the reminder is cleared. The accelerated one moves the
			// original to .evpOrg and adds Evp_Accelerated.gvp with PCM sound. The last plain
			// update leaves a single evpstandin_big.gvp again.
			Assert.Equal("evpstandin_big.gvp False" +
				"|Evp_Accelerated.gvp,evpstandin_big.gvp.evpOrg Newair PCM" +
				"|evpstandin_big.gvp", outcome.Result);
			GvpHandler original = new GvpHandler(originalGvp, folder);
			GvpHandler updated = ReadAsSimulator(GvpFile, Path.Combine(folder, "view.gvp"));
			Assert.Null(updated.IdentifierCollection["AIRLINE ZEPHYR"]);
			GvpIdentifier added = updated.IdentifierCollection["AIRLINE NEWAIR"];
			for (int voiceIndex = 0; voiceIndex < 10; voiceIndex++)
			{
				Voice voice = included.Voices[original.VoiceCollection[voiceIndex]];
				Assert.Equal("Newair", added[0][voiceIndex].Phrase);
				Assert.Equal(original.GetAdpcmData(voice.SoundSegments, voice.Name, voice.WaveMarkers), added[0][voiceIndex].WaveFileData);
			}
		}

		public static string UpdateAccelerateAndBack(ProgramRun run)
		{
			run.WaitUntilReady();
			// Marks the data dirty; the cancel test reads the update reminder back as True after
			// the same call, and here the update must clear it.
			run.OnUiThread(delegate { MainForm.LocalDataStorage.SetDirty(true); return null; });
			UpdateVoicepack(run, false);
			string result = SoundFiles() + " " + MainForm.LocalDataStorage.UpdateVoicepackDirty;
			UpdateVoicepack(run, true);
			GvpHandler accelerated = ReadAsSimulator(Path.Combine(MainForm.FSDirectory, "SOUND/Evp_Accelerated.gvp"), "view.gvp");
			GvpSoundAndPhrase added = accelerated.IdentifierCollection["AIRLINE NEWAIR"][0][0];
			// Format tag 1: plain PCM.
			result += "|" + SoundFiles() + " " + added.Phrase + (BitConverter.ToInt16(added.WaveFileData, 20) == 1 ? " PCM" : " ADPCM");
			UpdateVoicepack(run, false);
			result += "|" + SoundFiles();
			// No at the save prompt on close.
			run.Answer(DialogResult.No);
			run.Close();
			return result;
		}

		[Fact]
		public void CancelledUpdateLeavesTheVoicepackAndTheReminder()
		{
			// Twelve modifications give the update many checks for cancellation before it writes.
			Modification[] modifications = new Modification[12];
			for (int i = 0; i < modifications.Length; i++)
				modifications[i] = NewModification("AIRLINE NEWAIR" + (char) ('A' + i), "Newair", IncludedStates.Default);
			WriteData(modifications);
			ProgramRun.Outcome outcome = Drive("CancelUpdate");
			Assert.Equal("True", outcome.Result);
			// The voicepack is byte-identical to the untouched copy.
			Assert.Equal(File.ReadAllBytes(originalGvp), File.ReadAllBytes(GvpFile));
		}

		public static string CancelUpdate(ProgramRun run)
		{
			run.WaitUntilReady();
			run.OnUiThread(delegate { MainForm.LocalDataStorage.SetDirty(true); return null; });
			IAsyncResult update = Click(run, "menuItemUpdateVoicepack");
			Form form = run.WaitForForm("UpdateVoicepackForm");
			run.OnUiThread(delegate { ((IButtonControl) form.AcceptButton).PerformClick(); return null; });
			// Cancel as soon as the progress window is there: the update asks for it before each
			// modification and writes the file only after the last one.
			Form progress = null;
			// Up to 5000 polls 2 ms apart, so roughly ten seconds plus lookup time.
			for (int i = 0; i < 5000 && progress == null; i++)
			{
				Thread.Sleep(2);
				// An InvalidOperationException from FindForm is swallowed and the poll repeats.
				try { progress = ProgramRun.FindForm("ProgressForm"); } catch (InvalidOperationException) {}
			}
			// The Cancel button is reached through its private field and clicked on the progress
			// form's own thread.
			progress.Invoke(new MethodInvoker(((Button) progress.GetType().GetField("buttonCancel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(progress)).PerformClick));
			Wait(update);
			run.WaitUntilReady();
			// After a cancelled update the reminder to run it is still set.
			string result = MainForm.LocalDataStorage.UpdateVoicepackDirty.ToString();
			run.Answer(DialogResult.No);
			run.Close();
			return result;
		}

		// File > Restore Original Voicepack

		[Fact]
		public void RestoreOriginalVoicepackTakesTheModificationsOut()
		{
			GvpHandler handler = new GvpHandler(GvpFile, Path.Combine(folder, "fs"));
			// Updated directly, outside the program, so there is something to restore.
			GvpHandler.UpdateGvpFile(false, handler, GvpFile, Path.Combine(folder, "fs"),
				new Modification[] { NewModification("AIRLINE NEWAIR", "Newair", IncludedStates.Default) });
			// Precondition: the update really changed the file.
			Assert.NotEqual(File.ReadAllBytes(originalGvp), File.ReadAllBytes(GvpFile));

			Drive("RestoreVoicepack");

			// Restore must give back exactly the untouched bytes.
			Assert.Equal(File.ReadAllBytes(originalGvp), File.ReadAllBytes(GvpFile));
		}

		public static string RestoreVoicepack(ProgramRun run)
		{
			run.WaitUntilReady();
			ClickAndWait(run, "menuItemRestoreVoicepack");
			run.Close();
			return "";
		}

		// File > Import

		[Fact]
		public void ImportAddsExportedModificationsToTheirGroupsAndRefusesOtherFiles()
		{
			NewModification("AIRLINE NEWAIR", "Newair", IncludedStates.Default).WriteToV10Format(Path.Combine(folder, "newair.vcpmod"));
			Modification airport = NewModification("AIRPORT KORD", "Chicago", IncludedStates.Default);
			// A comment without a country in parentheses; the expected result flags this
			// modification with CommentFormat.
			airport.Comment = "no country";
			airport.WriteToV10Format(Path.Combine(folder, "kord.vcpmod"));
			// Plain text under the same extension, for the refusal path.
			File.WriteAllText(Path.Combine(folder, "notes.vcpmod"), "Not a modification file.");

			ProgramRun.Outcome outcome = Drive("ImportFiles");

			// Zero modifications and a clean title after the bad file. Then both imports sit in
			// their groups, the airport flagged CommentFormat, and the data is dirty.
			Assert.Equal("0 EditVoicepack|AIRLINE NEWAIR in Airlines:|AIRPORT KORD in ICAO: CommentFormat|EditVoicepack*", outcome.Result);
			// The error box, then the save prompt at the end.
			Assert.Equal(2, outcome.Messages.Count);
			Assert.Contains("Line 1", (string) outcome.Messages[0]);
		}

		public static string ImportFiles(ProgramRun run)
		{
			run.WaitUntilReady();
			Import(run, "notes.vcpmod");
			string result = (string) run.OnUiThread(delegate { return MainForm.LocalDataStorage.Modifications.Count + " " + run.MainForm.Text; });
			// Both names quoted in one string, as a multi-select file dialog returns them.
			Import(run, "\"newair.vcpmod\" \"kord.vcpmod\"");
			string[] added = new string[MainForm.LocalDataStorage.Modifications.Count];
			int i = 0;
			foreach (Modification modification in MainForm.LocalDataStorage.Modifications)
			{
				added[i] = modification.Identifier + " in " + modification.GroupReferences[0].Group.Name + ":";
				foreach (Validator violation in modification.ValidationViolations)
					added[i] += " " + violation.Code;
				i++;
			}
			// Sorted ordinally so the result does not depend on the collection's order.
			Array.Sort(added, StringComparer.Ordinal);
			result += "|" + String.Join("|", added) + "|" + run.MainForm.Text;
			run.Answer(DialogResult.No);
			run.Close();
			return result;
		}

		private static void Import(ProgramRun run, string fileNames)
		{
			IAsyncResult import = Click(run, "menuItemImport");
			// Import first shows a warning form that must be accepted before the file chooser
			// opens.
			Form warning = run.WaitForForm("ImportWarningForm");
			run.OnUiThread(delegate { ((IButtonControl) warning.AcceptButton).PerformClick(); return null; });
			run.ChooseFiles(fileNames);
			Wait(import);
		}

		// File > Exit

		[Fact]
		public void ExitAsksToSaveAndStoresTheWindowSize()
		{
			// Preferences are written under the test folder, which is the run's HOME.
			string preferences = Path.Combine(folder, "userdata/EditVoicepack/UserPreferences.xml");
			ProgramRun.Outcome first = Drive("ExitCancelThenYes");
			// Cancel at the save prompt kept the window open.
			Assert.Equal("open True", first.Result);
			// Two prompts: the cancelled one and the one answered Yes.
			Assert.Equal(2, first.Messages.Count);
			// The prompt reminds the user about Update Voicepack as well as offering to save.
			Assert.Contains("Save before proceding?", (string) first.Messages[0]);
			Assert.Contains("Until you run \"Update Voicepack\"", (string) first.Messages[0]);
			Assert.Contains("<mainformwidth>700</mainformwidth>", File.ReadAllText(preferences));
			Assert.Contains("<mainformheight>520</mainformheight>", File.ReadAllText(preferences));
			Assert.Contains("<maintreewidth>250</maintreewidth>", File.ReadAllText(preferences));
			// Saved by the Yes answer; the following runs compare the data file against it.
			string saved = File.ReadAllText(DataFile);

			// Second run: Airlines still Excluded and the stored size restored; No at exit drops
			// its change back to Included.
			ProgramRun.Outcome second = Drive("SizeAtStartThenExitNo");

			Assert.Equal("Excluded 700x520 250", second.Result);
			Assert.Equal(saved, File.ReadAllText(DataFile));
			// A third run shows the same, so the No left the data file alone and the size persists
			// from run to run.
			Assert.Equal("Excluded 700x520 250", Drive("SizeAtStartThenExitNo").Result);
		}

		public static string ExitCancelThenYes(ProgramRun run)
		{
			run.WaitUntilReady();
			run.OnUiThread(delegate {
				run.MainForm.Size = new Size(700, 520);
				((Control) run.Field("mainTreeView")).Width = 250;
				return null;
			});
			SetAirlines(run, IncludedStates.Excluded);
			// Queued before Close so the save prompt it raises is answered Cancel.
			run.Answer(DialogResult.Cancel);
			// Close is queued and waited for; the Cancel answer keeps the form open.
			Wait(run.MainForm.BeginInvoke(new MethodInvoker(run.MainForm.Close)));
			string result = (string) run.OnUiThread(delegate { return "open " + run.MainForm.Visible; });
			// Yes for the prompt raised by the final close, which saves the change.
			run.Answer(DialogResult.Yes);
			run.Close();
			return result;
		}

		public static string SizeAtStartThenExitNo(ProgramRun run)
		{
			run.WaitUntilReady();
			string result = (string) run.OnUiThread(delegate {
				return Airlines().IncludedState + " " + run.MainForm.Width + "x" + run.MainForm.Height + " " + ((Control) run.Field("mainTreeView")).Width;
			});
			SetAirlines(run, IncludedStates.Included);
			run.Answer(DialogResult.No);
			run.Close();
			return result;
		}

		// Start: the data file of a previous version

		[Fact]
		public void PreviousVersionDataFileIsImportedOnYesDroppedOnNoAndKeptOnCancel()
		{
			string shipped = File.ReadAllText(shippedData);
			// The previous-version file differs only in the Airlines group being excluded.
			string previous = shipped.Replace("identifierprefix=\"AIRLINE\" included=\"default\"", "identifierprefix=\"AIRLINE\" included=\"exclude\"");
			// Placed in the run's TMPDIR under a fixed name.
			string previousFile = Path.Combine(folder, "tmp/EditVoicepack1D24A800-66F5-466f-B9D4-CE44251D0DA8.XML");

			File.WriteAllText(previousFile, previous);
			// Cancel: the previous file stays, the data file is unchanged, and the detection
			// message comes first.
			ProgramRun.Outcome cancel = Drive("AnswerPreviousVersion", "EVP_TEST_ANSWER", "Cancel");
			Assert.StartsWith("A data file from a previous version of EditVoicepack has been detected.", (string) cancel.Messages[0]);
			Assert.True(File.Exists(previousFile));
			Assert.Equal(shipped, File.ReadAllText(DataFile));

			// No: the previous file is deleted, the shipped data kept, and Airlines stays Default.
			Assert.Equal("Default", Drive("AnswerPreviousVersion", "EVP_TEST_ANSWER", "No").Result);
			Assert.False(File.Exists(previousFile));
			Assert.Equal(shipped, File.ReadAllText(DataFile));

			File.WriteAllText(previousFile, previous);
			// Yes: the previous file's contents become the data file, and the previous file is
			// deleted.
			Assert.Equal("Excluded", Drive("AnswerPreviousVersion", "EVP_TEST_ANSWER", "Yes").Result);
			Assert.False(File.Exists(previousFile));
			Assert.Equal(previous, File.ReadAllText(DataFile));

			// Files that differ only after their first 32 KB are told apart too.
			string padded = shipped.Replace("<evp:modifications />", "<!--" + new string('x', 40000) + "--><evp:modifications />");
			File.WriteAllText(DataFile, padded);
			// Only the Airlines attribute differs, and it lies after the 40000-character comment.
			File.WriteAllText(previousFile, padded.Replace("identifierprefix=\"AIRLINE\" included=\"default\"", "identifierprefix=\"AIRLINE\" included=\"exclude\""));
			Assert.Equal("Excluded", Drive("AnswerPreviousVersion", "EVP_TEST_ANSWER", "Yes").Result);
		}

		public static string AnswerPreviousVersion(ProgramRun run)
		{
			// A step gets nothing but run, so the answer comes from the environment; it is queued
			// before AirlinesState waits through the startup prompt.
			run.Answer((DialogResult) Enum.Parse(typeof(DialogResult), Environment.GetEnvironmentVariable("EVP_TEST_ANSWER")));
			return AirlinesState(run);
		}

		// Tools > Update airlines.cfg

		[Fact]
		public void UpdateAirlinesCfgWritesTheVoicepacksAndTheIncludedAirlinesSorted()
		{
			// Default and Included airlines go in; the Excluded airline and the airport stay out.
			WriteData(NewModification("AIRLINE NEWAIR", "Newair", IncludedStates.Default),
				NewModification("AIRLINE UNITED", "United", IncludedStates.Included),
				NewModification("AIRLINE ZEPHYR", "Zephyr", IncludedStates.Excluded),
				NewModification("AIRPORT KORD", "Chicago", IncludedStates.Default));
			string airlinesCfg = Path.Combine(folder, "fs/Aircraft/Airlines.cfg");
			// 200 characters of X: the list must replace this content, not add to it.
			File.WriteAllText(airlinesCfg, new string('X', 200));

			Drive("UpdateAirlinesCfg");

			// AMERICAN, LUFTHANSA and SPEEDBIRD come from the voicepacks, NEWAIR and UNITED from
			// included modifications; one name per CRLF line, in ordinal order.
			Assert.Equal("AMERICAN\r\nLUFTHANSA\r\nNEWAIR\r\nSPEEDBIRD\r\nUNITED\r\n", File.ReadAllText(airlinesCfg));
		}

		public static string UpdateAirlinesCfg(ProgramRun run)
		{
			run.WaitUntilReady();
			ClickAndWait(run, "menuItemUpdateAirlinesCfg");
			run.Close();
			return "";
		}

		// Tools > View Missing

		[Fact]
		public void ViewMissingListsWhatTheAircraftUseAndNeitherVoicepackNorIncludedModificationsSay()
		{
			// BLUEGULL and DEHAVILLAND are covered by included modifications; ALPENAIR is
			// excluded, so it still shows as missing.
			WriteData(NewModification("AIRLINE BLUEGULL", "Bluegull", IncludedStates.Default),
				NewModification("ATC_NAME DEHAVILLAND", "De Havilland", IncludedStates.Default),
				NewModification("AIRLINE ALPENAIR", "Alpenair", IncludedStates.Excluded));

			ProgramRun.Outcome outcome = Drive("ViewMissingSortedByName");

			// First the list sorted here, then the order after one click on column 1 (ascending,
			// the same), then after a second click (descending).
			Assert.Equal("A340,A340,A340,ALPENAIR,DH8D,DH8D,DH8D,NORTHSTAR,SPEED BIRD" +
				"|A340,A340,A340,ALPENAIR,DH8D,DH8D,DH8D,NORTHSTAR,SPEED BIRD" +
				"|SPEED BIRD,NORTHSTAR,DH8D,DH8D,DH8D,ALPENAIR,A340,A340,A340", outcome.Result);
		}

		public static string ViewMissingSortedByName(ProgramRun run)
		{
			run.WaitUntilReady();
			IAsyncResult viewMissing = Click(run, "menuItemViewMissing");
			Form form = run.WaitForForm("ViewMissing");
			string result = (string) run.OnUiThread(delegate {
				// The list is reached through the form's private listViewMissing field.
				ListView list = (ListView) form.GetType().GetField("listViewMissing", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
				// Invoking OnColumnClick by reflection raises ColumnClick as a click on the column
				// header would.
				MethodInfo columnClick = typeof(ListView).GetMethod("OnColumnClick", BindingFlags.NonPublic | BindingFlags.Instance);
				string[] listed = Names(list).Split(',');
				Array.Sort(listed, StringComparer.Ordinal);
				string names = String.Join(",", listed);
				columnClick.Invoke(list, new object[] { new ColumnClickEventArgs(1) });
				names += "|" + Names(list);
				columnClick.Invoke(list, new object[] { new ColumnClickEventArgs(1) });
				names += "|" + Names(list);
				// Closing the form lets the handler queued by Click return, so Wait below can
				// finish.
				form.Close();
				return names;
			});
			Wait(viewMissing);
			run.Close();
			return result;
		}

		private static string Names(ListView list)
		{
			string[] names = new string[list.Items.Count];
			for (int i = 0; i < names.Length; i++)
				names[i] = list.Items[i].SubItems[1].Text;
			return String.Join(",", names);
		}
	}
}
