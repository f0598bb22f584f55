using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Xunit;

namespace lantara.datamngr.Tests
{
	/// <summary>
	/// Rules of acad and acadUtil, on the example drawing.
	/// </summary>
	public class AcadRuleTests
	{
		[Fact]
		public void XrefPathForms()
		{
			// A bare xref name after "|" resolves beside the master drawing and gets ".dwg"
			// appended. Separators are normalised because the result may use backslashes.
			Assert.Equal("/p/b.dwg", acad.GetValidPathXref("/p/a.dwg|b").Replace('\\', '/'));
			// An xref part that already carries a folder is returned as it stands, not joined to
			// the master's folder.
			Assert.Equal("x\\b.dwg", acad.GetValidPathXref("/p/a.dwg|x\\b.dwg"));
			Assert.Equal("/p/a.dwg", acad.GetValidPathXref("/p/a.dwg"));
			Assert.Equal("/p/a.dwg", acad.GetValidPathMaster("/p/a.dwg|b"));
			Assert.Equal("b", acad.GetXrefName("/p/a.dwg|b"));
			// A path without "|" has no xref part, so the name is empty rather than null.
			Assert.Equal("", acad.GetXrefName("/p/a.dwg"));
			Assert.True(acad.IsXrefPath("/p/a.dwg|b"));
			Assert.False(acad.IsXrefPath("/p/a.dwg"));
		}

		[Fact]
		public void ExtDwgMaximumKeepsValuesAboveFive()
		{
			// The default is 20. Assigning 5 is ignored and 6 is taken, so the limit never drops
			// to 5 or below.
			Assert.Equal(20, acad.ExtDwgMaximum);
			acad.ExtDwgMaximum = 5;
			Assert.Equal(20, acad.ExtDwgMaximum);
			acad.ExtDwgMaximum = 6;
			Assert.Equal(6, acad.ExtDwgMaximum);
			// Restores the default so other tests see 20.
			acad.ExtDwgMaximum = 20;
		}

		[Fact]
		public void BackgroundDrawingCacheReusesEvictsFirstAndSavesChanged()
		{
			Ui.Run(() =>
			{
				Cad.OpenExample();
				string sDir = Path.GetDirectoryName(Cad.CopyExample());
				List<string> files = Enumerable.Range(0, 7).Select(i => Path.Combine(sDir, "p" + i + ".dwg")).ToList();
				foreach (string s in files)
					File.Copy(Path.Combine(sDir, "plan.dwg"), s);
				// A limit of 6 lets the seventh file below overflow the cache by exactly one.
				acad.ExtDwgMaximum = 6;
				try
				{
					Database db0 = acad.GetDatabase(files[0], true);
					// A second request for an open path returns the same Database instance, not a
					// new read.
					Assert.Same(db0, acad.GetDatabase(files[0]));
					string sValue = "P9";
					// Changing an attribute marks the cached drawing as changed, which the two
					// checks below count.
					Assert.True(acadUtil.SetAttribute(files[0], 0x40, "NAME", ref sValue));
					for (int i = 1; i < 6; i++)
						acad.GetDatabase(files[i]);
					Assert.Equal(1, acad.ExtDwgChangedCount());
					// A changed drawing is listed with a trailing "*". The first opened drawing
					// heads the list.
					Assert.Equal(files[0] + "*", acad.ExtDwgGetList()[0]);

					// The seventh drawing evicts the first, which is saved after one question.
					Option.SetLast("NoConfirmExternalSaving", false);
					Ui.AnswerMessage("Yes");
					// The oldest entry is evicted even though it is the one with unsaved changes.
					// Those changes are saved before it is disposed.
					acad.GetDatabase(files[6]);
					Assert.Equal(6, acad.ExtDwgGetList().Count);
					Assert.False(acad.IsExternal(db0));
					Assert.True(db0.IsDisposed);
					// The answer turns the confirmation off, so later evictions do not ask again.
					Assert.True(Option.GetLastBool("NoConfirmExternalSaving"));
					// Reading the file from disk proves the value was written, not just held in
					// memory.
					Assert.Equal("P9", Cad.Att(Cad.Read(files[0]), 0x40, "NAME"));

					acad.ExtDwgClear();
					Assert.Empty(acad.ExtDwgGetList());
				}
				finally
				{
					// Runs even when an assertion fails, so the cache limit and the option do not
					// leak into later tests.
					acad.ExtDwgMaximum = 20;
					Option.SetLast("NoConfirmExternalSaving", false);
				}
			});
		}

