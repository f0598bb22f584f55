// Stands in for the CAD system's API (reading and writing drawings): an in-memory stand-in, not the real thing.
// The drawing file is plain XML of the stand-in's own (described in the README): tables, layouts, block definitions
// with their entities, references with attributes, fields, dynamic values and xdata. Handles are hexadecimal and kept
// as written; inside field codes "\_ObjId" is followed by the handle of the object (in memory: the id's pointer).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using Teigha.Colors;
using Teigha.Geometry;
using Teigha.Runtime;
using Exception = Teigha.Runtime.Exception;

namespace Teigha.DatabaseServices
{
	internal static class DrawingFile
	{
		private static readonly CultureInfo s_inv = CultureInfo.InvariantCulture;
		private static readonly HashSet<string> s_loading = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		// ================= reading =================

		internal static void Read(Database db, string sFile)
		{
			if (!File.Exists(sFile))
				throw new Exception(ErrorStatus.FileNotFound, sFile);
			string sFull = Path.GetFullPath(sFile);
			XElement root;
			try
			{
				root = XDocument.Load(sFull).Root;
			}
			catch (XmlException ex)
			{
				throw new Exception(ErrorStatus.BadDwgHeader, ex.Message);
			}
			if (root == null || root.Name.LocalName != "drawing")
				throw new Exception(ErrorStatus.BadDwgHeader, sFile);
			lock (s_loading)
				s_loading.Add(sFull);
			try
			{
				foreach (Database x in db.m_xrefDbs)
					x.Dispose();
				db.m_xrefDbs.Clear();
				db.Clear();
				db.NextHandle = root.Descendants().Select(e => Hex(e)).DefaultIfEmpty(0).Max() + 1;
				ReadObjects(db, root);
				db.CloseAll();
				db.Filename = sFile;
				LoadXrefs(db, Path.GetDirectoryName(sFull));
			}
			finally
			{
				lock (s_loading)
					s_loading.Remove(sFull);
			}
		}

		private static void ReadObjects(Database db, XElement root)
		{
			db.CreateTables();
			DwgVersion ver = (DwgVersion)Enum.Parse(typeof(DwgVersion), A(root, "version", "AC1032"));
			db.OriginalFileVersion = ver;
			db.LastSavedAsVersion = ver;
			db.OriginalFileSavedByVersion = (DwgVersion)Enum.Parse(typeof(DwgVersion), A(root, "savedby", ver.ToString()));
			db.Insbase = P3(A(root, "insbase", "0,0,0"));
			BlockTable bt = db.Table<BlockTable>(db.BlockTableId);
			foreach (XElement e in root.Elements())
			{
				string sName = A(e, "name", "");
				switch (e.Name.LocalName)
				{
					case "layer":
						db.Table<LayerTable>(db.LayerTableId).Add(new LayerTableRecord { Name = sName, Color = ColorOf(A(e, "color", "7")), IsFrozen = B(e, "frozen") }, Hex(e));
						break;
					case "textstyle":
						db.Table<TextStyleTable>(db.TextStyleTableId).Add(new TextStyleTableRecord { Name = sName, FileName = A(e, "font", ""), BigFontFileName = A(e, "bigfont", "") }, Hex(e));
						break;
					case "regapp":
						db.Table<RegAppTable>(db.RegAppTableId).Add(new RegAppTableRecord { Name = sName }, Hex(e));
						break;
					case "view":
						Point3d c = P3(A(e, "center", "0,0"));
						db.Table<ViewTable>(db.ViewTableId).Add(new ViewTableRecord { Name = sName, CenterPoint = new Point2d(c.X, c.Y), Width = D(e, "width", 0), Height = D(e, "height", 0) }, Hex(e));
						break;
					case "block":
						BlockTableRecord btr;
						if (e.Attribute("layout") != null)
							btr = db.AddLayout(A(e, "layout", ""), sName, Hex(e), Hex(e, "layouthandle"));
						else
							bt.Add(btr = new BlockTableRecord { Name = sName }, Hex(e));
						btr.m_origin = P3(A(e, "origin", "0,0,0"));
						btr.m_sPath = A(e, "xref", "");
						btr.m_bOverlay = B(e, "overlay");
						btr.m_bUnloaded = B(e, "unloaded");
						foreach (XElement p in e.Elements("dynprop"))
						{
							DynPropDef def = new DynPropDef { Name = A(p, "name", ""), Description = A(p, "desc", ""), TypeCode = (short)D(p, "type", 0), ReadOnly = B(p, "readonly"), Show = B(p, "show", true) };
							string sKind = A(p, "kind", def.TypeCode > 0 ? "double" : "string");
							def.Value = Value(sKind, A(p, "value", ""));
							if (p.Attribute("allowed") != null)
								def.AllowedValues = A(p, "allowed", "").Split(';').Select(s => Value(sKind, s)).ToArray();
							btr.m_dynProps.Add(def);
						}
						break;
				}
			}
			TextStyleTable tst = db.Table<TextStyleTable>(db.TextStyleTableId);
			db.Textstyle = (tst.Find(A(root, "textstyle", "Standard")) ?? tst.Records.FirstOrDefault())?.Ptr ?? ObjectId.Null;
			// Entities come second, so that references may name blocks defined further down.
			foreach (XElement e in root.Elements("block"))
			{
				BlockTableRecord btr = (BlockTableRecord)bt.Find(A(e, "name", ""));
				foreach (XElement x in e.Elements())
					ReadEntity(db, btr, x);
			}
			foreach (Field f in db.Objects.OfType<Field>().ToList())
				f.m_sCode = Regex.Replace(f.m_sCode, @"(\\_ObjId\s+)([0-9A-Fa-f]+)", m =>
				{
					DBObject o = db.Objects.FirstOrDefault(x => x.Handle.Value == Convert.ToInt64(m.Groups[2].Value, 16));
					return m.Groups[1].Value + (o == null ? "0" : o.UnmanagedObject.ToInt64().ToString());
				});
		}

