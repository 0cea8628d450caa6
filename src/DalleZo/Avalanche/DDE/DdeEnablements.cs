namespace DalleZo.Avalanche.DDE
{
	/// <summary>
	/// Whether the DDE server may serve values: NotKnown until the enablements have been read,
	/// then Enabled or Disabled.
	/// </summary>
	public enum DdeEnablements
	{
		NotKnown,
		Enabled,
		Disabled,
		All = Enabled,
		Yes = Enabled,
		None = Disabled,
		No = Disabled
	}
}