		[Fact]
		public void ExtDwgSaveRefusesAnAutoOpenedXref()
		{
			Ui.Run(() =>
			{
				Database db = Cad.OpenExample().Database;
				CExtDWG pExt = null;
				using (Transaction tr = db.TransactionManager.StartTransaction())
				{
					BlockTable bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
					pExt = acadUtil.GetXrefDwg((BlockTableRecord)tr.GetObject(bt["PLAN"], OpenMode.ForRead));
				}
				Assert.True(pExt.IsXref && pExt.isXrefAutoOpened);
				Assert.Equal("PLAN", pExt.XrefName);
				string sMessage = null;
				Ui.AnswerMessage("OK", s => sMessage = s);
				// An auto-opened xref is never saved through ExtDwgSave. The refusal is shown as a
				// message that names the xref.
				Assert.False(acad.ExtDwgSave(pExt, false));
				// Compared upper-cased because the message may not keep the block name's case.
				Assert.Contains("PLAN", sMessage.ToUpperInvariant());
			});
		}

		[Fact]
		public void HandleHelpers()
		{
			Ui.Run(() =>
			{
				Database db = Cad.OpenExample().Database;
				// Handle 0 and an unused handle give an invalid id rather than throwing.
				Assert.False(acad.Handle2ObjectId(db, 0).IsValid);
				Assert.False(acad.Handle2ObjectId(db, 0xFFFF).IsValid);
				// A null database is accepted, and the id still maps back to the same handle.
				ObjectId id = acad.Handle2ObjectId((Database)null, 0x61);
				Assert.Equal(0x61, acad.ObjectId2Handle(id));
				Assert.Equal(0, acad.ObjectId2Handle(ObjectId.Null));
				// A null id and a null entity both give 0.
				Assert.Equal(0, acad.Entity2Handle(null));
				using (Transaction tr = db.TransactionManager.StartTransaction())
				{
					// A handle that does not resolve to an entity gives null.
					Assert.Null(acad.Handle2Entity(tr, db, 0x13, OpenMode.ForRead));
					Assert.Equal(0x61, acad.Entity2Handle(acad.Handle2BlockReference(tr, db, 0x61)));
				}
				Assert.Equal(0x1A, acadUtil.ObjectHandle2Long(new Handle(0x1A)));
				// A string is read as hex, so "1a" is 26. A long is taken as it is.
				Assert.Equal(0x1A, acadUtil.ObjectHandle2Long("1a"));
				Assert.Equal(26L, acadUtil.ObjectHandle2Long(26L));
				// An int is read through its decimal digits as hex, so 10 becomes 0x10 = 16.
				Assert.Equal(0x10, acadUtil.ObjectHandle2Long(10));
			});
		}

		[Fact]
		public void XDataReadsWholeByCodeAndByIndexAndWritesTyped()
		{
			Ui.Run(() =>
			{
				Database db = Cad.OpenExample().Database;
				using (Transaction tr = db.TransactionManager.StartTransaction())
				{
					Entity ent = acad.Handle2Entity(tr, db, 0x61, OpenMode.ForRead);
					// The whole application reads as "code|value" pairs joined by "¤", without the
					// application name.
					Assert.Equal("1000|door one¤1071|7", acadUtil.XData2String(ent, "EAKL_DATA"));
					Assert.Equal("door one", acadUtil.XData2String(ent, "EAKL_DATA|1000"));
					// A suffix after the code selects an entry by index.
					Assert.Equal("7", acadUtil.XData2String(ent, "EAKL_DATA|1071.1"));

					Assert.True(acadUtil.SetXData(ent, "MYAPP", "1000|text¤1040|2.5¤1070|3"));
					TypedValue[] tv = ent.GetXDataForApplication("MYAPP").AsArray();
					// The first value written is the application name, so the given values start
					// at index 1.
					Assert.Equal("MYAPP", tv[0].Value);
					Assert.Equal(2.5, tv[2].Value);
					// The 1070 value is stored as an int, and the 1040 text "2.5" is stored as a
					// double.
					Assert.IsType<int>(tv[3].Value);
					// Writing xdata registers the application in the drawing.
					Assert.Contains("MYAPP", acadUtil.GetRegApps(db));
					// The other application's data stays.
					Assert.Equal("door one", acadUtil.XData2String(ent, "EAKL_DATA|1000"));
					// A single value is returned without its code. Several values carry "code|"
					// each.
					Assert.Equal("only", acadUtil.Resbuf2String(new ResultBuffer(new TypedValue(1000, "only"))));
					Assert.Equal("1000|a¤1070|2", acadUtil.Resbuf2String(new ResultBuffer(new TypedValue(1000, "a"), new TypedValue(1070, (short)2))));
				}
			});
		}

