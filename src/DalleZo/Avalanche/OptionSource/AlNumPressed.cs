namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// Raised with the key when a letter or digit is typed into a grid, to start symbol entry.
	/// </summary>
	public delegate void AlNumPressed(char key);
}
