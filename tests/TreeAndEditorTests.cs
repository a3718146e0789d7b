/*
 * Drives the tree and the modification editor inside the running program and checks their effect
 * on the loaded modifications. Each test writes a data file into its own temporary folder. Drive
 * starts the program there and returns the one string the named static step produced, which the
 * test compares. Steps run on a thread of the program's process, do their work through Ui so it
 * runs on the UI thread, and end with Finish, which asks the main window to close. Private
 * controls are reached by name through ProgramRun.Get and protected handlers through Call.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace EditVoicepack.Tests
{
	/// <summary>
	/// The tree (MainTreeView and its nodes) and the modification editor (ModificationControl,
	/// SoundAndPhraseControl, WaveSelectControl, SoundSelectionControl), driven in the running
	/// program. The data file holds the shipped groups, a custom modification AIRLINE SKYWAY
	/// (complete, no validation errors) and a group Standard without identifier prefix holding
	/// AIRLINE NORTHSTAR (incomplete, so in red).
	/// </summary>
	public class TreeAndEditorTests : IClassFixture<StandInVoicepack>, IDisposable
	{
		private StandInVoicepack standIn;
		/// <summary>
		/// xUnit builds a new instance for every test, so each test has its own folder; the N
		/// format gives the Guid as 32 hex digits without hyphens.
		/// </summary>
		private string folder = Path.Combine(Path.GetTempPath(), "evp-tree-" + Guid.NewGuid().ToString("N"));

		public TreeAndEditorTests(StandInVoicepack standIn)
		{
			this.standIn = standIn;
		}

		public void Dispose()
		{
			// The folder exists only once something was written into it, so the check lets Dispose
			// run for a test that failed before that.
			if (Directory.Exists(folder))
				Directory.Delete(folder, true);
		}

		private ProgramRun.Outcome Drive(string step)
		{
			// Uses the fixture's registry; the copy test passes a registry of its own instead.
			return Drive(step, standIn.RegistryPath);
		}

		private ProgramRun.Outcome Drive(string step, string registryPath)
		{
			// Default data is written only when the test has not written its own, so tests that
			// prepare a data file before Drive keep it. EVP_SOUND_OUT points played sound at
			// sound.wav in the folder, where Samples reads it.
			if (!File.Exists(Path.Combine(folder, "EditVoicepackData.xml")))
				WriteData("AIRLINE UNITED", 2499, false);
			// HOME: Mono's file dialogs keep their last folder in ~/.mono.
			return ProgramRun.Drive(folder, registryPath, GetType(), step,
				"EVP_SOUND_OUT", Path.Combine(folder, "sound.wav"), "HOME", folder);
		}

		/// <summary>
		/// The data file; voice 0 of AIRLINE SKYWAY has a sound segment of its own, and for the
		/// copy test a phrase of its own and voice 9 no sound.
		/// </summary>
		private void WriteData(string voice0Identifier, uint voice0End, bool forCopying)
		{
			// Ten voices, Voice 0 to Voice 9, each with a phrase and, unless left out below, one
			// sound segment starting at sample 0.
			StringBuilder voices = new StringBuilder();
			for (int i = 0; i < 10; i++)
			{
				// Only voice 0 takes the given identifier and end sample; the others use AIRLINE
				// UNITED up to sample 2499, which is what the export test reads back from Voice 7.
				string identifier = i == 0 ? voice0Identifier : "AIRLINE UNITED";
				uint end = i == 0 ? voice0End : 2499;
				// The phrase is Skyway Air only for voice 0 and only in the copy test, which then
				// checks that the copies carry that phrase to the other voices.
				voices.AppendFormat("<evp:voice name=\"Voice {0}\" phrase=\"{1}\">", i, i == 0 && forCopying ? "Skyway Air" : "Skyway");
				// For copying, Voice 9 gets no sound_segments element, which makes it the only
				// voice without segments when All voices with no Sound Segments is chosen.
				if (i < 9 || !forCopying)
					voices.AppendFormat("<evp:sound_segments><evp:sound_segment identifier=\"{0}\" start_sample=\"0\" end_sample=\"{1}\" variation=\"0\" /></evp:sound_segments>", identifier, end);
				voices.Append("</evp:voice>");
			}
			// Starts from the shipped data file beside the tests. The replacements need its exact
			// texts <evp:modifications /> and </evp:groups>; without them the text stays as it is,
			// and the extra modifications and group are missing.
			string data = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EditVoicepackData.xml"));
			// SKYWAY refers to a shipped group, which the tests find as Airlines. NORTHSTAR refers
			// to the Standard group added below and has only Voice 0, with a phrase and no sound.
			data = data.Replace("<evp:modifications />", "<evp:modifications>" +
				"<evp:modification id=\"ID00000000-0000-0000-0000-00000000aa01\" identifier=\"AIRLINE SKYWAY\" included=\"default\">" +
				"<evp:author>h5</evp:author><evp:comment>Skyway (Nowhere)</evp:comment>" +
				"<evp:groupreferences><evp:groupreference idref=\"ID6d1f0b52-3c1e-4c43-9a55-0b6f2a9e4c02\" /></evp:groupreferences>" +
				"<evp:voices>" + voices + "</evp:voices></evp:modification>" +
				"<evp:modification id=\"ID00000000-0000-0000-0000-00000000aa02\" identifier=\"AIRLINE NORTHSTAR\" included=\"default\">" +
				"<evp:author>h5</evp:author><evp:comment>Northstar (Nowhere)</evp:comment>" +
				"<evp:groupreferences><evp:groupreference idref=\"ID00000000-0000-0000-0000-00000000bb01\" /></evp:groupreferences>" +
				"<evp:voices><evp:voice name=\"Voice 0\" phrase=\"Northstar\" /></evp:voices></evp:modification></evp:modifications>");
			data = data.Replace("</evp:groups>", "<evp:group id=\"ID00000000-0000-0000-0000-00000000bb01\" name=\"Standard\" " +
				"comment=\"Modifications from the server.\" included=\"include\" /></evp:groups>");
			Directory.CreateDirectory(folder);
			// Drive copies only files the folder lacks, so this is the file the program loads
			// instead of the shipped one.
			File.WriteAllText(Path.Combine(folder, "EditVoicepackData.xml"), data);
		}

		#region Tree

		[Fact]
		public void TreeExpandsSelectsShowsTooltipsAndErrorsInRed()
		{
			Assert.Equal("Agent Names ICAO|DefaultListControl Agent Names ICAO|ModificationControl AIRLINE NORTHSTAR|" +
				"Custom airport modifications|Northstar (Nowhere)|Determines if items in this branch should be included (currently included)|" +
				"Red ControlText", Drive("TreeStep").Result);
		}

		public static string TreeStep(ProgramRun run)
		{
			run.WaitUntilReady();
			return Finish(run, Ui(run, delegate {
				MainTreeView tree = Tree(run);
				// Find expands every node it passes, so the nodes under Airports exist before
				// their texts are read.
				TreeNode airports = ProgramRun.Find(tree.Nodes, "Airports");
				airports.Expand();
				string result = airports.Nodes[0].Text + " " + airports.Nodes[1].Text;

				// Selecting a group shows a list control beside the tree; the texts of its list
				// items are appended.
				tree.SelectedNode = airports;
				Control shown = Shown(run);
				result += "|" + shown.GetType().Name;
				foreach (ListViewItem item in ((ListView) ProgramRun.Get(shown, "listView")).Items)
					result += " " + item.Text;

				// Nodes are found by their shown text, which in the expected results is the
				// identifier without its first word, as NORTHSTAR for AIRLINE NORTHSTAR.
				ModificationTreeNode northstar = (ModificationTreeNode) ProgramRun.Find(tree.Nodes, "NORTHSTAR");
				tree.SelectedNode = northstar;
				shown = Shown(run);
				result += "|" + shown.GetType().Name + " " + ((ModificationControl) shown).Modification.Identifier;

				// Tooltips for the Airports label, the NORTHSTAR label and the root's check image.
				// The expected results show, in turn, a group description, the modification's
				// comment and a sentence on the inclusion state.
				result += "|" + Hover(tree, airports, false) + "|" + Hover(tree, northstar, false) + "|" + Hover(tree, tree.Nodes[0], true);
				// NORTHSTAR is incomplete and so drawn in red, while SKYWAY has no validation
				// errors and keeps the ControlText colour.
				return result + "|" + northstar.ForeColor.Name + " " + ProgramRun.Find(tree.Nodes, "SKYWAY").ForeColor.Name;
			}));
		}

		/// <summary>
		/// The tooltip the tree sets when the mouse moves over a node's label or its check image.
		/// </summary>
		private static string Hover(MainTreeView tree, TreeNode node, bool image)
		{
			// The check image is taken to sit just left of the label and to be as wide as the row
			// is high, so its centre lies half a row height left of Bounds.X; with Bounds.X 40 and
			// Height 16 that is x 32. A label point lies 4 pixels inside the label.
			int x = image ? node.Bounds.X - node.Bounds.Height / 2 : node.Bounds.X + 4;
			// OnMouseMove is protected, so Call invokes it by reflection and no real mouse is
			// needed; Y is the middle of the row.
			Call(tree, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, x, node.Bounds.Y + node.Bounds.Height / 2, 0));
			// The tree keeps its tooltip in a private field; its text for the tree is the one the
			// last move set.
			return ((ToolTip) ProgramRun.Get(tree, "toolTip")).GetToolTip(tree);
		}

		[Fact]
		public void CheckImageCyclesIncludeStatesAndChildrenFollowTheirParents()
		{
			Assert.Equal("Excluded 0 2 2|Included 1 3 3|Excluded 0 2|Included 1 3|Default 3 3|" +
				"Excluded 0|Included 1|Default 3|excluded root, included modification: 0 2 1 True", Drive("IncludeStep").Result);
		}

		public static string IncludeStep(ProgramRun run)
		{
			run.WaitUntilReady();
			return Finish(run, Ui(run, delegate {
				MainTreeView tree = Tree(run);
				MyTreeNode custom = (MyTreeNode) tree.Nodes[0];
				MyTreeNode airlines = (MyTreeNode) ProgramRun.Find(tree.Nodes, "Airlines");
				MyTreeNode skyway = (MyTreeNode) ProgramRun.Find(tree.Nodes, "SKYWAY");
				string result = "";
				// In the expected results the root alternates between Excluded with image 0 and
				// Included with image 1. Nodes left at Default show image 2 under an excluded
				// parent and image 3 under an included one.
				for (int i = 0; i < 2; i++)
				{
					ClickImage(tree, custom);
					result += custom.IncludedState + " " + custom.ImageIndex + " " + airlines.ImageIndex + " " + skyway.ImageIndex + "|";
				}
				// Airlines cycles through three states, Excluded, Included and Default; SKYWAY,
				// still at Default, follows it with image 2 or 3.
				for (int i = 0; i < 3; i++)
				{
					ClickImage(tree, airlines);
					result += airlines.IncludedState + " " + airlines.ImageIndex + " " + skyway.ImageIndex + "|";
				}
				// SKYWAY cycles through the same three states and ends at Default, with image 3
				// under the now included root and Airlines.
				for (int i = 0; i < 3; i++)
				{
					ClickImage(tree, skyway);
					result += skyway.IncludedState + " " + skyway.ImageIndex + "|";
				}
				// The root is excluded again, then SKYWAY is clicked twice, from Default to
				// Excluded and on to Included.
				ClickImage(tree, custom);
				ClickImage(tree, skyway);
				ClickImage(tree, skyway);
				// Expected 0 2 1 True: an explicit Included on SKYWAY puts it in
				// IncludedModifications even though its root is excluded and its group follows the
				// root.
				return result + "excluded root, included modification: " + custom.ImageIndex + " " + airlines.ImageIndex + " " + skyway.ImageIndex + " " +
					(Array.IndexOf(MainForm.LocalDataStorage.IncludedModifications, ((ModificationTreeNode) skyway).Modification) >= 0);
			}));
		}

		private static void ClickImage(MainTreeView tree, TreeNode node)
		{
			// A left button press with one click at the centre of the node's check image, the same
			// point Hover uses.
			Call(tree, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, node.Bounds.X - node.Bounds.Height / 2, node.Bounds.Y + node.Bounds.Height / 2, 0));
		}

		[Fact]
		public void LabelEditRenamesCustomModificationsInUpperCaseOnly()
		{
			Assert.Equal("SKYLINE AIRLINE SKYLINE SKYLINE|NORTHSTAR False|Standard False", Drive("RenameStep").Result);
		}

		public static string RenameStep(ProgramRun run)
		{
			run.WaitUntilReady();
			return Finish(run, Ui(run, delegate {
				MainTreeView tree = Tree(run);
				ModificationTreeNode skyway = (ModificationTreeNode) ProgramRun.Find(tree.Nodes, "SKYWAY");
				tree.SelectedNode = skyway;
				// BeginEdit opens the tree's edit box, a private field that Get finds on a base
				// class. The text is typed in lower case, and EndEdit(false) commits it rather
				// than cancelling.
				skyway.BeginEdit();
				((TextBox) ProgramRun.Get(tree, "edit_text_box")).Text = "skyline";
				skyway.EndEdit(false);
				// Expected SKYLINE AIRLINE SKYLINE SKYLINE: the name is upper-cased, the
				// identifier keeps its AIRLINE prefix and the editor's identifier box shows the
				// new name.
				string result = skyway.Text + " " + skyway.Modification.Identifier + " " + ((TextBox) ProgramRun.Get(Shown(run), "textBoxIdentifier")).Text;

				// NORTHSTAR in the Standard group and the Standard group itself are expected to
				// refuse editing, so IsEditing stays False after BeginEdit.
				foreach (string name in new string[] { "NORTHSTAR", "Standard" })
				{
					TreeNode node = ProgramRun.Find(tree.Nodes, name);
					tree.SelectedNode = node;
					node.BeginEdit();
					result += "|" + node.Text + " " + node.IsEditing;
				}
				return result;
			}));
		}

		#endregion

		#region Group and modification context menus

		[Fact]
		public void CreateNewAddsAnEmptySelectedModificationAndMarksTheDataDirty()
		{
			Assert.Equal("[NEW] AIRLINE [NEW] ModificationControl|10 voices, 0 with a phrase or sound|Airlines|True EditVoicepack* True",
				Drive("CreateNewStep").Result);
		}

		public static string CreateNewStep(ProgramRun run)
		{
			run.WaitUntilReady();
			return Finish(run, Ui(run, delegate {
				// Airlines holds SKYWAY and was never opened.
				MainTreeView tree = Tree(run);
				// Create New is taken from the menu built for the Airlines node, as the tree would
				// build it.
				MenuItem createNew = Item(Menu(ProgramRun.Find(tree.Nodes, "Airlines")), "Create New");
				createNew.PerformClick();
				// Create New selects the new node, so the selection is the new modification.
				ModificationTreeNode node = (ModificationTreeNode) tree.SelectedNode;
				Modification modification = node.Modification;
				int filled = 0;
				string names = "";
				foreach (Voice voice in modification.Voices)
				{
					names += voice.Name + ",";
					if (voice.Phrase != "" || voice.SoundSegments.Count > 0)
						filled++;
				}
				// Any other set or order of voice names throws, which ends the step with an error
				// instead of a result.
				if (names != "Voice 0,Voice 1,Voice 2,Voice 3,Voice 4,Voice 5,Voice 6,Voice 7,Voice 8,Voice 9,")
					throw new Exception(names);
				// Expected: the name [NEW] with prefix AIRLINE, ten empty voices, parent Airlines,
				// and dirty data, which adds * to the window title and enables Save.
				return node.Text + " " + modification.Identifier + " " + Shown(run).GetType().Name + "|" + modification.Voices.Count + " voices, " +
					filled + " with a phrase or sound|" + node.Parent.Text + "|" + MainForm.LocalDataStorage.Dirty + " " + run.MainForm.Text + " " +
					((MenuItem) run.Field("menuItemSave")).Enabled;
			}));
		}

		[Fact]
		public void ExportWritesAFileImportReadsBackCopyAndDeleteFollowTheGroups()
		{
			Assert.Equal("read back: AIRLINE SKYWAY h5 Skyway (Nowhere) Skyway AIRLINE UNITED 0 2499|" +
				"copy: SKYWAY Airlines True Duplicate entry.|deleted: 2 Airlines 1 0", Drive("ExportCopyDeleteStep").Result);
		}

		public static string ExportCopyDeleteStep(ProgramRun run)
		{
			run.WaitUntilReady();
			string file = Path.Combine(Environment.CurrentDirectory, "skyway.vcpmod");
			// BeginInvoke, not Ui: Export opens a modal save dialog on the UI thread, and Invoke
			// would not return until that dialog closed, so ChooseFiles could never type into it.
			run.MainForm.BeginInvoke(new MethodInvoker(delegate {
				Item(Menu(ProgramRun.Find(Tree(run).Nodes, "SKYWAY")), "Export...").PerformClick();
			}));
			run.ChooseFiles(file);
			// Waits up to 5 seconds, 50 times 100 ms, for the file to appear, then half a second
			// more before reading it.
			for (int i = 0; i < 50 && !File.Exists(file); i++)
				Thread.Sleep(100);
			Thread.Sleep(500);

			return Finish(run, Ui(run, delegate {
				// As File > Import reads it.
				XmlDocument document = new XmlDocument();
				document.Load(file);
				Modification read = new Modification();
				LocalDataStorage storage = new LocalDataStorage();
				// Only GroupsRoot is shared with the program's storage, so group references in the
				// file can resolve while the program's own modifications are left alone.
				storage.GroupsRoot = MainForm.LocalDataStorage.GroupsRoot;
				read.ReadFromV10Format(document.GetElementsByTagName("custom_modification")[0], storage, MainForm.GvpHandler);
				// Voice 7 is one of the voices with the default phrase Skyway and an AIRLINE
				// UNITED segment from 0 to 2499.
				Voice voice = read.Voices["Voice 7"];
				string result = "read back: " + read.Identifier + " " + read.Author + " " + read.Comment + " " + voice.Phrase + " " +
					voice.SoundSegments[0].Identifier + " " + voice.SoundSegments[0].StartSample + " " + voice.SoundSegments[0].EndSample;

				MainTreeView tree = Tree(run);
				ModificationTreeNode original = (ModificationTreeNode) ProgramRun.Find(tree.Nodes, "SKYWAY");
				// Copy adds the copy to the same group and selects it. The copy has its own
				// Modification object and, having the same identifier, a Duplicate entry.
				// violation.
				Item(Menu(original), "Copy").PerformClick();
				ModificationTreeNode copy = (ModificationTreeNode) tree.SelectedNode;
				result += "|copy: " + copy.Text + " " + copy.Parent.Text + " " + (copy.Modification != original.Modification) + " " +
					copy.Modification.ActiveValidationViolations[0].Text;

				// Deleting the copy leaves two modifications, SKYWAY and NORTHSTAR, selects
				// Airlines with one child and clears SKYWAY's duplicate violation.
				Item(Menu(copy), "Delete").PerformClick();
				return result + "|deleted: " + MainForm.LocalDataStorage.Modifications.Count + " " + tree.SelectedNode.Text + " " +
					tree.SelectedNode.Nodes.Count + " " + original.Modification.ValidationViolations.Length;
			}));
		}

		#endregion

		#region Editor

		[Fact]
		public void EditorFieldsStickMarkDirtyAndShowValidationUntilIgnored()
		{
			Assert.Equal("AIRLINE SKYLINE SKYLINE True|True 3 True|Skyline (New Zealand) True|me True|" +
				"The phrase for one or more voices does not match the identifier. Red|PhraseMatchId  ControlText",
				Drive("EditorFieldsStep").Result);
		}

		public static string EditorFieldsStep(ProgramRun run)
		{
			run.WaitUntilReady();
			string result = Ui(run, delegate {
				MainTreeView tree = Tree(run);
				ModificationTreeNode node = (ModificationTreeNode) ProgramRun.Find(tree.Nodes, "SKYWAY");
				tree.SelectedNode = node;
				Control editor = Shown(run);
				Modification m = node.Modification;
				LocalDataStorage data = MainForm.LocalDataStorage;

				// Dirty is cleared before each change, so each check shows that this one change
				// set it.
				data.ClearDirty();
				((TextBox) ProgramRun.Get(editor, "textBoxIdentifier")).Text = "skyline";
				string text = m.Identifier + " " + node.Text + " " + data.Dirty;
				data.ClearDirty();
				// OnClick toggles forced variation on, so setting the value to 3 shows in the
				// modification; the second click below turns it off again.
				Call(ProgramRun.Get(editor, "checkBoxForceVariation"), "OnClick", EventArgs.Empty);
				((NumericUpDown) ProgramRun.Get(editor, "numericUpDownVariation")).Value = 3;
				text += "|" + m.UseVariation + " " + m.Variation + " " + data.Dirty;
				Call(ProgramRun.Get(editor, "checkBoxForceVariation"), "OnClick", EventArgs.Empty);
				data.ClearDirty();
				((TextBox) ProgramRun.Get(editor, "textBoxComment")).Text = "Skyline (nz)";
				// The expected value shows the typed Skyline (nz) stored as Skyline (New Zealand).
				text += "|" + m.Comment + " " + data.Dirty;
				data.ClearDirty();
				((TextBox) ProgramRun.Get(editor, "textBoxAuthor")).Text = "me";
				return text + "|" + m.Author + " " + data.Dirty;
			});
			// Validation runs half a second after the last change.
			Thread.Sleep(1500);
			// With the identifier now SKYLINE and the phrases still Skyway, the error label
			// reports the phrase mismatch and the node turns red.
			result += "|" + Ui(run, delegate {
				return ((Label) ProgramRun.Get(Shown(run), "labelError")).Text + " " + Tree(run).SelectedNode.ForeColor.Name;
			});

			// BeginInvoke again, as the validation button opens the modal
			// IgnoreValidationErrorsForm.
			run.MainForm.BeginInvoke(new MethodInvoker(delegate {
				((Button) ProgramRun.Get(Shown(run), "buttonValidation")).PerformClick();
			}));
			Form dialog = run.WaitForForm("IgnoreValidationErrorsForm");
			// Ticks the first listed violation and confirms; the half second that follows gives
			// the change time to show.
			Ui(run, delegate {
				((CheckBox) ((ArrayList) ProgramRun.Get(dialog, "checkBoxes"))[0]).Checked = true;
				((Button) ProgramRun.Get(dialog, "buttonOK")).PerformClick();
				return null;
			});
			Thread.Sleep(500);
			return Finish(run, result + "|" + Ui(run, delegate {
				Modification m = ((ModificationTreeNode) Tree(run).SelectedNode).Modification;
				// Expected PhraseMatchId, an empty error label (hence two spaces) and ControlText:
				// an ignored violation no longer marks the node.
				return string.Join(",", m.IgnoredValidations) + " " + ((Label) ProgramRun.Get(Shown(run), "labelError")).Text + " " + Tree(run).SelectedNode.ForeColor.Name;
			}));
		}

		/// <summary>
		/// An airport modification of the group Standard with an approved request.
		/// </summary>
		[Fact]
		public void ShowingAReviewedRequestKeepsItsReviewerAndTime()
		{
			// Starts from the default data and appends an airport modification in the Standard
			// group whose request is approved, with a reviewer name and a state change time; Drive
			// keeps this file.
			WriteData("AIRLINE UNITED", 2499, false);
			string file = Path.Combine(folder, "EditVoicepackData.xml");
			File.WriteAllText(file, File.ReadAllText(file).Replace("</evp:modifications>",
				"<evp:modification id=\"ID00000000-0000-0000-0000-00000000aa03\" identifier=\"AIRPORT KXYZ\" included=\"default\">" +
				"<evp:groupreferences><evp:groupreference idref=\"ID00000000-0000-0000-0000-00000000bb01\" /></evp:groupreferences>" +
				"<evp:request type=\"new\" state=\"approved\"><evp:reviewername>Kim</evp:reviewername>" +
				"<evp:statechangetime>2026-12-01T10:00:00Z</evp:statechangetime></evp:request></evp:modification></evp:modifications>"));
			// The expected state, reviewer and time text are exactly as written, so loading and
			// showing the node leave them unchanged.
			Assert.Equal("Approved Kim 2026-12-01T10:00:00Z", Drive("ReviewStep").Result);
		}

		public static string ReviewStep(ProgramRun run)
		{
			run.WaitUntilReady();
			return Finish(run, Ui(run, delegate {
				MainTreeView tree = Tree(run);
				tree.SelectedNode = ProgramRun.Find(tree.Nodes, "KXYZ");
				Request request = ((ModificationTreeNode) tree.SelectedNode).Modification.Request;
				return request.State + " " + request.ReviewerName + " " + request.StateChangeTimeText;
			}));
		}

		[Fact]
		public void SegmentsPickedFromTheSoundListAreCutOrderedDeletedAndPlayed()
		{
			Assert.Equal("Skyway Air Skyway Air|AIRLINE UNITED 0 2499, AIRLINE AMERICAN 700 1800|segment played: True|" +
				"AIRLINE AMERICAN 700 1800, AIRLINE UNITED 0 2499|voice played: True|AIRLINE AMERICAN 700 1800", Drive("SegmentsStep").Result);
		}

		public static string SegmentsStep(ProgramRun run)
		{
			run.WaitUntilReady();
			string sound = Environment.GetEnvironmentVariable("EVP_SOUND_OUT");
			return Finish(run, Ui(run, delegate {
				MainTreeView tree = Tree(run);
				tree.SelectedNode = ProgramRun.Find(tree.Nodes, "SKYWAY");
				Modification m = ((ModificationTreeNode) tree.SelectedNode).Modification;
				Voice voice = m.Voices["Voice 0"];
				SoundAndPhraseControl soundAndPhrase = ((ModificationControl) Shown(run)).SoundAndPhraseControl;
				((TextBox) ProgramRun.Get(soundAndPhrase, "textBoxPhrase")).Text = "Skyway Air";
				string result = voice.Phrase + " " + m.Voices["Voice 4"].Phrase;

				object soundSelection = ProgramRun.Get(Shown(run), "soundSelectionControl");
				// Only AIRLINE AMERICAN is selected in the sound list, and Add appends it as a
				// second segment after AIRLINE UNITED.
				foreach (ListViewItem item in ((ListView) ProgramRun.Get(soundSelection, "listViewSounds")).Items)
					item.Selected = item.Text == "AIRLINE AMERICAN";
				((Button) ProgramRun.Get(soundSelection, "buttonAdd")).PerformClick();
				Panel panel = (Panel) ProgramRun.Get(soundAndPhrase, "panel");
				// The control of the newest segment is expected at index 0 of the panel's
				// controls.
				WaveSelectControl american = (WaveSelectControl) panel.Controls[0];
				// The selection sets the segment's sample range, 700 to 1800.
				american.SelectionStart = 700;
				american.SelectionEnd = 1800;
				result += "|" + Segments(voice);

				// Deleting the output first makes sure the file read afterwards was written by
				// this play.
				File.Delete(sound);
				((Button) ProgramRun.Get(american, "playSelectionButton")).PerformClick();
				// The expected sound is samples 700 to 1800 of the first wave stored for AIRLINE
				// AMERICAN; the played segment must match it sample for sample.
				short[] americanSamples = new WaveFile(MainForm.GvpHandler.IdentifierCollection["AIRLINE AMERICAN"][0][0].WaveFileData).GetRawData(700, 1800);
				result += "|segment played: " + (string.Join(",", Samples(sound)) == string.Join(",", americanSamples));

				// The context menu acts on the control under the cursor, so the cursor is put at
				// the segment's centre before the popup.
				Cursor.Position = american.PointToScreen(new Point(american.Width / 2, american.Height / 2));
				// Move Up puts AIRLINE AMERICAN before AIRLINE UNITED.
				Item(Popup(american.ContextMenu), "Move Up").PerformClick();
				result += "|" + Segments(voice);

				File.Delete(sound);
				((Button) ProgramRun.Get(ProgramRun.Get(soundAndPhrase, "markerWaveSelectControl"), "playSelectionButton")).PerformClick();
				short[] unitedSamples = new WaveFile(MainForm.GvpHandler.IdentifierCollection["AIRLINE UNITED"][0][0].WaveFileData).GetRawData();
				// The whole voice is the AMERICAN part followed by all of AIRLINE UNITED; Close
				// compares it closely, not sample for sample.
				short[] expected = WaveFile.CombineRawWaveData(new short[][] { americanSamples, unitedSamples });
				result += "|voice played: " + Close(Samples(sound), expected);

				// After the move, UNITED's control is at index 0, and deleting it leaves only the
				// AMERICAN segment.
				WaveSelectControl united = (WaveSelectControl) panel.Controls[0];
				Cursor.Position = united.PointToScreen(new Point(united.Width / 2, united.Height / 2));
				Item(Popup(united.ContextMenu), "Delete").PerformClick();
				return result + "|" + Segments(voice);
			}));
		}

		private static string Segments(Voice voice)
		{
			// Each segment as identifier, start and end, separated by a comma and a space; a voice
			// without segments gives an empty string.
			string text = "";
			foreach (SoundSegment segment in voice.SoundSegments)
				text += (text == "" ? "" : ", ") + segment.Identifier + " " + segment.StartSample + " " + segment.EndSample;
			return text;
		}

		/// <summary>
		/// True when the played samples are the expected ones as far as the voicepack's lossy
		/// ADPCM allows: as many, and closely correlated.
		/// </summary>
		private static bool Close(short[] played, short[] expected)
		{
			// Normalised correlation: the sum of products over the square root of the product of
			// both sums of squares. Doubles keep the sums from overflowing.
			double both = 0, playedOnly = 0, expectedOnly = 0;
			for (int i = 0; i < played.Length && i < expected.Length; i++)
			{
				both += (double) played[i] * expected[i];
				playedOnly += (double) played[i] * played[i];
				expectedOnly += (double) expected[i] * expected[i];
			}
			// Lengths must match and the correlation must exceed 0.9. Played samples twice as loud
			// as expected give 1.0, and inverted ones give -1.0. All-zero samples give 0/0, which
			// is NaN, and NaN > 0.9 is false.
			return played.Length == expected.Length && both / Math.Sqrt(playedOnly * expectedOnly) > 0.9;
		}

		[Fact]
		public void MarkersZoomRepeatAndPhraseLock()
		{
			ProgramRun.Outcome outcome = Drive("MarkersStep");
			Assert.Equal("marker: 1 set_value|air|0|select all: 0 2499|zoom: 2 True 1|repeat: 2 True 1|lock button shown: True|unlocked: Sky Skyway <Air>|locked: Sky Sky|" +
				"no sound: 0 marker items", outcome.Result);
			Assert.Equal("All phrases will be changed to match the current phrase (Sky).", outcome.Messages[0]);
		}

		public static string MarkersStep(ProgramRun run)
		{
			run.WaitUntilReady();
			string sound = Environment.GetEnvironmentVariable("EVP_SOUND_OUT");
			// Queued for the message box that pushing the phrase lock raises; the watcher answers
			// it with OK.
			run.Answer(DialogResult.OK);
			string result = Ui(run, delegate {
				MainTreeView tree = Tree(run);
				tree.SelectedNode = ProgramRun.Find(tree.Nodes, "SKYWAY");
				Modification m = ((ModificationTreeNode) tree.SelectedNode).Modification;
				Voice voice = m.Voices["Voice 0"];
				SoundAndPhraseControl soundAndPhrase = ((ModificationControl) Shown(run)).SoundAndPhraseControl;
				TextBox phrase = (TextBox) ProgramRun.Get(soundAndPhrase, "textBoxPhrase");
				// The lock is on as the editor opens, so this phrase goes to every voice; Voice 3
				// still has it in the unlocked check below.
				phrase.Text = "Skyway <Air>";

				WaveSelectControl markers = (WaveSelectControl) ProgramRun.Get(soundAndPhrase, "markerWaveSelectControl");
				Control display = (Control) ProgramRun.Get(markers, "waveDisplayControl");
				// A marker is added where the cursor is, here a third of the way across the
				// display.
				Cursor.Position = display.PointToScreen(new Point(display.Width / 3, display.Height / 2));
				Item(Popup(display.ContextMenu), "Add &marker").PerformClick();
				// A new marker is expected to be named set_value until it is renamed through the
				// name box.
				string text = "marker: " + voice.WaveMarkers.Count + " " + voice.WaveMarkers[0].Name;
				((TextBox) ProgramRun.Get(soundAndPhrase, "markerNameTextBox")).Text = "air";
				text += "|" + voice.WaveMarkers[0].Name;
				((Button) ProgramRun.Get(soundAndPhrase, "deleteMarkerButton")).PerformClick();
				text += "|" + voice.WaveMarkers.Count;
				// The marker display's selection is not for the user to change.
				Call(display, "OnKeyDown", new KeyEventArgs(Keys.Control | Keys.A));
				text += "|select all: " + markers.SelectionStart + " " + markers.SelectionEnd;

				((Button) ProgramRun.Get(markers, "zoomIn")).PerformClick();
				// Zooming in makes ZoomFactor 2 and the display twice as wide as its panel's
				// client area; zooming out returns it to 1.
				text += "|zoom: " + markers.ZoomFactor + " " + (display.Width == 2 * ((Control) ProgramRun.Get(markers, "waveDisplayPanel")).ClientSize.Width);
				((Button) ProgramRun.Get(markers, "zoomOut")).PerformClick();
				text += " " + markers.ZoomFactor;

				File.Delete(sound);
				Button repeat = (Button) ProgramRun.Get(markers, "repeatSelectionButton");
				// Repeat shows image 2 and plays, writing the sound file; a second click brings
				// back image 1.
				repeat.PerformClick();
				text += "|repeat: " + repeat.ImageIndex + " " + File.Exists(sound);
				repeat.PerformClick();
				text += " " + repeat.ImageIndex;

				ToolBar toolBar = (ToolBar) ProgramRun.Get(soundAndPhrase, "toolBar");
				// Button 0 is the phrase lock; the check is that it lies inside the toolbar's
				// client area.
				text += "|lock button shown: " + toolBar.ClientRectangle.Contains(toolBar.Buttons[0].Rectangle);
				// Pushed is set before the protected click handler runs. With the lock released,
				// typing Sky changes only Voice 0.
				toolBar.Buttons[0].Pushed = false;
				Call(toolBar, "OnButtonClick", new ToolBarButtonClickEventArgs(toolBar.Buttons[0]));
				phrase.Text = "Sky";
				text += "|unlocked: " + voice.Phrase + " " + m.Voices["Voice 3"].Phrase;
				// Pushing the lock again raises the queued message and then sets every phrase to
				// Sky.
				toolBar.Buttons[0].Pushed = true;
				Call(toolBar, "OnButtonClick", new ToolBarButtonClickEventArgs(toolBar.Buttons[0]));
				text += "|locked: " + voice.Phrase + " " + m.Voices["Voice 3"].Phrase;

				// With its only segment deleted the voice has no sound to put markers on.
				phrase.Text = "Skyway <Air>";
				// Deletes Voice 0's only segment; afterwards the marker display's menu is built
				// again and its Add &marker items are counted.
				WaveSelectControl segment = (WaveSelectControl) ((Panel) ProgramRun.Get(soundAndPhrase, "panel")).Controls[0];
				Cursor.Position = segment.PointToScreen(new Point(segment.Width / 2, segment.Height / 2));
				Item(Popup(segment.ContextMenu), "Delete").PerformClick();
				int markerItems = 0;
				foreach (MenuItem item in Popup(display.ContextMenu).MenuItems)
					if (item.Text == "Add &marker")
						markerItems++;
				return text + "|no sound: " + markerItems + " marker items";
			});
			return Finish(run, result);
		}

		/// <summary>
		/// Voice 0 of AIRLINE SKYWAY holds the first 1001 samples of AIRLINE LONGSHORT, whose
		/// sound is about twice as long in the other voices; voice 9 is empty.
		/// </summary>
		[Fact]
		public void VoiceListCopiesPhraseAndSoundScaledToTheLengthOfEachVoice()
		{
			// The repository's make_simulator.py makes a simulator folder and a registry for this
			// test alone, so the voicepack can be changed without changing the fixture's.
			string fs = Path.Combine(folder, "fs");
			ProcessStartInfo startInfo = new ProcessStartInfo("python3", "\"" + Path.Combine(ProgramRun.Repository(), "stubs/make_simulator.py") + "\" \"" + fs + "\" \"" + Path.Combine(folder, "registry") + "\"");
			startInfo.UseShellExecute = false;
			Process.Start(startInfo).WaitForExit();
			string gvp = Directory.GetFiles(Path.Combine(fs, "SOUND"), "*big.gvp")[0];
			// AIRLINE LONGSHORT: voice 0 holds one AIRLINE UNITED segment ending at sample 2499,
			// and each other voice holds that segment plus an AIRLINE AMERICAN one, so their sound
			// is about twice as long.
			Modification longShort = new Modification();
			longShort.Identifier = "AIRLINE LONGSHORT";
			for (int i = 0; i < 10; i++)
			{
				Voice voice = new Voice();
				voice.Name = "Voice " + i;
				voice.Phrase = "Longshort";
				voice.SoundSegments.Add(Segment("AIRLINE UNITED", 2499));
				if (i > 0)
					voice.SoundSegments.Add(Segment("AIRLINE AMERICAN", 2499));
				longShort.Voices.Add(voice);
			}
			GvpHandler.UpdateGvpFile(false, new GvpHandler(gvp, fs), gvp, fs, new Modification[] { longShort });
			// Without the copy of the original header an update leaves at its end, the updated
			// voicepack reads as an original one holding AIRLINE LONGSHORT.
			byte[] updated = File.ReadAllBytes(gvp);
			FileStream stream = new FileStream(gvp, FileMode.Create);
			stream.Write(updated, 0, updated.Length - 100);
			stream.Close();
			// Voice 0 of SKYWAY then uses LONGSHORT up to sample 1000 with the phrase Skyway Air,
			// and Voice 9 has no segments.
			WriteData("AIRLINE LONGSHORT", 1000, true);

			// Drive gets this test's registry, so the program reads the changed voicepack.
			Assert.Equal("voice 1: Skyway Air, 1 segment, same part: True, lengths differ: True|" +
				"all others: Skyway Air Skyway Air|empty ones: 1 segment, same part: True, lengths differ: True; voice 5 kept AIRLINE UNITED",
				Drive("CopyStep", Path.Combine(folder, "registry")).Result);
		}

		private static SoundSegment Segment(string identifier, uint end)
		{
			SoundSegment segment = new SoundSegment();
			segment.Identifier = identifier;
			segment.EndSample = end;
			return segment;
		}

		public static string CopyStep(ProgramRun run)
		{
			run.WaitUntilReady();
			return Finish(run, Ui(run, delegate {
				MainTreeView tree = Tree(run);
				tree.SelectedNode = ProgramRun.Find(tree.Nodes, "SKYWAY");
				Modification m = ((ModificationTreeNode) tree.SelectedNode).Modification;
				ListView voices = (ListView) ProgramRun.Get(Shown(run), "listViewVoices");
				ListViewItem voice0 = voices.Items[0];
				Rectangle bounds = voice0.Bounds;
				// The cursor is put on voice 0's row, so the menu's commands copy from Voice 0.
				Cursor.Position = voices.PointToScreen(new Point(bounds.X + 4, bounds.Y + bounds.Height / 2));
				Menu menu = Popup(voices.ContextMenu);

				// Copying sound and phrase to Voice 1 gives it one segment, scaled to its longer
				// sound.
				Item(Item(menu, "Copy Sound Segments and Phrase to"), "Voice 1").PerformClick();
				string result = "voice 1: " + m.Voices["Voice 1"].Phrase + ", " + SamePart(m, "Voice 1");

				// The menu's popup handler runs again before each choice.
				menu = Popup(voices.ContextMenu);
				Item(Item(menu, "Copy Phrase to"), "All other voices").PerformClick();
				result += "|all others: " + m.Voices["Voice 5"].Phrase + " " + m.Voices["Voice 9"].Phrase;

				menu = Popup(voices.ContextMenu);
				// Only voices without segments receive sound, so Voice 9 gets the scaled segment
				// while Voice 5 keeps AIRLINE UNITED.
				Item(Item(menu, "Copy Sound Segments to"), "All voices with no Sound Segments").PerformClick();
				return result + "|empty ones: " + SamePart(m, "Voice 9") + "; voice 5 kept " + m.Voices["Voice 5"].SoundSegments[0].Identifier;
			}));
		}

		/// <summary>
		/// Whether the copied segment covers the same part of the target voice's sound as the
		/// source segment does of voice 0's.
		/// </summary>
		private static string SamePart(Modification m, string voiceName)
		{
			// The source length comes from voice 0's wave of AIRLINE LONGSHORT, and the target
			// length from the wave at the target voice's index in the voicepack.
			GvpIdentifier identifier = MainForm.GvpHandler.IdentifierCollection["AIRLINE LONGSHORT"];
			uint sourceLength = new WaveFile(identifier[0][0].WaveFileData).SampleLength;
			uint targetLength = new WaveFile(identifier[0][MainForm.GvpHandler.VoiceCollection[voiceName]].WaveFileData).SampleLength;
			SoundSegments segments = m.Voices[voiceName].SoundSegments;
			// The source segment ends at sample 1000, so it covers 1000/(sourceLength-1) of the
			// sound, and the copy must end within one sample of that part of the target. With
			// lengths 2500 and 5000, 1000/2499 times 4999 is about 2000.4, so an end of 2000
			// passes.
			double sourcePart = 1000.0 / (sourceLength - 1);
			double targetPart = (double) segments[0].EndSample / (targetLength - 1);
			// Lengths differ when the target is over one and a half times the source;
			// sourceLength*3/2 uses integer division, so a source of 2501 gives 3751.
			return segments.Count + " segment, same part: " + (segments[0].StartSample == 0 && Math.Abs(sourcePart - targetPart) * (targetLength - 1) < 1) +
				", lengths differ: " + (targetLength > sourceLength * 3 / 2);
		}

		#endregion

		#region Helpers

		private static string Ui(ProgramRun run, ProgramRun.Step step)
		{
			return (string) run.OnUiThread(step);
		}

		/// <summary>
		/// Closes the program (its question about unsaved data gets OK) and hands on the result.
		/// </summary>
		private static string Finish(ProgramRun run, string result)
		{
			// Close only posts the close to the UI thread, so the step returns its result before
			// the window has closed.
			run.Close();
			return result;
		}

		private static MainTreeView Tree(ProgramRun run)
		{
			return (MainTreeView) run.Field("mainTreeView");
		}

		/// <summary>
		/// The control the main window shows beside the tree.
		/// </summary>
		private static Control Shown(ProgramRun run)
		{
			// The first visible control of panelMain, or null when none is visible.
			foreach (Control control in ((Control) run.Field("panelMain")).Controls)
				if (control.Visible)
					return control;
			return null;
		}

		/// <summary>
		/// The tree's context menu as it is built for the node.
		/// </summary>
		private static Menu Menu(TreeNode node)
		{
			// A fresh menu is filled by the node itself, so its items are the ones the tree would
			// show for that node.
			ContextMenu menu = new ContextMenu();
			((MyTreeNode) node).PopulateContextMenu(menu);
			return menu;
		}

		private static Menu Popup(ContextMenu menu)
		{
			// OnPopup is protected; calling it runs the handlers that fill the menu, as opening
			// the menu would.
			Call(menu, "OnPopup", EventArgs.Empty);
			return menu;
		}

		private static MenuItem Item(Menu menu, string text)
		{
			// Texts must match exactly, including the & of an access key, as in Add &marker.
			foreach (MenuItem item in menu.MenuItems)
				if (item.Text == text)
					return item;
			throw new Exception("No menu item " + text);
		}

		private static void Call(object target, string name, params object[] arguments)
		{
			// The overload is chosen by the arguments' runtime types, which must match its
			// parameters exactly, so no argument may be null.
			Type[] types = new Type[arguments.Length];
			for (int i = 0; i < arguments.Length; i++)
				types[i] = arguments[i].GetType();
			// Only non-public instance methods are searched, such as a control's protected On
			// handlers, which GetMethod also finds on base classes.
			target.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance, null, types, null).Invoke(target, arguments);
		}

		/// <summary>
		/// The samples of a 16 bit PCM wave file as the sound stand-in wrote it.
		/// </summary>
		private static short[] Samples(string file)
		{
			byte[] data = File.ReadAllBytes(file);
			// Skips the 12-byte RIFF header, then walks the chunks, each a 4-byte id and a 4-byte
			// size before its payload, until it reaches the data chunk.
			int offset = 12;
			while (Encoding.ASCII.GetString(data, offset, 4) != "data")
				offset += 8 + BitConverter.ToInt32(data, offset + 4);
			// Two bytes per 16 bit sample, so a data chunk of 2002 bytes gives 1001 samples.
			short[] samples = new short[BitConverter.ToInt32(data, offset + 4) / 2];
			Buffer.BlockCopy(data, offset + 8, samples, 0, samples.Length * 2);
			return samples;
		}

		#endregion
	}
}
