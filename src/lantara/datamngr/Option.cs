using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Teigha.DatabaseServices;

namespace lantara.datamngr
{
	/// <summary>
	/// Saved settings: a plain text file &lt;application data&gt;/lantara/datamngr.ini with the
	/// sections [Grid] and [Last] and one key=value a line. It is read on first use and written on
	/// every Set. A missing key reads as "".
	/// </summary>
	public static class Option
	{
		private const string GRID = "Grid";
		private const string LAST = "Last";
		private static Dictionary<string, Dictionary<string, string>> m_mapSections;

		private static string FileName
		{
			get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "lantara", "datamngr.ini"); }
		}

		private static Dictionary<string, string> GetSection(string sSection)
		{
			if (m_mapSections == null)
			{
				m_mapSections = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
				try
				{
					if (File.Exists(FileName))
					{
						Dictionary<string, string> map = null;
						foreach (string sLine in File.ReadAllLines(FileName, Encoding.UTF8))
						{
							string s = sLine.Trim();
							if (s.StartsWith("[") && s.EndsWith("]"))
								map = GetSection(s.Substring(1, s.Length - 2));
							else if (map != null && s.Contains("="))
								map[s.Substring(0, s.IndexOf('='))] = s.Substring(s.IndexOf('=') + 1);
						}
					}
				}
				catch (Exception ex)
				{
					gc.DebugErrorLog(ex, "Option read " + FileName);
				}
			}
			Dictionary<string, string> mapSection;
			if (!m_mapSections.TryGetValue(sSection, out mapSection))
			{
				mapSection = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				m_mapSections[sSection] = mapSection;
			}
			return mapSection;
		}

		private static string Get(string sSection, string sKey)
		{
			string s;
			if (GetSection(sSection).TryGetValue(sKey, out s))
				return s;
			return "";
		}

		private static void Set(string sSection, string sKey, object value)
		{
			GetSection(sSection)[sKey] = Convert.ToString(value, CultureInfo.InvariantCulture);
			try
			{
				StringBuilder sb = new StringBuilder();
				foreach (KeyValuePair<string, Dictionary<string, string>> section in m_mapSections)
				{
					sb.AppendLine("[" + section.Key + "]");
					foreach (KeyValuePair<string, string> kvp in section.Value)
						sb.AppendLine(kvp.Key + "=" + kvp.Value);
				}
				Directory.CreateDirectory(Path.GetDirectoryName(FileName));
				File.WriteAllText(FileName, sb.ToString());
			}
			catch (Exception ex)
			{
				gc.DebugErrorLog(ex, "Option write " + FileName);
			}
		}

		public static string GetGrid(string sKey)
		{
			return Get(GRID, sKey);
		}

		public static bool GetGridBool(string sKey)
		{
			return su.String2Bool(GetGrid(sKey));
		}

		public static int GetGridInt(string sKey)
		{
			return su.String2Int(GetGrid(sKey));
		}

		public static double GetGridDouble(string sKey)
		{
			return su.String2Double(GetGrid(sKey));
		}

		public static void SetGrid(string sKey, object value)
		{
			Set(GRID, sKey, value);
		}

		public static string GetLast(string sKey)
		{
			return Get(LAST, sKey);
		}

		public static bool GetLastBool(string sKey)
		{
			return su.String2Bool(GetLast(sKey));
		}

		public static void SetLast(string sKey, object value)
		{
			Set(LAST, sKey, value);
		}

		public static bool ZoomAfterEdit
		{
			get { return GetGridBool("ZoomAfterEdit"); }
		}

		/// <summary>
		/// The version background drawings are saved in; AC1032 when none is saved.
		/// </summary>
		public static DwgVersion DwgVersion
		{
			get { return GetDwgVersion(GetLast("DwgVersion")); }
			set { SetLast("DwgVersion", value.ToString()); }
		}

		/// <summary>
		/// Reads the enum name, e.g. "AC1027"; anything else gives AC1032.
		/// </summary>
		public static DwgVersion GetDwgVersion(string s)
		{
			DwgVersion ver;
			if (Enum.TryParse(s, true, out ver))
				return ver;
			return DwgVersion.AC1032;
		}

		/// <summary>
		/// Saves the form's normal bounds as "x,y,width,height" under Last/&lt;sName&gt;.Window.
		/// </summary>
		public static void SaveWindowStatus(Form f, string sName)
		{
			Rectangle r = f.WindowState == FormWindowState.Normal ? f.Bounds : f.RestoreBounds;
			SetLast(sName + ".Window", r.X + "," + r.Y + "," + r.Width + "," + r.Height);
		}

		/// <summary>
		/// Puts the form where it was saved, when that place is still on a screen.
		/// </summary>
		public static void RestoreWindowStatus(Form f, string sName)
		{
			string[] t = su.String2Array(GetLast(sName + ".Window"), ",", 4);
			Rectangle r = new Rectangle(su.String2Int(t[0]), su.String2Int(t[1]), su.String2Int(t[2]), su.String2Int(t[3]));
			if (r.Width <= 0 || r.Height <= 0 || !Screen.GetWorkingArea(r).IntersectsWith(r))
				return;
			f.StartPosition = FormStartPosition.Manual;
			f.Bounds = r;
		}
	}
}
