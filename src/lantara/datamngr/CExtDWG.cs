/*
 * Wraps an opened drawing database with a caller-managed change flag and optional xref details.
 * The wrapped database is fixed at construction, and IsXref is true only when a parent database is
 * set and XrefPath is non-empty.
 */
using Teigha.Runtime;
using Teigha.DatabaseServices;

namespace lantara.datamngr
{
    public class CExtDWG
    {
		private Database pDb;
        private bool bChanged;
        public bool isUnloaded = true;

		public Database parentDB;
		public string XrefName;
		public string XrefPath;
        public XrefStatus XrefStatus;
		public bool isXrefAutoOpened;

        public CExtDWG(Database _pDb)
        {
            pDb = _pDb;
        }

		public bool Changed
		{
			get { return bChanged; }
			set { bChanged = value; }
		}
	
		public Database Database
		{
			get { return pDb; }
		}

		public bool IsXref { get { return parentDB != null && !string.IsNullOrEmpty(XrefPath); } }

    }
}
