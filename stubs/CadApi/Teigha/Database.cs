// Stands in for the CAD system's API (Teigha.DatabaseServices): an in-memory stand-in, not the real thing.
// A Database holds its objects by handle; an ObjectId is the fake native pointer of its object, so ids and
// handles resolve both ways. The drawing file is a plain XML format of the stand-in's own (DrawingFile.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Teigha.Colors;
using Teigha.Geometry;
using Teigha.Runtime;
using Exception = Teigha.Runtime.Exception;

namespace Teigha.DatabaseServices
{
	public enum DwgVersion { Unknown = 0, AC1009 = 16, AC1012 = 18, AC1014 = 21, AC1015 = 23, AC1800 = 25, AC1021 = 27, AC1024 = 29, AC1027 = 31, AC1032 = 33 }

	public struct Handle
	{
		public Handle(long value) { Value = value; }
		public long Value { get; }
		public static bool operator ==(Handle a, Handle b) => a.Value == b.Value;
		public static bool operator !=(Handle a, Handle b) => a.Value != b.Value;
		public override bool Equals(object o) => o is Handle h && h.Value == Value;
		public override int GetHashCode() => Value.GetHashCode();
		public override string ToString() => Value.ToString("X");
	}

	public struct ObjectId
	{
		private readonly IntPtr m_ptr;

		public ObjectId(IntPtr oldId) { m_ptr = oldId; }

		public static ObjectId Null => new ObjectId(IntPtr.Zero);
		public IntPtr OldIdPtr => m_ptr;
		public bool IsNull => m_ptr == IntPtr.Zero;
		internal DBObject Target => IsNull ? null : DisposableWrapper.Lookup(m_ptr) as DBObject;
		public bool IsValid
		{
			get { DBObject o = Target; return o != null && o.Database != null && !o.Database.IsDisposed; }
		}
		public bool IsErased => Target?.IsErased ?? false;
		public Database Database => IsValid ? Target.Database : null;
		public Handle Handle => Target?.Handle ?? new Handle(0);

		// Opens through the database's top transaction when there is one, else directly.
		public DBObject GetObject(OpenMode mode)
		{
			Database db = Database;
			if (db == null)
				throw new Exception(ErrorStatus.NullObjectId);
			Transaction tr = db.TransactionManager.TopTransaction;
			if (tr != null)
				return tr.GetObject(this, mode);
			DBObject o = db.Open(this, false);
			if (mode == OpenMode.ForWrite)
				o.m_bWrite = true;
			return o;
		}

		public static bool operator ==(ObjectId a, ObjectId b) => a.m_ptr == b.m_ptr;
		public static bool operator !=(ObjectId a, ObjectId b) => a.m_ptr != b.m_ptr;
		public override bool Equals(object o) => o is ObjectId id && id.m_ptr == m_ptr;
		public override int GetHashCode() => m_ptr.GetHashCode();
		public override string ToString() => "(" + m_ptr.ToInt64() + ")";
	}

	public class ObjectIdCollection : IEnumerable
	{
		private readonly List<ObjectId> m_list = new List<ObjectId>();
		public int Add(ObjectId id) { m_list.Add(id); return m_list.Count - 1; }
		public IEnumerator GetEnumerator() => m_list.GetEnumerator();
	}

	public static class HostApplicationServices
	{
		public static Database WorkingDatabase { get; set; }
	}

	public class Database : DisposableWrapper
	{
		private readonly Dictionary<long, DBObject> m_objects = new Dictionary<long, DBObject>();
		private long m_lNextHandle = 1;
		internal readonly List<Database> m_xrefDbs = new List<Database>();

