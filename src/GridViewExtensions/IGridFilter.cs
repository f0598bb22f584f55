using System;
using System.Windows.Forms;

namespace GridViewExtensions
{
	#region Delegates
	public delegate void GridFilterEventHandler(object sender, GridFilterEventArgs args);
	#endregion

	/// <summary>
	/// The interfaces describes the functionality given by a filter object.
	/// This object must render the 
	/// appropriate control and return it through the FilterControl property.
	/// </summary>
	public interface IGridFilter : System.IDisposable
	{
		/// <summary>
		/// indicates that the filter has changed it's properties
		/// </summary>
		event System.EventHandler Changed;

		/// <summary>
		/// Gets the current filter string used to filter the GridView
		/// If this property returns null or an empty string, 
		/// the grid will clear the filter on this column
		/// but will keep the filter object active.
		/// </summary>
		string GetFilter(string columnName);
		/// <summary>
		/// Sets the filter objects state to the specified filter string.
		/// If this property is set to null or an empty string, 
		/// the Filter will reset it's state.
		/// </summary>
		void SetFilter(string filter);

		/// <summary>
		/// Gets the System.Windows.Forms.Control that is used to display and manage filter properties
		/// </summary>
		Control FilterControl{get;}

		/// <summary>
		/// Clears the filter.
		/// </summary>
		void Clear();

		/// <summary>
		/// Gets true, if this filter contains a filter
		/// </summary>
		bool HasFilter{get;}
        /// <summary>
        /// Lets a filter take over placing its own control instead of using the default layout.
        /// </summary>
        bool UseCustomFilterPlacement { get; set; }
	}

	/// <summary>
	/// The interface describes a factory to create IGridFilter objects.
	/// </summary>
	public interface IGridFilterFactory
	{
		/// <summary>
		/// Raised when factory settings change, so that existing filters can be rebuilt.
		/// </summary>
		event System.EventHandler Changed;
		/// <summary>
		/// Raised for every filter created, so a handler can adjust it before use.
		/// </summary>
		event GridFilterEventHandler GridFilterCreated;

		/// <summary>
		/// Initializes the factory for the creation process.
		/// </summary>
		/// <remarks>
		/// Objects may initialize resources for creation here.
		/// This resources will be disposed in the matching call to Endcreation
		/// </remarks>
		void BeginGridFilterCreation();
		/// <summary>
		/// Terminates the creation process and clears created resources.
		/// </summary>
		void EndGridFilterCreation();

		/// <summary>
		/// Creates a new IGridFilter object.
		/// </summary>
		/// <param name="column">
		/// The column to create a filter for.
		/// </param>
		/// <returns>
		/// Returns a IGridFilter object or null, if the factory cannot filter the column.
		/// </returns>
		IGridFilter CreateGridFilter(DataGridViewColumn column);
	}
}
