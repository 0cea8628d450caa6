namespace DataInspection
{
	/// <summary>
	/// Tells that the data of a provider changed; null when the data went away.
	/// </summary>
	public delegate void DataProviderChanged(IDataProvider provider);
}
