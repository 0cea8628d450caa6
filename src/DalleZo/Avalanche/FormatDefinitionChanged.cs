namespace DalleZo.Avalanche
{
	/// <summary>
	/// Raised after a global price or greek display setting of FormatDefinition changed.
	/// </summary>
	public delegate void FormatDefinitionChanged();
}
