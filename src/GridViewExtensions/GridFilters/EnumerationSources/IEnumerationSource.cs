/*
 * Maps between enumeration values and the filter strings that represent them.
 */
namespace GridViewExtensions.GridFilters.EnumerationSources
{
	public interface IEnumerationSource 
	{
		object[] AllValues{get;}

		string GetFilterFromValue(object value);
		object GetValueFromFilter(string filter);
	}
}
