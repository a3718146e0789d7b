using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace EditVoicepack.Tests
{
	/// <summary>
	/// Runs the program as it is started (MainForm.Main) in a process of its own, in a folder of its
	/// own, on the stand-in simulator. This assembly is that process's entry point: it starts the
	/// program's Main and, on a second thread, a step of the tests (a static method taking the
	/// ProgramRun) that acts on the program. Message boxes are recorded and answered.
	/// </summary>
	public class ProgramRun
	{
		/// <summary>
		/// What a run printed: the texts of its message boxes and the step's result.
		/// </summary>
		public class Outcome
		{
			public ArrayList Messages = new ArrayList();
			public string Result = null;
			public string Error = null;
			public string Output = "";
		}

		/// <summary>
		/// Copies the built program and the tests into folder, starts the program there with the
		/// Mono registry registryPath, runs the step (a public static method of type stepType taking
		/// a ProgramRun and returning a string) and returns what it printed. Files already in folder
		/// are kept, so a test may put its own data file there first.
		/// </summary>
		public static Outcome Drive(string folder, string registryPath, Type stepType, string step, params string[] environment)
		{
			string built = AppDomain.CurrentDomain.BaseDirectory;
			Directory.CreateDirectory(folder);
			foreach (string file in Directory.GetFiles(built))
			{
				string target = Path.Combine(folder, Path.GetFileName(file));
				if (!File.Exists(target))
					File.Copy(file, target);
			}
			ProcessStartInfo startInfo = new ProcessStartInfo("mono", "\"" + Path.Combine(folder, Path.GetFileName(typeof(ProgramRun).Assembly.Location)) + "\" " + stepType.FullName + " " + step);
			startInfo.UseShellExecute = false;
			startInfo.RedirectStandardOutput = true;
			startInfo.RedirectStandardError = true;
			startInfo.WorkingDirectory = folder;
			startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = registryPath;
			startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
			startInfo.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(folder, "userdata");
			// Mono's file dialogs open in the Desktop folder and refuse a typed file name when it is missing.
			startInfo.EnvironmentVariables["XDG_DESKTOP_DIR"] = folder;
			for (int i = 0; i + 1 < environment.Length; i += 2)
				startInfo.EnvironmentVariables[environment[i]] = environment[i + 1];
			Process process = Process.Start(startInfo);
			StringBuilder errors = new StringBuilder();
			process.ErrorDataReceived += delegate(object sender, DataReceivedEventArgs e) { lock (errors) errors.Append(e.Data).Append('\n'); };
			process.BeginErrorReadLine();
			// A run that hangs is ended, so that its test fails instead of the whole test run hanging.
			System.Threading.Timer watchdog = new System.Threading.Timer(delegate { try { process.Kill(); } catch (Exception) {} }, null, 300000, Timeout.Infinite);
			Outcome outcome = new Outcome();
			string line;
			while ((line = process.StandardOutput.ReadLine()) != null)
			{
				outcome.Output += line + "\n";
				if (line.StartsWith("MESSAGE:"))
					outcome.Messages.Add(Decode(line.Substring(8)));
				else if (line.StartsWith("RESULT:"))
					outcome.Result = Decode(line.Substring(7));
				else if (line.StartsWith("ERROR:"))
					outcome.Error = Decode(line.Substring(6));
			}
			process.WaitForExit();
			watchdog.Dispose();
			if (outcome.Error != null)
				throw new Exception("The step failed in the program's process:\n" + outcome.Error);
			// A run whose process did not end normally fails its test.
			if (process.ExitCode != 0)
				lock (errors)
					throw new Exception("The program's process ended with status " + process.ExitCode + ":\n" + errors);
			return outcome;
		}

		private static string Encode(string text)
		{
			return text == null ? "" : text.Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n");
		}

		private static string Decode(string text)
		{
			return text.Replace("\\n", "\n").Replace("\\r", "\r").Replace("\\\\", "\\");
		}

		/// <summary>
		/// The program's process: args are the step's type and method.
		/// </summary>
		[STAThread]
		public static int Main(string[] args)
		{
			ProgramRun run = new ProgramRun();
			MethodInfo step = Type.GetType(args[0]).GetMethod(args[1]);
			new Thread(run.Watch).Start();
			Thread stepThread = new Thread(delegate() {
				try
				{
					Print("RESULT:", (string) step.Invoke(null, new object[] { run }));
				}
				catch (Exception e)
				{
					Print("ERROR:", (e.InnerException != null ? e.InnerException : e).ToString());
					run.Close();
				}
			});
			stepThread.Start();
			Assembly program = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EditVoicepack.exe"));
			program.GetType("EditVoicepack.MainForm").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
			run.ended = true;
			stepThread.Join();
			return 0;
		}

		private static void Print(string kind, string text)
		{
			lock (typeof(ProgramRun))
			{
				Console.WriteLine(kind + Encode(text));
				Console.Out.Flush();
			}
		}

		private ArrayList answers = new ArrayList();
		private ArrayList seen = new ArrayList();
		private Form mainForm;
		private volatile bool ended;

		/// <summary>
		/// Message boxes are printed with their text and closed with the next queued answer, or
		/// with OK.
		/// </summary>
		private void Watch()
		{
			while (!ended)
			{
				Thread.Sleep(100);
				Form[] forms;
				try
				{
					forms = new Form[Application.OpenForms.Count];
					((ICollection) Application.OpenForms).CopyTo(forms, 0);
				}
				catch (Exception)
				{
					continue;
				}
				foreach (Form form in forms)
				{
					if (form == null)
						continue;
					if (form.GetType().FullName == "EditVoicepack.MainForm")
						mainForm = form;
					if (form.GetType().Name != "MessageBoxForm" || seen.Contains(form))
						continue;
					seen.Add(form);
					Print("MESSAGE:", (string) form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
					DialogResult answer = DialogResult.OK;
					lock (answers)
					{
						if (answers.Count > 0)
						{
							answer = (DialogResult) answers[0];
							answers.RemoveAt(0);
						}
					}
					Form box = form;
					form.BeginInvoke(new MethodInvoker(delegate { box.DialogResult = answer; }));
				}
			}
		}

		/// <summary>
		/// The answer to give the next message box (OK when none is queued).
		/// </summary>
		public void Answer(DialogResult answer)
		{
			lock (answers)
				answers.Add(answer);
		}

		/// <summary>
		/// Waits until the main window is loaded: "Ready" in its status bar and File > Exit enabled.
		/// </summary>
		public void WaitUntilReady()
		{
			for (int i = 0; i < 600; i++)
			{
				if (mainForm != null && mainForm.IsHandleCreated && (bool) OnUiThread(delegate { return StatusText() == "Ready" && ((MenuItem) Field("menuItemExit")).Enabled; }))
					return;
				Thread.Sleep(100);
			}
			throw new TimeoutException("The main window did not get ready.");
		}

		public delegate object Step();

		/// <summary>
		/// Runs a step on the program's UI thread and returns its result.
		/// </summary>
		public object OnUiThread(Step step)
		{
			return mainForm.Invoke(step);
		}

		public string StatusText()
		{
			return ((StatusBar) Field("statusBar")).Text;
		}

		/// <summary>
		/// A private field of the main window, such as one of its menu items.
		/// </summary>
		public object Field(string name)
		{
			return mainForm.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(mainForm);
		}

		public Form MainForm
		{
			get { return mainForm; }
		}

		/// <summary>
		/// Closes the main window, as File > Exit does.
		/// </summary>
		public void Close()
		{
			if (mainForm != null && !ended)
				mainForm.BeginInvoke(new MethodInvoker(mainForm.Close));
		}

		/// <summary>
		/// Waits until the program's Main has returned.
		/// </summary>
		public void WaitForExit()
		{
			for (int i = 0; i < 300 && !ended; i++)
				Thread.Sleep(100);
		}

		public delegate bool Condition();

		/// <summary>
		/// Waits until the condition, checked on the UI thread, holds.
		/// </summary>
		public void WaitFor(Condition condition)
		{
			for (int i = 0; i < 300; i++)
			{
				if ((bool) OnUiThread(delegate { return condition(); }))
					return;
				Thread.Sleep(100);
			}
			throw new TimeoutException("The program did not get there.");
		}

		/// <summary>
		/// The open, visible window of the given type, or null; called on the UI thread.
		/// </summary>
		public static Form FindForm(string typeName)
		{
			foreach (Form form in Application.OpenForms)
				if (form.GetType().Name == typeName && form.Visible)
					return form;
			return null;
		}

		public Form WaitForForm(string typeName)
		{
			for (int i = 0; i < 300; i++)
			{
				Form form = (Form) OnUiThread(delegate { return FindForm(typeName); });
				if (form != null)
					return form;
				Thread.Sleep(100);
			}
			throw new TimeoutException(typeName + " did not open.");
		}

		/// <summary>
		/// Types the file name into the open file dialog (Mono's) and presses its Open or Save button.
		/// A name is taken in the program's folder; several names (quoted) are chosen there too.
		/// </summary>
		public void ChooseFiles(string fileNames)
		{
			Form form = WaitForForm("DialogForm");
			OnUiThread(delegate {
				object dialog = Get(form, "owner");
				ComboBox fileName = (ComboBox) Get(dialog, "fileNameComboBox");
				Button open = (Button) Get(dialog, "openSaveButton");
				if (fileNames.StartsWith("\""))
				{
					fileName.Text = Environment.CurrentDirectory;
					open.PerformClick();
					fileName.Text = fileNames;
				}
				else
				{
					fileName.Text = Path.Combine(Environment.CurrentDirectory, fileNames);
				}
				open.PerformClick();
				return null;
			});
		}

		/// <summary>
		/// A field of target, declared by its class or a base class.
		/// </summary>
		public static object Get(object target, string name)
		{
			for (Type type = target.GetType(); type != null; type = type.BaseType)
			{
				FieldInfo field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
				if (field != null)
					return field.GetValue(target);
			}
			throw new Exception("No field " + name);
		}

		/// <summary>
		/// The node with the given text, expanding groups on the way.
		/// </summary>
		public static TreeNode Find(TreeNodeCollection nodes, string text)
		{
			foreach (TreeNode node in nodes)
			{
				if (node.Text == text)
					return node;
				node.Expand();
				TreeNode found = Find(node.Nodes, text);
				if (found != null)
					return found;
			}
			return null;
		}

		public static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint) listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		public static string Repository()
		{
			string repository = AppDomain.CurrentDomain.BaseDirectory;
			while (!Directory.Exists(Path.Combine(repository, "stubs")))
				repository = Path.GetDirectoryName(repository.TrimEnd('/'));
			return repository;
		}

		/// <summary>
		/// Starts a stand-in server of stubs/ as built with the tests, once it listens.
		/// </summary>
		public static Process StartServer(string server, string arguments)
		{
			string repository = Repository();
			string built = AppDomain.CurrentDomain.BaseDirectory.Substring(Path.Combine(repository, "tests").Length + 1);
			ProcessStartInfo startInfo = new ProcessStartInfo("mono", "\"" + Path.Combine(repository, "stubs", server, built, server + ".exe") + "\" " + arguments);
			startInfo.UseShellExecute = false;
			startInfo.RedirectStandardOutput = true;
			startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
			Process process = Process.Start(startInfo);
			// Each prints one line once it listens.
			process.StandardOutput.ReadLine();
			return process;
		}
	}
}