		private static void ReadEntity(Database db, BlockTableRecord btr, XElement e)
		{
			Entity ent;
			switch (e.Name.LocalName)
			{
				case "polyline":
					Polyline pl = new Polyline { Closed = B(e, "closed"), Thickness = D(e, "thickness", 0), Elevation = D(e, "elevation", 0), Normal = V3(A(e, "normal", "0,0,1")) };
					foreach (XElement v in e.Elements("v"))
					{
						Point3d p = P3(A(v, "pt", "0,0"));
						pl.AddVertexAt(pl.NumberOfVertices, new Point2d(p.X, p.Y), D(v, "bulge", 0), D(v, "sw", 0), D(v, "ew", 0));
					}
					ent = pl;
					break;
				case "text":
					ent = ReadText(db, e, new DBText());
					break;
				case "attdef":
					AttributeDefinition ad = ReadText(db, e, new AttributeDefinition());
					ad.Tag = A(e, "tag", ""); ad.Prompt = A(e, "prompt", ""); ad.Constant = B(e, "constant"); ad.Invisible = B(e, "invisible"); ad.m_bMText = B(e, "mtext");
					ent = ad;
					break;
				case "insert":
					BlockTableRecord def = (BlockTableRecord)db.Table<BlockTable>(db.BlockTableId).Find(A(e, "block", ""));
					if (def == null)
						throw new Exception(ErrorStatus.BadDwgHeader, "no block " + A(e, "block", ""));
					Point3d sc = P3(A(e, "scale", "1,1,1"));
					ent = new BlockReference(P3(A(e, "pos", "0,0,0")), def.Ptr) { Rotation = D(e, "rotation", 0), ScaleFactors = new Scale3d(sc.X, sc.Y, sc.Z), Normal = V3(A(e, "normal", "0,0,1")) };
					break;
				default:
					// Elements of any other kind are skipped without an error, so only polylines,
					// texts, attribute definitions and block references come back from a file,
					// while a drawing read by the CAD API keeps every entity type.
					return;
			}
			btr.m_ents.Add(ent.Ptr);
			ReadEntityCommon(db, e, ent, btr.Ptr);
			if (!(ent is BlockReference br))
				return;
			foreach (XElement x in e.Elements("attrib"))
			{
				AttributeReference att = ReadText(db, x, new AttributeReference());
				att.m_sTag = A(x, "tag", ""); att.m_bConstant = B(x, "constant"); att.m_bInvisible = B(x, "invisible"); att.m_bMText = B(x, "mtext");
				br.m_atts.Add(att.Ptr);
				ReadEntityCommon(db, x, att, br.Ptr);
				XElement xf = x.Element("field");
				if (xf != null)
				{
					Field f = new Field(A(xf, "code", "")) { m_sValue = att.m_sText };
					att.m_fieldId = f.Ptr;
					db.Register(f, att.Ptr, Hex(xf));
				}
			}
			foreach (XElement x in e.Elements("dyn"))
			{
				DynPropDef d = br.Definition.m_dynProps.Find(p => string.Equals(p.Name, A(x, "name", ""), StringComparison.OrdinalIgnoreCase));
				if (d != null)
					br.m_dyn[d.Name] = Value(d.Value?.GetType().Name ?? "string", A(x, "value", ""));
			}
		}

