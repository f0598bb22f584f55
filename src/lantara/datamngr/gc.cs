using System;
using System.Diagnostics;
using System.Globalization;
using System.Resources;
using System.Threading;
using System.Windows.Forms;

namespace lantara.datamngr
{
	/// <summary>
	/// Application state of the data manager: log, texts, language, the window and the progress
	/// dialog. The log goes to System.Diagnostics.Trace (under Mono: MONO_TRACE_LISTENER=Console.Out).
	/// </summary>
	public static class gc
	{
		public static bool IsExited;
		public static int FamilitApp;

		private static string m_sDmStatus = "";
		private static ProgressForm m_pProgress;
		private static CultureInfo m_pCulture;
		private static ResourceManager m_pStrings = new ResourceManager("lantara.datamngr.Resources.Strings", typeof(gc).Assembly);

		public static void Initialize()
		{
			DebugMsg("gc.Initialize");
			SetLanguage();
		}

		public static void LNDM()
		{
			DebugMsg("LNDM");
		}

		public static void LNDM(bool b)
		{
			DebugMsg("LNDM " + b.ToString());
		}

		public static void TFstop()
		{
			DebugMsg("TFstop");
		}

		public static void DebugMsg(string s)
		{
			Trace.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " datamngr: " + s);
		}

		/// <summary>
		/// Logs the error and tells the user on the CAD command line.
		/// </summary>
		public static void DebugError(Exception ex, string sWhere)
		{
			DebugErrorLog(ex, sWhere);
			try
			{
				Bricscad.EditorInput.Editor ed = acadUtil.GetEditor();
				if (ed != null)
					ed.WriteMessage("\nError in " + sWhere + ": " + ex.Message + "\n");
			}
			catch (Exception ex2)
			{
				DebugMsg("DebugError " + ex2.Message);
			}
		}

		public static void DebugErrorLog(Exception ex, string sWhere)
		{
			DebugMsg("ERROR " + sWhere + ": " + ex.ToString());
		}

		/// <summary>
		/// The text of the key in the chosen language; the key itself when it is missing.
		/// </summary>
		public static string S(string sKey)
		{
			try
			{
				if (m_pCulture == null)
					SetLanguage();
				string s = m_pStrings.GetString(sKey, m_pCulture);
				if (s != null)
					return s;
			}
			catch (Exception ex)
			{
				DebugMsg("gc.S " + sKey + " " + ex.Message);
			}
			return sKey;
		}

		/// <summary>
		/// Applies the saved language (Last/Language: "" English, "de" German) to the texts and to
		/// the thread's UI culture, which the forms' resources follow.
		/// </summary>
		public static void SetLanguage()
		{
			string sL = Option.GetLast("Language");
			try
			{
				m_pCulture = new CultureInfo(string.IsNullOrEmpty(sL) ? "en" : sL);
			}
			catch (Exception ex)
			{
				DebugMsg("SetLanguage " + sL + " " + ex.Message);
				m_pCulture = new CultureInfo("en");
			}
			Thread.CurrentThread.CurrentUICulture = m_pCulture;
		}

		public static int DecimalPlaces
		{
			get
			{
				string s = Option.GetGrid("DecimalPlaces");
				return string.IsNullOrEmpty(s) ? 2 : su.String2Int(s);
			}
			set { Option.SetGrid("DecimalPlaces", value); }
		}

		public static dman.dmForm DmForm { get; set; }

		/// <summary>
		/// The text is also shown in the window's status line.
		/// </summary>
		public static string DmStatus
		{
			get { return m_sDmStatus; }
			set
			{
				m_sDmStatus = value;
				if (DmForm != null)
					DmForm.StatusText = value;
			}
		}

		/// <summary>
		/// Shows a new progress dialog, modeless, over the owner.
		/// </summary>
		public static void ProgressCreate(IWin32Window owner)
		{
			ProgressDestroy();
			m_pProgress = new ProgressForm();
			m_pProgress.Show(owner);
			Application.DoEvents();
		}

		public static ProgressForm Progress
		{
			get { return m_pProgress; }
		}

		public static void ProgressDestroy()
		{
			if (m_pProgress == null)
				return;
			m_pProgress.Close();
			m_pProgress.Dispose();
			m_pProgress = null;
		}
	}
}
