namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// Raised by a total row of one position: its total record or its item rows changed.
	/// </summary>
	public delegate void OSSingleTotalRowEventHandler(OSSingleTotalRow source);
}