		[Fact]
		public void CloneOfIsFoundThroughItsXDataHandle()
		{
			Ui.Run(() =>
			{
				Database db = Cad.OpenExample().Database;
				using (Transaction tr = db.TransactionManager.StartTransaction())
				{
					Entity clone = acad.Handle2Entity(tr, db, 0x64, OpenMode.ForRead);
					// The entity counts as a clone only once EAKL_CLONE_OF holds a handle, which
					// CloneGetOriginal resolves back to an id.
					Assert.False(acadUtil.IsClone(clone));
					Assert.True(acadUtil.SetXDataHandle(clone, "EAKL_CLONE_OF", 0x61));
					Assert.True(acadUtil.IsClone(clone));
					Assert.Equal(acad.Handle2ObjectId(db, 0x61), acadUtil.CloneGetOriginal(clone));
				}
			});
		}

		/// <summary>
		/// One case per justification family. With TopLeft, the top lies at 150, so the baseline
		/// drops by the height to 100. MiddleCenter centres the 500 x 50 box on 1000,150, giving
		/// left 750 and baseline 125. BottomRight puts the right edge at 1000 and raises the
		/// baseline by a third of the height to 150 + 50/3. BaseAlign keeps the start point and
		/// sets the alignment point one box width on, at 1500.
		/// </summary>
		[Theory]
		[InlineData(AttachmentPoint.TopLeft, 1000, 100, 1000, 150)]
		[InlineData(AttachmentPoint.MiddleCenter, 750, 125, 1000, 150)]
		[InlineData(AttachmentPoint.BottomRight, 500, 150 + 50.0 / 3, 1000, 150)]
		[InlineData(AttachmentPoint.BaseCenter, 750, 150, 1000, 150)]
		[InlineData(AttachmentPoint.BaseAlign, 1000, 150, 1500, 150)]
		public void SetAttributeTextPlacesEachJustificationFamily(AttachmentPoint just, double x, double y, double ax, double ay)
		{
			// NAME of the first DOOR: base-left at 1000,150, height 50, so the estimated box is 500 x 50.
			Database db = Cad.Read(Cad.CopyExample());
			using (Transaction tr = db.TransactionManager.StartTransaction())
			{
				AttributeReference att = (AttributeReference)tr.GetObject(db.GetObjectId(false, new Handle(0x62), 0), OpenMode.ForRead);
				string sText = "D1";
				Assert.True(acadUtil.SetAttributeText(att, ref sText, just));
				Assert.Equal(new Point3d(x, y, 0), att.Position, new PointComparer());
				Assert.Equal(new Point3d(ax, ay, 0), att.AlignmentPoint, new PointComparer());
			}
		}

		class PointComparer : IEqualityComparer<Point3d>
		{
			/// <summary>
			/// Points within 1e-6 count as equal. The constant hash forces every comparison through
			/// Equals.
			/// </summary>
			public bool Equals(Point3d a, Point3d b) { return a.DistanceTo(b) < 1e-6; }
			public int GetHashCode(Point3d p) { return 0; }
		}

		[Fact]
		public void Layout2BtrFindsModelLayoutsAndFallsBackToPaperSpace()
		{
			Database db = Cad.Read(Cad.CopyExample());
			using (Transaction tr = db.TransactionManager.StartTransaction())
			{
				BlockTable bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
				// An empty name and "model" in any case both give model space.
				Assert.Equal(bt[BlockTableRecord.ModelSpace], acadUtil.Layout2BTR(bt, "", db, tr));
				Assert.Equal(bt[BlockTableRecord.ModelSpace], acadUtil.Layout2BTR(bt, "model", db, tr));
				Assert.Equal(bt[BlockTableRecord.PaperSpace], acadUtil.Layout2BTR(bt, "Layout1", db, tr));
				// An unknown layout name falls back to paper space instead of failing.
				Assert.Equal(bt[BlockTableRecord.PaperSpace], acadUtil.Layout2BTR(bt, "Nowhere", db, tr));
			}
		}