		private static void ReadEntityCommon(Database db, XElement e, Entity ent, ObjectId owner)
		{
			ent.m_sLayer = A(e, "layer", "0");
			ent.m_color = ColorOf(A(e, "color", "256"));
			ent.m_bVisible = B(e, "visible", true);
			db.Register(ent, owner, Hex(e));
			foreach (XElement x in e.Elements("xdata").Elements("x"))
			{
				int iCode = (int)D(x, "code", 0);
				ent.m_xdata.Add(new TypedValue(iCode, Value(A(x, "type", DefaultType(iCode)), x.Value)));
			}
		}

		private static T ReadText<T>(Database db, XElement e, T t) where T : DBText
		{
			t.m_sText = A(e, "text", "");
			t.m_pos = P3(A(e, "pos", "0,0,0"));
			t.m_align = P3(A(e, "align", A(e, "pos", "0,0,0")));
			t.m_dHeight = D(e, "height", 2.5);
			t.m_dRotation = D(e, "rotation", 0);
			t.m_dWidthFactor = D(e, "widthfactor", 1);
			t.m_dOblique = D(e, "oblique", 0);
			t.m_dThickness = D(e, "thickness", 0);
			t.m_bMirrorX = B(e, "mirrorx");
			t.m_bMirrorY = B(e, "mirrory");
			t.m_normal = V3(A(e, "normal", "0,0,1"));
			t.Justify = (AttachmentPoint)Enum.Parse(typeof(AttachmentPoint), A(e, "justify", "BaseLeft"), true);
			if (e.Attribute("style") != null)
				t.m_styleId = db.Table<TextStyleTable>(db.TextStyleTableId).Find(A(e, "style", ""))?.Ptr ?? ObjectId.Null;
			return t;
		}

		// An xref is looked for at its path, relative to the host drawing's folder, then by its file name in that folder.
		private static void LoadXrefs(Database db, string sDir)
		{
			foreach (BlockTableRecord btr in db.Table<BlockTable>(db.BlockTableId).Records.OfType<BlockTableRecord>())
			{
				if (btr.m_sPath.Length == 0 || btr.m_bUnloaded)
					continue;
				string sPath = Path.DirectorySeparatorChar == '\\' ? btr.m_sPath : btr.m_sPath.Replace('\\', Path.DirectorySeparatorChar);
				string sFound = new[] { Path.IsPathRooted(sPath) ? sPath : Path.Combine(sDir, sPath), Path.Combine(sDir, Path.GetFileName(sPath)) }
					.FirstOrDefault(File.Exists);
				lock (s_loading)
					if (sFound == null || s_loading.Contains(Path.GetFullPath(sFound)))
						continue;
				Database x = new Database(false, true);
				try
				{
					x.ReadDwgFile(sFound, FileShare.ReadWrite, true, "");
					// The CAD names an xref that it found in the host drawing's folder by that folder, "\" and its file name.
					if (sFound != sPath && Path.GetDirectoryName(sFound) == sDir)
						x.Filename = sDir + "\\" + Path.GetFileName(sFound);
					btr.m_xrefDb = x;
					btr.m_origin = x.Insbase;
					db.m_xrefDbs.Add(x);
				}
				catch (Exception)
				{
					x.Dispose();
				}
			}
		}

