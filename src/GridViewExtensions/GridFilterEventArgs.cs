using System;

namespace GridViewExtensions
{
	/// <summary>
	/// Arguments of GridFilterEventHandler. The filter factory raises it without data.
	/// </summary>
	public class GridFilterEventArgs : EventArgs
	{
	}
}
