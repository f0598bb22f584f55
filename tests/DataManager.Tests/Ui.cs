using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace lantara.datamngr.Tests
{
	/// <summary>
	/// Runs every test body on one long-lived UI thread, so the plug-in's forms (kept in static
	/// state across tests) always live on the thread that created them, and answers modal dialogs
	/// from a timer on that thread.
	/// </summary>
	static class Ui
	{
		static Form s_pHost;
		static readonly string s_sHome = Path.Combine(Path.GetTempPath(), "dmtests-" + Guid.NewGuid().ToString("N"));

		static Ui()
		{
			// Settings and the database copy go to a fresh folder, not the user's own.
			Directory.CreateDirectory(s_sHome);
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", s_sHome);
			string sDb = Path.Combine(s_sHome, "datamngr.xml");
			File.Copy(Path.Combine(Path.GetDirectoryName(typeof(Ui).Assembly.Location), "datamngr.xml"), sDb);
			Option.SetLast("Database", sDb);
		}

		// Started outside the static constructor: a thread that touches this class's statics
		// while that constructor runs waits for it for ever.
		static void Start()
		{
			var ready = new ManualResetEvent(false);
			Form pHost = null;
			var t = new Thread(() =>
			{
				pHost = new Form();
				IntPtr h = pHost.Handle;
				ready.Set();
				Application.Run();
			});
			t.IsBackground = true;
			t.SetApartmentState(ApartmentState.STA);
			t.Start();
			ready.WaitOne();
			s_pHost = pHost;
		}

		public static string Home { get { return s_sHome; } }

		public static void Run(Action a)
		{
			if (s_pHost == null)
				Start();
			Exception err = null;
			s_pHost.Invoke((MethodInvoker)(() => { try { a(); } catch (Exception ex) { err = ex; } }));
			if (err != null)
				throw new Exception("UI thread: " + err.Message, err);
		}

		/// <summary>
		/// Calls answer once on the first open form that fits, from a timer on the UI thread.
		/// Call it from inside Run, before the call that shows the dialog.
		/// </summary>
		public static void Answer(Func<Form, bool> fits, Action<Form> answer)
		{
			var timer = new System.Windows.Forms.Timer { Interval = 100 };
			timer.Tick += (s, e) =>
			{
				Form f = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Visible && fits(x));
				if (f == null)
					return;
				timer.Stop();
				answer(f);
			};
			timer.Start();
		}

		/// <summary>
		/// Answers the forms that fit, one after another as they open, each with the next answer.
		/// </summary>
		public static void AnswerEach(Func<Form, bool> fits, params Action<Form>[] answers)
		{
			var queue = new System.Collections.Generic.Queue<Action<Form>>(answers);
			var done = new System.Collections.Generic.HashSet<Form>();
			var timer = new System.Windows.Forms.Timer { Interval = 100 };
			timer.Tick += (s, e) =>
			{
				Form f = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Visible && fits(x) && !done.Contains(x));
				if (f == null)
					return;
				done.Add(f);
				Action<Form> a = queue.Dequeue();
				if (queue.Count == 0)
					timer.Stop();
				a(f);
			};
			timer.Start();
		}

		public static bool IsMessage(Form f)
		{
			return f.GetType().Name.Contains("MessageBox");
		}

		public static string MessageText(Form f)
		{
			return (string)f.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(f);
		}

		public static void Click(Form f, string sButton)
		{
			All(f).OfType<Button>().First(x => x.Text.Replace("&", "") == sButton || x.Name == sButton).PerformClick();
		}

		public static void Answer<T>(Action<T> answer) where T : Form
		{
			Answer(f => f is T, f => answer((T)f));
		}

		/// <summary>Answers the next message box by clicking the button with that text.</summary>
		public static void AnswerMessage(string sButton, Action<string> seen = null)
		{
			Answer(IsMessage, f =>
			{
				if (seen != null)
					seen(MessageText(f));
				Click(f, sButton);
			});
		}

		public static System.Collections.Generic.IEnumerable<Control> All(Control c)
		{
			foreach (Control x in c.Controls)
			{
				yield return x;
				foreach (Control y in All(x))
					yield return y;
			}
		}

		public static T Find<T>(Control c, string sName) where T : Control
		{
			return (T)c.Controls.Find(sName, true).First();
		}
	}
}