		// ================= writing =================

		internal static void Write(Database db, string sFile, DwgVersion version)
		{
			// Every version gets the same XML here: only the version attribute records the chosen
			// version, and savedby is always AC1032, whereas the CAD API writes the file in the
			// chosen version's own format.
			XElement root = new XElement("drawing", new XAttribute("version", version), new XAttribute("savedby", DwgVersion.AC1032));
			Set(root, "insbase", db.Insbase, Point3d.Origin);
			Set(root, "textstyle", (db.Textstyle.Target as SymbolTableRecord)?.Name, null);
			foreach (LayerTableRecord r in db.Table<LayerTable>(db.LayerTableId).Records)
				root.Add(Rec("layer", r, "color", ColorStr(r.Color), "frozen", r.IsFrozen ? "1" : null));
			foreach (TextStyleTableRecord r in db.Table<TextStyleTable>(db.TextStyleTableId).Records)
				root.Add(Rec("textstyle", r, "font", r.FileName, "bigfont", r.BigFontFileName.Length > 0 ? r.BigFontFileName : null));
			foreach (RegAppTableRecord r in db.Table<RegAppTable>(db.RegAppTableId).Records)
				root.Add(Rec("regapp", r));
			foreach (ViewTableRecord r in db.Table<ViewTable>(db.ViewTableId).Records)
				root.Add(Rec("view", r, "center", Str(r.CenterPoint.X) + "," + Str(r.CenterPoint.Y), "width", Str(r.Width), "height", Str(r.Height)));
			foreach (BlockTableRecord btr in db.Table<BlockTable>(db.BlockTableId).Records)
			{
				XElement e = Rec("block", btr);
				if (btr.m_layoutId.Target is Layout lay && lay.Database == db)
				{
					Set(e, "layout", lay.LayoutName, null);
					Set(e, "layouthandle", lay.Handle.ToString(), null);
				}
				Set(e, "origin", btr.m_origin, Point3d.Origin);
				Set(e, "xref", btr.m_sPath, "");
				Set(e, "overlay", btr.m_bOverlay, false);
				Set(e, "unloaded", btr.m_bUnloaded, false);
				foreach (DynPropDef d in btr.m_dynProps)
				{
					XElement p = new XElement("dynprop", new XAttribute("name", d.Name));
					Set(p, "desc", d.Description, "");
					Set(p, "type", (int)d.TypeCode, 0);
					Set(p, "kind", TypeName(d.Value), d.TypeCode > 0 ? "double" : "string");
					Set(p, "value", Str(d.Value), "");
					Set(p, "allowed", d.AllowedValues == null ? null : string.Join(";", d.AllowedValues.Select(Str)), null);
					Set(p, "readonly", d.ReadOnly, false);
					Set(p, "show", d.Show, true);
					e.Add(p);
				}
				foreach (Entity ent in btr.Entities)
				{
					XElement x = WriteEntity(db, ent);
					if (x != null)
						e.Add(x);
				}
				root.Add(e);
			}
			new XDocument(root).Save(sFile);
		}

		private static XElement Rec(string sElement, SymbolTableRecord r, params string[] aAttrs)
		{
			XElement e = new XElement(sElement, new XAttribute("handle", r.Handle.ToString()), new XAttribute("name", r.Name));
			for (int i = 0; i + 1 < aAttrs.Length; i += 2)
				Set(e, aAttrs[i], aAttrs[i + 1], null);
			return e;
		}

