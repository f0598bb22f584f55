using System.Drawing;
using System.Resources;

namespace lantara.datamngr.Properties
{
	/// <summary>
	/// Images of the plug-in (Resources.resx, blank placeholders): the window icon and the OK and
	/// Cancel button images.
	/// </summary>
	internal class Resources
	{
		private static ResourceManager resourceMan;

		internal static ResourceManager ResourceManager
		{
			get
			{
				if (resourceMan == null)
					resourceMan = new ResourceManager("lantara.datamngr.Properties.Resources", typeof(Resources).Assembly);
				return resourceMan;
			}
		}

		internal static Icon dm
		{
			get { return (Icon)ResourceManager.GetObject("dm"); }
		}

		internal static Bitmap imageOk
		{
			get { return (Bitmap)ResourceManager.GetObject("imageOk"); }
		}

		internal static Bitmap imageCancel
		{
			get { return (Bitmap)ResourceManager.GetObject("imageCancel"); }
		}
	}
}