		/// <summary>
		/// This stub creates only layer 0, the Standard text style, the ACAD application and the
		/// Model and Layout1 layouts, and it ignores noDocument; the CAD's default drawing also
		/// holds linetypes, dimension styles and further tables.
		/// </summary>
		public Database(bool buildDefaultDrawing, bool noDocument)
		{
			TransactionManager = new TransactionManager(this);
			if (!buildDefaultDrawing)
				return;
			CreateTables();
			LayerTableRecord ltr = new LayerTableRecord { Name = "0", Color = Color.FromColorIndex(ColorMethod.ByAci, 7) };
			Table<LayerTable>(LayerTableId).Add(ltr);
			Textstyle = Table<TextStyleTable>(TextStyleTableId).Add(new TextStyleTableRecord { Name = "Standard", FileName = "txt.shx" });
			Table<RegAppTable>(RegAppTableId).Add(new RegAppTableRecord { Name = "ACAD" });
			AddLayout("Model", BlockTableRecord.ModelSpace, 0, 0);
			AddLayout("Layout1", BlockTableRecord.PaperSpace, 0, 0);
			CloseAll();
		}

		public TransactionManager TransactionManager { get; }
		public ObjectId BlockTableId { get; private set; }
		public ObjectId LayerTableId { get; private set; }
		public ObjectId TextStyleTableId { get; private set; }
		public ObjectId RegAppTableId { get; private set; }
		public ObjectId ViewTableId { get; private set; }
		public ObjectId LayoutDictionaryId { get; private set; }
		public ObjectId Textstyle { get; set; }
		public Point3d Insbase { get; set; }
		public string Filename { get; internal set; } = "";
		public DwgVersion OriginalFileVersion { get; internal set; } = DwgVersion.AC1032;
		public DwgVersion OriginalFileSavedByVersion { get; internal set; } = DwgVersion.AC1032;
		public DwgVersion LastSavedAsVersion { get; internal set; } = DwgVersion.AC1032;
		public int LastSavedAsMaintenanceVersion { get; internal set; }
		public bool RetainOriginalThumbnailBitmap { get; set; }

		/// <summary>
		/// This stub ignores createIfNotFound and xRefId, so an unknown handle always throws; in
		/// the CAD, createIfNotFound set to true makes an id instead of failing.
		/// </summary>
		public ObjectId GetObjectId(bool createIfNotFound, Handle objHandle, int xRefId)
		{
			if (m_objects.TryGetValue(objHandle.Value, out DBObject o))
				return new ObjectId(o.UnmanagedObject);
			throw new Exception(ErrorStatus.UnknownHandle, objHandle.ToString());
		}

		/// <summary>
		/// This stub reads only its own format and ignores mode, allowCPConversion and password;
		/// the CAD reads DWG files and uses all three.
		/// </summary>
		public void ReadDwgFile(string fileName, FileShare mode, bool allowCPConversion, string password)
		{
			DrawingFile.Read(this, fileName);
		}

		public void SaveAs(string fileName, DwgVersion version)
		{
			DrawingFile.Write(this, fileName, version);
			Filename = fileName;
			LastSavedAsVersion = version;
		}

		// Disposing a drawing also drops its objects from the pointer table and disposes the xref drawings it loaded.
		public override void Dispose()
		{
			if (IsDisposed)
				return;
			foreach (Database x in m_xrefDbs)
				x.Dispose();
			Clear();
			Unregister(this);
			if (HostApplicationServices.WorkingDatabase == this)
				HostApplicationServices.WorkingDatabase = null;
			base.Dispose();
		}

		// ---- internal plumbing ----

		internal IEnumerable<DBObject> Objects => m_objects.Values;

		internal void Clear()
		{
			foreach (DBObject o in m_objects.Values)
			{
				o.m_db = null;
				Unregister(o);
			}
			m_objects.Clear();
			m_lNextHandle = 1;
		}

		// After building or reading a drawing its objects are closed (not write-enabled).
		internal void CloseAll()
		{
			foreach (DBObject o in m_objects.Values)
				o.m_bWrite = false;
		}

		internal long NextHandle { get => m_lNextHandle; set => m_lNextHandle = value; }