		private static XElement WriteEntity(Database db, Entity ent)
		{
			XElement e;
			if (ent is Polyline pl)
			{
				e = new XElement("polyline");
				Set(e, "closed", pl.Closed, false);
				Set(e, "thickness", pl.Thickness, 0.0);
				Set(e, "elevation", pl.Elevation, 0.0);
				Set(e, "normal", pl.Normal, Vector3d.ZAxis);
				foreach (PolylineVertex v in pl.m_verts)
				{
					XElement xv = new XElement("v", new XAttribute("pt", Str(v.Point.X) + "," + Str(v.Point.Y)));
					Set(xv, "bulge", v.Bulge, 0.0);
					Set(xv, "sw", v.StartWidth, 0.0);
					Set(xv, "ew", v.EndWidth, 0.0);
					e.Add(xv);
				}
			}
			else if (ent is BlockReference br)
			{
				e = new XElement("insert", new XAttribute("block", br.Name));
				Set(e, "pos", br.Position, null);
				Set(e, "rotation", br.Rotation, 0.0);
				Set(e, "scale", Str(br.ScaleFactors.X) + "," + Str(br.ScaleFactors.Y) + "," + Str(br.ScaleFactors.Z), "1,1,1");
				Set(e, "normal", br.Normal, Vector3d.ZAxis);
			}
			else if (ent is AttributeDefinition ad)
			{
				e = WriteText(db, new XElement("attdef", new XAttribute("tag", ad.Tag)), ad);
				Set(e, "prompt", ad.Prompt, "");
				Set(e, "constant", ad.Constant, false);
				Set(e, "invisible", ad.Invisible, false);
				Set(e, "mtext", ad.m_bMText, false);
			}
			else if (ent is DBText t && !(ent is AttributeReference))
				e = WriteText(db, new XElement("text"), t);
			else
				return null;
			if (ent is BlockReference r)
			{
				foreach (AttributeReference att in r.m_atts.Select(id => id.Target).OfType<AttributeReference>().Where(a => a.Database == db && !a.IsErased))
				{
					XElement x = WriteText(db, new XElement("attrib", new XAttribute("tag", att.Tag)), att);
					Set(x, "constant", att.IsConstant, false);
					Set(x, "invisible", att.Invisible, false);
					Set(x, "mtext", att.IsMTextAttribute, false);
					WriteEntityCommon(x, att);
					if (att.HasFields && att.m_fieldId.Target is Field f)
						x.Add(new XElement("field", new XAttribute("handle", f.Handle.ToString()), new XAttribute("code", Regex.Replace(f.m_sCode, @"(\\_ObjId\s+)(-?\d+)", m =>
						{
							DBObject o = new ObjectId(new IntPtr(long.Parse(m.Groups[2].Value))).Target;
							return m.Groups[1].Value + (o != null && o.Database == db ? o.Handle.ToString() : "0");
						}))));
					e.Add(x);
				}
				foreach (KeyValuePair<string, object> kv in r.m_dyn)
					e.Add(new XElement("dyn", new XAttribute("name", kv.Key), new XAttribute("value", Str(kv.Value))));
			}
			WriteEntityCommon(e, ent);
			return e;
		}

		private static XElement WriteText(Database db, XElement e, DBText t)
		{
			Set(e, "text", t.TextString, "");
			Set(e, "pos", t.Position, null);
			if (t.Justify != AttachmentPoint.BaseLeft)
				Set(e, "align", t.AlignmentPoint, null);
			Set(e, "justify", t.Justify, AttachmentPoint.BaseLeft);
			Set(e, "height", t.Height, 2.5);
			Set(e, "rotation", t.Rotation, 0.0);
			Set(e, "widthfactor", t.WidthFactor, 1.0);
			Set(e, "oblique", t.Oblique, 0.0);
			Set(e, "thickness", t.Thickness, 0.0);
			Set(e, "mirrorx", t.IsMirroredInX, false);
			Set(e, "mirrory", t.IsMirroredInY, false);
			Set(e, "normal", t.Normal, Vector3d.ZAxis);
			Set(e, "style", t.TextStyleName, (db.Textstyle.Target as SymbolTableRecord)?.Name ?? "");
			return e;
		}

