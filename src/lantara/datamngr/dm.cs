using System;
using System.Data;
using System.Windows.Forms;

namespace lantara.datamngr
{
	/// <summary>
	/// Rules of the data manager: marker values, the grid's cells and the Block.* names.
	/// </summary>
	public static class dm
	{
		/// <summary>
		/// Joins master and xref in a file name or block name: "C:\p\a.dwg|b", "b|BLOCK".
		/// </summary>
		public const string XREF_NAME_DELIMITER = "|";
		public const string REGAPP_BLOCK_MARK = "EAKL_BLOCK_MARK";
		/// <summary>
		/// Shown where the chosen objects hold different values; it is never written.
		/// </summary>
		public const string VAL_VARIOUS = "*VARIES*";

		public static bool IsValueVar(string s)
		{
			return s == VAL_VARIOUS;
		}

		/// <summary>
		/// Shown in an attribute column for a block that has no such attribute.
		/// </summary>
		public static string NonAttributeValue
		{
			get { return "*NONE*"; }
		}

		public static bool IsEditableNonAttributeValue
		{
			get { return Option.GetGridBool("EditableNonAttributeValue"); }
			set { Option.SetGrid("EditableNonAttributeValue", value); }
		}

		public static bool IsNonAttributeValue(string s)
		{
			return s == NonAttributeValue;
		}

		public static double AsDegrees(double dRad)
		{
			return dRad * 180.0 / Math.PI;
		}

		public static double AsRadians(double dDeg)
		{
			return dDeg * Math.PI / 180.0;
		}

		/// <summary>
		/// Block.* names that acadUtil.SetProperty cannot write: all but Layout, Layer, Name,
		/// Scale and the XData ones (written by SetXData).
		/// </summary>
		public static bool IsReadOnlyAcadAtt(string sName)
		{
			if (sName == null || !sName.StartsWith(acad.FormulaCategoryBlockStart, StringComparison.OrdinalIgnoreCase))
				return false;
			if (sName.StartsWith(acad.FormulaXData, StringComparison.OrdinalIgnoreCase))
				return false;
			return !(su.Equals(sName, acad.FormulaLayout) || su.Equals(sName, acad.FormulaLayer) ||
				su.Equals(sName, acad.FormulaBlockName) || su.Equals(sName, acad.FormulaScale));
		}

		/// <summary>
		/// "" when the column is missing or the value is empty or DBNull.
		/// </summary>
		public static string GetValue(DataRow dr, string sColumn)
		{
			if (dr == null || !dr.Table.Columns.Contains(sColumn))
				return "";
			return su.ToString(dr[sColumn]);
		}

		/// <summary>
		/// Same as GetValue for a grid row, the column found by its name.
		/// </summary>
		public static string GetCellValue(DataGridViewRow row, string sColumn)
		{
			if (row == null || row.DataGridView == null || !row.DataGridView.Columns.Contains(sColumn))
				return "";
			return su.ToString(row.Cells[sColumn].Value);
		}

		/// <summary>
		/// The tag of the column's formula (kept in Tag), else the column's name.
		/// </summary>
		public static string Column2TagName(DataGridViewColumn col)
		{
			string sFormula = col.Tag as string;
			if (!string.IsNullOrEmpty(sFormula))
				return CAttrib.Formula2TagName(sFormula);
			return col.Name;
		}

		public static string GetDwgPath(DataGridViewRow row)
		{
			return GetCellValue(row, "DWG");
		}
	}
}
