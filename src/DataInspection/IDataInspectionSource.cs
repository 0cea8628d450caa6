using System.Collections.Generic;

namespace DataInspection
{
	/// <summary>
	/// An object that offers data inspections of its parts, by name.
	/// </summary>
	public interface IDataInspectionSource
	{
		IDictionary<string, IDataInspection> GetDataInspections();
	}
}
