using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace EditVoicepack.Tests
{
	/// <summary>
	/// Send to Server (ModificationTreeNode.OnUpdateServer and SendModReqWizard) against the
	/// stand-in upload server (stubs/UploadServer) and the stand-in update server
	/// (stubs/UpdateServer), each started by the test on a free port. The data file holds the
	/// shipped groups, a last update later than the update server's, and custom airlines.
	/// </summary>
	public class UploadTests : IClassFixture<StandInVoicepack>, IDisposable
	{
		private StandInVoicepack standIn;
		private string folder = Path.Combine(Path.GetTempPath(), "evp-upload-" + Guid.NewGuid().ToString("N"));
		private ArrayList servers = new ArrayList();
		private string uploadUrl;

		public UploadTests(StandInVoicepack standIn)
		{
			this.standIn = standIn;
			Directory.CreateDirectory(folder);
		}

		public void Dispose()
		{
			foreach (Process server in servers)
			{
				if (!server.HasExited)
					server.Kill();
				server.WaitForExit();
			}
			Directory.Delete(folder, true);
		}

		[Fact]
		public void CustomModificationIsUploadedAndStoredWithItsUploader()
		{
			StartServers();
			WriteData(Modification("EVPTEST", "Evptest", true));
			Assert.Equal("The upload is complete.", ProgramRun.Drive(folder, standIn.RegistryPath, GetType(), "SendThroughTheWizard").Result);

			XmlDocument store = new XmlDocument();
			store.Load(Path.Combine(folder, "ModReqData.xml"));
			XmlNodeList requests = store.DocumentElement.ChildNodes;
			XmlElement request = (XmlElement) requests[0];
			Assert.Equal("1 new pending|Jane Tester|jane@example.org|Stand-in airline.|AIRLINE EVPTEST 10 Evptest",
				requests.Count + " " + request.GetAttribute("type") + " " + request.GetAttribute("state") + "|" + request["evp:name"].InnerText + "|" +
				request["evp:email"].InnerText + "|" + request["evp:comment"].InnerText + "|" +
				request["evp:modification"].GetAttribute("identifier") + " " + request["evp:modification"]["evp:voices"].ChildNodes.Count + " " +
				((XmlElement) request["evp:modification"]["evp:voices"].LastChild).GetAttribute("phrase"));
			// The name and e-mail address are remembered.
			XmlDocument preferences = new XmlDocument();
			preferences.Load(Path.Combine(folder, "userdata/EditVoicepack/UserPreferences.xml"));
			Assert.Equal("Jane Tester jane@example.org", preferences.DocumentElement["uploadname"].InnerText + " " + preferences.DocumentElement["uploademail"].InnerText);
		}

		public static string SendThroughTheWizard(ProgramRun run)
		{
			run.WaitUntilReady();
			Form wizard = OpenWizard(run, "EVPTEST");
			Button next = (Button) ProgramRun.Get(wizard, "buttonNext");
			string check = WaitForCheck(run, wizard);
			if (!next.Enabled)
			{
				// Closed, so that the program can end.
				run.OnUiThread(delegate { ((Button) ProgramRun.Get(wizard, "buttonCancel")).PerformClick(); return null; });
				run.WaitFor(delegate { return clicked; });
				throw new Exception(check);
			}
			run.OnUiThread(delegate {
				next.PerformClick(); // a custom modification: to the groups
				next.PerformClick();
				((TextBox) ProgramRun.Get(Page(wizard, "Comment"), "textBoxComment")).Text = "Stand-in airline.";
				next.PerformClick();
				((TextBox) ProgramRun.Get(Page(wizard, "UserInfo"), "textBoxName")).Text = "Jane Tester";
				((TextBox) ProgramRun.Get(Page(wizard, "UserInfo"), "textBoxEmail")).Text = "jane@example.org";
				next.PerformClick(); // to the summary
				next.PerformClick(); // sends it
				return null;
			});
			Button finish = (Button) ProgramRun.Get(wizard, "buttonFinish");
			run.WaitFor(delegate { return finish.Enabled; });
			string answer = (string) run.OnUiThread(delegate {
				string text = ((Label) ProgramRun.Get(Page(wizard, "Upload"), "labelStatus")).Text;
				finish.PerformClick();
				return text;
			});
			run.WaitFor(delegate { return clicked; });
			run.Answer(DialogResult.No);
			run.Close();
			run.WaitForExit();
			return answer;
		}

		[Fact]
		public void SecondUploadOfAPendingIdentifierIsRefusedWithTheServersMessage()
		{
			StartServers();
			WriteData(Modification("EVPTEST", "Evptest", true));
			// Someone else's request for the same identifier is pending.
			EditVoicepack.SendModificationService.SendModificationRequest service = new EditVoicepack.SendModificationService.SendModificationRequest();
			service.Url = uploadUrl;
			Modification pending = new Modification();
			pending.Identifier = "AIRLINE EVPTEST";
			for (int i = 0; i < 10; i++)
			{
				Voice voice = new Voice();
				voice.Name = "Voice " + i;
				pending.Voices.Add(voice);
			}
			Assert.Equal("The upload is complete.", service.Upload("new", "", "Someone Else", "", "1.0", "evpstandin_big.gvp", 1, pending));

			Assert.Equal("The server already contains a request for adding or changing a modification with the same Identifier. " +
				"Please wait until it has been processed before requesting further modifications.\n\nThe request cannot be sent now. Next: False",
				ProgramRun.Drive(folder, standIn.RegistryPath, GetType(), "TrySendingAgain").Result);
		}

		public static string TrySendingAgain(ProgramRun run)
		{
			run.WaitUntilReady();
			Form wizard = OpenWizard(run, "EVPTEST");
			string result = WaitForCheck(run, wizard) + " Next: " + ((Button) ProgramRun.Get(wizard, "buttonNext")).Enabled;
			run.OnUiThread(delegate { ((Button) ProgramRun.Get(wizard, "buttonCancel")).PerformClick(); return null; });
			run.WaitFor(delegate { return clicked; });
			run.Answer(DialogResult.No);
			run.Close();
			return result;
		}

		[Fact]
		public void ChecksBeforeTheWizardShowTheirMessageAndOpenNoWizard()
		{
			WriteData(Modification("[NEW]", "New", true) + Modification("EVPEMPTY", "", true) + Modification("EVPSILENT", "Evpsilent", false));
			ProgramRun.Outcome outcome = ProgramRun.Drive(folder, standIn.RegistryPath, GetType(), "SendIncomplete");
			Assert.Equal("no wizard", outcome.Result);
			string reasons = "";
			string unable = "Unable to upload for the following reason:\n\n  ";
			foreach (string message in outcome.Messages)
				if (message.StartsWith(unable))
					reasons += message.Substring(unable.Length) + "|";
			Assert.Equal("Please specify an Identifyer before uploading.|One or more phrases are empty.|" +
				"One or more voices do not have any sound segments.|", reasons);
		}

		public static string SendIncomplete(ProgramRun run)
		{
			run.WaitUntilReady();
			foreach (string name in new string[] { "[NEW]", "EVPEMPTY", "EVPSILENT" })
			{
				ClickSendToServer(run, name);
				// The message box is answered by ProgramRun; a wizard would keep the click from returning.
				run.WaitFor(delegate { return clicked; });
			}
			run.Answer(DialogResult.No);
			run.Close();
			return "no wizard";
		}

		/// <summary>
		/// Set when the click of ClickSendToServer has returned (after its message box or wizard).
		/// </summary>
		private static bool clicked;

		/// <summary>
		/// Clicks "Send to Server..." of the node's context menu, from the program's message loop
		/// as a click is.
		/// </summary>
		private static void ClickSendToServer(ProgramRun run, string node)
		{
			clicked = false;
			run.MainForm.BeginInvoke(new MethodInvoker(delegate {
				ContextMenu menu = new ContextMenu();
				((MyTreeNode) ProgramRun.Find(((TreeView) run.Field("mainTreeView")).Nodes, node)).PopulateContextMenu(menu);
				foreach (MenuItem item in menu.MenuItems)
					if (item.Text == "Send to Server...")
						item.PerformClick();
				clicked = true;
			}));
		}

		private static Form OpenWizard(ProgramRun run, string node)
		{
			ClickSendToServer(run, node);
			Form wizard = null;
			run.WaitFor(delegate {
				foreach (Form form in Application.OpenForms)
					if (form is SendModReqWizard && form.Visible)
						wizard = form;
				return wizard != null;
			});
			return wizard;
		}

		/// <summary>
		/// Waits until the first page has the servers' answers (its status no longer ends in
		/// "...") and returns its status.
		/// </summary>
		private static string WaitForCheck(ProgramRun run, Form wizard)
		{
			Label status = (Label) ProgramRun.Get(Page(wizard, "CheckUpToDate"), "labelStatus");
			run.WaitFor(delegate { return status.Text != "" && !status.Text.EndsWith("..."); });
			return (string) run.OnUiThread(delegate { return status.Text; });
		}

		private static WizardPage Page(Form wizard, string name)
		{
			foreach (WizardPage page in (ArrayList) ProgramRun.Get(wizard, "pages"))
				if (page.GetType().Name == "SendModReqWizardPage" + name)
					return page;
			throw new Exception("No page " + name);
		}

		/// <summary>
		/// A custom airline with 10 voices, each with a sound segment, whose phrase is phrase; voice
		/// 9 has a sound only when sound9.
		/// </summary>
		private static string Modification(string name, string phrase, bool sound9)
		{
			StringBuilder voices = new StringBuilder();
			for (int i = 0; i < 10; i++)
			{
				voices.AppendFormat("<evp:voice name=\"Voice {0}\" phrase=\"{1}\">", i, phrase);
				if (i < 9 || sound9)
					voices.Append("<evp:sound_segments><evp:sound_segment identifier=\"AIRLINE UNITED\" start_sample=\"0\" end_sample=\"2499\" variation=\"0\" /></evp:sound_segments>");
				voices.Append("</evp:voice>");
			}
			return "<evp:modification id=\"ID" + Guid.NewGuid() + "\" identifier=\"AIRLINE " + name + "\" included=\"default\">" +
				"<evp:author>h9</evp:author><evp:comment>" + name + " (Nowhere)</evp:comment>" +
				"<evp:groupreferences><evp:groupreference idref=\"ID6d1f0b52-3c1e-4c43-9a55-0b6f2a9e4c02\" /></evp:groupreferences>" +
				"<evp:voices>" + voices + "</evp:voices></evp:modification>";
		}

		/// <summary>
		/// The data file with the modifications, and user preferences without the check for
		/// updates at start.
		/// </summary>
		private void WriteData(string modifications)
		{
			string data = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EditVoicepackData.xml"));
			data = data.Replace("lastupdate=\"2026-12-13T00:00:00Z\"", "lastupdate=\"2030-01-01T00:00:00Z\"");
			data = data.Replace("<evp:modifications />", "<evp:modifications>" + modifications + "</evp:modifications>");
			File.WriteAllText(Path.Combine(folder, "EditVoicepackData.xml"), data);
			Directory.CreateDirectory(Path.Combine(folder, "userdata/EditVoicepack"));
			File.WriteAllText(Path.Combine(folder, "userdata/EditVoicepack/UserPreferences.xml"),
				"<editvoicepack_userpreferences xmlns=\"http://voicepack-tools.example/FlightSimulator/EditVoicepack/UserPreferences\">" +
				"<checkforupdatesonstartup>false</checkforupdatesonstartup></editvoicepack_userpreferences>");
		}

		/// <summary>
		/// Starts the two stand-in servers (the upload server's store is ModReqData.xml in the
		/// run's folder) and points the program at them through its config (the test assembly's,
		/// which the run's process reads).
		/// </summary>
		private void StartServers()
		{
			int updatePort = ProgramRun.FreePort();
			servers.Add(ProgramRun.StartServer("UpdateServer", updatePort.ToString()));
			int uploadPort = ProgramRun.FreePort();
			servers.Add(ProgramRun.StartServer("UploadServer", uploadPort + " \"" + Path.Combine(folder, "ModReqData.xml") + "\""));
			uploadUrl = "http://127.0.0.1:" + uploadPort + "/SendModificationRequest.asmx";

			string name = Path.GetFileName(typeof(ProgramRun).Assembly.Location) + ".config";
			XmlDocument config = new XmlDocument();
			config.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name));
			XmlElement settings = config.CreateElement("appSettings");
			settings.InnerXml = "<add key=\"EditVoicepack.UpdateService.Update\" value=\"http://127.0.0.1:" + updatePort + "/FlightSimulator/EditVoicepack/Update.asmx\" />" +
				"<add key=\"EditVoicepack.SendModificationService.SendModificationRequest\" value=\"" + uploadUrl + "\" />";
			config.DocumentElement.AppendChild(settings);
			config.Save(Path.Combine(folder, name));
		}

	}
}
