namespace DalleZo.Avalanche
{
	/// <summary>
	/// The facet of a kit that tells what the user's subscription holds, by category (exchanges,
	/// news, ...).
	/// </summary>
	public interface EnablementInfoSearchFacet
	{
		/// <summary>
		/// The keys of the categories, to pass to GetEnablementInfoSearchFor.
		/// </summary>
		string[] GetEnablementInfoCategories();

		/// <summary>
		/// The display names of the categories, in the order of GetEnablementInfoCategories.
		/// </summary>
		string[] GetEnablementInfoCategoriesNames();

		/// <summary>
		/// Starts fetching the entries of the category. The caller releases the search with
		/// DecrementRefCount.
		/// </summary>
		LiveEnablementInfoSearch GetEnablementInfoSearchFor(string category);
	}
}
