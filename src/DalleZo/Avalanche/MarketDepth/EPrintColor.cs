namespace DalleZo.Avalanche.MarketDepth
{
	//this set is used for MD and Ticker print
	//the order should stay as is since we show colors in file
	//based on this order starting from 0
	public enum EPrintColor
	{
		/// <summary>
		/// Ordinal values 0 to 3 index the colours shown in the file, so keep the order.
		/// </summary>
		Normal,
		Up,
		Down,
		Zero
	}
}
