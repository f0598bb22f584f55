// Stands in for the CAD system's API (Teigha.DatabaseServices fields): an in-memory stand-in, not the real thing.
// Evaluation: literal text stays; %<\AcObjProp Object(%<\_ObjId N>%).Prop \f "%lu2%prN%ps[prefix,suffix]">% reads the
// property Prop of the object whose id pointer is N and formats it; %<\AcVar Filename>% and %<\AcVar Date>% give the
// drawing's file name and today's date; anything else (or a missing object or property) shows "####".
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Teigha.Runtime;

namespace Teigha.DatabaseServices
{
	[Flags]
	public enum FieldCodeFlags
	{
		FieldCode = 1, EvaluatedText = 2, EvaluatedChildren = 4, ObjectReference = 8, AddMarkers = 16, EscapeBackslash = 32,
		StripOptions = 64, PreserveFields = 128, TextField = 256, PreserveOptions = 512, DetachChildren = 1024,
		ChildObjectReference = 2048, ForExpression = 4096
	}

	public enum DataType { Unknown = 0, Long = 1, Double = 2, Text = 4, Date = 8, Point = 16, ObjectId = 64 }

	public class Field : DBObject
	{
		internal string m_sCode = "", m_sValue = "";

		public Field() { }
		public Field(string value) : this(value, false) { }
		public Field(string value, bool textField) { m_sCode = value ?? ""; }

		public string GetFieldCode() => m_sCode;

		// EvaluatedText gives the value; StripOptions drops the format options (\f "..."); otherwise the code as set.
		public string GetFieldCode(FieldCodeFlags flags)
		{
			if ((flags & FieldCodeFlags.EvaluatedText) != 0)
				return m_sValue;
			if ((flags & FieldCodeFlags.StripOptions) != 0)
				return Regex.Replace(m_sCode, @"\s*\\f\s*""[^""]*""", "");
			return m_sCode;
		}

		public void SetFieldCode(string fieldCode) { m_sCode = fieldCode ?? ""; }
		public string GetStringValue() => m_sValue;
		public bool HasFields => Regex.Matches(m_sCode, "%<").Count > 1;
		public string EvaluatorId => Regex.Match(m_sCode, @"%<\\(?<id>[A-Za-z_]+)").Groups["id"].Value;
		public string Format => Regex.Match(m_sCode, @"\\f\s*""(?<f>[^""]*)""").Groups["f"].Value;
		public DataType DataType => m_sValue.Length == 0 ? DataType.Unknown
			: double.TryParse(m_sValue, NumberStyles.Float, CultureInfo.InvariantCulture, out _) ? DataType.Double : DataType.Text;

		// Evaluates the code; the text that owns the field then shows the value.
		public void Evaluate()
		{
			m_sValue = Eval(m_sCode);
			if (m_ownerId.Target is DBText text)
				text.m_sText = m_sValue;
		}

		private string Eval(string sCode)
		{
			StringBuilder sb = new StringBuilder();
			int i = 0;
			while (i < sCode.Length)
			{
				int iStart = sCode.IndexOf("%<", i, StringComparison.Ordinal);
				int iEnd = iStart < 0 ? -1 : Close(sCode, iStart);
				if (iEnd < 0)
				{
					sb.Append(sCode, i, sCode.Length - i);
					break;
				}
				sb.Append(sCode, i, iStart - i);
				sb.Append(EvalOne(sCode.Substring(iStart + 2, iEnd - iStart - 2)));
				i = iEnd + 2;
			}
			return sb.ToString();
		}

		// Index of the ">%" that closes the "%<" at iStart (fields nest).
		private static int Close(string s, int iStart)
		{
			int iDepth = 0;
			for (int j = iStart; j < s.Length - 1; j++)
			{
				if (s[j] == '%' && s[j + 1] == '<') { iDepth++; j++; }
				else if (s[j] == '>' && s[j + 1] == '%') { if (--iDepth == 0) return j; j++; }
			}
			return -1;
		}

		private string EvalOne(string sField)
		{
			string sFormat = Regex.Match(sField, @"\\f\s*""(?<f>[^""]*)""").Groups["f"].Value;
			Match m = Regex.Match(sField, @"^\\AcObjProp[\w.]*\s+Object\(%<\\_ObjId\s+(?<id>-?\d+)>%\)\.(?<prop>\w+)");
			if (m.Success)
			{
				DBObject o = new ObjectId(new IntPtr(long.Parse(m.Groups["id"].Value))).Target;
				if (o == null || o.Database == null || o.IsErased)
					return "####";
				PropertyInfo pi = o.GetType().GetProperty(m.Groups["prop"].Value, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
				object v = pi?.GetValue(o);
				return v == null ? "####" : FormatValue(v, sFormat);
			}
			m = Regex.Match(sField, @"^\\AcVar[\w.]*\s+(?<name>\w+)");
			if (m.Success)
			{
				Database db = m_db ?? (m_ownerId.Target)?.Database ?? HostApplicationServices.WorkingDatabase;
				string sName = m.Groups["name"].Value.ToUpperInvariant();
				if (sName == "FILENAME" && db != null)
					return FormatValue(Path.GetFileName(db.Filename), sFormat);
				if (sName == "DATE")
					return DateTime.Today.ToString("d", CultureInfo.InvariantCulture);
			}
			return "####";
		}

		// %prN: decimal places (default 4); %ps[prefix,suffix] ("\," is a comma inside them).
		private static string FormatValue(object v, string sFormat)
		{
			string s;
			if (v is double || v is float || v is int || v is short || v is long)
			{
				Match pr = Regex.Match(sFormat, @"%pr(\d+)");
				s = Convert.ToDouble(v).ToString("F" + (pr.Success ? pr.Groups[1].Value : "4"), CultureInfo.InvariantCulture);
			}
			else
				s = v.ToString();
			Match ps = Regex.Match(sFormat, @"%ps\[(?<p>(\\,|[^,\]])*),(?<s>(\\,|[^\]])*)\]");
			if (ps.Success)
				s = ps.Groups["p"].Value.Replace("\\,", ",") + s + ps.Groups["s"].Value.Replace("\\,", ",");
			return s;
		}
	}
}
