namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// What the data-info tool draws at the mouse: nothing, the values only, a vertical line or a cross.
	/// </summary>
	public enum EDataInfoMode
	{
		Off,
		JustInfo,
		Vertical,
		Cross
	}
}
