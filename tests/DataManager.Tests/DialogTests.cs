using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Xunit;

namespace lantara.datamngr.Tests
{
	/// <summary>
	/// The properties, marks and options dialogs as the window opens them.
	/// </summary>
	public class DialogTests
	{
		/// <summary>
		/// Finds the attribute row by its tag. First throws when the tag is missing, which fails
		/// the test.
		/// </summary>
		static DataGridViewRow AttRow(Form dlg, string sTag)
		{
			DataGridView dgv = Ui.Find<DataGridView>(dlg, "dgvAttributes");
			return dgv.Rows.Cast<DataGridViewRow>().First(r => (string)r.Cells["tag"].Value == sTag);
		}

		[Fact]
		public void PropertiesChangeTheBlocksAndCheckedAttributesAndResetByDefinition()
		{
			Ui.Run(() =>
			{
				Database db = Cad.OpenExample().Database;
				dman.dmForm f = Cad.Window();
				Cad.Choose(f, 0x61, 0x64);
				Ui.Answer<BlockPropertiesForm>(dlg =>
				{
					// The two blocks have different rotations, so the box shows VAL_VARIOUS.
					Assert.Equal(dm.VAL_VARIOUS, dlg.tbRotation.Text);
					dlg.tbRotation.Text = "45";
					dlg.cbLayer.Text = "ROOMS";
					// Column 0 checks an attribute. Only checked attributes follow the block's new
					// layer and rotation, as the checks below show.
					AttRow(dlg, "NAME").Cells[0].Value = true;
					AttRow(dlg, "WIDTH").Cells["textstring"].Value = "555";
					Ui.Click(dlg, "butOk");
				});
				// The answer is registered before the click, because the dialog is modal and
				// blocks until answered.
				f.butProperties.PerformClick();
				foreach (long h in new long[] { 0x61, 0x64 })
				{
					BlockReference br = Cad.Get<BlockReference>(db, h);
					Assert.Equal(Math.PI / 4, br.Rotation, 9);
					Assert.Equal("ROOMS", br.Layer);
					Assert.Equal("555", Cad.Att(db, h, "WIDTH"));
				}
				using (Transaction tr = db.TransactionManager.StartTransaction())
				{
					BlockReference br = Cad.Get<BlockReference>(db, 0x61);
					AttributeReference name = acadUtil.GetAttributeReference(tr, br, "NAME");
					Assert.Equal("ROOMS", name.Layer);
					Assert.Equal(Math.PI / 4, name.Rotation, 9);
					// WIDTH was not checked, so it keeps layer "0", but its edited text is still
					// written.
					Assert.Equal("0", acadUtil.GetAttributeReference(tr, br, "WIDTH").Layer);
				}

				// By definition: the checked attribute gets its place back from the definition.
				Cad.Choose(f, 0x61);
				Ui.Answer<BlockPropertiesForm>(dlg =>
				{
					Ui.Find<CheckBox>(dlg, "chbByDefinition").Checked = true;
					AttRow(dlg, "NAME").Cells[0].Value = true;
					Ui.Click(dlg, "butOk");
				});
				f.butProperties.PerformClick();
				using (Transaction tr = db.TransactionManager.StartTransaction())
				{
					BlockReference br = Cad.Get<BlockReference>(db, 0x61);
					// The definition places NAME at 0,150 in block space, so the expected point
					// goes through the block transform.
					Point3d expected = new Point3d(0, 150, 0).TransformBy(br.BlockTransform);
					Assert.True(acadUtil.GetAttributeReference(tr, br, "NAME").Position.DistanceTo(expected) < 1e-6);
					Assert.Equal("D1", acadUtil.GetAttributeReference(tr, br, "NAME").TextString);
				}
			});
		}

		static List<Polyline> Marks(Database db, long lHandle)
		{
			using (Transaction tr = db.TransactionManager.StartTransaction())
				return acadUtil.GetBlockMarks(db, lHandle).Select(id => (Polyline)tr.GetObject(id, OpenMode.ForRead)).ToList();
		}

		static void AnswerMarks(bool bCircle, bool bKeep)
		{
			Ui.Answer<BlockMarkForm>(dlg =>
			{
				Ui.Find<RadioButton>(dlg, bCircle ? "rbCircle" : "rbRectangle").Checked = true;
				Ui.Find<CheckBox>(dlg, "chbKeepOldMarks").Checked = bKeep;
				Ui.Find<ComboBox>(dlg, "cbLayer").Text = "ROOMS";
				Ui.Find<NumericUpDown>(dlg, "nudColorIndex").Value = 3;
				Ui.Click(dlg, "butOk");
			});
		}

