namespace DalleZo.Windows.Forms.Utility.Tree
{
	/// <summary>
	/// How many nodes a TreeViewAdv lets the user select: one, or several with Ctrl held.
	/// </summary>
	public enum TreeSelectionMode
	{
		Single,
		Multi
	}
}
