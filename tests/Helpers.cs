using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UsbKeyUpdater.Tests
{
	/// <summary>
	/// Keys plugged into the key stand-in: the files of a folder of the test's own.
	/// </summary>
	sealed class Keys : IDisposable
	{
		public const string VENDOR_PIN = "4029 35433 0 0";
		public const string FACTORY_PIN = "1234 1234 1234 1234";
		public readonly string Folder = Path.Combine(Path.GetTempPath(), "usbkeys-" + Guid.NewGuid().ToString("N"));

		public Keys()
		{
			Directory.CreateDirectory(Folder);
			Environment.SetEnvironmentVariable("SOLNOLOR_KEYS", Folder);
		}

		public string Plug(string Name, string Pin, long HardwareId, string Memory = "")
		{
			string sPath = Path.Combine(Folder, Name);
			File.WriteAllText(sPath, "pin " + Pin + "\nid " + HardwareId + "\nmem " + Memory + "\n");
			return sPath;
		}

		public void Dispose()
		{
			Directory.Delete(Folder, true);
		}
	}

	/// <summary>
	/// The key-update service stand-in on the port of the tests' ServerUrl, with the records given.
	/// </summary>
	sealed class Service : IDisposable
	{
		readonly Process m_oProcess;
		readonly string m_sRecords = Path.GetTempFileName();

		public Service(string Records, string Credentials = "")
		{
			File.WriteAllText(m_sRecords, Records);
			m_oProcess = Process.Start(new ProcessStartInfo("python3", "keyservice.py " + m_sRecords + " --port 18080 " + Credentials) {
				UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory });
			m_oProcess.StandardOutput.ReadLine();
		}

		public void Dispose()
		{
			m_oProcess.Kill();
			m_oProcess.WaitForExit();
			File.Delete(m_sRecords);
		}
	}

	/// <summary>
	/// Runs frmMain as the program does, on a thread of its own, and answers its message and input boxes.
	/// </summary>
	sealed class FormDriver
	{
		public frmMain Form;
		/// <summary>The answers to the next dialogs: a button's text, or "typed text|button".</summary>
		public readonly Queue<string> Answers = new Queue<string>();
		/// <summary>The text of each dialog shown.</summary>
		public readonly List<string> Dialogs = new List<string>();

		static readonly BlockingCollection<Action> s_oWork = new BlockingCollection<Action>();

		/// <summary>
		/// All forms live on one thread, as in the program: WinForms under Mono hands posted work to the thread that
		/// made its first form.
		/// </summary>
		static FormDriver()
		{
			Thread oThread = new Thread(() => { foreach (Action oWork in s_oWork.GetConsumingEnumerable()) { oWork(); } });
			oThread.IsBackground = true;
			oThread.SetApartmentState(ApartmentState.STA);
			oThread.Start();
		}

		public static void Run(Action<FormDriver> Test)
		{
			Exception oError = null;
			ManualResetEvent oDone = new ManualResetEvent(false);
			s_oWork.Add(() => {
				FormDriver oDriver = new FormDriver();
				System.Windows.Forms.Timer oTimer = new System.Windows.Forms.Timer { Interval = 50 };
				oTimer.Tick += oDriver.AnswerDialogs;
				oTimer.Start();
				try {
					oDriver.Form = new frmMain();
					oDriver.Form.Show();
					Test(oDriver);
				} catch (Exception e) {
					oError = e;
				} finally {
					oDriver.WaitFor(() => oDriver.Get<IList>("m_oAsyncHandles").Count == 0);
					oTimer.Dispose();
					oDriver.Form.Dispose();
					oDone.Set();
				}
			});
			oDone.WaitOne();
			if (oError != null) { ExceptionDispatchInfo.Capture(oError).Throw(); }
		}

		public T Get<T>(string Name)
		{
			return (T) typeof(frmMain).GetField(Name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
		}

		public string Message
		{
			get { return Get<Label>("lblMessage").Text; }
		}

		public bool Showing(string Panel)
		{
			return Get<Panel>(Panel).Visible;
		}

		public void Click(string Button)
		{
			Get<Button>(Button).PerformClick();
		}

		/// <summary>Runs the form's messages until the condition holds; false after the time-out.</summary>
		public bool WaitFor(Func<bool> Condition, int Milliseconds = 10000)
		{
			DateTime dEnd = DateTime.Now.AddMilliseconds(Milliseconds);
			while (!Condition()) {
				if (DateTime.Now > dEnd) { return false; }
				Application.DoEvents();
				Thread.Sleep(10);
			}
			return true;
		}

		public void AssertShows(string Panel)
		{
			Assert.True(WaitFor(() => Showing(Panel)), Panel + " is not shown; the message is: " + Message);
		}

		public void AssertMessage(string Text)
		{
			Assert.True(WaitFor(() => Showing("pnlMessage") && Message.StartsWith(Text)), "The message is: " + Message);
		}

		void AnswerDialogs(object sender, EventArgs e)
		{
			foreach (System.Windows.Forms.Form oDialog in new ArrayList(Application.OpenForms)) {
				if (oDialog == Form || !oDialog.Visible || oDialog.Tag != null) { continue; }
				oDialog.Tag = this;

				FieldInfo oText = oDialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
				List<Control> oControls = new List<Control>();
				foreach (Control oControl in oDialog.Controls) { oControls.Add(oControl); }
				Dialogs.Add(oText != null ? (string) oText.GetValue(oDialog) : oControls.Find(c => c is Label).Text);

				string[] sAnswer = (Answers.Count > 0 ? Answers.Dequeue() : "Cancel").Split('|');
				if (sAnswer.Length > 1) { oControls.Find(c => c is TextBox).Text = sAnswer[0]; }
				Button oButton = (Button) oControls.Find(c => c is Button && c.Text == sAnswer[sAnswer.Length - 1]);
				(oButton ?? (Button) oControls.FindLast(c => c is Button)).PerformClick();
			}
		}
	}
}
