/*
 * Drives the data manager window on the example drawing by setting grid cells and clicking its
 * buttons. The results are checked in the drawings, in the grid and in the command log. Each test
 * runs inside Ui.Run, and dialogs opened by a click are answered in advance with Ui.Answer,
 * AnswerMessage or AnswerEach, because the click blocks until they close. Rows are found by entity
 * handle through Cad.Row and the hidden handle column. Some changed options are reset in finally
 * blocks, and the background drawing cache is cleared where tests share it.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Xunit;

namespace lantara.datamngr.Tests
{
	/// <summary>
	/// Reading, writing, selecting, zooming and external drawings, driving the data manager window
	/// on the example drawing.
	/// </summary>
	public class WindowTests
	{
		[Fact]
		public void ReadFillsRowsFromModelSpaceLayoutsXrefsAndDynamicBlocks()
		{
			Ui.Run(() =>
			{
				string sMain = Cad.OpenExample().Name;
				dman.dmForm f = Cad.Window();
				string sOther = Cad.CopyOther();
				// Rows come from model space, a layout, a dynamic block and the xref. The xref's
				// entity shows under the master's path plus |plan, with a block name prefixed
				// PLAN|.
				Assert.Equal(new long[] { 0x61, 0x64, 0x67, 0x6A, 0x70, 0x40 }.OrderBy(l => l),
					f.dgvData.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).Select(r => su.String2Long(dm.GetCellValue(r, dbUtil.DmColumnHandle))).OrderBy(l => l));
				Assert.Equal("D1", dm.GetCellValue(Cad.Row(f, 0x61), "ATT:NAME"));
				Assert.Equal("Layout1", dm.GetCellValue(Cad.Row(f, 0x70), "Layout"));
				Assert.Equal("80", dm.GetCellValue(Cad.Row(f, 0x6A), "ATT:Size"));
				Assert.Equal(sMain + "|plan", dm.GetCellValue(Cad.Row(f, 0x40), "DWG"));
				Assert.Equal("PLAN|DOOR", dm.GetCellValue(Cad.Row(f, 0x40), "BlockName"));
				Assert.Equal("P1", dm.GetCellValue(Cad.Row(f, 0x40), "ATT:NAME"));
				// Column tags hold formulas, so the Size column's formula carries the dynamic
				// property's four allowed values.
				Assert.Equal(acad.FormulaLayer, f.dgvData.Columns["Layer"].Tag);
				Assert.Equal(4, CAttrib.Formula2AllowedValuesCount(f.dgvData.Columns["ATT:Size"].Tag as string));
				Assert.Equal("NAME", dm.Column2TagName(f.dgvData.Columns["ATT:NAME"]));
				Assert.False(f.dgvData.Columns[dbUtil.DmColumnHandle].Visible);

				// A block mask that matches nothing leaves the data table empty.
				f.tbBlockMask.Text = "NOPE*";
				f.butRead.PerformClick();
				Assert.Equal(0, f.dtData.Rows.Count);

				// Another drawing is read in the background and shows the external-drawings button.
				f.tbBlockMask.Text = "*";
				// The added drawing's row is told apart from the xref's row by its own path.
				f.AddDrawings(new[] { sOther });
				Assert.Equal("P1", dm.GetCellValue(f.dgvData.Rows.Cast<DataGridViewRow>().Single(r => dm.GetDwgPath(r) == sOther), "ATT:NAME"));
				Assert.True(f.VisibleButExternalDwg);
				// Clearing the cache hides the external drawings button again.
				acad.ExtDwgClear();
				Assert.False(f.VisibleButExternalDwg);
			});
		}

		[Fact]
		public void WriteSendsEditedValuesAndNewRowsToTheActiveAndABackgroundDrawing()
		{
			Ui.Run(() =>
			{
				Database db = Cad.OpenExample().Database;
				string sOther = Cad.CopyOther();
				dman.dmForm f = Cad.Window();
				f.AddDrawings(new[] { sOther });
				// External saving is not confirmed and the save version is fixed, so the saved
				// file's version can be checked. Only the confirmation option is reset in finally.
				Option.SetLast("NoConfirmExternalSaving", true);
				Option.DwgVersion = DwgVersion.AC1021;
				try
				{
					Cad.Row(f, 0x61).Cells["ATT:WIDTH"].Value = "950";
					Cad.Row(f, 0x61).Cells["Scale"].Value = "2";
					Cad.Row(f, 0x64).Cells["Layer"].Value = "ROOMS";
					Cad.Row(f, 0x6A).Cells["BlockName"].Value = "VALVE2";
					f.dgvData.Rows.Cast<DataGridViewRow>().First(r => dm.GetDwgPath(r) == sOther).Cells["ATT:NAME"].Value = "P2";
					// A new row typed into the grid's last row gets the active drawing and model space.
					f.dgvData.CurrentCell = f.dgvData.Rows[f.dgvData.NewRowIndex].Cells["BlockName"];
					// Typing into the new row and ending the edit commits it as a real row, which
					// becomes the current row that the next cells fill.
					f.dgvData.BeginEdit(true);
					f.dgvData.EditingControl.Text = "DOOR";
					f.dgvData.EndEdit();
					DataGridViewRow row = f.dgvData.CurrentRow;
					row.Cells["PointOrigin_X"].Value = "7000";
					row.Cells["ATT:NAME"].Value = "N1";
					Assert.Equal(db.Filename, dm.GetDwgPath(row));
					string sQuestion = null;
					// Writing asks once whether to insert the one new row, and Yes is queued
					// before the click.
					Ui.AnswerMessage("Yes", s => sQuestion = s);
					f.butWrite.PerformClick();
					Assert.Equal(string.Format(gc.S("Insert_new_rows_1"), 1), sQuestion);
				}
				finally
				{
					Option.SetLast("NoConfirmExternalSaving", false);
				}
				Assert.Equal("950", Cad.Att(db, 0x61, "WIDTH"));
				Assert.Equal(new Scale3d(2), Cad.Get<BlockReference>(db, 0x61).ScaleFactors);
				Assert.Equal("ROOMS", Cad.Get<BlockReference>(db, 0x64).Layer);
				Assert.Equal("VALVE2", Cad.Get<BlockReference>(db, 0x6A).Name);
				// The inserted block is found by its X of 7000. Its grid row must then carry the
				// handle the block received.
				CBlock pNew = acadUtil.GetBlocks(db, new CScanDbInfo("DOOR") { ReadAtrib = true }).Single(b => b.pointOrigin.X == 7000);
				Assert.Equal("N1", pNew.pAtribList.Single(a => a.tag == "NAME").textString);
				Assert.Equal(pNew.handle, su.String2Long(dm.GetCellValue(f.dgvData.Rows.Cast<DataGridViewRow>().First(r => dm.GetCellValue(r, "ATT:NAME") == "N1"), dbUtil.DmColumnHandle)));

				// The background drawing was saved in the chosen version.
				Database other = Cad.Read(sOther);
				Assert.Equal("P2", Cad.Att(other, 0x40, "NAME"));
				Assert.Equal(DwgVersion.AC1021, other.OriginalFileVersion);
				// Rows left as read are not written: the xref keeps its block name.
				Assert.Equal("DOOR", Cad.Get<BlockReference>(Cad.Read(Path.Combine(Path.GetDirectoryName(db.Filename), "plan.dwg")), 0x40).Name);
			});
		}

		[Fact]
		public void SelectSendsTheChosenHandlesAndPickChoosesThePickedRows()
		{
			Ui.Run(() =>
			{
				Cad.OpenExample();
				dman.dmForm f = Cad.Window();
				Cad.Choose(f, 0x61, 0x64);
				f.butSelect.PerformClick();
				// Select sends one _SELECT command with one handent for each chosen handle.
				Assert.Equal("Command: _SELECT (handent \"61\") (handent \"64\")  ", Cad.Log().Last());

				f.dgvData.ClearSelection();
				// After Pick, the selected cells must cover exactly the rows of handles 0x61,
				// 0x64, 0x67 and 0x6A.
				f.butPick.PerformClick();
				Assert.Equal(new long[] { 0x61, 0x64, 0x67, 0x6A },
					f.dgvData.SelectedCells.Cast<DataGridViewCell>().Select(c => su.String2Long(dm.GetCellValue(c.OwningRow, dbUtil.DmColumnHandle))).Distinct().OrderBy(l => l));
			});
		}

		/// <summary>
		/// Reads the four window numbers that follow _W in a zoom command, split at spaces and
		/// commas and parsed with the invariant culture. For example, "_W 1,2 3,4\r" gives 1, 2, 3
		/// and 4.
		/// </summary>
		static double[] ZoomWindow(string sCommand)
		{
			string[] t = sCommand.Substring(sCommand.IndexOf("_W ") + 3).TrimEnd('\r').Split(' ', ',');
			return t.Select(s => double.Parse(s, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
		}

		[Fact]
		public void ZoomGoesToModelSpaceALayoutAndAnXrefPerOption()
		{
			Ui.Run(() =>
			{
				Database db = Cad.OpenExample().Database;
				dman.dmForm f = Cad.Window();
				Cad.Choose(f, 0x61);
				f.butZoom.PerformClick();
				string sZoom = Cad.LastLog("Command: ");
				Assert.StartsWith("Command: _.TILEMODE 1\r_.ZOOM _W ", sZoom);
				double[] w = ZoomWindow(sZoom);
				// The window must enclose the block with some margin: x from below 1000 to above
				// 1900, and y from below -100 to above 200.
				Assert.True(w[0] < 1000 && w[2] > 1900 && w[1] < -100 && w[3] > 200);

				// A layout name with a space is quoted, so the space does not end the input.
				using (Transaction tr = db.TransactionManager.StartTransaction())
				{
					acadUtil.RenameLayout(tr, db, "Layout1", "Sheet 1");
					tr.Commit();
				}
				Cad.Choose(f, 0x70);
				f.butZoom.PerformClick();
				Assert.StartsWith("Command: _.TILEMODE 0\r_.LAYOUT _S \"Sheet 1\"\r_.PSPACE _.ZOOM _W ", Cad.LastLog("Command: "));

				// An entity of the xref, seen in the master: shifted by the xref's insertion point.
				Cad.Choose(f, 0x40);
				// ZoomXref 0 zooms inside the master, where the xref entity is offset, so the
				// window must span y 5300.
				Option.SetGrid("ZoomXref", 0);
				f.butZoom.PerformClick();
				w = ZoomWindow(Cad.LastLog("Command: "));
				Assert.True(w[1] < 5300 && w[3] > 5300);

				// Asked: No zooms into the xref itself, Cancel does nothing.
				Option.SetGrid("ZoomXref", 2);
				// Answering Cancel must add nothing to the command log.
				int iLog = Cad.Log().Length;
				Ui.AnswerMessage("Cancel");
				f.butZoom.PerformClick();
				Assert.Equal(iLog, Cad.Log().Length);
				Ui.AnswerMessage("No");
				f.butZoom.PerformClick();
				// The option is reset before the asserts. No must have made plan.dwg the active
				// document and zoomed there, where the unshifted window spans y 300.
				Option.SetGrid("ZoomXref", 0);
				Assert.EndsWith("plan.dwg", Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Name);
				w = ZoomWindow(Cad.LastLog("Command: "));
				Assert.True(w[1] < 300 && w[3] > 300);
			});
		}

		[Fact]
		public void ExternalDrawingsAreListedThenDiscardedOrSaved()
		{
			Ui.Run(() =>
			{
				string sMain = Cad.OpenExample().Name;
				string sPlan = Path.GetDirectoryName(sMain) + "\\plan.dwg";
				dman.dmForm f = Cad.Window();
				string sOther = Cad.CopyOther();
				f.AddDrawings(new[] { sOther });
				Assert.True(f.VisibleButExternalDwg);
				// Each read finds the xref's drawing in the cache again.
				f.butRead.PerformClick();
				f.butRead.PerformClick();
				// After two reads the list holds plan.dwg only once, followed by the added
				// drawing.
				Assert.Equal(new[] { sPlan, sOther }, acad.ExtDwgGetList());
				string sValue = "P7";
				// Changing the background drawing marks it as changed, and the list the button
				// shows ends its path with *.
				Assert.True(acadUtil.SetAttribute(sOther, 0x40, "NAME", ref sValue));

				string sList = null;
				Ui.AnswerMessage("Cancel", s => sList = s);
				f.butExternalDwg.PerformClick();
				Assert.Contains(sOther + "*", sList);
				Assert.Contains(sOther + "*", acad.ExtDwgGetList());

				// No discards the changes, after one more question.
				Ui.AnswerEach(Ui.IsMessage, m => Ui.Click(m, "No"), m => Ui.Click(m, "Yes"));
				f.butExternalDwg.PerformClick();
				Assert.Empty(acad.ExtDwgGetList());
				Assert.False(f.VisibleButExternalDwg);
				Assert.Equal("P1", Cad.Att(Cad.Read(sOther), 0x40, "NAME"));

				// Yes saves them, after the question for the changed drawing.
				f.AddDrawings(new[] { sOther });
				Assert.True(acadUtil.SetAttribute(sOther, 0x40, "NAME", ref sValue));
				Ui.AnswerEach(Ui.IsMessage, m => Ui.Click(m, "Yes"), m => Ui.Click(m, "Yes"));
				f.butExternalDwg.PerformClick();
				Assert.Empty(acad.ExtDwgGetList());
				Assert.Equal("P7", Cad.Att(Cad.Read(sOther), 0x40, "NAME"));

				// An edited xref row goes into the xref that the master holds, which is not saved from here.
				string sPlanFile = File.ReadAllText(sPlan);
				f.butRead.PerformClick();
				f.dgvData.Rows.Cast<DataGridViewRow>().First(r => dm.GetDwgPath(r) == sMain + "|plan").Cells["ATT:NAME"].Value = "P9";
				string sMessage = null;
				// The message box is closed directly, without choosing a button. Its text must
				// name plan.dwg in both places.
				Ui.Answer(Ui.IsMessage, m => { sMessage = Ui.MessageText(m); m.Close(); });
				f.butWrite.PerformClick();
				Assert.Equal(string.Format(gc.S("Save_opened_Xref_2"), sPlan, sPlan), sMessage);
				Assert.Equal(sPlanFile, File.ReadAllText(sPlan));
			});
		}
	}
}
