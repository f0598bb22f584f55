using System.Collections.Generic;
using System.Windows.Forms;

namespace lantara.datamngr
{
	/// <summary>
	/// The grid's chosen rows grouped by drawing file (dm.GetDwgPath), in the order the files are
	/// first met. The grid's new-row placeholder is left out.
	/// </summary>
	public class CDmRowsObject
	{
		public List<CDmRowObjectMulti> Rows = new List<CDmRowObjectMulti>();
		public DataGridViewColumnCollection Columns;

		public CDmRowsObject(DataGridView grid, IEnumerable<DataGridViewRow> rows)
		{
			Columns = grid.Columns;
			Dictionary<string, CDmRowObjectMulti> mapFiles = new Dictionary<string, CDmRowObjectMulti>();
			foreach (DataGridViewRow row in rows)
			{
				if (row.IsNewRow)
					continue;
				string sFile = dm.GetDwgPath(row);
				CDmRowObjectMulti rowMulti;
				if (!mapFiles.TryGetValue(sFile, out rowMulti))
				{
					rowMulti = new CDmRowObjectMulti();
					rowMulti.File = sFile;
					mapFiles.Add(sFile, rowMulti);
					Rows.Add(rowMulti);
				}
				rowMulti.GridRows.Add(row);
				long lHandle = su.String2Long(dm.GetCellValue(row, dbUtil.DmColumnHandle));
				if (lHandle != 0)
					rowMulti.Handles.Add(lHandle);
			}
		}
	}

	/// <summary>
	/// The rows of one drawing file; Handles holds their non-zero block handles.
	/// </summary>
	public class CDmRowObjectMulti
	{
		public string File;
		public List<long> Handles = new List<long>();
		public List<DataGridViewRow> GridRows = new List<DataGridViewRow>();
	}
}
