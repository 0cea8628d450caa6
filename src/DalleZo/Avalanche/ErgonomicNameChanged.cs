namespace DalleZo.Avalanche
{
	/// <summary>
	/// Raised after the short or long name of an ErgonomicName changed.
	/// </summary>
	public delegate void ErgonomicNameChanged(ErgonomicName source);
}