		[Fact]
		public void SetPropertyWritesLayoutLayerNameScaleAndDynamicValues()
		{
			Ui.Run(() =>
			{
				Database db = Cad.OpenExample().Database;
				using (Transaction tr = db.TransactionManager.StartTransaction())
				{
					Entity model = acad.Handle2Entity(tr, db, 0x61, OpenMode.ForRead);
					Entity paper = acad.Handle2Entity(tr, db, 0x70, OpenMode.ForRead);
					string s = "Sheet A";
					// Layout is refused for a model-space entity and accepted for a paper-space
					// one.
					Assert.False(acadUtil.SetProperty(tr, model, acad.FormulaLayout, ref s));
					Assert.True(acadUtil.SetProperty(tr, paper, acad.FormulaLayout, ref s));
					Assert.Equal("Sheet A", acadUtil.GetLayoutName(tr, paper));
					s = "NEWLAYER";
					Assert.True(acadUtil.SetProperty(tr, model, acad.FormulaLayer, ref s));
					Assert.Equal("NEWLAYER", model.Layer);
					// A missing layer is created on the way.
					Assert.Contains("NEWLAYER", acadUtil.GetLayers(db));
					s = "PORTAL";
					Assert.True(acadUtil.SetProperty(tr, model, acad.FormulaBlockName, ref s));
					// The name is read back through the paper-space reference, so the rename
					// reaches other references of the block too.
					Assert.Equal("PORTAL", acadUtil.GetBlockName(tr, (BlockReference)paper));
					s = "2";
					Assert.True(acadUtil.SetProperty(tr, model, acad.FormulaScale, ref s));
					Assert.Equal(new Scale3d(2), ((BlockReference)model).ScaleFactors);
					s = "0";
					// A zero scale is refused and leaves the earlier scale.
					Assert.False(acadUtil.SetProperty(tr, model, acad.FormulaScale, ref s));

					BlockReference valve = (BlockReference)acad.Handle2Entity(tr, db, 0x6A, OpenMode.ForRead);
					s = "100";
					// The dynamic property name is matched without regard to case.
					Assert.True(acadUtil.SetProperty(tr, valve, "size", ref s));
					s = "33";
					string sMessage = null;
					Ui.AnswerMessage("OK", m => sMessage = m);
					// A value outside the allowed list is refused with a message naming it, and
					// the old value stays.
					Assert.False(acadUtil.SetProperty(tr, valve, "Size", ref s));
					Assert.Contains("33", sMessage);
					Assert.Equal("100", valve.DynamicBlockReferencePropertyCollection.Cast<DynamicBlockReferenceProperty>().First(p => p.PropertyName == "Size").Value.ToString());
					// Committing is needed before the change log below can be read back.
					tr.Commit();
				}
				// Layout, block name and scale changes are recorded, layer changes are not.
				DataTable changes = Changes();
				Assert.Contains(changes.Rows.Cast<DataRow>(), r => (string)r["Tag"] == acad.FormulaLayout && (string)r["OldValue"] == "Layout1" && (string)r["NewValue"] == "Sheet A");
				Assert.Contains(changes.Rows.Cast<DataRow>(), r => (string)r["Tag"] == acad.FormulaBlockName && (string)r["NewValue"] == "PORTAL");
				Assert.DoesNotContain(changes.Rows.Cast<DataRow>(), r => (string)r["NewValue"] == "NEWLAYER");
			});
		}

		internal static DataTable Changes()
		{
			DataSet ds = new DataSet();
			// The change log is read from the data file that the "Database" option points to.
			ds.ReadXml(Option.GetLast("Database"), XmlReadMode.ReadSchema);
			return ds.Tables["Changes"];
		}

