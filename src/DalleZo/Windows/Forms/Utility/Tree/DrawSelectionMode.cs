namespace DalleZo.Windows.Forms.Utility.Tree
{
	/// <summary>
	/// How a node control draws its node: not selected, selected in a focused tree, or selected in
	/// a tree without focus.
	/// </summary>
	public enum DrawSelectionMode
	{
		None,
		Active,
		Inactive
	}
}
