/*
 * Captures a field attached to an attribute reference as strings read once at construction, then
 * parses them without touching the database. PreserveFields feeds GetPrefix, GetSuffix and
 * GetPrecision, which GetMask combines into a printf-style format. StripOptions feeds IsArea,
 * IsLength and GetLinkedObjectId, while FieldCode joins several field properties into one
 * descriptive string.
 */
using System;
using System.Collections.Generic;

using Teigha.Runtime;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace lantara.datamngr
{
	public class CField
	{
		public ObjectId AttId;
		public ObjectId FieldId;
		public string FieldCode;

		public string FieldValue;

		public string FieldStripOption;
		public string PreserveFields;

		public CField(AttributeReference pAttrib, Field pField)
		{
			AttId = pAttrib.ObjectId;
			FieldId = pField.ObjectId;

			FieldValue = pField.GetStringValue();

			PreserveFields = pField.GetFieldCode(FieldCodeFlags.PreserveFields);
			FieldStripOption = pField.GetFieldCode(FieldCodeFlags.StripOptions);
			FieldCode = pField.GetFieldCode(FieldCodeFlags.EvaluatedText) +
						"; eid=" + pField.EvaluatorId +
						"; f=" + pField.Format +
						"; sv=" + pField.GetStringValue() +
						"; dt=" + pField.DataType.ToString() +
						" pf:" + pField.GetFieldCode(FieldCodeFlags.PreserveFields) +
						"; so:" + pField.GetFieldCode(FieldCodeFlags.StripOptions);
		}

		public bool IsArea
		{
			get
			{
				return FieldStripOption.Contains(".Area");
			}
		}
		public bool IsLength
		{
			get
			{
				return FieldStripOption.Contains(".Length");
			}
		}

		/// <summary>
		/// Example: prefix "L=", precision 2 and suffix " m" give "L=%.2f m".
		/// </summary>
		public string GetMask()
		{
			string sPre = GetPrefix();
			string sSuf = GetSuffix();
			string sfg = string.Format("%.{0}f", GetPrecision());
			return sPre + sfg + sSuf;
		}
		public string GetPrefix()
		{
			return GetPS(0);
		}
		public string GetSuffix()
		{
			return GetPS(1);
		}

		/// <summary>
		/// Reads the text between "%ps[" and the next "]", where the marker is only accepted past
		/// index 0. Escaped commas are swapped for the Delimiter character before splitting on
		/// commas and restored afterwards. Example: "%ps[L=,\, m]" gives prefix "L=" and suffix ",
		/// m".
		/// </summary>
		public string GetPS(int iIndex)
		{
			string ps = PreserveFields;
			int i1 = ps.IndexOf("%ps[");
			int i2 = ps.IndexOf(@"]", i1 + 1);
			if (i1 > 0 && i2 > i1)
			{
				string sPara = ps.Substring(i1 + 4, i2 - i1 - 4);
				if (sPara.Contains(@"\,"))
					sPara = sPara.Replace(@"\,", "¸");
				string[] sprefsuff = su.String2Array(sPara, ",", 2);
				if (sprefsuff[iIndex].Contains("¸"))
					sprefsuff[iIndex] = sprefsuff[iIndex].Replace('¸', ',');
				return sprefsuff[iIndex];
			}
			return "";
		}

		/// <summary>
		/// Reads a single character after "%pr", so "%pr2" gives 2 and a precision above 9 cannot
		/// be expressed. No match past index 0 gives 0.
		/// </summary>
		public int GetPrecision()
		{
			string ps = PreserveFields;
			int i = ps.IndexOf("%pr");
			if (i > 0)
			{
				string s = ps.Substring(i + 3, 1);
				return su.String2Int(s);
			}
			return 0;
		}

		public ObjectId GetLinkedObjectId()
		{
			return GetLinkedObjectId(FieldStripOption);
		}
		/// <summary>
		/// Converts the text between the first "(" past index 0 and the next ")" into an ObjectId
		/// through su.String2IntPtr; otherwise returns ObjectId.Null.
		/// </summary>
		public static ObjectId GetLinkedObjectId(string sFieldCode)
		{
			int i1 = sFieldCode.IndexOf("(", 0);
			int i2 = sFieldCode.IndexOf(")", i1 + 1);
			if (i1 > 0 && i2 > i1)
			{
				IntPtr lId = su.String2IntPtr(sFieldCode.Substring(i1 + 1, i2 - i1 - 1));
				return new ObjectId(lId);
			}
			return ObjectId.Null;
		}

		/// <summary>
		/// Parses the id after the first "%&lt;\_ObjId " past index 0, up to "&gt;%", into objId
		/// and returns the text after "&gt;%". Without the marker it returns "" and ObjectId.Null.
		/// </summary>
		public static string FindObjectId(string text, out ObjectId objId)
		{
			string s = "%<\\_ObjId ";
			int idx = text.IndexOf(s);
			if (idx > 0)
			{
				int valStart = idx + s.Length;
				string par = text.Substring(valStart);
				int valEnd = par.IndexOf(">%");
				string idVal = par.Remove(valEnd);
				objId = new ObjectId(su.String2IntPtr(idVal));
				return par.Substring(valEnd + ">%".Length);
			}
			else
			{
				objId = ObjectId.Null;
				return "";
			}
		}

	}
}
