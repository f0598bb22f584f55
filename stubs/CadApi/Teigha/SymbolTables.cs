// Stands in for the CAD system's API (Teigha.DatabaseServices symbol tables): an in-memory stand-in, not the real thing.
// Tables hold their records' ids in order; names compare case-insensitively; erased records are skipped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Teigha.Colors;
using Teigha.Geometry;
using Teigha.Runtime;
using Exception = Teigha.Runtime.Exception;

namespace Teigha.DatabaseServices
{
	public enum XrefStatus { NotAnXref = 0, Resolved = 1, Unloaded = 2, Unreferenced = 3, FileNotFound = 4, Unresolved = 5 }

	public abstract class SymbolTable : DBObject, IEnumerable
	{
		internal List<ObjectId> m_ids = new List<ObjectId>();

		internal IEnumerable<SymbolTableRecord> Records =>
			m_ids.Select(id => id.Target as SymbolTableRecord).Where(r => r != null && r.Database == m_db && !r.IsErased);

		internal SymbolTableRecord Find(string name) =>
			Records.FirstOrDefault(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase));

		public bool Has(string key) => Find(key) != null;

		public ObjectId this[string key]
		{
			get
			{
				SymbolTableRecord r = Find(key);
				if (r == null)
					throw new Exception(ErrorStatus.KeyNotFound, key);
				return r.ObjectId;
			}
		}

		public ObjectId Add(SymbolTableRecord value) => Add(value, 0);

		internal ObjectId Add(SymbolTableRecord rec, long lHandle)
		{
			if (Has(rec.Name))
				throw new Exception(ErrorStatus.DuplicateRecordName, rec.Name);
			m_db.Register(rec, ObjectId, lHandle);
			m_ids.Add(rec.ObjectId);
			return rec.ObjectId;
		}

		public IEnumerator GetEnumerator() => Records.Select(r => r.ObjectId).ToList().GetEnumerator();
	}

	public class BlockTable : SymbolTable { }
	public class LayerTable : SymbolTable { }
	public class TextStyleTable : SymbolTable { }
	public class RegAppTable : SymbolTable { }
	public class ViewTable : SymbolTable { }

	public abstract class SymbolTableRecord : DBObject
	{
		internal string m_sName = "";
		public string Name { get => m_sName; set => m_sName = value; }
	}

	public class LayerTableRecord : SymbolTableRecord
	{
		internal Color m_color = Color.FromColorIndex(ColorMethod.ByAci, 7);
		internal bool m_bFrozen;
		public Color Color { get => m_color; set => m_color = value; }
		public bool IsFrozen { get => m_bFrozen; set => m_bFrozen = value; }
	}

	public class TextStyleTableRecord : SymbolTableRecord
	{
		internal string m_sFile = "", m_sBigFont = "";
		public string FileName { get => m_sFile; set => m_sFile = value; }
		public string BigFontFileName { get => m_sBigFont; set => m_sBigFont = value; }
	}

	public class RegAppTableRecord : SymbolTableRecord { }

	public class ViewTableRecord : SymbolTableRecord
	{
		internal Point2d m_center;
		internal double m_dHeight, m_dWidth;
		public Point2d CenterPoint { get => m_center; set => m_center = value; }
		public double Height { get => m_dHeight; set => m_dHeight = value; }
		public double Width { get => m_dWidth; set => m_dWidth = value; }
		// The stand-in keeps no preview images.
		public System.Drawing.Bitmap Thumbnail => null;
	}

	// One property of a dynamic block definition; Value is the default, AllowedValues null when any value goes.
	internal class DynPropDef
	{
		internal string Name = "", Description = "";
		internal short TypeCode;
		internal object Value;
		internal object[] AllowedValues;
		internal bool ReadOnly, Show = true;
	}

	public class BlockTableRecord : SymbolTableRecord, IEnumerable
	{
		public const string ModelSpace = "*Model_Space";
		public const string PaperSpace = "*Paper_Space";

		internal List<ObjectId> m_ents = new List<ObjectId>();
		internal ObjectId m_layoutId;
		internal Point3d m_origin;
		internal string m_sPath = "";
		internal bool m_bOverlay, m_bUnloaded;
		internal List<DynPropDef> m_dynProps = new List<DynPropDef>();
		[NonSerialized] internal Database m_xrefDb;

		internal IEnumerable<Entity> Entities =>
			m_ents.Select(id => id.Target as Entity).Where(e => e != null && e.Database == m_db && !e.IsErased);

		/// <summary>
		/// Appends without checking whether the entity already belongs to a drawing, whereas the
		/// real API refuses such an entity with the error eAlreadyInDb.
		/// </summary>
		public ObjectId AppendEntity(Entity entity)
		{
			m_ents.Add(entity.Ptr);
			m_db.Register(entity, ObjectId);
			return entity.ObjectId;
		}

		public BlockTableRecordEnumerator GetEnumerator() => new BlockTableRecordEnumerator(Entities.Select(e => e.ObjectId).ToList());
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		public bool IsLayout => !m_layoutId.IsNull;
		public ObjectId LayoutId => m_layoutId;
		public bool IsAnonymous => Name.StartsWith("*") && !IsLayout;
		public bool IsDynamicBlock => m_dynProps.Count > 0;
		public bool IsFromExternalReference => m_sPath.Length > 0 && !m_bOverlay;
		public bool IsFromOverlayReference => m_sPath.Length > 0 && m_bOverlay;
		public string PathName { get => m_sPath; set => m_sPath = value; }
		public bool IsUnloaded => m_bUnloaded;

		public XrefStatus XrefStatus =>
			m_sPath.Length == 0 ? XrefStatus.NotAnXref : m_bUnloaded ? XrefStatus.Unloaded : m_xrefDb != null ? XrefStatus.Resolved : XrefStatus.FileNotFound;

		// The xref drawing that ReadDwgFile loaded for this record (null when its file was not found).
		public Database GetXrefDatabase(bool incUnres)
		{
			if (m_sPath.Length == 0)
				throw new Exception(ErrorStatus.NotAnXref, Name);
			return m_xrefDb;
		}
	}

	public class BlockTableRecordEnumerator : IEnumerator
	{
		private readonly List<ObjectId> m_ids;
		private int m_i = -1;
		internal BlockTableRecordEnumerator(List<ObjectId> ids) { m_ids = ids; }
		public ObjectId Current => m_ids[m_i];
		object IEnumerator.Current => Current;
		public bool MoveNext() => ++m_i < m_ids.Count;
		public void Reset() { m_i = -1; }
	}
}
