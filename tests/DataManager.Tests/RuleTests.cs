/*
 * Checks the plug-in's value rules mostly without the UI. These cover how CAttrib builds its
 * formula string and reads it back, compares, types and describes itself. They also cover how
 * CField reads a field code's format and linked object, and how the scan and block flags behave.
 * PropEnt's conversions and its merging of several blocks' values are checked as well. Only the
 * CField test opens the example drawing inside Ui.Run, because it needs real object ids and an
 * attribute to build the field on. The other tests build objects directly and compare them with
 * literal expected values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using lantara.datamngr.Autocad;
using Teigha.Colors;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Xunit;

namespace lantara.datamngr.Tests
{
	/// <summary>
	/// The plug-in's own rules, each with the example its comment gives.
	/// </summary>
	public class RuleTests
	{
		[Fact]
		public void CAttribFormulaCarriesEveryPartAndParsesBack()
		{
			// The formula joins its parts with the ¸ separator. Here they are the DynamicAttribute
			// number followed by 3, WIDTH, property type 2, allowed-value count 2 and F, and each
			// Formula2 method reads one part back.
			CAttrib att = new CAttrib("WIDTH", "900", CAttrib.StorageType.String, EntType.DynamicAttribute);
			att.allowedValues = new object[] { "800", "900" };
			att.propertyType = 2;
			// GetUninitializedObject makes a CField without running a constructor. The formula
			// only has to see a non-null field to write F, and setting it back to null drops the
			// F.
			att.field = (CField)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(CField));
			string s = att.Formula;
			Assert.Equal(((int)EntType.DynamicAttribute) + "¸3¸WIDTH¸2¸2¸F", s);
			Assert.Equal("WIDTH", CAttrib.Formula2TagName(s));
			Assert.Equal(CAttrib.StorageType.String, CAttrib.Formula2Type(s));
			Assert.Equal(EntType.DynamicAttribute, CAttrib.Formula2EntType(s));
			Assert.Equal(2, CAttrib.Formula2PropertyType(s));
			Assert.Equal(2, CAttrib.Formula2AllowedValuesCount(s));
			Assert.True(CAttrib.Formula2HasField(s));
			att.field = null;
			Assert.False(CAttrib.Formula2HasField(att.Formula));
			// A plain name is its own tag and has no code.
			Assert.Equal("NAME", CAttrib.Formula2TagName("NAME"));
			Assert.Equal("", CAttrib.Formula2AttCode("NAME"));
		}

		[Fact]
		public void CAttribComparesPlainTagsWithFormulasOnly()
		{
			// A formula compares equal to the plain tag in any case, and two plain tags compare
			// case-insensitively. Two formulas of the same tag with different storage types do not
			// compare equal.
			string f = new CAttrib("Name", "x", CAttrib.StorageType.String).Formula;
			Assert.True(CAttrib.IsEqualFormula(f, "NAME"));
			Assert.True(CAttrib.IsEqualFormula("name", f));
			Assert.True(CAttrib.IsEqualFormula("NAME", "name"));
			Assert.False(CAttrib.IsEqualFormula(f, new CAttrib("Name", 1, CAttrib.StorageType.Integer).Formula));
			Assert.False(CAttrib.IsEqualFormula("NAME", "WIDTH"));
		}

		[Fact]
		public void CAttribXDataRegapComesFromTheFormulaTag()
		{
			Func<string, string> formula = sTag => new CAttrib(sTag, "", CAttrib.StorageType.String).Formula;
			// The raw tag string gives null because only a formula is searched. The text after |
			// in an XData tag is the regap, an XData tag without | gives an empty string, and any
			// other tag gives null.
			Assert.Null(CAttrib.Formula2XDataRegap("Block.XData|APP"));
			Assert.Equal("", CAttrib.Formula2XDataRegap(formula("Block.XData")));
			Assert.Equal("APP", CAttrib.Formula2XDataRegap(formula("Block.XData|APP")));
			Assert.Null(CAttrib.Formula2XDataRegap(formula("Block.Layer")));
			Assert.True(CAttrib.IsXDataFormula(formula("Block.XData|APP")));
			Assert.False(CAttrib.IsXDataFormula(formula("NAME")));
		}

		[Fact]
		public void CAttribTypesAndEmptiness()
		{
			// Short and long integers map to Integer, and float maps to Double. A bool and null
			// have no storage type.
			Assert.Equal(CAttrib.StorageType.Integer, CAttrib.GetType((short)1));
			Assert.Equal(CAttrib.StorageType.Integer, CAttrib.GetType(1L));
			Assert.Equal(CAttrib.StorageType.Double, CAttrib.GetType(1.5f));
			Assert.Equal(CAttrib.StorageType.String, CAttrib.GetType("a"));
			Assert.Equal(CAttrib.StorageType.ObjectId, CAttrib.GetType(ObjectId.Null));
			Assert.Equal(CAttrib.StorageType.None, CAttrib.GetType(true));
			Assert.Equal(CAttrib.StorageType.None, CAttrib.GetType(null));

			// A zero number or a whitespace-only string counts as empty. Non-zero numbers of other
			// widths are checked by value too.
			Assert.True(new CAttrib("A", 0, EntType.Entity).isEmpty);
			Assert.False(new CAttrib("A", 5, EntType.Entity).isEmpty);
			Assert.True(new CAttrib("A", 0.0, EntType.Entity).isEmpty);
			Assert.True(new CAttrib("A", "  ", EntType.Entity).isEmpty);
			Assert.False(new CAttrib("A", "x", EntType.Entity).isEmpty);
			// Int16, Int64 and Single values are compared by value.
			Assert.False(new CAttrib("A", 1.5f, EntType.Entity).isEmpty);
			Assert.False(new CAttrib("A", 7L, EntType.Entity).isEmpty);
			// The insertion X coordinate is read-only, while the layer is not.
			Assert.True(new CAttrib("Block.InsertX", "1", EntType.Entity).isReadOnly);
			Assert.False(new CAttrib("Block.Layer", "0", EntType.Entity).isReadOnly);
		}

		[Fact]
		public void CAttribDescriptionAndSqlTypes()
		{
			// With a prompt, the description starts with the prompt and names the dynamic property
			// type, where type 2 reads as Distance. Without a prompt the tag is used, and a block
			// attribute shows no property type.
			CAttrib att = new CAttrib("Size", 50.0, EntType.DynamicAttribute);
			att.propertyType = 2;
			att.prompt = "Nominal size";
			Assert.Equal("Nominal size (DynamicAttribute - Distance->Double)", att.Description);
			att.prompt = null;
			att.entType = EntType.BlockAttribute;
			Assert.Equal("Size (BlockAttribute->Double)", att.Description);

			// ObjectIds map to the Integer SQL type. TypeSql2Storage accepts real, Long and Memo
			// as they are written here.
			Assert.Equal("Double", att.SqlType);
			att.type = CAttrib.StorageType.ObjectId;
			Assert.Equal("Integer", att.SqlType);
			att.type = CAttrib.StorageType.String;
			Assert.Equal("Varchar", att.SqlType);
			Assert.Equal(CAttrib.StorageType.Double, att.TypeSql2Storage("real"));
			Assert.Equal(CAttrib.StorageType.Integer, att.TypeSql2Storage("Long"));
			Assert.Equal(CAttrib.StorageType.String, att.TypeSql2Storage("Memo"));
		}

		[Fact]
		public void CFieldReadsPrefixSuffixPrecisionAndLinkedObject()
		{
			Ui.Run(() =>
			{
				Database db = Cad.OpenExample().Database;
				ObjectId idPoly = db.GetObjectId(false, new Handle(0x60), 0);
				// The code links to the polyline through its old id pointer. The test expects the
				// bracketed %ps text to give the prefix "Area, m2: " (the escaped comma stays in
				// it) and the suffix " m2", and pr3 to give precision 3.
				string sCode = "%<\\AcObjProp Object(%<\\_ObjId " + idPoly.OldIdPtr + ">%).Area \\f \"%lu2%pr3%ps[Area\\, m2: , m2]\">%";
				using (Transaction tr = db.TransactionManager.StartTransaction())
				{
					AttributeReference att = (AttributeReference)tr.GetObject(db.GetObjectId(false, new Handle(0x68), 0), OpenMode.ForRead);
					CField f = new CField(att, new Field(sCode));
					Assert.Equal("Area, m2: ", f.GetPrefix());
					Assert.Equal(" m2", f.GetSuffix());
					Assert.Equal(3, f.GetPrecision());
					// The mask is the prefix, a printf-style number with the precision, and then
					// the suffix.
					Assert.Equal("Area, m2: %.3f m2", f.GetMask());
					Assert.True(f.IsArea);
					Assert.False(f.IsLength);
				}
				ObjectId id;
				// FindObjectId returns the text after the id reference together with that id. With
				// no id it returns an empty string and ObjectId.Null. GetLinkedObjectId also
				// accepts the plain Object(pointer) form.
				Assert.Equal(").Area", CField.FindObjectId("Object(%<\\_ObjId " + idPoly.OldIdPtr + ">%).Area", out id));
				Assert.Equal(idPoly, id);
				Assert.Equal("", CField.FindObjectId("no id here", out id));
				Assert.Equal(ObjectId.Null, id);
				Assert.Equal(idPoly, CField.GetLinkedObjectId("Object(" + idPoly.OldIdPtr + ").Area"));
				Assert.Equal(ObjectId.Null, CField.GetLinkedObjectId("no object"));
			});
		}

		[Fact]
		public void CScanDbInfoFlagsAndCBlockFlags()
		{
			// Setting a flag twice and then clearing it once must leave it clear.
			CScanDbInfo info = new CScanDbInfo("*");
			info.ReadAtrib = true;
			info.ReadAtrib = true;
			info.ReadAtrib = false;
			Assert.False(info.ReadAtrib);
			Assert.False(info.ReadEmptyBlocks);
			// ReadAllObjects turns on the empty, constant-attribute, dynamic and anonymous block
			// flags, but not ReadAttDefinition.
			info.ReadAllObjects = true;
			Assert.True(info.ReadEmptyBlocks && info.ReadConstAttrib && info.ReadDynamicBlocks && info.ReadAnonymousBlocks);
			Assert.False(info.ReadAttDefinition);
			// ReadAecObjects stays false even after it is set.
			info.ReadAecObjects = true;
			Assert.False(info.ReadAecObjects);
			Assert.False(info.IsLayerFilter);
			// A mask of * is not a filter; only a real pattern such as DOOR* makes IsLayerFilter
			// true.
			info.LayerMask = "*";
			Assert.False(info.IsLayerFilter);
			info.LayerMask = "DOOR*";
			Assert.True(info.IsLayerFilter);

			// A block's flag string maps back to its entity type, and an unknown string maps to
			// UnknownObject.
			Assert.Equal(EntType.DynamicBlock, CBlock.BlockFlag2EntType(new CBlock(EntType.DynamicBlock).GetBlockFlag()));
			Assert.Equal(EntType.UnknownObject, CBlock.BlockFlag2EntType("junk"));
		}

		[Fact]
		public void PropEntValueRules()
		{
			// AsPoint fills the missing trailing coordinate with 0. IsEmptyList counts two values
			// as empty when three are required, but not three.
			Assert.Equal(new Point3d(1, 2, 0), PropEnt.AsPoint("1,2,"));
			Assert.True(PropEnt.IsEmptyList("1,1", 3));
			Assert.False(PropEnt.IsEmptyList("1,1,1", 3));
			// The various marker and a single space both count as empty.
			Assert.True(PropEnt.IsEmpty(dm.VAL_VARIOUS));
			Assert.True(PropEnt.IsEmpty(" "));

			// Index 0 is ByBlock and 256 is ByLayer. With an RGB triple as the second argument the
			// colour comes from the triple, and ColorToString gives that triple back.
			Assert.True(PropEnt.StringToColor("0", "").IsByBlock);
			Assert.True(PropEnt.StringToColor("256", "").IsByLayer);
			Assert.Equal(5, PropEnt.StringToColor("5", "").ColorIndex);
			Color c = PropEnt.StringToColor("1", "10,20,30");
			Assert.Equal("10,20,30", PropEnt.ColorToString(c));
			Assert.Equal("0", PropEnt.ColorToString(Color.FromColorIndex(ColorMethod.ByBlock, 0)));
			Assert.Equal("256", PropEnt.ColorToString(Color.FromColorIndex(ColorMethod.ByLayer, 256)));
			Assert.Equal("7", PropEnt.ColorToString(Color.FromColorIndex(ColorMethod.ByAci, 7)));
		}

		[Fact]
		public void PropEntMergesTagsCaseInsensitivelyAndMarksDifferences()
		{
			// The tags NAME and name merge into one entry that can be found under either case.
			// Differing text values become VAL_VARIOUS, while the equal layer values stay.
			CBlock b1 = new CBlock(EntType.BlockRef) { blockName = "DOOR", layer = "A" };
			CBlock b2 = new CBlock(EntType.BlockRef) { blockName = "DOOR", layer = "B" };
			b1.pAtribList.Add(new CAttrib("NAME", "D1", CAttrib.StorageType.String) { layer = "0" });
			b2.pAtribList.Add(new CAttrib("name", "D2", CAttrib.StorageType.String) { layer = "0" });
			var att = PropEnt.GetAttribValues(new List<CBlock> { b1, b2 });
			Assert.Single(att);
			Assert.Equal(dm.VAL_VARIOUS, att["Name"]["TextString"]);
			Assert.Equal("0", att["NAME"]["layer"]);
			// The blocks' own properties merge the same way, looked up here as layer and
			// blockname.
			var blk = PropEnt.GetBlockValues(new List<CBlock> { b1, b2 });
			Assert.Equal(dm.VAL_VARIOUS, blk["layer"]);
			Assert.Equal("DOOR", blk["blockname"]);
		}
	}
}
