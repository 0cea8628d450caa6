using System.Collections.Generic;

namespace DataInspection
{
	/// <summary>
	/// Gives the values of its fields as arrays.
	/// </summary>
	public interface IDataProvider
	{
		IList<string> GetFields();

		T[] GetData<T>(string fieldName);
	}
}
