/*
 * Checks the program's start in a process of its own. With the fixture's registry the program gets
 * ready and shows the shipped groups under one root. With no registry value, or with a damaged
 * data file, it shows the matching message. Each test has its own temporary folder, which Drive
 * fills with the built files without replacing any already there.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace EditVoicepack.Tests
{
	/// <summary>
	/// The start of the program (MainForm.Main) on the stand-in simulator.
	/// </summary>
	public class StartTests : IClassFixture<StandInVoicepack>, IDisposable
	{
		private StandInVoicepack standIn;
		private string folder = Path.Combine(Path.GetTempPath(), "evp-start-" + Guid.NewGuid().ToString("N"));

		public StartTests(StandInVoicepack standIn)
		{
			this.standIn = standIn;
		}

		public void Dispose()
		{
			Directory.Delete(folder, true);
		}

		[Fact]
		public void GoodStartFillsTheTreeWithTheDataFilesGroups()
		{
			ProgramRun.Outcome outcome = ProgramRun.Drive(folder, standIn.RegistryPath, GetType(), "TreeAfterStart");
			Assert.Equal("EditVoicepack Custom: Aircrafts Airlines Airports", outcome.Result);
			Assert.Empty(outcome.Messages);
		}

		public static string TreeAfterStart(ProgramRun run)
		{
			run.WaitUntilReady();
			string tree = (string) run.OnUiThread(delegate {
				string text = run.MainForm.Text;
				foreach (TreeNode node in ((TreeView) run.Field("mainTreeView")).Nodes)
				{
					text += " " + node.Text + ":";
					foreach (TreeNode child in node.Nodes)
						text += " " + child.Text;
				}
				return text;
			});
			// Closing lets the program's Main return, so the process ends with status 0 and Drive
			// accepts the run.
			run.Close();
			return tree;
		}

		[Fact]
		public void NoRegistryValueGivesTheRegistryMessage()
		{
			ProgramRun.Outcome outcome = ProgramRun.Drive(folder, Path.Combine(folder, "empty-registry"), GetType(), "Nothing");
			Assert.Contains("is missing or does not point to a valid installation of Flight Simulator", (string) outcome.Messages[0]);
		}

		public static string Nothing(ProgramRun run)
		{
			// The step does not close the window; it waits at most 30 seconds, 300 times 100 ms,
			// for Main to return.
			run.WaitForExit();
			return "";
		}

		[Fact]
		public void DamagedDataFileGivesTheDataFileError()
		{
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, "EditVoicepackData.xml"), "<?xml version=\"1.0\"?><damaged");
			ProgramRun.Outcome outcome = ProgramRun.Drive(folder, standIn.RegistryPath, GetType(), "Nothing");
			Assert.Single(outcome.Messages);
			Assert.StartsWith("An error occured loading the data file - it might have been damaged.", (string) outcome.Messages[0]);
		}
	}
}
