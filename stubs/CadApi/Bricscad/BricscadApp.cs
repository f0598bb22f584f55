// Stands in for the CAD system's API (the COM types BricscadApp/BricscadDb and the namespace Bricscad.Runtime).
// The host program sets Caption and HWND from its main window.
namespace BricscadApp
{
	public class AcadApplication
	{
		public string Caption { get; set; } = "CAD host stand-in";
		public long HWND { get; set; }
		public string Version { get { return Bricscad.ApplicationServices.Application.Version.ToString(); } }
		public AcadApplication Application { get { return this; } }
		public AcadDocuments Documents { get; } = new AcadDocuments();
	}

	public class AcadDocuments
	{
		// Opens a drawing file of the stand-in's format as the new active document.
		public void Open(string sPath, object oReadOnly, object oPassword)
		{
			Bricscad.ApplicationServices.Application.DocumentManager.Open(sPath);
		}
	}
}

// Only named in a using by the plug-in.
namespace BricscadDb
{
	internal static class NamespaceAnchor
	{
	}
}

namespace Bricscad.Runtime
{
	internal static class NamespaceAnchor
	{
	}
}