		// Makes the object resident: gives it a handle (the given one, or the next free one), an owner, and tells
		// the top transaction that it was added (so an abort removes it again).
		internal void Register(DBObject o, ObjectId owner, long lHandle = 0)
		{
			if (o.m_db == this)
				return;
			long h = lHandle != 0 ? lHandle : m_lNextHandle;
			if (m_objects.ContainsKey(h))
				throw new Exception(ErrorStatus.InvalidInput, "duplicate handle " + h.ToString("X"));
			m_objects[h] = o;
			o.m_db = this;
			o.m_handle = new Handle(h);
			o.m_ownerId = owner;
			m_lNextHandle = Math.Max(m_lNextHandle, h + 1);
			TransactionManager.TopTransaction?.Added(o);
			o.OnRegistered();
		}

		internal void Remove(DBObject o)
		{
			m_objects.Remove(o.m_handle.Value);
			o.m_db = null;
		}

		internal DBObject Open(ObjectId id, bool openErased)
		{
			DBObject o = id.Target;
			if (o == null || o.Database == null)
				throw new Exception(ErrorStatus.NullObjectId);
			if (o.IsErased && !openErased)
				throw new Exception(ErrorStatus.WasErased);
			o.IsDisposed = false;
			return o;
		}

		internal T Table<T>(ObjectId id) where T : DBObject => id.Target as T;

		internal void CreateTables()
		{
			BlockTableId = Add(new BlockTable());
			LayerTableId = Add(new LayerTable());
			TextStyleTableId = Add(new TextStyleTable());
			RegAppTableId = Add(new RegAppTable());
			ViewTableId = Add(new ViewTable());
			LayoutDictionaryId = Add(new DBDictionary());
		}

		private ObjectId Add(DBObject o)
		{
			Register(o, ObjectId.Null);
			return o.ObjectId;
		}

		internal BlockTableRecord AddLayout(string sLayout, string sBlock, long lBlockHandle, long lLayoutHandle)
		{
			BlockTableRecord btr = new BlockTableRecord { Name = sBlock };
			Table<BlockTable>(BlockTableId).Add(btr, lBlockHandle);
			Layout lay = new Layout { LayoutName = sLayout, m_btrId = btr.ObjectId };
			Table<DBDictionary>(LayoutDictionaryId).SetAt(sLayout, lay, lLayoutHandle);
			btr.m_layoutId = lay.ObjectId;
			return btr;
		}
	}

	public abstract class DBObject : DisposableWrapper
	{
		// Bookkeeping fields are [NonSerialized]: a transaction's snapshot (Transaction.cs) leaves them alone.
		[NonSerialized] internal Database m_db;
		[NonSerialized] internal Handle m_handle;
		[NonSerialized] internal bool m_bWrite = true;   // a new object is open for write
		internal ObjectId m_ownerId;
		internal bool m_bErased;
		internal List<TypedValue> m_xdata = new List<TypedValue>();

		public Database Database => m_db;
		public ObjectId ObjectId => m_db == null ? ObjectId.Null : new ObjectId(UnmanagedObject);
		public ObjectId OwnerId => m_ownerId;
		public Handle Handle => m_handle;
		public bool IsErased => m_bErased;
		public bool IsWriteEnabled => m_bWrite;

		internal ObjectId Ptr => new ObjectId(UnmanagedObject);

		public void UpgradeOpen()
		{
			if (!m_bWrite)
				AutoWrite();
			m_bWrite = true;
		}

		public void DowngradeOpen() { m_bWrite = false; }

		/// <summary>
		/// Erasing does not need the object to be open for write here; the CAD throws when the
		/// object is not open for write.
		/// </summary>
		public void Erase() { Erase(true); }
		public void Erase(bool erasing) { m_bErased = erasing; }

		/// <summary>
		/// The body is empty in this stub; in the CAD this marks the object's graphics as changed
		/// so that they are redrawn.
		/// </summary>
		public void RecordGraphicsModified(bool setModified) { }

		// A change the object makes on its own (e.g. attributes following their block): the top transaction keeps a snapshot.
		internal void AutoWrite()
		{
			if (m_db != null)
				m_db.TransactionManager.TopTransaction?.Track(this);
		}

