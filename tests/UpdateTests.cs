using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using ICSharpCode.SharpZipLib.Checksums;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace EditVoicepack.Tests
{
	/// <summary>
	/// The About window (UpdateForm): online updates from the stand-in update server
	/// (stubs/UpdateServer), offline update files and the automatic check.
	/// </summary>
	public class UpdateTests : IClassFixture<StandInVoicepack>, IDisposable
	{
		private StandInVoicepack standIn;
		/// <summary>
		/// xUnit builds a new instance for each Fact, so each Fact gets its own folder for its
		/// config, update files and user data.
		/// </summary>
		private string folder = Path.Combine(Path.GetTempPath(), "evp-update-" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// Only the online test sets this, so Dispose kills a process only when it is non-null.
		/// </summary>
		private Process server = null;

		public UpdateTests(StandInVoicepack standIn)
		{
			this.standIn = standIn;
			Directory.CreateDirectory(folder);
		}

		public void Dispose()
		{
			if (server != null)
			{
				server.Kill();
				// Kill only starts termination; the wait makes sure the server process has ended
				// before Dispose goes on.
				server.WaitForExit();
			}
			// Recursive, since runs leave the config, update files and the userdata folder behind.
			Directory.Delete(folder, true);
		}

		[Fact]
		public void OnlineUpdateIsFoundAtStartAndInstalledThenNothingIsNewer()
		{
			// The same number is passed to the server and put into the URL, so the program reaches
			// this server.
			int port = ProgramRun.FreePort();
			server = ProgramRun.StartServer("UpdateServer", port.ToString());
			UseUpdateServer("http://127.0.0.1:" + port + "/FlightSimulator/EditVoicepack/Update.asmx");
			ProgramRun.Outcome outcome = ProgramRun.Drive(folder, standIn.RegistryPath, GetType(), "InstallOnlineUpdate");
			// Before the install: the version and a last update of 2026-12-13. After it: the top
			// node texts, the second node's children EDDF and EVPAIR, Airlines still Excluded,
			// last update 2027-01-15 12:00 UTC and dirty data. Then the status and button text of
			// the second check follow.
			Assert.Equal(typeof(MainForm).Assembly.GetName().Version + " " + Shown(new DateTime(2026, 12, 13)) + " | " +
				"Custom Updates: EDDF EVPAIR | Airlines Excluded | " + Shown(new DateTime(2027, 1, 15, 12, 0, 0)) + " dirty | Ready &Check for Update", outcome.Result);
		}

		public static string InstallOnlineUpdate(ProgramRun run)
		{
			run.WaitUntilReady();
			Form about = (Form) run.Field("updateForm");
			Button button = (Button) ProgramRun.Get(about, "manualCheckButton");
			// The check at start finds the server's newer update and relabels the button, so
			// waiting for that text also waits for the check to end.
			run.WaitFor(delegate { return button.Enabled && button.Text == "&Install Update"; });
			string result = (string) run.OnUiThread(delegate {
				// Read before the install, so the labels still show the installed data's version
				// and date.
				string text = ((Label) ProgramRun.Get(about, "labelVersion")).Text + " " + ((Label) ProgramRun.Get(about, "labelLastUpdate")).Text + " | ";
				// Excluded before installing; the result reports the group's state after the
				// install.
				foreach (Group group in MainForm.LocalDataStorage.GroupsRoot.Items[0].Items)
					if (group.Name == "Airlines")
						group.IncludedState = IncludedStates.Excluded;
				// With the button reading Install Update, its click handler installs, and the tree
				// is read afterwards in the same delegate.
				Handler(about, "manualCheckButton_Click");
				foreach (TreeNode node in ((TreeView) run.Field("mainTreeView")).Nodes)
					text += node.Text + " ";
				text = text.TrimEnd() + ":";
				TreeNode updates = ((TreeView) run.Field("mainTreeView")).Nodes[1];
				updates.Expand();
				foreach (TreeNode node in updates.Nodes)
					text += " " + node.Text;
				foreach (Group group in MainForm.LocalDataStorage.GroupsRoot.Items[0].Items)
					if (group.Name == "Airlines")
						text += " | Airlines " + group.IncludedState;
				return text + " | " + ((Label) ProgramRun.Get(about, "labelLastUpdate")).Text + (MainForm.LocalDataStorage.Dirty ? " dirty" : "");
			});
			// Checking again: the server has nothing newer.
			run.OnUiThread(delegate { Handler(about, "manualCheckButton_Click"); return null; });
			// The second check ends when the button is enabled again; only then are the status and
			// button text read.
			run.WaitFor(delegate { return button.Enabled; });
			result += " | " + (string) run.OnUiThread(delegate { return ((StatusBar) ProgramRun.Get(about, "statusBar")).Text + " " + button.Text; });
			// Queues No for the message box that closing brings up, so the changed data is not
			// saved.
			run.Answer(DialogResult.No);
			run.Close();
			return result;
		}

		[Fact]
		public void ServerDownGivesTheFailedStatusAndADoubleClickTellsWhy()
		{
			// Nothing is started on this free port, so the check at start is refused.
			UseUpdateServer("http://127.0.0.1:" + ProgramRun.FreePort() + "/FlightSimulator/EditVoicepack/Update.asmx");
			ProgramRun.Outcome outcome = ProgramRun.Drive(folder, standIn.RegistryPath, GetType(), "DoubleClickFailedStatus");
			Assert.Equal("Ready (Last attempt to contact the server failed)", outcome.Result);
			Assert.Single(outcome.Messages);
			// The double click shows exactly one message box, whose text holds the error of the
			// failed attempt.
			Assert.Contains("Connection refused", (string) outcome.Messages[0]);
		}

		public static string DoubleClickFailedStatus(ProgramRun run)
		{
			run.WaitUntilReady();
			Form about = (Form) run.Field("updateForm");
			WaitUntilChecked(run, about);
			StatusBar status = (StatusBar) ProgramRun.Get(about, "statusBar");
			// The message box is answered while the double click waits for it.
			run.OnUiThread(delegate { Handler(about, "statusBar_DoubleClick"); return null; });
			string text = (string) run.OnUiThread(delegate { return status.Text; });
			run.Close();
			return text;
		}

		[Fact]
		public void OfflineUpdateFileIsInstalledOnceAndRefusedWhenNotNewer()
		{
			// Nothing listens on this port, so the check at start fails and only the offline files
			// change the data.
			UseUpdateServer("http://127.0.0.1:" + ProgramRun.FreePort() + "/");
			// Its data's last update is later than the shipped 2026-12-13, so this file is
			// accepted.
			MakeUpdateFile(Path.Combine(folder, "Update.EvpUpd"), new DateTime(2027, 1, 15, 12, 0, 0), "2027-01-15T12:00:00Z");
			// Dated later than its data, which is older than the installed update.
			MakeUpdateFile(Path.Combine(folder, "Older.EvpUpd"), new DateTime(2027, 2, 1), "2026-12-20T00:00:00Z");
			ProgramRun.Outcome outcome = ProgramRun.Drive(folder, standIn.RegistryPath, GetType(), "OpenOfflineUpdateTwice");
			// The first open installs; opening the same file again and opening Older are refused;
			// a manual check after that leaves the date at 2027-01-15.
			Assert.Equal("Custom Updates 2027-01-15T12:00:00Z dirty|older refused, then the button: 2027-01-15T12:00:00Z", outcome.Result);
			// Both refusals show the same text, so exactly two messages match.
			Assert.Equal(2, Array.FindAll((string[]) outcome.Messages.ToArray(typeof(string)), delegate(string message) {
				return message == "Unable to load update: \nA similar or newer update is already installed"; }).Length);
		}

		public static string OpenOfflineUpdateTwice(ProgramRun run)
		{
			run.WaitUntilReady();
			Form about = (Form) run.Field("updateForm");
			WaitUntilChecked(run, about);
			// The driver opens files from the run's base directory, which is the folder where the
			// Fact wrote them.
			string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Update.EvpUpd");
			OpenOfflineUpdate(run, about, file);
			string result = (string) run.OnUiThread(delegate { return TopGroups() + " " + MainForm.LocalDataStorage.LastUpdateText + (MainForm.LocalDataStorage.Dirty ? " dirty" : ""); });
			OpenOfflineUpdate(run, about, file);
			OpenOfflineUpdate(run, about, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Older.EvpUpd"));
			Button button = (Button) ProgramRun.Get(about, "manualCheckButton");
			// The click starts a check against a port with no server; LastUpdateText is read as
			// soon as the handler returns.
			result += "|older refused, then the button: " + (string) run.OnUiThread(delegate { Handler(about, "manualCheckButton_Click"); return MainForm.LocalDataStorage.LastUpdateText; });
			run.WaitFor(delegate { return button.Enabled; });
			run.Answer(DialogResult.No);
			run.Close();
			return result;
		}

		[Fact]
		public void MinimumUpdateBesideTheProgramIsInstalledAtStart()
		{
			UseUpdateServer("http://127.0.0.1:" + ProgramRun.FreePort() + "/");
			// The file is installed during start with no click, so DataAfterStart only reads the
			// result.
			MakeUpdateFile(Path.Combine(folder, "MinimumUpdate.evpdata"), new DateTime(2027, 1, 15, 12, 0, 0), "2027-01-15T12:00:00Z");
			ProgramRun.Outcome outcome = ProgramRun.Drive(folder, standIn.RegistryPath, GetType(), "DataAfterStart");
			Assert.Equal("Custom Updates 2027-01-15T12:00:00Z dirty", outcome.Result);
		}

		public static string DataAfterStart(ProgramRun run)
		{
			run.WaitUntilReady();
			WaitUntilChecked(run, (Form) run.Field("updateForm"));
			string result = (string) run.OnUiThread(delegate { return TopGroups() + " " + MainForm.LocalDataStorage.LastUpdateText + (MainForm.LocalDataStorage.Dirty ? " dirty" : ""); });
			run.Answer(DialogResult.No);
			run.Close();
			return result;
		}

		[Fact]
		public void AutomaticCheckBoxIsStoredInTheUserPreferences()
		{
			UseUpdateServer("http://127.0.0.1:" + ProgramRun.FreePort() + "/");
			ProgramRun.Outcome outcome = ProgramRun.Drive(folder, standIn.RegistryPath, GetType(), "UncheckAutomaticCheck");
			// True shows the box was checked before the driver cleared it.
			Assert.Equal("True", outcome.Result);
			XmlDocument preferences = new XmlDocument();
			preferences.Load(Path.Combine(folder, "userdata/EditVoicepack/UserPreferences.xml"));
			// The driver waits for the process to exit, so the file is complete when it is read
			// here.
			Assert.Equal("false", preferences.DocumentElement["checkforupdatesonstartup"].InnerText);
		}

		public static string UncheckAutomaticCheck(ProgramRun run)
		{
			run.WaitUntilReady();
			Form about = (Form) run.Field("updateForm");
			WaitUntilChecked(run, about);
			string before = (string) run.OnUiThread(delegate {
				CheckBox box = (CheckBox) ProgramRun.Get(about, "autoCheckCheckBox");
				bool wasChecked = box.Checked;
				box.Checked = false;
				// Setting Checked does not call the private Click handler, so the handler is
				// invoked by hand after the change.
				Handler(about, "autoCheckCheckBox_Click");
				return wasChecked.ToString();
			});
			run.Close();
			run.WaitForExit();
			return before;
		}

		/// <summary>
		/// Waits until the check at start has ended (closing the program while it runs ends the
		/// process when its answer comes).
		/// </summary>
		private static void WaitUntilChecked(ProgramRun run, Form about)
		{
			// Both outcomes start with Ready, e.g. "Ready (Last attempt to contact the server
			// failed)" after a failure.
			run.WaitFor(delegate { return ((StatusBar) ProgramRun.Get(about, "statusBar")).Text.StartsWith("Ready"); });
		}

		/// <summary>
		/// Offline Update... with the file chosen in its file dialog.
		/// </summary>
		private static void OpenOfflineUpdate(ProgramRun run, Form about, string file)
		{
			ManualResetEvent done = new ManualResetEvent(false);
			// Posted rather than run through OnUiThread because the handler blocks in its file
			// dialog until ChooseFiles answers it from this thread; the event is set once the
			// handler, message boxes included, has returned.
			about.BeginInvoke(new MethodInvoker(delegate { Handler(about, "buttonOfflineUpdate_Click"); done.Set(); }));
			run.ChooseFiles(file);
			// After 30000 ms the test fails instead of hanging.
			if (!done.WaitOne(30000))
				throw new TimeoutException("Offline Update did not end.");
		}

		private static string TopGroups()
		{
			string text = "";
			// Top-level group names joined by single spaces, e.g. groups Custom and Updates give
			// "Custom Updates".
			foreach (Group group in MainForm.LocalDataStorage.GroupsRoot.Items)
				text += (text == "" ? "" : " ") + group.Name;
			return text;
		}

		/// <summary>
		/// An update file of the stand-in server's data, made as MainForm.menuItemSendToServer_Click
		/// makes it: "EDVP", then a zip with the data file as EditVoicepack31Update.xml and the
		/// date in the comment; the data's LastUpdate is dataLastUpdate.
		/// </summary>
		private static void MakeUpdateFile(string file, DateTime lastUpdate, string dataLastUpdate)
		{
			byte[] data = System.Text.Encoding.UTF8.GetBytes(File.ReadAllText(Path.Combine(ProgramRun.Repository(), "stubs/UpdateServer/UpdateData.xml"))
				.Replace("lastupdate=\"2027-01-15T12:00:00Z\"", "lastupdate=\"" + dataLastUpdate + "\""));
			Stream stream = File.Create(file);
			// The four ASCII bytes E, D, V, P precede the zip data.
			stream.Write(new byte[] { (byte) 'E', (byte) 'D', (byte) 'V', (byte) 'P' }, 0, 4);
			ZipOutputStream zip = new ZipOutputStream(stream);
			ZipEntry entry = new ZipEntry("EditVoicepack31Update.xml");
			entry.DateTime = lastUpdate;
			// Size and CRC are set before PutNextEntry, so the entry's local header already
			// carries them.
			entry.Size = data.Length;
			Crc32 crc = new Crc32();
			crc.Update(data);
			entry.Crc = crc.Value;
			// The sortable "s" format gives e.g. "Date:2027-01-15T12:00:00" for 15 January 2027,
			// 12:00.
			zip.SetComment("Date:" + lastUpdate.ToString("s"));
			zip.PutNextEntry(entry);
			zip.Write(data, 0, data.Length);
			zip.Finish();
			// Finish writes the central directory with the comment; Close also closes the file
			// stream.
			zip.Close();
		}

		/// <summary>
		/// The program's config in the run's folder (the test assembly's, which the run's process
		/// reads) with the update service's URL setting.
		/// </summary>
		private void UseUpdateServer(string url)
		{
			// The config is named after the test assembly's file, with ".config" appended.
			string name = Path.GetFileName(typeof(ProgramRun).Assembly.Location) + ".config";
			XmlDocument config = new XmlDocument();
			// The built config beside the tests is loaded and extended, and the copy is saved in
			// the run's folder, so the original is left unchanged.
			config.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name));
			XmlElement settings = config.CreateElement("appSettings");
			XmlElement setting = config.CreateElement("add");
			setting.SetAttribute("key", "EditVoicepack.UpdateService.Update");
			setting.SetAttribute("value", url);
			settings.AppendChild(setting);
			config.DocumentElement.AppendChild(settings);
			config.Save(Path.Combine(folder, name));
		}

		/// <summary>
		/// A date as the About window shows the last update.
		/// </summary>
		private static string Shown(DateTime lastUpdate)
		{
			// Converted to local time and formatted with the current culture's short date and long
			// time patterns, so the expected text follows the machine's settings.
			DateTime local = lastUpdate.ToLocalTime();
			return local.ToShortDateString() + " " + local.ToLongTimeString();
		}

		private static void Handler(object owner, string method)
		{
			// Calls the private instance method as an event handler with a null sender and
			// EventArgs.Empty; a misspelt name makes GetMethod return null and the call throw.
			owner.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, new object[] { null, EventArgs.Empty });
		}

	}
}
