namespace DalleZo.Avalanche
{
	/// <summary>
	/// Raised after the FormatDef of a LiveFormatDef changed.
	/// </summary>
	public delegate void FormatDefChanged(LiveFormatDef source);
}