		internal virtual void OnRegistered() { }

		// All applications' data, each application starting with its 1001 item.
		public ResultBuffer XData
		{
			get { return m_xdata.Count == 0 ? null : new ResultBuffer(m_xdata.ToArray()); }
			set
			{
				// The data of each application named in the new buffer replaces that application's data; others stay.
				if (value == null)
					return;
				List<List<TypedValue>> groups = new List<List<TypedValue>>();
				foreach (TypedValue tv in value.AsArray())
				{
					if (tv.TypeCode == (short)DxfCode.ExtendedDataRegAppName)
					{
						string sApp = tv.Value as string;
						if (m_db != null && !m_db.Table<RegAppTable>(m_db.RegAppTableId).Has(sApp))
							throw new Exception(ErrorStatus.RegappIdNotFound, sApp);
						groups.Add(new List<TypedValue> { tv });
					}
					else if (groups.Count == 0)
						throw new Exception(ErrorStatus.InvalidInput, "xdata without 1001");
					else
						groups[groups.Count - 1].Add(tv);
				}
				foreach (List<TypedValue> g in groups)
				{
					RemoveApp((string)g[0].Value);
					if (g.Count > 1)
						m_xdata.AddRange(g);
				}
			}
		}

		public ResultBuffer GetXDataForApplication(string applicationName)
		{
			int i = FindApp(applicationName);
			if (i < 0)
				return null;
			ResultBuffer rb = new ResultBuffer(m_xdata[i]);
			for (i++; i < m_xdata.Count && m_xdata[i].TypeCode != 1001; i++)
				rb.Add(m_xdata[i]);
			return rb;
		}

		private int FindApp(string sApp) =>
			m_xdata.FindIndex(tv => tv.TypeCode == 1001 && string.Equals((string)tv.Value, sApp, StringComparison.OrdinalIgnoreCase));

		private void RemoveApp(string sApp)
		{
			int i = FindApp(sApp);
			if (i < 0)
				return;
			int j = i + 1;
			while (j < m_xdata.Count && m_xdata[j].TypeCode != 1001)
				j++;
			m_xdata.RemoveRange(i, j - i);
		}
	}

	public class DBDictionary : DBObject, IEnumerable
	{
		internal List<KeyValuePair<string, ObjectId>> m_entries = new List<KeyValuePair<string, ObjectId>>();

		// A layout's key follows its (renamable) LayoutName.
		private static string Key(KeyValuePair<string, ObjectId> e) => e.Value.Target is Layout lay ? lay.LayoutName : e.Key;

		private IEnumerable<KeyValuePair<string, ObjectId>> Live =>
			m_entries.Where(e => e.Value.Target != null && e.Value.Target.Database != null && !e.Value.IsErased);

		public bool Contains(string entryName) => Live.Any(e => string.Equals(Key(e), entryName, StringComparison.OrdinalIgnoreCase));

		public ObjectId GetAt(string entryName)
		{
			foreach (KeyValuePair<string, ObjectId> e in Live)
				if (string.Equals(Key(e), entryName, StringComparison.OrdinalIgnoreCase))
					return e.Value;
			throw new Exception(ErrorStatus.KeyNotFound, entryName);
		}

		internal ObjectId SetAt(string sKey, DBObject o, long lHandle)
		{
			m_db.Register(o, ObjectId, lHandle);
			m_entries.Add(new KeyValuePair<string, ObjectId>(sKey, o.ObjectId));
			return o.ObjectId;
		}

		public IEnumerator GetEnumerator() => Live.Select(e => new DictionaryEntry(Key(e), e.Value)).ToList().GetEnumerator();
	}

	public class Layout : DBObject
	{
		internal string m_sName = "";
		internal ObjectId m_btrId;

		public string LayoutName { get => m_sName; set => m_sName = value; }
		public ObjectId BlockTableRecordId => m_btrId;
	}
}