		[Fact]
		public void MarksAreDrawnAroundTheBlocksKeptOrReplacedAndRemoved()
		{
			Ui.Run(() =>
			{
				Database db = Cad.OpenExample().Database;
				dman.dmForm f = Cad.Window();
				Cad.Choose(f, 0x61, 0x64);
				AnswerMarks(false, false);
				f.butMarks.PerformClick();
				// Without "keep", each selected block gets exactly one closed four-vertex
				// rectangle lying wholly outside the block's extents.
				Polyline rect = Marks(db, 0x61).Single();
				Assert.Equal("ROOMS", rect.Layer);
				Assert.Equal(3, rect.ColorIndex);
				Assert.True(rect.Closed);
				Assert.Equal(4, rect.NumberOfVertices);
				Extents3d box = rect.GeometricExtents;
				Extents3d block = Cad.Get<BlockReference>(db, 0x61).GeometricExtents;
				Assert.True(box.MinPoint.X < block.MinPoint.X && box.MinPoint.Y < block.MinPoint.Y);
				Assert.True(box.MaxPoint.X > block.MaxPoint.X && box.MaxPoint.Y > block.MaxPoint.Y);
				Assert.Single(Marks(db, 0x64));

				AnswerMarks(true, true);
				f.butMarks.PerformClick();
				// A circle mark is a polyline of two vertices, so it is picked out by the vertex
				// count.
				Polyline circle = Marks(db, 0x61).Single(p => p.NumberOfVertices == 2);
				Assert.True(circle.GeometricExtents.MaxPoint.Y > box.MaxPoint.Y);
				Assert.Equal(2, Marks(db, 0x61).Count);

				AnswerMarks(false, false);
				f.butMarks.PerformClick();
				// Without "keep", the old marks are replaced, leaving one.
				Assert.Single(Marks(db, 0x61));

				f.butRemoveMarks.PerformClick();
				Assert.Empty(Marks(db, 0x61));
				Assert.Empty(Marks(db, 0x64));
			});
		}

		[Fact]
		public void OptionsLoadAndSaveEachPage()
		{
			Ui.Run(() =>
			{
				Cad.LogIn(true);
				// The option is stored negated, so NoAllowEdit false shows the box checked.
				Option.SetGrid("NoAllowEdit", false);
				Option.SetGrid("CellSelect", false);
				Option.SetGrid("AllowCopyPaste", true);
				Option.SetGrid("ZoomXref", 1);
				Option.SetGrid("ZoomSize", "55");
				Option.SetLast("NoConfirmWriteToDwg", true);
				Option.SetLast("NoConfirmExternalSaving", false);
				Option.SetLast("Language", "");
				Option.DwgVersion = DwgVersion.AC1024;
				string sMessage = null;
				Ui.Answer<OptionsForm>(dlg =>
				{
					Assert.Equal(3, Ui.Find<TabControl>(dlg, "tabsPanel").TabPages.Count);
					Assert.True(Ui.Find<CheckBox>(dlg, "chbAllowEdit").Checked);
					Assert.False(Ui.Find<CheckBox>(dlg, "chbCellSelect").Checked);
					// With cell select off, the copy-paste box is disabled.
					Assert.False(Ui.Find<CheckBox>(dlg, "chbAllowCopyPaste").Enabled);
					Assert.Equal(1, Ui.Find<ComboBox>(dlg, "cbZoomXref").SelectedIndex);
					Assert.Equal("55", Ui.Find<TextBox>(dlg, "tbZoomSize").Text);
					Assert.False(Ui.Find<CheckBox>(dlg, "chbConfirmWriteToDwgOnImport").Checked);
					Assert.True(Ui.Find<CheckBox>(dlg, "chbConfirmExternalSaving").Checked);
					Assert.Equal("DWG 2010", Ui.Find<ComboBox>(dlg, "cbDwgVersion").Text);
					Ui.Find<CheckBox>(dlg, "chbAllowEdit").Checked = false;
					Ui.Find<CheckBox>(dlg, "chbConfirmExternalSaving").Checked = false;
					// Index 1 is saved as AC1800, as asserted below.
					Ui.Find<ComboBox>(dlg, "cbDwgVersion").SelectedIndex = 1;
					Ui.Find<ComboBox>(dlg, "cbLanguage").SelectedIndex = 1;
					// Changing the language raises a message, which is captured to prove it
					// appeared.
					Ui.AnswerMessage("OK", s => sMessage = s);
					Ui.Click(dlg, "butOk");
				});
				// An empty page name opens all three pages.
				new OptionsForm("").ShowDialog();
				// Resets the language before SetLanguage, so later tests keep the default.
				Option.SetLast("Language", "");
				Assert.NotNull(sMessage);
				gc.SetLanguage();
				Assert.True(Option.GetGridBool("NoAllowEdit"));
				Assert.False(Option.GetGridBool("AllowCopyPaste"));
				Assert.True(Option.GetLastBool("NoConfirmExternalSaving"));
				Assert.Equal(DwgVersion.AC1800, Option.DwgVersion);

				// "grid" keeps the grid page only, "main" the main and grid pages; a reader may not edit.
				Cad.LogIn(false);
				foreach (string sPage in new[] { "grid", "main" })
				{
					using (OptionsForm dlg = new OptionsForm(sPage))
					{
						Assert.Equal(sPage == "grid" ? 1 : 2, Ui.Find<TabControl>(dlg, "tabsPanel").TabPages.Count);
						Assert.False(Ui.Find<CheckBox>(dlg, "chbAllowEdit").Enabled);
					}
				}
				// Restores the options that other tests rely on.
				Cad.LogIn(true);
				Option.SetLast("NoConfirmExternalSaving", false);
				Option.SetLast("NoConfirmWriteToDwg", false);
				Option.SetGrid("NoAllowEdit", false);
				Option.SetGrid("ZoomXref", 0);
			});
		}
	}
}
