// Stands in for the CAD system's API (Bricscad.ApplicationServices): the application, its documents and
// the command-line log, where the stand-in writes what the CAD's command interpreter and screen would show.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Teigha.DatabaseServices;

namespace Bricscad.ApplicationServices
{
	public static class Application
	{
		static Application()
		{
			FieldDialog.Register();
		}

		public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
		public static object AcadApplication { get; } = new BricscadApp.AcadApplication();
		public static Version Version { get; } = new Version(21, 2, 5);

		/// <summary>The host's command-line log: messages, command strings, views and screen updates.</summary>
		public static List<string> CommandLog { get; } = new List<string>();
		public static event Action<string> LogWritten;

		public static void Log(string sText)
		{
			lock (CommandLog)
				CommandLog.Add(sText);
			LogWritten?.Invoke(sText);
		}

		/// <summary>
		/// Any name but PLATFORM gives null in this stub, unlike the CAD, which returns that system
		/// variable's value.
		/// </summary>
		public static object GetSystemVariable(string sName)
		{
			if (string.Equals(sName, "PLATFORM", StringComparison.OrdinalIgnoreCase))
				return IntPtr.Size == 8 ? "Linux x64" : "Linux x86";
			return null;
		}

		public static void ShowModelessDialog(IWin32Window owner, Form form, bool bPersist)
		{
			form.Show(owner == null ? null : Control.FromHandle(owner.Handle));
		}

		public static void ShowModelessDialog(Form form)
		{
			form.Show();
		}
	}

	public delegate void DocumentCollectionEventHandler(object sender, DocumentCollectionEventArgs e);

	public class DocumentCollectionEventArgs : EventArgs
	{
	}

	public class DocumentCollection : IEnumerable
	{
		private List<Document> m_listDoc = new List<Document>();
		private Document m_pActive;

		public event DocumentCollectionEventHandler DocumentCreateStarted;

		public Document MdiActiveDocument
		{
			get { return m_pActive; }
			set
			{
				m_pActive = value;
				HostApplicationServices.WorkingDatabase = value?.Database;
			}
		}

		public IEnumerator GetEnumerator()
		{
			return m_listDoc.GetEnumerator();
		}

		internal Document Open(string sPath)
		{
			DocumentCreateStarted?.Invoke(this, new DocumentCollectionEventArgs());
			// The document keeps the name it was opened with, as the CAD does.
			if (!Path.IsPathRooted(sPath))
				sPath = Path.GetFullPath(sPath);
			Database pDb = new Database(false, true);
			pDb.ReadDwgFile(sPath, FileShare.ReadWrite, true, "");
			Document pDoc = new Document(sPath, pDb);
			m_listDoc.Add(pDoc);
			MdiActiveDocument = pDoc;
			Application.Log("Open: " + sPath);
			return pDoc;
		}
	}

	public class Document
	{
		internal Document(string sName, Database pDb)
		{
			Name = sName;
			Database = pDb;
			Editor = new Bricscad.EditorInput.Editor(this);
		}

		public string Name { get; }
		public Database Database { get; }
		public Bricscad.EditorInput.Editor Editor { get; }
		public bool IsDisposed { get { return false; } }

		/// <summary>
		/// This lock does nothing, unlike the CAD's, which locks the document until it is disposed.
		/// </summary>
		public DocumentLock LockDocument()
		{
			return new DocumentLock();
		}

		/// <summary>
		/// This stub only logs the string, whatever the three flags say; the CAD queues the string
		/// for its command line and uses the flags.
		/// </summary>
		public void SendStringToExecute(string sCommand, bool bActivate, bool bWrapUpInactiveDoc, bool bEchoCommand)
		{
			Application.Log("Command: " + sCommand);
		}
	}

	public class DocumentLock : IDisposable
	{
		public void Dispose()
		{
		}
	}
}
