using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace lantara.datamngr
{
	/// <summary>
	/// String conversions and message boxes. The conversions are lenient: text that cannot be
	/// read gives 0, false or "" instead of an exception.
	/// </summary>
	public static class su
	{
		/// <summary>
		/// Case-insensitive; two nulls are equal.
		/// </summary>
		public static bool Equals(string a, string b)
		{
			return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
		}

		public static string ToString(object o)
		{
			if (o == null)
				return "";
			return o.ToString();
		}

		/// <summary>
		/// Reads a whole number or the integer part of a decimal one: "2.05" gives 2, junk gives 0.
		/// </summary>
		public static int String2Int(string s)
		{
			int i;
			if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
				return i;
			return (int)String2Double(s);
		}

		public static long String2Long(string s)
		{
			long l;
			if (long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out l))
				return l;
			return (long)String2Double(s);
		}

		/// <summary>
		/// Accepts '.' and the current culture's decimal separator. Junk gives 0.
		/// </summary>
		public static double String2Double(string s)
		{
			if (string.IsNullOrEmpty(s))
				return 0;
			s = s.Trim().Replace(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, ".");
			double d;
			if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
				return d;
			return 0;
		}

		/// <summary>
		/// "1", "true" and "yes" (any case) are true, anything else is false.
		/// </summary>
		public static bool String2Bool(string s)
		{
			s = ToString(s).Trim();
			return s == "1" || Equals(s, "true") || Equals(s, "yes");
		}

		public static IntPtr String2IntPtr(string s)
		{
			return new IntPtr(String2Long(s));
		}

		/// <summary>
		/// Converts the text to the type t. Numbers are read leniently as above; other types go
		/// through Convert.ChangeType and throw when the text does not fit.
		/// </summary>
		public static object String2Value(string s, Type t)
		{
			if (t == typeof(string))
				return s;
			if (t == typeof(bool))
				return String2Bool(s);
			if (t == typeof(double) || t == typeof(float) || t == typeof(decimal))
				return Convert.ChangeType(String2Double(s), t, CultureInfo.InvariantCulture);
			if (t.IsPrimitive)
				return Convert.ChangeType(String2Long(s), t, CultureInfo.InvariantCulture);
			return Convert.ChangeType(s, t, CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// Rounded to gc.DecimalPlaces, in the current culture.
		/// </summary>
		public static string Double2String(double d)
		{
			return Math.Round(d, gc.DecimalPlaces).ToString(CultureInfo.CurrentCulture);
		}

		public static string Double2StringPoint(double d)
		{
			return d.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Splits at every delimiter and pads with "" to at least n items, so t[n-1] always exists.
		/// Example: ("1,2", ",", 3) gives {"1", "2", ""}; ("a|b|c", "|", 2) gives {"a", "b", "c"}.
		/// </summary>
		public static string[] String2Array(string s, string delimiter, int n)
		{
			List<string> list = new List<string>();
			if (!string.IsNullOrEmpty(s))
				list.AddRange(s.Split(new string[] { delimiter }, StringSplitOptions.None));
			while (list.Count < n)
				list.Add("");
			return list.ToArray();
		}

		/// <summary>
		/// Wildcard match of the whole name: '*' any text, '?' one character, case-insensitive.
		/// </summary>
		public static bool VyhovujeMaska(string name, string mask)
		{
			string sPattern = "^" + Regex.Escape(ToString(mask)).Replace("\\*", ".*").Replace("\\?", ".") + "$";
			return Regex.IsMatch(ToString(name), sPattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
		}

		public static bool EqualsType(object o, Type t)
		{
			return o != null && o.GetType() == t;
		}

		public static bool ContainsList(List<string> list, string s)
		{
			foreach (string sItem in list)
			{
				if (Equals(sItem, s))
					return true;
			}
			return false;
		}

		public static string GetFileNameWithoutExtension(string sFile)
		{
			return Path.GetFileNameWithoutExtension(sFile);
		}

		public static string GetDirectoryName(string sFile)
		{
			return Path.GetDirectoryName(sFile);
		}

		public static bool FileExists(string sFile)
		{
			return File.Exists(sFile);
		}

		/// <summary>
		/// True when the file can be opened for writing with nobody else using it. With bMessage
		/// the user is told when it cannot.
		/// </summary>
		public static bool IsFileWriteEnabled(string sFile, bool bMessage)
		{
			try
			{
				using (FileStream fs = new FileStream(sFile, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
				{
				}
				return true;
			}
			catch (Exception ex)
			{
				gc.DebugMsg("IsFileWriteEnabled " + sFile + " " + ex.Message);
			}
			if (bMessage)
				MessageWarning(string.Format(gc.S("File_is_in_use_No_data_will_be_saved_1"), sFile));
			return false;
		}

		/// <summary>
		/// True when the configured database is an Access file (.mdb or .accdb).
		/// </summary>
		public static bool IsAccess()
		{
			string sFile = dbUtil.DatabaseFile;
			return sFile.EndsWith(".mdb", StringComparison.OrdinalIgnoreCase) || sFile.EndsWith(".accdb", StringComparison.OrdinalIgnoreCase);
		}

		public static void MessageInfo(string sText)
		{
			MessageBox.Show(sText, gc.S("Data_manager"), MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		public static void MessageWarning(string sText)
		{
			MessageBox.Show(sText, gc.S("Data_manager"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}

		public static bool YesNo(string sText)
		{
			return MessageBox.Show(sText, gc.S("Data_manager"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
		}

		public static DialogResult YesNoCancel(IWin32Window owner, string sText)
		{
			return MessageBox.Show(owner, sText, gc.S("Data_manager"), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
		}
	}
}
