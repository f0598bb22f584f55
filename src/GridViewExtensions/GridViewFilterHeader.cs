using System;

namespace GridViewExtensions
{
	/// <summary>
	/// Decides whether column filters are joined with AND or OR.
	/// </summary>
	public enum LogicalOperators
	{
		And,
		Or
	}

	/// <summary>
	/// Off hides the filter row completely.
	/// </summary>
	public enum FilterPosition
	{
		Top,
		Bottom,
		Off
	}

	public enum RefreshMode
	{
        /// <summary>
        /// Filter is applied on every input. This has negative influence on performance.
        /// </summary>
		OnInput,
        /// <summary>
        /// Filter is applied when user hits Enter.
        /// </summary>
        OnEnter,
        /// <summary>
        /// Filter is applied when focus leaves control.
        /// </summary>
        OnLeave,
        /// <summary>
        /// Filter is applied when user hits Enter or focus leaves control.
        /// </summary>
        OnEnterOrLeave,
        /// <summary>
        /// Filter is not applied automatically.
        /// </summary>
        Off
	}

	/// <summary>
	/// Flags: the modes can be combined, and All sets every detail bit.
	/// </summary>
	[Flags]
	public enum FilterErrorModes
	{
		Off = 0x0,
		General = 0x1,
		ExceptionMessage = 0x2,
		StackTrace = 0x4,
		All = General | ExceptionMessage | StackTrace
	}
}