		[Fact]
		public void ScanFiltersByLayerEmptinessAnonymityAndXrefMask()
		{
			Ui.Run(() =>
			{
				Database db = Cad.OpenExample().Database;
				CScanDbInfo info = new CScanDbInfo("*");
				info.LayerMask = "DOORS";
				// The layer mask keeps only the two doors, in handle order.
				Assert.Equal(new long[] { 0x61, 0x64 }, acadUtil.GetBlocks(db, info).Select(b => b.handle));

				info = new CScanDbInfo("*");
				Assert.DoesNotContain(0x6CL, acadUtil.GetBlocks(db, info).Select(b => b.handle));
				info.ReadEmptyBlocks = true;
				// The block 0x6C is left out unless empty blocks are asked for.
				Assert.Contains(0x6CL, acadUtil.GetBlocks(db, info).Select(b => b.handle));

				using (Transaction tr = db.TransactionManager.StartTransaction())
				{
					// A "*U" name makes the reference anonymous. Anonymous references are skipped
					// until all objects are read.
					acadUtil.SetBlockName(tr, acad.Handle2BlockReference(tr, db, 0x67), "*U5");
					tr.Commit();
				}
				info = new CScanDbInfo("*");
				Assert.DoesNotContain(0x67L, acadUtil.GetBlocks(db, info).Select(b => b.handle));
				info.ReadAllObjects = true;
				Assert.Equal(EntType.AnonymousBlock, acadUtil.GetBlocks(db, info).Single(b => b.handle == 0x67).entType);

				// Inside an xref a plain block name is matched as "XREF|NAME".
				info = new CScanDbInfo("PLAN|DOOR");
				info.pXrefDWG = new CExtDWG(null) { XrefName = "PLAN" };
				Assert.True(acadUtil.TrebaCitat("DOOR", info));
				Assert.False(acadUtil.TrebaCitat("ROOM", info));
				// A name already qualified by another xref does not match.
				Assert.False(acadUtil.TrebaCitat("OTHER|DOOR", info));
				info.strBlockMask = "*";
				Assert.True(acadUtil.TrebaCitat("ROOM", info));
			});
		}

		[Fact]
		public void RenameLayerAndLayoutRegAppsAndVersion()
		{
			Database db = Cad.Read(Cad.CopyExample());
			using (Transaction tr = db.TransactionManager.StartTransaction())
			{
				Assert.True(acadUtil.RenameLayer(tr, db, "DOORS", "PORTALS"));
				Assert.False(acadUtil.RenameLayer(tr, db, "NOLAYER", "X"));
				Assert.Equal("PORTALS", acad.Handle2Entity(tr, db, 0x61, OpenMode.ForRead).Layer);
				Assert.True(acadUtil.RenameLayout(tr, db, "Layout1", "Sheet"));
				Assert.False(acadUtil.RenameLayout(tr, db, "Nolayout", "X"));
				Assert.Equal("Sheet", acadUtil.GetLayoutName(tr, acad.Handle2Entity(tr, db, 0x70, OpenMode.ForRead)));
				tr.Commit();
			}
			Assert.Equal(new[] { "ACAD", "EAKL_DATA" }, acadUtil.GetRegApps(db));
			// Tells which values to compare; 212 is the expected result.
			Assert.Equal(212, acadUtil.GetAcadVersion());
		}

		[Fact]
		public void GetAttributesScansTheDrawingItIsGiven()
		{
			Ui.Run(() =>
			{
				string sMain = Cad.OpenExample().Name;
				Database plan = Cad.Read(Path.Combine(Path.GetDirectoryName(sMain), "plan.dwg"));
				// The given drawing is scanned, not the open one, so the values come from
				// plan.dwg.
				List<CAttrib> list = acadUtil.GetAttributes(plan, "*");
				Assert.Equal(new[] { "NAME", "WIDTH" }, list.Select(a => a.tag).OrderBy(s => s));
				Assert.Equal("P1", list.First(a => a.tag == "NAME").textString);
			});
		}

		[Fact]
		public void ChangedDefinitionTextReportsTheOldValue()
		{
			Ui.Run(() =>
			{
				Database db = Cad.OpenExample().Database;
				// Logging in as the editor makes the change row record "admin".
				Cad.LogIn(true);
				using (Transaction tr = db.TransactionManager.StartTransaction())
				{
					AttributeDefinition def = (AttributeDefinition)tr.GetObject(db.GetObjectId(false, new Handle(0x33), 0), OpenMode.ForRead);
					string sText = "1000";
					Assert.True(acadUtil.SetAttributeText(def, ref sText));
					Assert.Equal("1000", def.TextString);
				}
				DataRow dr = Changes().Rows.Cast<DataRow>().Last();
				Assert.Equal("WIDTH", dr["Tag"]);
				Assert.Equal("900", dr["OldValue"]);
				Assert.Equal("1000", dr["NewValue"]);
				Assert.Equal("admin", dr["User"]);
				// The row carries handle 0x30, not the definition's own handle 0x33.
				Assert.Equal(0x30L, Convert.ToInt64(dr["Handle"]));
			});
		}
	}
}
