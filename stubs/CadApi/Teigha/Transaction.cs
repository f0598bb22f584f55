// Stands in for the CAD system's API (Teigha.DatabaseServices transactions): an in-memory stand-in, not the real thing.
// A transaction snapshots an object the first time it becomes write-enabled in it and records the objects added
// in it; Commit keeps the changes, Dispose without Commit restores the snapshots and removes the added objects.
// Each transaction stands alone: a nested one that commits keeps its changes whatever the outer one does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Teigha.Runtime;
using Exception = Teigha.Runtime.Exception;

namespace Teigha.DatabaseServices
{
	public enum OpenMode { ForRead = 0, ForWrite = 1, ForNotify = 2 }

	public class TransactionManager
	{
		private readonly Database m_db;
		internal readonly List<Transaction> m_stack = new List<Transaction>();

		internal TransactionManager(Database db) { m_db = db; }

		public Transaction StartTransaction()
		{
			Transaction tr = new Transaction(m_db);
			m_stack.Add(tr);
			return tr;
		}

		public Transaction TopTransaction => m_stack.Count == 0 ? null : m_stack[m_stack.Count - 1];

		internal bool Holds(DBObject o) => m_stack.Any(t => t.Holds(o));
	}

	public class Transaction : IDisposable
	{
		private readonly Database m_db;
		private readonly Dictionary<DBObject, object[]> m_saved = new Dictionary<DBObject, object[]>();
		private readonly List<DBObject> m_added = new List<DBObject>();
		private readonly HashSet<DBObject> m_opened = new HashSet<DBObject>();
		private bool m_bCommitted;

		internal Transaction(Database db) { m_db = db; }

		public bool IsDisposed { get; private set; }
		public bool AutoDelete => true;

		public DBObject GetObject(ObjectId id, OpenMode mode) => GetObject(id, mode, false, false);
		public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased) => GetObject(id, mode, openErased, false);

		public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased, bool forceOpenOnLockedLayer)
		{
			Database db = id.Database;
			if (db == null)
				throw new Exception(ErrorStatus.NullObjectId);
			DBObject o = db.Open(id, openErased);
			m_opened.Add(o);
			if (mode == OpenMode.ForWrite)
				Track(o);
			return o;
		}

		public void AddNewlyCreatedDBObject(DBObject obj, bool add)
		{
			if (!add)
				return;
			if (obj.Database == null)
				m_db.Register(obj, ObjectId.Null);
			Added(obj);
		}

		public void Commit()
		{
			m_bCommitted = true;
			End();
		}

		public void Dispose() { End(); }

		internal void Track(DBObject o)
		{
			m_opened.Add(o);
			if (!m_saved.ContainsKey(o) && !m_added.Contains(o))
				m_saved[o] = Snapshot.Save(o);
			o.m_bWrite = true;
		}

		internal void Added(DBObject o)
		{
			if (!m_added.Contains(o))
				m_added.Add(o);
			m_opened.Add(o);
		}

		internal bool Holds(DBObject o) => m_saved.ContainsKey(o) || m_added.Contains(o);

		private void End()
		{
			if (IsDisposed)
				return;
			IsDisposed = true;
			m_db.TransactionManager.m_stack.Remove(this);
			if (!m_bCommitted)
			{
				foreach (KeyValuePair<DBObject, object[]> kv in m_saved)
					Snapshot.Restore(kv.Key, kv.Value);
				foreach (DBObject o in m_added)
					o.Database?.Remove(o);
			}
			// Objects opened here are closed unless a transaction still open holds them for write.
			foreach (DBObject o in m_opened)
				if (o.Database == null || !o.Database.TransactionManager.Holds(o))
					o.m_bWrite = false;
		}
	}

	// Copies an object's state field by field (collections copied, [NonSerialized] bookkeeping left out).
	internal static class Snapshot
	{
		private static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

		private static FieldInfo[] Fields(Type t)
		{
			lock (s_fields)
			{
				if (s_fields.TryGetValue(t, out FieldInfo[] a))
					return a;
				List<FieldInfo> list = new List<FieldInfo>();
				for (Type x = t; x != typeof(DisposableWrapper); x = x.BaseType)
					list.AddRange(x.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.Where(f => !f.IsNotSerialized && !f.IsInitOnly));
				return s_fields[t] = list.ToArray();
			}
		}

		private static object Copy(object v) => (v is IList || v is IDictionary) ? Activator.CreateInstance(v.GetType(), v) : v;

		internal static object[] Save(DBObject o) => Fields(o.GetType()).Select(f => Copy(f.GetValue(o))).ToArray();

		internal static void Restore(DBObject o, object[] values)
		{
			FieldInfo[] fields = Fields(o.GetType());
			for (int i = 0; i < fields.Length; i++)
				fields[i].SetValue(o, Copy(values[i]));
		}
	}
}
