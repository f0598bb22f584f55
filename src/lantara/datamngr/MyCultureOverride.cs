using System;
using System.Globalization;
using System.Threading;

namespace lantara.datamngr
{
	/// <summary>
	/// Applies the data manager's language (gc.SetLanguage) to the thread for the length of a
	/// using block and puts the previous cultures back on Dispose.
	/// </summary>
	public class MyCultureOverride : IDisposable
	{
		private CultureInfo m_pOldCulture;
		private CultureInfo m_pOldUICulture;

		public MyCultureOverride()
		{
			m_pOldCulture = Thread.CurrentThread.CurrentCulture;
			m_pOldUICulture = Thread.CurrentThread.CurrentUICulture;
			gc.SetLanguage();
		}

		public void Dispose()
		{
			Thread.CurrentThread.CurrentCulture = m_pOldCulture;
			Thread.CurrentThread.CurrentUICulture = m_pOldUICulture;
		}
	}
}