		private static void WriteEntityCommon(XElement e, Entity ent)
		{
			e.ReplaceAttributes(new object[] { new XAttribute("handle", ent.Handle.ToString()) }.Concat(e.Attributes().ToArray()));
			Set(e, "layer", ent.Layer, "0");
			Set(e, "color", ColorStr(ent.Color), "256");
			Set(e, "visible", ent.Visible, true);
			if (ent.m_xdata.Count == 0)
				return;
			XElement xd = new XElement("xdata");
			foreach (TypedValue tv in ent.m_xdata)
			{
				XElement x = new XElement("x", new XAttribute("code", tv.TypeCode), Str(tv.Value));
				Set(x, "type", TypeName(tv.Value), DefaultType(tv.TypeCode));
				xd.Add(x);
			}
			e.Add(xd);
		}

		// ================= values =================

		private static string DefaultType(int iCode) =>
			iCode == 1005 ? "handle" : iCode >= 1010 && iCode <= 1033 ? "point" : iCode >= 1040 && iCode <= 1042 ? "double"
			: iCode == 1070 ? "short" : iCode == 1071 ? "int" : "string";

		private static string TypeName(object v) =>
			v is Handle ? "handle" : v is Point3d ? "point" : v is double ? "double" : v is short ? "short" : v is int ? "int"
			: v is long ? "long" : v is bool ? "bool" : "string";

		private static object Value(string sType, string s)
		{
			switch (sType.ToLowerInvariant())
			{
				case "handle": return new Handle(Convert.ToInt64(s, 16));
				case "point": return P3(s);
				case "double": return double.Parse(s, s_inv);
				case "short": case "int16": return short.Parse(s, s_inv);
				case "int": case "int32": return int.Parse(s, s_inv);
				case "long": case "int64": return long.Parse(s, s_inv);
				case "bool": case "boolean": return s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase);
				default: return s;
			}
		}

		private static string Str(object v) =>
			v is double d ? d.ToString("R", s_inv) : v is Point3d p ? Str(p.X) + "," + Str(p.Y) + "," + Str(p.Z)
			: v is Vector3d w ? Str(w.X) + "," + Str(w.Y) + "," + Str(w.Z) : v is bool b ? (b ? "1" : "0")
			: v is IFormattable f ? f.ToString(null, s_inv) : v?.ToString() ?? "";

		// Writes the attribute unless the value equals the default.
		private static void Set(XElement e, string sName, object v, object def)
		{
			if (v == null || (def != null && Str(v) == Str(def)))
				return;
			e.SetAttributeValue(sName, Str(v));
		}

		// Colour: 256 ByLayer, 0 ByBlock, 1..255 an index, "r,g,b" a true colour.
		private static string ColorStr(Color c) => c.IsByColor ? c.Red + "," + c.Green + "," + c.Blue : c.ColorIndex.ToString();

		private static Color ColorOf(string s)
		{
			string[] a = s.Split(',');
			if (a.Length == 3)
				return Color.FromRgb(byte.Parse(a[0]), byte.Parse(a[1]), byte.Parse(a[2]));
			short i = short.Parse(s);
			return Color.FromColorIndex(i == 0 ? ColorMethod.ByBlock : i == 256 ? ColorMethod.ByLayer : ColorMethod.ByAci, i);
		}

		private static string A(XElement e, string sName, string sDefault) => (string)e.Attribute(sName) ?? sDefault;
		private static double D(XElement e, string sName, double dDefault) => e.Attribute(sName) == null ? dDefault : double.Parse((string)e.Attribute(sName), s_inv);
		private static bool B(XElement e, string sName, bool bDefault = false) => e.Attribute(sName) == null ? bDefault : (string)e.Attribute(sName) == "1";
		private static long Hex(XElement e, string sName = "handle") => e.Attribute(sName) == null ? 0 : Convert.ToInt64((string)e.Attribute(sName), 16);

		private static Point3d P3(string s)
		{
			double[] a = s.Split(',').Select(x => double.Parse(x, s_inv)).ToArray();
			return new Point3d(a[0], a[1], a.Length > 2 ? a[2] : 0);
		}

		private static Vector3d V3(string s) => P3(s).GetAsVector();
	}
}
