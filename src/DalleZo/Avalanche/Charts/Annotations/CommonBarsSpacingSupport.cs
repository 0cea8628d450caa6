using DalleZo;

namespace DalleZo.Avalanche.Charts.Annotations
{
	/// <summary>
	/// This is an event (callback) fired when the spacing between
	/// bars has been changed.
	/// </summary>
	public delegate void BarsSpacingChangedDelegate(int barsSpacing);
}
