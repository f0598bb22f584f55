using System;
using System.IO;
using System.Linq;
using Bricscad.ApplicationServices;
using Teigha.DatabaseServices;

namespace lantara.datamngr.Tests
{
	/// <summary>
	/// Drawings for the tests: the example drawings copied into a fresh folder, opened the way the
	/// host opens them, and read back through the stand-in's API.
	/// </summary>
	static class Cad
	{
		public static string CopyExample()
		{
			string sDir = Path.Combine(Ui.Home, Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(sDir);
			string sData = Path.Combine(Path.GetDirectoryName(typeof(Cad).Assembly.Location), "data");
			foreach (string s in Directory.GetFiles(sData, "*.dwg"))
				File.Copy(s, Path.Combine(sDir, Path.GetFileName(s)));
			return Path.Combine(sDir, "main.dwg");
		}

		/// <summary>A drawing of its own (a copy of plan.dwg) that is no xref of main.dwg.</summary>
		public static string CopyOther()
		{
			string sFile = Path.Combine(Path.GetDirectoryName(CopyExample()), "other.dwg");
			File.Copy(Path.Combine(Path.GetDirectoryName(sFile), "plan.dwg"), sFile);
			return sFile;
		}

		/// <summary>Opens a fresh copy of main.dwg as the active document.</summary>
		public static Document OpenExample()
		{
			// Leaves no background drawing of an earlier test behind, and asks nothing.
			Option.SetLast("NoConfirmExternalSaving", true);
			acad.ExtDwgClear();
			Option.SetLast("NoConfirmExternalSaving", false);
			string sFile = CopyExample();
			((BricscadApp.AcadApplication)Application.AcadApplication).Documents.Open(sFile, false, Type.Missing);
			return Application.DocumentManager.MdiActiveDocument;
		}

		/// <summary>
		/// The data manager window as eakl_datam opens it (logging in as admin), read on the
		/// active drawing.
		/// </summary>
		public static dman.dmForm Window()
		{
			if (gc.DmForm == null || gc.DmForm.IsDisposed)
				gc.DmForm = null;
			Option.SetLast("AutoLogin", false);
			Ui.Answer<dbConnectForm>(f => { f.tbUser.Text = "admin"; f.tbPassword.Text = "admin"; f.butOk.PerformClick(); });
			new Program().dataManOpen();
			gc.DmForm.tbBlockMask.Text = "*";
			gc.DmForm.butRead.PerformClick();
			return gc.DmForm;
		}

		public static System.Windows.Forms.DataGridViewRow Row(dman.dmForm f, long lHandle)
		{
			return f.dgvData.Rows.Cast<System.Windows.Forms.DataGridViewRow>().First(r => !r.IsNewRow && su.String2Long(dm.GetCellValue(r, dbUtil.DmColumnHandle)) == lHandle);
		}

		/// <summary>Selects the cells of the rows of these handles, as a user picks rows.</summary>
		public static void Choose(dman.dmForm f, params long[] handles)
		{
			f.dgvData.ClearSelection();
			foreach (long l in handles)
				foreach (System.Windows.Forms.DataGridViewCell c in Row(f, l).Cells)
					c.Selected = true;
		}

		public static void LogIn(bool bModifier)
		{
			dbUtil.CurrentUser = dbUtil.Login(bModifier ? "admin" : "viewer", bModifier ? "admin" : "viewer");
		}

		public static string[] Log()
		{
			lock (Application.CommandLog)
				return Application.CommandLog.ToArray();
		}

		public static string LastLog(string sStart)
		{
			return Log().Last(s => s.StartsWith(sStart));
		}

		public static T Get<T>(Database db, long lHandle) where T : DBObject
		{
			using (Transaction tr = db.TransactionManager.StartTransaction())
				return (T)tr.GetObject(db.GetObjectId(false, new Handle(lHandle), 0), OpenMode.ForRead);
		}

		public static string Att(Database db, long lHandle, string sTag)
		{
			using (Transaction tr = db.TransactionManager.StartTransaction())
				return acadUtil.GetAttributeReference(tr, Get<BlockReference>(db, lHandle), sTag).TextString;
		}

		public static Database Read(string sFile)
		{
			Database db = new Database(false, true);
			db.ReadDwgFile(sFile, FileShare.ReadWrite, true, "");
			return db;
		}
	}
}
