// Stands in for the CAD system's API (Teigha.Runtime): an in-memory stand-in, not the real thing.
// Every wrapper gets a unique fake native pointer, registered in a process-wide table, so that a pointer
// (an ObjectId's OldIdPtr, a field handed over by the field dialog) leads back to the same object.
using System;
using System.Collections.Generic;

namespace Teigha.Runtime
{
	public enum ErrorStatus
	{
		OK = 0, InvalidInput = 3, KeyNotFound = 52, DuplicateRecordName = 54, InvalidExtents = 69, NullObjectId = 80,
		WasErased = 82, NotOpenForWrite = 86, UnknownHandle = 93, FileNotFound = 97, BadDwgHeader = 115,
		RegappIdNotFound = 121, NotApplicable = 132, NotAnXref = 307, FilerError = 3004
	}

	public class Exception : System.Exception
	{
		public Exception(ErrorStatus status) : base("e" + status) { ErrorStatus = status; }
		public Exception(ErrorStatus status, string sMessage) : base("e" + status + " " + sMessage) { ErrorStatus = status; }
		public ErrorStatus ErrorStatus { get; }
	}

	public abstract class DisposableWrapper : IDisposable
	{
		private static readonly Dictionary<long, DisposableWrapper> s_table = new Dictionary<long, DisposableWrapper>();
		private static long s_lNext = 0x10000;

		[NonSerialized] private IntPtr m_ptr;
		[NonSerialized] private bool m_bDisposed;

		// The pointer is handed out (and registered) when first asked for, so wrappers nobody points to can be collected.
		public IntPtr UnmanagedObject
		{
			get
			{
				lock (s_table)
				{
					if (m_ptr == IntPtr.Zero)
					{
						s_lNext += 16;
						m_ptr = new IntPtr(s_lNext);
						s_table[s_lNext] = this;
					}
					return m_ptr;
				}
			}
		}
		public bool IsDisposed { get => m_bDisposed; internal set => m_bDisposed = value; }
		// Disposing only marks the wrapper: the object stays in its drawing and is found again by its pointer.
		public virtual void Dispose() { m_bDisposed = true; }

		public static DisposableWrapper Create(Type type, IntPtr ptr, bool autoDelete)
		{
			DisposableWrapper w = Lookup(ptr);
			if (w != null && !type.IsInstanceOfType(w))
				throw new Exception(ErrorStatus.InvalidInput, "wrong type " + type.Name);
			if (w != null)
				w.m_bDisposed = false;
			return w;
		}

		internal static DisposableWrapper Lookup(IntPtr ptr)
		{
			lock (s_table)
				return s_table.TryGetValue(ptr.ToInt64(), out DisposableWrapper w) ? w : null;
		}

		internal static void Unregister(DisposableWrapper w)
		{
			lock (s_table)
				s_table.Remove(w.m_ptr.ToInt64());
		}
	}

	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public class CommandMethodAttribute : Attribute
	{
		public CommandMethodAttribute(string globalName) { GlobalName = globalName; }
		public string GlobalName { get; }
	}

	public interface IExtensionApplication
	{
		void Initialize();
		void Terminate();
	}
}
