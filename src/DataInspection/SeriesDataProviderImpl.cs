using System;
using System.Collections.Generic;
using System.Linq;

namespace DataInspection
{
	/// <summary>
	/// Provides one list of values, read anew from its source on each request, as the field
	/// "Values".
	/// </summary>
	public class SeriesDataProviderImpl<T> : IDataProvider
	{
		/// <summary>
		/// Returns the current list of values.
		/// </summary>
		public delegate IList<T> ListSource();

		public const string ValuesField = "Values";

		public SeriesDataProviderImpl(ListSource source)
		{
			DalleZo.Utility.Param.NotNull(source);
			mySource = source;
		}

		public IList<string> GetFields()
		{
			return new List<string> { ValuesField };
		}

		/// <summary>
		/// The values converted to U; null for another field or when the source has no list.
		/// </summary>
		public U[] GetData<U>(string fieldName)
		{
			IList<T> values = mySource();
			if (fieldName != ValuesField || values == null)
				return null;
			return values.Select(value => (U)Convert.ChangeType(value, typeof(U))).ToArray();
		}

		private readonly ListSource mySource;
	}
}
