using DalleZo.Avalanche.RecordSuite;
namespace DalleZo.Avalanche.QuotesPlugIn
{
	/// <summary>
	/// QFormattedFieldValuesCache does nothing at the moment.
	/// </summary>
	class QFormattedFieldValuesCache
	{
		internal delegate string FormattedFieldValuesDelegate(DalleZo.Avalanche.RecordSuite.RecordField fld);

		private FormattedFieldValuesDelegate myExtGetData;

		internal QFormattedFieldValuesCache(FormattedFieldValuesDelegate extGetData)
        {
			myExtGetData = extGetData;
        }
		/// <summary>
		/// don't use the cache at the moment.
		/// </summary>
		internal string getData(RecordField fld)
        {
			// Every call goes straight to the supplied delegate, so each lookup formats the value
			// anew; a null delegate passed to the constructor fails here, not at construction.
			return myExtGetData(fld);
		}
		/// <summary>
		/// Invalidation is a no-op because nothing is stored.
		/// </summary>
		internal void Invalidate(RecordField fld)
        {

        }
		internal void Invalidate(RecordField[] flds) 
		{
		}
		internal void InvalidateAll()
        {

        }
	}
}
