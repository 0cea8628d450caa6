namespace DalleZo.Avalanche.Utility.News
{
	using DalleZo.Avalanche;
	using DalleZo.Utility;

	/// <summary>
	/// Event handler delegate for NewsFilterList.
	/// </summary>
	public delegate void NewsFilterListChanged(NewsFilterList source);
}
