using System.Collections.Generic;

namespace DataInspection
{
	/// <summary>
	/// Tells that the entries of an IDataInspection changed; eventData lists the changes, or is
	/// null when the whole set changed.
	/// </summary>
	public delegate void DataInspectionChanged(IDataInspection sender, IList<ChangeEventData> eventData);
}
